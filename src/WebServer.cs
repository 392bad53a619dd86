/*
 * Runs an HTTP listener on NetworkManager.Port and posts player-join messages to webhook URLs.
 * ServerStart builds the module chain once: a FileModule for each registered folder, then
 * FallbackModule last. Requests that no folder serves reach the fallback, which answers
 * /handshake, /info, /games and the password-prefixed command panel and returns 404 for everything
 * else. Panel commands go to HeadlessManager.RemoteCmd, and the request thread sleeps before
 * rendering WebInterface's page.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Griffin.WebServer;
using Griffin.WebServer.Files;
using Griffin.WebServer.Modules;
using UnityEngine;
using UnityEngine.Networking;

public class WebServer
{
    static HttpServer server;
    static ModuleManager moduleManager;

    public static void ServerStart()
    {
        // Stops any running listener first, so each start replaces the previous one.
        ServerStop();

        // The module list is fixed on the first start, so folders added later with AddFolder are
        // never served because moduleManager is not rebuilt.
        if (moduleManager == null)
        {
            AddFolder("Saved Data/Cache/Local");

            moduleManager = new ModuleManager();

            foreach (string folder in folders)
            {
                // Each folder maps to a URL prefix: its relative path with backslashes turned into
                // slashes, then escaped, with # written as %23 because EscapeUriString leaves it
                // as is. 'Saved Data/Cache/Local' becomes '/Saved%20Data/Cache/Local/' and is
                // served from its full disk path.
                FileModule fileModule = new FileModule(new DiskFileService(Uri.EscapeUriString("/" + folder.Replace('\\', '/') + "/").Replace("#", "%23"), Path.GetFullPath(folder), false));
                moduleManager.Add(fileModule);
            }

            moduleManager.Add(new FallbackModule());
        }

        server = new HttpServer(moduleManager);
        server.Start(IPAddress.Any, NetworkManager.Port);
    }

    public static void ServerStop()
    {
        // Exceptions are swallowed, including the one raised before any start, while server is
        // still null.
        try
        {
            server.Stop();
        }
        catch (Exception)
        {

        }
    }

    static List<string> folders = new List<string>();
    public static float restartWaitTime = 1.0f;
    /// <summary>
    /// Stops the listener now and starts it again after restartWaitTime seconds through
    /// CoroutineManager, logging locally before and after.
    /// </summary>
    public static void ServerRestart()
    {
        NetworkPlayer.NetworkLog("Attempting TCP port restart...", NetworkPlayer.LogMode.Local, -1000, null);

        ServerStop();

        CoroutineManager.Instance.Invoke(() =>
        {
            ServerStart();

            NetworkPlayer.NetworkLog("TCP port restarted.", NetworkPlayer.LogMode.Local, -1000, null);
        }, restartWaitTime);
    }

    public static void AddFolder(string folder)
    {
        if (!folders.Contains(folder))
            folders.Add(folder);
    }

    public static void PlayerJoinedWebhook(string name)
    {
        // Posts nothing unless the server runs headless as an external room with a webhook URL
        // set, the player count has reached HeadlessWebhookMinPlayers, and the name is not 'Emu'.
        if (!GameManager.isHeadless || !NetplayMenu.isExternal || string.IsNullOrEmpty(Settings.HeadlessWebhookURL) || NetworkPlayer.PlayersCount < Settings.HeadlessWebhookMinPlayers || name == "Emu")
            return;

        int count = NetworkPlayer.PlayersCount;

        string playerCount;
        // A MaxPlayers of 99 shows a plain count such as '1 player' or '3 players'. Any other
        // limit shows two-digit current/max, such as '03/10'.
        if (Settings.MaxPlayers == 99)
            playerCount = count + (count == 1 ? " player" : " players");
        else
            playerCount = $"{count:00}/{Settings.MaxPlayers:00}";

        // The body holds one embed: the escaped server name as its title, and a description with
        // the escaped player name, the room address and the count.
        string json = "{\"embeds\":[{\"title\":\"" + JsonEscape(NetworkPlayer.Instance.ServerName) + "\",\"description\":\"**" + JsonEscape(name) + "** has joined room **" + NetplayMenu.roomAddress + "** [" + playerCount + "]\"}]}";
        byte[] postData = new UTF8Encoding().GetBytes(json);
        // HeadlessWebhookURL may list several comma-separated URLs; the same body is posted to
        // each without waiting for a reply, and each request is released once it completes.
        foreach (string url in Settings.HeadlessWebhookURL.Split(','))
        {
            UnityWebRequest request = new UnityWebRequest(url, "POST")
            {
                uploadHandler = new UploadHandlerRaw(postData)
            };
            request.SetRequestHeader("Content-Type", "application/json");
            request.SendWebRequest().completed += operation => request.Dispose();
        }
    }

    // The names are the players' own text, so quotes, backslashes and control characters are
    // escaped to keep each one a single JSON string.
    static string JsonEscape(string text)
    {
        StringBuilder escaped = new StringBuilder();
        foreach (char c in text)
        {
            if (c == '"' || c == '\\')
                escaped.Append('\\').Append(c);
            else if (c < ' ')
                escaped.Append("\\u").Append(((int)c).ToString("x4"));
            else
                escaped.Append(c);
        }
        return escaped.ToString();
    }

    private class FallbackModule : IWorkerModule
    {
        public void BeginRequest(IHttpContext context)
        {

        }

        public void EndRequest(IHttpContext context)
        {

        }

        public void HandleRequestAsync(IHttpContext context, Action<IAsyncModuleResult> callback)
        {
            callback(new AsyncModuleResult(context, HandleRequest(context)));
        }

        public ModuleResult HandleRequest(IHttpContext context)
        {
            // START "custom module" area
            if (context.Request.Uri.LocalPath == "/handshake")
            {
                // /handshake gets the non-standard status 264 and no body.
                context.Response.StatusCode = 264;
                context.Response.ReasonPhrase = "handshake";
                return ModuleResult.RequestHandled;
            }

            // NetplayAllowInfoRequest acts as a level: 1 or above exposes /info, and 2 or above
            // also exposes /games. Below those levels, the paths fall through to 404.
            if (context.Request.Uri.LocalPath == "/info" && Settings.NetplayAllowInfoRequest >= 1)
            {
                context.Response.StatusCode = 200;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.Body = new MemoryStream();

                byte[] responseData = Encoding.UTF8.GetBytes(ServerInfo.GetSessionDataJson());
                context.Response.Body.Write(responseData, 0, responseData.Length);
                // The stream is rewound after writing so the response is sent from its start.
                context.Response.Body.Position = 0;

                return ModuleResult.RequestHandled;
            }

            if (context.Request.Uri.LocalPath == "/games" && Settings.NetplayAllowInfoRequest >= 2)
            {
                context.Response.StatusCode = 200;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.Body = new MemoryStream();

                byte[] responseData = Encoding.UTF8.GetBytes(ServerInfo.GetGamesList());
                context.Response.Body.Write(responseData, 0, responseData.Length);
                context.Response.Body.Position = 0;

                return ModuleResult.RequestHandled;
            }

            // A path beginning /cmd-<password>/ reaches the panel only when a command password is
            // set. Otherwise it ends as a 404.
            if (!string.IsNullOrEmpty(Settings.HeadlessCmdPassword) &&
                context.Request.Uri.LocalPath.StartsWith("/cmd-" + Settings.HeadlessCmdPassword + "/"))
            {
                // The rest of the path after the prefix is the command. LocalPath is already
                // unescaped, so '/cmd-<password>/season%203' gives 'season 3', and an empty rest
                // just renders the page.
                string path = context.Request.Uri.LocalPath.Replace("/cmd-" + Settings.HeadlessCmdPassword + "/", "");

                string extraHtml = string.Empty;
                // 'visitors' runs no command; it puts the recent visitor list first, HTML-encoded,
                // with newlines turned into line breaks.
                if (path == "visitors")
                {
                    extraHtml = WebUtility.HtmlEncode(ServerInfo.GetRecentVisitorsList()).Replace("\n", "<br/>") + "<br/>";
                }
                else if (path == "screenshot")
                {
                    HeadlessManager.RemoteCmd(path);
                    // Waits two seconds before building the page, which shows the screenshot
                    // image.
                    System.Threading.Thread.Sleep(2000);
                }
                else if (!string.IsNullOrEmpty(path))
                {
                    HeadlessManager.RemoteCmd(path);

                    extraHtml = "Command received: " + WebUtility.HtmlEncode(path) + "<br/><br/>";
                    if (path.StartsWith("save") || path.StartsWith("qsave"))
                    {
                        // A save also takes a screenshot. RemoteCmd holds one command, so it is
                        // queued 800 ms later, once the save has been taken.
                        Thread.Sleep(800);
                        HeadlessManager.RemoteCmd("screenshot");
                    }

                    // The wait before rendering is 1200 ms for kick, ban, save, load, their quick
                    // forms, season, time and kill, and 100 ms otherwise. 'time real' matches
                    // 'time ' and 'kill games' matches 'kill', so both wait 1200 ms, while 'light'
                    // and 'restart' wait 100 ms.
                    System.Threading.Thread.Sleep(path.StartsWith("kick") || path.StartsWith("ban") || path.StartsWith("save") || path.StartsWith("load") || path.StartsWith("qsave") || path.StartsWith("qload") || path.StartsWith("season ") || path.StartsWith("time ") || path.StartsWith("kill") ? 1200 : 100);
                }

                extraHtml += WebInterface.GetWebInterface();

                context.Response.StatusCode = 200;
                context.Response.ContentType = "text/html; charset=utf-8";
                context.Response.Body = new MemoryStream();

                byte[] responseData = Encoding.UTF8.GetBytes(extraHtml);
                context.Response.Body.Write(responseData, 0, responseData.Length);
                context.Response.Body.Position = 0;

                return ModuleResult.RequestHandled;
            }
            // END "custom module" area

            context.Response.StatusCode = 404;
            // Any path not handled above is answered with 404.
            context.Response.ReasonPhrase = "Not found.";

            return ModuleResult.RequestHandled;
        }
    }

    /// <summary>
    /// Serves files found by its file service and passes on anything it cannot serve with Continue,
    /// so the next folder's module or FallbackModule can try.
    /// </summary>
    public class FileModule : IWorkerModule
    {
        #region Private members

        private readonly IFileService _fileService;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="FileModule"/> class with the specified file service.
        /// </summary>
        /// <param name="fileService">The file service.</param>
        public FileModule(IFileService fileService)
        {
            if (fileService == null)
            {
                throw new ArgumentNullException("fileService");
            }
            _fileService = fileService;
        }

        #endregion

        #region IWorkerModule Members

        public void BeginRequest(IHttpContext context)
        {
        }

        public void EndRequest(IHttpContext context)
        {
        }

        /// <summary>
        /// Will handle request asynchronously
        /// </summary>
        /// <param name="context">Context to handle</param>
        /// <param name="callback">Callback when processing is complete</param>
        public void HandleRequestAsync(IHttpContext context, Action<IAsyncModuleResult> callback)
        {
            callback(new AsyncModuleResult(context, HandleRequest(context)));
        }

        /// <summary>
        /// Handle the request
        /// </summary>
        /// <param name="context">Request information</param>
        public ModuleResult HandleRequest(IHttpContext context)
        {
            if (!context.Request.HttpMethod.Equals("GET", StringComparison.OrdinalIgnoreCase) &&
                !context.Request.HttpMethod.Equals("HEAD", StringComparison.OrdinalIgnoreCase))
            {
                return ModuleResult.Continue;
            }

            string lastModified = context.Request.Headers["If-Modified-Since"];
            // A missing If-Modified-Since header becomes DateTime.MinValue; a present one is
            // parsed in the RFC1123 ('R') format.
            DateTime lastModifiedDate = lastModified != null ? DateTime.ParseExact(lastModified, "R", CultureInfo.InvariantCulture) : DateTime.MinValue;
            var fileContext = new FileContext(context.Request, lastModifiedDate);
            _fileService.GetFile(fileContext);
            if (!fileContext.IsFound)
            {
                return ModuleResult.Continue;
            }

            // Content length and ranges are handled as int, so files of int.MaxValue bytes or more
            // get a 415. Every early return disposes the opened stream.
            if (fileContext.FileStream.Length >= int.MaxValue)
            {
                fileContext.FileStream.Dispose();
                context.Response.StatusCode = 415;
                context.Response.ReasonPhrase = "Not supported, file is larger than 2GB";
                return ModuleResult.RequestHandled;
            }

            // An unchanged file gets a 304 with its last-modified time in the reason phrase and no
            // body.
            if (!fileContext.IsModified)
            {
                fileContext.FileStream.Dispose();
                context.Response.StatusCode = 304;
                context.Response.ReasonPhrase = "Was last modified " + fileContext.LastModifiedAtUtc.ToString("R");
                return ModuleResult.RequestHandled;
            }

            string mimeType = MimeTypeProvider.Instance.Get(fileContext.Filename);
            if (mimeType == null)
            {
                fileContext.FileStream.Dispose();
                context.Response.StatusCode = 415;
                context.Response.ReasonPhrase = string.Format("File type '{0}' is not supported.", Path.GetExtension(fileContext.Filename));
                return ModuleResult.RequestHandled;
            }

            context.Response.AddHeader("Last-Modified", fileContext.LastModifiedAtUtc.ToString("R"));
            context.Response.AddHeader("Accept-Ranges", "bytes");
            context.Response.AddHeader("Content-Disposition", "inline;filename=\"" + Path.GetFileName(fileContext.Filename) + "\"");
            context.Response.ContentType = mimeType;
            context.Response.ContentLength = (int)fileContext.FileStream.Length;

            string rangeHeader = context.Request.Headers["Range"];
            // 'bytes=0-' asks for the whole file, so it is answered with the full stream instead
            // of a 206.
            if (rangeHeader != null && rangeHeader.Equals("bytes=0-", StringComparison.OrdinalIgnoreCase))
                rangeHeader = "";
            if (!string.IsNullOrEmpty(rangeHeader))
            {
                // Other ranges are parsed against the file length and served through
                // ByteRangeStream, with status 206, a Content-Range header and the range total as
                // the length.
                var ranges = new Griffin.Net.Protocols.Http.RangeCollection();
                ranges.Parse(rangeHeader, (int)fileContext.FileStream.Length);
                context.Response.AddHeader("Content-Range", ranges.ToHtmlHeaderValue((int)fileContext.FileStream.Length));
                context.Response.Body = new ByteRangeStream(ranges, fileContext.FileStream);
                context.Response.ContentLength = ranges.TotalLength;
                context.Response.StatusCode = 206;
            }
            else
            {
                context.Response.Body = fileContext.FileStream;
            }

            // For HEAD, the headers, including Content-Length, stay, but the body stream is
            // disposed and dropped.
            if (context.Request.HttpMethod.Equals("HEAD", StringComparison.OrdinalIgnoreCase) && context.Response.Body != null)
            {
                context.Response.Body.Dispose();
                context.Response.Body = null;
            }

            return ModuleResult.RequestHandled;
        }

        #endregion
    }
}
