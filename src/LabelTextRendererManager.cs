/*
 * Renders text labels and hands them to LabelData. One instance, found in the scene or created
 * from Resources, owns the render camera and one cached copy of each template. RenderText fills a
 * template's text fields, fits their font size and renders the template into a RenderTexture.
 * LoadLabel's coroutine builds an id from the title, renders and downsizes the label, and stores
 * it with LabelData.AddLabel, while queued label renderers load from Update.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LabelTextRendererManager : MonoBehaviour {
	static LabelTextRendererManager _instance = null;
    public static LabelTextRendererManager Instance {
        get {
            if (_instance == null) {
                // Kept across scene loads so the cached template copies and the queue survive.
                _instance = FindObjectOfType<LabelTextRendererManager>() ?? Instantiate(Resources.Load<GameObject>("LabelTextRenderers/LabelTextRendererManager")).GetComponent<LabelTextRendererManager>();
                DontDestroyOnLoad(_instance.gameObject);
            }
            return _instance;
        }
    }

	[SerializeField] new Camera camera;
	[SerializeField] LabelTextRenderer genericSystem;
	[SerializeField] LabelTextRenderer genericCart;
    Queue<ILabelRenderer> labelRenderers = new Queue<ILabelRenderer>();


    /// <summary>
    /// Drains the queue. With VR enabled only one label loads per frame, spreading the cost.
    /// </summary>
    void Update () {
        while (labelRenderers.Count > 0) {
            var labelRenderer = labelRenderers.Dequeue();
            if (labelRenderer != null) { labelRenderer.LoadLabel(); }
            if (PlayerVRSetup.VREnabled) { break; }
        }
    }

    public static void AddLabelRenderer (string title, int resolution, ILabelRenderer labelRenderer) {
        // Queued only when LabelData has no label for the title yet. Outside the editor the
        // material's main texture shows the loading icon meanwhile.
        if (! LabelData.CheckLabel(title, labelRenderer.LabelRenderer, resolution)) {
            Instance.labelRenderers.Enqueue(labelRenderer);
            if (! Application.isEditor) {
                labelRenderer.LabelRenderer.sharedMaterial.mainTexture = LabelData.loadingIcon;
            }
        }
    }

    public static RenderTexture RenderText (string title, int resolution, LabelTextRenderer.LabelType labelType) {
        switch (labelType) {
            case LabelTextRenderer.LabelType.GenericSystem: return RenderText (title, resolution, Instance.genericSystem);
            case LabelTextRenderer.LabelType.GenericCart: return RenderText (title, resolution, Instance.genericCart);
        }
        return null;
    }


    static Dictionary<string, LabelTextRenderer> renderers = new Dictionary<string, LabelTextRenderer>();

    public static RenderTexture RenderText (string text, int resolution, LabelTextRenderer prefab, RenderTexture renderTexture = null) {
        LabelTextRenderer renderer;

        // One instance per prefab name, parented to the manager half a unit forward. Scaling by
        // the inverse rect size makes the template one unit wide and high.
        if (! renderers.TryGetValue(prefab.name, out renderer)) {
            renderer = Instantiate(prefab.gameObject).GetComponent<LabelTextRenderer>();
            renderer.transform.SetParent(Instance.transform);
            renderer.transform.localPosition = Vector3.forward / 2;
            renderer.transform.localRotation = Quaternion.identity;
            var renderRect = renderer.GetComponent<RectTransform>();
            renderer.transform.localScale = new Vector3(1f / renderRect.rect.width, 1f / renderRect.rect.height, 1 / 256f);
            renderers.Add(prefab.name, renderer);
        }

        renderer.gameObject.SetActive(true);
        foreach (var tmp in renderer.titles) {
            tmp.text = text;
            // Fields without auto sizing shrink by hand: starting from the maximum, the size drops
            // 0.3 per try until the text fits, clamped at the minimum. With max 36 and min 12 that
            // is at most 80 steps, and the 300 cap bounds the loop.
            if (! tmp.enableAutoSizing) {
                tmp.fontSize = tmp.fontSizeMax;
                for (int i = 0; i < 300; i++) {
                    tmp.ForceMeshUpdate();
                    if (! tmp.isTextOverflowing && ! tmp.isTextTruncated) { break; }
                    tmp.fontSize -= 0.3f;
                    if (tmp.fontSize < tmp.fontSizeMin) { tmp.fontSize = tmp.fontSizeMin; break; }
                }
            }
        }

        // A temporary texture is taken when none is passed, and the caller must release it.
        if (renderTexture == null) { renderTexture = RenderTexture.GetTemporary(resolution, resolution, 0, RenderTextureFormat.ARGB32); }
        Instance.camera.backgroundColor = renderer.background.color;
        Instance.camera.targetTexture = renderTexture;
        Instance.camera.Render();
        Instance.camera.targetTexture = null;

        // Hidden again so a template shows only during its own render.
        renderer.gameObject.SetActive(false);

        return renderTexture;
    }

    public static void LoadLabel (string title, Renderer renderer, int resolution, LabelTextRenderer.LabelType labelType) {
        Instance.StartCoroutine(Instance.LoadLabelCoroutine(title, renderer, resolution, labelType));
    }

    IEnumerator LoadLabelCoroutine (string title, Renderer renderer, int resolution, LabelTextRenderer.LabelType labelType) {
        // The prefix keeps text ids apart from other labels, and its ": " keeps them out of
        // LabelData's pruning.
        string id = (labelType== LabelTextRenderer.LabelType.GenericSystem ? "system: " : "medium: ") + title;
        if (! LabelData.UpdateRenderer(id, renderer, resolution)) { // set loading icon
            // Waits a frame after the renderer switched to its label material before the heavier
            // render.
            yield return null;
            var rt = RenderText(title, resolution, labelType);
            var rtFinished = LabelData.Blit(rt, resolution);
            RenderTexture.ReleaseTemporary(rt);
            LabelData.AddLabel(id, rtFinished, renderer);
        }
    }
}
