/*
 * Asset of physics layer settings, reached through a static instance that lazily takes the first
 * loaded LayerDatabase. The LayerMask fields hold masks of several layers, while the int fields
 * each hold one layer index.
 */
using UnityEngine;

public class LayerDatabase : ScriptableObject
{
    public LayerMask CableCollision;
    public LayerMask LightGunTarget;
    [SingleLayer] public int Bezel;
    [Space] public LayerMask Sockets;
    [SingleLayer] public int SocketMale;
    [SingleLayer] public int SocketFemale;
    [SingleLayer] public int GhostSocketColliders;
    [Space]
    [SingleLayer] public int Finger;
    [SingleLayer] public int FingerListener;


    public static LayerDatabase Instance
    {
        get
        {
            if (!_instance)
                _instance = Resources.FindObjectsOfTypeAll<LayerDatabase>()[0];
            return _instance;
        }
    }
    private static LayerDatabase _instance = null;
}
