/*
 * Server side, this turns image sources into cached JPEG files and publishes the results to
 * clients. SetupTextureCoroutine finds the file and hashes its name, size and file times with
 * SHA-256. It resizes the image on a background task into the local cache, reads optional tiling
 * and offset values from a .txt file beside the source, and adds source→hash and source→settings
 * to two synced dictionaries. Clients create a RemoteTexture, which sends a command if the source
 * is unknown, waits for the key to appear, then downloads the host's cached file over HTTP into
 * the remote cache. Static session maps replay earlier results when a server starts again, and
 * Update must pump ImageResizer every frame.
 */
using Mirror;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using SkiaSharp;
using System.Threading.Tasks;

public class RemoteTextureManager : NetworkBehaviour
{
    /// <summary>
    /// Set in Awake, so the most recently awakened component is the one that every static helper
    /// and nested class reaches through.
    /// </summary>
    static RemoteTextureManager Instance;

    /// <summary>
    /// Maps each source to its 32-character cache hash; a null hash records that setup failed, so
    /// waiting clients can end instead of spinning forever.
    /// </summary>
    readonly SyncDictionaryString textureMap = new SyncDictionaryString();
    /// <summary>
    /// Per-source UV values: x and y are tiling, z and w are offset, matching the keys read in
    /// SetupTextureCoroutine.
    /// </summary>
    readonly SyncDictionaryStringVector4 textureSettingsMap = new SyncDictionaryStringVector4();
    
    static string localCacheDir;
    static string remoteCacheDir;
    /// <summary>
    /// The hash input builder is shared and static; SetupTextureCoroutine clears it before each use
    /// and reads it before its first yield.
    /// </summary>
    static SHA256 sha256; static StringBuilder hashBuilder = new StringBuilder();
    /// <summary>
    /// These static copies outlive this component, so OnStartServer can replay them into the fresh
    /// synced dictionaries of a new server session.
    /// </summary>
    static Dictionary<string, string> sessionTextureMap = new Dictionary<string, string>();
    static Dictionary<string, Vector4> sessionTextureSettingsMap = new Dictionary<string, Vector4>();
    
    void Awake()
    {
        Instance = this;
        if (sha256 == null)
        {
            sha256 = SHA256.Create();
        }
        // Cache paths are set once per process, so the ClearCache wipe happens only on the first
        // Awake, not on later scene loads.
        if (string.IsNullOrEmpty(localCacheDir))
        {
            string savepath = Path.GetFullPath("Saved Data/Cache");
            localCacheDir = savepath + "/Local/";
            remoteCacheDir = savepath + "/Remote/";
            if (Settings.ClearCache)
            {
                // GetDirectoryName on a path with a trailing slash returns the folder itself, so
                // ".../Cache/Local/" becomes ".../Cache/Local".
                if (Directory.Exists(Path.GetDirectoryName(localCacheDir)))
                {
                    Directory.Delete(Path.GetDirectoryName(localCacheDir), true);
                }
                if (Directory.Exists(Path.GetDirectoryName(remoteCacheDir)))
                {
                    Directory.Delete(Path.GetDirectoryName(remoteCacheDir), true);
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(localCacheDir));
            Directory.CreateDirectory(Path.GetDirectoryName(remoteCacheDir));
        }
    }

    /// <summary>
    /// Copying session entries back lets a restarted server answer known sources at once without
    /// hashing or resizing them again.
    /// </summary>
    public override void OnStartServer()
    {
        foreach (KeyValuePair<string, string> pair in sessionTextureMap)
        {
            textureMap.Add(pair.Key, pair.Value);
        }
        foreach (KeyValuePair<string, Vector4> pair in sessionTextureSettingsMap)
        {
            textureSettingsMap.Add(pair.Key, pair.Value);
        }
    }

    /// <summary>
    /// Existing loaders are started here because the synced maps they rely on only become usable
    /// once the client has started.
    /// </summary>
    public override void OnStartClient()
    {
        foreach (CustomMaterialLoader loader in FindObjectsOfType<CustomMaterialLoader>())
        {
            StartCoroutine(loader.Load());
        }
        foreach (CustomTextureLoader loader in FindObjectsOfType<CustomTextureLoader>())
        {
            StartCoroutine(loader.Load());
        }
    }

    private void Update()
    {
        ImageResizer.Update();
    }

    /// <summary>
    /// Runs on the server, started by CmdRequestRemoteTexture. A source already in textureMap,
    /// including one that failed with a null hash, is not processed again.
    /// </summary>
    IEnumerator SetupTextureCoroutine(string source)
    {
        if (textureMap.ContainsKey(source))
        {
            yield break;
        }

        string foundPath; long foundSize;
        try
        {
            // A missing image is turned into an exception so the catch below records a null hash,
            // just like a failure to read file info.
            if (!GamesManager.TryFindImagePath(source, out foundPath))
            {
                throw new Exception();
            }
            FileInfo fileInfo = new FileInfo(foundPath);
            foundSize = fileInfo.Length;
            hashBuilder.Clear();
            // The key covers the extension, byte size, and creation and write times to the
            // millisecond, so editing or replacing the file gives a new hash and a new cache
            // entry.
            hashBuilder.Append(source + Path.GetExtension(foundPath)).Append('|')
                .Append(foundSize).Append('|')
                .Append(fileInfo.CreationTimeUtc.ToString("yyyyMMdd_HHmmss.fff")).Append('|')
                .Append(fileInfo.LastWriteTimeUtc.ToString("yyyyMMdd_HHmmss.fff"));
        }
        catch (Exception)
        {
            AddTextureMap(source, null);
            yield break;
        }

        // SHA-256 gives 64 hex characters once the dashes are removed; only the first 32 are kept,
        // lower-cased, as the cache file name.
        string hash = BitConverter.ToString(sha256.ComputeHash(Encoding.UTF8.GetBytes(hashBuilder.ToString()))).
            Replace("-", string.Empty).Substring(0, 32).ToLower();

        string destinationPath = localCacheDir + hash + ".jpg";
        // If a file with this hash already exists, the resize step is skipped and the existing
        // file is served.
        if (!File.Exists(destinationPath))
        {
            ImageResizer imageResizer = new ImageResizer(source, foundPath, destinationPath, foundSize);
            // Polls each frame until the background task sets isDone; queued resizers start at
            // most one per frame, or one every second frame in VR.
            while (!imageResizer.isDone)
            {
                yield return null;
            }

            if (imageResizer.isError)
            {
                AddTextureMap(source, null);
                yield break;
            }
        }
        
        // The settings file is the source path with forward slashes and a .txt extension, for
        // example "Custom\\Misc\\wall" becomes "Custom/Misc/wall.txt", resolved against the
        // working directory.
        string settingsPath = Path.ChangeExtension(source.Replace('\\', '/'), ".txt");
        if (!textureSettingsMap.ContainsKey(source) && File.Exists(settingsPath))
        {
            // Defaults are tiling 1,1 and offset 0,0, and each component is passed to ParseFloat
            // as its second argument.
            Vector4 settings = new Vector4(1, 1, 0, 0);
            settings.x = Settings.ParseFloat(GamesManager.ReadKey(settingsPath, "tiling_x"), settings.x);
            settings.y = Settings.ParseFloat(GamesManager.ReadKey(settingsPath, "tiling_y"), settings.y);
            settings.z = Settings.ParseFloat(GamesManager.ReadKey(settingsPath, "offset_x"), settings.z);
            settings.w = Settings.ParseFloat(GamesManager.ReadKey(settingsPath, "offset_y"), settings.w);
            textureSettingsMap.Add(source, settings);
            sessionTextureSettingsMap.Add(source, settings);
        }
        
        // The hash is published last, so a client that sees the key finds the cache file already
        // written.
        AddTextureMap(source, hash);
    }

    /// <summary>
    /// The first result for a source wins; later calls are ignored, which keeps textureMap and the
    /// session copy holding the same entries.
    /// </summary>
    void AddTextureMap(string source, string hash)
    {
        if (!textureMap.ContainsKey(source))
        {
            textureMap.Add(source, hash);
            sessionTextureMap.Add(source, hash);
        }
    }

    /// <summary>
    /// Each call builds a new RemoteTexture, which starts its own wait and download coroutine on
    /// Instance.
    /// </summary>
    public static RemoteTexture GetRemoteTexture(string source)
    {
        return new RemoteTexture(source);
    }

    public static TextureLoader GetTextureLoader(string path)
    {
        return new TextureLoader(path);
    }

    /// <summary>
    /// Client-side handle: the caller polls isDone, then checks isError before using CacheFilePath.
    /// </summary>
    public class RemoteTexture
    {

        public bool isDone = false;
        public bool isError = false;
        string hash;

        public string RemoteURL
        {
            get
            {
                if (!string.IsNullOrEmpty(hash))
                {
                    // The URL points at the host's local cache folder, served at the network
                    // manager's address and port, with the same hash file name.
                    return $"http://{NetworkManager.Address}:{NetworkManager.Port}/Saved Data/Cache/Local/{hash}.jpg";
                }
                else
                {
                    return null;
                }
            }
        }

        public string CacheFilePath
        {
            get
            {
                if (!string.IsNullOrEmpty(hash))
                {
                    return remoteCacheDir + hash + ".jpg";
                }
                else
                {
                    return null;
                }
            }
        }

        public RemoteTexture(string source)
        {
            // The request is sent only when the key is missing; on the host, the entry may already
            // be present from an earlier setup.
            if (!Instance.textureMap.ContainsKey(source))
            {
                Instance.CmdRequestRemoteTexture(source);
            }
            Instance.StartCoroutine(Process(source));
        }

        IEnumerator Process(string source)
        {
            // Waits with no timeout until the server adds this source, either with a hash or with
            // null on failure.
            while (!Instance.textureMap.ContainsKey(source))
            {
                yield return null;
            }

            hash = Instance.textureMap[source];

            isError = string.IsNullOrEmpty(hash);
            if (!isError && !File.Exists(CacheFilePath))
            {
                bool success = false;
                // Up to 10 attempts with timeouts of 5 to 14 seconds; each downloads to a random
                // .tmp name so a partial file never sits at CacheFilePath.
                for (int k = 0; k < 10; k++)
                {
                    string tempPath = remoteCacheDir + Guid.NewGuid().ToString().Substring(0, 8) + ".tmp";
                    var webRequest = new UnityWebRequest(RemoteURL, UnityWebRequest.kHttpVerbGET);
                    webRequest.downloadHandler = new DownloadHandlerFile(tempPath);
                    webRequest.timeout = 5 + k;
                    webRequest.SendWebRequest();
                    while (!webRequest.isDone)
                    {
                        yield return null;
                    }

                    // A failed attempt deletes its temp file, ignores any delete error, and moves
                    // to the next attempt.
                    if (webRequest.isNetworkError || webRequest.isHttpError)
                    {
                        webRequest.Dispose();
                        try
                        {
                            File.Delete(tempPath);
                        }
                        catch (Exception)
                        {
                        }
                        continue;
                    }

                    webRequest.Dispose();
                    try
                    {
                        // File.Move throws if the destination already exists, for example when
                        // another RemoteTexture for the same hash moved its file first; the
                        // attempt still counts as a success.
                        File.Move(tempPath, CacheFilePath);
                    }
                    catch (Exception)
                    {
                    }
                    success = true;
                    break;
                }
                // isError is set only after all 10 attempts have failed.
                isError = !success;
            }

            isDone = true;
        }

    }

    /// <summary>
    /// Queued resize work: the constructor enqueues, the static Update starts queued items on the
    /// thread pool, and Process runs off the main thread and reports through the two flags.
    /// </summary>
    public class ImageResizer
    {

        public bool isDone = false;
        public bool isError = false;
        string source;
        string foundPath;
        string destinationPath;
        long foundSize;
        static Queue<ImageResizer> queue = new Queue<ImageResizer>();

        public ImageResizer(string source, string foundPath, string destinationPath, long foundSize)
        {
            this.source = source;
            this.foundPath = foundPath;
            this.destinationPath = destinationPath;
            this.foundSize = foundSize;
            queue.Enqueue(this);
        }

        public static void Update()
        {
            if (queue.Count == 0)
                return;

            // With VR enabled, jobs start only on even frames, which halves the rate at which
            // resizes begin.
            if (Time.frameCount % (PlayerVRSetup.VREnabled ? 2 : 1) == 0)
            {
                ImageResizer imageResizer = queue.Dequeue();
                Task task = Task.Factory.StartNew(() => imageResizer.Process());
                // Exceptions that escape Process are logged here; Process catches its own, so this
                // mainly covers failures outside its try block.
                task.ContinueWith(t => Debug.Log(t.Exception.Message), TaskContinuationOptions.OnlyOnFaulted);
            }
        }

        void Process()
        {
            try
            {
                // Another queued resizer with the same hash may already have written this file.
                if (File.Exists(destinationPath))
                {
                    isDone = true;
                    return;
                }

                int resolution;
                // The target size follows the backslash folder prefix: Misc gives 1024, Posters
                // gives 512, and anything else gives 256. The output is always square, whatever
                // the original aspect ratio.
                if (source.StartsWith("Custom\\Misc\\"))
                {
                    resolution = 1024;
                }
                else if (source.StartsWith("Custom\\Posters\\"))
                {
                    resolution = 512;
                }
                else
                {
                    resolution = 256;
                }
                using (SKBitmap original = SKBitmap.Decode(foundPath))
                using (SKBitmap resized = original.Resize(new SKImageInfo(resolution, resolution, SKColorType.Rgba8888,
                    SKAlphaType.Opaque), SKFilterQuality.Medium))
                {
                    // A null Resize result is turned into an exception so the catch marks an
                    // error; a failed decode fails the Resize call itself.
                    if (resized == null)
                    {
                        throw new Exception();
                    }
                    using (SKImage image = SKImage.FromBitmap(resized))
                    using (SKData resizedData = image.Encode(SKEncodedImageFormat.Jpeg, source.EndsWith("_normal") ? 97 : 85))
                    {
                        // The resize is kept only if it is at most 75% of the original size. For a
                        // 400000-byte original, a 250000-byte JPEG (0.625) is written, while a
                        // 320000-byte one (0.8) causes the original bytes to be copied into the
                        // .jpg path instead.
                        if ((float)resizedData.Size / foundSize <= 0.75f)
                        {
                            using (FileStream stream = File.Open(destinationPath, FileMode.Create))
                            {
                                resizedData.SaveTo(stream);
                            }
                        }
                        else
                        {
                            File.Copy(foundPath, destinationPath, true);
                        }
                    }
                }
                isDone = true;
            }
            catch (Exception e)
            {
                Debug.Log("Local texture caching error: " + e.Message);
                isError = true;
                isDone = true;
            }
        }

    }

    public class TextureLoader
    {

        public bool isDone = false;
        public bool isError = false;
        UnityWebRequest uwr;

        public Texture2D texture {
            get
            {
                // Reads the texture from the current request each time, so it is valid only after
                // isDone without isError and before Dispose.
                return DownloadHandlerTexture.GetContent(uwr);
            }
        }

        public TextureLoader(string path)
        {
            PlayerVRSetup.Instance.StartCoroutine(Process(path));
        }

        IEnumerator Process(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                isError = true;
                isDone = true;
                yield break;
            }

            while (true)
            {
                uwr = UnityWebRequestTexture.GetTexture("file:///" + UnityWebRequest.EscapeURL(path), true);
                uwr.SendWebRequest();
                while (!uwr.isDone)
                {
                    yield return null;
                }
                // A 404 while the file still exists is retried after three frames, such as when
                // the file is still being moved into place. This loop has no attempt cap.
                if (uwr.responseCode != 404 || !File.Exists(path))
                {
                    break;
                }
                uwr.Abort();
                uwr.Dispose();
                yield return null;
                yield return null;
                yield return null;
            }

            // Any request error text, including a 404 after the file disappeared, marks the load
            // as failed.
            isError = !string.IsNullOrEmpty(uwr.error);
            isDone = true;
        }

        public void Dispose()
        {
            uwr?.Dispose();
        }

    }

    /// <summary>
    /// These two SyncDictionary subclasses tell Mirror how to write string keys and string or
    /// Vector4 values.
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

    public class SyncDictionaryStringVector4 : SyncDictionary<string, Vector4>
    {
        public override void SerializeKey(NetworkWriter writer, string item)
        {
            writer.WriteString(item);
        }

        public override string DeserializeKey(NetworkReader reader)
        {
            return reader.ReadString();
        }

        public override void SerializeItem(NetworkWriter writer, Vector4 item)
        {
            writer.WriteVector4(item);
        }

        public override Vector4 DeserializeItem(NetworkReader reader)
        {
            return reader.ReadVector4();
        }
    }

    /// <summary>
    /// ignoreAuthority lets any client call this on the shared object; the body runs on the server
    /// and starts setup there.
    /// </summary>
    [Command(ignoreAuthority = true)]
    void CmdRequestRemoteTexture(string path)
    {
        Instance.StartCoroutine(Instance.SetupTextureCoroutine(path));
    }

    /// <summary>
    /// uv is left untouched when the source has no settings, so the caller's own default stays in
    /// place.
    /// </summary>
    public static void LoadRemoteUV(string source, ref Vector4 uv)
    {
        if (Instance.textureSettingsMap.ContainsKey(source))
        {
            uv = Instance.textureSettingsMap[source];
        }
    }

}
