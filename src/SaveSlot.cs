/*
 * Drives one row of the save list. The row's sibling index is its slot number, and index 0 is
 * shown as the Default Room. Entering a row with the pointer opens its buttons, and a shared
 * static field collapses the row that had the pointer before. The buttons open confirm dialogs
 * whose actions save, load, clear or create a room through LevelSerializer, GameManager and
 * Settings. RefreshSlot keeps the title, colour and buttons in step with Settings.AutoLoadLevel
 * and with whether the slot holds data, and LateUpdate scrolls the auto-load row into view after
 * it is enabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SaveSlot : MonoBehaviour
{
    [SerializeField]
    private Text title;

    [SerializeField]
    private Image panelImage;

    [SerializeField]
    private RawImage thumbnail;

    [SerializeField]
    private RectTransform buttonsPanel;

    [SerializeField]
    private Button saveButton;

    [SerializeField]
    private Button loadButton;

    [SerializeField]
    private Button clearButton;

    [SerializeField]
    private Button newButton;

    [SerializeField]
    private RectTransform saveDialog;

    [SerializeField]
    private RectTransform loadDialog;

    [SerializeField]
    private RectTransform clearDialog;

    [SerializeField]
    private RectTransform newDialog;

    [SerializeField]
    private Dropdown newSpawnGames;

    [SerializeField]
    private Toggle newSpawnObjects;

    [SerializeField]
    private Image flash;

    [SerializeField]
    private AudioSource flashAudio;

    [SerializeField]
    private Color highlightColor;

    [SerializeField]
    private Color autoLoadColor;

    private bool IsAutoLoading
    {
        get { return Settings.AutoLoadLevel == slotIndex; }
    }

    private int prevAutoLoadLevel = -1;
    private RectTransform rectTransform;
    private ScrollRect scrollRect;
    private int slotIndex;
    private Color defaultColor;
    private bool shouldRecenter;
    /// <summary>
    /// Shared across rows, so only the first recenter of any slot forces a canvas update.
    /// </summary>
    private static bool firstRecenter = true;

    /// <summary>
    /// The row that last had the pointer; entering another row collapses this one.
    /// </summary>
    private static SaveSlot previousPointed;

    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        scrollRect = GetComponentInParent<ScrollRect>();

        // Pointer entry is routed to OnPointerEnter through an event listener, and rows start with
        // their buttons hidden.
        gameObject.AddListener(EventTriggerType.PointerEnter, data => OnPointerEnter((PointerEventData)data));
        buttonsPanel.gameObject.SetActive(false);

        slotIndex = transform.GetSiblingIndex();
        defaultColor = panelImage.color;

        RefreshSlot();

        // Only numbered slots show a stored thumbnail; Save likewise hides it for slot 0.
        if (slotIndex > 0)
        {
            ShowThumbnail(true);
        }
    }

    private void LateUpdate()
    {
        // Another row's Save, Load, Clear or New can change the auto-load slot, so each row
        // re-checks every frame.
        if (Settings.AutoLoadLevel != prevAutoLoadLevel)
        {
            RefreshSlot();
        }

        if (shouldRecenter)
        {
            if (firstRecenter)
            {
                firstRecenter = false;
                // Forcing a canvas update first makes the rects read below reflect the built
                // layout.
                Canvas.ForceUpdateCanvases();
            }

            float top = rectTransform.rect.yMin - rectTransform.anchoredPosition.y - scrollRect.content.anchoredPosition.y;
            float bottom = rectTransform.rect.yMax - rectTransform.anchoredPosition.y - scrollRect.content.anchoredPosition.y;

            // A negative top shifts the content by top; otherwise any excess of bottom over the
            // viewport height is added, so bottom 350 in a viewport 300 tall raises
            // content.anchoredPosition.y by 50.
            if (top < 0)
            {
                scrollRect.content.anchoredPosition += new Vector2(0, top);
            }
            else if (bottom > scrollRect.viewport.rect.height)
            {
                scrollRect.content.anchoredPosition += new Vector2(0, bottom - scrollRect.viewport.rect.height);
            }

            shouldRecenter = false;
        }
    }

    private void RefreshSlot(bool? enabled = null)
    {
        prevAutoLoadLevel = Settings.AutoLoadLevel;
        
        if (slotIndex > 0)
        {
            // The enabled argument skips the serializer query when the caller already knows the
            // answer: Save passes true and Clear passes false. Slot 0 has no load, clear or new
            // buttons to set.
            bool result = enabled ?? LevelSerializer.SlotHasData(slotIndex);
            loadButton.GetComponent<InteractableUIController>().SetInteractable(result);
            clearButton.gameObject.SetActive(result);
            newButton.gameObject.SetActive(!result);
        }

        title.text = (slotIndex > 0 ? "Slot " + slotIndex : "Default Room") + (IsAutoLoading ? " (Auto-load)" : "");
        // The highlight colour wins over the auto-load colour, which wins over the default.
        panelImage.color = buttonsPanel.gameObject.activeSelf ? highlightColor : IsAutoLoading ? autoLoadColor : defaultColor;
    }

    public void SaveDialog()
    {
        saveDialog.gameObject.SetActive(true);
    }

    public void LoadDialog()
    {
        if (Mirror.NetworkServer.active)
        {
            loadDialog.gameObject.SetActive(true);
        }
    }

    public void ClearDialog()
    {
        clearDialog.gameObject.SetActive(true);
    }

    public void NewDialog()
    {
        if (Mirror.NetworkServer.active)
        {
            // NewSlotSettings packs the dropdown index in its ones digit and the objects toggle in
            // its tens digit, so 13 selects option 3 with objects on.
            newSpawnGames.value = Settings.NewSlotSettings % 10;
            newSpawnObjects.isOn = (Settings.NewSlotSettings / 10) % 10 == 1;
            newDialog.gameObject.SetActive(true);
        }
    }

    public void CancelDialog(bool delay = false)
    {
        // A delayed cancel waits 0.5 s and closes the dialogs only if the row is no longer
        // highlighted, so bringing the pointer back in time keeps them open.
        if (delay)
        {
            StopAllCoroutines();
            StartCoroutine(CancelDialogCoroutine());
            return;
        }

        if (newDialog.gameObject.activeSelf)
        {
            foreach (DropdownVR dvr in GetComponentsInChildren<DropdownVR>())
            {
                dvr.Cancel();
            }
        }

        saveDialog.gameObject.SetActive(false);
        loadDialog.gameObject.SetActive(false);
        clearDialog.gameObject.SetActive(false);
        newDialog.gameObject.SetActive(false);
        flash.enabled = false;
    }

    private IEnumerator CancelDialogCoroutine()
    {
        yield return new WaitForSeconds(0.5f);

        if (!buttonsPanel.gameObject.activeSelf)
        {
            CancelDialog();
        }
    }

    public void Save()
    {
        CancelDialog();

        flash.enabled = true;
        flash.canvasRenderer.SetAlpha(1.0f);
        // The flash starts opaque and fades out over 0.5 s, ignoring the time scale.
        flash.CrossFadeAlpha(0.0f, 0.5f, true);

        if (flashAudio.isActiveAndEnabled)
        {
            flashAudio.Play();
        }

        // Saving also makes this slot the auto-load slot.
        Settings.AutoLoadLevel = slotIndex;
        LevelSerializer.Instance.Save(slotIndex);

        ShowThumbnail(slotIndex > 0);
        RefreshSlot(true);
    }

    public void Load()
    {
        CancelDialog();

        if (!Mirror.NetworkServer.active)
        {
            return;
        }

        // The slot becomes the auto-load slot before GameManager reloads the level.
        Settings.AutoLoadLevel = slotIndex;
        GameManager.ReloadLevel(true);
    }

    public void Clear()
    {
        CancelDialog();

        // Clearing the auto-load slot moves auto-load back to slot 0.
        if (IsAutoLoading)
        {
            Settings.AutoLoadLevel = 0;
        }

        LevelSerializer.Instance.Clear(slotIndex);
        LevelSerializer.thumbnails[slotIndex] = null;
        ShowThumbnail(false);
        RefreshSlot(false);
    }

    public void New()
    {
        CancelDialog();

        if (!Mirror.NetworkServer.active)
        {
            return;
        }

        // These settings apply only to the reload. After 0.75 s they are restored and the fresh
        // room is saved into this slot, through the serializer, as the reload has destroyed this
        // row; the slot becomes the auto-load slot, as Save makes it.
        int slot = slotIndex;
        int backupSeason = Settings.Season;
        int backupSpawnGames = Settings.StartSpawn;
        bool backupSpawnObjects = Settings.StartSpawnObjects;

        Settings.Season = SeasonManager.SavedSeason;
        Settings.StartSpawn = newSpawnGames.value;
        Settings.StartSpawnObjects = newSpawnObjects.isOn;
        // AutoLoadLevel is set to 0, the Default Room, for the reload, in the same way Load sets
        // its own slot before reloading.
        Settings.AutoLoadLevel = 0;
        GameManager.ReloadLevel(true);

        CoroutineManager.Instance.Invoke(() =>
        {
            Settings.Season = backupSeason;
            Settings.StartSpawn = backupSpawnGames;
            Settings.StartSpawnObjects = backupSpawnObjects;
            Settings.AutoLoadLevel = slot;
            LevelSerializer.Instance.Save(slot);
        }, 0.75f);
    }

    public void UpdateNewSlowSettings()
    {
        if (newDialog.gameObject.activeSelf)
        {
            // This is the inverse of the packing read in NewDialog: option 2 with objects on
            // stores 2 + 10 = 12.
            Settings.NewSlotSettings = newSpawnGames.value + (newSpawnObjects.isOn ? 1 : 0) * 10;
        }
    }

    public void ShowThumbnail(bool show)
    {
        // A missing cached texture hides the image even when show is true.
        if (show && LevelSerializer.thumbnails[slotIndex] != null)
        {
            thumbnail.texture = LevelSerializer.thumbnails[slotIndex];
            thumbnail.enabled = true;
        }
        else
        {
            thumbnail.enabled = false;
            thumbnail.texture = null;
        }
    }

    private void OnEnable()
    {
        if (IsAutoLoading)
        {
            shouldRecenter = true;
        }
    }

    private void OnDisable()
    {
        // Disabling closes the dialogs, collapses the row and forgets the pointed row, so no row
        // stays open when the menu is shown again.
        CancelDialog();
        SetHighlight(false);
        previousPointed = null;
    }

    private void SetHighlight(bool highlighted)
    {
        if (buttonsPanel.gameObject.activeSelf == highlighted)
        {
            return;
        }

        buttonsPanel.gameObject.SetActive(highlighted);
        panelImage.color = highlighted ? highlightColor : IsAutoLoading ? autoLoadColor : defaultColor;
    }

    public void OnPointerEnter(PointerEventData data)
    {
        SetHighlight(true);

        // The previous row drops its pending coroutines, starts a delayed cancel and collapses at
        // once, so its delayed check finds it collapsed and closes its dialogs.
        if (previousPointed != null && previousPointed != this)
        {
            previousPointed.StopAllCoroutines();
            previousPointed.CancelDialog(true);
            previousPointed.SetHighlight(false);
        }

        previousPointed = this;
    }
}
