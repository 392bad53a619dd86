// Stand-in for UnityEngine.Camera (the Unity engine is not on this machine): draws nothing, keeps
// its settings and command buffers. Each frame, after LateUpdate, every enabled camera "renders" as
// in Unity's player loop (StandIn.Engine.Frame calls RenderCameras): the static onPreCull and
// onPostRender callbacks run for it (and so they do for Render()).
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		public delegate void CameraCallback (Camera cam);

		public static CameraCallback onPreCull;
		public static CameraCallback onPostRender;

		[NonSerialized] Dictionary<CameraEvent, List<CommandBuffer>> m_CommandBuffers = new Dictionary<CameraEvent, List<CommandBuffer>>();

		// The first enabled camera tagged "MainCamera".
		public static Camera main
		{
			get
			{
				foreach (Camera camera in FindObjectsOfType<Camera>())
					if (camera.isActiveAndEnabled && camera.CompareTag("MainCamera")) return camera;
				return null;
			}
		}

		public float fieldOfView { get; set; } = 60f;

		public float nearClipPlane { get; set; } = 0.3f;

		public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);

		public RenderTexture targetTexture { get; set; }

		public float aspect
		{
			get
			{
				if (targetTexture != null) return (float)targetTexture.width / targetTexture.height;
				return (float)Screen.width / Screen.height;
			}
		}

		// The pixel a point projects to through this perspective camera; z is its depth in front.
		public Vector3 WorldToScreenPoint (Vector3 position)
		{
			Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float width = targetTexture != null ? targetTexture.width : Screen.width;
			float height = targetTexture != null ? targetTexture.height : Screen.height;
			float pixelsPerUnit = height * 0.5f / Mathf.Tan(fieldOfView * 0.5f * Mathf.PI / 180f);
			return new Vector3(width * 0.5f + p.x / p.z * pixelsPerUnit, height * 0.5f + p.y / p.z * pixelsPerUnit, p.z);
		}

		// Nothing is drawn; the callbacks run as for a real render.
		public void Render ()
		{
			onPreCull?.Invoke(this);
			onPostRender?.Invoke(this);
		}

		public void AddCommandBuffer (CameraEvent evt, CommandBuffer buffer)
		{
			if (!m_CommandBuffers.TryGetValue(evt, out List<CommandBuffer> list))
				m_CommandBuffers[evt] = list = new List<CommandBuffer>();
			list.Add(buffer);
		}

		public void RemoveCommandBuffer (CameraEvent evt, CommandBuffer buffer)
		{
			if (m_CommandBuffers.TryGetValue(evt, out List<CommandBuffer> list)) list.Remove(buffer);
		}

		internal static void RenderCameras ()
		{
			if (onPreCull == null && onPostRender == null) return;
			foreach (Camera camera in FindObjectsOfType<Camera>())
			{
				if (!camera || !camera.isActiveAndEnabled) continue;
				try { camera.Render(); }
				catch (Exception e) { Debug.LogException(e); }
			}
		}
	}
}
