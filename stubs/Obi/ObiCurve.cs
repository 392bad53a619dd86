// Stand-in for the Obi Rope 4.x plugin's ObiCurve and ObiRopeCursor (the plugin is not on this
// machine): the curve keeps its control points, and its length is measured along the straight
// lines between them; the cursor sets the rope's rest length.
using System.Collections.Generic;
using UnityEngine;

namespace Obi
{
	public class ObiCurve : MonoBehaviour
	{
		public struct ControlPoint
		{
			public enum BezierCPMode { Aligned, Mirrored, Free, AutoSmooth }

			public Vector3 position;
			public Vector3 normal;
			public Vector3 inTangent;
			public Vector3 outTangent;
			public BezierCPMode tangentMode;

			public ControlPoint (Vector3 position, Vector3 normal, Vector3 inTangent, Vector3 outTangent, BezierCPMode tangentMode)
			{
				this.position = position;
				this.normal = normal;
				this.inTangent = inTangent;
				this.outTangent = outTangent;
				this.tangentMode = tangentMode;
			}
		}

		public List<ControlPoint> controlPoints = new List<ControlPoint>();

		public float Length { get; private set; }

		// The length through the control points, in order; accuracy and evaluations are not needed
		// for straight lines.
		public float RecalculateSplineLenght (float acc, int maxevals)
		{
			float length = 0f;
			for (int i = 1; i < controlPoints.Count; i++)
				length += Vector3.Distance(controlPoints[i - 1].position, controlPoints[i].position);
			Length = length;
			return length;
		}
	}

	public class ObiRopeCursor : MonoBehaviour
	{
		public float normalizedCoord;

		public void ChangeLength (float newLength)
		{
			ObiRope rope = GetComponent<ObiRope>();
			if (rope != null) rope.RestLength = newLength;
		}
	}
}
