using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// Extension methods used across the game.
/// </summary>
public static class Extensions
{
    public static bool GetComponent<T>(this GameObject gameObject, out T component)
    {
        return gameObject.TryGetComponent(out component);
    }

    public static bool GetComponent<T>(this Component owner, out T component)
    {
        return owner.TryGetComponent(out component);
    }

    /// <summary>
    /// Runs the action once after the delay (scaled time), as a coroutine of the behaviour.
    /// </summary>
    public static void Invoke(this MonoBehaviour behaviour, Action action, float delaySeconds)
    {
        behaviour.StartCoroutine(InvokeDelayed(action, delaySeconds));
    }

    private static IEnumerator InvokeDelayed(Action action, float delaySeconds)
    {
        yield return new WaitForSeconds(delaySeconds);
        action();
    }

    public static int IndexOf<T>(this T[] array, T item)
    {
        return Array.IndexOf(array, item);
    }

    /// <summary>
    /// True when both lists hold equal items in the same order.
    /// </summary>
    public static bool ListEquals<T>(this List<T> list, List<T> other)
    {
        if (list == other) return true;
        if (list == null || other == null || list.Count != other.Count) return false;
        EqualityComparer<T> comparer = EqualityComparer<T>.Default;
        for (int i = 0; i < list.Count; i++)
        {
            if (!comparer.Equals(list[i], other[i])) return false;
        }
        return true;
    }

    public static Color ChangeAlpha(this Color color, float alpha)
    {
        color.a = alpha;
        return color;
    }

    /// <summary>
    /// Adds an entry for the event to the object's EventTrigger, adding the trigger if needed.
    /// </summary>
    public static void AddListener(this GameObject gameObject, EventTriggerType eventType, UnityAction<BaseEventData> callback)
    {
        EventTrigger trigger = gameObject.GetComponent<EventTrigger>();
        if (!trigger)
        {
            trigger = gameObject.AddComponent<EventTrigger>();
        }
        var entry = new EventTrigger.Entry { eventID = eventType };
        entry.callback.AddListener(callback);
        trigger.triggers.Add(entry);
    }

    public static bool Contains(this LayerMask mask, int layer)
    {
        return (mask.value & (1 << layer)) != 0;
    }

    public static void SetKeywordEnabled(this Material material, string keyword, bool enabled)
    {
        if (enabled)
        {
            material.EnableKeyword(keyword);
        }
        else
        {
            material.DisableKeyword(keyword);
        }
    }

    /// <summary>
    /// The first T on the object or one of its parents, nearest first; inactive objects are
    /// searched only with includeInactive.
    /// </summary>
    public static T FindComponentInParents<T>(this GameObject gameObject, bool includeInactive)
    {
        for (Transform current = gameObject.transform; current != null; current = current.parent)
        {
            if (!includeInactive && !current.gameObject.activeInHierarchy) continue;
            if (current.TryGetComponent(out T component)) return component;
        }
        return default;
    }

    /// <summary>
    /// Appends the value with the given number of decimals and "." as the separator, whatever
    /// the culture, without building a string. 0.5f with 3 decimals appends "0.500".
    /// </summary>
    public static StringBuilder Concat(this StringBuilder builder, float value, int decimals)
    {
        long scale = 1;
        for (int i = 0; i < decimals; i++) scale *= 10;
        long scaled = (long)Math.Round((double)value * scale, MidpointRounding.AwayFromZero);
        if (scaled < 0)
        {
            builder.Append('-');
            scaled = -scaled;
        }
        builder.Append(scaled / scale);
        if (decimals > 0)
        {
            builder.Append('.');
            long fraction = scaled % scale;
            for (long digit = scale / 10; digit > 0; digit /= 10)
            {
                builder.Append((char)('0' + fraction / digit % 10));
            }
        }
        return builder;
    }

    public static char[] ToCharArray(this StringBuilder builder)
    {
        var chars = new char[builder.Length];
        builder.CopyTo(0, chars, 0, builder.Length);
        return chars;
    }

    /// <summary>
    /// The Euler angles with each one wrapped into -180..180 degrees, so 350 reads as -10.
    /// </summary>
    public static Vector3 ToEulerAnglesLoop(this Quaternion rotation)
    {
        Vector3 angles = rotation.eulerAngles;
        return new Vector3(Loop(angles.x), Loop(angles.y), Loop(angles.z));
    }

    private static float Loop(float angle)
    {
        return angle - 360f * Mathf.FloorToInt((angle + 180f) / 360f);
    }
}
