using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using Mirror;
using System.Text.Json;
using Xunit;

namespace MelreRa.Tests
{
	public class WebTests
	{
		// The web server runs while the game hosts.
		static HostedGame Hosting (string settings = "")
		{
			var server = new HostedGame(settings);
			Assert.True(Game.FramesUntil(() => NetworkPlayer.HostPlayer != null));
			NetworkManager.StartListen();
			return server;
		}

		// The fallback answers the netplay handshake with its own status and any other path with 404.
		[Fact]
		public void HandshakeIs264AndUnknownPathsAre404 ()
		{
			using (HostedGame server = Hosting())
			{
				HttpResponseMessage handshake = server.Get("/handshake");
				Assert.Equal(264, (int)handshake.StatusCode);
				Assert.Equal("handshake", handshake.ReasonPhrase);
				Assert.Equal(404, (int)server.Get("/nothing/here").StatusCode);
			}
		}

		// netplay_allow_info_request is a level: 1 answers /info with the room as JSON, 2 also
		// /games; below its level a route is unknown (404).
		[Fact]
		public void InfoAndGamesFollowTheAllowLevel ()
		{
			using (HostedGame server = Hosting("netplay_allow_info_request = \"1\"\r\nserver_name = \"Mel's Room\""))
			{
				HttpResponseMessage info = server.Get("/info");
				Assert.Equal(200, (int)info.StatusCode);
				JsonElement room = JsonDocument.Parse(HostedGame.Text(info)).RootElement;
				Assert.Equal("Mel's Room", room.GetProperty("host_name").GetString());
				Assert.Equal(1, room.GetProperty("player_count").GetInt32());
				Assert.Equal(404, (int)server.Get("/games").StatusCode);

				Settings.NetplayAllowInfoRequest = 2;
				HttpResponseMessage games = server.Get("/games");
				Assert.Equal(200, (int)games.StatusCode);
				Assert.Equal(JsonValueKind.Array, JsonDocument.Parse(HostedGame.Text(games)).RootElement.GetProperty("games_list").ValueKind);
				Settings.NetplayAllowInfoRequest = 0;
				Assert.Equal(404, (int)server.Get("/info").StatusCode);
			}
		}

		// A file in the local cache is served whole, and a byte range of it as 206.
		[Fact]
		public void CachedFileIsServedWholeAndByRange ()
		{
			using (HostedGame server = Hosting())
			{
				byte[] bytes = Enumerable.Range(0, 100).Select(i => (byte)i).ToArray();
				Directory.CreateDirectory("Saved Data/Cache/Local");
				File.WriteAllBytes("Saved Data/Cache/Local/cover.png", bytes);

				HttpResponseMessage whole = server.Get("/Saved%20Data/Cache/Local/cover.png");
				Assert.Equal(200, (int)whole.StatusCode);
				Assert.Equal("image/png", whole.Content.Headers.ContentType.MediaType);
				Assert.Equal(bytes, HostedGame.Body(whole));

				HttpResponseMessage part = server.Get("/Saved%20Data/Cache/Local/cover.png", "bytes=10-19");
				Assert.Equal(206, (int)part.StatusCode);
				Assert.Equal("bytes 10-19/100", part.Content.Headers.ContentRange.ToString());
				Assert.Equal(bytes.Skip(10).Take(10), HostedGame.Body(part));
			}
		}

		// On the dedicated server the remote-control page runs the command of its link in the game
		// and shows it; a wrong password finds no page.
		[Fact]
		public void RemoteControlLinkRunsItsCommandInTheGame ()
		{
			using (var server = new HostedGame("headless_cmd_password = \"secret\"", headless: true))
			{
				Assert.Equal(404, (int)server.Get("/cmd-wrong/season 3").StatusCode);
				HttpResponseMessage page = server.Get("/cmd-secret/season 3");
				Assert.Equal(200, (int)page.StatusCode);
				Assert.Contains("Command received: season 3", HostedGame.Text(page));
				Assert.Equal(3, SeasonManager.SavedSeason);
			}
		}

		// On an external dedicated room a guest's join is posted to the webhook as JSON, which holds
		// the room's and the guest's names as typed, quotes and backslashes included.
		[Fact]
		public void JoinWebhookCarriesNamesWithQuotesAsJson ()
		{
			int port = HostedGame.FreePort();
			using (var hook = new HttpListener())
			using (var server = new HostedGame("headless_webhook = \"http://127.0.0.1:" + port + "/hook\"\r\nserver_name = \"Mel \\\"Q\\\" Room\"", headless: true))
			{
				hook.Prefixes.Add("http://127.0.0.1:" + port + "/");
				hook.Start();
				string body = null;
				hook.GetContextAsync().ContinueWith(post =>
				{
					using (var reader = new StreamReader(post.Result.Request.InputStream)) body = reader.ReadToEnd();
					post.Result.Response.Close();
				});
				NetplayMenu.isExternal = true;
				try
				{
					UnityEngine.GameObject guest = UnityEngine.Object.Instantiate(NetworkManager.singleton.playerPrefab);
					NetworkServer.AddPlayerForConnection(new NetworkConnection(1, "10.0.0.1"), guest);
					guest.GetComponent<NetworkPlayer>().CmdJoin("Al \"Ace\" C:\\", -1f, "device-guest", "", false);
					Assert.True(Game.FramesUntil(() => body != null));
				}
				finally
				{
					NetplayMenu.isExternal = false;
				}
				JsonElement embed = JsonDocument.Parse(body).RootElement.GetProperty("embeds")[0];
				Assert.Equal("Mel \\\"Q\\\" Room", embed.GetProperty("title").GetString());
				Assert.StartsWith("**Al \"Ace\" C:\\** has joined room", embed.GetProperty("description").GetString());
			}
		}
	}
}
