// Stand-in for Unity's RaycastHit: what a ray query found (point, normal, distance, collider,
// rigidbody, transform of the rigidbody or else of the collider, textureCoord).
namespace UnityEngine
{
	public struct RaycastHit
	{
		private Collider m_Collider;
		private Vector3 m_Point;
		private Vector3 m_Normal;
		private float m_Distance;

		internal RaycastHit(Collider collider, Vector3 point, Vector3 normal, float distance)
		{
			m_Collider = collider;
			m_Point = point;
			m_Normal = normal;
			m_Distance = distance;
		}

		public Collider collider { get { return m_Collider; } }

		public Vector3 point { get { return m_Point; } }

		public Vector3 normal { get { return m_Normal; } }

		public float distance { get { return m_Distance; } }

		public Rigidbody rigidbody { get { return m_Collider != null ? m_Collider.attachedRigidbody : null; } }

		public Transform transform
		{
			get
			{
				Rigidbody body = rigidbody;
				if (body != null)
					return body.transform;
				return m_Collider != null ? m_Collider.transform : null;
			}
		}

		// Unity gives texture coordinates only for MeshCollider hits; the shapes here are
		// primitives, so this is always zero as Unity reports for them.
		public Vector2 textureCoord { get { return Vector2.zero; } }
	}
}
