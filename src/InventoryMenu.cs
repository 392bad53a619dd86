/*
 * Builds the category menu: three fixed buttons for Objects, Screens and Systems, followed by one
 * Games button per scanned medium, each paired with a scroll view. The menu is rebuilt in OnEnable
 * only after ReloadInventory raises the static flag, and only if the sorted list of scanned media
 * has changed. The Selected setter hides the previous button's scroll view and shows the new one.
 * Game scroll views are created up front and kept inactive; the other categories create theirs on
 * first selection.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

public class InventoryMenu : MonoBehaviour
{
    public GameObject menuButtonPrefab;
    public GameObject inventoryScrollViewPrefab;
    
    public RectTransform content;
    public RectTransform targetContainer;

    private List<InventoryMenuButton> menuButtonList;

    private InventoryMenuButton _selected;
    /// <summary>
    /// Static, so one ReloadInventory call applies to every menu; starts true so the first enable
    /// builds the menu.
    /// </summary>
    static bool reloadInventory = true;
    List<string> previousMedia;

    /// <summary>
    /// Assigning the same button again does nothing; otherwise the previous button is hidden and
    /// deselected before the new one is shown.
    /// </summary>
    public InventoryMenuButton Selected
    {
        get => _selected;
        set
        {
            if (_selected != value)
            {
                if (_selected != null)
                {
                    HideInventory(_selected);
                    _selected.SetSelected(false);
                }

                _selected = value;
                
                if (_selected != null)
                {
                    _selected.SetSelected(true);
                    ShowInventory(_selected);
                }
            }
        }
    }

    public InventoryMenu()
    {
        menuButtonList = new List<InventoryMenuButton>();
        previousMedia = new List<string>(){ "Empty" };
    }

    void Awake()
    {
        // Hides the scroll view already present in the target container.
        targetContainer.GetComponentInChildren<InventoryScrollView>().gameObject.SetActive(false);
    }

    void OnEnable()
    {
        if (!reloadInventory)
        {
            return;
        }
        // The flag is cleared before comparing, so a scan with no changes still uses up the reload
        // request.
        reloadInventory = false;

        var scannedMedia = GamesManager.FindScannedMedia().OrderBy(item => item).ToList();
        
        if (previousMedia.ListEquals(scannedMedia)) return;
        previousMedia = scannedMedia;

        // Destroyed immediately so the old buttons and views are gone before new ones are added
        // under the same parent.
        foreach (var previousButton in GetComponentsInChildren<InventoryMenuButton>())
        {
            DestroyImmediate(previousButton.inventoryScrollView?.gameObject);
            DestroyImmediate(previousButton.gameObject);
        }

        menuButtonList.Clear();
        // This order fixes the button indices: 0 is Objects, 1 is Screens, 2 is Systems, followed
        // by the media.
        var itemTypes = new[]{InventoryScrollView.ItemType.Objects, InventoryScrollView.ItemType.Screens, InventoryScrollView.ItemType.Systems};
        foreach (var itemType in itemTypes)
        {
            var menuButton = Instantiate(menuButtonPrefab, content).GetComponent<InventoryMenuButton>();
            menuButton.title.SetText(itemType.ToString());
            menuButton.itemType = itemType;
            menuButton.owner = this;
            menuButtonList.Add(menuButton);
        }

        foreach (var medium in scannedMedia)
        {
            var menuButton = Instantiate(menuButtonPrefab, content).GetComponent<InventoryMenuButton>();
            menuButton.title.SetText(medium);
            menuButton.itemType = InventoryScrollView.ItemType.Games;
            menuButton.medium = medium;
            menuButton.owner = this;
            menuButtonList.Add(menuButton);
            
            // Game scroll views are created right away, named after the medium, and left inactive
            // until their button is selected.
            var scrollView = Instantiate(inventoryScrollViewPrefab, targetContainer).GetComponent<InventoryScrollView>();
            scrollView.name = medium;
            scrollView.itemType = InventoryScrollView.ItemType.Games;
            scrollView.medium = medium;
            menuButton.inventoryScrollView = scrollView;
            scrollView.gameObject.SetActive(false);
        }
        StartCoroutine(AutoSelectFirst());
    }

    IEnumerator AutoSelectFirst()
    {
        // When the inventory menu is first activated, VRInputModule doesn't register the InventoryMenu child UI elements because it's done with an OnEnable.
        // So we wait a frame before we select the first InventoryMenuButton.
        yield return null;
        // Index 2 is the Systems button, following the itemTypes order above.
        Selected = menuButtonList[2];
    }

    void HideInventory(InventoryMenuButton selected)
    {
        if (selected.inventoryScrollView != null)
        {
            selected.inventoryScrollView.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Non-game categories get their scroll view the first time they are selected; after that it is
    /// only reactivated.
    /// </summary>
    void ShowInventory(InventoryMenuButton selected)
    {
        if (selected.inventoryScrollView != null)
        {
            // Inventory scrollView exists, just show it...
            selected.inventoryScrollView.gameObject.SetActive(true);
        }
        else
        {
            // Create new instance, it's not an existing game medium instance...
            var scrollView = Instantiate(inventoryScrollViewPrefab, targetContainer).GetComponent<InventoryScrollView>();
            scrollView.name = selected.title.text;
            scrollView.itemType = selected.itemType;
            scrollView.medium = selected.medium;
            selected.inventoryScrollView = scrollView;
        }
    }

    public static void ReloadInventory()
    {
        reloadInventory = true;
    }
}
