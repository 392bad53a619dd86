using System;
using System.Collections;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelreRa.Tests
{
	// Starts the game as the start (example/) does, in a temporary working folder, and runs frames.
	public sealed class Game : IDisposable
	{
		readonly string m_PreviousFolder = Directory.GetCurrentDirectory();
		public readonly string folder = Path.Combine(Path.GetTempPath(), "melrera-test-" + Guid.NewGuid().ToString("N"));

		// prepare gets the working folder before the game starts, to put files there (a library,
		// settings) that the start reads.
		public Game (Action<string> prepare = null)
		{
			Directory.CreateDirectory(folder);
			Directory.SetCurrentDirectory(folder);
			prepare?.Invoke(folder);
			Engine.Reset();
			Example.Boot.Start();
			Frames(1);
		}

		public static void Frames (int count)
		{
			for (int i = 0; i < count; i++) Engine.Frame();
		}

		// Runs frames until the condition holds; false after the given real seconds.
		public static bool FramesUntil (Func<bool> condition, float seconds = 5f)
		{
			float end = Time.realtimeSinceStartup + seconds;
			while (!condition())
			{
				if (Time.realtimeSinceStartup > end) return false;
				Engine.Frame();
				System.Threading.Thread.Sleep(1);
			}
			return true;
		}

		// Runs frames at the start's pace (a frame lasts at least 1 / Application.targetFrameRate
		// seconds, default 60 a second, as in Engine.Run, so each has its physics step) until the
		// condition holds; false after the given real seconds.
		public static bool PacedFramesUntil (Func<bool> condition, float seconds)
		{
			float end = Time.realtimeSinceStartup + seconds;
			while (!condition())
			{
				if (Time.realtimeSinceStartup > end) return false;
				float start = Time.realtimeSinceStartup;
				Engine.Frame();
				float frameTime = 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);
				while (Time.realtimeSinceStartup - start < frameTime) System.Threading.Thread.Sleep(1);
			}
			return true;
		}

		// Turns the view towards the point, as the player does with the right button held and the
		// mouse moved by the angle left, at the start's pace until done (false after 10 s). With
		// reach, the player also walks (W) to within it of the point and scrolls a carried item
		// out to it.
		public static bool Steer (Func<Vector3> target, Func<bool> done, float reach = 0f)
		{
			Transform view = Camera.main.transform;
			InputState.SetKey(KeyCode.Mouse1, true);
			try
			{
				return PacedFramesUntil(() =>
				{
					if (done()) return true;
					Vector3 to = target() - view.position;
					float yaw = (Degrees(Math.Atan2(to.x, to.z) - Math.Atan2(view.forward.x, view.forward.z)) + 540f) % 360f - 180f;
					float pitch = Degrees(Math.Asin(to.normalized.y) - Math.Asin(view.forward.y));
					InputState.SetAxis("Mouse X", Mathf.Clamp(yaw / 6f, -1f, 1f));
					InputState.SetAxis("Mouse Y", Mathf.Clamp(pitch / 6f, -1f, 1f));
					if (reach > 0f) InputState.SetKey(KeyCode.W, to.magnitude > reach);
					if (reach > 0f && ObjectGrabber.carriedObject != null)
					{
						float held = Vector3.Distance(ObjectGrabber.carriedObject.GetComponent<Rigidbody>().worldCenterOfMass, view.position);
						InputState.SetAxis("Mouse ScrollWheel", Mathf.Clamp((to.magnitude - held) * 0.2f, -0.05f, 0.05f));
					}
					return false;
				}, 10f);
			}
			finally
			{
				foreach (string axis in new[] { "Mouse X", "Mouse Y", "Mouse ScrollWheel" }) InputState.SetAxis(axis, 0f);
				InputState.SetKey(KeyCode.W, false);
				InputState.SetKey(KeyCode.Mouse1, false);
				PacedFramesUntil(() => false, 0.05f);
			}
		}

		static float Degrees (double radians) { return (float)(radians * 180.0 / Math.PI); }

		public void Dispose ()
		{
			Engine.Reset();
			InputState.SetMousePosition(Vector2.zero);
			// The game's statics outlive a game here: the settings file's path is kept from the first
			// read, the inventory's prefabs by name from the first start, the cursor's lock and the
			// quit that ends a game (which keeps it from being locked again), the start spawner keeps the library it read
			// until its spawning ends, and the inventory builds its pages at its first showing. The
			// next game finds its own.
			typeof(Settings).GetField("_settingsPath", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			foreach (string field in new[] { "isQuitting", "isCursorLocked", "isCursorTempLocked", "autoLocked", "lockButton" })
				typeof(PlayerController).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
			typeof(RandomSystemSpawner).GetField("inited", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
			InventoryMenu.ReloadInventory();
			((IDictionary)typeof(InventoryDatabase).GetField("dictionary", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
			Directory.SetCurrentDirectory(m_PreviousFolder);
			try { Directory.Delete(folder, true); }
			catch (IOException) { }
		}
	}
}
