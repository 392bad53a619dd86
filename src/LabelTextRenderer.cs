/*
 * Holds a label template's background image and the text fields that receive the label title.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LabelTextRenderer : MonoBehaviour {
    public enum LabelType {
        GenericSystem,
        GenericCart
    }

    public Image background;
    public List<TextMeshProUGUI> titles;
}
