using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace MelreRa.Tests
{
	public class MenuTests
	{
		static void Press (KeyCode key)
		{
			InputState.SetKey(key, true);
			Game.Frames(2);
			InputState.SetKey(key, false);
			Game.Frames(2);
		}

		static Transform Menu (string path) { return MainMenu.Instance.container.transform.Find(path); }

		// Tab opens the menu; a click on the page's tab shows it.
		internal static void OpenPage (string tab)
		{
			Press(KeyCode.Tab);
			Click(MainMenu.Instance.container.transform, tab);
			Game.Frames(1);
		}

		// The mouse's click on the middle of the control at the path, where a user aims.
		internal static void Click (Transform parent, string path)
		{
			var corners = new Vector3[4];
			((RectTransform)parent.Find(path)).GetWorldCorners(corners);
			PointAt((corners[0] + corners[2]) / 2f);
			Press(KeyCode.Mouse0);
		}

		// Drags the mouse, its button held, from one point of the menu to another in five steps.
		internal static void Drag (Vector3 from, Vector3 to)
		{
			PointAt(from);
			InputState.SetKey(KeyCode.Mouse0, true);
			for (int step = 1; step <= 5; step++) PointAt(Vector3.Lerp(from, to, step / 5f));
			InputState.SetKey(KeyCode.Mouse0, false);
			Game.Frames(2);
		}

		// Puts the mouse on a point of the menu, as the main camera shows it.
		internal static void PointAt (Vector3 position)
		{
			InputState.SetMousePosition(Camera.main.WorldToScreenPoint(position));
			Game.Frames(2);
		}

		// Tab opens the menu on the inventory page; a tab's click shows its page and hides the page
		// shown before.
		[Fact]
		public void TabClickShowsItsPageAndHidesTheOther ()
		{
			using (new Game())
			{
				Press(KeyCode.Tab);
				Assert.True(MainMenu.Instance.GetVisible());
				Assert.True(Menu("InventoryMenu").gameObject.activeSelf);
				Assert.False(Menu("SaveMenu").gameObject.activeSelf);

				Click(MainMenu.Instance.container.transform, "saveTab");
				Game.Frames(1);
				Assert.True(Menu("SaveMenu").gameObject.activeSelf && Menu("saveRightPanel").gameObject.activeSelf);
				Assert.False(Menu("InventoryMenu").gameObject.activeSelf || Menu("InventoryMenu/targetContainer").gameObject.activeSelf);
			}
		}

		// Slot 1's row saves the room through its save button and dialog (clicked with the mouse);
		// the new-room dialog of slot 2 (a row SaveMenu copied) makes a fresh room, saves it to
		// slot 2 and makes that the auto-load slot.
		[Fact]
		public void SaveRowSavesAndMakesANewRoomThroughItsButtons ()
		{
			using (new Game())
			{
				Assert.True(Game.FramesUntil(() => NetworkPlayer.HostPlayer != null));
				OpenPage("saveTab");
				Transform rows = Menu("SaveMenu/Scroll View/Viewport/Content");
				try
				{
					// The row shows its buttons while the mouse is on it.
					PointAt(rows.GetChild(1).position);
					Click(rows.GetChild(1), "buttonsPanel/saveButton");
					Click(rows.GetChild(1), "saveDialog/confirm");
					Assert.True(LevelSerializer.SlotHasData(1));
					Assert.Equal(1, Settings.AutoLoadLevel);

					PointAt(rows.GetChild(2).position);
					Click(rows.GetChild(2), "buttonsPanel/newButton");
					Assert.True(rows.GetChild(2).Find("newDialog").gameObject.activeSelf);
					Click(rows.GetChild(2), "newDialog/confirm");
					Assert.True(Game.FramesUntil(() => LevelSerializer.SlotHasData(2)));
					Assert.Equal(2, Settings.AutoLoadLevel);
				}
				finally
				{
					Settings.AutoLoadLevel = 0;
				}
			}
		}

		// The mouse's click on the inventory column's Objects button shows its page; X on its first
		// tile takes that tile's item and carries it in reach; thrown with Z, the next tile's item
		// is taken and carried as well.
		[Fact]
		public void XOnATileTakesThatTilesItem ()
		{
			using (new Game())
			{
				// A grab within 0.2 s of the last one (at time 0 before any) is ignored.
				Assert.True(Game.FramesUntil(() => NetworkPlayer.HostPlayer != null && Time.unscaledTime > 0.2f));
				Press(KeyCode.Tab);
				try
				{
					Assert.True(Game.FramesUntil(() => Menu("InventoryMenu/content").childCount > 0));
					PointAt(Menu("InventoryMenu/content").GetChild(0).position);
					Press(KeyCode.Mouse0);
					Transform tiles = null;
					Assert.True(Game.FramesUntil(() => (tiles = Menu("InventoryMenu/targetContainer/Objects/viewport/content")) != null && tiles.childCount > 1));
					Game.Frames(2);
					for (int i = 0; i < 2; i++)
					{
						PointAt(tiles.GetChild(i).position);
						Press(KeyCode.X);
						GameObject item = ObjectGrabber.carriedObject;
						Assert.Equal(tiles.GetChild(i).GetComponent<InventoryItem>().prefab.name + "(Clone)", item?.name);
						Game.PacedFramesUntil(() => false, 0.5f);
						Assert.Same(item, ObjectGrabber.carriedObject);
						Assert.True(Vector3.Distance(item.transform.position, Camera.main.transform.position) < 1.5f);
						Press(KeyCode.Z);
					}
				}
				finally
				{
					ObjectGrabber.carriedObject = null;
					InputState.SetMousePosition(Vector2.zero);
				}
			}
		}

		// A page of more tiles than its view shows scrolls: dragged up with the mouse, its last row
		// comes into view, and X on that row's last tile takes that tile's game.
		[Fact]
		public void DraggedPageBringsItsLastTileToHand ()
		{
			using (new Game(folder =>
			{
				for (int i = 0; i < 16; i++) GamesTests.WriteGame("Games/NES/G" + i.ToString("00") + ".nes", "g" + i, null);
			}))
			{
				Assert.True(Game.FramesUntil(() => GamesManager.IsReady && NetworkPlayer.HostPlayer != null && Time.unscaledTime > 0.2f));
				Press(KeyCode.Tab);
				try
				{
					Transform tiles = OpenNesPage(16);
					Drag(tiles.GetChild(8).position, tiles.GetChild(0).position);
					var last = tiles.GetChild(15).GetComponent<InventoryItem>();
					PointAt(last.transform.position);
					Press(KeyCode.X);
					Assert.Equal(last.gamePath, ObjectGrabber.carriedObject?.GetComponent<GameMedium>().path);
				}
				finally
				{
					ObjectGrabber.carriedObject = null;
				}
			}
		}

		// A click on the menu's NES button opens its page of games; its tiles once all are there.
		static Transform OpenNesPage (int count)
		{
			Transform nes = null;
			Assert.True(Game.FramesUntil(() => (nes = Menu("InventoryMenu/content").Cast<Transform>().FirstOrDefault(b => b.GetComponent<InventoryMenuButton>().medium == "NES")) != null));
			PointAt(nes.position);
			Press(KeyCode.Mouse0);
			Transform tiles = null;
			Assert.True(Game.FramesUntil(() => (tiles = Menu("InventoryMenu/targetContainer/NES/viewport/content")) != null && tiles.childCount == count));
			Game.Frames(2);
			return tiles;
		}

		// A page of games dragged down and back up: the first tile, whose preview another tile
		// took while it was out of view, shows a preview again with no exception logged.
		[Fact]
		public void FirstGameTileScrolledBackShowsAPreviewAgain ()
		{
			using (new Game(folder =>
			{
				for (int i = 0; i < 40; i++) GamesTests.WriteGame("Games/NES/G" + i.ToString("00") + ".nes", "g" + i, null);
			}))
			{
				Assert.True(Game.FramesUntil(() => GamesManager.IsReady));
				Press(KeyCode.Tab);
				Transform tiles = OpenNesPage(40);
				var errors = Exceptions(() =>
				{
					Drag(tiles.GetChild(12).position, tiles.GetChild(0).position);
					// Back in one move, so the first row comes into view as the last rows leave it.
					PointAt(tiles.GetChild(13).position);
					InputState.SetKey(KeyCode.Mouse0, true);
					Game.Frames(2);
					PointAt(tiles.GetChild(14).position);
					PointAt(tiles.GetChild(26).position);
					InputState.SetKey(KeyCode.Mouse0, false);
					Game.Frames(2);
				});
				Assert.Empty(errors);
				Assert.NotNull(tiles.GetChild(0).GetComponent<InventoryItem>().asset);
			}
		}

		// The exceptions logged while the action runs.
		internal static List<string> Exceptions (System.Action action)
		{
			var errors = new List<string>();
			Application.LogCallback log = (message, stack, type) => { if (type == LogType.Exception) errors.Add(message + stack); };
			Application.logMessageReceived += log;
			try
			{
				action();
			}
			finally
			{
				Application.logMessageReceived -= log;
			}
			return errors;
		}

		// The mouse on the save list's first row (the default room) shows that row's buttons.
		[Fact]
		public void PointingAtTheFirstSaveRowShowsItsButtons ()
		{
			using (new Game())
			{
				OpenPage("saveTab");
				Transform row = Menu("SaveMenu/Scroll View/Viewport/Content").GetChild(0);
				try
				{
					PointAt(row.position);
					Assert.True(row.Find("buttonsPanel").gameObject.activeSelf);
				}
				finally
				{
					InputState.SetMousePosition(Vector2.zero);
				}
			}
		}

		// The bloom slider pressed with the mouse and dragged past its left end saves bloom 0 when
		// the button is let go.
		[Fact]
		public void BloomDraggedWithTheMouseIsSavedOnRelease ()
		{
			using (CoreTests.StartWithSettings("bloom = \"1.5\""))
			{
				OpenPage("settingsTab");
				var bloom = (RectTransform)Menu("SettingsMenu/bloom");
				var corners = new Vector3[4];
				bloom.GetWorldCorners(corners);
				try
				{
					PointAt(bloom.position);
					InputState.SetKey(KeyCode.Mouse0, true);
					Game.Frames(2);
					PointAt(corners[0] - bloom.right * 0.02f);
					Assert.Contains("bloom = \"1.5\"", File.ReadAllText("Saved Data/settings.ini"));
					InputState.SetKey(KeyCode.Mouse0, false);
					Game.Frames(2);
					Assert.Contains("bloom = \"0\"", File.ReadAllText("Saved Data/settings.ini"));
				}
				finally
				{
					InputState.SetKey(KeyCode.Mouse0, false);
					InputState.SetMousePosition(Vector2.zero);
				}
			}
		}

		// A click on the season dropdown opens its list over the page; a click beside it closes the
		// list and keeps the season; a click on an item of the list opened again saves that season
		// and closes the list.
		[Fact]
		public void SeasonPickedFromTheOpenedListIsSaved ()
		{
			using (CoreTests.StartWithSettings("season = \"1\"\r\nrandom_events = \"0\""))
			{
				OpenPage("settingsTab");
				Transform season = Menu("SettingsMenu/season");
				Click(season.parent, "season");
				Assert.NotNull(season.Find("Dropdown List/Item 4: 4"));
				var corners = new Vector3[4];
				((RectTransform)season).GetWorldCorners(corners);
				PointAt(corners[1] + season.up * 0.01f);
				Press(KeyCode.Mouse0);
				Assert.Null(season.Find("Dropdown List"));

				Click(season.parent, "season");
				Click(season, "Dropdown List/Item 4: 4");
				Assert.Contains("season = \"4\"", File.ReadAllText("Saved Data/settings.ini"));
				Assert.Null(season.Find("Dropdown List"));
			}
		}

		// The first start asks for random events in front of the player: the clicked choice, kept
		// with OK, is saved and the prompt goes.
		[Fact]
		public void FirstStartPromptAnsweredWithClicksSavesRandomEvents ()
		{
			using (CoreTests.StartWithSettings())
			{
				Transform prompt = Object.FindObjectOfType<SettingsWizard>().transform;
				Click(prompt, "choice 2");
				Click(prompt, "OK");
				Assert.Contains("random_events = \"2\"", File.ReadAllText("Saved Data/settings.ini"));
				Assert.Null(Object.FindObjectOfType<SettingsWizard>());
			}
		}

		// With random_events saved, the start shows no random-events prompt.
		[Fact]
		public void WizardIsNotShownWhenRandomEventsIsSaved ()
		{
			using (CoreTests.StartWithSettings("random_events = \"1\""))
			{
				Game.Frames(1);
				Assert.Null(Object.FindObjectOfType<SettingsWizard>());
			}
		}

		// The inventory's Systems page (the one it opens on) shows a console tile with no
		// exception logged.
		[Fact]
		public void SystemsPageShowsAConsoleTileWithoutException ()
		{
			using (new Game(folder =>
			{
				GamesTests.WriteGame("Games/NES/Alpha.nes", "alpha", null);
			}))
			{
				Assert.True(Game.FramesUntil(() => GamesManager.IsReady));
				var errors = Exceptions(() =>
				{
					Press(KeyCode.Tab);
					Assert.True(Game.FramesUntil(() => Menu("InventoryMenu/targetContainer").GetComponentsInChildren<InventoryItem>().Any(tile => tile.GetComponentInChildren<GameSystem>(true) != null || tile.title.text == "NES")));
					Game.Frames(5);
				});
				Assert.Empty(errors);
			}
		}

		// A Generic system entry that leaves its prefab to the template (none) is passed over in
		// the search for a medium's systems; the Systems page shows its fallback tile, empty, with
		// no exception logged.
		[Fact]
		public void SystemsPageWithAGenericEntryWithoutPrefabLogsNoException ()
		{
			using (new Game(folder =>
			{
				GamesTests.WriteGame("Games/NES/Alpha.nes", "alpha", null);
			}))
			{
				Assert.True(Game.FramesUntil(() => GamesManager.IsReady && NetworkPlayer.HostPlayer != null));
				Game.Frames(2);
				SystemData generic = SystemDatabase.FindName("Generic");
				generic.prefab_overridden = false;
				try
				{
					var errors = Exceptions(() =>
					{
						Press(KeyCode.Tab);
						Assert.True(Game.FramesUntil(() => Menu("InventoryMenu/targetContainer/Systems/viewport/content")?.GetComponentInChildren<InventoryItem>()?.medium == "NES"));
						Game.Frames(5);
					});
					Assert.Empty(errors);
				}
				finally
				{
					generic.prefab_overridden = true;
				}
			}
		}
	}
}
