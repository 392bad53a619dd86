/*
 * Keeps video playback on a Retroarch component in step across the network. Every 0.3 seconds the
 * server copies the playback position into the synced time field. It treats an unchanged position
 * as paused. Each client compares the synced values with its own playback, mirrors the pause
 * state, and seeks when the drift grows too large. Button presses on the controlled system become
 * text commands that the server checks before forwarding. On clients only, a once-a-second
 * coroutine opens or closes the local player to match the synced running state.
 */
using System.Collections;
using System.Globalization;
using MelreRa;
using MelreRa.InputManager;
using Mirror;
using UnityEngine;

public class NetworkVideo : NetworkBehaviour
{
    /// <summary>
    /// Playback position taken from retroarch.videoTime scaled by 0.001. Only the server writes it.
    /// </summary>
    [SyncVar] [System.NonSerialized] public float time;
    [SyncVar] bool isPaused;
    
    private float lastCheckTime = -1;

    Retroarch retroarch;
    GameSystem gameSystem;

    float lastRetroarchTime;
    float lastResyncTime;
    /// <summary>
    /// Measures how long the local player stalls after a resync, plus a 0.2 margin. It is added to
    /// the seek target to cover the stall.
    /// </summary>
    float syncLoadingTime;

    WaitForSeconds slowUpdateWait = new WaitForSeconds(1);

    void Start()
    {
        retroarch = GetComponent<Retroarch>();
        gameSystem = GetComponent<GameSystem>();
        if (retroarch == null)
        {
            Destroy(this);
        }

        if (!NetworkServer.active)
        {
            StartCoroutine(SlowUpdate());
        }
    }

    void Update()
    {
        if (retroarch.isRunning && GamesManager.IsFFmpegMedia(retroarch.game))
        {
            if (gameSystem == GameSystem.ControlledSystem && string.IsNullOrEmpty(gameSystem.randomEventUrl))
            {
                if (InputManager.GetButtonDown(Button.EngageSystem)
                    || InputManager.GetButtonDown(Button.ActionLeft)
                    || InputManager.GetButtonDown(Button.ActionRight))
                {
                    // Toggles pause: sends 1 when not paused and 0 when paused.
                    var cmd = $"VIDEO PAUSE {(isPaused ? 0 : 1)}";
                    // The host relays the command to the other clients, while a client-only player
                    // applies it locally at once. In both cases the command also goes to the
                    // server.
                    if (isServer) RpcSendVideoCommand(cmd);
                    else if (isClientOnly) retroarch.SendCommand(cmd, true);
                    CmdSendVideoCommand(cmd);
                }

                if (InputManager.GetButtonDown(Button.LLeft))
                {
                    CmdSendVideoCommand("VIDEO SEEK_FRAMES -10");
                }
                else if (InputManager.GetButtonDown(Button.LRight))
                {
                    CmdSendVideoCommand("VIDEO SEEK_FRAMES 10");
                }
                else if (InputManager.GetButtonDown(Button.LUp))
                {
                    CmdSendVideoCommand("VIDEO SEEK_FRAMES 60");
                }
                else if (InputManager.GetButtonDown(Button.LDown))
                {
                    CmdSendVideoCommand("VIDEO SEEK_FRAMES -60");
                }
            }

            if (Time.realtimeSinceStartup - lastCheckTime > 0.3f)
            {
                var retroarchTime = retroarch.videoTime * 0.001f;
                if (isServer)
                {
                    // Paused means the position has not moved since the last check and is above
                    // zero. For example, 12.5 twice in a row is paused.
                    isPaused = (time == retroarchTime && time > 0);
                    time = retroarchTime;
                }
                else if (isClientOnly)
                {
                    // Local playback counts as paused when its position has not changed. If that
                    // disagrees with the server's isPaused, a matching pause command is sent.
                    if (isPaused != (lastRetroarchTime == retroarchTime))
                    {
                        retroarch.SendCommand($"VIDEO PAUSE {(isPaused ? 1 : 0)}", true);
                    }

                    if (lastCheckTime < 0) lastResyncTime = Time.realtimeSinceStartup;

                    if (lastRetroarchTime == retroarchTime)
                    {
                        // Grows while local playback is stalled. For example, 1.0 seconds stalled
                        // since the last resync gives 1.2.
                        syncLoadingTime = (Time.realtimeSinceStartup - lastResyncTime) + 0.2f;
                    }
                    
                    var elapsedSinceResync = Time.realtimeSinceStartup - lastResyncTime;
                    // A seek needs four things: drift above min(syncLoadingTime, 2), more than 3
                    // seconds since the last resync, a wait longer than the stall estimate plus
                    // 0.3, and advancing local playback. For example, with time 50, local 47 and
                    // estimate 0.5, the player seeks to 50.5.
                    if (Mathf.Abs(time - retroarchTime) > Mathf.Min(syncLoadingTime, 2)
                        && elapsedSinceResync > 3 && elapsedSinceResync > syncLoadingTime + 0.3f && lastRetroarchTime != retroarchTime)
                    {
                        retroarch.SendCommand($"VIDEO SEEK {(time + syncLoadingTime).ToString(CultureInfo.InvariantCulture)}", true);
                        lastResyncTime = Time.realtimeSinceStartup;
                    }

                    lastRetroarchTime = retroarchTime;
                }
                
                lastCheckTime = Time.realtimeSinceStartup;
            }
        }
        else if (lastCheckTime > 0)
        {
            lastCheckTime = -1;
            time = 0;
        }
    }

    IEnumerator SlowUpdate()
    {
        while (true)
        {
            if (retroarch != null && retroarch.isRunning != gameSystem.retroarchIsRunning && GamesManager.IsFFmpegMedia(retroarch.game))
            {
                var startTime = Time.realtimeSinceStartup;
                // Waits up to one second, frame by frame, for the local running state to match the
                // synced one before forcing an open or close.
                while (retroarch.isRunning != gameSystem.retroarchIsRunning && Time.realtimeSinceStartup - startTime < 1)
                {
                    yield return null;
                }

                if (retroarch.isRunning != gameSystem.retroarchIsRunning)
                {
                    if (gameSystem.retroarchIsRunning)
                    {
                        retroarch.OpenInternal(false);
                    }
                    else
                    {
                        retroarch.Close();
                    }
                }
            }

            yield return slowUpdateWait;
        }
    }

    [Command(ignoreAuthority = true)]
    void CmdSendVideoCommand(string cmd)
    {
        if (!TryParseVideoCommand(cmd, out var videoCommand)) return;
        retroarch.SendCommand(videoCommand, true);
    }

    /// <summary>
    /// Accepts only "VIDEO PAUSE 0|1" or "VIDEO SEEK_FRAMES n". It rebuilds the string from the
    /// parsed integer, so "VIDEO SEEK_FRAMES +10" becomes "VIDEO SEEK_FRAMES 10". Any other input
    /// returns false with a null command.
    /// </summary>
    private static bool TryParseVideoCommand(string cmd, out string videoCommand)
    {
        videoCommand = null;
        if (cmd == null) return false;
        var parts = cmd.Split(' ');
        if (parts.Length != 3 || parts[0] != "VIDEO") return false;
        if (!int.TryParse(parts[2], NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var value)) return false;
        if (parts[1] == "PAUSE" && (value == 0 || value == 1))
        {
            videoCommand = "VIDEO PAUSE " + value.ToString(CultureInfo.InvariantCulture);
            return true;
        }
        if (parts[1] == "SEEK_FRAMES")
        {
            videoCommand = "VIDEO SEEK_FRAMES " + value.ToString(CultureInfo.InvariantCulture);
            return true;
        }
        return false;
    }

    /// <summary>
    /// The owner client is skipped because it already applied the command itself.
    /// </summary>
    [ClientRpc(excludeOwner = true)]
    void RpcSendVideoCommand(string cmd)
    {
        retroarch.SendCommand(cmd, true);
    }
}
