// Stand-in for Unity's GeometryUtility: the camera's six frustum planes (left, right, bottom,
// top, near, far; normals point inwards) and the plane/box test that culls bounds outside them.
using System;

namespace UnityEngine
{
	public static class GeometryUtility
	{
		public static Plane[] CalculateFrustumPlanes(Camera camera)
		{
			Transform t = camera.transform;
			Vector3 p = t.position;
			Quaternion rot = t.rotation;
			Vector3 right = rot * Vector3.right;
			Vector3 up = rot * Vector3.up;
			Vector3 forward = rot * Vector3.forward;
			Plane[] planes = new Plane[6];
			if (camera.orthographic)
			{
				float hh = camera.orthographicSize;
				float hw = hh * camera.aspect;
				planes[0] = new Plane(right, p - right * hw);
				planes[1] = new Plane(-right, p + right * hw);
				planes[2] = new Plane(up, p - up * hh);
				planes[3] = new Plane(-up, p + up * hh);
			}
			else
			{
				float hh = (float)Math.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
				float hw = hh * camera.aspect;
				planes[0] = new Plane(right + forward * hw, p);
				planes[1] = new Plane(-right + forward * hw, p);
				planes[2] = new Plane(up + forward * hh, p);
				planes[3] = new Plane(-up + forward * hh, p);
			}
			planes[4] = new Plane(forward, p + forward * camera.nearClipPlane);
			planes[5] = new Plane(-forward, p + forward * camera.farClipPlane);
			return planes;
		}

		// False when the box lies wholly behind any plane; true when inside or crossing.
		public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
		{
			Vector3 c = bounds.center;
			Vector3 e = bounds.extents;
			foreach (Plane plane in planes)
			{
				Vector3 n = plane.normal;
				float reach = Math.Abs(n.x) * e.x + Math.Abs(n.y) * e.y + Math.Abs(n.z) * e.z;
				if (Vector3.Dot(n, c) + plane.distance + reach < 0f)
					return false;
			}
			return true;
		}
	}
}
