/*
 * Keeps a logo upright as its parent is tilted. A coroutine checks the orientation once a second
 * and picks a target angle, and Update eases the logo's z rotation toward that angle every frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PS2LogoRotator : MonoBehaviour
{
    private const float THRESHOLD = 0.65f;

    public Transform logo;

    private float rotation;

    private float rotationTarget;

    void Start()
    {
        StartCoroutine(SlowUpdate());
    }
    // Update is called once per frame
    void Update()
    {
        if (rotation != rotationTarget)
        {
            rotation = Mathf.LerpAngle(rotation, rotationTarget, Time.deltaTime * 5f);
            // Within 5 degrees the rotation snaps to the target, so the inequality check above
            // stops further updates.
            if(Mathf.Abs(rotation - rotationTarget) < 5f)
            {
                rotation = rotationTarget;
            }
            logo.localRotation = Quaternion.Euler(0f, 0f, rotation);
        }
    }

    WaitForSeconds slowUpdateWait = new WaitForSeconds(1f);
    private IEnumerator SlowUpdate()
    {
        while (true)
        {
            if (transform == null)
            {
                yield break;
            }
            float dotUp = Vector3.Dot(transform.up, Vector3.up);
            // Upright (up dot above 0.65) gives a target of 0. If right points down past that
            // threshold, the target is 90. Otherwise the previous target stays.
            float dotRight = Vector3.Dot(transform.right, Vector3.up);
            if (dotUp > THRESHOLD)
            {
                rotationTarget = 0f;
            }
            else if (dotRight < -THRESHOLD)
            {
                rotationTarget = 90f;
            }
            yield return slowUpdateWait;
        }
    }
}
