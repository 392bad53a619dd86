/*
 * Networked secret: when a rigidbody named "Radio…" enters the trigger on the server, a synced
 * flag is set. The flag's hook raises the target from 1.7 units below its spot back into place.
 * Clients joining afterwards replay the rise, and disabling hides and resets the target.
 */
using Mirror;
using System.Collections;
using UnityEngine;

public class Cusack : NetworkBehaviour
{
	public GameObject target;

	private Vector3 originalPosition;

	[SyncVar(hook = nameof(OnTriggered))]
	private bool triggered;

	private void Awake()
	{
		originalPosition = target.transform.position;
	}

	private void OnDisable()
	{
		target.SetActive(false);
		target.transform.position = originalPosition;
	}

	public override void OnStartClient()
	{
		// Clients that join after the trigger start the rise here from the already-true flag.
		if (isClientOnly && triggered)
		{
			StartCoroutine(Trigger());
		}
	}

	private void OnTriggerEnter(Collider other)
	{
		// Only the server sets the flag, only once, and only when random events are at 1 or more.
		if (triggered || target == null || !enabled || isClientOnly || Settings.RandomEvents < 1) return;
		if (other.attachedRigidbody != null && other.attachedRigidbody.name.StartsWith("Radio"))
		{
			triggered = true;
		}
	}

	private void OnTriggered(bool oldTriggered, bool newTriggered)
	{
		// A change within the first 3 s after a load counts no secret.
		if (Time.timeSinceLevelLoad > 3) GameManager.SecretFound();

		StartCoroutine(Trigger());
	}

	private IEnumerator Trigger()
	{
		Vector3 startPos = originalPosition - new Vector3(0, 1.7f, 0);

		target.transform.position = startPos;

		target.SetActive(true);

		while (true)
		{

			// Covers 3% of the remaining distance each frame, slowing down and stopping within
			// 0.01 units.
			target.transform.position = Vector3.Lerp(target.transform.position, originalPosition, 0.03f);

			if (Vector3.Distance(target.transform.position, originalPosition) < 0.01f) break;

			yield return null;
		}
	}
}
