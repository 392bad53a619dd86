using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mirror;
using UnityEngine;

/// <summary>
/// Saves the room to numbered slots and rebuilds it from them. Slot 0 is the default room (the
/// scene as built), slots 1 to MaxSaveSlots + 1 are the user's. A slot is one JSON file under
/// Saved Data/Rooms/ with what a load needs: each loose object's prefab name and pose, each
/// system's name and inserted game, each medium's game, the cables between their sockets, the
/// season, the time of day and the player's position; beside it the slot's thumbnail.
/// It also carries the player's position across scene reloads.
/// </summary>
public class LevelSerializer : MonoBehaviour
{
    const string ROOMS_FOLDER = "Saved Data/Rooms";

    [Serializable]
    public class PlayerPosition
    {
        public Vector3 position;
        public Quaternion rotation;
    }

    [Serializable]
    class RoomData
    {
        public int season;
        public bool realTime;
        public float time;
        public bool hasPlayerPosition;
        public PlayerPosition playerPosition = new PlayerPosition();
        public List<ObjectData> objects = new List<ObjectData>();
        public List<CableData> cables = new List<CableData>();
    }

    /// <summary>
    /// A medium is rebuilt from its game path, anything else from its prefab name; a system gets
    /// back its system name and the game that was inserted in it.
    /// </summary>
    [Serializable]
    class ObjectData
    {
        public string prefab;
        public bool isMedium;
        public string gamePath;
        public string systemName;
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 scale;
    }

    /// <summary>
    /// A cable joins socket socketA of objects[objectA] to socket socketB of objects[objectB]; a
    /// socket is numbered as NetworkPlayer.PackSocket numbers it.
    /// </summary>
    [Serializable]
    class CableData
    {
        public int objectA;
        public int socketA;
        public int objectB;
        public int socketB;
    }

    static LevelSerializer _instance;
    public static LevelSerializer Instance
    {
        get
        {
            // Kept across scene loads, so a load started before a reload goes on after it.
            if (_instance == null)
            {
                GameObject gameObject = new GameObject("LevelSerializer");
                DontDestroyOnLoad(gameObject);
                _instance = gameObject.AddComponent<LevelSerializer>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// The player's pose kept across scene reloads; null until first saved.
    /// </summary>
    public static PlayerPosition playerPosition;

    static Texture[] _thumbnails;
    /// <summary>
    /// The slots' thumbnails, read from disk on first use; an entry is null when the slot has none.
    /// </summary>
    public static Texture[] thumbnails
    {
        get
        {
            if (_thumbnails == null)
            {
                _thumbnails = new Texture[Settings.MaxSaveSlots + 2];
                for (int slot = 1; slot < _thumbnails.Length; slot++)
                {
                    if (File.Exists(ThumbnailPath(slot)))
                    {
                        Texture2D texture = new Texture2D(2, 2);
                        if (texture.LoadImage(File.ReadAllBytes(ThumbnailPath(slot))))
                        {
                            _thumbnails[slot] = texture;
                        }
                    }
                }
            }
            return _thumbnails;
        }
    }

    static bool loading;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void Init()
    {
        // Read again from the slots' folder at every start.
        _thumbnails = null;
        playerPosition = null;
        loading = false;
    }

    static string SlotPath(int slot) => Path.Combine(ROOMS_FOLDER, "room_" + slot + ".json");
    static string ThumbnailPath(int slot) => Path.Combine(ROOMS_FOLDER, "room_" + slot + ".png");

    public static bool SlotHasData(int slot) => File.Exists(SlotPath(slot));

    public static string GetSlotDate(int slot)
    {
        return SlotHasData(slot) ? File.GetLastWriteTime(SlotPath(slot)).ToString("yyyy-MM-dd HH:mm") : "";
    }

    /// <summary>
    /// True while a load is under way, or when the room about to start is the auto-load slot, so
    /// the room's random spawns keep out of it.
    /// </summary>
    public static bool WillLoadLevel()
    {
        return loading || (Settings.AutoLoadLevel > 0 && SlotHasData(Settings.AutoLoadLevel));
    }

    public static void SavePlayerPosition()
    {
        if (PlayerVRSetup.Instance != null)
        {
            Transform player = PlayerVRSetup.Instance.transform;
            playerPosition = new PlayerPosition { position = player.position, rotation = player.rotation };
        }
    }

    public static void LoadPlayerPosition()
    {
        if (playerPosition != null && PlayerVRSetup.Instance != null)
        {
            PlayerVRSetup.Instance.transform.SetPositionAndRotation(playerPosition.position, playerPosition.rotation);
        }
    }

    public void Save(int slot)
    {
        SavePlayerPosition();

        List<GameObject> objects = SavedObjects();
        RoomData data = new RoomData
        {
            season = Settings.Season,
            realTime = TimeManager.RealTime,
            time = TimeManager.Time,
            hasPlayerPosition = playerPosition != null,
            playerPosition = playerPosition ?? new PlayerPosition(),
        };
        foreach (GameObject obj in objects)
        {
            data.objects.Add(Describe(obj));
        }
        data.cables = DescribeCables(objects);

        Directory.CreateDirectory(ROOMS_FOLDER);
        File.WriteAllText(SlotPath(slot), JsonUtility.ToJson(data, true));

        SaveThumbnail(slot);
    }

    public void Clear(int slot)
    {
        File.Delete(SlotPath(slot));
        File.Delete(ThumbnailPath(slot));
        if (slot < thumbnails.Length)
        {
            thumbnails[slot] = null;
        }
    }

    /// <summary>
    /// Rebuilds the room of a slot. Called with the room scene being reloaded: it waits a frame for
    /// the reload and until the game hosts, then replaces the room's objects with the saved ones.
    /// Slot 0 (or an empty slot) keeps the room as built; a client gets the host's room instead.
    /// </summary>
    public void Load(int slot)
    {
        if (slot <= 0 || !SlotHasData(slot))
        {
            return;
        }
        RoomData data = JsonUtility.FromJson<RoomData>(File.ReadAllText(SlotPath(slot)));
        loading = true;
        CoroutineManager.Start(LoadRoutine(data));
    }

    static IEnumerator LoadRoutine(RoomData data)
    {
        try
        {
            yield return null;
            while (!NetworkServer.active)
            {
                if (NetworkPlayer.IsClientOnly) yield break;
                yield return null;
            }

            foreach (GameObject obj in SavedObjects())
            {
                if (obj.GetComponent<NetworkIdentity>().netId != 0) NetworkServer.Destroy(obj);
                else Destroy(obj);
            }

            if (data.season != Settings.Season)
            {
                SeasonManager.SetSeason(data.season);
            }
            TimeManager.RealTime = data.realTime;
            if (!data.realTime)
            {
                TimeManager.Time = data.time;
            }

            List<GameObject> spawned = new List<GameObject>();
            foreach (ObjectData objectData in data.objects)
            {
                spawned.Add(Spawn(objectData));
            }

            // The new objects make their cable plugs when they wake and connect screens in Start.
            yield return null;
            foreach (CableData cable in data.cables)
            {
                CableSocket a = FindSocket(spawned, cable.objectA, cable.socketA);
                CableSocket b = FindSocket(spawned, cable.objectB, cable.socketB);
                if (a != null && b != null && a.plug != null && b.plug != null)
                {
                    a.ManualConnect(b);
                }
            }

            if (data.hasPlayerPosition)
            {
                playerPosition = data.playerPosition;
                LoadPlayerPosition();
            }
        }
        finally
        {
            loading = false;
        }
    }

    /// <summary>
    /// The room's networked objects that a slot keeps: loose inventory objects, systems and media.
    /// An object inside another one (a medium in its system) goes with its holder.
    /// </summary>
    static List<GameObject> SavedObjects()
    {
        IEnumerable<GameObject> candidates = FindObjectsOfType<Selectable>().Select(s => s.gameObject)
            .Concat(FindObjectsOfType<CompoundObject>().Select(c => c.gameObject))
            .Concat(FindObjectsOfType<GameSystem>().Select(s => s.gameObject));
        List<GameObject> objects = new List<GameObject>();
        foreach (GameObject obj in candidates)
        {
            if (objects.Contains(obj) || obj.GetComponent<NetworkIdentity>() == null) continue;
            if (obj.transform.parent != null && obj.transform.parent.GetComponentInParent<NetworkIdentity>() != null) continue;
            if (obj.GetComponent(out GameMedium medium) ? !string.IsNullOrEmpty(medium.path) : FindPrefab(PrefabName(obj)) != null)
            {
                objects.Add(obj);
            }
        }
        return objects;
    }

    static string PrefabName(GameObject obj) => obj.name.Replace("(Clone)", "").Trim();

    /// <summary>
    /// Inventory objects and screens by name, then the systems' prefabs.
    /// </summary>
    static GameObject FindPrefab(string name)
    {
        return InventoryDatabase.GetPrefab(name)
            ?? SystemDatabase.SystemDataList.Select(data => data.Prefab).FirstOrDefault(prefab => prefab != null && prefab.name == name);
    }

    static ObjectData Describe(GameObject obj)
    {
        ObjectData data = new ObjectData
        {
            prefab = PrefabName(obj),
            position = obj.transform.position,
            rotation = obj.transform.rotation,
            scale = obj.transform.localScale,
        };
        if (obj.GetComponent(out GameMedium medium))
        {
            data.isMedium = true;
            data.gamePath = medium.path;
        }
        else if (obj.GetComponent(out GameSystem system))
        {
            data.systemName = system.systemName;
            data.gamePath = system.GamePath;
        }
        return data;
    }

    static List<CableData> DescribeCables(List<GameObject> objects)
    {
        List<CableData> cables = new List<CableData>();
        for (int a = 0; a < objects.Count; a++)
        {
            CableSocket[] sockets = objects[a].GetComponentsInChildren<CableSocket>(true);
            for (int socketA = 0; socketA < sockets.Length; socketA++)
            {
                CablePlug plug = sockets[socketA].plug;
                CablePlug other = plug != null && plug.isPlugged && plug.HasCable ? plug.OtherPlug : null;
                if (other == null || !other.isPlugged || other.socket == null) continue;
                (GameObject ownerB, int socketB) = NetworkPlayer.PackSocket(other.socket);
                int b = objects.IndexOf(ownerB);
                // Each cable is seen from both ends; it is kept from the lower one.
                if (b < 0 || socketB < 0 || b < a || (b == a && socketB <= socketA)) continue;
                cables.Add(new CableData { objectA = a, socketA = socketA, objectB = b, socketB = socketB });
            }
        }
        return cables;
    }

    static GameObject Spawn(ObjectData data)
    {
        GameObject obj;
        GameObject prefab = null;
        if (data.isMedium)
        {
            obj = GamesManager.GetMedium(data.gamePath)?.gameObject;
        }
        else
        {
            prefab = FindPrefab(data.prefab);
            obj = prefab != null ? Instantiate(prefab) : null;
        }
        if (obj == null)
        {
            Debug.LogWarning("Room load: nothing to rebuild \"" + data.prefab + "\" from.");
            return null;
        }

        obj.transform.SetParent(null);
        obj.transform.SetPositionAndRotation(data.position, data.rotation);
        obj.transform.localScale = data.scale;
        if (obj.GetComponent(out CompoundObject compound))
        {
            compound.prefab = prefab;
        }
        if (obj.GetComponent(out GameSystem system))
        {
            if (obj.GetComponent<GenericSystem>() && !string.IsNullOrEmpty(data.systemName))
            {
                system.systemName = data.systemName;
            }
            if (!string.IsNullOrEmpty(data.gamePath))
            {
                system.SetStartingGame(data.gamePath);
            }
        }
        NetworkServer.Spawn(obj);
        return obj;
    }

    static CableSocket FindSocket(List<GameObject> objects, int index, int socket)
    {
        return index >= 0 && index < objects.Count ? NetworkPlayer.FindSocket(objects[index], socket) : null;
    }

    /// <summary>
    /// The room seen from above, when there is a camera to render it (not on the headless server).
    /// </summary>
    static void SaveThumbnail(int slot)
    {
        if (slot >= thumbnails.Length) return;
        thumbnails[slot] = null;
        ThumbnailCamera camera = ThumbnailCamera.Instance;
        if (GameManager.isHeadless || camera == null || camera.isometricCamera == null || camera.isometricCamera.targetTexture == null)
        {
            File.Delete(ThumbnailPath(slot));
            return;
        }
        thumbnails[slot] = ThumbnailCamera.SaveThumbnail(Path.GetFullPath(ThumbnailPath(slot)));
    }
}
