/*
 * Provides an on-screen keyboard for VR: VirtualKeyboard gathers its VirtualKey children and links
 * each to itself in Awake, or removes itself when VR is off. Each frame it watches the EventSystem
 * selection; selecting an object with InputFieldSelectable stores it in the static InputField and
 * shows the keys, while losing focus hides them after 0.2 seconds. Each key writes through that
 * static field, choosing by its label text to type a character, backspace, clear or toggle shift,
 * then plays a click and vibrates the active hand.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;
using System.Collections.Generic;

public class VirtualKey : MonoBehaviour, IPointerDownHandler, IPointerEnterHandler
{

    public TextMeshProUGUI label;

    /// <summary>
    /// Not serialized; it is assigned by VirtualKeyboard.Awake, so only keys under its container
    /// have it set.
    /// </summary>
    [System.NonSerialized]
    public VirtualKeyboard virtualKeyboard;

    public void OnPointerDown(PointerEventData eventData)
    {
        VirtualKeyboard.InputField.ActivateInputField();
        if (label == null)
        {
            return;
        }

        // Single-character labels are typed as they appear, so letter case comes from the label
        // text that ToggleCapslock rewrites.
        if (label.text.Length == 1)
        {
            VirtualKeyboard.InputField.InputText(label.text);
        }
        else if (label.text == "Backspace")
        {
            VirtualKeyboard.InputField.Backspace();
        }
        else if (label.text == "Clear")
        {
            VirtualKeyboard.InputField.text = string.Empty;
        }
        else if (label.text.ToLower() == "shift")
        {
            virtualKeyboard.ToggleCapslock();
        }

        // Labels that match none of the cases above still click and vibrate.
        virtualKeyboard.PlayClip(true);

        VibrationManager.VibrateActiveHand(0.3f, 50);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        virtualKeyboard.PlayClip(false);
        VibrationManager.VibrateActiveHand(0.05f, 7);
    }

}

public class VirtualKeyboard : MonoBehaviour
{
    public static InputFieldSelectable InputField;

    [SerializeField] private GameObject container;
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private AudioClip keyHover;
    [SerializeField] private AudioClip keyClick;

    private List<VirtualKey> virtualKeys;

    private bool isCapslockOn;
    /// <summary>
    /// Stays -1 until focus is first lost.
    /// </summary>
    private float lastUnfocusTime = -1;

    private GameObject lastSelectedObject;

    private void Awake()
    {
        if (PlayerVRSetup.VREnabled)
        {
            virtualKeys = new List<VirtualKey>(container.GetComponentsInChildren<VirtualKey>());
            foreach (VirtualKey virtualKey in virtualKeys)
            {
                virtualKey.virtualKeyboard = this;
            }

            container.SetActive(false);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void OnDisable()
    {
        if (container.activeSelf)
        {
            InputField = null;
            lastSelectedObject = null;

            // Clearing the selection keeps Update from showing the keyboard again for the old
            // field.
            EventSystem.current?.SetSelectedGameObject(null);

            container.SetActive(false);
        }
    }

    private void Update()
    {
        if (lastSelectedObject != EventSystem.current.currentSelectedGameObject)
        {
            lastSelectedObject = EventSystem.current.currentSelectedGameObject;
            InputField = lastSelectedObject?.GetComponent<InputFieldSelectable>();

            // Records when selection moved to something without an input field, which starts the
            // hide delay.
            if (!InputField)
            {
                lastUnfocusTime = Time.realtimeSinceStartup;
            }
        }
        if ((bool)InputField != container.activeSelf)
        {
            if (InputField)
            {
                container.SetActive(true);
            }
            else
            {
                // Hiding waits 0.2 s after focus was lost; if a field is selected again within
                // that window the keys never disappear.
                if (Time.realtimeSinceStartup - lastUnfocusTime > 0.2f)
                {
                    container.SetActive(false);
                }
            }
        }
    }

    public void ToggleCapslock()
    {
        isCapslockOn = !isCapslockOn;

        foreach (VirtualKey key in virtualKeys)
        {
            // Only single-character labels and the shift key are rewritten; other labels keep
            // their text.
            if (key.label?.text.Length == 1)
            {
                key.label.text = isCapslockOn ? key.label.text.ToUpper() : key.label.text.ToLower();
            }
            else if (key.label?.text.ToLower() == "shift")
            {
                key.label.text = isCapslockOn ? "SHIFT" : "Shift";
            }
        }
    }

    public void PlayClip(bool click)
    {
        audioSource.PlayOneShot(click ? keyClick : keyHover);
    }

}
