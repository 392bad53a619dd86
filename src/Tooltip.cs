/*
 * Shows a pop-up child while the pointer rests on the parent object, growing it vertically over
 * seven frames, and hides it as soon as the pointer leaves. A static timestamp shared by all
 * tooltips shortens the delay from 0.5 to 0.1 seconds when any tooltip was left within the last
 * 0.1 seconds.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

public class Tooltip : MonoBehaviour
{

    private WaitForSeconds showWait = new WaitForSeconds(0.5f);
    private WaitForSeconds hideWait = new WaitForSeconds(0.1f);
    /// <summary>
    /// Static, so leaving one tooltip affects the delay of the next one entered.
    /// </summary>
    private static float lastHideTime;

    private Vector3 scale = Vector3.one;

    public GameObject content;
    public TextMeshProUGUI text;

    private void Awake()
    {
        content.SetActive(false);
        // Listeners go on the parent, so the tooltip must sit under the element it describes.
        transform.parent.gameObject.AddListener(EventTriggerType.PointerEnter, (data) => OnPointerEnter((PointerEventData)data));
        transform.parent.gameObject.AddListener(EventTriggerType.PointerExit, (data) => OnPointerExit((PointerEventData)data));
    }

    private void OnDisable()
    {
        if(content.activeSelf)
        {
            StopAllCoroutines();
            content.SetActive(false);
        }
    }

    public void OnPointerEnter(PointerEventData data)
    {
        // Stopping first cancels a pending Hide or an earlier Show so only one runs.
        StopAllCoroutines();
        StartCoroutine(Show());
    }

    public void OnPointerExit(PointerEventData data)
    {
        lastHideTime = Time.realtimeSinceStartup;
        StopAllCoroutines();
        StartCoroutine(Hide());
    }

    private IEnumerator Show()
    {
        // Leaving one item at 10.00 s and entering another at 10.05 s gives 0.05, so the shorter
        // wait is used.
        if(Time.realtimeSinceStartup - lastHideTime > 0.1f)
        {
            yield return showWait;
        }
        else
        {
            yield return hideWait;
        }
        scale.y = 0;
        content.transform.localScale = scale;
        content.SetActive(true);
        for (int i = 0; i < 7; i++)
        {
            // Heights go 1/7, 2/7 … 7/7, so the last frame reaches full height.
            scale.y = (i + 1) / 7f;
            content.transform.localScale = scale;
            yield return null;
        }

    }

    private IEnumerator Hide()
    {
        content.SetActive(false);
        yield return null;
    }
}
