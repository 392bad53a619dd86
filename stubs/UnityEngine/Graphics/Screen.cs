// Stand-in for Unity's Screen, Resolution, QualitySettings and GUIUtility.systemCopyBuffer (the
// Unity engine is not on this machine). There is no display: the stand-in reports a 1920x1080
// 60 Hz desktop and a window that starts at Unity's default player size (1024x768, windowed);
// SetResolution and fullScreen change what it reports. The copy buffer is kept in memory.
namespace UnityEngine
{
	public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }

	public struct Resolution
	{
		public int width;
		public int height;
		public int refreshRate;

		public override string ToString () { return width + " x " + height + " @ " + refreshRate + "Hz"; }
	}

	public static class Screen
	{
		static readonly Resolution s_Desktop = new Resolution { width = 1920, height = 1080, refreshRate = 60 };
		static int s_Width = 1024, s_Height = 768;
		static FullScreenMode s_Mode = FullScreenMode.Windowed;

		public static int width { get { return s_Width; } }

		public static int height { get { return s_Height; } }

		public static Resolution currentResolution { get { return s_Desktop; } }

		// The desktop's modes, smallest first, as Unity lists them.
		public static Resolution[] resolutions
		{
			get
			{
				int[,] sizes = { { 640, 480 }, { 800, 600 }, { 1024, 768 }, { 1280, 720 }, { 1280, 1024 }, { 1366, 768 }, { 1600, 900 }, { 1920, 1080 } };
				var list = new Resolution[sizes.GetLength(0)];
				for (int i = 0; i < list.Length; i++) list[i] = new Resolution { width = sizes[i, 0], height = sizes[i, 1], refreshRate = 60 };
				return list;
			}
		}

		public static bool fullScreen
		{
			get { return s_Mode != FullScreenMode.Windowed; }
			set { s_Mode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed; }
		}

		public static void SetResolution (int width, int height, FullScreenMode fullscreenMode, int preferredRefreshRate)
		{
			if (width <= 0 || height <= 0) return;
			s_Width = width;
			s_Height = height;
			s_Mode = fullscreenMode;
		}
	}

	public enum ShadowProjection { CloseFit = 0, StableFit = 1 }

	public static class QualitySettings
	{
		public static int vSyncCount { get; set; } = 1;

		public static ShadowProjection shadowProjection { get; set; } = ShadowProjection.StableFit;
	}

	public class GUIUtility
	{
		static string s_CopyBuffer = "";

		public static string systemCopyBuffer
		{
			get { return s_CopyBuffer; }
			set { s_CopyBuffer = value ?? ""; }
		}
	}
}
