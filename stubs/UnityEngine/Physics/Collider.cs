// Stand-in for Unity's Collider base class: a shape on a GameObject that rays and the overlap
// pass of Physics.Simulate can find. enabled, isTrigger, bounds (world axis-aligned box),
// attachedRigidbody and Collider.Raycast; each subclass gives its world-space shape from its
// transform (position, rotation, lossyScale).
using System;

namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;

		public bool isTrigger { get; set; }

		// The Rigidbody on this object or the nearest parent that has one.
		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody body = t.GetComponent<Rigidbody>();
					if (body != null)
						return body;
				}
				return null;
			}
		}

		// World axis-aligned bounds; empty (centre and size zero) while the collider is disabled
		// or its object inactive, as in Unity.
		public Bounds bounds
		{
			get { return IsLive ? WorldBounds() : new Bounds(Vector3.zero, Vector3.zero); }
		}

		// Casts the ray against this collider only (layers and triggers are not considered).
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = default(RaycastHit);
			if (!IsLive)
				return false;
			return Cast(ray.origin, ray.direction, maxDistance, out hitInfo);
		}

		internal bool IsLive
		{
			get { return this != null && enabled && gameObject.activeInHierarchy; }
		}

		internal virtual Bounds WorldBounds()
		{
			return new Bounds(transform.position, Vector3.zero);
		}

		// t is the distance along the normalized direction; rays starting inside the shape miss.
		internal virtual bool IntersectRay(Vector3 origin, Vector3 dir, out float t, out Vector3 normal)
		{
			t = 0f;
			normal = Vector3.zero;
			return false;
		}

		internal bool Cast(Vector3 origin, Vector3 direction, float maxDistance, out RaycastHit hitInfo)
		{
			hitInfo = default(RaycastHit);
			if (direction.sqrMagnitude <= 0f)
				return false;
			Vector3 dir = direction.normalized;
			if (!IntersectRay(origin, dir, out float t, out Vector3 normal) || t > maxDistance)
				return false;
			hitInfo = new RaycastHit(this, origin + dir * t, normal, t);
			return true;
		}

		// ---- shape helpers shared by the subclasses ----

		internal static Vector3 Abs(Vector3 v)
		{
			return new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));
		}

		internal static float MaxComponent(Vector3 v)
		{
			return Math.Max(v.x, Math.Max(v.y, v.z));
		}

		// Ray against the axis-aligned box [-half, half]; origin and dir already in box space.
		internal static bool RayBox(Vector3 o, Vector3 d, Vector3 half, out float t, out Vector3 normal)
		{
			t = 0f;
			normal = Vector3.zero;
			float tmin = float.NegativeInfinity;
			float tmax = float.PositiveInfinity;
			int axis = -1;
			float sign = 0f;
			for (int i = 0; i < 3; i++)
			{
				float oi = o[i], di = d[i], hi = half[i];
				if (Math.Abs(di) < 1e-12f)
				{
					if (oi < -hi || oi > hi)
						return false;
					continue;
				}
				float t1 = (-hi - oi) / di;
				float t2 = (hi - oi) / di;
				float near = Math.Min(t1, t2), far = Math.Max(t1, t2);
				if (near > tmin)
				{
					tmin = near;
					axis = i;
					sign = di > 0f ? -1f : 1f;
				}
				if (far < tmax)
					tmax = far;
			}
			if (axis < 0 || tmin > tmax || tmin < 0f)
				return false;
			t = tmin;
			Vector3 n = Vector3.zero;
			n[axis] = sign;
			normal = n;
			return true;
		}

		// Ray against a sphere; false when the origin is inside or the sphere is behind.
		internal static bool RaySphere(Vector3 o, Vector3 d, Vector3 c, float r, out float t, out Vector3 normal)
		{
			t = 0f;
			normal = Vector3.zero;
			Vector3 oc = o - c;
			float b = Vector3.Dot(oc, d);
			float cc = Vector3.Dot(oc, oc) - r * r;
			if (cc < 0f)
				return false;
			float disc = b * b - cc;
			if (disc < 0f)
				return false;
			float hit = -b - (float)Math.Sqrt(disc);
			if (hit < 0f)
				return false;
			t = hit;
			normal = r > 0f ? (o + d * t - c) / r : -d;
			return true;
		}

		// Ray against the capsule around segment a-b with radius r.
		internal static bool RayCapsule(Vector3 o, Vector3 d, Vector3 a, Vector3 b, float r, out float t, out Vector3 normal)
		{
			t = 0f;
			normal = Vector3.zero;
			Vector3 ba = b - a;
			float baba = Vector3.Dot(ba, ba);
			if (baba < 1e-12f)
				return RaySphere(o, d, a, r, out t, out normal);

			// Origin inside the capsule: no hit.
			Vector3 oa = o - a;
			float s = Mathf.Clamp01(Vector3.Dot(oa, ba) / baba);
			if ((o - (a + ba * s)).sqrMagnitude < r * r)
				return false;

			bool found = false;
			float best = float.PositiveInfinity;

			Vector3 dPerp = d - ba * (Vector3.Dot(d, ba) / baba);
			Vector3 oPerp = oa - ba * (Vector3.Dot(oa, ba) / baba);
			float qa = Vector3.Dot(dPerp, dPerp);
			if (qa > 1e-12f)
			{
				float qb = 2f * Vector3.Dot(dPerp, oPerp);
				float qc = Vector3.Dot(oPerp, oPerp) - r * r;
				float disc = qb * qb - 4f * qa * qc;
				if (disc >= 0f)
				{
					float tc = (-qb - (float)Math.Sqrt(disc)) / (2f * qa);
					if (tc >= 0f)
					{
						Vector3 p = o + d * tc;
						float y = Vector3.Dot(p - a, ba) / baba;
						if (y >= 0f && y <= 1f)
						{
							found = true;
							best = tc;
							normal = (p - (a + ba * y)).normalized;
						}
					}
				}
			}
			if (RaySphere(o, d, a, r, out float ta, out Vector3 na) && ta < best)
			{
				found = true;
				best = ta;
				normal = na;
			}
			if (RaySphere(o, d, b, r, out float tb, out Vector3 nb) && tb < best)
			{
				found = true;
				best = tb;
				normal = nb;
			}
			t = best;
			return found;
		}

		// World bounds of a capsule given its end points and radius.
		internal static Bounds CapsuleBounds(Vector3 a, Vector3 b, float r)
		{
			Vector3 min = Vector3.Min(a, b) - new Vector3(r, r, r);
			Vector3 max = Vector3.Max(a, b) + new Vector3(r, r, r);
			return new Bounds((min + max) * 0.5f, max - min);
		}

		// World end points and radius of a capsule described in local space
		// (centre, radius, height along axis 0 = X, 1 = Y, 2 = Z).
		internal void CapsuleWorld(Vector3 center, float radius, float height, int direction, out Vector3 a, out Vector3 b, out float r)
		{
			Vector3 s = Abs(transform.lossyScale);
			int axis = Mathf.Clamp(direction, 0, 2);
			float axisScale = s[axis];
			float radiusScale = Math.Max(s[(axis + 1) % 3], s[(axis + 2) % 3]);
			r = Math.Abs(radius) * radiusScale;
			float half = Math.Max(Math.Abs(height) * axisScale * 0.5f, r);
			Vector3 localAxis = Vector3.zero;
			localAxis[axis] = 1f;
			Vector3 worldAxis = transform.rotation * localAxis;
			Vector3 c = transform.TransformPoint(center);
			a = c - worldAxis * (half - r);
			b = c + worldAxis * (half - r);
		}
	}
}
