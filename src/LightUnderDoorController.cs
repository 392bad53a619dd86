using UnityEngine;

/// <summary>
/// The light that shows under the room's door (setting light_under_door).
/// </summary>
public class LightUnderDoorController : MonoBehaviour
{
    private static LightUnderDoorController instance;

    [SerializeField]
    private GameObject doorLight;

    private void Awake()
    {
        instance = this;
        Show(Settings.LightUnderDoor);
    }

    public static void Show(bool show)
    {
        if (instance)
        {
            instance.doorLight.SetActive(show);
        }
    }
}
