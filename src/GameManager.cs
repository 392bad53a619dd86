using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Start-up state and room reloads. The room scene holds one GameManager; once its scene has
/// loaded (at the start and after every ReloadLevel) it restores the room from the auto-load slot
/// when asked to, and makes the game a host again or connects through NetworkManager.
/// </summary>
public class GameManager : MonoBehaviour
{
    public const string MELRERA_VERSION = "1.0";

    /// <summary>
    /// The dedicated server runs in batch mode. This is read from the command line, so it is valid
    /// before any scene loads.
    /// </summary>
    public static bool isHeadless => Application.isBatchMode;

    // The first start restores the auto-load slot as ReloadLevel(true) does.
    private static bool loadLevel = true;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void Init()
    {
        loadLevel = true;
    }

    /// <summary>
    /// Loads the room scene again. Objects kept with DontDestroyOnLoad (the network manager, the
    /// coroutine runner) stay; the room's own objects are built anew. With loadLevel the room is
    /// then restored from Settings.AutoLoadLevel.
    /// </summary>
    public static void ReloadLevel(bool loadLevel)
    {
        GameManager.loadLevel = loadLevel;
        // The new room's inventory menu builds its buttons again when first shown.
        InventoryMenu.ReloadInventory();
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    public static void SecretFound()
    {
        NetworkPlayer.NetworkLog("You found a secret!", NetworkPlayer.LogMode.Local);
    }

    private void Start()
    {
        // The restore waits until the game hosts; a client that is about to connect gets the
        // host's room instead.
        NetworkManager.DeferredConnection();
        if (loadLevel)
        {
            LevelSerializer.Instance.Load(Settings.AutoLoadLevel);
        }
        loadLevel = false;
    }
}
