/*
 * Tests that start a game, stand in for remote clients by joining them on the server, and check
 * several things: a room saved to a slot reloads, banned players and overflow joins are refused, a
 * guest's library is compared with the host's, the selection is kept while carrying, and netplay
 * log lines reach only their targets. Each test runs inside `using (new Game())` and waits on
 * frames with Game.FramesUntil. Any setting or static a test changes is put back in a finally
 * block, so it does not carry into later tests even when an assert fails.
 */
using System.IO;
using System.Linq;
using Mirror;
using UnityEngine;
using Xunit;

namespace MelreRa.Tests
{
	public class PlayerTests
	{
		// A remote client's player as the server gets it: a connection, its player object, and the
		// join its client sends.
		static NetworkPlayer Join (int connectionId, string name, string device, string password = "")
		{
			var connection = new NetworkConnection(connectionId, "10.0.0." + connectionId);
			GameObject player = Object.Instantiate(NetworkManager.singleton.playerPrefab);
			NetworkServer.AddPlayerForConnection(connection, player);
			NetworkPlayer networkPlayer = player.GetComponent<NetworkPlayer>();
			// The command is invoked directly on the server's copy of the player, as if the client
			// had sent it.
			networkPlayer.CmdJoin(name, -1f, device, password, false);
			return networkPlayer;
		}

		static GameObject[] Clones (string name)
		{
			// Unity names instantiated copies with a "(Clone)" suffix, so "Box" matches
			// "Box(Clone)"; only objects with a Selectable are searched.
			return Object.FindObjectsOfType<Selectable>().Select(s => s.gameObject).Where(go => go.name == name + "(Clone)").ToArray();
		}

		[Fact]
		public void RoomSavedToSlotIsLoadedBack ()
		{
			using (new Game())
			{
				Assert.True(Game.FramesUntil(() => NetworkPlayer.HostPlayer != null));
				foreach ((string name, Vector3 position) in new[] { ("Box", new Vector3(1f, 0.5f, 2f)), ("Ball", new Vector3(-1f, 0.25f, 0f)) })
				{
					GameObject item = Object.Instantiate(InventoryDatabase.GetPrefab(name), position, Quaternion.Euler(0f, 90f, 0f));
					NetworkServer.Spawn(item);
				}
				try
				{
					// Slot 1 is written here, and setting AutoLoadLevel to 1 makes the reload read
					// that same slot back.
					LevelSerializer.Instance.Save(1);
					Assert.True(LevelSerializer.SlotHasData(1));
					Assert.NotEqual("", LevelSerializer.GetSlotDate(1));

					Settings.AutoLoadLevel = 1;
					GameManager.ReloadLevel(true);
					// This waits until both kinds exist; Assert.Single then checks the reload made
					// no duplicates.
					Assert.True(Game.FramesUntil(() => Clones("Box").Length > 0 && Clones("Ball").Length > 0));
					GameObject box = Assert.Single(Clones("Box"));
					GameObject ball = Assert.Single(Clones("Ball"));
					Assert.Equal(new Vector3(1f, 0.5f, 2f), box.transform.position);
					Assert.Equal(new Vector3(-1f, 0.25f, 0f), ball.transform.position);
					// The rotation is compared by angle with a tolerance rather than for exact
					// equality, allowing float rounding.
					Assert.True(Quaternion.Angle(Quaternion.Euler(0f, 90f, 0f), ball.transform.rotation) < 0.01f);
					// A nonzero netId shows the reloaded box was spawned on the network.
					Assert.NotEqual(0u, box.GetComponent<NetworkIdentity>().netId);
					// The host is still the host, with its player, after the reload.
					Assert.True(NetworkServer.active && NetworkPlayer.HostPlayer != null);
				}
				finally
				{
					Settings.AutoLoadLevel = 0;
				}
			}
		}

		[Fact]
		public void BannedPlayerAndFullRoomAreRefused ()
		{
			using (new Game())
			{
				Assert.True(Game.FramesUntil(() => NetworkPlayer.HostPlayer != null));
				Directory.CreateDirectory("Saved Data");
				// Starting at 1 lets the later assertion of 2 show that the value was raised to
				// the number of players actually held.
				Analytics.maxHostNetplayPlayers = 1;
				// The ban entry names both Troll's name and Troll's device.
				Settings.BannedPlayers = "Troll,device-troll,|";
				// The host is player 0, Troll is refused by the ban, Guest becomes player 1, and
				// Late would be a third player, so it is refused; the expected keys are therefore
				// {0, 1}.
				Settings.WriteKey("max_players", "2");
				try
				{
					NetworkPlayer troll = Join(1, "Troll", "device-troll");
					NetworkPlayer guest = Join(2, "Guest", "device-guest");
					NetworkPlayer late = Join(3, "Late", "device-late");

					Assert.Equal(new[] { 0, 1 }, NetworkPlayer.Players.Keys.OrderBy(k => k));
					Assert.Same(guest, NetworkPlayer.Players[1]);
					Assert.Equal(2, Analytics.maxHostNetplayPlayers);
					// The refused are told why, then their connections close.
					Assert.True(Game.FramesUntil(() => troll == null && late == null));
					Assert.True(guest != null);
				}
				finally
				{
					Settings.BannedPlayers = "";
					Settings.WriteKey("max_players", null);
				}
			}
		}

		// A joined player's library is compared with this one's (a game both have sorts before one
		// only this one has), and forgotten when the player leaves; the host's own player is not
		// counted as a peer.
		[Fact]
		public void JoinedPlayersLibraryIsComparedWithOurs ()
		{
			using (new Game(folder =>
			{
				Directory.CreateDirectory("Games/NES");
				File.WriteAllText("Games/NES/a.nes", "123456789");
				File.WriteAllText("Games/NES/b.nes", "beta");
			}))
			{
				Assert.True(Game.FramesUntil(() => NetworkPlayer.HostPlayer != null && GamesManager.IsReady));
				NetworkPlayer guest = Join(1, "Guest", "device-guest");
				// "CBF43926" is the CRC-32 of "123456789", the content of a.nes; the other CRC
				// matches no local game, so one game matches, and two players (host and guest)
				// have it.
				guest.CmdSetLibrary(new[] { "CBF43926|crc", "00000001|crc" });
				Game.Frames(1);
				Assert.Equal(1, GamesManager.PlayerMatchingGamesCount(1));
				Assert.Equal(2, GamesManager.PlayersWithGame("CBF43926"));
				global::Game[] games = GamesManager.FindGamesOfMedium("NES").ToArray();
				Assert.True(GamesManager.GetCrcDesyncState(games[0].crc) < GamesManager.GetCrcDesyncState(games[1].crc));

				// Once the guest leaves, its library is forgotten and only the host still counts
				// as having the game.
				guest.connectionToClient.Disconnect();
				Assert.True(Game.FramesUntil(() => guest == null));
				Assert.Equal(1, GamesManager.PlayersWithGame("CBF43926"));
			}
		}

		// The skateboard taken from the inventory is carried; the view then clears the selection,
		// and clearing it again keeps the carried board's selectable.
		[Fact]
		public void ClearingSelectionTwiceWhileCarryingKeepsTheCarriedSelectable ()
		{
			using (new Game())
			{
				GameObject board = Object.FindObjectOfType<Skateboard>().gameObject;
				Assert.True(Game.FramesUntil(() => Time.unscaledTime > 0.2f));
				ObjectGrabber.Instance.Grab(false, false, board);
				try
				{
					Game.Frames(1);
					Assert.Null(SelectableManager.SelectedObject);
					SelectableManager.Clear();
					Assert.True(SelectableManager.SelectedIsGrabbable);
				}
				finally
				{
					// Clearing the static carried object keeps it from leaking into the next test.
					ObjectGrabber.carriedObject = null;
				}
			}
		}

		[Fact]
		public void NetworkLogReachesOnlyThePlayersItNames ()
		{
			using (var game = new Game())
			{
				Assert.True(Game.FramesUntil(() => NetworkPlayer.HostPlayer != null));
				Directory.CreateDirectory("Retroarch/temp_cache");
				Join(1, "Guest", "device-guest");
				Join(2, "Other", "device-other");

				// With these targets, -1000 reaches everyone, 0 everyone but the host, 1 only
				// player 1, and -1 everyone but player 1; only the lines that include player 0 end
				// up in the host's log.
				NetworkPlayer.NetworkLog("to everyone", NetworkPlayer.LogMode.Clients, -1000);
				NetworkPlayer.NetworkLog("to all but the host", NetworkPlayer.LogMode.Clients, 0);
				NetworkPlayer.NetworkLog("to player 1", NetworkPlayer.LogMode.Clients, 1);
				NetworkPlayer.NetworkLog("to all but player 1", NetworkPlayer.LogMode.Clients, -1);

				// The host (player 0) keeps its netplay log in the emulator's cache folder.
				string log = File.ReadAllText(Directory.GetFiles("Retroarch/temp_cache").Single());
				Assert.Contains("Guest has joined.", log);
				Assert.DoesNotContain("You have joined", log);
				Assert.Contains("to everyone", log);
				Assert.Contains("to all but player 1", log);
				Assert.DoesNotContain("to all but the host", log);
				Assert.DoesNotContain("to player 1", log);

				// What each remote player is sent.
				Assert.True(NetworkPlayer.IsLogTarget(1, 1));
				Assert.False(NetworkPlayer.IsLogTarget(1, 2));
				Assert.False(NetworkPlayer.IsLogTarget(-1, 1));
				Assert.True(NetworkPlayer.IsLogTarget(-1, 2));
				Assert.True(NetworkPlayer.IsLogTarget(0, 2));
			}
		}
	}
}
