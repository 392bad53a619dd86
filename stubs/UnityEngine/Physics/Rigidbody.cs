// Stand-in for UnityEngine.Rigidbody (the Unity engine is not on this machine): a body that keeps
// its settings and velocities; position and rotation are the transform's. Nothing simulates, so
// forces move nothing and no collision or trigger message is ever sent.
using System;

namespace UnityEngine
{
	public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

	public enum CollisionDetectionMode { Discrete = 0, Continuous = 1, ContinuousDynamic = 2, ContinuousSpeculative = 3 }

	[Flags]
	public enum RigidbodyConstraints
	{
		None = 0,
		FreezePositionX = 2,
		FreezePositionY = 4,
		FreezePositionZ = 8,
		FreezePosition = 14,
		FreezeRotationX = 16,
		FreezeRotationY = 32,
		FreezeRotationZ = 64,
		FreezeRotation = 112,
		FreezeAll = 126
	}

	public class Rigidbody : Component
	{
		public bool isKinematic { get; set; }

		public bool useGravity { get; set; } = true;

		public float mass { get; set; } = 1f;

		public Vector3 velocity { get; set; }

		public Vector3 angularVelocity { get; set; }

		public float maxAngularVelocity { get; set; } = 7f;

		public RigidbodyConstraints constraints { get; set; }

		public CollisionDetectionMode collisionDetectionMode { get; set; }

		// In the body's local space.
		public Vector3 centerOfMass { get; set; }

		public Vector3 worldCenterOfMass { get { return transform.TransformPoint(centerOfMass); } }

		public Vector3 inertiaTensor { get; set; } = Vector3.one;

		public Quaternion inertiaTensorRotation { get; set; } = Quaternion.identity;

		public Vector3 position
		{
			get { return transform.position; }
			set { transform.position = value; }
		}

		public Quaternion rotation
		{
			get { return transform.rotation; }
			set { transform.rotation = value; }
		}

		public void MovePosition (Vector3 position) { transform.position = position; }

		public void MoveRotation (Quaternion rot) { transform.rotation = rot; }

		// No colliders shape the body here, so the tensor goes back to the unit default.
		public void ResetInertiaTensor ()
		{
			inertiaTensor = Vector3.one;
			inertiaTensorRotation = Quaternion.identity;
		}

		// A body at rest stays at rest: nothing simulates.
		public bool IsSleeping () { return velocity == Vector3.zero && angularVelocity == Vector3.zero; }

		// The velocity of a world point moving with the body.
		public Vector3 GetPointVelocity (Vector3 worldPoint)
		{
			return velocity + Vector3.Cross(angularVelocity, worldPoint - worldCenterOfMass);
		}

		// Forces act only in a physics step, and none runs.
		public void AddForceAtPosition (Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force) { }

		public void AddRelativeTorque (float x, float y, float z, ForceMode mode = ForceMode.Force) { }
	}
}
