/*
 * Fills a grid with InventoryItem tiles for one category, a few per frame, and animates and culls
 * them as the grid scrolls. The fill runs as a coroutine on PlayerVRSetup.Instance, so it checks
 * whether this view still exists. LateUpdate turns the scroll offset into a window of item
 * indices, shrinking tiles near the viewport edges and hiding tiles outside the window. Update
 * turns a grab press on a selected tile into GrabInstance. Games lists flagged by
 * RepopulateAllGames are rebuilt on their next enable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.UI;

public class InventoryScrollView : MonoBehaviour
{
    public enum ItemType
    {
        Objects,
        Screens,
        Systems,
        Games
    }

    [NonSerialized] public ItemType itemType;
    [NonSerialized] public string medium;
    

    public GameObject InventoryItemPrefab;
    public RectTransform viewport;
    public RectTransform content;
    
    readonly Vector2 PIVOT_TOP = new Vector2(.5f,1);
    readonly Vector2 PIVOT_BOTTOM = new Vector2(.5f,0);
    
    List<InventoryItem> inventoryItemList = new List<InventoryItem>();
    bool inited = false;

    float itemHeight;
    float itemPaddedHeight;
    
    /// <summary>
    /// -1 forces LateUpdate to lay out again; each added tile resets it.
    /// </summary>
    float lastScrollPos = -1;
    bool handGrabNextFrame = false;
    bool delayLabels = false;
    bool instantPopulate;

    /// <summary>
    /// Cached wait of 65 ms in real time, so it ignores the time scale, between batches of four
    /// tiles.
    /// </summary>
    WaitForSecondsRealtime populateItemsWait = new WaitForSecondsRealtime(.065f);
    
    /// <summary>
    /// Grid metrics are read even when OnEnable has already started a fill; OnEnable runs first and
    /// sets inited.
    /// </summary>
    void Start()
    {
        var contentGrid = content.GetComponent<GridLayoutGroup>();
        itemHeight = contentGrid.cellSize.y;
        itemPaddedHeight = contentGrid.cellSize.y + contentGrid.spacing.y;

        if (inited) return;
        inited = true;
        // Runs on another object so the fill is not stopped when this view is deactivated.
        PlayerVRSetup.Instance.StartCoroutine(PopulateItems());
    }
    
    void OnEnable()
    {
        // Only a Games view flagged by RepopulateAllGames clears its tiles and fills them again.
        if (!shouldRepopulateGames) return;
        
        inited = true;
        shouldRepopulateGames = false;
        for (int i = inventoryItemList.Count-1; i >= 0; i--)
        {
            Destroy(inventoryItemList[i].gameObject);
        }
        inventoryItemList.Clear();
        PlayerVRSetup.Instance.StartCoroutine(PopulateItems());
    }

    bool shouldRepopulateGames = false;
    /// <summary>
    /// Flags every Games view, including inactive ones, and only when sorting by match is on.
    /// </summary>
    public static void RepopulateAllGames()
    {
        if (!Settings.SortMatchingGames) return;
        foreach (var inventory in MainMenu.Instance.GetComponentsInChildren<InventoryScrollView>(true))
        {
            if (inventory.itemType == ItemType.Games)
            {
                inventory.shouldRepopulateGames = true;
            }
        }
    }

    System.Collections.IEnumerator PopulateItems()
    {
        List<GameObject> wantedList = null;
        if (itemType == ItemType.Objects)
        {
            wantedList = InventoryDatabase.Instance.Objects;
        } else if (itemType == ItemType.Screens)
        {
            wantedList = InventoryDatabase.Instance.Screens;
        }

        int itemIndex = 0;
        if (wantedList != null)
        {
            foreach (var prefab in wantedList)
            {
                // A list that a menu rebuild destroyed is not filled further.
                if (this == null) yield break;
                var inventoryItem = Instantiate(InventoryItemPrefab, content).GetComponent<InventoryItem>();
                inventoryItem.prefab = prefab;
                inventoryItem.SetContainerSize(.01f);
                inventoryItemList.Add(inventoryItem);
                lastScrollPos = -1;
                // Yields after every fourth tile: tiles 4, 8, 12 and so on.
                if (++itemIndex % 4 == 0)
                {
                    yield return populateItemsWait;
                }
            }
        }

        itemIndex = 0;
        if (itemType == ItemType.Systems)
        {
            List<string> systemsFound = new List<string>();
            foreach (var mediumType in GamesManager.FindScannedMedia().OrderBy(item => item))
            {
                // Get all systems corresponding to medium.
                foreach (var systemData in SystemDatabase.FindCompatibleSystems(mediumType))
                {
                    if (this == null) yield break;
                    // Skip the system if we've already encountered it.
                    bool isGeneric = systemData.System == "Generic";
                    if (isGeneric || !systemsFound.Contains(systemData.name))
                    {
                        if (!isGeneric)
                        {
                            systemsFound.Add(systemData.name);
                        }
                        var inventoryItem = Instantiate(InventoryItemPrefab, content).GetComponent<InventoryItem>();
                        inventoryItem.prefab = systemData.Prefab;
                        // A generic system shows the medium type; any other system shows the part
                        // of its systemName before the first '|'.
                        inventoryItem.medium = isGeneric ? mediumType : systemData.Prefab.GetComponent<GameSystem>().systemName.Split('|')[0];
                        inventoryItem.SetContainerSize(.01f);
                        inventoryItemList.Add(inventoryItem);
                        lastScrollPos = -1;
                        if (++itemIndex % 4 == 0)
                        {
                            yield return populateItemsWait;
                        }
                    }
                }
            }
        }

        itemIndex = 0;
        if (itemType == ItemType.Games)
        {
            shouldRepopulateGames = false;
            var games = GamesManager.FindGamesOfMedium(medium);
            // In multiplayer with sorting on, games are ordered by CRC desync state and then by
            // name; otherwise by name only.
            var matchingGamesPriority =
                Settings.SortMatchingGames && !NetworkPlayer.SinglePlayer
                    ? games 
                        .OrderBy(game => GamesManager.GetCrcDesyncState(game.crc))
                        .ThenBy(game => game.name)
                    : games
                        .OrderBy(item => item.name);
            // Large lists skip the batch waits, and lists above the label threshold have their
            // tiles delay their labels.
            instantPopulate = games.Count() > Settings.InstantPopulateThreshold;
            delayLabels = games.Count() > Settings.LabelsDelayThreshold;
            foreach (var game in matchingGamesPriority)
            {
                // Stops filling a list that a menu rebuild destroyed, or a hidden list that has been
                // flagged again (OnEnable rebuilds that one).
                if (this == null || Settings.SortMatchingGames && shouldRepopulateGames && !content.gameObject.activeInHierarchy)
                {
                    break;
                }
                var inventoryGame = Instantiate(InventoryItemPrefab, content).GetComponent<InventoryItem>();
                inventoryGame.medium = medium;
                inventoryGame.gamePath = game.path;
                inventoryGame.delayLabel = delayLabels;
                inventoryGame.SetContainerSize(.01f);
                inventoryItemList.Add(inventoryGame);
                lastScrollPos = -1;
                if (!instantPopulate)
                {
                    if (++itemIndex % 4 == 0)
                    {
                        yield return populateItemsWait;
                    }
                }
            }
        }
    }

    void Update()
    {
        // Acts only when the selected UI element sits inside this view, on release of the grab
        // button or on a hand grab noted the frame before.
        if (VRInputModule.Selected && VRInputModule.Selected.transform.IsChildOf(transform))
        {
            if (MelreRa.InputManager.InputManager.GetButtonUp(MelreRa.InputManager.Button.GrabObject) || handGrabNextFrame)
            {
                var inventoryItem = VRInputModule.Selected.GetComponentInParent<InventoryItem>();
                if (inventoryItem)
                {
                    inventoryItem.GrabInstance(handGrabNextFrame);
                }
            }
        }
        // Read after the check above, so a hand grab-down is acted on in the following frame.
        handGrabNextFrame = HandPointer.GetPointingHandGrabDown();
    }

    void LateUpdate()
    {
        if (!content.gameObject.activeInHierarchy)
        {
            return;
        }

        // Truncated to three decimals, so tiny float changes do not trigger a relayout.
        var readAnchorY = (int)(content.anchoredPosition.y * 1000) / 1000f;
        if (lastScrollPos != readAnchorY)
        {
            // Half item is .5f rows
            float quarterIndex = (readAnchorY / itemPaddedHeight) * 4;
            float preY = quarterIndex - 8; // 2 item rows before
            float postY = quarterIndex + 12; // 3 item rows after
            for (int i = 0; i < inventoryItemList.Count; i++)
            {
                var inventoryItem = inventoryItemList[i];
                // A tile whose Init has not run yet has no rectTransform. The pass stops without
                // storing the scroll position, so it runs again next frame.
                if (inventoryItem.rectTransform == null) return;
                if (i < preY || i > postY)
                {
                    inventoryItem.SetContainerSize(0);
                }
                else
                {
                    // Distance from the top of the viewport down to the tile's top edge.
                    float animPos = -readAnchorY - inventoryItem.rectTransform.anchoredPosition.y;
                    var animFactor = 1f;
                    if (animPos < viewport.rect.height / 2)
                    {
                        if (inventoryItem.container.pivot != PIVOT_BOTTOM)
                        {
                            inventoryItem.container.pivot = PIVOT_BOTTOM;
                        }
                        animPos += itemHeight*.5f;
                        // In the upper half the tile scales from its bottom edge. With an
                        // itemHeight of 80 and a padded height of 100, an animPos of 50 gives
                        // 90/100 = 0.9, and an animPos of -40 or less gives 0.
                        animFactor = Mathf.Clamp01(animPos / itemPaddedHeight);
                    }
                    else
                    {
                        if (inventoryItem.container.pivot != PIVOT_TOP)
                        {
                            inventoryItem.container.pivot = PIVOT_TOP;
                        }
                        // In the lower half the distance is measured from the bottom of the
                        // viewport and the tile scales from its top edge.
                        animPos = viewport.rect.height - animPos + itemHeight * .5f;
                        animFactor = Mathf.Clamp01(animPos / itemPaddedHeight);
                    }

                    var anchoredPosition = inventoryItem.rectTransform.anchoredPosition3D;
                    // Shrinking tiles are pushed back along Z: a factor of 0.5 gives 15 and a
                    // factor of 0 gives 60.
                    anchoredPosition.z = (1-animFactor)*(1-animFactor)*60;
                    inventoryItem.rectTransform.anchoredPosition3D = anchoredPosition;
                    
                    inventoryItem.SetContainerSize(animFactor);
                }
            }
            lastScrollPos = readAnchorY;
        }
    }
}
