// Stand-in for UnityEngine.Rendering (the Unity engine is not on this machine): command buffers
// record nothing (nothing is drawn), the enums carry Unity's values, and AsyncGPUReadback answers
// the pixels a RenderTexture holds (what Blit copied into it) at once.
using System;
using Unity.Collections;

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }

	public enum BlendMode
	{
		Zero = 0,
		One = 1,
		DstColor = 2,
		SrcColor = 3,
		OneMinusDstColor = 4,
		SrcAlpha = 5,
		OneMinusSrcColor = 6,
		DstAlpha = 7,
		OneMinusDstAlpha = 8,
		SrcAlphaSaturate = 9,
		OneMinusSrcAlpha = 10
	}

	public enum LightShadowResolution { FromQualitySettings = -1, Low = 0, Medium = 1, High = 2, VeryHigh = 3 }

	public enum ReflectionProbeRefreshMode { OnAwake = 0, EveryFrame = 1, ViaScripting = 2 }

	public enum ReflectionProbeTimeSlicingMode { AllFacesAtOnce = 0, IndividualFaces = 1, NoTimeSlicing = 2 }

	public enum CameraEvent
	{
		BeforeDepthTexture = 0,
		AfterDepthTexture = 1,
		BeforeDepthNormalsTexture = 2,
		AfterDepthNormalsTexture = 3,
		BeforeGBuffer = 4,
		AfterGBuffer = 5,
		BeforeLighting = 6,
		AfterLighting = 7,
		BeforeFinalPass = 8,
		AfterFinalPass = 9,
		BeforeForwardOpaque = 10,
		AfterForwardOpaque = 11,
		BeforeImageEffectsOpaque = 12,
		AfterImageEffectsOpaque = 13,
		BeforeSkybox = 14,
		AfterSkybox = 15,
		BeforeForwardAlpha = 16,
		AfterForwardAlpha = 17,
		BeforeImageEffects = 18,
		AfterImageEffects = 19,
		AfterEverything = 20,
		BeforeReflections = 21,
		AfterReflections = 22,
		BeforeHaloAndLensFlares = 23,
		AfterHaloAndLensFlares = 24
	}

	public enum BuiltinRenderTextureType
	{
		PropertyName = -4,
		BufferPtr = -3,
		RenderTexture = -2,
		BindableTexture = -1,
		None = 0,
		CurrentActive = 1,
		CameraTarget = 2,
		Depth = 3,
		DepthNormals = 4,
		ResolvedDepth = 5,
		PrepassNormalsSpec = 7,
		PrepassLight = 8,
		PrepassLightSpec = 9,
		GBuffer0 = 10,
		GBuffer1 = 11,
		GBuffer2 = 12,
		GBuffer3 = 13,
		Reflections = 14,
		MotionVectors = 15,
		GBuffer4 = 16,
		GBuffer5 = 17,
		GBuffer6 = 18,
		GBuffer7 = 19
	}

	// Names a render target: a built-in one or a temporary one by property id.
	public struct RenderTargetIdentifier
	{
		readonly BuiltinRenderTextureType m_Type;
		readonly int m_NameID;

		public RenderTargetIdentifier (BuiltinRenderTextureType type)
		{
			m_Type = type;
			m_NameID = -1;
		}

		public RenderTargetIdentifier (int nameID)
		{
			m_Type = BuiltinRenderTextureType.PropertyName;
			m_NameID = nameID;
		}

		public static implicit operator RenderTargetIdentifier (BuiltinRenderTextureType type) { return new RenderTargetIdentifier(type); }

		public static implicit operator RenderTargetIdentifier (int nameID) { return new RenderTargetIdentifier(nameID); }

		public override string ToString () { return m_Type + " " + m_NameID; }
	}

	// A list of rendering commands for a camera to run; nothing is drawn, so nothing is kept.
	public class CommandBuffer : IDisposable
	{
		public string name { get; set; } = "";

		public void Clear () { }

		public void ClearRenderTarget (bool clearDepth, bool clearColor, Color backgroundColor) { }

		public void EnableShaderKeyword (string keyword) { }

		public void DisableShaderKeyword (string keyword) { }

		public void GetTemporaryRT (int nameID, int width, int height, int depthBuffer, FilterMode filter) { }

		public void GetTemporaryRT (int nameID, int width, int height, int depthBuffer, FilterMode filter, RenderTextureFormat format) { }

		public void ReleaseTemporaryRT (int nameID) { }

		public void SetRenderTarget (RenderTargetIdentifier rt) { }

		public void SetGlobalTexture (string name, RenderTargetIdentifier value) { }

		public void Blit (RenderTargetIdentifier source, RenderTargetIdentifier dest) { }

		public void Blit (RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat) { }

		public void DrawRenderer (Renderer renderer, Material material, int submeshIndex = 0, int shaderPass = -1) { }

		public void Dispose () { }
	}

	// A readback of a texture's pixels; here it completes when it is requested.
	public struct AsyncGPUReadbackRequest
	{
		readonly Color32[] m_Pixels;

		internal AsyncGPUReadbackRequest (Color32[] pixels) { m_Pixels = pixels; }

		public bool done { get { return true; } }

		public bool hasError { get { return m_Pixels == null; } }

		public NativeArray<T> GetData<T> (int layer = 0) where T : struct
		{
			if (m_Pixels == null) throw new InvalidOperationException("Cannot access the data as it is not available");
			// Unity's GetData<T> takes the readback bytes as any struct type T. This stub hands
			// out only Color32 and throws for every other T.
			if (typeof(T) != typeof(Color32)) throw new ArgumentException("Only Color32 data is available from the stand-in's readback.");
			return new NativeArray<T>((T[])(object)m_Pixels);
		}
	}

	public static class AsyncGPUReadback
	{
		public static AsyncGPUReadbackRequest Request (Texture src, int mipIndex = 0)
		{
			switch (src)
			{
				case RenderTexture rt: return new AsyncGPUReadbackRequest((Color32[])rt.Pixels().Clone());
				// The mipIndex argument is ignored: both cases copy level 0, whereas Unity reads
				// back the mip level it is asked for.
				case Texture2D t: return new AsyncGPUReadbackRequest((Color32[])t.Level(0).Clone());
				default: return new AsyncGPUReadbackRequest(null);
			}
		}
	}
}
