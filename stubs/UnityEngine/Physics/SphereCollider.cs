// Stand-in for Unity's SphereCollider: a sphere (center, radius in local space) whose radius is
// scaled by the largest axis of the transform's lossyScale; rays hit it exactly.
using System;

namespace UnityEngine
{
	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; } = Vector3.zero;

		public float radius { get; set; } = 0.5f;

		private float WorldRadius()
		{
			return Math.Abs(radius) * MaxComponent(Abs(transform.lossyScale));
		}

		internal override Bounds WorldBounds()
		{
			float r = WorldRadius();
			return new Bounds(transform.TransformPoint(center), new Vector3(r, r, r) * 2f);
		}

		internal override bool IntersectRay(Vector3 origin, Vector3 dir, out float t, out Vector3 normal)
		{
			return RaySphere(origin, dir, transform.TransformPoint(center), WorldRadius(), out t, out normal);
		}
	}
}
