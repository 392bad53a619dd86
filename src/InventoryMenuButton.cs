/*
 * One menu entry: clicking it makes it the owning menu's Selected button, and SetSelected swaps
 * the button's colour block and toggles the right arrow.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InventoryMenuButton : MonoBehaviour
{
    public TextMeshProUGUI title;
    [SerializeField] Button button;
    [SerializeField] Color selectedColor;
    [SerializeField] GameObject leftArrow;
    [SerializeField] GameObject rightArrow;

    ColorBlock originalColorBlock;
    ColorBlock selectedColorBlock;
    Color normalColor;

    [System.NonSerialized] public InventoryMenu owner;
    [System.NonSerialized] public InventoryScrollView inventoryScrollView;
    
    [System.NonSerialized] public InventoryScrollView.ItemType itemType;
    [System.NonSerialized] public string medium;

    void Awake()
    {
        // Both colour blocks are captured in Awake, so SetSelected can swap them on every call
        // afterwards.
        originalColorBlock = button.colors;
        selectedColorBlock = button.colors;
        selectedColorBlock.normalColor = selectedColor;
        selectedColorBlock.highlightedColor = selectedColor;
    }

    public void Clicked()
    {
        owner.Selected = this;
    }

    public void SetSelected(bool selected)
    {
        button.colors = selected ? selectedColorBlock : originalColorBlock;
        rightArrow.SetActive(selected);
    }
}
