/*
 * Renders a thumbnail from a dedicated camera into that camera's target texture, then copies the
 * image into a readable texture and, unless headless, writes it as a PNG. TakeScreenshot stages
 * the scene for one render: it moves the menu container away, changes shadow projection, swaps
 * which objects and renderers are visible, and in VR hides hand meshes and pointer lines. After
 * the render it restores each change. SaveThumbnail runs that render and reads the pixels back, so
 * the camera must have a targetTexture set.
 */
using Mirror;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Rendering;

public class ThumbnailCamera : MonoBehaviour
{
    public List<GameObject> objectsToShow = new List<GameObject>();
    public List<Renderer> renderersToHide = new List<Renderer>();
    public Camera isometricCamera;
   

    /// <summary>
    /// Lazily found by a scene search on first access, and searched again whenever the cached
    /// reference compares equal to null.
    /// </summary>
    private static ThumbnailCamera _instance;
    public static ThumbnailCamera Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<ThumbnailCamera>();
            }
            return _instance;
        }
    }

    private void TakeScreenshot()
    {
        Vector3 containerPos = MainMenu.Instance.container.transform.position;
        // Moves the menu container far below the scene so the camera does not capture it;
        // containerPos restores it after the render.
        MainMenu.Instance.container.transform.position = new Vector3(0, -1000, 0);

        ShadowProjection shadowProjSetting = QualitySettings.shadowProjection;
        QualitySettings.shadowProjection =  ShadowProjection.CloseFit;

        foreach (GameObject obj in objectsToShow)
        {
            obj.SetActive(true);
        }
        foreach (Renderer rendererToHide in renderersToHide)
        {
            rendererToHide.enabled = false;
        }
        // In multiplayer the local head is shown only for the shot and hidden again afterwards.
        if (!NetworkPlayer.SinglePlayer)
        {
            NetworkPlayer.Instance.ShowHead(true);
        }
        // These lists record only what was visible before, so the restore step re-enables just
        // those and leaves items that were already off unchanged.
        List<GameObject> handMeshes = new List<GameObject>();

        List<LineRenderer> pointers = new List<LineRenderer>();

        if (PlayerVRSetup.VREnabled)
        {
            for (int i = 0; i < 2; ++i)
            {
                if (NetworkPlayer.SinglePlayer)
                {
                    // Hand meshes are hidden only in single player.
                    if (HandGrabber.HandGrabbers[i]?.MeshContainer?.activeSelf == true)
					{
                        handMeshes.Add(HandGrabber.HandGrabbers[i].MeshContainer);
                        HandGrabber.HandGrabbers[i].MeshContainer.SetActive(false);
                    }
                }
                if (HandPointer.handPointers[i]?.lineRenderer.enabled ?? false)
                {
                    pointers.Add(HandPointer.handPointers[i].lineRenderer);
                    HandPointer.handPointers[i].lineRenderer.enabled = false;
                }
                if (HandPointer.handPointers[i]?.lineRendererUI.enabled ?? false)
                {
                    pointers.Add(HandPointer.handPointers[i].lineRendererUI);
                    HandPointer.handPointers[i].lineRendererUI.enabled = false;
                }
            }
        }

        // A single synchronous render into the camera's targetTexture; everything after it undoes
        // the staging.
        isometricCamera.Render();
        MainMenu.Instance.container.transform.position = containerPos;

        foreach (GameObject obj in objectsToShow)
        {
            obj.SetActive(false);
        }
        foreach (Renderer rendererToHide in renderersToHide)
        {
            rendererToHide.enabled = true;
        }
        if (!NetworkPlayer.SinglePlayer)
        {
            NetworkPlayer.Instance.ShowHead(false);
        }
        foreach (GameObject handMesh in handMeshes)
        {
            handMesh.SetActive(true);
        }
        foreach (LineRenderer pointer in pointers)
        {
            pointer.enabled = true;
        }
        QualitySettings.shadowProjection = shadowProjSetting;
    }

    public static Texture2D SaveThumbnail(string path, bool headless=false)
    {
        Instance.TakeScreenshot();

        RenderTexture currentRT = RenderTexture.active;

        RenderTexture cameraRT = Instance.isometricCamera.targetTexture;
        // For a 256x256 target this gives 512x512, or 256x256 when headless; the Blit scales the
        // image to fit.
        RenderTexture rt =  RenderTexture.GetTemporary(cameraRT.width* (headless?1:2), cameraRT.height* (headless ? 1 : 2));
        // ReadPixels reads from the active render texture, so rt must become active before the
        // copy.
        RenderTexture.active = rt;
        Graphics.Blit(cameraRT, rt);

        Texture2D tex = new Texture2D(rt.width, rt.height);
        tex.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);
        tex.Apply();

        if (!headless)
        {
            File.WriteAllBytes(path, tex.EncodeToPNG());
        }

        // The previous active texture is restored and the temporary one released; the returned
        // texture stays with the caller.
        RenderTexture.active = currentRT;
        RenderTexture.ReleaseTemporary(rt);
        return tex;
    }
    
}
