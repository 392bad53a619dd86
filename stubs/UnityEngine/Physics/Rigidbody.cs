// Stand-in for UnityEngine.Rigidbody (the Unity engine is not on this machine): a body that keeps
// its settings and velocities; position and rotation are the transform's. At each physics step
// (Physics.Step) a non-kinematic body falls by gravity, turns by its angular velocity and moves by
// its velocity, lands on the top of a floor and slides on it slowed by friction; nothing else
// pushes it: only a velocity change at a point is applied, and bodies pass through one another.
using System;
using System.Collections.Generic;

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

		// A body at rest: no velocity.
		public bool IsSleeping () { return velocity == Vector3.zero && angularVelocity == Vector3.zero; }

		// The velocity of a world point moving with the body.
		public Vector3 GetPointVelocity (Vector3 worldPoint)
		{
			return velocity + Vector3.Cross(angularVelocity, worldPoint - worldCenterOfMass);
		}

		// VelocityChange (the mode the code uses) changes the velocity by the force and the angular
		// velocity by its torque about the centre of mass, ignoring mass and inertia, as Unity
		// documents; the other modes apply nothing here.
		public void AddForceAtPosition (Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
		{
			if (mode != ForceMode.VelocityChange || isKinematic) return;
			velocity += force;
			angularVelocity += Vector3.Cross(position - worldCenterOfMass, force);
		}

		public void AddRelativeTorque (float x, float y, float z, ForceMode mode = ForceMode.Force) { }

		static readonly Vector3 s_Gravity = new Vector3(0f, -9.81f, 0f);

		// One step: with useGravity the velocity gains gravity; the body turns about its centre of
		// mass and moves. Its box (its non-trigger colliders) does not go down through the top of a
		// floor, a non-trigger collider with no body that the box is over (its centre at or above
		// that top): a body on it loses its downward velocity (no bounce), one falling onto it also
		// its spin; with gravity, friction (its lowest collider's material with the floor's) takes
		// friction x g off its speed along the floor each second, down to a stop.
		internal void Step (float deltaTime, List<Physics.Shape> shapes)
		{
			if (isKinematic) return;
			if (useGravity) velocity += s_Gravity * deltaTime;
			if (angularVelocity != Vector3.zero)
			{
				Vector3 pivot = worldCenterOfMass;
				Quaternion turn = Quaternion.AngleAxis(angularVelocity.magnitude * deltaTime * 180f / Mathf.PI, angularVelocity);
				transform.rotation = turn * transform.rotation;
				transform.position = pivot + turn * (transform.position - pivot);
			}
			Vector3 move = velocity * deltaTime;
			if (Box(shapes, out Bounds box, out Collider bottom) && Floor(shapes, box, out Collider floor, out float top) && box.min.y + move.y < top)
			{
				move.y = top - box.min.y;
				if (box.min.y > top + 0.001f) angularVelocity = Vector3.zero;
				var along = new Vector3(velocity.x, 0f, velocity.z);
				float slowing = useGravity ? PhysicMaterial.Friction(bottom.sharedMaterial, floor.sharedMaterial) * -s_Gravity.y * deltaTime : 0f;
				velocity = along.magnitude > slowing ? along - along.normalized * slowing : Vector3.zero;
			}
			transform.position += move;
		}

		// The box around the body's colliders, and the lowest of them.
		bool Box (List<Physics.Shape> shapes, out Bounds box, out Collider bottom)
		{
			box = new Bounds();
			bottom = null;
			float lowest = float.PositiveInfinity;
			foreach (Physics.Shape shape in shapes)
			{
				if (shape.body != this || shape.collider.isTrigger) continue;
				Bounds b = shape.collider.WorldBounds();
				if (bottom != null) box.Encapsulate(b);
				else box = b;
				if (b.min.y >= lowest) continue;
				lowest = b.min.y;
				bottom = shape.collider;
			}
			return bottom != null;
		}

		// The floor with the highest top under the box.
		static bool Floor (List<Physics.Shape> shapes, Bounds box, out Collider floor, out float top)
		{
			floor = null;
			top = float.NegativeInfinity;
			foreach (Physics.Shape shape in shapes)
			{
				if (shape.body != null || shape.collider.isTrigger) continue;
				Bounds b = shape.collider.WorldBounds();
				if (b.max.y > box.center.y || b.min.x >= box.max.x || b.max.x <= box.min.x || b.min.z >= box.max.z || b.max.z <= box.min.z) continue;
				if (b.max.y <= top) continue;
				top = b.max.y;
				floor = shape.collider;
			}
			return floor != null;
		}
	}
}
