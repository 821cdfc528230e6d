using UnityEngine;
using System;

public class BirdPoop : MonoBehaviour {
	public AudioClip[] splashSounds;
	public GameObject splashEffect;
	private float aliveTime;
	
	// Use this for initialization
	void Start () {
		aliveTime = 0f;
	}
	
	// Update is called once per frame
	void Update () {
		aliveTime += Time.deltaTime;
	}
	
	void OnCollisionEnter(Collision collision) {
		if (aliveTime > 0.3f) {
			Splash(); 
			Destroy();
		}
	}
	
	private void Splash() {
		AudioClip randomSplashSound = Utility.Random(splashSounds);
		if (randomSplashSound != null) {
			GlobalCustomSound.PlayClipAtPoint(randomSplashSound, transform.position, 1f, 10, 250, 93, 1, "global");
		}
		if (splashEffect != null)
			Instantiate(splashEffect, transform.position, Quaternion.identity);
	}
	
	private void Destroy() {
		Destroy(gameObject);
	}
}
