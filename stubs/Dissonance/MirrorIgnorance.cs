// Stand-in for Dissonance's Mirror integration (MirrorIgnorance; not on this machine): the voice
// network component and the player component. The voice network carries nothing here, so
// reconnecting does nothing.
using Mirror;
using UnityEngine;

namespace Dissonance.Integrations.MirrorIgnorance
{
	public class MirrorIgnoranceCommsNetwork : MonoBehaviour
	{
		public static MirrorIgnoranceCommsNetwork Instance { get; private set; }

		void Awake ()
		{
			Instance = this;
		}

		// Restarts the voice session over the current connection.
		public static void Reconnect () { }
	}

	public class MirrorIgnorancePlayer : NetworkBehaviour
	{
		// The player's id in the voice session, known once it has joined it (never, here).
		public string PlayerId { get; private set; }

		// Has every player rejoin the voice session.
		public static void ReconnectVoices () { }
	}
}
