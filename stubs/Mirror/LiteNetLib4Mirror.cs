// Stand-in for LiteNetLib4Mirror (Mirror's UDP transport over LiteNetLib) and its bundled Open.Nat
// port mapping (neither is on this machine). The transport keeps its settings; its server socket
// is a flag (ServerStart/ServerStop), since nothing can connect through the stand-in. A client
// connect copies the address to clientAddress and makes one attempt per reconnect delay (0.5 s of
// real time); after maxConnectAttempts with no answer the client is disconnected. No router is
// found for port forwarding.
using LiteNetLib4Mirror.Open.Nat;
using System;
using UnityEngine;

namespace Mirror.LiteNetLib4Mirror
{
	public class LiteNetLib4MirrorTransport : Transport
	{
		const float ReconnectDelay = 0.5f;

		public static LiteNetLib4MirrorTransport Singleton;

		public string clientAddress = "127.0.0.1";
		public ushort port = 7777;
		public int maxConnectAttempts = 10;

		[NonSerialized] bool m_ServerActive;
		[NonSerialized] int m_Attempts = -1;
		[NonSerialized] float m_NextAttempt;

		void Awake ()
		{
			if (Singleton == null) Singleton = this;
		}

		void Update ()
		{
			if (m_Attempts < 0 || Time.realtimeSinceStartup < m_NextAttempt) return;
			if (m_Attempts < maxConnectAttempts)
			{
				m_Attempts++;
				m_NextAttempt = Time.realtimeSinceStartup + ReconnectDelay;
				return;
			}
			m_Attempts = -1;
			OnClientDisconnected?.Invoke();
		}

		public override bool ServerActive () { return m_ServerActive; }

		public override void ServerStart () { m_ServerActive = true; }

		public override void ServerStop () { m_ServerActive = false; }

		public override void ClientConnect (string address)
		{
			clientAddress = address;
			m_Attempts = 0;
			m_NextAttempt = Time.realtimeSinceStartup;
		}

		public override void ClientDisconnect () { m_Attempts = -1; }

		public override void Shutdown ()
		{
			m_ServerActive = false;
			m_Attempts = -1;
		}
	}

	public static class LiteNetLib4MirrorUtils
	{
		// Asks the router (UPnP) to forward the port; no router answers here.
		public static void ForwardPort (ushort port, NetworkProtocolType protocol, string description) { }

		// Removes the mappings made by ForwardPort; there are none.
		public static void ReleasePorts () { }
	}
}

namespace LiteNetLib4Mirror.Open.Nat
{
	public enum NetworkProtocolType { Tcp, Udp }
}
