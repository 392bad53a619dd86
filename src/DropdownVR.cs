using UnityEngine.UI;

/// <summary>
/// A dropdown whose open list can be closed from code, as when its dialog is cancelled.
/// </summary>
public class DropdownVR : Dropdown
{
    public void Cancel()
    {
        Hide();
    }
}
