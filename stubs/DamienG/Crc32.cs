// Working replacement for DamienG's Crc32 (DamienG.Security.Cryptography, not available here): a
// CRC-32 (IEEE 802.3, reflected polynomial 0xEDB88320) as a HashAlgorithm, written from the
// algorithm, plus FormatCRC32Result, which RemoteCoreManager uses to turn the hash into text.
using System;
using System.Security.Cryptography;
using System.Text;

namespace DamienG.Security.Cryptography
{
	public sealed class Crc32 : HashAlgorithm
	{
		private const uint Polynomial = 0xEDB88320u;
		private const uint Seed = 0xFFFFFFFFu;
		private static readonly uint[] table = BuildTable();

		private uint hash;

		public Crc32()
		{
			HashSizeValue = 32;
			Initialize();
		}

		public override void Initialize()
		{
			hash = Seed;
		}

		protected override void HashCore(byte[] array, int ibStart, int cbSize)
		{
			uint crc = hash;
			int end = ibStart + cbSize;
			for (int i = ibStart; i < end; i++)
			{
				crc = (crc >> 8) ^ table[(crc ^ array[i]) & 0xFF];
			}
			hash = crc;
		}

		protected override byte[] HashFinal()
		{
			uint value = hash ^ 0xFFFFFFFFu;
			return new byte[]
			{
				(byte)(value >> 24),
				(byte)(value >> 16),
				(byte)(value >> 8),
				(byte)value
			};
		}

		// The hash's bytes as hex digits, in uppercase (e.g. "CBF43926"), as the game's CRC strings are.
		public static string FormatCRC32Result(byte[] result)
		{
			StringBuilder text = new StringBuilder(result.Length * 2);
			foreach (byte b in result)
			{
				text.Append(b.ToString("X2"));
			}
			return text.ToString();
		}

		private static uint[] BuildTable()
		{
			uint[] t = new uint[256];
			for (uint n = 0; n < 256; n++)
			{
				uint c = n;
				for (int k = 0; k < 8; k++)
				{
					c = (c & 1) != 0 ? (c >> 1) ^ Polynomial : c >> 1;
				}
				t[n] = c;
			}
			return t;
		}
	}
}
