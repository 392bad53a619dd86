/*
 * Keeps static selection state (one selected object, hovered objects and socket objects) and draws
 * them as outlines through a camera command buffer. Every change to that state rebuilds the
 * buffer. The rebuild draws each object's renderers as silhouettes into a temporary texture, with
 * shader pass 0, 1 or 2 by category, then blits them through an outline material that reads a copy
 * of the screen. Update turns two buttons' press states into messages to the current selectable,
 * and VR trigger presses into messages to hand-grabbed objects. Changes made before Start sets the
 * camera are stored, but are drawn only at the next change.
 */
using MelreRa.InputManager;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.XR;
using Object = UnityEngine.Object;

public class SelectableManager : MonoBehaviour
{
    /// <summary>
    /// Default colors apply normally. The Frozen colors replace outline and highlight when the
    /// selected object is frozen by FlexNetworkTransform.
    /// </summary>
    static Color OutlineColorDefault = Color.white;
    static Color HighlightColorDefault = new Color(0.5f, 1, 0.5f);
    static Color SocketColorDefault = new Color(1, 0.3f, 1);
    static Color OutlineColorFrozen = new Color(1, 0.4f, 0.4f);
    static Color HighlightColorFrozen = new Color(0.7f, 0.5f, 0.6f);

    static Camera playerCamera;
    static CommandBuffer commandBuffer;
    /// <summary>
    /// The outline is composited after forward-rendered transparent geometry.
    /// </summary>
    static CameraEvent cameraEvent = CameraEvent.AfterForwardAlpha;
    static Material silhouetteMaterial;
    static Material outlineMaterial;

    static LongPressControl longPressControl;

    static Selectable currentSelectable;
    /// <summary>
    /// These lists are reused and refilled by each GetComponentsInChildren and GetSharedMaterials
    /// call during rebuilds.
    /// </summary>
    static List<Renderer> childRenderers = new();
    static List<Material> childMaterials = new();
    static List<GameObject> _hoveredObjects = new();
    static List<GameObject> _socketObjects = new();

    /// <summary>
    /// Writing these backing fields directly skips the material update that the properties below
    /// perform.
    /// </summary>
    public static float _highlightIntensity;
    public static Color _outlineColor;
    public static Color _highlightColor;
    public static Color _socketColor;
    /// <summary>
    /// Each setter stores the value and, once the outline material exists, pushes it to the
    /// matching shader property. Before Start, only the field changes.
    /// </summary>
    public static float HighlightIntensity {
        get { return _highlightIntensity; }
        set {
            _highlightIntensity = value;
            if (outlineMaterial)
                outlineMaterial.SetFloat("intensity", value);
        }
    }
    public static Color OutlineColor {
        get { return _outlineColor; }
        set {
            _outlineColor = value;
            if (outlineMaterial)
                outlineMaterial.SetColor("outlineColor", value);
        }
    }
    public static Color HighlightColor {
        get { return _highlightColor; }
        set {
            _highlightColor = value;
            if (outlineMaterial)
                outlineMaterial.SetColor("highlightColor", value);
        }
    }
    public static Color SocketColor {
        get { return _socketColor; }
        set {
            _socketColor = value;
            if (outlineMaterial)
                outlineMaterial.SetColor("socketColor", value);
        }
    }

    static GameObject _selectedObject;
    public static GameObject SelectedObject {
        get { return _selectedObject; }
        set {
            // Clearing the selection while an object is carried keeps the previous selectable, so
            // button presses still reach the carried object: the old _selectedObject's, or the one
            // kept then if the selection was already cleared.
            if (value)
                currentSelectable = value.GetComponent<Selectable>();
            else if (ObjectGrabber.carriedObject)
                currentSelectable = _selectedObject ? _selectedObject.GetComponent<Selectable>() : currentSelectable;
            else
                currentSelectable = null;
           
            _selectedObject = value;

            // The camera is set in Start, so selection changes before then never build a buffer.
            if (playerCamera)
                UpdateHighlightCommandBuffer();
        }
    }
    // Only while something is selected or carried, as Update asks: the selectable kept for a
    // carried item outlives its release when nothing was selected, and must not count then.
    public static bool SelectedIsGrabbable => (_selectedObject || ObjectGrabber.carriedObject) && currentSelectable && currentSelectable.CanGrab;

    /// <summary>
    /// Duplicates are ignored, and the buffer is rebuilt only when the list actually changes. The
    /// other Add and Remove methods follow the same rule.
    /// </summary>
    public static void AddHovered(GameObject hovered)
    {
        if (!_hoveredObjects.Contains(hovered)) {
            _hoveredObjects.Add(hovered);
            if (playerCamera)
                UpdateHighlightCommandBuffer();
        }
    }

    public static void RemoveHovered(GameObject hovered)
    {
        if (_hoveredObjects.Contains(hovered)) {
            _hoveredObjects.Remove(hovered);
            if (playerCamera)
                UpdateHighlightCommandBuffer();
        }
    }
    public static void AddSocket(GameObject socket)
    {
        if (!_socketObjects.Contains(socket)) {
            _socketObjects.Add(socket);
            if (playerCamera)
                UpdateHighlightCommandBuffer();
        }
    }

    public static void RemoveSocket(GameObject socket)
    {
        if (_socketObjects.Contains(socket)) {
            _socketObjects.Remove(socket);
            if (playerCamera)
                UpdateHighlightCommandBuffer();
        }
    }

    void Awake()
    {
        // The buffer is created in Awake, before Start assigns the camera, so it already exists
        // for the first rebuild that camera allows.
        commandBuffer = new CommandBuffer();
        commandBuffer.name = "Highlight Command Buffer";
    }

    void Start()
    {
        longPressControl = new LongPressControl(this);

        playerCamera = PlayerVRSetup.PlayerCameraRenderer;
        silhouetteMaterial = new Material(Shader.Find("Highlight/Silhouette"));
        outlineMaterial = new Material(Shader.Find("Highlight/Outline"));
        
        // Applies the default colors and intensity now that the outline material exists to receive
        // them.
        Reload();
    }

    public static void Reload()
    {
        HighlightIntensity = 5;
        HighlightColor = HighlightColorDefault;
        SocketColor = SocketColorDefault;
        OutlineColor = OutlineColorDefault;
    }

    void Update()
    {
        // A carried object with no selection still gets messages, through the selectable kept by
        // the SelectedObject setter.
        if(SelectedObject || ObjectGrabber.carriedObject)
        {
            if(!GameSystem.ControlledSystem && currentSelectable != null)
            {
                // Each button is polled in three LongPressMode states, sending the base, Short and
                // Long message names respectively.
                if (longPressControl.GetLongPress(Button.EngageSystem, LongPressMode.BeginAndStartTimer))
                    currentSelectable.Message("Action1");
                if (longPressControl.GetLongPress(Button.EngageSystem, LongPressMode.Canceled))
                    currentSelectable.Message("Action1Short");
                if (longPressControl.GetLongPress(Button.EngageSystem, LongPressMode.Triggered))
                    currentSelectable.Message("Action1Long");

                if (longPressControl.GetLongPress(Button.ToggleTV, LongPressMode.BeginAndStartTimer))
                    currentSelectable.Message("Action2");
                if (longPressControl.GetLongPress(Button.ToggleTV, LongPressMode.Canceled))
                    currentSelectable.Message("Action2Short");
                if (longPressControl.GetLongPress(Button.ToggleTV, LongPressMode.Triggered))
                    currentSelectable.Message("Action2Long");
            }
        }

        if (PlayerVRSetup.VREnabled)
        {
            // Grabbed Object Action1
            for (int i = 0; i < 2; i++)
            {
                if (HandGrabber.HandGrabbers[i].GrabbedObject)
                {
                    if (InputManager.GetButtonDown(i == 0 ? Button.LeftIndexTrigger : Button.RightIndexTrigger))
                        HandGrabber.HandGrabbers[i].GrabbedObject.GetComponent<Selectable>().Message("Action1");
                }
            }
        }
    }

    /// <summary>
    /// Clear pointer selecting
    /// </summary>
    public static void Clear()
    {
        _socketObjects.Clear();
        _hoveredObjects.Clear();
        // The lists are cleared before the selection setter runs, so the rebuild it triggers sees
        // them empty.
        SelectedObject = null;
    }

    public static void UpdateHighlightCommandBuffer()
    {
        // Remove previous command buffer
        if (playerCamera) {
            // The buffer is detached on every call, so it is never attached twice and stays off
            // when there is nothing to draw.
            playerCamera.RemoveCommandBuffer(cameraEvent, commandBuffer);
        }

        // Returning here leaves the buffer detached, which removes every outline.
        if (Settings.HideHUD || playerCamera == null || (SelectedObject == null && _hoveredObjects.Count == 0 && _socketObjects.Count == 0))
            return;

        commandBuffer.Clear();

        commandBuffer.DisableShaderKeyword("OUTLINE_MODE");
        commandBuffer.DisableShaderKeyword("HIGHLIGHT_MODE");
        commandBuffer.DisableShaderKeyword("VR_OUTLINE_MODE");
        if (PlayerVRSetup.VREnabled) {
            commandBuffer.EnableShaderKeyword("VR_OUTLINE_MODE");
        }
        var copyScreenID = Shader.PropertyToID("_CopyScreen");
        // Under XR the copy uses the eye texture's size and format. Otherwise -1 means camera
        // pixel size, with a default HDR format.
        var width = XRSettings.enabled ? XRSettings.eyeTextureDesc.width : -1;
        var height = XRSettings.enabled ? XRSettings.eyeTextureDesc.height : -1;
        if (XRSettings.enabled)
            commandBuffer.GetTemporaryRT(copyScreenID, width, height, 0, FilterMode.Point, XRSettings.eyeTextureDesc.colorFormat);
        else
            commandBuffer.GetTemporaryRT(copyScreenID, -1, -1, 0, FilterMode.Point, RenderTextureFormat.DefaultHDR);
        commandBuffer.SetRenderTarget(copyScreenID);
        // The current camera image is kept for the outline material, which receives it as
        // _SceneTex.
        commandBuffer.Blit(BuiltinRenderTextureType.CameraTarget, copyScreenID);

        var silhouetteTargetID = Shader.PropertyToID("_Test");
        commandBuffer.GetTemporaryRT(silhouetteTargetID, -1, -1, 0, FilterMode.Bilinear);
        commandBuffer.SetRenderTarget(silhouetteTargetID);
        // Only color is cleared, to black, so unpainted pixels mean nothing is selected.
        commandBuffer.ClearRenderTarget(false, true, Color.black);

        // The colors are updated here so the outline turns red-tinted whenever the selected object
        // is frozen.
        bool frozen = SelectedObject && FlexNetworkTransform.IsFrozen(SelectedObject.transform);
        OutlineColor = frozen ? OutlineColorFrozen : OutlineColorDefault;
        HighlightColor = frozen ? HighlightColorFrozen : HighlightColorDefault;

        if (SelectedObject != null) {
            SelectedObject.GetComponentsInChildren<Renderer>(childRenderers);
            foreach (Renderer r in childRenderers)
            {
                // LineRenderers are skipped. Every other renderer gets one silhouette draw per
                // shared material, using the slot index as submesh index.
                if (r is LineRenderer) continue;
                r.GetSharedMaterials(childMaterials);
                for (int i = 0; i < childMaterials.Count; i++) {
                    commandBuffer.DrawRenderer(r, silhouetteMaterial, submeshIndex: i, shaderPass: 0);
                }
            }
            // These keywords are enabled inside the buffer, so they are on when the final outline
            // blit executes. Both the selection and sockets enable OUTLINE_MODE.
            commandBuffer.EnableShaderKeyword("OUTLINE_MODE");
        }

        if (_hoveredObjects.Count > 0) {
            foreach (GameObject hovered in _hoveredObjects)
            {
                hovered.GetComponentsInChildren<Renderer>(childRenderers);
                foreach (Renderer r in childRenderers)
                {
                    if (r is LineRenderer) continue;
                    r.GetSharedMaterials(childMaterials);
                    for (int i = 0; i < childMaterials.Count; i++)
                    {
                        commandBuffer.DrawRenderer(r, silhouetteMaterial, submeshIndex: i, shaderPass: 1);
                    }
                }
            }
            commandBuffer.EnableShaderKeyword("HIGHLIGHT_MODE");
        }

        if (_socketObjects.Count > 0)
        {
            // The loop runs backward because destroyed sockets are removed from the list during
            // it.
            for (int i = _socketObjects.Count - 1; i >= 0; i--)
            {
                var socket = _socketObjects[i];
                if (socket == null)
                {
                    _socketObjects.Remove(_socketObjects[i]);
                    continue;
                }
                socket.GetComponentsInChildren<Renderer>(childRenderers);
                foreach (Renderer r in childRenderers)
                {
                    if (r is LineRenderer) continue;
                    r.GetSharedMaterials(childMaterials);
                    for (int j = 0; j < childMaterials.Count; j++)
                    {
                        commandBuffer.DrawRenderer(r, silhouetteMaterial, submeshIndex: j, shaderPass: 2);
                    }
                }
            }
            commandBuffer.EnableShaderKeyword("OUTLINE_MODE");
        }

        commandBuffer.SetGlobalTexture("_SceneTex", copyScreenID);
        {
            // The silhouette texture is drawn over the camera target through the outline material,
            // which combines it with the screen copy.
            commandBuffer.Blit(silhouetteTargetID, BuiltinRenderTextureType.CameraTarget, outlineMaterial);
        }
        // Both temporary textures are released at the end of the buffer, after the blit has used
        // them.
        commandBuffer.ReleaseTemporaryRT(copyScreenID);
        commandBuffer.ReleaseTemporaryRT(silhouetteTargetID);

        playerCamera.AddCommandBuffer(cameraEvent, commandBuffer);
    }
}
