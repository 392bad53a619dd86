/// <summary>
/// The room's season: 0 Auto, 1 Summer, 2 Fall, 3 Fall (Halloween), 4 Winter, 5 Winter
/// (Christmas). The choice is kept in Settings.Season (key "season") and applies to the room as
/// it loads.
/// </summary>
public static class SeasonManager
{
    public static int SavedSeason => Settings.Season;

    public static void SetSeason(int season)
    {
        Settings.Season = season;
    }
}
