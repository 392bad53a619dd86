/*
 * Declares a Unity PropertyAttribute with no members, so applying it carries only its presence.
 */
using UnityEngine;

public class SingleLayerAttribute : PropertyAttribute
{
}
