// Stand-in for Unity's CharacterController as a collider: an upright capsule (center, radius,
// height along local Y). Only its shape is modelled; Shadow.cs reads radius.
namespace UnityEngine
{
	public class CharacterController : Collider
	{
		public Vector3 center { get; set; } = Vector3.zero;

		public float radius { get; set; } = 0.5f;

		public float height { get; set; } = 2f;

		internal override Bounds WorldBounds()
		{
			CapsuleWorld(center, radius, height, 1, out Vector3 a, out Vector3 b, out float r);
			return CapsuleBounds(a, b, r);
		}

		internal override bool IntersectRay(Vector3 origin, Vector3 dir, out float t, out Vector3 normal)
		{
			CapsuleWorld(center, radius, height, 1, out Vector3 a, out Vector3 b, out float r);
			return RayCapsule(origin, dir, a, b, r, out t, out normal);
		}
	}
}
