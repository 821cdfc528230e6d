// Stand-in for Unity's CapsuleCollider: a capsule (center, radius, height, direction 0/1/2 =
// X/Y/Z in local space) scaled by the transform's lossyScale; rays hit it exactly.
namespace UnityEngine
{
	public class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; } = Vector3.zero;

		public float radius { get; set; } = 0.5f;

		public float height { get; set; } = 2f;

		public int direction { get; set; } = 1;

		internal override Bounds WorldBounds()
		{
			CapsuleWorld(center, radius, height, direction, out Vector3 a, out Vector3 b, out float r);
			return CapsuleBounds(a, b, r);
		}

		internal override bool IntersectRay(Vector3 origin, Vector3 dir, out float t, out Vector3 normal)
		{
			CapsuleWorld(center, radius, height, direction, out Vector3 a, out Vector3 b, out float r);
			return RayCapsule(origin, dir, a, b, r, out t, out normal);
		}
	}
}
