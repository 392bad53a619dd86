// Stand-in for UnityEngine.LayerMask: a bit mask of the 32 layers, and the table of layer names.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct LayerMask
	{
		// Unity's built-in layers; the project's own layers are registered at start with SetLayerName.
		private static readonly string[] layerNames =
		{
			"Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
			"", "", "", "", "", "", "", "",
			"", "", "", "", "", "", "", "",
			"", "", "", "", "", "", "", "",
		};

		// Bit n set means layer n is in the mask.
		public int value;

		public static implicit operator int (LayerMask mask) { return mask.value; }

		public static implicit operator LayerMask (int intVal)
		{
			LayerMask mask;
			mask.value = intVal;
			return mask;
		}

		// Names a layer, as the project's tag and layer settings would; not part of Unity's API.
		public static void SetLayerName (int layer, string layerName)
		{
			if (layer < 0 || layer >= layerNames.Length)
			{
				throw new ArgumentOutOfRangeException(nameof(layer), "Layers are numbered 0 to 31.");
			}
			layerNames[layer] = layerName ?? "";
		}

		// The layer's index, or -1 if no layer has that name.
		public static int NameToLayer (string layerName)
		{
			if (string.IsNullOrEmpty(layerName))
			{
				return -1;
			}
			return Array.IndexOf(layerNames, layerName);
		}
	}
}
