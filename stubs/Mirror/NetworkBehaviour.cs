// Stand-in for Mirror's NetworkBehaviour (Mirror is not on this machine; see NetworkServer.cs for
// how the game runs as a host in one process): the network state of the object's NetworkIdentity
// and the start callbacks, which NetworkServer and ClientScene call.
using System;
using UnityEngine;

namespace Mirror
{
	[RequireComponent(typeof(NetworkIdentity))]
	public class NetworkBehaviour : MonoBehaviour
	{
		[NonSerialized] NetworkIdentity m_Identity;

		public NetworkBehaviour ()
		{
			SyncVarHooks.Watch(this);
		}

		public NetworkIdentity netIdentity
		{
			get
			{
				if (m_Identity == null) m_Identity = GetComponent<NetworkIdentity>();
				return m_Identity;
			}
		}

		public bool isServer { get { return netIdentity != null && netIdentity.isServer; } }

		public bool isClientOnly { get { return netIdentity != null && netIdentity.isClient && !netIdentity.isServer; } }

		public bool isLocalPlayer { get { return netIdentity != null && netIdentity.isLocalPlayer; } }

		public bool hasAuthority { get { return netIdentity != null && netIdentity.hasAuthority; } }

		public NetworkConnection connectionToClient { get { return netIdentity != null ? netIdentity.connectionToClient : null; } }

		// Called when the object is spawned on the server.
		public virtual void OnStartServer () { }

		// Called when the object is spawned on the client (the host's client too).
		public virtual void OnStartClient () { }

		// Called on the client that owns the object.
		public virtual void OnStartAuthority () { }

		// Called on the client whose player this is.
		public virtual void OnStartLocalPlayer () { }
	}
}
