// Stand-in for Mirror's NetworkAnimator (Mirror is not on this machine): the Animator whose
// parameters it would send; nothing is sent here.
using UnityEngine;

namespace Mirror
{
	public class NetworkAnimator : NetworkBehaviour
	{
		public Animator animator;
	}
}
