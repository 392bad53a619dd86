using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Dresses a material with the user's own images: source (a path under Custom\, without
/// extension) becomes its main texture and source + "_normal", when there is one, its normal map,
/// with the tiling and offset of the source's .txt sidecar. The images come from the host through
/// RemoteTextureManager, which runs Load for every loader when the client starts. Without an
/// image the material keeps its own textures.
/// </summary>
public class CustomMaterialLoader : MonoBehaviour
{
    [SerializeField]
    private Material material;
    [SerializeField]
    private string source;

    public IEnumerator Load()
    {
        yield return LoadImage(source, (texture, uv) =>
        {
            material.mainTexture = texture;
            material.SetTextureScale("_MainTex", new Vector2(uv.x, uv.y));
            material.SetTextureOffset("_MainTex", new Vector2(uv.z, uv.w));
        });
        yield return LoadImage(source + "_normal", (texture, uv) =>
        {
            material.SetTexture("_BumpMap", texture);
            material.EnableKeyword("_NORMALMAP");
        });
    }

    /// <summary>
    /// Fetches the image of source through RemoteTextureManager (from the host, into the remote
    /// cache), loads it and hands it on with its tiling (x, y) and offset (z, w). Nothing is
    /// handed on when the host has no such image or it fails to load.
    /// </summary>
    public static IEnumerator LoadImage(string source, Action<Texture2D, Vector4> apply)
    {
        RemoteTextureManager.RemoteTexture remote = RemoteTextureManager.GetRemoteTexture(source);
        while (!remote.isDone)
        {
            yield return null;
        }
        if (remote.isError)
        {
            yield break;
        }
        RemoteTextureManager.TextureLoader loader = RemoteTextureManager.GetTextureLoader(remote.CacheFilePath);
        while (!loader.isDone)
        {
            yield return null;
        }
        if (!loader.isError)
        {
            Vector4 uv = new Vector4(1, 1, 0, 0);
            RemoteTextureManager.LoadRemoteUV(source, ref uv);
            apply(loader.texture, uv);
        }
        loader.Dispose();
    }
}
