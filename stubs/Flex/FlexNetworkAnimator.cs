// Stand-in for FlexNetworkAnimator, a Mirror add-on that syncs an Animator (not on this machine):
// it keeps the Animator set on it; nothing is sent.
using Mirror;
using UnityEngine;

public class FlexNetworkAnimator : NetworkBehaviour
{
	public Animator animator { get; set; }
}
