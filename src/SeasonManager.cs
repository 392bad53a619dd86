/// <summary>
/// The room's season: 0 Auto, 1 Summer, 2 Fall, 3 Fall (Halloween), 4 Winter, 5 Winter
/// (Christmas). The choice is kept in Settings.Season (key "season"), which the settings menu and
/// the server's season command set; a room is saved with it, and a loaded room's season becomes
/// the setting. Nothing else in the room reads it.
/// </summary>
public static class SeasonManager
{
    public static int SavedSeason => Settings.Season;

    public static void SetSeason(int season)
    {
        Settings.Season = season;
    }
}
