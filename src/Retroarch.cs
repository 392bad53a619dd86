using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Mirror;
using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
/// Runs one emulator process (Retroarch/retroarch.exe with a core from Retroarch/cores/) for the
/// game of its GameSystem, and sends it text commands on its UDP command port on 127.0.0.1. The
/// emulator's output goes to Retroarch/temp_cache/retroarch_&lt;sharing name&gt;.log.
/// </summary>
public class Retroarch : MonoBehaviour
{
    private const string Folder = "Retroarch";
    private const string Executable = "Retroarch/retroarch.exe";
    private const string TempFolder = "Retroarch/temp_cache";
    private const float QuitGraceSeconds = 1f;

    private static readonly List<Retroarch> instances = new List<Retroarch>();
    private static bool hostMode;

    public static IEnumerable<Retroarch> retroarchList => instances;

    public Game game { get; set; }
    /// <summary>
    /// Set while the player controls this emulator's system.
    /// </summary>
    public bool InputEnabled { get; set; }
    /// <summary>
    /// The Spout sender name suffix; the emulator shares its picture as "MelreRa &lt;name&gt;".
    /// </summary>
    public string sharingName { private get; set; }

    public bool isRunning => process != null && !process.HasExited;
    public bool HasGame => game != null && !string.IsNullOrEmpty(game.path) && !string.IsNullOrEmpty(game.core);
    public bool HasLightgunGame => game != null && game.lightgun > 0;

    /// <summary>
    /// True once the emulator has been stopped for longer than ra_tolerance seconds
    /// (Settings.RATolerance), or when a launch has not brought it up within ra_ttl seconds
    /// (Settings.RATTL). Reset by the next Open.
    /// </summary>
    public bool HasStoppedAfterTolerance
    {
        get
        {
            if (launching)
            {
                return Time.realtimeSinceStartup - openTime > Settings.RATTL;
            }
            // A process that has just ended is counted once Update has released it.
            return hasRun && process == null && Time.realtimeSinceStartup - stopTime > Settings.RATolerance;
        }
    }

    /// <summary>
    /// The position of the video being played, in milliseconds, as the VIDEO commands sent to the
    /// emulator move it (seek frames count at 60 per second).
    /// </summary>
    public long videoTime
    {
        get
        {
            if (!isRunning)
            {
                return 0;
            }
            double elapsed = videoPaused ? 0 : (Time.realtimeSinceStartup - videoClockStart) * 1000.0;
            return (long)(videoClockBase + elapsed);
        }
    }

    private Process process;
    private UdpClient commandSocket;
    private StreamWriter logWriter;
    private readonly ConcurrentQueue<string> debugLines = new ConcurrentQueue<string>();
    private Coroutine launchRoutine;
    private bool launching;
    private bool hasRun;
    private bool netplayAtLaunch;
    private bool clientAtLaunch;
    private bool hostModeAtLaunch;
    private float openTime;
    private float stopTime;
    private bool debug;
    private double videoClockBase;
    private float videoClockStart;
    private bool videoPaused;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void Init()
    {
        hostMode = false;
        // The netplay log is appended here too, so the folder exists from the start.
        Directory.CreateDirectory(TempFolder);
    }

    private void Awake()
    {
        instances.Add(this);
    }

    private void Update()
    {
        // A process that ended by itself is released here; the stop counts from now.
        if (process != null && process.HasExited)
        {
            Stop(false);
        }

        while (debugLines.TryDequeue(out string line))
        {
            Debug.Log("Retroarch: " + line);
        }
    }

    private void OnDestroy()
    {
        instances.Remove(this);
        Close();
    }

    private void OnApplicationQuit()
    {
        Close();
    }

    public static void SetHostMode(bool host)
    {
        if (hostMode == host)
        {
            return;
        }
        hostMode = host;
        // Emulators started in the other mode are closed: their peers are gone, or new peers could
        // not join them. Their systems power off as for any stopped emulator.
        foreach (Retroarch retroarch in instances.ToArray())
        {
            if (retroarch.isRunning && retroarch.netplayAtLaunch && !retroarch.clientAtLaunch && retroarch.hostModeAtLaunch != host)
            {
                retroarch.Close();
            }
        }
    }

    public static void CloseAll()
    {
        foreach (Retroarch retroarch in instances.ToArray())
        {
            retroarch.Close();
        }
    }

    public void Open()
    {
        OpenInternal(true);
    }

    /// <summary>
    /// Starts the emulator with the current game, closing a running one first. With netplay, it
    /// hosts on GameSystem.Port while the room is hosted and joins the host's on a client; videos
    /// always play alone (NetworkVideo keeps them in step).
    /// </summary>
    public void OpenInternal(bool netplay)
    {
        Close();
        if (!HasGame)
        {
            return;
        }

        debug = Settings.HasDebugMode(Settings.DebugMode.Retroarch);
        launching = true;
        hasRun = false;
        openTime = Time.realtimeSinceStartup;
        netplayAtLaunch = netplay && !GamesManager.IsFFmpegMedia(game);
        // The launch is done at once unless it has to wait for a core.
        Coroutine routine = StartCoroutine(Launch(game, netplayAtLaunch));
        if (launching)
        {
            launchRoutine = routine;
        }
    }

    private IEnumerator Launch(Game launched, bool netplay)
    {
        bool client = netplay && NetworkClient.active && !NetworkServer.active;
        bool host = netplay && hostMode && !client;

        // Paths given to the emulator are relative to its folder.
        string core = "cores/" + launched.core + ".dll";
        if (client)
        {
            // A client plays with the host's core: its own when the CRCs match, else fetched.
            RemoteCoreManager.RemoteCore remoteCore = RemoteCoreManager.GetRemoteCore(launched.core);
            while (!remoteCore.isDone)
            {
                yield return null;
            }
            if (remoteCore.isError)
            {
                Failed("the core " + launched.core + " could not be had from the host");
                yield break;
            }
            core = remoteCore.corePath;
        }
        else if (!File.Exists(Path.Combine(Folder, core)))
        {
            Failed("the core " + core + " is missing");
            yield break;
        }

        launchRoutine = null;
        try
        {
            StartProcess(launched, core, host, client);
        }
        catch (Exception e)
        {
            Failed(e.Message);
        }
    }

    private void StartProcess(Game launched, string core, bool host, bool client)
    {
        int commandPort = FreeUdpPort();
        string config = Path.GetFullPath(Path.Combine(TempFolder, "retroarch_" + sharingName + ".cfg"));
        File.WriteAllText(config,
            "network_cmd_enable = \"true\"\n" +
            "network_cmd_port = \"" + commandPort.ToString(CultureInfo.InvariantCulture) + "\"\n" +
            "spout_sender_name = \"MelreRa " + sharingName + "\"\n");

        var info = new ProcessStartInfo(Path.GetFullPath(Executable))
        {
            UseShellExecute = false,
            CreateNoWindow = true,
            WorkingDirectory = Path.GetFullPath(Folder),
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        info.ArgumentList.Add("-L");
        info.ArgumentList.Add(core);
        info.ArgumentList.Add(Path.GetFullPath(launched.path));
        info.ArgumentList.Add("--appendconfig");
        info.ArgumentList.Add(config);
        if (host || client)
        {
            if (host)
            {
                info.ArgumentList.Add("--host");
            }
            else
            {
                info.ArgumentList.Add("--connect");
                info.ArgumentList.Add(NetworkManager.Address);
            }
            info.ArgumentList.Add("--port");
            info.ArgumentList.Add(GetComponent<GameSystem>().Port.ToString(CultureInfo.InvariantCulture));
            info.ArgumentList.Add("--nick");
            info.ArgumentList.Add(Settings.PlayerName ?? string.Empty);
        }

        var stream = new FileStream(Path.Combine(TempFolder, "retroarch_" + sharingName + ".log"), FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
        StreamWriter writer = new StreamWriter(stream) { AutoFlush = true };
        var started = new Process { StartInfo = info };
        DataReceivedEventHandler output = (sender, e) =>
        {
            if (e.Data == null)
            {
                return;
            }
            lock (writer)
            {
                writer.WriteLine(e.Data);
            }
            if (debug)
            {
                debugLines.Enqueue(e.Data);
            }
        };
        started.OutputDataReceived += output;
        started.ErrorDataReceived += output;
        try
        {
            started.Start();
        }
        catch (Exception)
        {
            writer.Dispose();
            started.Dispose();
            throw;
        }
        started.BeginOutputReadLine();
        started.BeginErrorReadLine();

        process = started;
        logWriter = writer;
        commandSocket = new UdpClient();
        commandSocket.Connect(new IPEndPoint(IPAddress.Loopback, commandPort));
        launching = false;
        hasRun = true;
        hostModeAtLaunch = host;
        clientAtLaunch = client;
        videoClockBase = 0;
        videoClockStart = Time.realtimeSinceStartup;
        videoPaused = false;
    }

    private void Failed(string reason)
    {
        Debug.LogWarning("Retroarch: " + (game != null ? game.name : "") + ": " + reason);
        launchRoutine = null;
        launching = false;
        // Counts as an emulator that stopped at once.
        hasRun = true;
        stopTime = Time.realtimeSinceStartup;
    }

    private static int FreeUdpPort()
    {
        using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
        {
            return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
        }
    }

    /// <summary>
    /// Closes the emulator: it is asked to quit, and killed if it is still there after a short
    /// grace. A pending launch is dropped.
    /// </summary>
    public void Close()
    {
        if (launchRoutine != null)
        {
            StopCoroutine(launchRoutine);
            launchRoutine = null;
        }
        launching = false;
        if (process != null)
        {
            Stop(true);
        }
    }

    private void Stop(bool quit)
    {
        Process stopped = process;
        UdpClient socket = commandSocket;
        StreamWriter writer = logWriter;
        process = null;
        commandSocket = null;
        logWriter = null;
        stopTime = Time.realtimeSinceStartup;

        if (quit && !stopped.HasExited)
        {
            Send(socket, "QUIT");
        }
        Task.Run(() =>
        {
            try
            {
                if (!stopped.WaitForExit((int)(QuitGraceSeconds * 1000)))
                {
                    stopped.Kill(true);
                }
                // Waits for the output to be written out.
                stopped.WaitForExit();
            }
            catch (Exception)
            {
            }
            finally
            {
                socket.Dispose();
                lock (writer)
                {
                    writer.Dispose();
                }
                stopped.Dispose();
            }
        });
    }

    /// <summary>
    /// Sends a command to the running emulator; with vrcmd it gets the "VRCMD " prefix of the
    /// game's own commands, with log it is also written to the log.
    /// </summary>
    public void SendCommand(string command, bool vrcmd = true, bool log = false)
    {
        // The VIDEO commands (NetworkVideo's, given without the prefix) move the video clock.
        if (isRunning && command.StartsWith("VIDEO ", StringComparison.Ordinal))
        {
            TrackVideo(command);
        }
        Send(vrcmd ? "VRCMD " + command : command, log);
    }

    /// <summary>
    /// Sends the text as it is (it carries its own prefix).
    /// </summary>
    public void SendCommand(char[] command)
    {
        Send(new string(command), false);
    }

    public void SendReset()
    {
        Send("RESET", false);
    }

    private void Send(string text, bool log)
    {
        if (!isRunning)
        {
            return;
        }
        Send(commandSocket, text);
        if (log || debug)
        {
            Debug.Log("Retroarch command: " + text);
        }
    }

    private static void Send(UdpClient socket, string text)
    {
        byte[] data = Encoding.UTF8.GetBytes(text);
        try
        {
            socket.Send(data, data.Length);
        }
        catch (SocketException)
        {
            // The refusal of an earlier command (nothing listened then) is reported by this send,
            // which then sent nothing: it is sent once more.
            try { socket.Send(data, data.Length); } catch (SocketException) { }
        }
    }

    private void TrackVideo(string text)
    {
        string[] parts = text.Split(' ');
        if (parts.Length != 3 || !double.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
        {
            return;
        }

        double now = videoTime;
        switch (parts[1])
        {
            case "PAUSE":
                videoPaused = value != 0;
                break;
            case "SEEK":
                now = value * 1000.0;
                break;
            case "SEEK_FRAMES":
                now += value * 1000.0 / 60.0;
                break;
            default:
                return;
        }
        videoClockBase = Math.Max(0, now);
        videoClockStart = Time.realtimeSinceStartup;
    }
}
