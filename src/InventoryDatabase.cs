/*
 * Asset listing object, screen and gun prefabs, plus a static name-to-prefab map filled before the
 * first scene loads. StaticInit merges Objects then Screens into the map and leaves Guns out, so
 * GetPrefab and ContainsPrefab only see object and screen prefabs.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class InventoryDatabase : ScriptableObject
{
    public List<GameObject> Objects = new List<GameObject>();
    public List<GameObject> Screens = new List<GameObject>();
    public List<GameObject> Guns = new List<GameObject>();

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void StaticInit()
    {
        foreach (var obj in Instance.Objects.Concat(Instance.Screens).ToList())
        {
            // With a duplicate name the first prefab stays mapped and the later one is only
            // logged.
            if (!dictionary.ContainsKey(obj.name))
            {
                dictionary.Add(obj.name, obj);
            }
            else
            {
                Debug.LogError("Inventory database contains duplicate prefab name!");
            }
        }
    }

    public static GameObject GetPrefab(string name)
    {
        // A missing name leaves value null, which is returned.
        dictionary.TryGetValue(name, out GameObject value);
        return value;
    }

    public static bool ContainsPrefab(string name)
    {
        return dictionary.ContainsKey(name);
    }

    private static Dictionary<string, GameObject> dictionary = new Dictionary<string, GameObject>();

    public static InventoryDatabase Instance
    {
        get
        {
            if (!_instance)
                _instance = Resources.FindObjectsOfTypeAll<InventoryDatabase>()[0];
            return _instance;
        }
    }
    private static InventoryDatabase _instance = null;
}
