// Stand-in for Unity's Physics: gravity, ray queries (Raycast, RaycastAll) against the live
// colliders of the loaded scenes, honouring layer masks and triggers, and the fixed-step
// Simulate the engine calls after FixedUpdate: rigidbodies move, then overlapping collider
// pairs (by world bounds) get OnTriggerEnter/Exit or OnCollisionEnter/Exit.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum QueryTriggerInteraction
	{
		UseGlobal = 0,
		Ignore = 1,
		Collide = 2
	}

	public static class Physics
	{
		public const int IgnoreRaycastLayer = 1 << 2;
		public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

		public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Nearest(origin, direction, maxDistance, layerMask, queryTriggerInteraction, out hitInfo);
		}

		public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Nearest(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction, out RaycastHit hitInfo);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Nearest(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction, out hitInfo);
		}

		// All hits along the ray, one per collider, in no particular order (as in Unity).
		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach (Collider collider in QueryColliders(layerMask, queryTriggerInteraction))
			{
				if (collider.Cast(ray.origin, ray.direction, maxDistance, out RaycastHit hit))
					hits.Add(hit);
			}
			return hits.ToArray();
		}

		private static bool Nearest(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction query, out RaycastHit hitInfo)
		{
			hitInfo = default(RaycastHit);
			bool found = false;
			foreach (Collider collider in QueryColliders(layerMask, query))
			{
				if (collider.Cast(origin, direction, maxDistance, out RaycastHit hit) && (!found || hit.distance < hitInfo.distance))
				{
					hitInfo = hit;
					found = true;
				}
			}
			return found;
		}

		// Live colliders on a layer in the mask; triggers are included unless the query says
		// Ignore (UseGlobal follows Unity's default of hitting triggers).
		private static IEnumerable<Collider> QueryColliders(int layerMask, QueryTriggerInteraction query)
		{
			foreach (Collider collider in Object.FindObjectsOfType<Collider>())
			{
				if (!collider.IsLive)
					continue;
				if ((layerMask & (1 << collider.gameObject.layer)) == 0)
					continue;
				if (collider.isTrigger && query == QueryTriggerInteraction.Ignore)
					continue;
				yield return collider;
			}
		}

		// ---- simulation ----

		private sealed class Contact
		{
			public Collider a;
			public Collider b;
			public bool trigger;
		}

		private static Dictionary<(int, int), Contact> contacts = new Dictionary<(int, int), Contact>();

		internal static void Simulate(float dt)
		{
			foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>())
			{
				if (body != null && body.gameObject.activeInHierarchy)
					body.Step(dt);
			}

			List<Collider> live = new List<Collider>();
			List<Bounds> boxes = new List<Bounds>();
			List<Rigidbody> bodies = new List<Rigidbody>();
			foreach (Collider collider in Object.FindObjectsOfType<Collider>())
			{
				if (collider.IsLive)
				{
					live.Add(collider);
					boxes.Add(collider.WorldBounds());
					bodies.Add(collider.attachedRigidbody);
				}
			}

			Dictionary<(int, int), Contact> now = new Dictionary<(int, int), Contact>();
			for (int i = 0; i < live.Count; i++)
			{
				for (int j = i + 1; j < live.Count; j++)
				{
					Rigidbody ra = bodies[i], rb = bodies[j];
					if ((object)ra == null && (object)rb == null)
						continue;
					if ((object)ra == (object)rb)
						continue;
					Collider a = live[i], b = live[j];
					bool trigger = a.isTrigger || b.isTrigger;
					// Collision messages need a body that is not kinematic; trigger messages any body.
					if (!trigger && !((ra != null && !ra.isKinematic) || (rb != null && !rb.isKinematic)))
						continue;
					if (!boxes[i].Intersects(boxes[j]))
						continue;
					if (a.GetInstanceID() > b.GetInstanceID())
					{
						Collider swap = a;
						a = b;
						b = swap;
					}
					now[(a.GetInstanceID(), b.GetInstanceID())] = new Contact { a = a, b = b, trigger = trigger };
				}
			}

			Dictionary<(int, int), Contact> before = contacts;
			contacts = now;

			foreach (KeyValuePair<(int, int), Contact> pair in now)
			{
				if (!before.TryGetValue(pair.Key, out Contact old) || old.trigger != pair.Value.trigger)
					Notify(pair.Value, true);
			}
			foreach (KeyValuePair<(int, int), Contact> pair in before)
			{
				// A pair that ends because a collider was destroyed, disabled or deactivated gets no
				// exit message, as in Unity.
				if (now.ContainsKey(pair.Key) || !pair.Value.a.IsLive || !pair.Value.b.IsLive)
					continue;
				Notify(pair.Value, false);
			}
		}

		private static void Notify(Contact contact, bool enter)
		{
			if (contact.trigger)
			{
				string message = enter ? "OnTriggerEnter" : "OnTriggerExit";
				Send(contact.a, message, contact.b);
				Send(contact.b, message, contact.a);
			}
			else
			{
				string message = enter ? "OnCollisionEnter" : "OnCollisionExit";
				Vector3 va = Velocity(contact.a), vb = Velocity(contact.b);
				Send(contact.a, message, new Collision(contact.b, va - vb));
				Send(contact.b, message, new Collision(contact.a, vb - va));
			}
		}

		private static Vector3 Velocity(Collider collider)
		{
			Rigidbody body = collider.attachedRigidbody;
			return body != null ? body.velocity : Vector3.zero;
		}

		// The collider's object gets the message, and the object of its rigidbody too when that
		// is a parent.
		private static void Send(Collider receiver, string message, object argument)
		{
			if (receiver == null)
				return;
			GameObject self = receiver.gameObject;
			self.SendMessage(message, argument, SendMessageOptions.DontRequireReceiver);
			Rigidbody body = receiver.attachedRigidbody;
			if (body != null && body.gameObject != self && body.gameObject != null)
				body.gameObject.SendMessage(message, argument, SendMessageOptions.DontRequireReceiver);
		}
	}
}
