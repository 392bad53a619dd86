using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shrinks an object toward a point over 0.4 s with a trash sound, then destroys it.
/// </summary>
public class ObjectDestroyer : MonoBehaviour
{
    static int lastSoundIndex = 0;

    private Rigidbody rigidbody;

    //V: which we intentionally set default to zero to mark it not set
    private Vector3 shrinkTarget;
    float time;
    List<Collider> collidersToDestroy = new List<Collider>();
    int colliderFlickerIndex = 0;

    void Start()
    {
        rigidbody = GetComponent<Rigidbody>();

        //don't destroy it just drop it
        if (ObjectGrabber.carriedObject == gameObject)
            ObjectGrabber.carriedObject = null;

        //the equipped switch needs to be informed
        Socket.OnGrabbedMessage(gameObject, (HandType)(-1));

        //V: set target to own center of mass, but lazy (enables with parameter)
        if (shrinkTarget == Vector3.zero)
        {
            shrinkTarget = transform.position + (transform.rotation * rigidbody.centerOfMass);
        }

        //make sure we don't crash
        GetComponent<Rigidbody>().isKinematic = true;

        //V: lazily remove obi colliders to disable them and not to modify obirigidbodies
        foreach (var obiCollider in GetComponentsInChildren<Obi.ObiCollider>())
            DestroyImmediate(obiCollider);

        //remember colliders to remove to avoid messing with the shrinking physics
        foreach (var collider in GetComponentsInChildren<Collider>())
        {
            if (!collider.isTrigger)
                collidersToDestroy.Add(collider);
        }

        NetworkPlayer.Instance.RpcPlayAudioClip("trash_" + (lastSoundIndex + 1), shrinkTarget, 0.666f);
        // The sound cycles through trash_1 to trash_4.
        lastSoundIndex = (lastSoundIndex + 1) % 4;
    }

    void Update()
    {
        time += Time.deltaTime;
        if (time < 0.4f)
        {
            //also pull it together
            transform.localScale = Vector3.Lerp(transform.localScale, Vector3.zero, time);
            //V: don't normalize the lerp, but calculate the target position depending on the scaling and com, so it's superman smooth
            Vector3 trashTarget = shrinkTarget + Vector3.Scale(transform.position - rigidbody.worldCenterOfMass, transform.localScale);
            //V: doesn't center on target position if local position present, but center doesn't make sense because com
            transform.position = Vector3.Lerp(transform.position, trashTarget, time);
        }
        else
        {
            Object.Destroy(gameObject);
        }

        //remove colliders step by step to avoid scaling object as wildly
        for (int i = collidersToDestroy.Count - 1; i >= 0; i--)
        {
            //adjust mesh type
            Collider collider = collidersToDestroy[i];
            // Over the first two frames every collider goes trigger, then solid, then in the third
            // frame it is removed.
            if (colliderFlickerIndex < 2)
            {
                if (collider is MeshCollider meshCollider)
                {
                    //step 1 (off): avoid is-convex error when shrinking concave
                    meshCollider.convex = true;
                }
                //off -> on -> off
                collider.isTrigger = colliderFlickerIndex % 2 == 0;
            }
            else
            {
                //when off -> remove
                collidersToDestroy.Remove(collider);
                DestroyImmediate(collider);
            }
        }
        colliderFlickerIndex++;
    }

    //also called from items and obstacle debris
    public static void Destroy(GameObject target, Vector3 shrinkTarget = new Vector3())
    {
        //client has to ask the server to make everyone else's world a bit smaller
        if (NetworkPlayer.IsClientOnly)
        {
            var (objectId, indexInBundle) = NetworkPlayer.PackNetworkObject(target);
            NetworkSpawner.Instance.CmdShrinkDestroy(objectId, indexInBundle, shrinkTarget);
        }
        else
        {
            target.AddComponent<ObjectDestroyer>().shrinkTarget = shrinkTarget;
        }
    }
}
