using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using DamienG.Security.Cryptography;
using UnityEngine;

/// <summary>
/// The user's game library: Games/&lt;medium&gt;/&lt;game file&gt; under the working folder, one folder
/// per medium (its name is the medium, e.g. "PlayStation"), one file per game, and beside a game
/// an optional sidecar &lt;game&gt;.txt of `key = "value"` lines (name, core, lightgun, mouse,
/// keyboard, scanlines, aim_mode, aspect). The library is scanned once at start on a worker thread
/// (IsReady when done); each game's crc is the CRC-32 of its file. It also compares the library
/// with the netplay peers' libraries that NetworkPlayer hands in through SetPlayerLibrary.
/// </summary>
public static class GamesManager
{
    public const string UnknownCrc = "00000000|crc";
    private const string LibraryFolder = "Games";
    private static readonly string[] imageExtensions = { ".png", ".jpg", ".jpeg" };

    private class Library
    {
        public readonly SortedDictionary<string, List<Game>> media = new SortedDictionary<string, List<Game>>(StringComparer.Ordinal);
        public readonly Dictionary<string, Game> games = new Dictionary<string, Game>(StringComparer.Ordinal);
        public readonly HashSet<string> crcs = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    }

    private static volatile Library library = new Library();
    private static volatile bool isReady;
    private static int scanId;
    private static Task scan;
    /// <summary>
    /// The CRCs (8 hex digits) of each netplay peer's library, by player index.
    /// </summary>
    private static readonly Dictionary<int, HashSet<string>> playerLibraries = new Dictionary<int, HashSet<string>>();

    public static bool IsReady => isReady;

    /// <summary>
    /// The CRCs (8 hex digits) of the local library, for NetworkPlayer to send to the server.
    /// </summary>
    public static string[] LibraryCrcs => library.crcs.ToArray();

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void Init()
    {
        library = new Library();
        isReady = false;
        lock (playerLibraries)
        {
            playerLibraries.Clear();
        }

        // A scan still running from an earlier start is dropped when it ends.
        int id = Interlocked.Increment(ref scanId);
        string root = Path.GetFullPath(LibraryFolder);
        scan = Task.Run(() =>
        {
            Library scanned;
            try
            {
                scanned = Scan(root);
            }
            catch (Exception e)
            {
                Debug.LogWarning("Games: the library could not be read: " + e.Message);
                scanned = new Library();
            }
            if (id == Volatile.Read(ref scanId))
            {
                library = scanned;
                isReady = true;
            }
        });
    }

    private static Library Scan(string root)
    {
        var scanned = new Library();
        if (!Directory.Exists(root))
        {
            return scanned;
        }

        var crc32 = new Crc32();
        foreach (string folder in Directory.GetDirectories(root))
        {
            string medium = Path.GetFileName(folder);
            var games = new List<Game>();
            foreach (string file in Directory.GetFiles(folder).OrderBy(file => file, StringComparer.Ordinal))
            {
                string fileName = Path.GetFileName(file);
                // Sidecars and hidden files are not games.
                if (fileName.StartsWith(".") || string.Equals(Path.GetExtension(file), ".txt", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                Game game = ReadGame(LibraryFolder + "/" + medium + "/" + fileName, medium, file);
                game.crc = ComputeCrc(crc32, file);
                games.Add(game);
                scanned.games[game.path] = game;
                if (game.crc != UnknownCrc)
                {
                    scanned.crcs.Add(CrcKey(game.crc));
                }
            }
            if (games.Count > 0)
            {
                scanned.media.Add(medium, games);
            }
        }
        return scanned;
    }

    /// <summary>
    /// A game record from its file's path and sidecar; the crc is left unknown.
    /// </summary>
    private static Game ReadGame(string path, string medium, string file)
    {
        string sidecar = Path.ChangeExtension(file, ".txt");
        string text = null;
        try
        {
            if (File.Exists(sidecar))
            {
                text = File.ReadAllText(sidecar, Encoding.UTF8);
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning("Games: " + sidecar + " could not be read: " + e.Message);
        }

        var game = new Game
        {
            path = path,
            media = medium,
            name = FindKey(text, "name") ?? Path.GetFileNameWithoutExtension(file),
            core = FindKey(text, "core") ?? string.Empty,
            mouse = FindKey(text, "mouse")?.ToLowerInvariant() == "true",
            keyboard = FindKey(text, "keyboard")?.ToLowerInvariant() == "true",
            scanlines = FindKey(text, "scanlines")?.ToLowerInvariant() == "true",
            aimMode = FindKey(text, "aim_mode")?.ToLowerInvariant() == "true"
        };
        if (int.TryParse(FindKey(text, "lightgun"), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out int lightgun))
        {
            game.lightgun = lightgun;
        }
        if (float.TryParse(FindKey(text, "aspect"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float aspect))
        {
            game.aspect = aspect;
        }
        return game;
    }

    private static string ComputeCrc(Crc32 crc32, string file)
    {
        try
        {
            using (FileStream stream = File.OpenRead(file))
            {
                return Crc32.FormatCRC32Result(crc32.ComputeHash(stream)) + "|crc";
            }
        }
        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
        {
            Debug.LogWarning("Games: " + file + " could not be read: " + e.Message);
            return UnknownCrc;
        }
    }

    private static string NormalizePath(string path)
    {
        return path.Replace('\\', '/');
    }

    /// <summary>
    /// The part of a game crc before '|' ("XXXXXXXX|crc" gives "XXXXXXXX"), or null when unknown.
    /// </summary>
    private static string CrcKey(string crc)
    {
        if (string.IsNullOrEmpty(crc))
        {
            return null;
        }
        string key = crc.Split('|')[0];
        return key.Length == 0 || key == "00000000" || key == "DETECT" ? null : key;
    }

    /// <summary>
    /// The library's media once the scan the start began has ended: the start spawner asks in
    /// the room's first frame.
    /// </summary>
    public static IEnumerable<string> FindScannedMedia()
    {
        scan.Wait();
        return library.media.Keys.ToList();
    }

    public static IEnumerable<Game> FindGamesOfMedium(string media)
    {
        if (media != null && library.media.TryGetValue(media, out List<Game> games))
        {
            return games.AsReadOnly();
        }
        return Enumerable.Empty<Game>();
    }

    /// <summary>
    /// The record of the game at path: the scanned one, or else one read from the path and its
    /// sidecar (a game missing from this library, e.g. one a peer spawned).
    /// </summary>
    public static Game LoadGame(string path)
    {
        path = NormalizePath(path);
        if (library.games.TryGetValue(path, out Game game))
        {
            return game;
        }
        string medium = Path.GetFileName(Path.GetDirectoryName(path)) ?? string.Empty;
        return ReadGame(path, medium, Path.GetFullPath(path));
    }

    /// <summary>
    /// A new medium object (cartridge, disc, tape) for a game of the library, from its medium's
    /// prefab, not yet spawned; null when the path is not in the library.
    /// </summary>
    public static GameMedium GetMedium(string path)
    {
        if (string.IsNullOrEmpty(path) || !library.games.TryGetValue(NormalizePath(path), out Game game))
        {
            return null;
        }

        GameObject prefab = MediumDatabase.FindMedium(game.media)?.Prefab;
        if (prefab == null)
        {
            Debug.LogWarning("Games: no medium prefab for " + game.media);
            return null;
        }

        GameObject instance = UnityEngine.Object.Instantiate(prefab);
        GameMedium medium = instance.GetComponent<GameMedium>();
        if (medium == null)
        {
            Debug.LogWarning("Games: the medium prefab " + prefab.name + " has no GameMedium");
            UnityEngine.Object.Destroy(instance);
            return null;
        }
        medium.path = game.path;
        medium.game = game;
        return medium;
    }

    /// <summary>
    /// The sort key of a game in multiplayer: 0 when every peer has it (or there are no peers),
    /// 1 when some do, 2 when none does or its crc is unknown.
    /// </summary>
    public static int GetCrcDesyncState(string crc)
    {
        string key = CrcKey(crc);
        lock (playerLibraries)
        {
            if (playerLibraries.Count == 0)
            {
                return 0;
            }
            if (key == null)
            {
                return 2;
            }
            int having = playerLibraries.Values.Count(crcs => crcs.Contains(key));
            return having == playerLibraries.Count ? 0 : having > 0 ? 1 : 2;
        }
    }

    public static bool IsFFmpegMedia(Game game)
    {
        return game != null && (game.core == "ffmpeg_libretro" || (game.media != null && game.media.StartsWith("Video (")));
    }

    /// <summary>
    /// How many of player playerIndex's games this library also has.
    /// </summary>
    public static int PlayerMatchingGamesCount(int playerIndex)
    {
        HashSet<string> local = library.crcs;
        lock (playerLibraries)
        {
            return playerLibraries.TryGetValue(playerIndex, out HashSet<string> crcs) ? crcs.Count(local.Contains) : 0;
        }
    }

    /// <summary>
    /// How many players, this one included, have the game; crc is the hex part ("XXXXXXXX").
    /// </summary>
    public static int PlayersWithGame(string crc)
    {
        string key = CrcKey(crc);
        if (key == null)
        {
            return 0;
        }
        int count = library.crcs.Contains(key) ? 1 : 0;
        lock (playerLibraries)
        {
            count += playerLibraries.Values.Count(crcs => crcs.Contains(key));
        }
        return count;
    }

    /// <summary>
    /// Records a netplay peer's library (the CRCs it sent, as LibraryCrcs gives them); null
    /// forgets the player.
    /// </summary>
    public static void SetPlayerLibrary(int playerIndex, IEnumerable<string> crcs)
    {
        lock (playerLibraries)
        {
            if (crcs == null)
            {
                playerLibraries.Remove(playerIndex);
            }
            else
            {
                playerLibraries[playerIndex] = new HashSet<string>(crcs.Select(CrcKey).Where(key => key != null), StringComparer.OrdinalIgnoreCase);
            }
        }
    }

    /// <summary>
    /// The value of key in a sidecar file of `key = "value"` lines; null when the file or the key
    /// is missing.
    /// </summary>
    public static string ReadKey(string filePath, string key)
    {
        try
        {
            return File.Exists(filePath) ? FindKey(File.ReadAllText(filePath, Encoding.UTF8), key) : null;
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static string FindKey(string text, string key)
    {
        if (text == null)
        {
            return null;
        }
        Match match = Regex.Match(text, "^[ \\t]*" + Regex.Escape(key) + "[ \\t]*=[ \\t]*\"(.*)\"[ \\t]*\\r?$", RegexOptions.IgnoreCase | RegexOptions.Multiline);
        return match.Success ? match.Groups[1].Value : null;
    }

    /// <summary>
    /// The image for a custom image source (a path without extension, e.g. "Custom\Posters\a"):
    /// the first of source.png, .jpg, .jpeg that exists.
    /// </summary>
    public static bool TryFindImagePath(string source, out string path)
    {
        path = null;
        if (string.IsNullOrEmpty(source))
        {
            return false;
        }
        string local = NormalizePath(source);
        foreach (string extension in imageExtensions)
        {
            if (File.Exists(local + extension))
            {
                path = Path.GetFullPath(local + extension);
                return true;
            }
        }
        return false;
    }
}
