using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Component copies, bounds and angle helpers.
/// </summary>
public static class Utils
{
    // Getters of these properties instantiate a private copy of a shared asset, so the shared
    // ones (sharedMesh, sharedMaterial, sharedMaterials) are copied instead.
    private static readonly HashSet<string> instancingProperties = new HashSet<string> { "mesh", "material", "materials" };

    /// <summary>
    /// Copies the component's public fields and read-write properties to a component of the same
    /// type on destination and returns it. With addNew a new component is always added, even
    /// beside one of that type (a trigger copy of a collider on its own object); otherwise one
    /// already on destination is reused.
    /// </summary>
    public static T CopyComponent<T>(T original, GameObject destination, bool addNew) where T : Component
    {
        Type type = original.GetType();
        Component copy = addNew ? null : destination.GetComponent(type);
        if (!copy)
        {
            copy = destination.AddComponent(type);
        }
        for (Type t = type; t != typeof(Component); t = t.BaseType)
        {
            foreach (FieldInfo field in t.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
            {
                if (!field.IsInitOnly) field.SetValue(copy, field.GetValue(original));
            }
            foreach (PropertyInfo property in t.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
            {
                if (!property.CanRead || !property.CanWrite || property.GetIndexParameters().Length > 0
                    || instancingProperties.Contains(property.Name) || property.IsDefined(typeof(ObsoleteAttribute), true)) continue;
                try
                {
                    property.SetValue(copy, property.GetValue(original));
                }
                catch (TargetInvocationException)
                {
                    // A property the engine refuses for this object keeps the new component's value.
                }
            }
        }
        return (T)copy;
    }

    /// <summary>
    /// Copies every T of source's active hierarchy onto the matching object under destination:
    /// source itself maps to destination, and each child to the child of the same name and order
    /// among its same-named siblings, created (with its local pose) when missing. A second call
    /// for another component type reuses the objects the first call created.
    /// </summary>
    public static void CloneComponentHierarchy<T>(Transform source, Transform destination) where T : Component
    {
        foreach (T component in source.GetComponentsInChildren<T>())
        {
            CopyComponent(component, MatchingTransform(source, component.transform, destination).gameObject, false);
        }
    }

    private static Transform MatchingTransform(Transform sourceRoot, Transform source, Transform destinationRoot)
    {
        if (source == sourceRoot) return destinationRoot;
        Transform parent = MatchingTransform(sourceRoot, source.parent, destinationRoot);
        int occurrence = 0;
        Transform match = null;
        foreach (Transform sibling in source.parent)
        {
            if (sibling.name != source.name) continue;
            match = NamedChild(parent, sibling.name, occurrence) ?? CreateChild(parent, sibling);
            if (sibling == source) break;
            occurrence++;
        }
        return match;
    }

    private static Transform NamedChild(Transform parent, string name, int occurrence)
    {
        foreach (Transform child in parent)
        {
            if (child.name == name && occurrence-- == 0) return child;
        }
        return null;
    }

    private static Transform CreateChild(Transform parent, Transform model)
    {
        Transform child = new GameObject(model.name).transform;
        child.gameObject.layer = model.gameObject.layer;
        child.SetParent(parent, false);
        child.localPosition = model.localPosition;
        child.localRotation = model.localRotation;
        child.localScale = model.localScale;
        return child;
    }

    /// <summary>
    /// World bounds of the enabled solid colliders that move with the body; a body without any
    /// gives an empty box at its centre of mass.
    /// </summary>
    public static Bounds GetColliderBounds(Rigidbody rigidbody)
    {
        var bounds = new Bounds(rigidbody.worldCenterOfMass, Vector3.zero);
        bool found = false;
        foreach (Collider collider in rigidbody.GetComponentsInChildren<Collider>())
        {
            if (!collider.enabled || collider.isTrigger || collider.attachedRigidbody != rigidbody) continue;
            if (found)
            {
                bounds.Encapsulate(collider.bounds);
            }
            else
            {
                bounds = collider.bounds;
                found = true;
            }
        }
        return bounds;
    }

    /// <summary>
    /// World bounds of the enabled renderers of the object's active hierarchy; without any, an
    /// empty box at the object's position.
    /// </summary>
    public static Bounds GetRendererBounds(GameObject gameObject)
    {
        Bounds? bounds = Encapsulate(gameObject.GetComponentsInChildren<Renderer>());
        return bounds ?? new Bounds(gameObject.transform.position, Vector3.zero);
    }

    /// <summary>
    /// World bounds of the enabled renderers in the list; an empty box at the origin without any.
    /// </summary>
    public static Bounds GetRendererBounds(List<Renderer> renderers)
    {
        return Encapsulate(renderers) ?? new Bounds(Vector3.zero, Vector3.zero);
    }

    private static Bounds? Encapsulate(IEnumerable<Renderer> renderers)
    {
        Bounds? bounds = null;
        foreach (Renderer renderer in renderers)
        {
            if (!renderer || !renderer.enabled) continue;
            if (bounds.HasValue)
            {
                Bounds total = bounds.Value;
                total.Encapsulate(renderer.bounds);
                bounds = total;
            }
            else
            {
                bounds = renderer.bounds;
            }
        }
        return bounds;
    }

    /// <summary>
    /// The rotation from one orientation to the other as a world-space vector: its direction is
    /// the axis and its length the signed angle in degrees (-180..180), so a turn of 30 degrees
    /// about y gives (0, 30, 0).
    /// </summary>
    public static Vector3 RotationDelta(Quaternion from, Quaternion to)
    {
        Quaternion delta = to * Quaternion.Inverse(from);
        // q and -q are the same rotation; w >= 0 is the shorter way round (at most 180 degrees).
        float sign = delta.w < 0f ? -1f : 1f;
        var axis = new Vector3(delta.x, delta.y, delta.z) * sign;
        float sin = axis.magnitude;
        if (sin < 1e-7f)
        {
            return Vector3.zero;
        }
        float angle = 2f * Mathf.Atan2(sin, delta.w * sign) * 180f / Mathf.PI;
        return axis / sin * angle;
    }

    /// <summary>
    /// Maps value from inMin..inMax onto outMin..outMax, held inside the output range with clamp.
    /// </summary>
    public static float Remap(float value, float inMin, float inMax, float outMin, float outMax, bool clamp)
    {
        float t = (value - inMin) / (inMax - inMin);
        if (clamp)
        {
            t = Mathf.Clamp01(t);
        }
        return outMin + (outMax - outMin) * t;
    }

    /// <summary>
    /// The names from root down to target joined with "/" ("a/b/c"), as animation paths are
    /// written; "" for root itself.
    /// </summary>
    public static string GetRelativePath(Transform root, Transform target)
    {
        var names = new List<string>();
        for (Transform current = target; current != root; current = current.parent)
        {
            if (current == null)
            {
                throw new ArgumentException(target.name + " is not under " + root.name + ".");
            }
            names.Insert(0, current.name);
        }
        return string.Join("/", names);
    }
}
