using UnityEngine;

/// <summary>
/// Marks an object made from user-generated content; such systems are left out of random
/// spawning. polycount is its triangle count, counted from its meshes when not given.
/// </summary>
public class UGCInfo : MonoBehaviour
{
    public int polycount;

    private void Awake()
    {
        if (polycount > 0) return;
        foreach (MeshFilter meshFilter in GetComponentsInChildren<MeshFilter>(true))
        {
            if (meshFilter.sharedMesh)
            {
                polycount += meshFilter.sharedMesh.triangles.Length / 3;
            }
        }
    }
}
