// Stand-in for Unity's Camera: projection settings and the point/ray conversions between world,
// viewport and screen space with Unity's conventions (the camera looks down +Z of its
// transform, whose scale is ignored; screen origin bottom-left, size Screen.width x height;
// the z of a screen/viewport point is the depth along the camera's forward).
using System;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		// First enabled, active camera tagged "MainCamera".
		public static Camera main
		{
			get
			{
				foreach (Camera camera in FindObjectsOfType<Camera>())
				{
					if (camera != null && camera.isActiveAndEnabled && camera.CompareTag("MainCamera"))
						return camera;
				}
				return null;
			}
		}

		public float fieldOfView { get; set; } = 60f;

		public bool orthographic { get; set; }

		public float orthographicSize { get; set; } = 5f;

		public float nearClipPlane { get; set; } = 0.3f;

		public float farClipPlane { get; set; } = 1000f;

		public float depth { get; set; }

		public int cullingMask { get; set; } = -1;

		public int pixelWidth { get { return Screen.width; } }

		public int pixelHeight { get { return Screen.height; } }

		public float aspect
		{
			get { return pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f; }
		}

		// Half extents of the view at depth 1 (perspective) or in world units (orthographic).
		private void HalfSize(out float halfWidth, out float halfHeight)
		{
			if (orthographic)
				halfHeight = orthographicSize;
			else
				halfHeight = (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			halfWidth = halfHeight * aspect;
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			HalfSize(out float hw, out float hh);
			float scale = orthographic ? 1f : local.z;
			return new Vector3(local.x / (scale * hw) * 0.5f + 0.5f, local.y / (scale * hh) * 0.5f + 0.5f, local.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			HalfSize(out float hw, out float hh);
			float scale = orthographic ? 1f : position.z;
			Vector3 local = new Vector3((position.x - 0.5f) * 2f * hw * scale, (position.y - 0.5f) * 2f * hh * scale, position.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(ScreenToViewport(position));
		}

		// A ray from the near plane through the screen point (z ignored); perspective rays start
		// their direction at the camera position, orthographic ones run along forward.
		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 v = ScreenToViewport(position);
			Vector3 origin = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane));
			Vector3 direction = orthographic ? transform.rotation * Vector3.forward : origin - transform.position;
			return new Ray(origin, direction);
		}

		private Vector3 ScreenToViewport(Vector3 position)
		{
			float w = pixelWidth, h = pixelHeight;
			return new Vector3(w > 0f ? position.x / w : 0f, h > 0f ? position.y / h : 0f, position.z);
		}
	}
}
