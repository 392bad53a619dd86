using System;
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
		static void WriteGame (string path, string content, string sidecar)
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
		static Game StartWithSpawnedConsole (string sidecar, out GameSystem console)
		{
			var game = CoreTests.StartWithSettings("start_spawn = \"3\"\r\nrandom_events = \"0\"", folder =>
			{
				WriteGame("Games/NES/Alpha.nes", "123456789", sidecar);
				PlaceEmulator();
				File.WriteAllText("Retroarch/cores/fceumm_libretro.dll", "core");
			});
			InputState.SetKey(KeyCode.Mouse1, true);
			try
			{
				Assert.True(Game.FramesUntil(() => UnityEngine.Object.FindObjectsOfType<GameSystem>().Any(s => s.GameMedium != null)));
				GameSystem spawned = console = UnityEngine.Object.FindObjectsOfType<GameSystem>().First(s => s.GameMedium != null);
				Assert.NotNull(console.Screen);
				InputState.SetAxis("Mouse X", -0.2f);
				InputState.SetAxis("Mouse Y", -0.31f);
				Assert.True(Game.PacedFramesUntil(() => SelectableManager.SelectedObject == spawned.gameObject, 5f));
			}
			catch
			{
				game.Dispose();
				throw;
			}
			finally
			{
				InputState.SetAxis("Mouse X", 0f);
				InputState.SetAxis("Mouse Y", 0f);
				InputState.SetKey(KeyCode.Mouse1, false);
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

		// With a light-gun game running and taken control of (a second short Space), the desktop
		// gun's shot (left button) at the TV's screen sends the emulator the screen point, inside
		// 0..1; shots beside it send the reload point.
		[Fact]
		public void DesktopGunShotAtTheTvReachesTheEmulator ()
		{
			using (StartWithSpawnedConsole("core = \"fceumm_libretro\"\nlightgun = \"1\"\n", out GameSystem console))
			{
				Hold(KeyCode.Space, 0.1f);
				Assert.True(Game.PacedFramesUntil(() => EmulatorOutput().Contains("listening on udp"), 20));
				Hold(KeyCode.Space, 0.1f);
				Assert.True(Game.PacedFramesUntil(() => GameSystem.ControlledSystem == console, 2f));
				// The view sweeps right from the console towards the TV behind it, shooting.
				var onScreen = new Regex(@"VRCMD GUN (0\.\d+|1) (0\.\d+|1)\r?\n");
				InputState.SetAxis("Mouse X", 0.03f);
				try
				{
					bool hit = false;
					for (int i = 0; i < 100 && !hit; i++)
					{
						InputState.SetKey(KeyCode.Mouse0, i % 2 == 0);
						hit = Game.PacedFramesUntil(() => onScreen.IsMatch(EmulatorOutput()), 0.05f);
					}
					Assert.True(hit);
					Assert.Contains("command: VRCMD GUN -2 -2", EmulatorOutput());
				}
				finally
				{
					InputState.SetAxis("Mouse X", 0f);
					InputState.SetKey(KeyCode.Mouse0, false);
					GameSystem.ControlledSystem = null;
				}
			}
		}
	}
}
