/*
 * Flashes a digit sprite. ShowNumber picks the sprite by index and fades alpha up toward full.
 * Update holds it for visibleTime, then fades it out. SetCurrentColor writes the alpha into the
 * material's _Color, and Start applies the initial alpha of 0, so the digit starts hidden.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class CountingHudNumber : MonoBehaviour {
	
	public Sprite[] numberSprites;
	
	private float minAlpha = 0.0f;
	private float maxAlpha = 1.0f;
	private float currentAlpha;
	private float desiredAlpha;
	
	private float alphaVelocity = 0.0f;
	public float smoothTime = 0.4f;
	private float maxSmoothSpeed = 5f;
	
	private float visibleTime = 0.6f;
	private bool visible;
	private float timer;
	
	private SpriteRenderer spriteRenderer;
	
	void Awake() {
		spriteRenderer = GetComponent<SpriteRenderer>();
	}
	
	void Start() {
		SetCurrentColor();
	}
	
	public void ShowNumber(int number) {
		// An out-of-range number or a missing array only starts a fade-out and keeps the old
		// sprite. A valid call restarts the hold timer.
		if (numberSprites != null && number >= 0 && number < numberSprites.Length) {
			Sprite numberSprite = numberSprites[number];
			spriteRenderer.sprite = numberSprite;
			
			desiredAlpha = maxAlpha;
			visible = true;
			timer = 0;
		} else {
			desiredAlpha = minAlpha;
		}
	}
	
	void Update() {
		if (visible) {
			timer += Time.deltaTime;
			if (timer >= visibleTime) {
				desiredAlpha = minAlpha;
				visible = false;
			}
		}
		if (currentAlpha != desiredAlpha) {
			// The fade speed is capped at maxSmoothSpeed alpha units per second.
			currentAlpha = Mathf.SmoothDamp(currentAlpha, desiredAlpha, ref alphaVelocity, smoothTime, maxSmoothSpeed, Time.deltaTime);
			SetCurrentColor();
		}
	}
	
	private void SetCurrentColor() {
		Color color = spriteRenderer.material.GetColor("_Color");
		spriteRenderer.material.SetColor("_Color", new Color(color.r, color.g, color.b, currentAlpha));
	}
}
