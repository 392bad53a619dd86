/*
 * Shows a smoothed frame rate and frame time in the lower-right corner: Update counts frames and,
 * every updateInterval seconds of real time, turns the count into a rounded frames-per-second
 * value. OnGUI draws that value twice, a black copy offset by one pixel under a white one.
 */
using UnityEngine;

public class FPSCounter : MonoBehaviour
{
    [SerializeField] private float updateInterval = 0.333f;

    private double lastInterval;
    private int frames;
    private int fps;
    private int width, height;
    private GUIStyle guiStyle;
    private GUIStyle guiStyleShadow;
    private Rect guiRect;

    void Start()
    {
        lastInterval = Time.realtimeSinceStartup;
        frames = 0;
        guiRect = new Rect();
        guiStyle = new GUIStyle();
        guiStyle.alignment = TextAnchor.LowerRight;
        guiStyle.fontSize = 16;
        guiStyle.normal.textColor = Color.white;
        guiStyleShadow = new GUIStyle(guiStyle);
        guiStyleShadow.normal.textColor = Color.black;
    }

    void Update()
    {
        ++frames;

        float timeNow = Time.realtimeSinceStartup;
        if (timeNow > lastInterval + updateInterval)
        {
            // Rounded to the nearest whole number: 20 frames over 0.34 s gives 58.8 + 0.5, stored
            // as 59.
            fps = (int)((float)frames / (timeNow - lastInterval) + 0.5f);
            frames = 0;
            lastInterval = timeNow;
        }
    }

    void OnGUI()
    {
        // Simple border.
        if (width != Screen.width || height != Screen.height)
        {
            width = Screen.width;
            height = Screen.height;
            // Rebuilt only when the screen size changes; the 10 pixel inset keeps the lower-right
            // text off the edges.
            guiRect = new Rect(0, 0, width - 10, height - 10);
        }
        // The 0.001 avoids dividing by zero before the first reading; at 59 fps this gives about
        // 16.9 ms.
        var ms = 1f / (fps + 0.001f) * 1000;
        string text = string.Format("{0:0.} fps\n{1:0.0} ms", fps, ms);

        // The shadow is drawn first, one pixel down and right, then the rect is moved back for the
        // white text.
        guiRect.position += Vector2.one;
        GUI.Label(guiRect, text, guiStyleShadow);
        guiRect.position -= Vector2.one;
        GUI.Label(guiRect, text, guiStyle);
    }
}
