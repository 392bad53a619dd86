using System;
using System.IO;
using System.Linq;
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
		static void PlaceEmulator ()
		{
			Directory.CreateDirectory("Retroarch/cores");
			string dotnet = Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet";
			string emulator = Path.Combine(AppContext.BaseDirectory, "retroarch.dll");
			File.WriteAllText("Retroarch/retroarch.exe", "#!/bin/sh\nexec \"" + dotnet + "\" \"" + emulator + "\" \"$@\"\n");
			if (!OperatingSystem.IsWindows()) File.SetUnixFileMode("Retroarch/retroarch.exe", UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
		}

		// What the emulator printed (its output goes to the log the Retroarch class writes).
		static string EmulatorOutput ()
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

				system.Power(false);
				Assert.False(system.Retroarch.isRunning);
				Assert.True(Game.FramesUntil(() => EmulatorOutput().Contains("command: QUIT"), 10));
				InputState.SetKey(KeyCode.Space, false);
			}
		}
	}
}
