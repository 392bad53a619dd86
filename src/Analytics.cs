using System.Collections;
using Mirror;
using UnityEngine;

/// <summary>
/// Usage values of the session: whether a light gun was used or cheated with, and the most
/// players (host included) in the room while this game hosted it. The telemetry service these
/// were reported to is not part of this build, so SendSystem sends nothing.
/// </summary>
public static class Analytics
{
    public static bool lightGun;
    public static bool zapperCheater;

    private static int peakPlayers;

    /// <summary>
    /// Counted every frame while hosting, and on every read, so a join is counted by the code it
    /// triggers.
    /// </summary>
    public static int maxHostNetplayPlayers
    {
        get
        {
            CountPlayers();
            return peakPlayers;
        }
    }

    public static void SendSystem(string media)
    {
    }

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
    private static void StartCounting()
    {
        CoroutineManager.Start(CountPlayersEveryFrame());
    }

    private static IEnumerator CountPlayersEveryFrame()
    {
        while (true)
        {
            CountPlayers();
            yield return null;
        }
    }

    private static void CountPlayers()
    {
        if (NetworkServer.active)
        {
            peakPlayers = Mathf.Max(peakPlayers, NetworkPlayer.PlayersCount);
        }
    }
}
