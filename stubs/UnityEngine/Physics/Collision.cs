// Stand-in for Unity's Collision: what OnCollisionEnter/OnCollisionExit receive, seen from the
// receiving object (collider, rigidbody, gameObject and transform are the other side's).
namespace UnityEngine
{
	public class Collision
	{
		private readonly Collider m_Collider;
		private readonly Vector3 m_RelativeVelocity;

		internal Collision(Collider other, Vector3 relativeVelocity)
		{
			m_Collider = other;
			m_RelativeVelocity = relativeVelocity;
		}

		public Collider collider { get { return m_Collider; } }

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

		public GameObject gameObject { get { return m_Collider != null ? m_Collider.gameObject : null; } }

		public Vector3 relativeVelocity { get { return m_RelativeVelocity; } }
	}
}
