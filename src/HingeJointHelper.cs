/*
 * Sets up a hinge while its connected body sits at a stored pose, then puts that body back where
 * it was.
 */
using UnityEngine;
using Mirror;

public class HingeJointHelper : MonoBehaviour
{
    [SerializeField] private Vector3 initPosition;
    [SerializeField] private Vector3 initRotation;
    private HingeJoint hinge;

    void Awake()
    {
        hinge = GetComponent<HingeJoint>();
        // Without a HingeJoint the helper removes itself before Start would use hinge.
        if (!hinge)
            DestroyImmediate(this);
    }

    void Start()
    {
        //offline-server gets the player from Lan is unkinematic, so do it here
        if (!NetworkServer.active)
        {
            GetComponent<Rigidbody>().isKinematic = true;
            hinge.connectedBody.isKinematic = true;
        }

        var connected = hinge.connectedBody;
        var parent = hinge.connectedBody.transform.parent;
        var position = hinge.connectedBody.transform.localPosition;
        var rotation = hinge.connectedBody.transform.localRotation;

        // The connected body is moved under this object to initPosition and initRotation, and the
        // joint is reassigned while it sits there.
        connected.transform.parent = transform;
        connected.transform.localPosition = initPosition;
        connected.transform.localRotation = Quaternion.Euler(initRotation);

        //don't add twice because warning
        hinge.connectedBody = null;
        hinge.connectedBody = connected;

        // The original parent and local pose are restored after the reassignment.
        connected.transform.parent = parent;
        connected.transform.localPosition = position;
        connected.transform.localRotation = rotation;
    }
}
