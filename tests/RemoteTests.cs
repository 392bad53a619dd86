using System;
using System.Collections;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using Mirror;
using SkiaSharp;
using UnityEngine;
using Xunit;

namespace MelreRa.Tests
{
	public class RemoteTests
	{
		const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

		// The managers keep their cache folders, found at their first start, for the process; a
		// test game starts in a folder of its own, so they are made to find that folder's.
		static void Forget (Type type, params string[] fields)
		{
			foreach (string name in fields)
			{
				FieldInfo field = type.GetField(name, Private);
				field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
			}
		}

		// The texture manager's cache folders, and the images the host found for each source, which
		// it keeps for the session (the process here; the room's poster asks at every start).
		internal static void ForgetImages ()
		{
			Forget(typeof(RemoteTextureManager), "localCacheDir");
			foreach (string map in new[] { "sessionTextureMap", "sessionTextureSettingsMap" })
				((IDictionary)typeof(RemoteTextureManager).GetField(map, Private).GetValue(null)).Clear();
		}

		// The scene's manager, or one made as the scene would hold it.
		static T Manager<T> () where T : NetworkBehaviour
		{
			T manager = UnityEngine.Object.FindObjectOfType<T>();
			if (manager != null) return manager;
			var go = new GameObject(typeof(T).Name, typeof(NetworkIdentity), typeof(T));
			NetworkServer.Spawn(go);
			return go.GetComponent<T>();
		}

		// A 600 x 600 PNG of noise (too big to be sent as it is).
		internal static void WriteImage (string path)
		{
			var pixels = new byte[600 * 600 * 4];
			new System.Random(1).NextBytes(pixels);
			using (var bitmap = new SKBitmap(new SKImageInfo(600, 600, SKColorType.Rgba8888, SKAlphaType.Opaque)))
			{
				System.Runtime.InteropServices.Marshal.Copy(pixels, 0, bitmap.GetPixels(), pixels.Length);
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				using (FileStream file = File.Create(path))
					bitmap.Encode(file, SKEncodedImageFormat.Png, 100);
			}
		}

		// A custom poster asked for by its source (written with Windows separators, as the room's
		// objects name it) is resized by the host to a 512 square JPEG in its local cache, named by
		// a hash, with the tiling and offset of its sidecar.
		[Fact]
		public void HostResizesACustomPosterIntoItsLocalCache ()
		{
			using (new Game(folder =>
			{
				ForgetImages();
				WriteImage("Custom/Posters/poster.png");
				File.WriteAllText("Custom/Posters/poster.txt", "tiling_x = \"2\"\noffset_y = \"0.5\"\n");
			}))
			{
				Manager<RemoteTextureManager>();
				// The room's poster asks for it.
				string source = "Custom\\Posters\\poster";
				Vector4 uv = new Vector4(1, 1, 0, 0);
				Assert.True(Game.FramesUntil(() =>
				{
					RemoteTextureManager.LoadRemoteUV(source, ref uv);
					return uv.x != 1f;
				}));
				Assert.Equal(new Vector4(2f, 1f, 0f, 0.5f), uv);
				string cached = Assert.Single(Directory.GetFiles("Saved Data/Cache/Local"));
				Assert.Matches("^[0-9a-f]{32}\\.jpg$", Path.GetFileName(cached));
				using (SKCodec codec = SKCodec.Create(cached))
				{
					Assert.Equal(SKEncodedImageFormat.Jpeg, codec.EncodedFormat);
					Assert.Equal(new SKSizeI(512, 512), codec.Info.Size);
				}
			}
		}

		// An image that does not decode is answered as missing: whoever waits for it is told.
		[Fact]
		public void ImageThatDoesNotDecodeEndsItsRequestWithAnError ()
		{
			using (new Game(folder =>
			{
				ForgetImages();
				Directory.CreateDirectory("Custom/Misc");
				File.WriteAllText("Custom/Misc/broken.png", "not an image");
			}))
			{
				Manager<RemoteTextureManager>();
				RemoteTextureManager.RemoteTexture remote = RemoteTextureManager.GetRemoteTexture("Custom\\Misc\\broken");
				Assert.True(Game.FramesUntil(() => remote.isDone));
				Assert.True(remote.isError);
			}
		}

		// The host's own core is used as it is (same CRC); a client asking for it gets it zipped
		// in the local cache under its CRC; the CRC whitelist the host fetched is kept there too.
		[Fact]
		public void HostPublishesItsCoreZippedUnderItsCrc ()
		{
			using (new Game(folder =>
			{
				Forget(typeof(RemoteTextureManager), "localCacheDir");
				Forget(typeof(RemoteCoreManager), "localCacheDir", "crcWhitelist", "crcWhitelistIsLoaded");
				Directory.CreateDirectory("Retroarch/cores");
				File.WriteAllText("Retroarch/cores/alpha_libretro.dll", "123456789");
				File.WriteAllText("whitelist.txt", "CBF43926\n");
				Directory.CreateDirectory("Saved Data");
				Settings.WriteKey("crc_whitelist_url", new Uri(Path.GetFullPath("whitelist.txt")).AbsoluteUri);
			}))
			{
				// The texture manager makes the cache folders.
				Manager<RemoteTextureManager>();
				RemoteCoreManager manager = Manager<RemoteCoreManager>();
				RemoteCoreManager.RemoteCore core = RemoteCoreManager.GetRemoteCore("alpha_libretro");
				Assert.True(Game.FramesUntil(() => core.isDone));
				Assert.Equal("cores/alpha_libretro.dll", core.corePath);

				// A client's request, as the host receives it.
				typeof(RemoteCoreManager).GetMethod("CmdRequestRemoteCore", Private).Invoke(manager, new object[] { "alpha_libretro" });
				string zip = "Saved Data/Cache/Local/alpha_libretro_CBF43926.zip";
				Assert.True(Game.FramesUntil(() => File.Exists(zip)));
				using (ZipArchive archive = ZipFile.OpenRead(zip))
				using (var reader = new StreamReader(archive.GetEntry("alpha_libretro.dll").Open()))
					Assert.Equal("123456789", reader.ReadToEnd());

				RemoteCoreManager.LoadCRCWhitelist();
				Assert.True(Game.FramesUntil(() => File.Exists("Saved Data/Cache/Local/corecrc.txt")));
				Assert.Equal("CBF43926\n", File.ReadAllText("Saved Data/Cache/Local/corecrc.txt"));
			}
		}
	}
}
