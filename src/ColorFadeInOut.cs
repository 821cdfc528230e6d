using UnityEngine;

public class ColorFadeInOut : MonoBehaviour {
	public Renderer[] renderers;
	public float fadeTime = 1.5f;
	public Color start = Color.white;
	public Color end = Color.white;
	private float fadeT = 1f;
	private float elapsedTime;
	private bool fadingIn;
	private bool fadingOut;
	
	public bool IsFadedIn {
		get {
			return fadeT == 1f;
		}
	}
	
	public bool isFadedOut {
		get {
			return fadeT == 0f;
		}
	}

	public void FadeIn() {
		if (!fadingIn && fadeT < 1f) {
			fadingIn = true;
			fadingOut = false;
			elapsedTime = fadeT * fadeTime;
		}
	}

	public void FadeOut() {
		if (!fadingOut && fadeT > 0f) {
			fadingOut = true;
			fadingIn = false;
			elapsedTime = (1f - fadeT) * fadeTime;
		}
	}
	
	void Update() {
		float newFadeT = fadeT;
		
		// Fade in
		if (fadingIn) {
			elapsedTime += Time.deltaTime;
			newFadeT = elapsedTime / fadeTime;
			if (newFadeT >= 1f) {
				fadingIn = false;
			}
			newFadeT = Mathf.Clamp01(newFadeT);
		}
		
		// Fade out
		if (fadingOut) {
			elapsedTime += Time.deltaTime;
			newFadeT = 1f - (elapsedTime / fadeTime);
			if (newFadeT <= 0f) {
				fadingOut = false;
			}
			newFadeT = Mathf.Clamp01(newFadeT);
		}
		
		if (newFadeT != fadeT) {
			Color color = Color.Lerp(start, end, newFadeT);
			for (int i = 0; i < renderers.Length; i++) {
				renderers[i].material.SetColor("_Color", color);
			}
			fadeT = newFadeT;
		}
	}
}
