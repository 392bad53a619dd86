// Stand-in for the Obi Rope 4.x plugin's actors (ObiSolver, ObiActor, ObiRope, the distance
// constraint batch, ParticleData) (the plugin is not on this machine): a rope keeps its settings
// and, when asked for its particles, lays them along its curve's length with one distance
// constraint between each pair of neighbours, so the particle arrays and the batch can be read and
// written. No solver runs: nothing moves.
using System;
using System.Collections;
using UnityEngine;

namespace Obi
{
	[Flags]
	public enum ParticleData
	{
		NONE = 0,
		PRINCIPAL_RADII = 1,
		PHASES = 2
	}

	public class ObiSolver : MonoBehaviour
	{
	}

	public class ObiDistanceConstraintBatch
	{
		// Two particle indices per constraint.
		public int[] springIndices = new int[0];

		public int ConstraintCount { get { return springIndices.Length / 2; } }
	}

	public class ObiDistanceConstraints
	{
		internal readonly ObiDistanceConstraintBatch batch = new ObiDistanceConstraintBatch();

		public ObiDistanceConstraintBatch GetFirstBatch () { return batch; }
	}

	public class ObiActor : MonoBehaviour
	{
		[NonSerialized] bool m_InSolver;

		public ObiSolver Solver { get; set; }

		public Vector3[] principalRadii = new Vector3[0];
		public int[] phases = new int[0];
		public float[] invMasses = new float[0];

		// Joins the solver once, when there is one and the particles have been made.
		public bool AddToSolver (object info)
		{
			if (m_InSolver || Solver == null || invMasses.Length == 0) return false;
			m_InSolver = true;
			return true;
		}

		// The solver would copy the particle data; none runs.
		public void PushDataToSolver (ParticleData data) { }
	}

	public class ObiRope : ObiActor
	{
		[NonSerialized] ObiDistanceConstraints m_DistanceConstraints;

		// Particles per metre of curve.
		public float resolution = 0.5f;

		// Spare particles kept for the rope to grow into.
		public int pooledParticles = 10;

		public float RestLength { get; set; }

		public ObiDistanceConstraints DistanceConstraints
		{
			get { return m_DistanceConstraints ?? (m_DistanceConstraints = new ObiDistanceConstraints()); }
		}

		// Lays the particles along the ObiCurve on this object: resolution per metre of its length
		// (at least one segment) plus the pooled ones, each pair of neighbours along the curve
		// joined by a distance constraint. Done at once; the enumerator yields nothing.
		public IEnumerator GeneratePhysicRepresentationForMesh ()
		{
			ObiCurve curve = GetComponent<ObiCurve>();
			float length = curve != null ? curve.Length : 0f;
			int segments = Mathf.Max(1, Mathf.CeilToInt(length * resolution));
			int count = segments + 1 + Mathf.Max(0, pooledParticles);
			principalRadii = new Vector3[count];
			phases = new int[count];
			invMasses = new float[count];
			for (int i = 0; i < count; i++) invMasses[i] = 1f;
			var springs = new int[segments * 2];
			for (int i = 0; i < segments; i++)
			{
				springs[2 * i] = i;
				springs[2 * i + 1] = i + 1;
			}
			DistanceConstraints.batch.springIndices = springs;
			RestLength = length;
			yield break;
		}
	}
}
