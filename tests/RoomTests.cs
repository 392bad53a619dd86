using System.Collections;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using Mirror;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace MelreRa.Tests
{
	public class RoomTests
	{
		static T Spawn<T> (GameObject prefab) where T : Component
		{
			GameObject go = Object.Instantiate(prefab);
			NetworkServer.Spawn(go);
			return go.GetComponent<T>();
		}

		static GameSystem Console () { return Spawn<GameSystem>(SystemDatabase.FindCompatibleSystems("NES")[0].Prefab); }

		static void Hold (KeyCode key, int frames)
		{
			InputState.SetKey(key, true);
			Game.Frames(frames);
			InputState.SetKey(key, false);
			Game.Frames(1);
		}

		// The player looks at the medium, takes it with X, turns and walks to the system's slot (the
		// right button held, the mouse moved, W, the wheel) until the slot is ready for it, and lets
		// go with X: the system holds it.
		static void CarryIntoSlot (GameMedium medium, GameSystem system)
		{
			// A grab within 0.2 s of the last one (at time 0 before any) is ignored.
			Assert.True(Game.Steer(() => medium.transform.position, () => Time.unscaledTime > 0.2f && SelectableManager.SelectedObject == medium.gameObject));
			Hold(KeyCode.X, 2);
			Assert.Same(medium.gameObject, ObjectGrabber.carriedObject);
			try
			{
				Transform slot = system.GameSocket.transform;
				Assert.True(Game.Steer(() => slot.position + Vector3.up * 0.06f, () => system.GameSocket.ReadyCollider != null, 0.5f));
				Hold(KeyCode.X, 2);
				Assert.True(Game.PacedFramesUntil(() => system.GameMedium == medium, 2f));
			}
			finally
			{
				ObjectGrabber.carriedObject = null;
			}
		}

		// The volume keys change a selected TV's volume by 0.01 a frame within 0 to 2, only while
		// it is on; the volume overlay shows the new value.
		[Fact]
		public void TvPowersOnAndOffAndTakesVolumeKeysOnlyWhileOn ()
		{
			using (new Game())
			{
				ScreenController tv = Spawn<ScreenController>(InventoryDatabase.GetPrefab("TV"));
				// Changes in the first seconds after a room loads show no overlay.
				Assert.True(Game.FramesUntil(() => !NetworkPlayer.JustLoadedLevel));
				// Selected as the player's pointer would select it looking at it (its ray hits nothing
				// here, so it is kept from clearing the selection).
				Object.FindObjectOfType<CameraPointer>().enabled = false;
				SelectableManager.SelectedObject = tv.gameObject;
				try
				{
					tv.TVToggle(true);
					Game.Frames(1);
					Assert.True(tv.tvOn && tv.powerIndicatorObject.activeSelf);
					Hold(KeyCode.UpArrow, 10);
					Assert.Equal(1.1f, tv.volume, 3);
					Hold(KeyCode.UpArrow, 120);
					Assert.Equal(2f, tv.volume);
					Hold(KeyCode.DownArrow, 50);
					Assert.Equal(1.5f, tv.volume, 3);
					Transform overlay = ScreenOverlayRenderer.Instance.transform;
					Assert.Equal("75", overlay.Find("volumeTextLeft").GetComponent<Text>().text + overlay.Find("volumeTextRight").GetComponent<Text>().text);
					Assert.True(tv.screenMaterial.IsKeywordEnabled("OVERLAY_MODE"));

					tv.TVToggle(false);
					Game.Frames(1);
					Assert.False(tv.tvOn || tv.powerIndicatorObject.activeSelf);
					Hold(KeyCode.DownArrow, 10);
					Assert.Equal(1.5f, tv.volume, 3);
				}
				finally
				{
					SelectableManager.SelectedObject = null;
				}
			}
		}

		// Plugging the console's A/V cable into a TV makes the TV the console's screen; plugging a
		// second console into that TV unplugs the first (one cable per socket), and pulling the
		// cable at the TV leaves both without.
		[Fact]
		public void AvCableConnectsAConsoleToATv ()
		{
			using (new Game())
			{
				GameSystem first = Console(), second = Console();
				ScreenController tv = Spawn<ScreenController>(InventoryDatabase.GetPrefab("TV"));
				CableSocket input = tv.GetComponentInChildren<CableSocket>();
				Game.Frames(1);

				NetworkPlayer.ConnectPlug(first.GetComponentInChildren<CableSocket>().plug, input.plug, true);
				Game.Frames(1);
				Assert.Same(tv.gameObject, first.Screen);
				Assert.Same(first, tv.connectedGameSystem);
				Assert.Same(first.Retroarch, tv.retroarch);
				Assert.Same(first.gameObject, input.ConnectedObject);

				NetworkPlayer.ConnectPlug(second.GetComponentInChildren<CableSocket>().plug, input.plug, true);
				Game.Frames(1);
				Assert.True(first.Screen == null && !first.GetComponentInChildren<CableSocket>().plug.HasCable);
				Assert.Same(tv.gameObject, second.Screen);
				Assert.Same(second, tv.connectedGameSystem);

				NetworkPlayer.ConnectPlug(input.plug, null, false);
				Game.Frames(1);
				Assert.True(second.Screen == null && tv.connectedGameSystem == null && tv.retroarch == null);
				Assert.False(input.plug.HasCable);
			}
		}

		static GameMedium Cartridge ()
		{
			Assert.True(Game.FramesUntil(() => GamesManager.IsReady));
			GameMedium medium = GamesManager.GetMedium("Games/NES/Alpha.nes");
			NetworkServer.Spawn(medium.gameObject);
			return medium;
		}

		static void WriteGame (string folder)
		{
			Directory.CreateDirectory("Games/NES");
			File.WriteAllText("Games/NES/Alpha.nes", "alpha");
			// The label renderers kept from an earlier game in this process are gone with it.
			((IDictionary)typeof(LabelTextRendererManager).GetField("renderers", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
		}

		// A cartridge's medium name is rendered into the label texture array and shown on its
		// Generic_Label through a label material.
		[Fact]
		public void MediumLabelIsRenderedIntoTheLabelArray ()
		{
			using (new Game(WriteGame))
			{
				Renderer label = Cartridge().transform.Find("Generic_Label").GetComponent<Renderer>();
				Assert.True(Game.FramesUntil(() => LabelData.CheckLabel("medium: NES", label, 512)));
				Assert.True(label.gameObject.activeSelf);
				Assert.Equal("MelreRa/Label Metallic", label.sharedMaterial.shader.name);
				Assert.IsType<Texture2DArray>(label.sharedMaterial.GetTexture("_TextureArray"));
				Assert.Equal("NES", LabelTextRendererManager.Instance.GetComponentInChildren<LabelTextRenderer>(true).titles[0].text);
			}
		}

		// The headless server renders no labels: the label is shown as it is, without the label
		// manager or material.
		[Fact]
		public void HeadlessServerShowsLabelsWithoutRenderingThem ()
		{
			string[] commandLine = Engine.commandLine;
			Engine.commandLine = new[] { "game", "-batchmode" };
			try
			{
				using (new Game(WriteGame))
				{
					Renderer label = Cartridge().transform.Find("Generic_Label").GetComponent<Renderer>();
					Game.Frames(3);
					Assert.True(label.gameObject.activeSelf);
					Assert.Equal("Label", label.sharedMaterial.name);
					Assert.Null(Object.FindObjectOfType<LabelTextRendererManager>());
				}
			}
			finally
			{
				Engine.commandLine = commandLine;
			}
		}

		// An item grabbed with X follows the view as the mouse turns it (right button held), and
		// stays in hand until Z throws it along the view.
		[Fact]
		public void CarriedItemFollowsTheViewUntilThrown ()
		{
			using (new Game())
			{
				// A grab within 0.2 s of the last one (at time 0 before any) is ignored.
				Assert.True(Game.FramesUntil(() => NetworkPlayer.HostPlayer != null && Time.unscaledTime > 0.2f));
				Rigidbody box = Spawn<Rigidbody>(InventoryDatabase.GetPrefab("Box"));
				Transform view = Camera.main.transform;
				Vector3 forward = view.forward;
				box.position = view.position + forward;
				SelectableManager.SelectedObject = box.gameObject;
				try
				{
					Hold(KeyCode.X, 2);
					Assert.Same(box.gameObject, ObjectGrabber.carriedObject);
					InputState.SetKey(KeyCode.Mouse1, true);
					InputState.SetAxis("Mouse X", 1f);
					Assert.False(Game.FramesUntil(() => ObjectGrabber.carriedObject == null, 0.5f));
					InputState.SetAxis("Mouse X", 0f);
					InputState.SetKey(KeyCode.Mouse1, false);
					Assert.False(Game.FramesUntil(() => ObjectGrabber.carriedObject == null, 0.5f));
					Assert.True(Vector3.Dot(forward, view.forward) < 0.85f);
					Assert.True(Vector3.Cross(view.forward, box.worldCenterOfMass - view.position).magnitude < 0.1f);

					Hold(KeyCode.Z, 1);
					Assert.Null(ObjectGrabber.carriedObject);
					Assert.True(Game.FramesUntil(() => Vector3.Dot(box.worldCenterOfMass - view.position, view.forward) > 1f, 1f));
				}
				finally
				{
					InputState.SetAxis("Mouse X", 0f);
					InputState.SetKey(KeyCode.Mouse1, false);
					ObjectGrabber.carriedObject = null;
					SelectableManager.SelectedObject = null;
				}
			}
		}

		// An item resting in the room's trash can is shrunk away and unspawned, but not while the
		// player carries it, also with frames faster than the physics steps (144 a second against
		// 60), so some frames have no step.
		[Fact]
		public void ItemLeftInTheTrashCanIsDestroyed ()
		{
			using (new Game())
			{
				Assert.True(Game.FramesUntil(() => NetworkPlayer.HostPlayer != null));
				Rigidbody box = Spawn<Rigidbody>(InventoryDatabase.GetPrefab("Box"));
				box.position = Object.FindObjectOfType<TrashCan>().transform.position + Vector3.up * 0.5f;
				uint netId = box.GetComponent<NetworkIdentity>().netId;

				ObjectGrabber.carriedObject = box.gameObject;
				try
				{
					Assert.False(Game.PacedFramesUntil(() => box == null, 0.3f));
					Assert.Null(box.GetComponent<ObjectDestroyer>());
				}
				finally
				{
					ObjectGrabber.carriedObject = null;
				}
				int frameRate = Application.targetFrameRate;
				Application.targetFrameRate = 144;
				try
				{
					Assert.True(Game.PacedFramesUntil(() => box == null, 2f));
				}
				finally
				{
					Application.targetFrameRate = frameRate;
				}
				Assert.False(NetworkIdentity.spawned.ContainsKey(netId));
			}
		}

		// On the desktop a cable is plugged by pointing: F on the console the start spawned without
		// a screen picks its A/V plug, which draws its hint curve once the room's TV (walked to
		// within reach) is pointed; F there plugs it in, taking the TV from the console the start
		// had cabled to it.
		[Fact]
		public void ConsoleIsCabledToTheTvByPointingWithF ()
		{
			using (CoreTests.StartWithSettings("start_spawn = \"2\"\r\nrandom_events = \"0\"", folder =>
			{
				GamesTests.WriteGame("Games/NES/Alpha.nes", "alpha", null);
			}))
			{
				Assert.True(Game.FramesUntil(() => Object.FindObjectsOfType<GameSystem>().Count(s => s.GameSocket != null && s.systemName == "NES") == 2));
				GameSystem console = Object.FindObjectsOfType<GameSystem>().First(s => s.GameSocket != null && s.systemName == "NES" && s.Screen == null);
				ScreenController tv = Object.FindObjectOfType<ScreenController>();
				Assert.True(Game.Steer(() => console.transform.position, () => SelectableManager.SelectedObject == console.gameObject));
				Hold(KeyCode.F, 2);
				Assert.Single(CablePlug.ManualSelectedPlugs);
				Assert.True(Game.Steer(() => tv.transform.position, () => CablePlug.ManualMatchingPlug != null, 1.5f));
				Assert.True(CablePlug.ManualSelectedPlugs[0].GetComponent<LineRenderer>().enabled);
				Hold(KeyCode.F, 2);
				Assert.True(Game.FramesUntil(() => console.Screen == tv.gameObject && tv.connectedGameSystem == console));
			}
		}

		// With start_spawn 2 the player walks (W) up to the two consoles the start spawned and takes
		// a TV from its tile (Tab, a click on the Screens category, X on the tile): it grows to its
		// size and its plug is rebuilt with no exception logged.
		[Fact]
		public void TvTakenFromItsTileNearConsolesLogsNoException ()
		{
			var errors = new System.Collections.Generic.List<string>();
			Application.LogCallback log = (message, stack, type) => { if (type == LogType.Exception) errors.Add(message + stack); };
			using (CoreTests.StartWithSettings("start_spawn = \"2\"\r\nrandom_events = \"0\"", folder =>
			{
				GamesTests.WriteGame("Games/NES/Alpha.nes", "alpha", null);
			}))
			{
				Assert.True(Game.FramesUntil(() => Object.FindObjectsOfType<GameSystem>().Count(s => s.GameSocket != null && s.systemName == "NES") == 2 && Time.unscaledTime > 0.2f));
				Vector3 between = new Vector3(0f, 1.6f, 1.5f);
				Assert.True(Game.Steer(() => between, () => Vector3.Distance(Camera.main.transform.position, between) < 1.3f, 1.2f));
				Transform menu = MainMenu.Instance.container.transform;
				Application.logMessageReceived += log;
				try
				{
					Hold(KeyCode.Tab, 2);
					MenuTests.PointAt(menu.Find("InventoryMenu/content").Cast<Transform>().First(b => b.GetComponent<InventoryMenuButton>().itemType == InventoryScrollView.ItemType.Screens).position);
					Hold(KeyCode.Mouse0, 2);
					Transform tiles = null;
					Assert.True(Game.FramesUntil(() => (tiles = menu.Find("InventoryMenu/targetContainer/Screens/viewport/content")) != null && tiles.childCount > 0));
					Game.Frames(2);
					MenuTests.PointAt(tiles.GetChild(0).position);
					Hold(KeyCode.X, 2);
					Assert.NotNull(ObjectGrabber.carriedObject?.GetComponent<ScreenController>());
					Game.PacedFramesUntil(() => false, 0.5f);
				}
				finally
				{
					Application.logMessageReceived -= log;
					ObjectGrabber.carriedObject = null;
					InputState.SetMousePosition(Vector2.zero);
				}
				Assert.Empty(errors);
			}
		}

		// Space on the console the start spawned (start_spawn 3) runs its game; Space held on the
		// running console powers it off: the emulator is sent QUIT and ends (its command port is
		// free again).
		[Fact]
		public void HoldingSpaceOnARunningConsoleQuitsItsEmulator ()
		{
			using (GamesTests.StartWithSpawnedConsole("core = \"fceumm_libretro\"\n", out GameSystem console))
			{
				Hold(KeyCode.Space, 2);
				Match port = null;
				Assert.True(Game.PacedFramesUntil(() => (port = Regex.Match(GamesTests.EmulatorOutput(), @"listening on udp (\d+)")).Success, 20));

				InputState.SetKey(KeyCode.Space, true);
				Assert.True(Game.PacedFramesUntil(() => GamesTests.EmulatorOutput().Contains("command: QUIT"), 3));
				InputState.SetKey(KeyCode.Space, false);
				Assert.True(Game.PacedFramesUntil(() =>
				{
					try { new UdpClient(int.Parse(port.Groups[1].Value)).Dispose(); }
					catch (SocketException) { return false; }
					return true;
				}, 5));
			}
		}

		// With start_spawn 3, the player carries a cartridge the start put on the floor into the
		// empty console's slot: the console takes it as its medium.
		[Fact]
		public void CartridgeCarriedIntoAConsoleSlotIsInserted ()
		{
			using (CoreTests.StartWithSettings("start_spawn = \"3\"\r\nrandom_events = \"0\"", folder =>
			{
				GamesTests.WriteGame("Games/NES/Alpha.nes", "alpha", null);
				GamesTests.WriteGame("Games/NES/Beta.nes", "beta", null);
			}))
			{
				GameSystem Empty () => Object.FindObjectsOfType<GameSystem>().FirstOrDefault(s => s.GameSocket != null && s.systemName == "NES" && s.GameMedium == null);
				GameMedium Loose () => Object.FindObjectsOfType<GameMedium>().FirstOrDefault(m => m.transform.parent == null && m.game.media == "NES");
				Assert.True(Game.FramesUntil(() => Empty() != null && Loose() != null));
				GameSystem console = Empty();
				GameMedium cartridge = Loose();
				CarryIntoSlot(cartridge, console);
				Assert.Same(console.GameSocket.transform, cartridge.transform.parent);
			}
		}

		// With start_spawn 3 and a library of two videos (the first point's console gets one, the
		// other lies in front of it), the player carries the loose video into the room's VCR (X),
		// cables the VCR to the TV (F on each), powers it (Space) and takes control (Space again):
		// its display shows the play time; Space pauses the video and the right arrow seeks it, at
		// the emulator.
		[Fact]
		public void CabledVcrWithAVideoPowersOnAndTakesAPause ()
		{
			using (CoreTests.StartWithSettings("start_spawn = \"3\"\r\nrandom_events = \"0\"", folder =>
			{
				foreach (string video in new[] { "A", "B" })
					GamesTests.WriteGame("Games/Video (VHS)/" + video + ".mp4", video, "core = \"ffmpeg_libretro\"\n");
				GamesTests.PlaceEmulator();
				File.WriteAllText("Retroarch/cores/ffmpeg_libretro.dll", "core");
			}))
			{
				GameSystem vcr = Object.FindObjectOfType<VCRDisplay>().GetComponentInParent<GameSystem>();
				VCRDisplay display = vcr.GetComponentInChildren<VCRDisplay>();
				GameMedium Loose () => Object.FindObjectsOfType<GameMedium>().FirstOrDefault(m => m.transform.parent == null);
				Assert.True(Game.FramesUntil(() => Loose() != null));
				GameMedium video = Loose();
				ScreenController tv = Object.FindObjectOfType<ScreenController>();
				CarryIntoSlot(video, vcr);
				Assert.True(Game.Steer(() => vcr.transform.position, () => SelectableManager.SelectedObject == vcr.gameObject));
				Hold(KeyCode.F, 2);
				Assert.True(Game.Steer(() => tv.transform.position, () => CablePlug.ManualMatchingPlug != null, 1.5f));
				Hold(KeyCode.F, 2);
				Assert.True(Game.FramesUntil(() => vcr.Screen == tv.gameObject));

				Assert.True(Game.Steer(() => vcr.transform.position, () => SelectableManager.SelectedObject == vcr.gameObject));
				Hold(KeyCode.Space, 2);
				Assert.True(Game.PacedFramesUntil(() => GamesTests.EmulatorOutput().Contains("listening on udp"), 20));
				// The display's seconds field (minutesText in play mode) counts the play time.
				Assert.True(Game.PacedFramesUntil(() => display.play.activeSelf && display.minutesText.text == "01", 3f));
				Hold(KeyCode.Space, 2);
				Assert.True(Game.PacedFramesUntil(() => GameSystem.ControlledSystem == vcr, 2f));
				try
				{
					Hold(KeyCode.Space, 2);
					Assert.True(Game.PacedFramesUntil(() => GamesTests.EmulatorOutput().Contains("command: VRCMD VIDEO PAUSE 1"), 5f));
					Hold(KeyCode.RightArrow, 2);
					Assert.True(Game.PacedFramesUntil(() => GamesTests.EmulatorOutput().Contains("command: VRCMD VIDEO SEEK_FRAMES 10"), 5f));
				}
				finally
				{
					GameSystem.ControlledSystem = null;
				}
			}
		}
	}
}
