using UnityEngine;
using UnityEngine.StandIn;

namespace Example
{
	// The assets the first scene holds or Resources.Load finds: the database ScriptableObjects
	// and blank placeholder prefabs (the game's asset files are not on this machine).
	public static class Assets
	{
		public static ScriptableObject[] databases;

		public static void Build ()
		{
			var inventory = ScriptableObject.CreateInstance<InventoryDatabase>();
			inventory.name = "InventoryDatabase";
			var layers = ScriptableObject.CreateInstance<LayerDatabase>();
			layers.name = "LayerDatabase";
			var curves = ScriptableObject.CreateInstance<GameSystemCurveDatabase>();
			curves.name = "GameSystemCurveDatabase";
			Engine.FillSerializedFields(curves);
			var tvCurves = ScriptableObject.CreateInstance<TVCurves>();
			tvCurves.name = "TVCurves";
			Engine.FillSerializedFields(tvCurves);
			Resources.Register("Curves/TVCurves", tvCurves);
			databases = new ScriptableObject[] { inventory, layers, curves };
		}
	}
}
