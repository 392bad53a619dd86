// Stand-in for UnityEngine.SystemInfo (the Unity engine is not on this machine): the device's
// unique identifier, stable for this machine: a SHA-1 of the system's machine id (or, without one,
// of the machine and user names), as 40 hex digits like Unity's.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public static class SystemInfo
	{
		static string s_DeviceUniqueIdentifier;

		public static string deviceUniqueIdentifier
		{
			get
			{
				if (s_DeviceUniqueIdentifier == null)
				{
					string source = null;
					try { if (File.Exists("/etc/machine-id")) source = File.ReadAllText("/etc/machine-id").Trim(); }
					catch (IOException) { }
					if (string.IsNullOrEmpty(source)) source = Environment.MachineName + "/" + Environment.UserName;
					s_DeviceUniqueIdentifier = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(source))).ToLowerInvariant();
				}
				return s_DeviceUniqueIdentifier;
			}
		}
	}
}
