/*
 * Makes a group of tab buttons act as a single-choice set: a static field tracks the selected tab,
 * and selecting one deselects the previous tab, restyles both and toggles each tab's two panels.
 * Both styles are captured in Awake from the button's own colors, so Awake must run before
 * SetSelected.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TabButton : MonoBehaviour
{

    /// <summary>
    /// Shared by every TabButton, so only one tab across the scene counts as selected.
    /// </summary>
    private static TabButton selectedTab;

    public bool isSelected;

    [SerializeField] private GameObject leftPanel;
    [SerializeField] private GameObject rightPanel;

    private Button button;
    private TextMeshProUGUI title;

    private ColorBlock selectedColorBlock;
    private ColorBlock disabledColorBlock;
    
    private Color selectedTextColor;
    private Color disabledTextColor;

    private void Awake()
    {
        button = GetComponent<Button>();
        title = GetComponentInChildren<TextMeshProUGUI>();
        if (isSelected)
        {
            selectedTab = this;
        }
        selectedColorBlock = button.colors;
        disabledColorBlock = button.colors;
        // The unselected look uses the button's disabled color as its normal color.
        disabledColorBlock.normalColor = button.colors.disabledColor;
        selectedTextColor = title.color;
        disabledTextColor = title.color;
        // Unselected titles keep their color but at 30% opacity.
        disabledTextColor.a = 0.3f;

        // Awake only applies styling; panels keep whatever active state they had in the scene.
        button.colors = isSelected ? selectedColorBlock : disabledColorBlock;
        title.color = isSelected ? selectedTextColor : disabledTextColor;

    }

    public void Clicked()
    {
        SetSelected(true);
    }

    public void SetSelected(bool selected)
    {
        // This early exit also ends the recursion when the previous tab is told to deselect below.
        if (isSelected == selected)
        {
            return;
        }

        if(selected)
        {
            if(selectedTab)
            {
                selectedTab.SetSelected(false);
            }
            selectedTab = this;
        }

        isSelected = selected;

        button.colors = selected ? selectedColorBlock : disabledColorBlock;
        title.color = selected ? selectedTextColor : disabledTextColor;

        leftPanel.SetActive(selected);
        rightPanel.SetActive(selected);
    }

}
