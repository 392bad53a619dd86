/// <summary>
/// One game of the user's library: its file and what the emulator and the room need to run and
/// show it. GamesManager fills it from the file and its sidecar .txt.
/// </summary>
public class Game
{
    /// <summary>
    /// The game file, relative to the working folder with forward slashes
    /// ("Games/&lt;medium&gt;/&lt;file&gt;"); empty until the record is loaded.
    /// </summary>
    public string path = string.Empty;
    /// <summary>
    /// The medium (system) name, the game's folder under Games/, e.g. "PlayStation"; empty until
    /// the record is loaded.
    /// </summary>
    public string media = string.Empty;
    public string name = string.Empty;
    /// <summary>
    /// "XXXXXXXX|crc": the CRC-32 of the file in 8 uppercase hex digits; "00000000|crc" when unknown.
    /// </summary>
    public string crc = "00000000|crc";
    /// <summary>
    /// The libretro core, e.g. "fceumm_libretro"; "ffmpeg_libretro" plays a video.
    /// </summary>
    public string core = string.Empty;
    /// <summary>
    /// The id of the light gun model; 0 means no light gun.
    /// </summary>
    public int lightgun;
    public bool mouse;
    public bool keyboard;
    public bool scanlines;
    public bool aimMode;
    /// <summary>
    /// -1 automatic, 0 the picture's own ratio, above 0 a fixed ratio, any other negative value
    /// scales the picture by 1/|aspect|.
    /// </summary>
    public float aspect = -1f;
}
