using System;
using UnityEngine;

/// <summary>
/// Calls back whenever a camera is about to render the object it sits on.
/// </summary>
public class OnWillRenderObjectListener : MonoBehaviour
{
    private Action callbacks;

    /// <summary>
    /// Adds the callback to the target's listener, adding the listener on first use.
    /// </summary>
    public static void AddListener(GameObject target, Action callback)
    {
        var listener = target.GetComponent<OnWillRenderObjectListener>();
        if (!listener)
        {
            listener = target.AddComponent<OnWillRenderObjectListener>();
        }
        listener.callbacks += callback;
    }

    private void OnWillRenderObject()
    {
        callbacks?.Invoke();
    }
}
