/*
 * Forwards Unity's trigger enter and exit callbacks to whatever delegates other code assigns; with
 * none assigned, the events are simply ignored.
 */
using UnityEngine;

public class OnTriggerListener : MonoBehaviour
{
    public OnTriggerEnterDelegate onTriggerEnterDelegate;
    public OnTriggerExitDelegate onTriggerExitDelegate;

    private void OnTriggerEnter(Collider other)
    {
        onTriggerEnterDelegate?.Invoke(other);
    }

    private void OnTriggerExit(Collider other)
    {
        onTriggerExitDelegate?.Invoke(other);
    }

    public delegate void OnTriggerEnterDelegate(Collider other);

    public delegate void OnTriggerExitDelegate(Collider other);
}
