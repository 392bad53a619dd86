/*
 * Gathers server status for reporting: a session snapshot with room, host, password flag, players
 * and uptime hours, persistent stats stored as JSON, visitors in the last 72 hours, currently
 * running games and the scanned game library. Init must run first; it records the start time,
 * loads saved stats, and on a headless server starts a coroutine that saves cumulative uptime
 * every five minutes. Update refreshes the session fields and the running-games list and is called
 * by GetSessionDataJson. Every save is deferred through CoroutineManager with zero delay and logs,
 * rather than throws, write errors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

public class ServerInfo
{

    /// <summary>
    /// Read once, when the class is first used.
    /// </summary>
    static bool isHeadless = GameManager.isHeadless;
    static string serverStatsPath = Path.GetFullPath("Saved Data/server_stats.json");

    /// <summary>
    /// Whole seconds from DateTime ticks in local time; every uptime and visitor time here uses the
    /// same unit.
    /// </summary>
    static long startTime;
    /// <summary>
    /// Cumulative uptime loaded at Init, used as the base that the current session's hours are
    /// added to.
    /// </summary>
    static float previousUptime;

    /// <summary>
    /// Visitor id → (name, last visit in seconds); held only in memory and used for the 72-hour
    /// counts.
    /// </summary>
    public static Dictionary<string, (string, long)> visitors = new Dictionary<string, (string, long)>();

    public static PersistentData persistentData = new PersistentData();

    public static List<Game> playing_games = new List<Game>(); 
    
    [System.Serializable]
    public class SessionData
    {
        public string version;
        public string room_code;
        public string host_name;
        public bool has_password;
        public int player_count;
        public int max_players;
        public float uptime;
    }

    [System.Serializable]
    public class PersistentData
    {
        public float uptime;
        public float max_uptime;
        public int max_concurrent_players;
        public int visitors_count;
        public List<string> visitors_ids = new List<string>();
        public List<string> visitors_names = new List<string>();
    }

    [System.Serializable]
    public class Game
    {
        public string media;
        public string title;
        public string crc;
    }

    [System.Serializable]
    public class GamesList
    {
        public List<Game> games_list;
    }

    public static SessionData sessionData = new SessionData();

    public static void Init()
    {
        startTime = DateTime.Now.Ticks / TimeSpan.TicksPerSecond;

        sessionData.version = GameManager.MELRERA_VERSION;

        if (File.Exists(serverStatsPath))
        {
            // Parse or read errors here propagate out of Init and are not caught.
            persistentData = JsonUtility.FromJson<PersistentData>(File.ReadAllText(serverStatsPath, Encoding.UTF8));
        }
        
        previousUptime = persistentData.uptime;

        if (isHeadless)
        {
            CoroutineManager.Start(UpdateUptime());
        }
    }

    static void SavePersistentData()
    {
        CoroutineManager.Instance.Invoke(() => {
            try
            {
                File.WriteAllText(serverStatsPath, JsonUtility.ToJson(persistentData, true));
            }
            catch (Exception e)
            {
                Debug.Log(e.Message);
            }
        }, 0f);
    }

    public static int recent_visitors_count = 0;
    public static string time_of_day = "0";
    public static int max_concurrent_players_session = 0;

    public static void Update()
    {
        try
        {
            sessionData.room_code = NetplayMenu.roomAddress;
            sessionData.host_name = NetworkPlayer.HostPlayer.ServerName;
            sessionData.has_password = !string.IsNullOrEmpty(NetworkManager.Password);
            sessionData.player_count = NetworkPlayer.PlayersCount;
            // Hours since Init; for example, 5400 seconds gives 1.5.
            sessionData.uptime = ((DateTime.Now.Ticks / TimeSpan.TicksPerSecond) - startTime) / 3600f;
            // A MaxPlayers setting of 99 is reported as -1.
            sessionData.max_players = Settings.MaxPlayers == 99 ? -1 : Settings.MaxPlayers;
            // One is subtracted on a headless server, and the result never goes below 0.
            max_concurrent_players_session = Math.Max(Analytics.maxHostNetplayPlayers - (isHeadless ? 1 : 0), 0);
            
            // TimeManager.Time is read as a fraction of a day, so 0.75 gives "18:00".
            TimeSpan time = TimeSpan.FromDays(TimeManager.Time);
            time_of_day = time.Hours.ToString("00") + ":" + time.Minutes.ToString("00");

            // The 72-hour window is 259200 seconds; only visits strictly after the cutoff count.
            long cutoffSeconds = DateTime.Now.Ticks / TimeSpan.TicksPerSecond - (60 * 60 * 24 * 3);
            recent_visitors_count = 0;
            foreach ((string name, long lastVisitSeconds) in visitors.Values)
            {
                if (lastVisitSeconds > cutoffSeconds)
                {
                    recent_visitors_count++;
                }
            }
            
            playing_games.Clear();
            foreach (Retroarch retroarch in Retroarch.retroarchList)
            {
                if (retroarch.isRunning)
                {
                    // The crc is empty for "00000000|crc", "DETECT|crc" or the ffmpeg core;
                    // otherwise its "|crc" or "|serial" suffix is removed, so "ABCD1234|crc"
                    // becomes "ABCD1234".
                    playing_games.Add(new Game()
                    {
                        media = retroarch.game.media,
                        title = retroarch.game.name,
                        crc = (retroarch.game.crc == "00000000|crc" || retroarch.game.crc == "DETECT|crc" || retroarch.game.core == "ffmpeg_libretro") ? "" : retroarch.game.crc.Replace("|crc", "").Replace("|serial", "")
                    });
                }
            }
        }
        catch (Exception e)
        {
            // A failure partway through leaves the fields set so far in place and is only logged.
            Debug.Log(e.Message);
        }
    }

    private static IEnumerator UpdateUptime()
    {
        WaitForSeconds wait = new WaitForSeconds(5 * 60);

        while (true)
        {
            float currentUptime = ((DateTime.Now.Ticks / TimeSpan.TicksPerSecond) - startTime) / 3600f;
            // Stored uptime is the loaded base plus this session, while max_uptime tracks the
            // longest single session.
            persistentData.uptime = previousUptime + currentUptime;
            if (persistentData.max_uptime < currentUptime)
            {
                persistentData.max_uptime = currentUptime;            
            }
            SavePersistentData();
            yield return wait;
        }
    }

    public static string GetSessionDataJson()
    {
        Update();
        if (sessionData == null)
        {
            return string.Empty;
        }
        return JsonUtility.ToJson(sessionData);
    }

    public static void UpdateMaxConcurrentPlayers()
    {
        if (!isHeadless)
            return;

        // max_concurrent_players stores maxHostNetplayPlayers minus one, and only when that beats
        // the saved value.
        if (persistentData.max_concurrent_players >= Analytics.maxHostNetplayPlayers - 1)
            return;

        persistentData.max_concurrent_players = Analytics.maxHostNetplayPlayers - 1;
        SavePersistentData();
    }

    public static void UpdateVisitor(string id, string name)
    {
        // A returning id is removed and added again at the end with its new name, keeping both
        // lists parallel and visitors_count equal to the number of unique ids.
        int visitorIndex = persistentData.visitors_ids.IndexOf(id);
        if (visitorIndex >= 0)
        {
            persistentData.visitors_ids.RemoveAt(visitorIndex);
            persistentData.visitors_names.RemoveAt(visitorIndex);
        }
        persistentData.visitors_ids.Add(id);
        persistentData.visitors_names.Add(name);

        persistentData.visitors_count = persistentData.visitors_ids.Count;

        SavePersistentData();
        
        if (visitors.ContainsKey(id))
        {
            visitors.Remove(id);
        }
        // Replaces any earlier entry so the visit time and name are refreshed.
        visitors.Add(id, (name, DateTime.Now.Ticks / TimeSpan.TicksPerSecond));
    }

    public static string GetRecentVisitorsList()
    {
        long cutoffSeconds = DateTime.Now.Ticks / TimeSpan.TicksPerSecond - (60 * 60 * 24 * 3);
        StringBuilder sb = new StringBuilder();
        // Also refreshes the shared recent_visitors_count, and the header with the count is
        // inserted before the names.
        recent_visitors_count = 0;
        foreach ((string name, long lastVisitSeconds) in visitors.Values)
        {
            if (lastVisitSeconds > cutoffSeconds)
            {
                sb.AppendLine(name);
                recent_visitors_count++;
            }
        }
        if (recent_visitors_count > 0)
        {
            sb.Insert(0, $"Visitors: {recent_visitors_count}\n");
        }
        else
        {
            sb.AppendLine("No visitors in the last 72 hours.");
        }
        return sb.ToString();
    }

    /// <summary>
    /// Built on the first call and reused; it is reset to null only after a failure, so the next
    /// call rebuilds it.
    /// </summary>
    private static GamesList gamesList;

    public static string GetGamesList()
    {
        try
        {
            if (gamesList == null)
            {
                gamesList = new GamesList();
                gamesList.games_list = new List<Game>();
                foreach (string media in GamesManager.FindScannedMedia())
                {
                    // global::Game is the library's game type, not the nested reporting Game
                    // above.
                    foreach (global::Game game in GamesManager.FindGamesOfMedium(media))
                    {
                        gamesList.games_list.Add(new Game()
                        {
                            media = media,
                            title = game.name,
                            crc = (game.crc == "00000000|crc" || game.crc == "DETECT|crc" || game.core == "ffmpeg_libretro") ? "" : game.crc.Replace("|crc", "").Replace("|serial", "")
                        });
                    }
                }
            }
            return JsonUtility.ToJson(gamesList);
        }
        catch (Exception e)
        {
            Debug.Log(e.Message);
            gamesList = null;
        }
        return string.Empty;
    }

}
