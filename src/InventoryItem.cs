/*
 * An inventory tile that shows a scaled 3D preview of a prefab, a system, or a game on a medium
 * inside a UI panel, and spawns a real instance when the tile is grabbed. Init instantiates the
 * prefab, strips gameplay, physics and network components from it, and measures its renderer
 * bounds to derive rotation, scale and centring offset. The first game tile for each medium prefab
 * becomes a template whose derived values later tiles copy. Game tiles take a preview from a
 * static per-prefab pool when they become visible and return it when hidden, through UpdateAsset.
 * GrabInstance sends a spawn command when running as a client only, and otherwise instantiates and
 * spawns the object itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using Obi;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InventoryItem : MonoBehaviour
{
    /// <summary>
    /// SetContainerSize hides the container below this scale and shows it above it; a size exactly
    /// equal keeps the current state. Before Init has run no hiding happens, so the .01 start size
    /// the scroll view assigns leaves the container active.
    /// </summary>
    const float SIZE_THRESHOLD = .03f;
    
    public RectTransform container;
    public Button button;
    public TextMeshProUGUI title;
    public TextMeshProUGUI trianglesText;
    
    public RectTransform titlePanel;
    public RectTransform itemPanel;
    public Transform titleTrail;
    public Transform itemTrail;
    public GameObject asset;
    
    /// <summary>
    /// Handed to GameMedium.SetupInventoryGame when the game preview is set up.
    /// </summary>
    [NonSerialized] public bool delayLabel;
    
    // Medium GameObject
    public GameObject prefab;

    /// <summary>
    /// Tile that first instantiated this medium prefab; when it is set, Init copies its derived
    /// values instead of measuring again.
    /// </summary>
    InventoryItem template;
    [NonSerialized] public RectTransform rectTransform;
    /// <summary>
    /// When both medium and gamePath are set the tile previews a game; medium alone with a prefab
    /// names a system.
    /// </summary>
    [NonSerialized] public string medium;
    [NonSerialized] public string gamePath;
    
    bool inited = false;
    bool visible = false;
    
    /// <summary>
    /// The preview values below are derived in Init, or copied from the template, and applied in
    /// Update whenever the panel size changes.
    /// </summary>
    Quaternion assetRotation = Quaternion.identity;
    bool isGameSystem = false;
    bool isScreen = false;
    private float assetScale = 1;
    private float scaleMultiplier = 1;
    Vector3 assetOffset = Vector3.zero;

    GameMedium gameMedium;
    InventoryScrollView owner;
    /// <summary>
    /// The stripped preview created in Init; tiles of the same prefab clone it when the pool is
    /// empty.
    /// </summary>
    GameObject templateAsset;
    
    /// <summary>
    /// True while a game tile has no configured preview; UpdateAsset sets one up the next time the
    /// tile becomes visible.
    /// </summary>
    bool shouldInitGame = false;
    bool selected = false;
    static Transform _inventoryPoolContainer;
    
    /// <summary>
    /// Created on first use, kept inactive and kept across scene loads, so pooled previews and
    /// fresh spawns parented here stay hidden.
    /// </summary>
    static Transform InventoryPoolContainer
    {
        get
        {
            if (_inventoryPoolContainer == null)
            {
                _inventoryPoolContainer = new GameObject("UIInventoryPool").transform;
                _inventoryPoolContainer.gameObject.SetActive(false);
                DontDestroyOnLoad(_inventoryPoolContainer.gameObject);
            }
            return _inventoryPoolContainer;
        }
    }

    /// <summary>
    /// Keyed by medium prefab; holds the tile whose measured values are reused.
    /// </summary>
    public static Dictionary<GameObject, InventoryItem> mediumTemplates = new Dictionary<GameObject, InventoryItem>();
    /// <summary>
    /// Previews returned by hidden game tiles, one queue per medium prefab.
    /// </summary>
    public static Dictionary<GameObject, Queue<GameObject>> mediaPool = new Dictionary<GameObject, Queue<GameObject>>();

    /// <summary>
    /// Components removed from a preview, including subclasses. Types are processed in this order,
    /// so Joint goes before Rigidbody, which a Unity Joint requires.
    /// </summary>
    public static Type[] types =
    {
        typeof(ObiRigidbody),
        typeof(ObiCollider),
        typeof(HandGrabbable),
        typeof(GameSystemSFX),
        typeof(GameSystemState),
        typeof(SystemProceduralAnimator),
        typeof(GameSystem),
        typeof(ScreenController),
        typeof(FingerGesture),
        typeof(Socket),
        typeof(Cable),
        typeof(Joint),
        typeof(Collider),
        typeof(Rigidbody),
        typeof(Selectable),
        typeof(CompoundObject),
		typeof(Phone),
        typeof(Flashlight),
        typeof(Candle),
        typeof(FlexNetworkTransform),
        typeof(NetworkAnimator),
        typeof(NetworkIdentity)
    };

    /// <summary>
    /// Scratch lists shared by all tiles; GetComponentsInChildren clears and refills them on each
    /// call.
    /// </summary>
    static List<Component> childrenComponents = new List<Component>(32);
    static List<CableSocket> cableSockets = new List<CableSocket>();
    static List<Renderer> renderers = new List<Renderer>();

    /// <summary>
    /// Runs once per tile. The tile stays inactive during setup and is reactivated at the end; a
    /// plain tile without a prefab returns early, already active.
    /// </summary>
    public void Init()
    {
        if (inited) return;
        if (asset != null)
        {
            Destroy(asset);
        }
        rectTransform = GetComponent<RectTransform>();
        owner = gameObject.FindComponentInParents<InventoryScrollView>(false);
        gameObject.SetActive(false);
        if (!string.IsNullOrEmpty(medium) && !string.IsNullOrEmpty(gamePath))
        {
            prefab = MediumDatabase.FindMedium(medium).Prefab;
            
            // A hit means another tile already measured this prefab, so this tile takes its values
            // and gets its preview later from the pool or the template.
            mediumTemplates.TryGetValue(prefab, out template);
            if (template)
            {
                prefab = template.prefab;
                isGameSystem = template.isGameSystem;
                isScreen = template.isScreen;
                scaleMultiplier = template.scaleMultiplier;
                assetRotation = template.assetRotation;
                assetScale = template.assetScale;
                assetOffset = template.assetOffset;
            }
            else
            {
                prefab = MediumDatabase.FindMedium(medium).Prefab;
                asset = Instantiate(prefab, itemPanel);
                
                // The first tile for a prefab instantiates its own preview and registers as the
                // template.
                if (mediumTemplates.ContainsKey(prefab)) mediumTemplates[prefab] = this;
                else mediumTemplates.Add(prefab, this);
            }

            // Makes sure the pool queue exists, because UpdateAsset indexes mediaPool[prefab]
            // directly.
            if (!mediaPool.ContainsKey(prefab))
            {
                mediaPool.Add(prefab, new Queue<GameObject>());
            }
            
            // A game preview is not made here; UpdateAsset creates it when the tile first becomes
            // visible.
            shouldInitGame = true;
        }
        else
        {
            if (prefab == null)
            {
                gameObject.SetActive(true);
                inited = true;
                return;
            }
            // Non-game tiles get their own instance; a GenericSystem preview takes the medium name
            // as its title.
            asset = Instantiate(prefab, itemPanel);
            if (!string.IsNullOrEmpty(medium))
            {
                GenericSystem genericSystem = asset.GetComponent<GenericSystem>();
                if (genericSystem != null)
                {
                    genericSystem.title = medium;
                }
            }
        }
        
        // Measurement runs for every non-game tile and for the first game tile of each prefab.
        if (template == null)
        {
            if (asset.GetComponent<GameSystem>())
            {
                isGameSystem = true;
            }
            if (asset.GetComponent<ScreenController>())
            {
                isScreen = true;
            }
            Selectable selectable = asset.GetComponent<Selectable>();
            if (selectable)
            {
                assetRotation = Quaternion.Euler(selectable.UIRotation);
            }
            asset.GetComponent<ScreenController>()?.SetupScreenMaterial();
            
            // Removes each listed component from the whole preview hierarchy, including inactive
            // children.
            asset.GetComponentsInChildren(true, childrenComponents);
            foreach (var type in types)
            {
                foreach (Component childComp in childrenComponents)
                {
                    Type childType = childComp.GetType();
                    if (childType == type || childType.IsSubclassOf(type))
                    {
                        DestroyImmediate(childComp);
                    }
                }
            }

            // Cable sockets hide their plug object and are then removed.
            asset.GetComponentsInChildren(true, cableSockets);
            foreach (var cableSocket in cableSockets)
            {
                if (cableSocket.plugObject != null)
                {
                    cableSocket.plugObject.SetActive(false);
                }
                DestroyImmediate(cableSocket);
            }
            
            // Inverts the object's UI rotation and turns it 180 degrees about Y; a UIRotation of
            // zero gives a rotation of (0, 180, 0).
            assetRotation = Quaternion.Euler(0, 180, 0) * Quaternion.Inverse(assetRotation);
            if (isGameSystem && !isScreen)
            {
                // Systems that are not screens get an extra tilt of -24 about X and -10 about Y.
                assetRotation = Quaternion.Euler(-24, -10, 0) * assetRotation;
            }
            if (isGameSystem && !string.IsNullOrEmpty(medium))
            {
                title.SetText(medium);
            }
            else if (!gameMedium)
            {
                title.SetText(prefab.name.Replace('_',' '));
            }
            
            // Normalises the prefab's largest scale axis to 1: a localScale of (2, 0.5, 1) gives a
            // multiplier of 0.5 and a preview scale of (1, 0.25, 0.5). The .001 floor avoids
            // dividing by zero.
            scaleMultiplier = 1f / Mathf.Max(prefab.transform.localScale.x, prefab.transform.localScale.y,
                prefab.transform.localScale.z, .001f);
            // Detached from the panel so the bounds are measured in world space without the UI's
            // scale; the position itself is only a place to measure.
            asset.transform.parent = null;
            asset.transform.position = Vector3.one * 100;
            asset.transform.rotation = assetRotation;
            asset.transform.localScale = prefab.transform.localScale * scaleMultiplier;
            var bounds = Utils.GetRendererBounds(asset);
            // Only width and height count, because depth points into the panel.
            var diameter = Mathf.Max(bounds.size.x, bounds.size.y, .001f);
            
            // Maps the diameter to 90 units. A diameter of 0.3 gives 300, and in Update a 100-unit
            // panel gives a scale of 300, so the object spans 90, or 90% of the panel's smaller
            // side.
            assetScale = 1 / diameter * 90;
            // Offset from the pivot to the bounds centre; Update scales it so the preview stays
            // centred.
            assetOffset = asset.transform.position - bounds.center;
            
            asset.transform.SetParent(itemPanel);

            asset.GetComponentsInChildren(true, renderers);
            foreach (var renderer in renderers)
            {
                renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
        }

        // Only a tile that built its own preview has a non-null asset here, so only those tiles
        // provide a clone source.
        templateAsset = asset;
        gameObject.SetActive(true);
        inited = true;
    }

    void Start()
    {
        // Init on 2 frame as the script is activated on 1 frame. Used for medium inventory menu items.
        if (!inited)
        {
            Init();
        }
    }

    /// <summary>
    /// Marks the tile hidden, so a game tile hands its preview back to the pool.
    /// </summary>
    void OnDisable()
    {
        visible = false;
        UpdateAsset();
    }

    void Update()
    {
        // Visible only while the owning scroll view is active and the container is shown;
        // SetContainerSize hides the container when it is tiny.
        var showing = owner.gameObject.activeSelf && container.gameObject.activeSelf;
        if (visible != showing)
        {
            visible = showing;
            UpdateAsset();
        }

        if (visible)
        {
            // Relayout happens only when the size changes. UpdateAsset resets lastRectSize so that
            // a newly attached preview is placed too.
            if (lastRectSize != container.rect.size)
            {
                lastRectSize = container.rect.size;
                titleTrail.localScale = new Vector3(titlePanel.rect.size.x, titlePanel.rect.size.y,
                    100);
                itemTrail.localScale = new Vector3(itemPanel.rect.size.x, itemPanel.rect.size.y,
                    100);
                
                // One hundredth of the panel's smaller side; multiplied by assetScale this fits
                // the preview to 90% of that side.
                float scaleDiameter = Mathf.Min(itemPanel.rect.size.x, itemPanel.rect.size.y) / 100; 
                float scale = scaleDiameter * assetScale;
                // A plain tile without a prefab has no asset to place.
                if (asset)
                {
                    asset.transform.localScale = prefab.transform.localScale * scaleMultiplier * scale;
                    
                    asset.transform.localRotation = assetRotation;
                    // The centring offset is scaled together with the object, and the preview is
                    // pushed 25 units along local Z.
                    asset.transform.localPosition = assetOffset * scale + new Vector3(0,0,25);
                }
            }
        }

        bool wasSelected = selected;
        // The triangle label updates only on the frame the selection changes.
        selected = visible && VRInputModule.Selected == button.gameObject;
        if (selected != wasSelected)
        {
            if (selected)
            {
                int polycount = asset && asset.GetComponent(out UGCInfo ugcInfo) ? ugcInfo.polycount : 0;
                if (polycount > 0)
                {
                    var gameMedium = asset.GetComponent<GameMedium>();
                    // The && terms bind before ||. Game media turn red above 4000 and orange above
                    // 2000 triangles; other objects turn red above 13000 and orange above 7000.
                    if (gameMedium && polycount > 4000 || !gameMedium && polycount > 13000)
                    {
                        trianglesText.color = new Color(1, .3f, .22f);
                    }
                    else if (gameMedium && polycount > 2000 || !gameMedium && polycount > 7000)
                    {
                        trianglesText.color = new Color(1, .65f, .35f);
                    }
                    else
                    {
                        trianglesText.color = Color.white;
                    }
                    string text = $"{polycount} Triangles";
                    // 1500 becomes "1.5K Triangles" and 2500000 becomes "2.5M Triangles"; exactly
                    // 1000 stays "1000 Triangles".
                    if (polycount > 1000000)
                    {
                        text = $"{polycount/1000000f:F1}M Triangles";
                    } else if (polycount > 1000)
                    {
                        text = $"{polycount/1000f:F1}K Triangles";
                    }
                    trianglesText.SetText(text);
                    trianglesText.transform.parent.gameObject.SetActive(true);
                }
                else
                {
                    trianglesText.transform.parent.gameObject.SetActive(false);
                }
            }
            else
            {
                trianglesText.transform.parent.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// (-1, -1) never equals a real rect size, so the first visible frame always runs the layout.
    /// </summary>
    private Vector2 lastRectSize = new Vector2(-1, -1);
    
    /// <summary>
    /// Only game tiles swap previews; other tiles keep their asset for the tile's lifetime.
    /// </summary>
    void UpdateAsset()
    {
        if (!string.IsNullOrEmpty(gamePath))
        {
            if (visible && shouldInitGame)
            {
                shouldInitGame = false;
                
                // A pooled preview is preferred; otherwise the template's stripped asset (the
                // template tile's own, once another tile took it from the pool) is cloned.
                if (mediaPool[prefab].Count > 0)
                {
                    asset = mediaPool[prefab].Dequeue();
                    asset.transform.SetParent(itemPanel);
                }
                else if (template || !asset)
                {
                    asset = Instantiate(template ? template.templateAsset : templateAsset, itemPanel);
                }
                // Forces Update to scale and place the newly attached preview.
                lastRectSize = new Vector2(-1, -1);
                
                gameMedium = asset.GetComponent<GameMedium>();
                gameMedium.SetupInventoryGame(gamePath, delayLabel);
                title.SetText(gameMedium.game.name);
                asset.GetComponent<GenericMedia>()?.ResetLabel();
            }
            else if (!visible && asset)
            {
                asset.GetComponent<GameMedium>()?.ResetLabel();
                mediaPool[prefab].Enqueue(asset);
                asset.transform.parent = InventoryPoolContainer;
                asset = null;
                shouldInitGame = true;
            }
        }
    }
    
    private float containerSize = 1;
    
    /// <summary>
    /// Scales the container uniformly; a size of 0.02 hides it and 0.5 shows it again, but only
    /// once Init has run.
    /// </summary>
    public void SetContainerSize(float size)
    {
        if (containerSize != size)
        {
            container.localScale = Vector3.one * size;
            
            // Hide containers that are very small...
            if (inited && size < SIZE_THRESHOLD && container.gameObject.activeSelf)
            {
                container.gameObject.SetActive(false);
            }
            // Show containers that are normal size...
            else if (inited && size > SIZE_THRESHOLD && !container.gameObject.activeSelf)
            {
                container.gameObject.SetActive(true);
            }
            
            containerSize = size;
        }
    }

    public void GrabInstance(bool handGrab = true)
    {
        // A client-only player asks the server to spawn the object, sending the preview's pose and
        // scale. The hand index is -1 when the grab is not made with a hand.
        if (NetworkPlayer.IsClientOnly)
        {
            var networkIdentity = prefab.GetComponent<NetworkIdentity>();
            string path = gameMedium?.path;
            gameMedium?.RefreshLabel();
            // For a GenericSystem prefab the medium name is sent in place of the game path.
            if (!string.IsNullOrEmpty(medium) && prefab.GetComponent<GenericSystem>())
            {
                path = medium;
            }
            NetworkSpawner.Instance.CmdClientInventorySpawn(networkIdentity.assetId,
                asset.transform.position,
                asset.transform.rotation,
                asset.transform.lossyScale,
                prefab.transform.localScale,
                assetOffset,
                path,
                handGrab ? (int)HandPointer.LastTriggeredHand.handType : -1);
        }
        else
        {
            GameObject instance;
            if (gameMedium)
            {
                // Game tiles take their object from GamesManager by path; other tiles instantiate
                // the prefab under the hidden pool container.
                instance = GamesManager.GetMedium(gameMedium.path).gameObject;
            }
            else
            {
                instance = Instantiate(prefab, InventoryPoolContainer);
            }
            if (instance.GetComponent(out CompoundObject compoundObject))
            {
                compoundObject.prefab = prefab;
                compoundObject.replaceMode = CompoundObject.ReplaceMode.OnRelease;
            }

            if (!string.IsNullOrEmpty(medium) && instance.GetComponent<GenericSystem>() && instance.GetComponent(out GameSystem gameSystem))
            {
                gameSystem.systemName = medium;
            }
            
            // The new object starts exactly where the preview is shown.
            instance.transform.SetParent(null);
            instance.transform.position = asset.transform.position;
            instance.transform.rotation = asset.transform.rotation;
            
            if (handGrab)
            {
                HandGrabber.OffsetInventoryItem(instance);
                HandGrabber.InventoryGrab((int)HandPointer.LastTriggeredHand.handType, instance, asset.transform.lossyScale, instance.transform.localScale, assetOffset);
            }
            else
            {
                ObjectGrabber.Instance.Grab(false, true, instance);
                // If the preview is drawn at less than 90% of the object's own Z scale, for
                // example 0.05 against 1, an InventoryGrabScaler is added and given the preview's
                // scale.
                if (asset.transform.lossyScale.z / instance.transform.localScale.z < .9f)
                {
                    instance.AddComponent<InventoryGrabScaler>().FromScale = asset.transform.lossyScale;
                }
            }

            // Spawning happens after positioning, so the object appears on clients at the
            // preview's pose.
            NetworkServer.Spawn(instance);
        }
    }
}
