/*
 * Mirrors Unity log messages and direct Log calls into an on-screen text panel. An enabled
 * instance subscribes to the application log event and sets a static flag, and without that flag
 * every Log call is dropped. Entries are kept in a static queue capped at maxLines and joined
 * newest first into the text the panel shows. ForceLog first creates an instance when none is
 * known, and any new entry makes the panel visible until its Hide button is pressed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GUILogger : MonoBehaviour
{
    public static int maxLines = 25;
    private static string logText = "";
    const int border = 10;
    static Queue logQueue = new Queue();
    static GUILogger instance;
    static bool hidden = true;
    /// <summary>
    /// Shared by all static Log calls; true only while some instance is enabled.
    /// </summary>
    static bool isEnabled = false;

    static void Init()
    {
        instance = FindObjectOfType<GUILogger>();
        if (instance == null)
        {
            var go = new GameObject { name = "GuiLogger" };
            go.AddComponent<GUILogger>();
            // Kept across scene loads; adding the component to an active object enables it at
            // once, so the Log call that follows is not dropped.
            DontDestroyOnLoad(go.gameObject);
        }
    }

    void OnEnable()
    {
        Application.logMessageReceived += HandleLog;
        isEnabled = true;
    }

    void OnDisable()
    {
        Application.logMessageReceived -= HandleLog;
        isEnabled = false;
    }

    private static string ToString(object obj)
    {
        if (obj == null) return "Null";
        // Vectors get four decimal places instead of Unity's shorter default.
        if (obj is Vector2) return ((Vector2)obj).ToString("f4");
        if (obj is Vector3) return ((Vector3)obj).ToString("f4");
        if (obj is Vector4) return ((Vector4)obj).ToString("f4");

        return obj.ToString();
    }

    /// <summary>
    /// Joins the values with " | ", e.g. 1 and Vector3.up become "1 | (0.0000, 1.0000, 0.0000)";
    /// the joined string then goes to the generic overload.
    /// </summary>
    public static void Log(params object[] obj)
    {
        string text = ToString(obj[0]);

        for (int i = 1; i < obj.Length; i++)
        {
            text += " | " + ToString(obj[i]);
        }

        Log(text);
    }

    public static void ForceLog(params object[] obj)
    {
        if (instance == null) Init();

        Log(obj);
    }

    public static void Log<T>(T obj, string stackTrace = "", LogType type = LogType.Log)
    {
        if (!isEnabled) return;

        // Plain messages get no prefix; others are tagged, e.g. "[Warning] : ", and exceptions
        // also carry their stack trace without trailing newlines.
        string text = type == LogType.Log ? "" : ("[" + type + "] : ");
        text += ToString(obj);

        if (type == LogType.Exception) text += "\n" + stackTrace.TrimEnd('\n');

        logQueue.Enqueue(text);
        // Entries beyond maxLines are dropped oldest first, and the text is rebuilt with the
        // newest entry on top.
        while (logQueue.Count > maxLines)
        {
            logQueue.Dequeue();
        }
        logText = "";
        foreach (var item in logQueue)
        {
            logText = item + "\n" + logText;
        }
        hidden = false;
    }

    public static void ForceLog<T>(T obj)
    {
        if (instance == null) Init();

        Log(obj);
    }

    void HandleLog(string logString, string stackTrace, LogType type)
    {
        Log(logString, stackTrace, type);
    }

    void OnGUI()
    {
        // Events from the Tab key are skipped, so the panel is not drawn for them.
        if (Event.current.keyCode == KeyCode.Tab || Event.current.character == '\t') return;

        if (!hidden)
        {
            // The log takes the left third of the screen at full height, with the toggle button
            // near the top right.
            GUI.TextArea(new Rect(0, 0, Screen.width / 3, Screen.height), logText);

            if (GUI.Button(new Rect(Screen.width - 100, 10, 80, 20), "Hide"))
            {
                hide(true);
            }
        }
        else
        {
            if (GUI.Button(new Rect(Screen.width - 100, 10, 80, 20), "Show"))
            {
                hide(false);
            }
        }
    }

    public void hide(bool shouldHide)
    {
        hidden = shouldHide;
    }
}
