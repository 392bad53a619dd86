using System.Collections;
using UnityEngine;

/// <summary>
/// Puts one of the user's own images on this object's renderer: source (a path under Custom\,
/// without extension) goes into textureProperty of the renderer's own material, with the tiling
/// and offset of the source's .txt sidecar. Loaded as CustomMaterialLoader loads its images;
/// without an image the renderer keeps its texture.
/// </summary>
public class CustomTextureLoader : MonoBehaviour
{
    [SerializeField]
    private string source;
    [SerializeField]
    private string textureProperty = "_MainTex";

    public IEnumerator Load()
    {
        yield return CustomMaterialLoader.LoadImage(source, (texture, uv) =>
        {
            Material material = GetComponent<Renderer>().material;
            material.SetTexture(textureProperty, texture);
            material.SetTextureScale(textureProperty, new Vector2(uv.x, uv.y));
            material.SetTextureOffset(textureProperty, new Vector2(uv.z, uv.w));
        });
    }
}
