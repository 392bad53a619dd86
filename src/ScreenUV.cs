/*
 * For each distinct mesh, this finds the vertices whose UVs lie nearest the four UV corners and
 * derives the screen's center, averaged normal, up direction and four marker points from them.
 * Results are cached in a static dictionary keyed by mesh, so instances sharing a mesh compute
 * them once. Each instance then creates four child transforms at those points, named as speaker
 * and bezel markers.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScreenUV : MonoBehaviour
{
    [System.NonSerialized] public Data data;

    /// <summary>
    /// Shared by all instances; entries are never removed.
    /// </summary>
    private static Dictionary<Mesh, Data> meshDatabase = new Dictionary<Mesh, Data>();
    private Mesh screenMesh;
    private Transform[] markers = new Transform[4];

    public class Data
    {
        public Vector3 screenUp = Vector3.zero;
        public Vector3 screenForward = Vector3.zero;
        public Vector3 screenCenter = Vector3.zero;
        public Vector3[] positions = new Vector3[4];
        /// <summary>
        /// Vertex indices nearest UV (0,1), (1,1), (0,0) and (1,0), in that order.
        /// </summary>
        public int[] corners = new int[4];
    }

    private void Awake()
    {
        screenMesh = gameObject.GetComponent<MeshFilter>().sharedMesh;
        if (!meshDatabase.TryGetValue(screenMesh, out data))
        {
            data = new Data();
            meshDatabase.Add(screenMesh, data);

            var uvs = screenMesh.uv;
            for (int i = 0; i < uvs.Length; i++)
            {
                // Every corner starts at vertex 0, and the strict comparison keeps the earliest
                // vertex when distances tie.
                if (Vector2.Distance(uvs[i], Vector2.up) < Vector2.Distance(uvs[data.corners[0]], Vector2.up))
                    data.corners[0] = i;
                if (Vector2.Distance(uvs[i], Vector2.one) < Vector2.Distance(uvs[data.corners[1]], Vector2.one))
                    data.corners[1] = i;
                if (Vector2.Distance(uvs[i], Vector2.zero) < Vector2.Distance(uvs[data.corners[2]], Vector2.zero))
                    data.corners[2] = i;
                if (Vector2.Distance(uvs[i], Vector2.right) < Vector2.Distance(uvs[data.corners[3]], Vector2.right))
                    data.corners[3] = i;
            }

            for (int i = 0; i < data.corners.Length; i++)
            {
                data.screenCenter += screenMesh.vertices[data.corners[i]];
                data.screenForward += screenMesh.normals[data.corners[i]];
            }
            data.screenCenter /= 4;
            // The averaged normal is not normalized.
            data.screenForward /= 4;
            // Up points from the center toward the midpoint of the edge joining the (0,1) and
            // (1,1) corners.
            data.screenUp =
                Vector3.Normalize((screenMesh.vertices[data.corners[0]] + screenMesh.vertices[data.corners[1]]) / 2 -
                                  data.screenCenter);

            // create shifted points for blit corners
            data.positions[0] = (screenMesh.vertices[data.corners[0]] + screenMesh.vertices[data.corners[2]]) / 2;
            data.positions[1] = (screenMesh.vertices[data.corners[1]] + screenMesh.vertices[data.corners[3]]) / 2;
            // Side midpoints are pushed 20% farther from the center: a midpoint 0.5 left of center
            // moves to 0.6.
            data.positions[0] += (data.positions[0] - data.screenCenter) * 0.2f;
            data.positions[1] += (data.positions[1] - data.screenCenter) * 0.2f;
            data.positions[2] = (screenMesh.vertices[data.corners[0]] + screenMesh.vertices[data.corners[1]]) / 2;
            data.positions[3] = (screenMesh.vertices[data.corners[2]] + screenMesh.vertices[data.corners[3]]) / 2;
        }

        for (int i = 0; i < markers.Length; i++)
        {
            markers[i] = new GameObject().transform;
            // Mesh points are local, so they are converted to world space first; setting parent
            // afterwards keeps that world position.
            markers[i].position = transform.TransformPoint(data.positions[i]);
            markers[i].parent = transform;
        }
        markers[0].name = "left_speaker";
        markers[1].name = "right_speaker";
        markers[2].name = "top_bezel";
        markers[3].name = "bottom_bezel";
    }
}
