// Stand-in for FlexNetworkTransform, a Mirror add-on that syncs a transform (not on this machine),
// with the members the game gives it: the transform it drives, and a frozen state that any client
// may set. The state is kept; the transform sync itself is the network's and does nothing here.
using Mirror;
using UnityEngine;

public class FlexNetworkTransform : NetworkBehaviour
{
	Transform m_TargetTransform;

	[SyncVar] public bool frozen;

	// The transform it syncs: its own unless set (a compound object's root drives its children).
	public Transform TargetTransform
	{
		get { return m_TargetTransform != null ? m_TargetTransform : transform; }
		set { m_TargetTransform = value; }
	}

	[Command(ignoreAuthority = true)]
	public void CmdFreeze (bool freeze)
	{
		frozen = freeze;
	}

	// Finds the FlexNetworkTransform that drives the target, on the target's object or a parent.
	public static bool FindFlex (Transform target, out FlexNetworkTransform flex)
	{
		flex = null;
		for (Transform t = target; t != null; t = t.parent)
		{
			foreach (FlexNetworkTransform candidate in t.GetComponents<FlexNetworkTransform>())
			{
				if (candidate.TargetTransform != target) continue;
				flex = candidate;
				return true;
			}
		}
		return false;
	}

	public static bool IsFrozen (Transform target)
	{
		return FindFlex(target, out FlexNetworkTransform flex) && flex.frozen;
	}
}
