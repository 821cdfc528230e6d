// Stand-in for Unity's Rigidbody: velocity, isKinematic, useGravity, mass, drag and AddForce.
// Forces are gathered and applied at the next Physics.Simulate step, which moves the transform
// by the velocity (gravity and drag included). There is no collision response.
using System;

namespace UnityEngine
{
	public enum ForceMode
	{
		Force = 0,
		Impulse = 1,
		VelocityChange = 2,
		Acceleration = 5
	}

	public class Rigidbody : Component
	{
		// Acceleration from Force/Acceleration modes and velocity change from
		// Impulse/VelocityChange modes, waiting for the next step.
		private Vector3 pendingAcceleration;
		private Vector3 pendingVelocityChange;

		public Vector3 velocity { get; set; }

		public bool isKinematic { get; set; }

		public bool useGravity { get; set; } = true;

		public float mass { get; set; } = 1f;

		public float drag { get; set; }

		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
			if (isKinematic)
				return;
			float m = Math.Max(mass, 1e-7f);
			switch (mode)
			{
				case ForceMode.Force:
					pendingAcceleration += force / m;
					break;
				case ForceMode.Acceleration:
					pendingAcceleration += force;
					break;
				case ForceMode.Impulse:
					pendingVelocityChange += force / m;
					break;
				case ForceMode.VelocityChange:
					pendingVelocityChange += force;
					break;
			}
		}

		internal void Step(float dt)
		{
			if (isKinematic)
			{
				pendingAcceleration = Vector3.zero;
				pendingVelocityChange = Vector3.zero;
				return;
			}
			Vector3 v = velocity + pendingVelocityChange + pendingAcceleration * dt;
			if (useGravity)
				v += Physics.gravity * dt;
			v *= Mathf.Clamp01(1f - drag * dt);
			pendingAcceleration = Vector3.zero;
			pendingVelocityChange = Vector3.zero;
			velocity = v;
			transform.position = transform.position + v * dt;
		}
	}
}
