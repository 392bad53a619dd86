/*
 * Receives a texture shared by a Spout sender named SharingName and feeds it to a
 * ScreenController's material. Update polls the plugin: it drops a receiver whose sender has
 * vanished, creates a receiver when none exists, and wraps any new native texture pointer as an
 * external Texture2D. Assigning Texture rebuilds the render textures the material samples. Before
 * screen rendering, the external texture is blitted into them at most once per Update.
 */
using System;
using Klak.Spout;
using UnityEngine;

public class ScreenReceiver : MonoBehaviour
{
    /// <summary>
    /// A new name disposes the current receiver; Update creates one for the new name on its next
    /// run.
    /// </summary>
    public string SharingName {
        get => _sharingName;
        set
        {
            if (_sharingName == value)
                return;
            _sharingName = value;
            ResetReceiver();
        }
    }
    private static Material scanlinesMaterial;
    private RenderTexture renderTexture, renderTexturePoint;
    /// <summary>
    /// A receiver whose sender vanished is kept here and disposed only once a new texture has been
    /// created.
    /// </summary>
    private IntPtr previousReceiver = IntPtr.Zero;
    /// <summary>
    /// Cleared each Update so the several screens sharing this receiver trigger only one blit per
    /// frame.
    /// </summary>
    private bool hasRendered;
    private bool isDestroying;
    public ScreenController screenController;
    [NonSerialized] public bool receiving;
    private string _sharingName = "Empty Dummy MelreRa";
    private IntPtr receiver;
    private Texture2D _texture;
    private Texture2D externalTexture;

    public Texture2D Texture
    {
        get => _texture;
        set
        {
            _texture = value;
            // isDestroying stops the null assignment in OnDestroy from reading the width of a null
            // texture.
            if (screenController.screenMaterial && Application.isPlaying && !isDestroying)
            {
                Destroy(renderTexture);
                Destroy(renderTexturePoint);
                // Smooth filtering doubles the resolution: a 640x480 source gives a 1280x960
                // emission texture. Point filtering keeps 640x480 and adds a matching
                // point-sampled copy.
                int mul = screenController.filterMode == FilterMode.Point ? 1 : 2;
                renderTexture = new RenderTexture(_texture.width*mul, _texture.height*mul, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear);
                // Noise tiles with repeat wrapping and no mipmaps; other content clamps and uses
                // mipmaps.
                renderTexture.wrapMode = screenController.IsRenderingNoise ? TextureWrapMode.Repeat : TextureWrapMode.Clamp;
                renderTexture.useMipMap = !screenController.IsRenderingNoise;
                renderTexture.filterMode = FilterMode.Trilinear;
                screenController.screenMaterial.SetTexture("_EmissionMap", renderTexture);
                if (screenController.filterMode == FilterMode.Point)
                {
                    renderTexturePoint = new RenderTexture(_texture.width, _texture.height, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear);
                    renderTexturePoint.wrapMode = TextureWrapMode.Clamp;
                    renderTexturePoint.filterMode = FilterMode.Point;
                    screenController.screenMaterial.SetTexture("_EmissionMap_Point", renderTexturePoint);
                }
                screenController.OnTextureShareChange(_texture);
            }
        }
    }

    private void Start()
    {
        if (scanlinesMaterial == null)
        {
            scanlinesMaterial = new Material(Shader.Find("MelreRa/Scanlines"));
            scanlinesMaterial.hideFlags = HideFlags.HideAndDontSave;
        }
        foreach (var screen in screenController.screens)
        {
            OnWillRenderObjectListener.AddListener(screen, OnWillRenderObjectCallback);
        }
    }

    void Update()
    {
        if (GameManager.isHeadless)
            return;

        // destroy old sharer if it doesn't exist
        if (receiver != IntPtr.Zero && !PluginEntry.CheckValid(receiver))
        {
            previousReceiver = receiver;
            receiver = IntPtr.Zero;
            receiving = false;
            screenController.OnTextureShareStop();
        }
        // create new sharer
        if (receiver == IntPtr.Zero)
        {
            // A zero handle means no receiver could be made; the next Update tries again.
            receiver = PluginEntry.CreateReceiver(SharingName);
            if (receiver == IntPtr.Zero)
                return;
        }

        // Update Spout Receiver
        Util.IssuePluginEvent(PluginEntry.Event.Update, receiver);
        
        // create new receiving texture if the sharer has appeared/changed
        if (receiver != IntPtr.Zero)
        {
            IntPtr ptr = PluginEntry.GetTexturePointer(receiver);
            // receiving stays true until the sender is lost or reset, so the external texture is
            // created once per connection, and again when the sender's texture changes (resized or
            // recreated).
            if (ptr != IntPtr.Zero && (!receiving || ptr != externalTexture.GetNativeTexturePtr()))
            {
                receiving = true;
                CreateNewTexture(ptr);
            }
        }

        hasRendered = false;
    }

    void CreateNewTexture(IntPtr ptr)
    {
        if (ptr != IntPtr.Zero)
        {
            screenController.OnTextureShareStart();
            // The old wrapper is destroyed before the new pointer is wrapped.
            Destroy(externalTexture);
            Texture = externalTexture = Texture2D.CreateExternalTexture(
                PluginEntry.GetTextureWidth(receiver),
                PluginEntry.GetTextureHeight(receiver),
                TextureFormat.RGBA32, false, true, ptr
            );
            if (previousReceiver != IntPtr.Zero)
            {
                Util.IssuePluginEvent(PluginEntry.Event.Dispose, previousReceiver);
                previousReceiver = IntPtr.Zero;
            }
        }
    }

    /// <summary>
    /// Unlike the lost-sender path, this does not call OnTextureShareStop.
    /// </summary>
    public void ResetReceiver()
    {
        if (receiver != IntPtr.Zero)
        {
            Util.IssuePluginEvent(PluginEntry.Event.Dispose, receiver);
            receiver = IntPtr.Zero;
            receiving = false;
        }
    }

    void OnWillRenderObjectCallback()
    {
        if (Application.isPlaying && screenController && screenController.tvOn)
        {
            if (hasRendered)
                return;
            hasRendered = true;
            // The scanline material is applied only while the screen is receiving a texture and
            // Scanlines is on.
            if (screenController.receivingTexture && screenController.Scanlines)
                Graphics.Blit(Texture, renderTexture, scanlinesMaterial);
            else
                Graphics.Blit(Texture, renderTexture);

            if (renderTexturePoint)
                Graphics.Blit(Texture, renderTexturePoint);
        }
    }

    void OnDestroy()
    {
        // Set first so that assigning null to Texture below skips rebuilding render textures.
        isDestroying = true;
        if (receiver != IntPtr.Zero)
        {
            Util.IssuePluginEvent(PluginEntry.Event.Dispose, receiver);
            receiver = IntPtr.Zero;
        }
        if (Texture != null)
            Texture = null;
        if (renderTexture != null)
        {
            Destroy(renderTexture);
            renderTexture = null;
        }
        Destroy(renderTexturePoint);
        Destroy(externalTexture);
    }
}
