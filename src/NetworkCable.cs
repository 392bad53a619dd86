/*
 * Spawns a networked cable between two plugs and draws it, on every peer except its owner, as a
 * cubic Bezier curve. On the host, Create spawns the cable with both plugs set directly. On a
 * client-only peer, Create stores the start plug under a new local index and asks the server to
 * spawn; OnStartAuthority then claims the plug by the synced index. The owner copies plug poses
 * into the start and end transforms each frame, which other peers read to rebuild the line, and
 * removes the cable once both plugs are plugged.
 */
using Mirror;
using System.Collections.Generic;
using UnityEngine;

public class NetworkCable : NetworkBehaviour
{
    /// <summary>
    /// Pre-incremented before use, so the first key is 1 and each Create call on this peer gets a
    /// fresh key.
    /// </summary>
    static int globalIndex;

    /// <summary>
    /// Holds start plugs waiting for their spawned cable; an entry is removed once the matching
    /// cable gains authority.
    /// </summary>
    static Dictionary<int, CablePlug> plugData = new Dictionary<int, CablePlug>();

    static GameObject _prefab;
    /// <summary>
    /// Loaded from Resources on first access and cached afterwards.
    /// </summary>
    public static GameObject Prefab
    {
        get
        {
            if (_prefab == null)
            {
                _prefab = Resources.Load<GameObject>("Prefabs/NetworkCable");
            }
            return _prefab;
        }
    }

    [SerializeField] LineRenderer lineRenderer;
    [SerializeField] Transform start;
    [SerializeField] Transform end;

    /// <summary>
    /// Bezier control points: [0] and [3] are the curve ends, [1] and [2] the handles.
    /// </summary>
    Vector3[] hintControlPoints = new Vector3[4];
    /// <summary>
    /// The last drawn end points, so the line is only rebuilt when an end has moved.
    /// </summary>
    Vector3[] previousHintControlPoints = new Vector3[2];

    CablePlug startPlug;
    CablePlug endPlug;

    /// <summary>
    /// Matches the plugData key, letting the requesting client find its plug again.
    /// </summary>
    [SyncVar] [System.NonSerialized] public int index;
    [SyncVar(hook = nameof(OnHueChanged))] [System.NonSerialized] public float hue;

    public static void Create(CablePlug startPlug)
    {
        if (NetworkPlayer.IsClientOnly)
        {
            plugData.Add(++globalIndex, startPlug);

            NetworkSpawner.Instance.CmdSpawnNetworkCable(globalIndex, PlayerVRSetup.PlayerHue, ClientScene.localPlayer);
        }
        else
        {
            // The host already has the plugs, so no index lookup is needed.
            NetworkCable networkCable = Instantiate(Prefab).GetComponent<NetworkCable>();
            networkCable.startPlug = startPlug;
            networkCable.endPlug = startPlug.OtherPlug;  
            
            networkCable.hue = PlayerVRSetup.PlayerHue;
            // The local player's connection is passed as owner, so the host gets authority and
            // runs the owner branch of Update.
            NetworkServer.Spawn(networkCable.gameObject, ClientScene.localPlayer.connectionToClient);
        }
    }

    public override void OnStartAuthority()
    {
        // The server's plugs were already set in Create.
        if (isServer)
        {
            return;
        }

        if (plugData.TryGetValue(index, out CablePlug cablePlug))
        {
            startPlug = cablePlug;
            endPlug = cablePlug.OtherPlug;
            plugData.Remove(index);
        }
        else
        {
            // No stored plug for this index, so this peer cannot drive the cable and discards it
            // locally.
            Destroy(gameObject);
        }
    }

    public override void OnStartClient()
    {
        // The owner hides its own line and never computes the curve.
        lineRenderer.enabled = !hasAuthority;
    }

    void Update()
    {
        if (hasAuthority)
        {
            // A missing plug or two plugged ends means the cable is no longer needed. It is
            // deactivated at once, then destroyed through NetworkSpawner.
            if (startPlug == null || endPlug == null || (startPlug.isPlugged && endPlug.isPlugged))
            {
                gameObject.SetActive(false);
                NetworkSpawner.Destroy(gameObject);
                return;
            }
            start.position = startPlug.transform.position;
            start.rotation = startPlug.transform.rotation;

            end.position = endPlug.transform.position;
            end.rotation = endPlug.transform.rotation;
        }
        else
        {
            // Ends sit 0.05 behind each plug and handles 0.15 in front, so the curve leaves each
            // plug along its facing direction.
            hintControlPoints[0] = start.position - start.forward * 0.05f;
            hintControlPoints[3] = end.position - end.forward * 0.05f;

            hintControlPoints[1] = start.position + start.forward * 0.15f;
            hintControlPoints[2] = end.position + end.forward * 0.15f;

            if (previousHintControlPoints[0] != hintControlPoints[0] || previousHintControlPoints[1] != hintControlPoints[3])
            {
                previousHintControlPoints[0] = hintControlPoints[0];
                previousHintControlPoints[1] = hintControlPoints[3];

                for (int i = 0; i < lineRenderer.positionCount; i++)
                {
                    // t runs from 0 to 1, e.g. 0, 1/3, 2/3, 1 for 4 points, so the last point
                    // reaches the far plug.
                    lineRenderer.SetPosition(i, GetPathPoint((float)i / Mathf.Max(1, lineRenderer.positionCount - 1)));
                }
            }
        }
    }

    /// <summary>
    /// Cubic Bernstein weights that always sum to 1. For example, t = 0 returns point 0, t = 1
    /// returns point 3, and t = 0.5 weights the points 0.125, 0.375, 0.375, 0.125.
    /// </summary>
    public Vector3 GetPathPoint(float t)
    {
        float u = 1f - t;
        float b1 = u * u * u;
        float b2 = 3f * t * u * u;
        float b3 = 3f * t * t * u;
        float b4 = t * t * t;

        return hintControlPoints[0] * b1 + hintControlPoints[1] * b2 + hintControlPoints[2] * b3 + hintControlPoints[3] * b4;
    }

    /// <summary>
    /// Keeps the gradient's two existing key times and alpha keys. The second colour is offset by
    /// 0.1 and wrapped, so hue 0.95 gives 0.05. The gradient needs at least two colour keys.
    /// </summary>
    void OnHueChanged(float oldHue, float hue)
    {
        Gradient gradient = lineRenderer.colorGradient;

        GradientColorKey[] colorKeys = new GradientColorKey[]
        {
            new GradientColorKey(Color.HSVToRGB(hue, 0.88f, 0.25f), gradient.colorKeys[0].time),
            new GradientColorKey(Color.HSVToRGB((hue + 0.1f) % 1, 0.88f, 0.25f), gradient.colorKeys[1].time),
        };

        gradient.SetKeys(colorKeys, gradient.alphaKeys);

        // The gradient is assigned back so the edited copy takes effect.
        lineRenderer.colorGradient = gradient;
    }
}
