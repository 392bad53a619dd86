/// <summary>
/// An object that can be switched on and off (Candle, ScreenController).
/// </summary>
public interface ISwitchable
{
    bool Switched { get; set; }
}
