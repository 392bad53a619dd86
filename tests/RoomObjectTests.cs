using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Mirror;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace MelreRa.Tests
{
	public class RoomObjectTests
	{
		// With start_spawn 2 the room's spawn points put a console of a library medium, with a game
		// of it to start with, and a console without one, where they stand; the points then turn
		// off. Each console's cable plug takes the medium's name, given to the console after it was
		// made.
		[Fact]
		public void StartSpawnPutsConsolesOfTheLibraryAtTheSpawnPoints ()
		{
			using (new Game(folder =>
			{
				Directory.CreateDirectory("Games/NES");
				File.WriteAllText("Games/NES/Alpha.nes", "alpha");
				Directory.CreateDirectory("Games/SNES");
				File.WriteAllText("Games/SNES/Gamma.sfc", "gamma");
				Directory.CreateDirectory("Saved Data");
				File.WriteAllText("Saved Data/settings.ini", "start_spawn = \"2\"\r\n");
				foreach (string field in new[] { "_settingsPath", "inited" })
					typeof(Settings).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			}))
			{
				RandomSystemSpawner[] points = Object.FindObjectsOfType<RandomSystemSpawner>();
				Assert.True(Game.FramesUntil(() => points.All(point => !point.gameObject.activeSelf)));
				GameSystem[] consoles = Object.FindObjectsOfType<GameSystem>().Where(system => system.name == "Generic_System(Clone)").OrderBy(system => system.transform.position.x).ToArray();
				Assert.Equal(2, consoles.Length);
				Assert.All(consoles, console => Assert.NotEqual(0u, console.GetComponent<NetworkIdentity>().netId));
				// Where the points stand (bodies may have fallen since).
				Assert.Equal(new Vector2(-0.6f, 1.5f), new Vector2(consoles[0].transform.position.x, consoles[0].transform.position.z));
				Assert.Equal(new Vector2(0.6f, 1.5f), new Vector2(consoles[1].transform.position.x, consoles[1].transform.position.z));
				Assert.Contains(consoles[0].GamePath, new[] { "Games/NES/Alpha.nes", "Games/SNES/Gamma.sfc" });
				Assert.True(string.IsNullOrEmpty(consoles[1].GamePath));
				Assert.All(consoles, console => Assert.Equal(new[] { console.systemName }, console.GetComponentInChildren<CableSocket>().plug.systemNames));
			}
		}

		// With start_spawn 3 and two media of one game each, the first point's console gets one
		// medium's game and the games-only point (x 0) puts the other medium's game in front of it,
		// where it comes to rest on the floor.
		[Fact]
		public void GamesOnlyPointSpawnsTheOtherMediumsGame ()
		{
			using (CoreTests.StartWithSettings("start_spawn = \"3\"\r\nrandom_events = \"0\"", folder =>
			{
				GamesTests.WriteGame("Games/NES/Alpha.nes", "alpha", null);
				GamesTests.WriteGame("Games/SNES/Gamma.sfc", "gamma", null);
			}))
			{
				GameSystem console = null;
				GameMedium loose = null;
				Assert.True(Game.FramesUntil(() => (console = Object.FindObjectsOfType<GameSystem>().FirstOrDefault(s => s.GameMedium != null)) != null
					&& (loose = Object.FindObjectsOfType<GameMedium>().FirstOrDefault(m => m.transform.parent == null)) != null));
				Assert.NotEqual(console.GameMedium.game.media, loose.game.media);
				Assert.Equal(0f, loose.transform.position.x, 2);
				float spawned = Time.time;
				Game.FramesUntil(() => Time.time > spawned + 1f);
				Assert.All(Object.FindObjectsOfType<GameMedium>().Where(m => m.transform.parent == null),
					m => Assert.True(m.GetComponent<Rigidbody>().IsSleeping() && m.transform.position.y > -0.01f));
			}
		}

		// A compound object that the server replaces on load under a parent other than the spawn
		// container (here the player's view) gives way to its prefab where it stood.
		[Fact]
		public void CompoundObjectIsReplacedWhereItStood ()
		{
			using (new Game())
			{
				Transform view = Camera.main.transform;
				var go = new GameObject("Compound", typeof(NetworkIdentity));
				go.SetActive(false);
				CompoundObject compound = go.AddComponent<CompoundObject>();
				compound.children = new List<Transform>();
				compound.prefab = InventoryDatabase.GetPrefab("Box");
				compound.replaceMode = CompoundObject.ReplaceMode.OnLoad;
				go.transform.SetParent(view, false);
				go.transform.localPosition = Vector3.forward;
				Vector3 stood = go.transform.position;
				go.SetActive(true);
				NetworkServer.Spawn(go);
				Transform box = null;
				Assert.True(Game.FramesUntil(() => (box = view.Find("Box(Clone)")) != null));
				Assert.True(Vector3.Distance(stood, box.position) < 0.001f, stood + " " + box.position);
			}
		}

		// The room's TV, looked at and turned on with C, ends its switch animation giving its full
		// light.
		[Fact]
		public void TvTurnedOnWithCEndsAtFullLight ()
		{
			using (new Game())
			{
				ScreenController tv = Object.FindObjectOfType<ScreenController>();
				// In the first seconds after a room loads the animation is skipped.
				Assert.True(Game.FramesUntil(() => !NetworkPlayer.JustLoadedLevel));
				Assert.True(Game.Steer(() => tv.transform.position, () => SelectableManager.SelectedObject == tv.gameObject, 1.5f));
				InputState.SetKey(KeyCode.C, true);
				Game.Frames(1);
				InputState.SetKey(KeyCode.C, false);
				Assert.True(Game.PacedFramesUntil(() => tv.tvOn && tv.LightIntensity == 1f, 2f));
			}
		}

		// A power button (a FingerGesture) put on the room's TV: a finger touches it, a second finger
		// touches it and leaves, then the first pushes it in, which turns the TV on.
		[Fact]
		public void FingerPushingTvButtonTurnsItOnThoughAnotherFingerLeft ()
		{
			using (new Game())
			{
				ScreenController tv = Object.FindObjectOfType<ScreenController>();
				var button = new GameObject("power_button", typeof(BoxCollider), typeof(FingerGesture));
				button.transform.SetParent(tv.transform, false);
				button.transform.localPosition = new Vector3(0f, 1f, 0f);
				button.GetComponent<BoxCollider>().size = Vector3.one * 0.1f;
				button.GetComponent<FingerGesture>().actionType = GestureActionType.TogglePower;
				GameObject Finger (float z)
				{
					var finger = new GameObject("finger", typeof(SphereCollider));
					finger.GetComponent<SphereCollider>().radius = 0.005f;
					finger.transform.position = button.transform.TransformPoint(new Vector3(0f, 0f, z));
					return finger;
				}
				Game.Frames(1);
				GameObject first = Finger(-0.02f);
				Game.PacedFramesUntil(() => false, 0.1f);
				GameObject second = Finger(-0.01f);
				Game.PacedFramesUntil(() => false, 0.1f);
				second.transform.position += Vector3.up;
				Game.PacedFramesUntil(() => false, 0.1f);
				first.transform.position = button.transform.TransformPoint(new Vector3(0f, 0f, 0.02f));
				Assert.True(Game.PacedFramesUntil(() => tv.tvOn, 1f));
			}
		}

		// The start's skateboard, taken with X, turned with the view to face ahead and thrown with Z
		// (along the view, so along its length), lands and rolls on along the floor, its wheels
		// turning as it goes.
		[Fact]
		public void ThrownSkateboardRollsTurningItsWheels ()
		{
			using (new Game())
			{
				Skateboard board = Object.FindObjectOfType<Skateboard>();
				Transform view = Camera.main.transform;
				// A grab within 0.2 s of the last one (at time 0 before any) is ignored.
				Assert.True(Game.Steer(() => board.transform.position, () => Time.unscaledTime > 0.2f && SelectableManager.SelectedObject == board.gameObject, 1.2f));
				InputState.SetKey(KeyCode.X, true);
				Game.Frames(2);
				InputState.SetKey(KeyCode.X, false);
				Game.Frames(1);
				Assert.Same(board.gameObject, ObjectGrabber.carriedObject);
				try
				{
					Vector3 ahead = view.position + new Vector3(0f, -1f, 3f);
					Assert.True(Game.Steer(() => ahead, () => Vector3.Dot(view.forward, (ahead - view.position).normalized) > 0.999f));
					InputState.SetKey(KeyCode.Z, true);
					Game.Frames(1);
					InputState.SetKey(KeyCode.Z, false);
					Assert.Null(ObjectGrabber.carriedObject);
				}
				finally
				{
					ObjectGrabber.carriedObject = null;
				}
				Assert.True(Game.PacedFramesUntil(() => board.transform.position.y < 0.03f, 2f));
				// The frames, on its first metre along the floor, in which a wheel turns.
				Vector3 landed = board.transform.position;
				Quaternion wheel = board.wheels[0].localRotation;
				int turning = 0;
				Assert.True(Game.PacedFramesUntil(() =>
				{
					if (Quaternion.Angle(wheel, board.wheels[0].localRotation) > 1f) turning++;
					wheel = board.wheels[0].localRotation;
					return board.transform.position.z - landed.z > 1f;
				}, 2f));
				Assert.True(turning > 10);
			}
		}

		// The player's image Custom\Posters\poster is resized by the host and, once it hosts (its
		// web server runs), served to the room's poster, whose material shows it 512 pixels square.
		[Fact]
		public void CustomPosterImageIsServedToTheRoomsPoster ()
		{
			try
			{
				using (new HostedGame(prepare: () =>
				{
					RemoteTests.ForgetImages();
					RemoteTests.WriteImage("Custom/Posters/poster.png");
				}))
				{
					NetworkManager.StartListen();
					Renderer poster = Object.FindObjectOfType<CustomTextureLoader>().GetComponent<Renderer>();
					Assert.True(Game.FramesUntil(() => poster.sharedMaterial.mainTexture != null));
					Assert.Equal(512, poster.sharedMaterial.mainTexture.width);
					Assert.Equal(512, poster.sharedMaterial.mainTexture.height);
					Assert.Single(Directory.GetFiles("Saved Data/Cache/Remote", "*.jpg"));
				}
			}
			finally
			{
				RemoteTests.ForgetImages();
			}
		}
	}
}
