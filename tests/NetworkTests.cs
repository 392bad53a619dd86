using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Mirror;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace MelreRa.Tests
{
	// The game started with a settings.ini of its own (the web server on a free port) and, headless,
	// with -batchmode as the dedicated server is started. Settings, the web server's folders and the
	// headless log keep what they found at the first start in the process, so they are made to find
	// this folder; afterwards the next game reads its own settings again.
	sealed class HostedGame : IDisposable
	{
		public readonly int port;
		readonly Game m_Game;
		readonly string[] m_CommandLine = Engine.commandLine;
		readonly HttpClient m_Http;

		// A loopback port that no one listens on now.
		internal static int FreePort ()
		{
			var free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			int port = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
			return port;
		}

		public HostedGame (string settings = "", bool headless = false, Action prepare = null)
		{
			port = FreePort();
			m_Http = new HttpClient(new HttpClientHandler { UseProxy = false }) { BaseAddress = new Uri("http://127.0.0.1:" + port), Timeout = TimeSpan.FromSeconds(5) };
			if (headless) Engine.commandLine = new[] { "game", "-batchmode" };
			try
			{
				m_Game = new Game(folder =>
				{
					Directory.CreateDirectory("Saved Data");
					File.WriteAllText("Saved Data/settings.ini", settings + "\r\nserver_port = \"" + port + "\"");
					Clear(typeof(Settings), "_settingsPath", "inited");
					Clear(typeof(WebServer), "moduleManager");
					Clear(typeof(HeadlessManager), "logFilePath");
					prepare?.Invoke();
				});
				if (!headless) return;
				// The room's address comes from a public address service; the dedicated server's
				// banner waits for it. The tests don't wait for the network: the address is there
				// as a finished look-up leaves it.
				NetplayMenu.roomAddress = "127.0.0.1:" + port;
				// It takes commands once it hosts.
				Assert.True(Game.FramesUntil(() => Transport.activeTransport.ServerActive()));
			}
			catch
			{
				Dispose();
				throw;
			}
		}

		static void Clear (Type type, params string[] fields)
		{
			foreach (string field in fields)
				type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		}

		// The server answers from its own threads; the game runs its frames meanwhile.
		public HttpResponseMessage Get (string path, string range = null)
		{
			var request = new HttpRequestMessage(HttpMethod.Get, path);
			if (range != null) request.Headers.Add("Range", range);
			Task<HttpResponseMessage> answer = m_Http.SendAsync(request);
			Game.FramesUntil(() => answer.IsCompleted);
			return answer.GetAwaiter().GetResult();
		}

		public static byte[] Body (HttpResponseMessage response)
		{
			return response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
		}

		public static string Text (HttpResponseMessage response)
		{
			return Encoding.UTF8.GetString(Body(response));
		}

		public void Dispose ()
		{
			m_Http.Dispose();
			m_Game?.Dispose();
			Engine.commandLine = m_CommandLine;
			Clear(typeof(Settings), "inited");
			// The headless manager's log handler is removed only by its quit command.
			MethodInfo handleLog = typeof(HeadlessManager).GetMethod("HandleLog", BindingFlags.NonPublic | BindingFlags.Static);
			Application.logMessageReceived -= (Application.LogCallback)Delegate.CreateDelegate(typeof(Application.LogCallback), handleLog);
		}
	}

	public class NetworkTests
	{
		static T MenuControl<T> (string name) where T : Component
		{
			return NetplayMenu.Instance.transform.Find(name).GetComponent<T>();
		}

		// The menu's Host button turns listening on (the transport and the web server) and off; a
		// remote player is dropped when hosting stops, the host keeps its own player.
		[Fact]
		public void HostButtonStartsAndStopsListeningAndStoppingDropsRemotePlayers ()
		{
			using (var server = new HostedGame())
			{
				Assert.True(Game.FramesUntil(() => NetworkPlayer.HostPlayer != null));
				MenuTests.OpenPage("netplayTab");
				MenuTests.Click(NetplayMenu.Instance.transform, "host");
				Assert.True(NetworkManager.Listening && Transport.activeTransport.ServerActive());
				Assert.Equal(264, (int)server.Get("/handshake").StatusCode);

				var connection = new NetworkConnection(1, "10.0.0.1");
				GameObject guest = UnityEngine.Object.Instantiate(NetworkManager.singleton.playerPrefab);
				NetworkServer.AddPlayerForConnection(connection, guest);
				guest.GetComponent<NetworkPlayer>().CmdJoin("Guest", -1f, "device-guest", "", false);
				Assert.Equal(2, NetworkPlayer.PlayersCount);

				MenuTests.Click(NetplayMenu.Instance.transform, "host");
				Assert.True(Game.FramesUntil(() => !Transport.activeTransport.ServerActive()));
				Assert.False(NetworkManager.Listening);
				Assert.True(guest == null);
				Assert.True(NetworkPlayer.HostPlayer != null);
				Assert.Throws<HttpRequestException>(() => server.Get("/handshake"));
			}
		}

		// A room code made from an address and typed (in any case, with its port) in the connect
		// field connects to that address; a mistyped code is not decoded into some other address.
		// While it connects there is no player of one's own: the voice settings open with no
		// exception.
		[Fact]
		public void TypedRoomCodeConnectsToTheAddressItWasMadeFrom ()
		{
			using (new HostedGame())
			{
				string code = NetplayMenu.IpToCode("203.0.113.45");
				Assert.Matches("^[AEIOUBCDFGLMPSTY]{8}$", code);
				MenuTests.OpenPage("netplayTab");
				MenuControl<InputField>("connectAddress").text = code.ToLower() + ":4711";
				MenuTests.Click(NetplayMenu.Instance.transform, "connect");
				Assert.True(Game.FramesUntil(() => NetworkClient.active && !NetworkClient.isLocalClient));
				var errors = MenuTests.Exceptions(() =>
				{
					MenuTests.OpenPage("netplayTab");
					MenuTests.Click(NetplayMenu.Instance.transform, "voiceSettingsButton");
					Game.Frames(2);
				});
				Assert.True(NetworkPlayer.Instance == null);
				Assert.Empty(errors);
				Assert.Equal("203.0.113.45", NetworkManager.Address);
				Assert.Equal(4711, NetworkManager.Port);
				Assert.Equal(code.Substring(0, 7) + "X", NetplayMenu.CodeToIp(code.Substring(0, 7) + "X"));
			}
		}

		// The nickname typed in the netplay menu is written to settings.ini and is the player's name
		// at the next start.
		[Fact]
		public void NicknameIsWrittenToSettingsAndReadByTheNextStart ()
		{
			string settings;
			using (new HostedGame())
			{
				MenuControl<InputField>("nickname").onEndEdit.Invoke("Mel");
				settings = File.ReadAllText("Saved Data/settings.ini");
				Assert.Matches(new Regex("^name = \"Mel\"\r?$", RegexOptions.Multiline), settings);
			}
			using (new HostedGame(settings))
			{
				Assert.True(Game.FramesUntil(() => NetworkPlayer.HostPlayer != null));
				Assert.Equal("Mel", MenuControl<InputField>("nickname").text);
				Assert.Equal("Mel", NetworkPlayer.HostPlayer.playerName);
			}
		}

		// Another player's row in the netplay page's list holds the toggle that mutes that player
		// here (clicked with the mouse, the voice settings open), kept in muted_players by the
		// device the player joined with; the host's own row has none. With three guests the list
		// is taller than its view: dragged up, it brings the last guest's row into reach.
		[Fact]
		public void PlayerIsMutedFromItsRowInThePlayerList ()
		{
			using (new HostedGame())
			{
				Assert.True(Game.FramesUntil(() => NetworkPlayer.HostPlayer != null));
				MenuTests.OpenPage("netplayTab");
				MenuTests.Click(NetplayMenu.Instance.transform, "host");
				MenuTests.Click(NetplayMenu.Instance.transform, "voiceSettingsButton");
				GameObject guest = null;
				for (int i = 1; i <= 3; i++)
				{
					guest = UnityEngine.Object.Instantiate(NetworkManager.singleton.playerPrefab);
					NetworkServer.AddPlayerForConnection(new NetworkConnection(i, "10.0.0." + i), guest);
					guest.GetComponent<NetworkPlayer>().CmdJoin("Guest " + i, -1f, "device-guest-" + i, "", false);
				}
				Transform rows = MenuControl<Transform>("playersScroll/Viewport/playersContainer");
				Assert.True(Game.FramesUntil(() => rows.childCount == 4));
				Game.Frames(1);
				Transform Row (GameObject player) => rows.Cast<Transform>().First(row => row.GetComponent<LobbyPlayer>().networkPlayer.gameObject == player);
				Assert.False(Row(NetworkPlayer.HostPlayer.gameObject).Find("mute").gameObject.activeSelf);
				Toggle mute = Row(guest).Find("mute").GetComponent<Toggle>();
				Assert.True(mute.gameObject.activeSelf && !mute.isOn);
				MenuTests.Drag(rows.GetChild(2).position, rows.GetChild(0).position);
				MenuTests.Click(Row(guest), "mute");
				Assert.Equal("device-guest-3", Settings.ReadKey("muted_players"));
				Assert.True(VoiceManager.GetLocallyMuted("device-guest-3"));
				mute.isOn = false;
			}
		}

		// The voice settings button opens the voice settings in place of the log and the quick
		// toggles, where a click on enableVoice is saved; a second click brings the log back, with
		// none of the voice controls left under the pointer.
		[Fact]
		public void VoiceSettingsOpenInPlaceOfTheLogAndClose ()
		{
			using (CoreTests.StartWithSettings("random_events = \"0\""))
			{
				Assert.True(Game.FramesUntil(() => NetworkPlayer.HostPlayer != null));
				MenuTests.OpenPage("netplayTab");
				Transform page = NetplayMenu.Instance.transform, panel = page.Find("voiceSettingsPanel");
				MenuTests.Click(page, "voiceSettingsButton");
				Assert.False(page.Find("logPanel").gameObject.activeInHierarchy);
				MenuTests.Click(panel, "enableVoice");
				Assert.Contains("voice_enabled = \"true\"", File.ReadAllText("Saved Data/settings.ini"));
				MenuTests.Click(page, "voiceSettingsButton");
				Assert.True(page.Find("logPanel").gameObject.activeInHierarchy);
				foreach (UnityEngine.UI.Selectable control in panel.GetComponentsInChildren<UnityEngine.UI.Selectable>(true))
				{
					MenuTests.PointAt(control.transform.position);
					Assert.False(VRInputModule.Selected != null && VRInputModule.Selected.transform.IsChildOf(panel), control.name);
				}
			}
		}

		// A cable's SyncVar hook recolours its line when the hue changes; the second key's hue wraps
		// past 1.
		[Fact]
		public void CableHueHookRecoloursItsLine ()
		{
			using (new Game())
			{
				NetworkCable cable = UnityEngine.Object.Instantiate(NetworkCable.Prefab).GetComponent<NetworkCable>();
				NetworkServer.Spawn(cable.gameObject);
				cable.hue = 0.95f;
				Game.Frames(1);
				GradientColorKey[] keys = cable.GetComponentInChildren<LineRenderer>().colorGradient.colorKeys;
				Assert.True(keys[0].color == Color.HSVToRGB(0.95f, 0.88f, 0.25f));
				Assert.True(keys[1].color == Color.HSVToRGB(0.05f, 0.88f, 0.25f));
			}
		}
	}
}
