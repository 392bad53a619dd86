using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using Mirror;
using UnityEngine;
using Xunit;

namespace MelreRa.Tests
{
	public class CoreTests
	{
		// Settings keeps the file it read at the first start in the process; a test game starts in
		// a folder of its own, so Settings is made to find and read that folder's file again.
		internal static Game StartWithSettings (string settings = null, Action<string> prepare = null)
		{
			return new Game(folder =>
			{
				prepare?.Invoke(folder);
				Directory.CreateDirectory(Path.Combine(folder, "Saved Data"));
				if (settings != null) File.WriteAllText(Path.Combine(folder, "Saved Data", "settings.ini"), settings);
				foreach (string field in new[] { "_settingsPath", "inited" })
					typeof(Settings).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			});
		}

		// The clock starts at the saved time of day, flows and is kept; in real-time mode it
		// follows the system clock in the set time zone.
		[Fact]
		public void ClockStartsAtItsSavedTimeAndFollowsTheSystemClockInRealTime ()
		{
			using (StartWithSettings("use_system_clock = \"false\"\r\ntime = \"0.75\""))
			{
				Assert.False(TimeManager.RealTime);
				Assert.Equal(new TimeSpan(18, 0, 0), TimeManager.TimeSpan);

				TimeManager.FlowTime(-1f);
				Assert.True(TimeManager.Time < 0.75f);
				Assert.Equal(TimeManager.Time, Settings.ParseFloat(Settings.ReadKey("time")));

				TimeManager.RealTime = true;
				Assert.Equal("true", Settings.ReadKey("use_system_clock"));
				Assert.Equal(DateTime.Now.TimeOfDay.TotalDays, TimeManager.Time, 0.001);
				Settings.TimeZone = 0f;
				try
				{
					Assert.Equal(DateTime.UtcNow.TimeOfDay.TotalDays, TimeManager.Time, 0.001);
				}
				finally
				{
					Settings.TimeZone = -99f;
				}
			}
		}

		// The season set in one game is the season the next start reads.
		[Fact]
		public void SeasonIsKeptForTheNextStart ()
		{
			string settings;
			using (StartWithSettings())
			{
				SeasonManager.SetSeason(3);
				Assert.Equal(3, SeasonManager.SavedSeason);
				settings = File.ReadAllText(Path.Combine("Saved Data", "settings.ini"));
			}
			using (StartWithSettings(settings))
			{
				Assert.Equal(3, SeasonManager.SavedSeason);
			}
		}

		// A room reload rebuilds the scene's objects, keeps those kept with DontDestroyOnLoad (a
		// delayed action on the coroutine runner still fires) and the game hosts again.
		[Fact]
		public void RoomReloadKeepsDontDestroyOnLoadObjectsAndHostsAgain ()
		{
			using (new Game())
			{
				Game.Frames(2);
				Assert.True(NetworkServer.active);
				FanController fan = FanController.Instance;
				bool fired = false;
				CoroutineManager.Instance.Invoke(() => fired = true, 0.2f);

				NetworkManager.Instance.StopHost();
				Game.Frames(3);
				Assert.True(fan == null);
				Assert.NotNull(FanController.Instance);
				Assert.True(NetworkServer.active);
				Assert.True(Game.FramesUntil(() => fired));
			}
		}

		// The room's switches take effect at the start: the clock's face shows (show_clock is true
		// by default) and the saved hide_baseboard hides the baseboards.
		[Fact]
		public void ClockFaceAndSavedBaseboardSettingShowAtTheStart ()
		{
			using (StartWithSettings("hide_baseboard = \"true\""))
			{
				Game.Frames(2);
				Assert.True(Clock.MainInstance.transform.Find("container").gameObject.activeSelf);
				Assert.False(UnityEngine.Object.FindObjectOfType<BaseboardController>().baseboards[0].activeSelf);
			}
		}

		// While a reflection probe renders, the emitters' lights are off; afterwards each light is
		// as its emitter last asked, even when that changed in between.
		[Fact]
		public void EmitterLightsAreOffForAProbeRenderAndRestoredAfter ()
		{
			using (new Game())
			{
				var flashlight = new GameObject("Flashlight", typeof(Mirror.NetworkIdentity), typeof(Light), typeof(Flashlight)).GetComponent<Flashlight>();
				Light light = flashlight.GetComponent<Light>();
				flashlight.SetLightEnabled(true);
				LightEmitter.SaveAndDisableLights();
				Assert.False(light.enabled);
				LightEmitter.RestoreLights();
				Assert.True(light.enabled);

				LightEmitter.SaveAndDisableLights();
				flashlight.SetLightEnabled(false);
				LightEmitter.RestoreLights();
				Assert.False(light.enabled);
			}
		}

		// The emulator's panning command is written with "." decimals whatever the culture.
		[Fact]
		public void PanningValuesAreWrittenWithPointDecimals ()
		{
			var culture = CultureInfo.CurrentCulture;
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				var command = new StringBuilder("VRCMD PAN");
				command.Append(' ').Concat(0.5f, 5).Append(' ').Concat(-0.123456f, 5).Append(' ').Concat(1f, 0);
				Assert.Equal("VRCMD PAN 0.50000 -0.12346 1", new string(command.ToCharArray()));
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}
		}

		// A socket's tolerance and a held object's spin read the rotation between two poses in
		// degrees per axis, the shorter way round.
		[Fact]
		public void RotationDeltaIsInDegreesTheShorterWayRound ()
		{
			Vector3 delta = Utils.RotationDelta(Quaternion.Euler(0f, 10f, 0f), Quaternion.Euler(0f, 40f, 0f));
			Assert.Equal(30f, delta.y, 3);
			delta = Utils.RotationDelta(Quaternion.identity, Quaternion.Euler(0f, 0f, 350f));
			Assert.Equal(-10f, delta.z, 3);
			Assert.Equal(-10f, Quaternion.Euler(350f, 0f, 0f).ToEulerAnglesLoop().x, 3);
		}
	}
}
