// Stand-in for the RetroArch emulator program (not available here), which the game starts as
// Retroarch/retroarch.exe. It takes RetroArch's command line (-L <core>, the content path,
// --appendconfig <file|file...>, --host, --connect <address>, --port <n>, --nick <name>; other
// flags are ignored), prints what it was asked to run, then listens on 127.0.0.1 on the UDP
// command port (network_cmd_port in the appended config, default 55355), prints each command it
// receives, and exits when it receives QUIT. While it listens it announces a Spout sender of a
// 640x480 picture (none is drawn) under spout_sender_name from the appended config, as a file of
// that name in the "spout-senders" folder of the system's temp folder holding "<pid> <width>
// <height>" (the Spout stand-in's format); the file is deleted when it quits, and a killed
// emulator's file is passed over by its pid.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace RetroarchStandIn
{
	public static class Program
	{
		private const int DefaultCommandPort = 55355;
		private const int DefaultNetplayPort = 55435;

		// Flags of RetroArch's that take a value, so that the value is not taken for the content path.
		private static readonly HashSet<string> ignoredWithValue = new HashSet<string>
		{
			"-c", "--config", "-s", "--save", "-S", "--savestate", "-e", "--entryslot", "-r", "--record",
			"--size", "--subsystem", "--log-file", "--max-frames", "--max-frames-ss-path", "--recordconfig"
		};

		public static int Main(string[] args)
		{
			string core = null, content = null, appendConfig = null, connect = null, nick = null, port = null;
			bool host = false;

			for (int i = 0; i < args.Length; i++)
			{
				string arg = args[i];
				string value = null;
				int equals = arg.IndexOf('=');
				if (arg.StartsWith("--") && equals > 0)
				{
					value = arg.Substring(equals + 1);
					arg = arg.Substring(0, equals);
				}

				switch (arg)
				{
					case "-L":
					case "--libretro":
						core = value ?? Next(args, ref i);
						break;
					case "--appendconfig":
						appendConfig = value ?? Next(args, ref i);
						break;
					case "-H":
					case "--host":
						host = true;
						break;
					case "-C":
					case "--connect":
						connect = value ?? Next(args, ref i);
						break;
					case "--port":
						port = value ?? Next(args, ref i);
						break;
					case "--nick":
						nick = value ?? Next(args, ref i);
						break;
					default:
						if (ignoredWithValue.Contains(arg))
						{
							if (value == null)
							{
								Next(args, ref i);
							}
						}
						else if (!arg.StartsWith("-") && content == null)
						{
							content = arg;
						}
						break;
				}
			}

			Dictionary<string, string> config = ReadConfigs(appendConfig);
			int commandPort = DefaultCommandPort;
			string configPort;
			if (config.TryGetValue("network_cmd_port", out configPort) && (!int.TryParse(configPort, out commandPort) || commandPort < 1 || commandPort > 65535))
			{
				commandPort = DefaultCommandPort;
			}

			int netplayPort;
			if (port == null || !int.TryParse(port, out netplayPort))
			{
				netplayPort = DefaultNetplayPort;
			}

			string mode = host ? "host" : connect != null ? "client" : "local";
			StringBuilder line = new StringBuilder("retroarch stand-in:");
			line.Append(" core=").Append(core ?? "(none)");
			line.Append(" content=").Append(content ?? "(none)");
			line.Append(" mode=").Append(mode);
			line.Append(" port=").Append(netplayPort);
			if (connect != null)
			{
				line.Append(" connect=").Append(connect);
			}
			if (nick != null)
			{
				line.Append(" nick=").Append(nick);
			}
			Print(line.ToString());

			UdpClient socket;
			try
			{
				socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, commandPort));
			}
			catch (SocketException e)
			{
				Console.Error.WriteLine("retroarch stand-in: cannot listen on udp " + commandPort + ": " + e.Message);
				return 1;
			}

			string sender = null;
			if (config.TryGetValue("spout_sender_name", out string senderName) && senderName.Length > 0)
			{
				sender = Path.Combine(Path.GetTempPath(), "spout-senders", senderName);
				Directory.CreateDirectory(Path.GetDirectoryName(sender));
				File.WriteAllText(sender, Environment.ProcessId + " 640 480");
			}

			using (socket)
			{
				Print("listening on udp " + commandPort);
				IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
				try
				{
					while (true)
					{
						byte[] data = socket.Receive(ref from);
						string text = Encoding.UTF8.GetString(data).TrimEnd('\r', '\n', '\0');
						Print("command: " + text);
						if (text.Trim() == "QUIT")
						{
							return 0;
						}
					}
				}
				finally
				{
					if (sender != null)
					{
						File.Delete(sender);
					}
				}
			}
		}

		private static string Next(string[] args, ref int i)
		{
			if (i + 1 < args.Length)
			{
				i++;
				return args[i];
			}
			return null;
		}

		// Reads `key = "value"` lines from each of the files (separated by '|'); later files win.
		private static Dictionary<string, string> ReadConfigs(string files)
		{
			Dictionary<string, string> config = new Dictionary<string, string>();
			if (string.IsNullOrEmpty(files))
			{
				return config;
			}
			foreach (string file in files.Split('|'))
			{
				if (file.Length == 0)
				{
					continue;
				}
				string[] lines;
				try
				{
					lines = File.ReadAllLines(file);
				}
				catch (Exception e)
				{
					Console.Error.WriteLine("retroarch stand-in: cannot read config " + file + ": " + e.Message);
					continue;
				}
				foreach (string raw in lines)
				{
					string entry = raw.Trim();
					int equals = entry.IndexOf('=');
					if (entry.Length == 0 || entry[0] == '#' || equals <= 0)
					{
						continue;
					}
					string key = entry.Substring(0, equals).Trim();
					string value = entry.Substring(equals + 1).Trim();
					if (value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"')
					{
						value = value.Substring(1, value.Length - 2);
					}
					config[key] = value;
				}
			}
			return config;
		}

		private static void Print(string text)
		{
			Console.Out.WriteLine(text);
			Console.Out.Flush();
		}
	}
}
