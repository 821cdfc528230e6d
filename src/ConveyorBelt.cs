/*
 * Scrolls a belt texture. Each MoveForward call, which the caller must make every step, adds speed
 * times dt to a position, and that position is written to the shader's U and V scroll parameters,
 * scaled per axis by directionModifiers.
 */
using UnityEngine;

public class ConveyorBelt : MonoBehaviour {
	
	public Renderer beltRenderer;
	private float currentPosition = 0.0f;
	
	public float BeltPosition { get { return currentPosition; } set { currentPosition = value; } }
	
	public float movementSpeed = 1.0f;
	
	public Vector2 directionModifiers = Vector2.up;
	
	public void MoveForward(float dt) {
		currentPosition += movementSpeed * dt;
		
		if (beltRenderer != null) {
			// With the default directionModifiers (0,1), only _ScrollV changes. The position keeps
			// growing and never wraps.
			beltRenderer.material.SetFloat("_ScrollU", currentPosition*directionModifiers.x);
			beltRenderer.material.SetFloat("_ScrollV", currentPosition*directionModifiers.y);
		}
	}
}
