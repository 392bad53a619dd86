/*
 * Keeps label images on the GPU, one Texture2DArray per supported size, and points renderers at
 * the right slice. A caller makes a mip-mapped RenderTexture with Blit. AddLabel then copies it
 * into a free slice, records the id-to-slice mapping and calls UpdateRenderer. UpdateRenderer
 * moves the renderer onto a cloned label material and sets its per-renderer _TextureIndex. All
 * state is static and split by resolution slot, and a once-a-second Prune coroutine marks slices
 * of ids with no live renderer as reusable before AddLabel grows an array.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LabelData {
    private static Texture2D blackTexture = Texture2D.blackTexture;

    /// <summary>
    /// Only these widths have a slot, and every per-resolution array below uses the same order; for
    /// example, slot 2 holds 512-pixel labels.
    /// </summary>
    private static int[] resolutions = { 128, 256, 512, 1024, 2048};
    /// <summary>
    /// Arrays are created and grown by this many slices, so a slot holds 32, then 64, then 96
    /// labels.
    /// </summary>
    private const int BLOCK_SIZE = 32;

    /// <summary>
    /// Highest slice handed out per slot. Slice 0 is the loading icon, so the first real label gets
    /// slice 1.
    /// </summary>
    private static int[] lastIndex = new int[resolutions.Length];
    private static Texture2DArray[] textureArrays = new Texture2DArray[resolutions.Length];
    private static Dictionary<string, int>[] labels = new Dictionary<string, int>[resolutions.Length];
    /// <summary>
    /// Maps each source shared material to its label copy, so renderers with the same source share
    /// one copy and can be instanced.
    /// </summary>
    private static Dictionary<Material, Material>[] materialMapping = new Dictionary<Material, Material>[resolutions.Length];
    /// <summary>
    /// The label copies themselves, so a renderer already on one is not cloned again, and
    /// ExpandTextureArray can rebind each copy.
    /// </summary>
    private static HashSet<Material>[] newMaterials = new HashSet<Material>[resolutions.Length];
    /// <summary>
    /// These two tables list the renderers on each tracked id and the id each renderer shows.
    /// UpdateRenderer and Prune keep them in step.
    /// </summary>
    private static Dictionary<string, HashSet<Renderer>>[] idList = new Dictionary<string, HashSet<Renderer>>[resolutions.Length];
    private static Dictionary<Renderer, string>[] rendererList = new Dictionary<Renderer, string>[resolutions.Length];
    /// <summary>
    /// Ids left with no renderer; the next new label in this slot may take over their slice.
    /// </summary>
    private static HashSet<string>[] prunedList = new HashSet<string>[resolutions.Length];

    private const TextureFormat textureFormat = TextureFormat.ARGB32;
    private static MaterialPropertyBlock materialPropertyBlock = new MaterialPropertyBlock();

    public static Texture2D loadingIcon = null;

    private static bool initedStatic = false;
    /// <summary>
    /// Runs at load and again from InitArray, where the flag makes it a no-op. The shaders must be
    /// found before UpdateRenderer clones a material.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    private static void StaticInit () {
        if (initedStatic) { return; }
        initedStatic = true;

        loadingIcon = Resources.Load<Texture2D>("Textures/loading_media");

        labelMetallic = Shader.Find("MelreRa/Label Metallic");
        labelSpecular = Shader.Find("MelreRa/Label Specular");
        labelRoughness = Shader.Find("MelreRa/Label Roughness");
        
        Reset();
        CoroutineManager.Start(Prune());
    }

    /// <summary>
    /// Destroys each array and empties all tables, creating the collections on the first call. A
    /// destroyed Texture2DArray compares as false, so InitArray builds a fresh one on next use.
    /// </summary>
    public static void Reset () {
        for (int i = 0; i < resolutions.Length; i++) {
            lastIndex[i] = 0;
            UnityEngine.Object.DestroyImmediate(textureArrays[i]);
            if (materialMapping[i] == null) {
                materialMapping[i] = new Dictionary<Material, Material>();
                newMaterials[i] = new HashSet<Material>();
                labels[i] = new Dictionary<string, int>();
                idList[i] = new Dictionary<string, HashSet<Renderer>>();
                rendererList[i] = new Dictionary<Renderer, string>();
                prunedList[i] = new HashSet<string>();
            } else {
                materialMapping[i].Clear();
                newMaterials[i].Clear();
                labels[i].Clear();
                idList[i].Clear();
                rendererList[i].Clear();
                prunedList[i].Clear();
            }
        }
    }

    public static void InitArray (int resIndex) {
        StaticInit();
        if (textureArrays[resIndex]) { return; }

        textureArrays[resIndex] = new Texture2DArray(resolutions[resIndex], resolutions[resIndex], BLOCK_SIZE, textureFormat, true);

        // https://support.unity3d.com/hc/en-us/articles/207521886-Using-Graphics-CopyTexture-across-Texture2DArray-Instances
        var rt = new RenderTexture(resolutions[resIndex], resolutions[resIndex], 0) { useMipMap = true, autoGenerateMips = false };
        // The icon goes through a mip-mapped RenderTexture so that its whole mip chain can be
        // copied into slice 0 by one CopyTexture call.
        Graphics.Blit(loadingIcon, rt);
        rt.GenerateMips();
        Graphics.CopyTexture(rt, 0, textureArrays[resIndex], 0);
        UnityEngine.Object.DestroyImmediate(rt);

        // Slice 0 is reserved for the loading icon under the id "loading".
        labels[resIndex].Add("loading", 0);
    }
    
    public static bool CheckLabel (string id, Renderer renderer, int resolution) {
        if (GameManager.isHeadless) { return true; }

        int res = resolutions.IndexOf(resolution);

        InitArray(res);

        // Returns true only when the id already has a slice, and in that case points the renderer
        // at it at once.
        if (labels[res] != null && labels[res].ContainsKey(id)) {
            UpdateRenderer(id, renderer, resolutions[res]);
            return true;
        }
        return false;
    }

    public static bool UpdateRenderer (string id, Renderer renderer, int resolution) {
        if (GameManager.isHeadless) { return true; }

        int res = resolutions.IndexOf(resolution);

        InitArray(res);

        // The renderer is moved to a label material even when the id has no slice yet, so a false
        // return below still changes what it draws.
        if (materialMapping[res].ContainsKey(renderer.sharedMaterial)) {
            renderer.sharedMaterial = materialMapping[res][renderer.sharedMaterial];
        } else if (! newMaterials[res].Contains(renderer.sharedMaterial)) {
            var newMaterial = new Material(renderer.sharedMaterial);
            var name = newMaterial.shader.name;
            // The label shader is picked from the source shader's name. One shader keeps itself
            // and turns on its texture-array keyword. Names containing Specular or the other
            // matched string get those variants, and everything else gets the metallic one.
            if (name == "MelreRa/CD Iridescent") {
                newMaterial.EnableKeyword("_ENABLE_TEXTURE_ARRAY_ON");
            } else if (name.Contains("Specular")) {
                newMaterial.shader = labelSpecular;
            } else if (name.Contains("Autodesk")) {
                newMaterial.shader = labelRoughness;
            } else {
                newMaterial.shader = labelMetallic;
            }
            newMaterial.enableInstancing = true;
            newMaterial.SetTexture("_TextureArray", textureArrays[res]);
            materialMapping[res].Add(renderer.sharedMaterial, newMaterial);
            newMaterials[res].Add(newMaterial);
            renderer.sharedMaterial = newMaterial;
        }

        if (labels[res] == null || ! labels[res].ContainsKey(id)) {
            return false;
        }
        // The slice is set through a property block so renderers sharing one material can show
        // different labels.
        renderer.GetPropertyBlock(materialPropertyBlock);
        materialPropertyBlock.SetFloat("_TextureIndex", labels[res][id]);
        renderer.SetPropertyBlock(materialPropertyBlock);

        // Read before the mapping is overwritten so the renderer can be dropped from its old id's
        // set below.
        string oldId = null;
        rendererList[res].TryGetValue(renderer, out oldId);
        // Only plain ids are tracked. "loading" and ids containing ": ", such as the text labels,
        // never enter the prune bookkeeping, so their slices are never reused.
        if (id != "loading" && !id.Contains(": ")) {
            prunedList[res].Remove(id);
            rendererList[res][renderer] = id;
            if (! idList[res].ContainsKey(id)) {
                idList[res][id] = new HashSet<Renderer> { renderer };
            } else {
                idList[res][id].Add(renderer);
            }
        }
        // A renderer switching ids leaves the old id's set. An id left with no renderers becomes a
        // candidate for slice reuse.
        if (oldId != null && oldId != id && oldId != "loading" && ! oldId.Contains(": ") && idList[res].ContainsKey(oldId)) {
            idList[res][oldId].Remove(renderer);
            if (idList[res][oldId].Count == 0) {
                prunedList[res].Add(oldId);
            }
        }
        return true;
    }

    public static void AddLabel (string id, RenderTexture renderTexture, Renderer renderer) {
        if (GameManager.isHeadless) { return; }

        // The slot comes from the texture width, so the RenderTexture must match one of the listed
        // sizes.
        int res = resolutions.IndexOf(renderTexture.width);

        InitArray(res);

        if (labels[res] != null && labels[res].ContainsKey(id)) {
            UpdateRenderer(id, renderer, resolutions[res]);
            return;
        }

        // Recycles the slice of the first pruned id still in labels by renaming its entry. The
        // loop breaks right after editing the set it walks.
        int index = 0;
        foreach (var oldId in prunedList[res]) {
            if (labels[res].TryGetValue(oldId, out index)) {
                labels[res].Remove(oldId);
                labels[res].Add(id, index);
                prunedList[res].Remove(oldId);
                break;
            }
        }

        // With no recycled slice, the next new one is taken. For example, with depth 32 and
        // lastIndex 31 the label gets 32, which exceeds 31, so the array grows to 64 before the
        // copy into slice 32.
        if (index <= 0) {
            labels[res].Add(id, ++lastIndex[res]);
            if (lastIndex[res] > textureArrays[res].depth - 1) {
                ExpandTextureArray(res);
            }
        }
        Graphics.CopyTexture(renderTexture, 0, textureArrays[res], index > 0 ? index : lastIndex[res]);

        UpdateRenderer(id, renderer, renderTexture.width);

        // The passed RenderTexture is released here once its contents are copied.
        if (RenderTexture.active == renderTexture) { RenderTexture.active = null; }
        renderTexture.Release();
    }

    /// <summary>
    /// Builds an array one block deeper and copies each old slice into it. It then rebinds each
    /// label material, since they still reference the destroyed array.
    /// </summary>
    private static void ExpandTextureArray (int resIndex) {
        var oldTextureArray = textureArrays[resIndex];
        textureArrays[resIndex] = new Texture2DArray(resolutions[resIndex], resolutions[resIndex], oldTextureArray.depth + BLOCK_SIZE, textureFormat, true);

        for (var i = 0; i < oldTextureArray.depth; ++i) {
            Graphics.CopyTexture(oldTextureArray, i, textureArrays[resIndex], i);
        }
        UnityEngine.Object.DestroyImmediate(oldTextureArray);

        foreach (var material in newMaterials[resIndex]) {
            material.SetTexture("_TextureArray", textureArrays[resIndex]);
        }
    }

    private static Shader labelMetallic;
    private static Shader labelSpecular;
    private static Shader labelRoughness;

    /// <summary>
    /// Once a second, drops entries whose renderer was destroyed, since a destroyed Unity object
    /// compares equal to null, and marks ids left with no renderers as reusable. Removals are
    /// gathered first because a dictionary cannot change while enumerated.
    /// </summary>
    static IEnumerator Prune () {
        var pruningList = new List<Renderer>();

        while (true) {
            yield return new WaitForSeconds(1f);
            for (int res = 0; res < resolutions.Length; res ++) {
                pruningList.Clear();
                foreach (var pair in rendererList[res]) {
                    if (pair.Key == null && pair.Value != "loading" && ! pair.Value.Contains(": ")) {
                        idList[res][pair.Value].Remove(pair.Key);
                        if (idList[res][pair.Value].Count == 0) {
                            prunedList[res].Add(pair.Value);
                        }
                        pruningList.Add(pair.Key);
                    }
                }

                foreach (var element in pruningList) {
                    rendererList[res].Remove(element);
                }
            }
        }
    }

    /// <summary>
    /// Returns a square, mip-mapped RenderTexture for AddLabel; headless runs get a 4x4
    /// placeholder.
    /// </summary>
    public static RenderTexture Blit (Texture texture, int resolution, Material material = null) {
        if (GameManager.isHeadless) { return new RenderTexture(4, 4, 0, RenderTextureFormat.ARGB32); }

        var tempresolution = resolution * 2;
        RenderTexture tempRT = null;
        // Sources over twice the target size plus 50 pixels also get a temporary texture at twice
        // the size. For a 256 target that means sources above 562 pixels.
        if (texture.width > tempresolution + 50 || texture.height > tempresolution + 50) {
            tempRT = RenderTexture.GetTemporary(tempresolution, tempresolution);
            Graphics.Blit(texture, tempRT);
        }
        var target = new RenderTexture(resolution, resolution, 0) { useMipMap = true, autoGenerateMips = false };
        if (material != null) {
            // With a material, the target is first cleared to black and the material's output is
            // drawn over it.
            Graphics.Blit(blackTexture, target);
            Graphics.Blit(texture, target, material);
        } else {
            Graphics.Blit(texture, target);
        }
        if (tempRT != null) {
            RenderTexture.ReleaseTemporary(tempRT);
        }
        // Mips are built by hand since automatic generation is off. The caller owns the returned
        // texture.
        target.GenerateMips();
        return target;
    }
}
