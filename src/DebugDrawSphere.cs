/*
 * Draws a gizmo sphere at this object's position and destroys its GameObject once lifeTime counts
 * below zero.
 */
using UnityEngine;

public class DebugDrawSphere : MonoBehaviour {

	public float radius;
	public float lifeTime;
	public Color color = Color.magenta;

	void Update() {
		lifeTime -= Time.deltaTime;
		if (lifeTime < 0.0f) {
			Destroy(this.gameObject);
		}
	}

	void OnDrawGizmos() {
		Gizmos.color = color;
		Gizmos.DrawSphere(this.transform.position, radius);
	}
}
