/*
 * Spawns objects on the server when a client asks for them, then hands each new object back to
 * that client so it can be held. Destruction requests go through the same component. The static
 * Instance is set only on the local player's object, so the static Destroy works only after that
 * player has started. CmdClientInventorySpawn builds the object under a hidden container,
 * configures it, spawns it and detaches it. It then sends either TargetGrab or TargetHandGrab,
 * depending on the sign of handType.
 */
using System;
using MelreRa;
using MelreRa.InputManager;
using Mirror;
using UnityEngine;

public class NetworkSpawner : NetworkBehaviour
{
    public static NetworkSpawner Instance;
    private static Transform _spawnContainer;
    public static Transform SpawnContainer
    {
        get
        {
            if (_spawnContainer == null)
            {
                _spawnContainer = new GameObject("SpawnContainer").transform;
                _spawnContainer.gameObject.SetActive(false);
            }
            return _spawnContainer;
        }
    }

    public override void OnStartLocalPlayer()
    {
        base.OnStartLocalPlayer();

        Instance = this;
    }

    [Command]
    public void CmdClientInventorySpawn(Guid assetId, Vector3 position, Quaternion rotation, Vector3 fromScale, Vector3 toScale, Vector3 assetOffset, string textData, int handType)
    {
        NetworkManager.GetPrefab(assetId, out var assetPrefab);
        var spawnItem = Instantiate(assetPrefab, position, rotation, SpawnContainer);
        spawnItem.transform.localScale = toScale;
        // A zero fromScale means no scale transition, so no InventoryGrabScaler is added.
        if (fromScale != Vector3.zero)
        {
            var grabScaler = spawnItem.AddComponent<InventoryGrabScaler>();
            grabScaler.FromScale = fromScale;
        }

        // A non-negative handType selects a specific hand, and that hand-held path offsets the
        // item.
        if (handType >= 0)
        {
            HandGrabber.OffsetInventoryItem(spawnItem);
        }

        if (spawnItem.GetComponent<CompoundObject>(out var compound))
        {
            compound.prefab = assetPrefab;
            compound.replaceMode = CompoundObject.ReplaceMode.OnRelease;
        }

        // textData sets the media path when the item has a GameMedium. Otherwise it sets the
        // system name, but only when both GenericSystem and GameSystem are present.
        if (!string.IsNullOrEmpty(textData))
        {
            if (spawnItem.GetComponent<GameMedium>(out var gameMedium))
            {
                gameMedium.path = textData;
            }
            else if (spawnItem.GetComponent<GenericSystem>() && spawnItem.GetComponent<GameSystem>(out var gameSystem))
            {
                gameSystem.systemName = textData;
            }
        }

        // Spawning happens while the object is still under the inactive container. Clearing the
        // parent afterwards activates it.
        NetworkServer.Spawn(spawnItem);
        spawnItem.transform.parent = null;
        if (handType < 0)
        {
            TargetGrab(spawnItem);
        }
        else
        {
            TargetHandGrab(handType, spawnItem, fromScale, toScale, assetOffset);
        }
    }

    [Command]
    public void CmdSpawnNetworkCable(int index, float hue, NetworkIdentity id)
    {
        var networkCable = Instantiate(NetworkCable.Prefab).GetComponent<NetworkCable>();
        networkCable.index = index;
        networkCable.hue = hue;
        // The cable is spawned with authority given to the connection that owns id.
        NetworkServer.Spawn(networkCable.gameObject, id.connectionToClient);
    }

    [TargetRpc]
    public void TargetGrab(GameObject target)
    {
        ObjectGrabber.Instance.Grab(false, true, target);
    }

    [TargetRpc]
    public void TargetHandGrab(int handType, GameObject item, Vector3 fromScale, Vector3 toScale, Vector3 assetOffset)
    {
        HandGrabber.InventoryGrab(handType, item, fromScale, toScale, assetOffset);
    }

    /// <summary>
    /// Packs the target into a network object plus a child index and sends it through the local
    /// player's instance.
    /// </summary>
    public static void Destroy(GameObject target)
    {
        var (networkTarget, index) = NetworkPlayer.PackNetworkObject(target);
        Instance.CmdDestroy(networkTarget, index);
    }

    /// <summary>
    /// The ignoreAuthority flag lets any client invoke this, not only the owner.
    /// </summary>
    [Command(ignoreAuthority = true)]
    public void CmdDestroy(GameObject target, int childIndex)
    {
        target = NetworkPlayer.UnpackNetworkObject(target, childIndex);
        UnityEngine.Object.Destroy(target);
    }

    [Command(ignoreAuthority = true)]
    public void CmdShrinkDestroy(GameObject target, int childIndex, Vector3 shrinkTarget)
    {
        target = NetworkPlayer.UnpackNetworkObject(target, childIndex);
        ObjectDestroyer.Destroy(target, shrinkTarget);
    }
}
