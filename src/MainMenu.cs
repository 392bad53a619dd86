using MelreRa.InputManager;
using UnityEngine;

/// <summary>
/// The floating menu that holds the inventory, settings, netplay and save pages. ToggleMenu shows
/// or hides it; it opens in front of the player's head, facing them, Settings.MenuDistance beyond
/// its nearest distance.
/// </summary>
public class MainMenu : MonoBehaviour
{
    // Metres at player scale 1; the setting (0..1) adds to it.
    private const float MIN_DISTANCE = 0.6f;

    public static MainMenu Instance;

    public GameObject container;
    [SerializeField]
    private TabButton netplayTab;

    private void Awake()
    {
        Instance = this;
        container.SetActive(false);
    }

    private void Update()
    {
        if (InputManager.GetButtonDown(Button.ToggleMenu))
        {
            SetVisible(!GetVisible());
        }
    }

    public bool GetVisible()
    {
        return container.activeSelf;
    }

    private void SetVisible(bool visible)
    {
        if (visible && !container.activeSelf)
        {
            Place(PlayerVRSetup.PlayerCamera.transform.forward);
        }
        container.SetActive(visible);
    }

    /// <summary>
    /// Opens the menu on the netplay page, or closes it. A disconnect may come while the room
    /// reloads, with no menu to show.
    /// </summary>
    public static void ShowNetplayMenu(bool show)
    {
        if (!Instance) return;
        Instance.SetVisible(show);
        if (show)
        {
            Instance.netplayTab.SetSelected(true);
        }
    }

    /// <summary>
    /// Moves the menu to the distance set in Settings.MenuDistance, in the direction it is in.
    /// </summary>
    public static void UpdateDistance()
    {
        Instance.PlaceAgain();
    }

    /// <summary>
    /// Brings the menu level with the player's head again after the player's height changed.
    /// </summary>
    public static void UpdateHeight()
    {
        Instance.PlaceAgain();
    }

    private void PlaceAgain()
    {
        Place(container.transform.position - PlayerVRSetup.PlayerCamera.transform.position);
    }

    private void Place(Vector3 direction)
    {
        Transform head = PlayerVRSetup.PlayerCamera.transform;
        direction.y = 0f;
        if (direction.sqrMagnitude < 0.0001f)
        {
            // Looking straight up or down: the menu goes where the top of the head points.
            direction = new Vector3(head.up.x, 0f, head.up.z);
        }
        direction = direction.normalized;
        float distance = (MIN_DISTANCE + Settings.MenuDistance) * PlayerVRSetup.PlayerScale;
        container.transform.position = head.position + direction * distance;
        container.transform.rotation = Quaternion.LookRotation(direction);
    }
}
