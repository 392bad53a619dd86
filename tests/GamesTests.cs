using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace MelreRa.Tests
{
	public class GamesTests
	{
		internal static void WriteGame (string path, string content, string sidecar)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, content);
			if (sidecar != null) File.WriteAllText(Path.ChangeExtension(path, ".txt"), sidecar);
		}

		[Fact]
		public void ScanFindsMediaGamesCrcsAndSidecarKeys ()
		{
			using (new Game(folder =>
			{
				WriteGame("Games/NES/Alpha.nes", "123456789", "name = \"Alpha Quest\"\ncore = \"fceumm_libretro\"\nlightgun = \"2\"\naim_mode = \"true\"\naspect = \"1.5\"\n");
				WriteGame("Games/NES/Beta.nes", "beta", null);
				WriteGame("Games/NES/extra/Beta.bin", "not a game", null);
				Directory.CreateDirectory("Games/Empty");
			}))
			{
				Assert.True(Game.FramesUntil(() => GamesManager.IsReady));
				Assert.Equal(new[] { "NES" }, GamesManager.FindScannedMedia());
				global::Game[] games = GamesManager.FindGamesOfMedium("NES").OrderBy(game => game.path).ToArray();
				Assert.Equal(2, games.Length);

				global::Game alpha = games[0];
				Assert.Equal("Games/NES/Alpha.nes", alpha.path);
				Assert.Equal("NES", alpha.media);
				Assert.Equal("Alpha Quest", alpha.name);
				Assert.Equal("CBF43926|crc", alpha.crc);
				Assert.Equal("fceumm_libretro", alpha.core);
				Assert.Equal(2, alpha.lightgun);
				Assert.True(alpha.aimMode);
				Assert.False(alpha.mouse);
				Assert.Equal(1.5f, alpha.aspect);

				global::Game beta = games[1];
				Assert.Equal("Beta", beta.name);
				Assert.Equal("", beta.core);
				Assert.Equal(0, beta.lightgun);
				Assert.Equal(-1f, beta.aspect);
				Assert.Equal("fceumm_libretro", GamesManager.ReadKey("Games/NES/Alpha.txt", "CORE"));
				Assert.Null(GamesManager.ReadKey("Games/NES/Alpha.txt", "mouse"));
			}
		}

		// The emulator stand-in (copied beside the tests) where the Retroarch class starts it.
		internal static void PlaceEmulator ()
		{
			Directory.CreateDirectory("Retroarch/cores");
			string dotnet = Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet";
			string emulator = Path.Combine(AppContext.BaseDirectory, "retroarch.dll");
			File.WriteAllText("Retroarch/retroarch.exe", "#!/bin/sh\nexec \"" + dotnet + "\" \"" + emulator + "\" \"$@\"\n");
			if (!OperatingSystem.IsWindows()) File.SetUnixFileMode("Retroarch/retroarch.exe", UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
		}

		// What the emulator printed (its output goes to the log the Retroarch class writes).
		internal static string EmulatorOutput ()
		{
			string[] logs = Directory.GetFiles("Retroarch/temp_cache", "retroarch_*.log");
			if (logs.Length != 1) return "";
			using (var stream = new FileStream(logs[0], FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
				return new StreamReader(stream).ReadToEnd();
		}

		[Fact]
		public void PoweredSystemRunsItsGameInTheEmulatorAndTakesInputUntilPoweredOff ()
		{
			using (new Game(folder =>
			{
				WriteGame("Games/NES/Alpha.nes", "123456789", "core = \"fceumm_libretro\"\n");
				PlaceEmulator();
				File.WriteAllText("Retroarch/cores/fceumm_libretro.dll", "core");
			}))
			{
				Assert.True(Game.FramesUntil(() => GamesManager.IsReady));
				GameSystem system = UnityEngine.Object.Instantiate(SystemDatabase.FindCompatibleSystems("NES")[0].Prefab).GetComponent<GameSystem>();
				var screen = new GameObject("TV", typeof(Mirror.NetworkIdentity), typeof(ScreenController));
				system.Screen = screen;
				system.GameMedium = GamesManager.GetMedium("Games/NES/Alpha.nes");
				Assert.True(system.Power(true));
				Assert.True(Game.FramesUntil(() => EmulatorOutput().Contains("listening on udp"), 20));
				Assert.Contains("core=cores/fceumm_libretro.dll content=" + Path.GetFullPath("Games/NES/Alpha.nes") + " mode=local", EmulatorOutput());

				// The player takes control and presses a key: VirtualGamepadInput sends it on.
				new GameObject("Gamepad", typeof(VirtualGamepadInput));
				GameSystem.ControlledSystem = system;
				InputState.SetKey(KeyCode.Space, true);
				Assert.True(Game.FramesUntil(() => EmulatorOutput().Contains("command: VRCMD KEYINPUT DOWN 32"), 10));
				InputState.SetKey(KeyCode.Space, false);

				system.Power(false);
				Assert.False(system.Retroarch.isRunning);
				Assert.True(Game.FramesUntil(() => EmulatorOutput().Contains("command: QUIT"), 10));
			}
		}

		static void Hold (KeyCode key, float seconds)
		{
			InputState.SetKey(key, true);
			Game.PacedFramesUntil(() => false, seconds);
			InputState.SetKey(key, false);
			Game.PacedFramesUntil(() => false, 0.05f);
		}

		// The start with start_spawn 3 and a library of one game, which the spawner puts in the
		// console cabled to the room's TV; the emulator stand-in in its place. The player turns to
		// the console (right button held, mouse moved) until the view selects it.
		internal static Game StartWithSpawnedConsole (string sidecar, out GameSystem console)
		{
			var game = CoreTests.StartWithSettings("start_spawn = \"3\"\r\nrandom_events = \"0\"", folder =>
			{
				WriteGame("Games/NES/Alpha.nes", "123456789", sidecar);
				PlaceEmulator();
				File.WriteAllText("Retroarch/cores/fceumm_libretro.dll", "core");
			});
			try
			{
				Assert.True(Game.FramesUntil(() => UnityEngine.Object.FindObjectsOfType<GameSystem>().Any(s => s.GameMedium != null)));
				GameSystem spawned = console = UnityEngine.Object.FindObjectsOfType<GameSystem>().First(s => s.GameMedium != null);
				Assert.NotNull(console.Screen);
				Assert.True(Game.Steer(() => spawned.transform.position, () => SelectableManager.SelectedObject == spawned.gameObject));
			}
			catch
			{
				game.Dispose();
				throw;
			}
			return game;
		}

		// Space on the console the start spawned runs its game in the emulator.
		[Fact]
		public void SpawnedConsoleRunsItsGameFromTheKeyboard ()
		{
			using (StartWithSpawnedConsole("core = \"fceumm_libretro\"\n", out GameSystem console))
			{
				Hold(KeyCode.Space, 0.1f);
				Assert.True(Game.PacedFramesUntil(() => EmulatorOutput().Contains("listening on udp"), 20));
				Assert.Contains("content=" + Path.GetFullPath("Games/NES/Alpha.nes") + " mode=local", EmulatorOutput());
			}
		}

		// Space on the console looked at runs its game; once its emulator listens, a second short
		// Space takes control of it.
		static void RunAndTakeControl (GameSystem console)
		{
			Hold(KeyCode.Space, 0.1f);
			Assert.True(Game.PacedFramesUntil(() => EmulatorOutput().Contains("listening on udp"), 20));
			Hold(KeyCode.Space, 0.1f);
			Assert.True(Game.PacedFramesUntil(() => GameSystem.ControlledSystem == console, 2f));
		}

		// In control of the running console (a second short Space), a key reaches the emulator: the
		// TV it is cabled to receives the emulator's picture, which lets the keys through.
		[Fact]
		public void KeyInControlOfTheSpawnedConsoleReachesTheEmulator ()
		{
			using (StartWithSpawnedConsole("core = \"fceumm_libretro\"\n", out GameSystem console))
			{
				RunAndTakeControl(console);
				try
				{
					Hold(KeyCode.Return, 0.05f);
					Assert.True(Game.PacedFramesUntil(() => EmulatorOutput().Contains("command: VRCMD KEYINPUT DOWN 13"), 5f));
				}
				finally
				{
					GameSystem.ControlledSystem = null;
				}
			}
		}

		// With a light-gun game running and taken control of (a second short Space), the desktop
		// gun's shot (left button) with the view on the TV's screen sends the emulator the point
		// of the game's picture that the gun (held beside the view) hits: the 2:1 picture shows
		// 1.5 times shorter than the 4:3 screen, and 1.02 smaller for its bezel. A shot beside the
		// screen sends the reload point.
		[Fact]
		public void DesktopGunShotAtTheTvReachesTheEmulator ()
		{
			using (StartWithSpawnedConsole("core = \"fceumm_libretro\"\nlightgun = \"1\"\naspect = \"2\"\n", out GameSystem console))
			{
				RunAndTakeControl(console);
				try
				{
					// A shot beside the screen (at the console) sends the reload point.
					Hold(KeyCode.Mouse0, 0.05f);
					Assert.True(Game.PacedFramesUntil(() => EmulatorOutput().Contains("command: VRCMD GUN -2 -2"), 5f));
					// The view turns to the middle of the TV's screen, behind the console.
					Transform screen = console.Screen.transform.Find("screen_mesh");
					Transform view = Camera.main.transform;
					Assert.True(Game.Steer(() => screen.position, () => Vector3.Dot(view.forward, (screen.position - view.position).normalized) > 0.9999f));
					Assert.True(Game.PacedFramesUntil(() => console.Screen.GetComponent<ScreenController>().receivingTexture, 5f));
					Transform aim = UnityEngine.Object.FindObjectsOfType<Lightgun>().Single(gun => gun.gameObject.activeInHierarchy).aim;
					Assert.True(Physics.Raycast(aim.position, aim.forward, out RaycastHit hit, 30f, LayerDatabase.Instance.LightGunTarget, QueryTriggerInteraction.Ignore));
					Hold(KeyCode.Mouse0, 0.05f);
					Match shot = null;
					Assert.True(Game.PacedFramesUntil(() => (shot = Regex.Match(EmulatorOutput(), @"VRCMD GUN ([\d.]+) ([\d.]+)\r?\n")).Success, 5f));
					Assert.Equal(0.5f + (hit.textureCoord.x - 0.5f) * 1.02f, float.Parse(shot.Groups[1].Value, CultureInfo.InvariantCulture), 0.001f);
					Assert.Equal(0.5f + (0.5f - hit.textureCoord.y) * 1.02f * 1.5f, float.Parse(shot.Groups[2].Value, CultureInfo.InvariantCulture), 0.001f);
				}
				finally
				{
					GameSystem.ControlledSystem = null;
				}
			}
		}
	}
}
