/*
 * Spawns a temporary GameObject carrying DebugDrawSphere or DebugDrawRay and sets its fields. The
 * component then draws gizmos and destroys itself when its lifetime runs out. Shorter overloads
 * fill in 5 seconds and magenta.
 */
using UnityEngine;

public static class DebugDrawer {

	const float DefaultLifeTime = 5f;

	public static void DrawSphere(Vector3 position, float radius) {
		DrawSphere(position, radius, DefaultLifeTime);
	}

	public static void DrawSphere(Vector3 position, float radius, float lifeTime) {
		DrawSphere(position, radius, lifeTime, Color.magenta);
	}

	public static void DrawSphere(Vector3 position, float radius, float lifeTime, Color color) {
		var go = new GameObject("DebugSphere", typeof(DebugDrawSphere));
		// DontSave keeps the helper object out of saved scenes.
		go.hideFlags = HideFlags.DontSave;
		var component = go.GetComponent<DebugDrawSphere>();
		
		go.transform.position = position;
		component.radius = radius;
		component.lifeTime = lifeTime;
		component.color = color;
	}
	
	public static void DrawRay(Ray ray, float distance) {
		DrawRay(ray.origin, ray.direction, distance, DefaultLifeTime);
	}
	
	public static void DrawRay(Ray ray, float distance, float lifeTime) {
		DrawRay(ray.origin, ray.direction, distance, lifeTime);
	}

	public static void DrawRay(Vector3 origin, Vector3 direction, float distance) {
		DrawRay(origin, direction, distance, DefaultLifeTime);
	}

	public static void DrawRay(Vector3 origin, Vector3 direction, float distance, float lifeTime) {
		DrawRay(origin, direction, distance, lifeTime, Color.magenta);
	}
	
	public static void DrawRay(Vector3 origin, Vector3 direction, float distance, float lifeTime, Color color) {
		var go = new GameObject("DebugRay", typeof(DebugDrawRay));
		go.hideFlags = HideFlags.DontSave;
		var component = go.GetComponent<DebugDrawRay>();

		go.transform.position = origin;
		// The direction is normalized, so distance alone sets the drawn length.
		component.direction = direction.normalized;
		component.distance = distance;
		component.lifeTime = lifeTime;
		component.color = color;
	}
}
