using UnityEngine;

public class ScreenFader : MonoBehaviour {

    int colorID = Shader.PropertyToID("_Color");
    /// <summary>
    /// Counts trigger colliders currently overlapping this object; while it is above zero, the
    /// screen fades toward the opaque overlay.
    /// </summary>
    int insideWallsCount = 0;
    /// <summary>
    /// Alpha changes by deltaTime/0.1 per frame, so at 60 fps it moves about 0.167 per frame and
    /// takes roughly six frames to go fully in or out.
    /// </summary>
    float fadeDuration = 0.1f;
    /// <summary>
    /// Static, so ForceFade and every instance share one alpha; an alpha of zero means nothing is
    /// drawn.
    /// </summary>
    static Color fadeColor = new Color(0f, 0f, 0f, 0f);
    static bool forceFade = false;

    Material fadeMaterial;

    void Start () {
        if (!PlayerVRSetup.VREnabled) {
            gameObject.SetActive(false);
        }
        fadeMaterial = new Material(Shader.Find("MelreRa/Screen Fader"));
    }

    public static void ForceFade () {
        forceFade = true;
        // Jumps straight to opaque; the flag is cleared after the next Update, and fading out then
        // begins if no walls are overlapping.
        fadeColor.a = 1f;
    }

    void OnEnable () {
        Camera.onPostRender += FadePostRender;
    }

    void OnDisable () {
        Camera.onPostRender -= FadePostRender;
    }

    void FadePostRender (Camera camera) {
        if (fadeColor.a <= 0 || camera != PlayerVRSetup.PlayerCameraRenderer) {
            return;
        }

        GL.PushMatrix();
        // The quad from -1 to 1 covers the whole orthographic viewport.
        GL.LoadOrtho();
        fadeMaterial.SetColor(colorID, fadeColor);
        fadeMaterial.SetPass(0);
        GL.Begin(GL.QUADS);
        GL.Vertex3(-1, -1, 0);
        GL.Vertex3(1, -1, 0);
        GL.Vertex3(1, 1, 0);
        GL.Vertex3(-1, 1, 0);
        GL.End();
        GL.PopMatrix();
    }

    void Update () {
        if (insideWallsCount > 0 || forceFade) {
            if (fadeColor.a < 1f) {
                // This can overshoot past 1; the next frame clamps it back to 1.
                fadeColor.a += Time.deltaTime / fadeDuration;
            }
            else if (fadeColor.a > 1f) {
                fadeColor.a = 1f;
            }
        } else if (fadeColor.a > 0) {
            fadeColor.a -= Time.deltaTime / fadeDuration;
        } else if (fadeColor.a < 0) {
            fadeColor.a = 0f;
        }
        if (forceFade) {
            forceFade = false;
        }
    }

    void OnTriggerEnter (Collider other) {
        insideWallsCount += 1;
    }
    
    void OnTriggerExit (Collider other) {
        insideWallsCount -= 1;
    }
}
