// Stand-in for Unity's Collision: what OnCollisionEnter/OnCollisionExit receive, seen from the
// receiving object (collider and gameObject are the other side's).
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

		public GameObject gameObject { get { return m_Collider != null ? m_Collider.gameObject : null; } }

		public Vector3 relativeVelocity { get { return m_RelativeVelocity; } }
	}
}
