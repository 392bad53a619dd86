/*
 * Copies emulator core DLLs from the host to remote clients over Mirror and compares the RetroArch
 * executables of client and host. A client calls GetRemoteCore for a core name. The resulting
 * RemoteCore sends commands to the server, which hashes its copy into the replicated coreCrcMap,
 * compresses it into its local cache and then lists the name in the replicated coreMap. The client
 * then uses a local copy whose CRC matches, or checks the host CRC against a whitelist, downloads
 * the zip over HTTP from the host, extracts it and re-verifies the CRC. Static session lists and
 * maps outlive each manager, so a later hosted session starts with earlier results already
 * replicated.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using Mirror;
using UnityEngine;

public class RemoteCoreManager : NetworkBehaviour
{
    /// <summary>
    /// Set in Awake; the nested RemoteCore and the static members reach all networked state through
    /// it, so a spawned manager must exist before GetRemoteCore is called.
    /// </summary>
    private static RemoteCoreManager Instance;
    /// <summary>
    /// Written by the server and replicated to clients, mapping core name to CRC text; an empty
    /// value means the host could not hash that core.
    /// </summary>
    private readonly SyncDictionaryString coreCrcMap = new SyncDictionaryString();
    /// <summary>
    /// Names of cores whose server-side compress step has finished or been skipped; clients poll it
    /// before downloading.
    /// </summary>
    private readonly SyncListString coreMap = new SyncListString();
    /// <summary>
    /// One RemoteCore per core name, so repeated GetRemoteCore calls share a single fetch.
    /// </summary>
    private readonly Dictionary<string, RemoteCore> remoteCoreMap = new Dictionary<string, RemoteCore>();
    /// <summary>
    /// Filled on the first Awake; each directory string ends with a slash, so file names are
    /// appended directly.
    /// </summary>
    private static string localCacheDir, remoteCacheDir, coresDir, crcWhitelistPath;
    /// <summary>
    /// Null until LoadCRCWhitelist first runs; it then holds the whole whitelist text, and a CRC is
    /// accepted when the text contains it as a substring.
    /// </summary>
    private static string crcWhitelist = null;
    private static bool crcWhitelistIsLoaded = false;
    /// <summary>
    /// Holds null, "Loading", "Not found" or the upper-cased CRC of the RetroArch executable; the
    /// coroutines below poll it.
    /// </summary>
    private static string retroarchCrc = null;

    // Session cache
    private static List<string> processingCRCList = new List<string>();
    /// <summary>
    /// Destination zip paths whose compression has already started, so a second request for the
    /// same core does not start another compress.
    /// </summary>
    private static List<string> processingZipList = new List<string>();
    /// <summary>
    /// Copies of every entry the server added to its synced collections, used by OnStartServer to
    /// re-seed a new manager.
    /// </summary>
    private static Dictionary<string, string> sessionCoreCrcMap = new Dictionary<string, string>();
    private static List<string> sessionCoreMap = new List<string>();
    /// <summary>
    /// CRCs of cores in the local cores directory, so each local file is hashed at most once per
    /// session.
    /// </summary>
    private static Dictionary<string, string> localCoreCrcMap = new Dictionary<string, string>();
    /// <summary>
    /// String-to-string SyncDictionary that writes both keys and values as strings.
    /// </summary>
    public class SyncDictionaryString : SyncDictionary<string, string>
    {
        public override void SerializeKey(NetworkWriter writer, string item)
        {
            writer.WriteString(item);
        }
        public override string DeserializeKey(NetworkReader reader)
        {
            return reader.ReadString();
        }

        public override void SerializeItem(NetworkWriter writer, string item)
        {
            writer.WriteString(item);
        }
        public override string DeserializeItem(NetworkReader reader)
        {
            return reader.ReadString();
        }
    }

    /// <summary>
    /// Client-side fetch of one core; callers poll isDone, then read isError and, on success,
    /// corePath.
    /// </summary>
    public class RemoteCore
    {
        public bool isDone = false, isError = false;
        private string crc = null;
        public string corePath;

        /// <summary>
        /// Registers itself before starting the coroutine, so a GetRemoteCore call made while
        /// Process runs returns this object.
        /// </summary>
        public RemoteCore(string coreName)
        {
            RemoteCoreManager.Instance.remoteCoreMap.Add(coreName, this);
            RemoteCoreManager.Instance.StartCoroutine(Process(coreName));
        }

        /// <summary>
        /// Every failure sets both isError and isDone before stopping, so a poller waiting on
        /// isDone always ends.
        /// </summary>
        private IEnumerator Process(string coreName)
        {
            if (!RemoteCoreManager.Instance.coreCrcMap.ContainsKey(coreName))
            {
                // The server answers by adding this key to coreCrcMap; both wait loops below
                // depend on that entry appearing.
                RemoteCoreManager.Instance.CmdRequestRemoteCoreCRC(coreName);
            }

            string localPath = RemoteCoreManager.coresDir + coreName + ".dll";
            if (File.Exists(localPath))
            {
                if (!RemoteCoreManager.localCoreCrcMap.TryGetValue(coreName, out crc))
                {
                    CRCChecker localChecker = new CRCChecker(localPath);
                    while (!localChecker.isDone)
                    {
                        yield return null;
                    }
                    crc = localChecker.result;
                    RemoteCoreManager.localCoreCrcMap.Add(coreName, crc);
                }

                while (!RemoteCoreManager.Instance.coreCrcMap.ContainsKey(coreName))
                {
                    yield return null;
                }

                string hostCrc;
                // An empty host CRC never matches, so the local file is not used when the host
                // failed to hash its own copy.
                if (RemoteCoreManager.Instance.coreCrcMap.TryGetValue(coreName, out hostCrc) && !string.IsNullOrEmpty(hostCrc) && crc == hostCrc)
                {
                    // A matching local copy is returned under the "cores/" prefix, not as a cached
                    // remote path.
                    corePath = "cores/" + coreName + ".dll";
                    isDone = true;
                    yield break;
                }
            }

            while (!RemoteCoreManager.Instance.coreCrcMap.ContainsKey(coreName))
            {
                yield return null;
            }

            // The key is present here because of the wait just above.
            crc = RemoteCoreManager.Instance.coreCrcMap[coreName];

            if (string.IsNullOrEmpty(crc))
            {
                string msg = "Core Sync Error: Could not detect core on host. Please check the host's own log panel to know more. (" + coreName + ")";
                Debug.Log(msg);
                NetworkPlayer.NetworkLog(msg, NetworkPlayer.LogMode.Local);
                isError = true;
                isDone = true;
                yield break;
            }

            // The first call reads the whitelist from disk and starts a background refresh from
            // Settings.CRCWhitelistURL.
            LoadCRCWhitelist();
            // A CRC already found in the disk copy passes at once; otherwise this waits until the
            // refresh ends, whether it succeeded or not, before the final check.
            if (!crcWhitelist.Contains(crc) && !crcWhitelistIsLoaded)
            {
                while (!crcWhitelistIsLoaded)
                {
                    yield return null;
                }
            }

            if (!crcWhitelist.Contains(crc))
            {
                string msg = "Core Sync Error: \"" + crc + "\" was not found in the whitelist. The host has an outdated core, ask them to update it. (" + coreName + ")";
                Debug.Log(msg);
                NetworkPlayer.NetworkLog(msg, NetworkPlayer.LogMode.Local);
                NetworkPlayer.NetworkLog("Core Sync Error: \"" + crc + "\" was not found in the whitelist. Your core is outdated, try updating it. (" + coreName + ")", NetworkPlayer.LogMode.Server);
                isError = true;
                isDone = true;
                yield break;
            }

            // The CRC is part of the file name, so core "a" with CRC "1A2B3C4D" is cached as
            // remoteCacheDir + "a_1A2B3C4D.dll"; a host with a different build maps to a different
            // file, and an existing file skips the download.
            string cachedPath = RemoteCoreManager.remoteCacheDir + coreName + "_" + crc + ".dll";

            if (!File.Exists(cachedPath))
            {
                // The server adds the name even when it skips or fails compression, so reaching
                // the download below does not guarantee the zip exists.
                if (!RemoteCoreManager.Instance.coreMap.Contains(coreName))
                {
                    RemoteCoreManager.Instance.CmdRequestRemoteCore(coreName);
                }
                while (!RemoteCoreManager.Instance.coreMap.Contains(coreName))
                {
                    yield return null;
                }

                NetworkPlayer.NetworkLog("Core Sync: Getting " + coreName + " from host.", NetworkPlayer.LogMode.Local);

                // Matches the name SetupCoreCoroutine gives the zip in the host's local cache,
                // requested from NetworkManager.Address and Port.
                string url = string.Format("http://{0}:{1}/Saved Data/Cache/Local/{2}_{3}.zip", NetworkManager.Address, NetworkManager.Port, coreName, crc);
                byte[] buffer = null;
                bool success = false;
                string requestError = string.Empty;

                // Up to 10 attempts with no pause between them; requestError keeps the text of the
                // last failure.
                for (int requestCounter = 0; requestCounter < 10; requestCounter++)
                {
                    UnityEngine.Networking.UnityWebRequest webRequest = new UnityEngine.Networking.UnityWebRequest(url, "GET");
                    webRequest.downloadHandler = new UnityEngine.Networking.DownloadHandlerBuffer();
                    webRequest.SendWebRequest();

                    while (!webRequest.isDone)
                    {
                        yield return null;
                    }

                    if (!(webRequest.isNetworkError || webRequest.isHttpError))
                    {
                        buffer = webRequest.downloadHandler.data;
                        success = true;
                        webRequest.Dispose();
                        break;
                    }
                    else
                    {
                        requestError = webRequest.error;
                        webRequest.Dispose();
                    }
                }

                if (!success)
                {
                    string msg = "Core Sync Error: Core could not be downloaded. (" + requestError + ") (" + coreName + ")";
                    Debug.Log(msg);
                    NetworkPlayer.NetworkLog(msg, NetworkPlayer.LogMode.Local);
                    NetworkPlayer.NetworkLog(string.Format("Core Sync Error: Core could not be downloaded. Check your firewall settings and TCP port {0} forwarding. ({1}) ({2})", NetworkManager.Port, requestError, coreName), NetworkPlayer.LogMode.Server);
                    isError = true;
                    isDone = true;
                    yield break;
                }

                int zipResult = -10;
                // Extraction runs on a worker thread; -10 marks "still running" for the loop
                // below, which polls it each frame, and any result other than 1 counts as failure.
                new System.Threading.Thread(() => {
                    zipResult = lzip.extract_entry(null, coreName + ".dll", cachedPath, buffer);
                }).Start();

                while (zipResult == -10)
                {
                    yield return null;
                }

                // Drops the reference so the downloaded bytes can be collected.
                buffer = null;

                if (zipResult != 1)
                {
                    string msg = "Core Sync Error: Could not extract compressed core. (" + coreName + ")";
                    Debug.Log(msg);
                    NetworkPlayer.NetworkLog(msg, NetworkPlayer.LogMode.Local);
                    isError = true;
                    isDone = true;
                    yield break;
                }

                // The extracted file is hashed again; on mismatch it is deleted so the cache check
                // above does not reuse it later.
                CRCChecker crcChecker = new CRCChecker(cachedPath);
                while (!crcChecker.isDone)
                {
                    yield return null;
                }

                if (string.IsNullOrEmpty(crcChecker.result) || crc != crcChecker.result)
                {
                    string msg = "Error: Mismatching core CRC from server.\n " + crc + " vs " + crcChecker.result + " (" + coreName + ")";
                    Debug.Log(msg);
                    NetworkPlayer.NetworkLog(msg, NetworkPlayer.LogMode.Local);
                    File.Delete(cachedPath);
                    isError = true;
                    isDone = true;
                    yield break;
                }
            }

            // Points at the extracted file in the remote cache, given relative to a directory one
            // level below the working folder.
            corePath = @"../Saved Data/Cache/Remote/" + coreName + "_" + crc + ".dll";
            isDone = true;
        }
    }

    private void Awake()
    {
        // Instance is replaced on every Awake, while the static paths are built only once;
        // GetFullPath resolves them against the process's current directory.
        RemoteCoreManager.Instance = this;
        if (string.IsNullOrEmpty(localCacheDir))
        {
            string dataPath = Path.GetFullPath("Saved Data/Cache");
            localCacheDir = dataPath + "/Local/";
            remoteCacheDir = dataPath + "/Remote/";
            coresDir = Path.GetFullPath("Retroarch/cores/");
            crcWhitelistPath = localCacheDir + "corecrc.txt";
        }
    }

    /// <summary>
    /// Re-publishes entries from earlier hosted sessions, so those cores are not hashed or
    /// compressed again.
    /// </summary>
    public override void OnStartServer()
    {
        foreach (KeyValuePair<string, string> entry in sessionCoreCrcMap)
        {
            coreCrcMap.Add(entry.Key, entry.Value);
        }

        foreach (string s in sessionCoreMap)
        {
            coreMap.Add(s);
        }
    }

    public override void OnStartClient()
    {
        // Only a client that is not also the host compares RetroArch versions.
        if (isClientOnly)
        {
            StartCoroutine(RequestRetroarchCRC());
        }
    }

    /// <summary>
    /// Runs on the server. Names are added to processingCRCList and never removed, so each core is
    /// hashed at most once per session; a path that escapes coresDir, such as one built from
    /// "../x", gets an empty CRC, which clients report as a host error.
    /// </summary>
    private IEnumerator SetupCoreCRCCoroutine(string coreName)
    {
        if (coreCrcMap.ContainsKey(coreName))
        {
            yield break;
        }

        if (processingCRCList.Contains(coreName))
        {
            yield break;
        }
        processingCRCList.Add(coreName);

        if (!IsInsideDirectory(coresDir + coreName + ".dll", coresDir))
        {
            AddCoreCrcMap(coreName, string.Empty);
            yield break;
        }

        CRCChecker crcChecker = new CRCChecker(coresDir + coreName + ".dll");
        while (!crcChecker.isDone)
        {
            yield return null;
        }

        AddCoreCrcMap(coreName, string.IsNullOrEmpty(crcChecker.result) ? string.Empty : crcChecker.result);
    }

    /// <summary>
    /// Waits until the CRC is known, because the zip name includes it; the client's Process always
    /// asks for the CRC first.
    /// </summary>
    private IEnumerator SetupCoreCoroutine(string coreName)
    {
        string crc;
        while (!coreCrcMap.TryGetValue(coreName, out crc))
        {
            yield return null;
        }

        string sourcePath = coresDir + coreName + ".dll";
        string destinationPath = localCacheDir + coreName + "_" + crc + ".zip";

        if (!IsInsideDirectory(sourcePath, coresDir) || !IsInsideDirectory(destinationPath, localCacheDir))
        {
            yield break;
        }

        if (processingZipList.Contains(destinationPath))
        {
            yield break;
        }

        // A missing or unreadable file leaves the size at 0, which skips compression but still
        // announces the core.
        long fileSize = 0;
        try
        {
            fileSize = new FileInfo(sourcePath).Length;
        }
        catch (Exception)
        {
        }

        // Cores whose names start with either prefix are exempt from the size limit.
        if (fileSize > 60000000 /* 60MB */ && !coreName.StartsWith("fbneo") && !coreName.StartsWith("fbalpha"))
        {
            string msg = "Core Sync Error: Core file is too large. (" + coreName + ")";
            Debug.Log(msg);
            NetworkPlayer.NetworkLog(msg, NetworkPlayer.LogMode.Local);
        }
        else if (fileSize > 0L && !File.Exists(destinationPath))
        {
            processingZipList.Add(destinationPath);
            int zipResult = -10;
            new System.Threading.Thread(() => {
                // Writes to a ".tmp" name first; the rename below only happens on success, so the
                // final zip name only ever holds a finished file.
                zipResult = lzip.compress_File(9, destinationPath + ".tmp", sourcePath, false);
            }).Start();

            while (zipResult == -10)
            {
                yield return null;
            }

            if (zipResult == 1)
            {
                File.Move(destinationPath + ".tmp", destinationPath);
            }
            else
            {
                Debug.Log(string.Format("Error: Could not compress core ({0}). ({1})", zipResult, coreName));
            }
        }

        // Reached on every path except the two early exits above, including a too-large or failed
        // compress.
        AddCoreMap(coreName);
    }

    /// <summary>
    /// Returns true only for a path strictly below baseDir. The separator appended to the base
    /// stops "cores2/x" from passing for base "cores". The length test rejects the base itself, the
    /// prefix test ignores case, and any exception from GetFullPath gives false.
    /// </summary>
    private static bool IsInsideDirectory(string path, string baseDir)
    {
        try
        {
            string fullBase = Path.GetFullPath(baseDir);
            if (!fullBase.EndsWith(Path.DirectorySeparatorChar.ToString()) && !fullBase.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
            {
                fullBase += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(path);
            return fullPath.Length > fullBase.Length && fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Duplicate names are ignored; the synced and session copies are always written together, so
    /// they hold the same keys.
    /// </summary>
    private void AddCoreCrcMap(string coreName, string crc)
    {

        if (!coreCrcMap.ContainsKey(coreName))
        {
            coreCrcMap.Add(coreName, crc);
            sessionCoreCrcMap.Add(coreName, crc);
        }
    }

    private void AddCoreMap(string coreName)
    {
        if (!coreMap.Contains(coreName))
        {
            coreMap.Add(coreName);
            sessionCoreMap.Add(coreName);
        }
    }

    /// <summary>
    /// Uses the static Instance, so it needs a manager that has run Awake.
    /// </summary>
    public static RemoteCore GetRemoteCore(string coreName)
    {
        RemoteCore remoteCore;
        if (Instance.remoteCoreMap.TryGetValue(coreName, out remoteCore))
        {
            return remoteCore;
        }
        return new RemoteCore(coreName);
    }

    /// <summary>
    /// ignoreAuthority lets any client invoke these on the server's instance, not only the owner.
    /// </summary>
    [Command(ignoreAuthority = true)]
    private void CmdRequestRemoteCoreCRC(string coreName)
    {
        Instance.StartCoroutine(Instance.SetupCoreCRCCoroutine(coreName));
    }
    [Command(ignoreAuthority = true)]
    private void CmdRequestRemoteCore(string coreName)
    {
        Instance.StartCoroutine(Instance.SetupCoreCoroutine(coreName));
    }

    /// <summary>
    /// Only the first call per session does any work: the disk copy is available at once, and the
    /// coroutine may later replace it.
    /// </summary>
    public static void LoadCRCWhitelist()
    {
        if (crcWhitelist == null) // Don't load more than once per session
        {
            if (File.Exists(crcWhitelistPath))
            {
                crcWhitelist = File.ReadAllText(crcWhitelistPath);
            }
            else
            {
                crcWhitelist = String.Empty;
            }
            CoroutineManager.Start(LoadCRCWhitelistCoroutine());
        }
    }

    private static IEnumerator LoadCRCWhitelistCoroutine()
    {
        // result is 0 with no disk copy, 1 with a disk copy and 2 after a successful download,
        // which picks the warning wording below.
        int result = (string.IsNullOrEmpty(RemoteCoreManager.crcWhitelist)) ? 0 : 1;
        // Up to 10 attempts with a one-second pause after each failure; a successful download also
        // overwrites the disk copy for later sessions.
        for (int requestCounter = 0; requestCounter < 10; requestCounter++)
        {
            UnityEngine.Networking.UnityWebRequest webRequest = new UnityEngine.Networking.UnityWebRequest(Settings.CRCWhitelistURL, "GET");
            webRequest.downloadHandler = new UnityEngine.Networking.DownloadHandlerBuffer();
            webRequest.SendWebRequest();

            while (!webRequest.isDone)
            {
                yield return null;
            }

            if (!(webRequest.isNetworkError || webRequest.isHttpError))
            {
                RemoteCoreManager.crcWhitelist = webRequest.downloadHandler.text;
                File.WriteAllBytes(RemoteCoreManager.crcWhitelistPath, webRequest.downloadHandler.data);
                result = 2;
                webRequest.Dispose();
                break;
            }
            else
            {
                webRequest.Dispose();
                yield return new WaitForSeconds(1f);
            }
        }

        // Set on success and on failure alike, so waiters in Process always continue.
        crcWhitelistIsLoaded = true;

        if (result < 2)
        {
            string msg = "Core Sync Warning: Core CRC whitelist database could not be " + ((result == 0) ? "downloaded." : "updated.");
            Debug.Log(msg);
            NetworkPlayer.NetworkLog(msg, NetworkPlayer.LogMode.Local);
        }
    }

    private IEnumerator RequestRetroarchCRC()
    {
        CoroutineManager.Start(LoadRetroarchCRC());
        // Waits for both its own hash and the local player, since the command sends
        // NetworkPlayer.PlayerIndex.
        while (string.IsNullOrEmpty(retroarchCrc) || retroarchCrc == "Loading" || !NetworkPlayer.IsLoaded)
        {
            yield return null;
        }
        CmdMatchRetroarchCRC(retroarchCrc, NetworkPlayer.PlayerIndex);
    }

    private static IEnumerator LoadRetroarchCRC()
    {
        if (string.IsNullOrEmpty(retroarchCrc))
        {
            // The "Loading" marker stops a second caller from hashing again while the first is
            // running.
            retroarchCrc = "Loading";
            string path = Path.GetFullPath("Retroarch/retroarch.exe");
            if (File.Exists(path))
            {
                CRCChecker crcChecker = new CRCChecker(path);
                while (!crcChecker.isDone)
                {
                    yield return null;
                }
                retroarchCrc = (string.IsNullOrEmpty(crcChecker.result)) ? "Not found" : crcChecker.result.ToUpper();

            }
            else
            {
                retroarchCrc = "Not found";
            }
        }
    }

    [Command(ignoreAuthority = true)]
    private void CmdMatchRetroarchCRC(string crc, int playerIndex)
    {
        StartCoroutine(MatchRetroarchCRCCoroutine(crc, playerIndex));
    }

    /// <summary>
    /// Runs on the server and hashes the host's executable once. "Not found" on the host counts as
    /// a mismatch even when the client reports the same, and the warning goes to the host log and
    /// to that one client.
    /// </summary>
    private static IEnumerator MatchRetroarchCRCCoroutine(string crc, int playerIndex)
    {
        CoroutineManager.Start(LoadRetroarchCRC());
        while (string.IsNullOrEmpty(retroarchCrc) || retroarchCrc == "Loading")
        {
            yield return null;
        }

        string name = "Client";
        NetworkPlayer player;
        if (NetworkPlayer.Players.TryGetValue(playerIndex, out player))
        {
            name = player.playerName;
        }

        if (retroarchCrc != crc || retroarchCrc == "Not found")
        {
            NetworkPlayer.NetworkLog("Mismatching RetroArch version.\n(You: \"" + retroarchCrc + "\" / " + name + ": \"" + crc + "\")", NetworkPlayer.LogMode.Local);
            NetworkPlayer.NetworkLog("Mismatching RetroArch version.\n(Host: \"" + retroarchCrc + "\" / You: \"" + crc + "\")", NetworkPlayer.LogMode.Clients, playerIndex);
        }
    }

    /// <summary>
    /// Hashes a file on a worker thread; result is an empty string when the file is missing or
    /// reading fails. A missing file finishes inside the constructor, and the thread sets isDone
    /// only after result.
    /// </summary>
    public class CRCChecker
    {
        public bool isDone = false, isError = false;
        public string result;
        public CRCChecker(string path)
        {
            if (File.Exists(path))
            {
                new System.Threading.Thread(() => {
                    try
                    {
                        byte[] data = File.ReadAllBytes(path);
                        byte[] hash = new DamienG.Security.Cryptography.Crc32().ComputeHash(data);
                        result = DamienG.Security.Cryptography.Crc32.FormatCRC32Result(hash);
                    }
                    catch (Exception e)
                    {
                        result = string.Empty;
                        isError = true;
                        Debug.Log("Core checksum error: " + e.Message);
                    }
                    isDone = true;
                }).Start();
            }
            else
            {
                result = string.Empty;
                isError = true;
                isDone = true;
            }
        }
    }
}
