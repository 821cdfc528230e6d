// Stand-in for Unity's BoxCollider: an oriented box (center, size in local space) scaled by the
// transform's lossyScale and turned by its rotation; rays hit it exactly.
namespace UnityEngine
{
	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; } = Vector3.zero;

		public Vector3 size { get; set; } = Vector3.one;

		private Vector3 WorldHalfSize()
		{
			return Abs(Vector3.Scale(size, transform.lossyScale)) * 0.5f;
		}

		internal override Bounds WorldBounds()
		{
			Quaternion rot = transform.rotation;
			Vector3 half = WorldHalfSize();
			Vector3 extents = Abs(rot * Vector3.right) * half.x + Abs(rot * Vector3.up) * half.y + Abs(rot * Vector3.forward) * half.z;
			return new Bounds(transform.TransformPoint(center), extents * 2f);
		}

		internal override bool IntersectRay(Vector3 origin, Vector3 dir, out float t, out Vector3 normal)
		{
			Quaternion rot = transform.rotation;
			Quaternion inv = Quaternion.Inverse(rot);
			Vector3 localOrigin = inv * (origin - transform.TransformPoint(center));
			Vector3 localDir = inv * dir;
			if (!RayBox(localOrigin, localDir, WorldHalfSize(), out t, out Vector3 localNormal))
			{
				normal = Vector3.zero;
				return false;
			}
			normal = rot * localNormal;
			return true;
		}
	}
}
