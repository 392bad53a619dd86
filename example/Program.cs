using System;
using UnityEngine;
using UnityEngine.StandIn;

namespace Example
{
	// `dotnet run --project example` starts the game as a player would; `-- -batchmode` starts it
	// as the headless dedicated server (Application.isBatchMode reads the command line).
	public static class Program
	{
		public static int Main (string[] args)
		{
			Console.CancelKeyPress += (sender, e) =>
			{
				e.Cancel = true;
				Application.Quit();
			};
			Boot.Start();
			return Engine.Run();
		}
	}
}
