/// <summary>
/// Usage values of the session: whether a light gun was used or cheated with, and the most
/// players (host included) in the room while this game hosted it. The telemetry service these
/// were reported to is not part of this build, so SendSystem sends nothing.
/// </summary>
public static class Analytics
{
    public static bool lightGun;
    public static bool zapperCheater;

    /// <summary>
    /// Kept by NetworkPlayer as players join.
    /// </summary>
    public static int maxHostNetplayPlayers;

    public static void SendSystem(string media)
    {
    }
}
