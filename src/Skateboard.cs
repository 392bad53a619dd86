/*
 * Adds side grip to a skateboard's rigidbody and spins its wheel models. Each frame, a wheel with
 * ground just below it damps sideways velocity and takes a spin speed from its forward velocity. A
 * wheel off the ground lets its spin decay.
 */
using UnityEngine;

public class Skateboard : MonoBehaviour
{
    public Rigidbody rigidbody;
    public Transform[] wheels;

    private float[] velocities = new float[4];

    void Awake()
    {
        if (rigidbody == null)
        {
            Destroy(this);
        }
    }

    void Update()
    {
        for (int i = 0; i < wheels.Length; i++)
        {
            if (!rigidbody.IsSleeping() &&
                Physics.Raycast(wheels[i].position, -rigidbody.transform.up, rigidbody.transform.localScale.z * 0.022f, -1, QueryTriggerInteraction.Ignore))
            {
                Debug.DrawRay(wheels[i].position, -rigidbody.transform.up * rigidbody.transform.localScale.z * 0.022f, Color.red);
                Vector3 pointVelocity = rigidbody.GetPointVelocity(wheels[i].position);
                Vector3 localVelocity = transform.InverseTransformDirection(pointVelocity);
                // The push is a velocity change of 10% of the negative local sideways speed, so
                // sideslip shrinks each frame. For example, 0.5 sideways gives a -0.05 push.
                Vector3 sideForce = transform.TransformDirection(new Vector3(-localVelocity.x * 0.1f, 0f, 0f));
                velocities[i] = localVelocity.z * 15f;

                if (pointVelocity.sqrMagnitude > 0.001f)
                {
                    rigidbody.AddForceAtPosition(sideForce, wheels[i].position, ForceMode.VelocityChange);
                }
            }
            else
            {
                // Off the ground, spin decays 1% per frame. Below 0.1 degrees per frame, the wheel
                // is no longer rotated.
                velocities[i] *= 0.99f;
            }

            if (Mathf.Abs(velocities[i]) > 0.1f)
            {
                wheels[i].Rotate(0f, 0f, velocities[i]);
            }
        }
    }
}
