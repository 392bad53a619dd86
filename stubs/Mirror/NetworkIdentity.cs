// Stand-in for Mirror's NetworkIdentity (Mirror is not on this machine; see NetworkServer.cs): the
// object's netId, its prefab's assetId and its network state, and the static table of spawned
// objects. The identities present when a scene has loaded are its scene objects, which the
// server spawns when it starts and after each scene load while it runs, as Mirror does for the
// scene the server is in.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace Mirror
{
	public sealed class NetworkIdentity : MonoBehaviour
	{
		// Every spawned object by netId (the server's and the host's client's table are one here).
		public static readonly Dictionary<uint, NetworkIdentity> spawned = new Dictionary<uint, NetworkIdentity>();

		// Serialized, so an instance keeps its prefab's id. A prefab has one from the start, as the
		// editor derives one from every prefab asset.
		Guid m_AssetId = Engine.creatingAssets ? Guid.NewGuid() : Guid.Empty;
		[NonSerialized] NetworkBehaviour[] m_Behaviours;
		[NonSerialized] internal bool sceneObject;

		[field: NonSerialized] public uint netId { get; internal set; }
		// Read by the object's NetworkBehaviours.
		[field: NonSerialized] internal bool isServer { get; set; }
		[field: NonSerialized] internal bool isClient { get; set; }
		[field: NonSerialized] internal bool hasAuthority { get; set; }
		[field: NonSerialized] public NetworkConnection connectionToClient { get; internal set; }

		public bool isLocalPlayer { get { return ClientScene.localPlayer == this; } }

		public Guid assetId
		{
			get
			{
				if (m_AssetId == Guid.Empty && gameObject != null && gameObject.m_IsAsset) m_AssetId = Guid.NewGuid();
				return m_AssetId;
			}
		}

		static NetworkIdentity ()
		{
			SceneManager.sceneLoaded += (scene, mode) => OnSceneLoaded();
		}

		// Re-reads the object's NetworkBehaviours (needed after adding one at run time).
		public void CreateNetworkBehavioursCache ()
		{
			m_Behaviours = GetComponents<NetworkBehaviour>();
		}

		// Calls a start callback on each of the object's NetworkBehaviours; an exception in one is
		// logged and the others still run.
		internal void Notify (Action<NetworkBehaviour> callback)
		{
			if (m_Behaviours == null) CreateNetworkBehavioursCache();
			foreach (NetworkBehaviour behaviour in m_Behaviours)
			{
				if (behaviour == null) continue;
				try { callback(behaviour); }
				catch (Exception e) { Debug.LogException(e); }
			}
		}

		internal void ResetClient ()
		{
			isClient = false;
			hasAuthority = false;
		}

		internal void ResetState ()
		{
			ResetClient();
			netId = 0;
			isServer = false;
			connectionToClient = null;
		}

		internal override void OnDestroyedInternal ()
		{
			base.OnDestroyedInternal();
			if (netId != 0 && spawned.TryGetValue(netId, out NetworkIdentity identity) && ReferenceEquals(identity, this))
				spawned.Remove(netId);
		}

		internal static IEnumerable<NetworkIdentity> Live ()
		{
			foreach (UnityEngine.Object found in Engine.FindObjects(typeof(NetworkIdentity), true))
			{
				var identity = (NetworkIdentity)found;
				if (!identity.gameObject.m_IsAsset) yield return identity;
			}
		}

		static void OnSceneLoaded ()
		{
			foreach (NetworkIdentity identity in Live())
				if (identity.netId == 0) identity.sceneObject = true;
			if (NetworkServer.active) NetworkServer.SpawnObjects();
		}
	}
}
