/*
 * Draws a gizmo line from this object's position along direction times distance, and destroys its
 * GameObject once lifeTime counts below zero.
 */
using UnityEngine;

public class DebugDrawRay : MonoBehaviour {

	public Vector3 direction;
	public float distance;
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
		Gizmos.DrawLine(this.transform.position, this.transform.position+(direction*distance));
	}
}
