// Stand-in for the Obi Rope 4.x plugin's colliders, handles and renderer (ObiCollider,
// ObiRigidbody, ObiCollisionMaterial, ObiParticleHandle, ObiRopeExtrudedRenderer) (the plugin is
// not on this machine): they keep their settings; nothing collides, is pinned or drawn.
using System.Collections.Generic;
using UnityEngine;

namespace Obi
{
	public class ObiCollisionMaterial : ScriptableObject
	{
	}

	public class ObiRigidbody : MonoBehaviour
	{
	}

	public class ObiCollider : MonoBehaviour
	{
		public Collider SourceCollider { get; set; }

		public ObiCollisionMaterial CollisionMaterial { get; set; }

		public int Phase { get; set; }

		public float Thickness { get; set; }

		public bool UseDistanceFields { get; set; }

		public void SetSourceCollider (Collider collider) { SourceCollider = collider; }
	}

	public class ObiParticleHandle : MonoBehaviour
	{
		struct Particle
		{
			public int index;
			public Vector3 position;
			public Quaternion orientation;
			public float invMass;
			public float invRotationalMass;
		}

		public ObiActor Actor { get; set; }

		// The pinned particles, kept; nothing pins them.
		readonly List<Particle> m_Particles = new List<Particle>();

		public void AddParticle (int index, Vector3 position, Quaternion orientation, float invMass, float invRotationalMass)
		{
			m_Particles.Add(new Particle { index = index, position = position, orientation = orientation, invMass = invMass, invRotationalMass = invRotationalMass });
		}
	}

	public class ObiRopeExtrudedRenderer : MonoBehaviour
	{
		public float sectionThicknessScale = 1f;
	}
}
