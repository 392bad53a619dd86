using System.IO;
using Xunit;

namespace MelreRa.Tests
{
	public class HeadlessTests
	{
		// Commands typed at the dedicated server change the room: a save fills its slot (and is the
		// room loaded next), the season and the time of day are set, a kick of an unknown player
		// is refused in the server's log.
		[Fact]
		public void TypedCommandsChangeTheRoom ()
		{
			using (new HostedGame(headless: true))
			{
				foreach (string command in new[] { "save 2", "season 4", "time 06:30", "kick 5" })
				{
					HeadlessManager.RemoteCmd(command);
					Game.Frames(1);
				}
				Assert.True(LevelSerializer.SlotHasData(2));
				Assert.Equal(2, Settings.AutoLoadLevel);
				Assert.Equal(4, SeasonManager.SavedSeason);
				Assert.False(TimeManager.RealTime);
				Assert.Equal(6.5f / 24f, TimeManager.Time, 5);
				Assert.Contains("Invalid player index.", File.ReadAllText("Saved Data/headless_log.txt"));
			}
		}

		// command.txt is read once a second: its first line runs as a typed command and the file is
		// emptied, so nothing runs twice and later lines are dropped.
		[Fact]
		public void CommandFileRunsItsFirstLineAndIsEmptied ()
		{
			using (new HostedGame(headless: true))
			{
				File.WriteAllText("command.txt", "season 2\nseason 5\n");
				Assert.True(Game.FramesUntil(() => SeasonManager.SavedSeason == 2, 3f));
				Assert.Equal("", File.ReadAllText("command.txt"));
			}
		}
	}
}
