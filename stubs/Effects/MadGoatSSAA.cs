// Stand-in for MadGoat SSAA (super-sampling for the camera; the asset is not on this machine):
// nothing is rendered; the static "set all" calls store the settings on every SSAA component in
// the scene, as the asset does.
using UnityEngine;

namespace MadGoat.SSAA
{
	public enum Filter { POINT, BILINEAR, BICUBIC }

	public class MadGoatSSAA : MonoBehaviour
	{
		public float multiplier = 1f;
		public bool useFilter;
		public Filter filterType = Filter.BILINEAR;
		public float sharpness;
		public float sampleDistance = 1f;

		public static void SetAllAsScale (float multiplier)
		{
			foreach (MadGoatSSAA ssaa in FindObjectsOfType<MadGoatSSAA>()) ssaa.multiplier = multiplier;
		}

		public static void SetAllDownsamplingSettings (bool use)
		{
			foreach (MadGoatSSAA ssaa in FindObjectsOfType<MadGoatSSAA>()) ssaa.useFilter = use;
		}

		public static void SetAllDownsamplingSettings (Filter filterType, float sharpnessfactor, float sampledist)
		{
			foreach (MadGoatSSAA ssaa in FindObjectsOfType<MadGoatSSAA>())
			{
				ssaa.useFilter = true;
				ssaa.filterType = filterType;
				ssaa.sharpness = sharpnessfactor;
				ssaa.sampleDistance = sampledist;
			}
		}
	}
}
