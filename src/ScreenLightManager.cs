/*
 * Each frame, this collects the screens that render light and stacks their blit textures
 * vertically into one temporary render texture, using a two-texture ping-pong blit. It then reads
 * the pixels back and averages the bright pixels of each screen's block into that screen's
 * LightColor. Readback is either an async GPU request, which usually lands a frame or more later,
 * or a synchronous ReadPixels. Start must create blitMaterial before Update runs. When
 * Settings.ScreenLightColorUpdate is 0, or is 1 while updateLightColors is false, every light
 * screen is set to gray instead.
 */
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Rendering;

public class ScreenLightManager : MonoBehaviour
{
    private float screenLightTimer;
    /// <summary>
    /// Used only in the synchronous path: 30 gives a sampling interval of about 0.033 seconds.
    /// </summary>
    private float screenLightRate = 30f;
    /// <summary>
    /// With async on, the timer is skipped and sampling runs every frame, throttled only by the
    /// readback queue.
    /// </summary>
    private bool async = true;
    /// <summary>
    /// Pending readbacks, oldest first; a new request is added only while fewer than 4 are queued.
    /// </summary>
    private Queue<AsyncGPUReadbackRequest> asyncRequests = new Queue<AsyncGPUReadbackRequest>();
    public Shader blitShader;
    private Material blitMaterial;
    private List<ScreenController> screenControllers = new List<ScreenController>();
    /// <summary>
    /// Each blit reads one of these and writes the other, so every screen is layered onto the
    /// result of the previous blit.
    /// </summary>
    private RenderTexture[] swap = new RenderTexture[2];
    /// <summary>
    /// rt, widths and heights are parallel to screenControllers by index; they only grow, and stale
    /// entries past Count are ignored.
    /// </summary>
    private RenderTexture[] rt = new RenderTexture[1];
    private int[] widths = new int[1];
    private int[] heights = new int[1];
    /// <summary>
    /// Static, so one flag governs every manager; it matters only when the setting is 1.
    /// </summary>
    [System.NonSerialized] public static bool updateLightColors = true;
    /// <summary>
    /// Scratch sums for one screen at a time, zeroed before each screen.
    /// </summary>
    private int[] colorSum = new int[3];

    private bool debugMode = false;
    private Transform debugCube;
    private Material debugMat;
    private RenderTexture debugTexture;
    private int debugWidth, debugHeight;

    void Start()
    {
        blitMaterial = new Material(blitShader);
        blitMaterial.hideFlags = HideFlags.HideAndDontSave;
    }

    void Update()
    {
        if (!async)
        {
            // Unscaled time keeps sampling going when Time.timeScale is 0.
            screenLightTimer += Time.unscaledDeltaTime;
            // Any time over the interval is dropped rather than carried over.
            if (screenLightTimer > 1f/screenLightRate)
                screenLightTimer = 0;
            else
                return;
        }

        // determine which screens to read from
        screenControllers.Clear();
        foreach (var sc in ScreenController.screenControllers)
        {
            if (sc.IsRenderingLight)
                screenControllers.Add(sc);
        }
        // With no light-rendering screens, nothing is blitted or read back.
        if (screenControllers.Count <= 0)
            return;

        if (Settings.ScreenLightColorUpdate == 0 || (Settings.ScreenLightColorUpdate == 1 && !updateLightColors))
        {
            foreach (var sc in screenControllers)
                sc.LightColor = Color.gray;
            return;
        }

        // resize arrays if needed
        if (rt.Length < screenControllers.Count)
        {
            // Reallocation loses old entries, which is fine because every slot up to Count is
            // refilled below.
            rt = new RenderTexture[screenControllers.Count];
            widths = new int[screenControllers.Count];
            heights = new int[screenControllers.Count];
        }

        // get/concatenate all tvs
        int texW = 0, texH = 0;
        for (int i = 0; i < screenControllers.Count; i++)
        {
            rt[i] = screenControllers[i].GetBlitTexture();
            widths[i] = rt[i].width;
            heights[i] = rt[i].height;
            // Screens stack vertically: for 640x480 and 320x240 the combined texture is 640 wide
            // (widest) and 720 tall (sum).
            texH += heights[i];
            if (widths[i] > texW)
                texW = widths[i];
        }

        // change temps to new size
        RenderTexture.ReleaseTemporary(swap[0]);
        // The previous frame's textures are returned before new ones are taken at the current
        // combined size.
        RenderTexture.ReleaseTemporary(swap[1]);
        swap[0] = RenderTexture.GetTemporary(texW, texH);
        swap[1] = RenderTexture.GetTemporary(texW, texH);

        // blit each tv into the swapper, larger tvs will overlap smaller ones
        int swp = 0, o = 1;
        float offset = 0f;
        for (int i = 0; i < screenControllers.Count; i++)
        {
            // The indices flip each pass: screen 0 blits swap[0] into swap[1], screen 1 blits
            // swap[1] into swap[0], and so on. After the loop, swap[swp] holds the final image.
            o = swp;
            swp = (swp+1)%2;
            // For 640x480 and 320x240 in a 640x720 target, the first screen gets ratios (1, 0.667)
            // at offset 0, and the second gets (0.5, 0.333) at offset 0.667.
            var ratios = new Vector2((float)widths[i]/texW, (float)heights[i]/texH);
            // Packs this screen's size ratios in x and y and its vertical start in z for the blit
            // shader.
            blitMaterial.SetVector("_Offset", new Vector3(ratios.x, ratios.y, offset));
            blitMaterial.SetTexture("_SecondaryTex", rt[i]);
            Graphics.Blit(swap[o], swap[swp], blitMaterial);
            // Each screen texture is handed back as soon as it has been blitted.
            RenderTexture.ReleaseTemporary(rt[i]);
            offset += (float)heights[i]/texH;
        }

        // get pixel data
        Color32[] colors = null;
        // A default NativeArray reports IsCreated false, so it stays unusable unless a readback
        // completes this frame.
        NativeArray<Color32> colorsN = new NativeArray<Color32>();
        if (async)
        {
            if (asyncRequests.Count < 4)
                asyncRequests.Enqueue(AsyncGPUReadback.Request(swap[swp]));
            // Errored requests are discarded and the loop stops at the first unfinished one. Every
            // completed request overwrites colorsN, so the newest finished readback is used.
            while (asyncRequests.Count > 0)
            {
                var req = asyncRequests.Peek();
                if (req.hasError)
                {
                    asyncRequests.Dequeue();
                    continue;
                }
                else if (!req.done)
                    break;
                else
                {
                    colorsN = req.GetData<Color32>();
                    asyncRequests.Dequeue();
                }
            }
        }
        else
        {
            // ReadPixels reads from RenderTexture.active, so the previous active target is saved
            // and restored around it.
            RenderTexture previousActive = RenderTexture.active;
            RenderTexture.active = swap[swp];
            var tex = new Texture2D(swap[swp].width, swap[swp].height, TextureFormat.ARGB32, false);
            tex.ReadPixels(new Rect(0, 0, tex.width, tex.height), 0, 0);
            RenderTexture.active = previousActive;
            colors = tex.GetPixels32();
            Object.DestroyImmediate(tex);
        }
        if (async && !colorsN.IsCreated)
            return;
        int cLength = async ? colorsN.Length : colors.Length;
        // A readback requested frames ago at a different combined size won't match the current
        // layout, so that frame's result is skipped.
        if (cLength != texW*texH)
            return;

        // set light colors
        int pxI = cLength-1;
        for (int i = 0; i < screenControllers.Count; i++)
        {
            if (pxI < 0)
                break;
            int count = 0;
            colorSum[0] = colorSum[1] = colorSum[2] = 0;
            // Whole combined-texture rows are read, so a narrower screen's block also includes the
            // columns beside it.
            for (int y = 0; y < heights[i]*texW; y++)
            {
                if (pxI < 0)
                    break;
                Color32 c = async ? colorsN[pxI] : colors[pxI];
                // Only pixels whose channel sum exceeds 100 (out of 765) contribute to the
                // average.
                if (c.r + c.g + c.b > 100)
                {
                    colorSum[0] += c.r;
                    colorSum[1] += c.g;
                    colorSum[2] += c.b;
                    count++;
                }
                pxI--;
            }
            // only count roughly 80% of brightest pixels, showed better results than weighing or scaling.
            int area = heights[i]*widths[i];
            // This blends the bright count toward the full area. With area 1000 and 400 bright
            // pixels, count becomes 1000 - 600*0.8 = 520, so the sums are divided by 520 rather
            // than 400. With no bright pixels the count is 200, and with all bright it equals the
            // area.
            count = (int)(area - (area-count)*0.8f);
            colorSum[0] /= count;
            colorSum[1] /= count;
            colorSum[2] /= count;
            var avgColor = new Color32((byte)colorSum[0], (byte)colorSum[1], (byte)colorSum[2], 255);
            screenControllers[i].LightColor = avgColor;
        }

        if (debugMode)
            UpdateDebugTexture(swap[swp]);
    }

    /// <summary>
    /// Builds a cube that shows the combined texture as emission, with one child strip per screen
    /// tinted by that screen's LightColor. The geometry is rebuilt only when the combined size
    /// changes.
    /// </summary>
    void UpdateDebugTexture(RenderTexture texture)
    {
        if (texture.width != debugWidth || texture.height != debugHeight)
        {
            if (debugCube == null)
            {
                debugCube = GameObject.CreatePrimitive(PrimitiveType.Cube).transform;
                debugCube.name = "DebugCube";
                debugCube.position = new Vector3(-1.565f, 1.242f, 2.17f);
                debugCube.rotation = Quaternion.Euler(0,180,0);
                debugMat = debugCube.GetComponent<Renderer>().material;
                debugMat.EnableKeyword("_EMISSION");
                debugMat.SetColor("_Color", Color.black);
                debugMat.SetColor("_EmissionColor", Color.white);
                debugMat.SetFloat("_Metallic", 1);
                debugMat.SetFloat("_Glossiness", 0);
                debugMat.color = Color.black;
                Object.DestroyImmediate(debugCube.GetComponent<Collider>());
            }
            foreach (Transform child in debugCube)
                Destroy(child.gameObject);
            // Starts at the center of the topmost strip: with a total height of 720 and a first
            // height of 480, the center is at 0.5 - 0.333 = 0.167.
            float position = 0.5f - (float)heights[0] / texture.height / 2;
            for (int i = 0; i < screenControllers.Count; i++)
            {
                var child = GameObject.CreatePrimitive(PrimitiveType.Cube).transform;
                child.name = "child" + i;
                Object.DestroyImmediate(child.GetComponent<Collider>());
                child.parent = debugCube;
                var mat = child.gameObject.GetComponent<MeshRenderer>().material;
                mat.EnableKeyword("_EMISSION");
                mat.SetTexture("_EmissionMap", Texture2D.whiteTexture);
                mat.SetColor("_Color", Color.black);
                mat.SetFloat("_Metallic", 1);
                mat.SetFloat("_Glossiness", 0);
                child.localPosition = new Vector3(-0.002f, position, -1);
                child.localRotation = Quaternion.identity;
                child.localScale = new Vector3(1.2f, (float)heights[i] / texture.height, 1);
                // Moves down by half of this strip plus half of the next, so adjacent strips meet
                // edge to edge.
                if (i < screenControllers.Count-1)
                    position -= ((float)heights[i] + heights[i + 1]) / 2 / texture.height;
            }
            Destroy(debugTexture);
            debugTexture = new RenderTexture(texture.width, texture.height, 0, RenderTextureFormat.ARGB32);
            debugTexture.filterMode = FilterMode.Point;
            debugMat.SetTexture("_EmissionMap", debugTexture);
            debugWidth = texture.width;
            debugHeight = texture.height;
            float largestSide = Mathf.Max(debugWidth, debugHeight);
            // Scales so the longest side is 1: a 640x720 texture gives (0.889, 1).
            debugCube.localScale = new Vector3(debugWidth/largestSide, debugHeight/largestSide, 0.001f);
        }
        for (int i = 0; i < screenControllers.Count; i++)
        {
            debugCube.GetChild(i)?.GetComponent<MeshRenderer>()?.material.SetColor("_EmissionColor", screenControllers[i].LightColor);
        }
        Graphics.Blit(texture, debugTexture);
    }
}
