using UnityEngine;
using System;

public class BeachBall : InteractibleObject {
	public float startDuration = 0.5f;
	public FloatingObject floatingObj;
	public float gravity = 9.82f;
	public float pushDownVelocity = 10f;
	public float stillVelocityThreshold = 0.1f;
	public float stillHeightThreshold = 1f;
	public float waterReflectPower = 0.1f;
	public float airResistance = 0.99f;
	public float waterResistance = 0.99f;
	public Vector3 spinAxis = Vector3.zero;
	public float extraSpeedModifier = 1.5f;
	public AudioClip splashSound;
	public GameObject splashEffect;
	public Transform splashEffectOrigin;
	public bool debug;

	private bool isActive;
	private bool isStarting;
	private float startTime;
	private float velocity;
	private bool wasInWater;
	private Vector3 originalPosition = Vector3.zero;
	public float smoothTime = 1f;
	private Vector3 spinVelocity = Vector3.zero;

	private void Awake() {
		originalPosition = transform.position;
	}

	private void FixedUpdate() {
		if (isActive) {
			float deltaTime = Time.deltaTime;
			if (!isStarting) {
				float gravityForFrame = gravity * deltaTime;
				velocity -= gravityForFrame;
				if (Mathf.Abs(transform.position.y - originalPosition.y) > stillHeightThreshold || Mathf.Abs(velocity + gravityForFrame) > stillVelocityThreshold) {
					if (debug)
						Debug.Log("Velocity: " + Mathf.Abs(velocity + gravityForFrame) + 
							" HeightDiff: " + Mathf.Abs(transform.position.y - originalPosition.y));
					if (transform.position.y < originalPosition.y) {
						float heightFromWater = originalPosition.y - transform.position.y;
						velocity += (waterReflectPower * (heightFromWater * 0.1f)) * deltaTime;
						velocity *= waterResistance;
						spinVelocity *= waterResistance;
					} else if (velocity > 0f) {
						velocity *= airResistance;
						spinVelocity *= airResistance;
					}
					transform.position += new Vector3(0f, velocity * deltaTime, 0f);
					if (transform.position.y < originalPosition.y) {
						if (!wasInWater) {
							wasInWater = true;
							float volume = Mathf.Clamp01(Mathf.Abs(velocity) / 20f);
							if (splashSound != null)
								GlobalCustomSound.PlayClipAtPoint(splashSound, transform.position, volume, 10, 250, 93, 1, "global");
							if (splashEffect != null) {
								Vector3 spawnEffectPosition;
								if (splashEffectOrigin != null)
									spawnEffectPosition = splashEffectOrigin.position;
								else
									spawnEffectPosition = transform.position;
								GameObject splash = (GameObject)Instantiate(splashEffect, spawnEffectPosition, splashEffect.transform.rotation);
							}
						}
					} else {
						if (wasInWater)
							wasInWater = false;
					}
					spinVelocity += UnityEngine.Random.rotationUniform * spinAxis * Mathf.Abs(velocity) * deltaTime;
					transform.Rotate(spinVelocity * deltaTime);
				} else {
					ResetBall();
				}
			} else {
				startTime += Time.deltaTime;
				float startTimeT = startTime / startDuration;
				if (startTimeT < 1f) {
					transform.position += new Vector3(0f, velocity * deltaTime * startTimeT, 0f);
				} else {
					isStarting = false;
				}
			}
		}
	}

    public override bool OnPlayerInteraction(GameObject playerObject, Vector3 interactPos)
    {
		if (!isActive) {
			Bounce();
			base.OnPlayerInteraction(playerObject, interactPos);
		} else {
			if (interactionSound != null)
				GlobalCustomSound.Play2DClip(interactionSound, Vector3.zero, 1, "global");
			velocity *= extraSpeedModifier;
		}
		return true;
    }

	private void Bounce() {
		isActive = true;
		isStarting = true;
		startTime = 0f;
		floatingObj.enabled = false;
		velocity = -pushDownVelocity;
		wasInWater = false;
	}

	private void ResetBall() {
		isActive = false;
		floatingObj.enabled = true;
	}
}
