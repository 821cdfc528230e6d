using UnityEngine;
using System;

public class ClickSplashInteractable : InteractibleObject {
	public GameObject splashEffect;
	public AudioClip[] splashSounds;
	private bool despawning = false;
	private const float DespawnTime = 0.1f;
	private float despawnTimer;
	private Vector3 despawnScale = Vector3.zero;
	private float aliveTimer;
	
	void Start() {
		base.Start();
		aliveTimer = 0f;
	}
	
	void Update() {
		base.Update();
		aliveTimer += Time.deltaTime;
		if (despawning) {
			despawnTimer -= Time.deltaTime;
			if (despawnTimer <= 0f) {
				Destroy(gameObject);
			} else {
				float t = Mathf.Clamp01(despawnTimer / DespawnTime);
				transform.localScale = despawnScale * t;
			}
		}
	}
	
	// For nemies floating to the surface
	void OnTriggerEnter(Collider collider) {
		if (!despawning) {
			bool splash = aliveTimer >= 0.3f;
			if (collider.CompareTag("Nemie")) {
				Nemie nemie = collider.GetComponent<Nemie>();
				splash = nemie.IsBouncing;
			}
			if (splash)
				PerformSplash();
		}
	}
	
	public override bool OnPlayerInteraction(GameObject playerObject, Vector3 interactPos) {
		if (!despawning) {
			PerformSplash();
			return base.OnPlayerInteraction(playerObject, interactPos);
		}
		return false;
	}
	
	private void PerformSplash() {
		despawning = true;
		despawnTimer = DespawnTime;
		despawnScale = transform.localScale;
		AudioClip randomSplashSound = Utility.Random(splashSounds);
		if (randomSplashSound != null) {
			GlobalCustomSound.PlayClipAtPoint(randomSplashSound, transform.position, 1f, 10, 250, 93, 1, "global");
		}
		if (splashEffect != null)
			Instantiate(splashEffect, transform.position, splashEffect.transform.rotation);
	}
}
