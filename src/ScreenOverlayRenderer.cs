/*
 * This singleton draws the volume readout through its own camera into a 256x256 point-filtered
 * texture, then copies that into the calling controller's overlay texture. Init reuses an instance
 * already in the scene or spawns the prefab, and keeps it across scene loads. Render calls Init
 * lazily and does nothing in headless mode.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScreenOverlayRenderer : MonoBehaviour
{
    public static ScreenOverlayRenderer Instance;
    [SerializeField]
    private Camera camera;
    [SerializeField]
    private GameObject container;
    [SerializeField]
    private Text volumeTextLeft;
    [SerializeField]
    private Text volumeTextRight;
    [SerializeField]
    private Text volumeBarLeft;
    private RenderTexture tempRT;

    public static void Init()
    {
        if (!Instance)
        {
            Instance = FindObjectOfType<ScreenOverlayRenderer>() ?? Instantiate(Resources.Load<GameObject>("Prefabs/ScreenOverlayRenderer")).GetComponent<ScreenOverlayRenderer>();
            DontDestroyOnLoad(Instance.gameObject);
            Instance.tempRT = new RenderTexture(256, 256, 0, RenderTextureFormat.ARGB32);
            Instance.tempRT.filterMode = FilterMode.Point;
        }
    }

    public static void Render(ScreenOverlayController overlayController)
    {
        if (GameManager.isHeadless)
            return;
        Init();
        Instance.RenderInternal(overlayController);
    }

    public void RenderInternal(ScreenOverlayController overlayController)
    {
        // Volume 0.84 gives 42, showing digits 4 and 2 and a bar of round(0.84*0.5*28) = 12 pipes;
        // full volume shows 5, 0 and 14 pipes.
        int volume = (int)(overlayController.volume * 50);
        volumeTextLeft.text = (volume / 10).ToString();
        volumeTextRight.text = (volume % 10).ToString();
        volumeBarLeft.text = new string('|', Mathf.RoundToInt(overlayController.volume * 0.5f * 28));
        // The container is shown only for this manual render, and the camera target is cleared
        // afterwards.
        container.SetActive(true);
        camera.targetTexture = tempRT;
        camera.Render();
        camera.targetTexture = null;
        container.SetActive(false);
        Graphics.Blit(tempRT, overlayController.renderTexture);
    }
}
