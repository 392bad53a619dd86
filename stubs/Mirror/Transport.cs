// Stand-in for Mirror's Transport base class (Mirror is not on this machine): the component that
// would carry the messages. NetworkManager makes the one on its object the active transport.
using System;
using UnityEngine;

namespace Mirror
{
	public abstract class Transport : MonoBehaviour
	{
		public static Transport activeTransport;

		// Raised when the client's connection closes or could not be made.
		[NonSerialized] public Action OnClientDisconnected;

		public abstract bool ServerActive ();

		public abstract void ServerStart ();

		public abstract void ServerStop ();

		public abstract void ClientConnect (string address);

		public abstract void ClientDisconnect ();

		public abstract void Shutdown ();
	}
}
