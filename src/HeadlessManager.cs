/*
 * Runs a dedicated server as a console program with no graphics: Init attaches or creates a
 * console and sends Console output to it, then creates a persistent component whose Start waits
 * until a room address exists, prints the connection details and starts listening. Typed keys are
 * read each frame in Update and build an edited input line with history, and Enter sends it to
 * OnInputText, the single command dispatcher. Commands also arrive through RemoteCmd and a
 * command.txt file polled by SlowUpdate, which also handles keep-alive, idle game shutdown,
 * scheduled room reloads and screenshot requests. Static state such as blockLog is shared by all
 * these paths, and every console message goes through Log so the prompt line is redrawn and also
 * appended to a log file.
 */
using UnityEngine;
using System.IO;
using System.Text;
using System;
using System.Runtime.InteropServices;
using System.Collections;
using Mirror;
using System.Collections.Generic;
using Microsoft.Win32.SafeHandles;

public class HeadlessManager : MonoBehaviour
{
	/// <summary>
	/// Standard output handle id passed to GetStdHandle once a console is attached or allocated.
	/// </summary>
	const int STD_OUTPUT_HANDLE = -11;
	[DllImport("kernel32.dll", EntryPoint = "AttachConsole", SetLastError = true)]
	static extern bool AttachConsole(uint dwProcessId);
	[DllImport("kernel32.dll", EntryPoint = "AllocConsole", SetLastError = true)]
	static extern bool AllocConsole();
	[DllImport("kernel32.dll", EntryPoint = "FreeConsole", SetLastError = true)]
	static extern bool FreeConsole();
	[DllImport("kernel32.dll", EntryPoint = "GetStdHandle", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
	static extern IntPtr GetStdHandle(int nStdHandle);
	[DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
	static extern IntPtr GetModuleHandle(string lpModuleName);
	[DllImport("kernel32")]
	static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);
	[DllImport("kernel32.dll")]
	static extern bool SetConsoleTitle(string lpConsoleTitle);

	/// <summary>
	/// Starts true so key handling, prompt redraws and commands stay off until Start finishes. It
	/// is set to true again for about half a second while a room reloads.
	/// </summary>
	static bool blockLog = true;
	/// <summary>
	/// Set by HandleLog and consumed in LateUpdate, so the prompt is redrawn at most once per frame
	/// after engine log output.
	/// </summary>
	static bool shouldRedrawInputLine = false;
	/// <summary>
	/// Command history. Consecutive duplicates and empty commands are not stored.
	/// </summary>
	static List<string> inputBuffer = new List<string>();
	/// <summary>
	/// Reload times as fractions of a day, where 0.5 is noon, parsed from the comma separated
	/// setting.
	/// </summary>
	static List<float> reloadRoomTimes = new List<float>();
	static bool shouldReload = false;
	/// <summary>
	/// Seconds in a row with no client connected. SlowUpdate resets it when a client joins or when
	/// the idle action fires.
	/// </summary>
	static int emptySeconds = 0;

	static string logFilePath;
	static TextWriter oldOutput;
	static bool isWine = false;

	/// <summary>
	/// Column where the typed text starts: 2 for the "&gt; " prompt, or 0 under Wine, where no
	/// prompt is printed. Every cursor position is shifted by this value.
	/// </summary>
	static int cursorOffset = 0;
	static string inputString = "";
	static int inputBufferIndex = 0;

	/// <summary>
	/// True when a cached screenshot exists or a request is in progress, so a new screenshot is
	/// only requested when there is none.
	/// </summary>
	static bool hasScreenshot = false;

	/// <summary>
	/// Holds at most one pending command. A second RemoteCmd call before the next Update replaces
	/// the first.
	/// </summary>
	static string remoteCmd;

	/// <summary>
	/// Runs before the first scene loads. It does nothing unless the game is headless.
	/// </summary>
	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
	static void Init()
	{
		if (!GameManager.isHeadless) {
			return;
		}

		// Removes the marker and batch files that the restart command writes, so an old restart
		// request is not seen again.
		File.Delete("restart.bat");
		File.Delete("restart");

		// Wine is detected by ntdll exporting wine_get_version. The flag selects the prompt style,
		// the restart method and the clear-line behaviour.
		isWine = GetProcAddress(GetModuleHandle("ntdll.dll"), "wine_get_version") != IntPtr.Zero;

		cursorOffset = isWine ? 0 : 2;

		WebServer.restartWaitTime = isWine ? 70 : 1;

		hasScreenshot = File.Exists("Saved Data/Cache/Local/server_screenshot.jpg");

		SetTitle("MelreRa Server " + GameManager.MELRERA_VERSION);

		oldOutput = Console.Out;
		// uint.MaxValue is the Win32 value that attaches to the parent process's console. When
		// there is none, a new console is allocated.
		if (!AttachConsole(uint.MaxValue))
			AllocConsole();
		try
		{
			IntPtr stdHandle = GetStdHandle(STD_OUTPUT_HANDLE);
			// The standard output handle is wrapped in an ASCII writer with AutoFlush, so each
			// Console write reaches the console at once. If this fails, Console keeps its previous
			// writer.
			SafeFileHandle safeFileHandle = new SafeFileHandle(stdHandle, true);
			FileStream fileStream = new FileStream(safeFileHandle, FileAccess.Write);
			Encoding encoding = Encoding.ASCII;
			StreamWriter standardOutput = new StreamWriter(fileStream, encoding);
			standardOutput.AutoFlush = true;
			Console.SetOut(standardOutput);
		}
		catch (Exception e)
		{
			Debug.Log("Couldn't redirect output: " + e.Message);
		}
		AudioListener.volume = 0;

		Application.logMessageReceived += HandleLog;

		// Static Init cannot get frame callbacks, so an instance is created and kept across scene
		// loads to run Start, Update, LateUpdate and the quit handlers.
		GameObject gameObject = new GameObject("HeadlessManager");
		DontDestroyOnLoad(gameObject.AddComponent<HeadlessManager>().gameObject);

		// Turns off stack traces for every log type, so each engine message reaches HandleLog and
		// the log file as a single line.
		foreach (LogType logType in Enum.GetValues(typeof(LogType))) {
			Application.SetStackTraceLogType(logType, StackTraceLogType.None);
		}
	}

	IEnumerator Start ()
	{
		// A coroutine: after 2 seconds it waits frame by frame until the room address is known. In
		// the editor it does not wait for the address.
		yield return new WaitForSeconds(2f);

		while (string.IsNullOrEmpty(NetplayMenu.roomAddress) && !Application.isEditor) {
			yield return null;
		}

		// Must be cleared before the Log calls below, because RedrawInputLine draws nothing while
		// it is set.
		blockLog = false;

		if (!Settings.HeadlessDebug) {
			Console.Clear();
			Log("Loading...", ConsoleColor.Gray, false);
		}

		Log("Server Started.", ConsoleColor.White);

		Log("Room address:     " + NetplayMenu.roomAddress, ConsoleColor.White);
		// The port is shown only when it differs from 4700.
		Log("IP address:       " + NetplayMenu.ipAddress + (Settings.ServerPort == 4700 ? "" : ":" + Settings.ServerPort), ConsoleColor.White, false);
		
		if (!string.IsNullOrEmpty(Settings.HeadlessCmdPassword)) {
			Log($"Remote control:   http://{(!string.IsNullOrEmpty(NetplayMenu.ipAddress) ? NetplayMenu.ipAddress : "localhost")}:{Settings.ServerPort}/cmd-{Settings.HeadlessCmdPassword}/", ConsoleColor.White, false);
		}
		
		Log("Use \"help\" to list available commands.", ConsoleColor.White);

		// A null password becomes an empty string before listening starts.
		NetworkManager.Password = Settings.HeadlessPassword ?? "";
		NetworkManager.StartListen();
		StartCoroutine(SlowUpdate());
	}

	/// <summary>
	/// Runs a pending remote command first, on this frame, even while loading, where OnInputText
	/// ignores it.
	/// </summary>
	void Update() {
		if (!string.IsNullOrEmpty(remoteCmd)) {
			OnInputText(remoteCmd);
			remoteCmd = null;
		}

		if (blockLog) {
			if (!Settings.HeadlessDebug) {
				Console.Clear();
				// Animated loading text: at 1.2 seconds, floor(2.4) = 2, and 2 % 3 + 1 gives 3
				// dots. The count cycles 1 to 3, changing every half second.
				Log("Loading" + new string('.', Mathf.FloorToInt(Time.realtimeSinceStartup * 2) % 3 + 1), ConsoleColor.Gray, false);
			}
			return;
		}

		// With input redirected (no console to read keys from) KeyAvailable throws, every frame.
		if (Console.IsInputRedirected || !Console.KeyAvailable) {
			return;
		}

		// The key is not echoed (the engine's runtime doesn't echo it either): RedrawInputLine draws
		// the input line.
		ConsoleKeyInfo input = Console.ReadKey(true);

		// Enter echoes the line in green, logs it, stores it in history and runs it. The history
		// index is set one past the end so the next Up shows the newest entry.
		if (input.Key == ConsoleKey.Enter) {
			ClearLine();

			Console.ForegroundColor = ConsoleColor.Green;
			Console.WriteLine(isWine ? inputString : "> " + inputString);
			AppendLog("> " + inputString);

			if (!string.IsNullOrEmpty(inputString)) {
				if (inputBuffer.Count == 0 || inputBuffer[inputBuffer.Count - 1] != inputString) {
					inputBuffer.Add(inputString);
				}
			}
			inputBufferIndex = inputBuffer.Count;

			string command = inputString;
			inputString = "";
			OnInputText(command);
			RedrawInputLine();
		} else if (input.Key == ConsoleKey.Backspace) {
			if (string.IsNullOrEmpty(inputString)) {
				return;
			}
			// Backspace removes the last character, wherever the cursor is.
			inputString = inputString.Substring(0, inputString.Length - 1);
			RedrawInputLine(-1);
		} else if (input.Key == ConsoleKey.Delete) {
			if (string.IsNullOrEmpty(inputString)) {
				return;
			}
			// Console column changed to a string index by removing the prompt width.
			int realCursor = Console.CursorLeft - cursorOffset;
			if (realCursor < inputString.Length) {
				inputString = inputString.Substring(0, realCursor) + inputString.Substring(realCursor + 1);
				RedrawInputLine();
			}
		} else if (input.Key == ConsoleKey.Escape) {
			ClearLine();
			inputString = "";
			RedrawInputLine();
		} else if (input.Key == ConsoleKey.Home) {
			Console.CursorLeft = cursorOffset;
		} else if (input.Key == ConsoleKey.End) {
			Console.CursorLeft = inputString.Length + cursorOffset;
		} else if (input.Key == ConsoleKey.LeftArrow || input.Key == ConsoleKey.RightArrow) {
			if (!string.IsNullOrEmpty(inputString)) {
				int step = input.Key == ConsoleKey.LeftArrow ? -1 : 1;
				// Left and right are clamped between the prompt end and the end of the text.
				Console.CursorLeft = Math.Min(inputString.Length + cursorOffset, Math.Max(Console.CursorLeft + step, cursorOffset));
			}
		} else if (input.Key == ConsoleKey.UpArrow || input.Key == ConsoleKey.DownArrow) {
			if (inputBuffer.Count > 0) {
				int step = input.Key == ConsoleKey.UpArrow ? -1 : 1;
				// History index clamped to 0..Count-1: Down on the newest entry keeps it, and Up
				// on the oldest keeps it.
				inputBufferIndex = Math.Min(inputBuffer.Count - 1, Math.Max(inputBufferIndex + step, 0));
				inputString = inputBuffer[inputBufferIndex];
				RedrawInputLine();
				Console.CursorLeft = inputString.Length + cursorOffset;
			}
		} else {
			// Keys with no character, and Tab, are ignored.
			if (input.KeyChar == '\0') {
				return;
			}
			if (input.Key == ConsoleKey.Tab) {
				return;
			}
			// With no characters the key is appended at the end instead of inserted at the cursor.
			if (!string.IsNullOrEmpty(inputString)) {
				// Inserts at the cursor. RedrawInputLine(1) then moves the cursor one column past
				// the inserted character.
				inputString = inputString.Insert(Console.CursorLeft - cursorOffset, input.KeyChar.ToString());
			} else {

			inputString += input.KeyChar.ToString();
			}
			RedrawInputLine(1);
		}
	}

	void LateUpdate() {
		if (shouldRedrawInputLine) {
			shouldRedrawInputLine = false;
			RedrawInputLine();
		}
	}

	/// <summary>
	/// Started by Start and ticks once per second. When both kill time and keep-alive are 0 or less
	/// it ends at once, so command.txt polling and screenshots stop too.
	/// </summary>
	static IEnumerator SlowUpdate() {
		yield return null;

		if (Settings.HeadlessKillGamesTime <= 0 && Settings.HeadlessKeepAlive <= 0) {
			yield break;
		}

		if (Settings.HeadlessKillGamesTime > 0 && !string.IsNullOrEmpty(Settings.HeadlessReloadRoomTime)) {
			reloadRoomTimes.Clear();

			// Entries that ParseTime rejects (-1) are dropped. For example "3:00,25" gives only
			// 0.125.
			string[] splitTimes = Settings.HeadlessReloadRoomTime.Split(new char[]{','});
			foreach (string reloadTime in splitTimes) {
				float value = ParseTime(reloadTime);
				if (value >= 0) {
					reloadRoomTimes.Add(value);
				}
			}
		}

		WaitForSeconds wait = new WaitForSeconds(1);
		while (true) {
			yield return wait;

			if (!isWine && Settings.HeadlessKeepAlive > 0) {
				// Keep-alive value 1 applies only while a client is connected, and values above 1
				// apply always. Players seems to include the host, since a count below 2 is
				// treated as empty.
				if (Settings.HeadlessKeepAlive > 1 || NetworkPlayer.Players.Count > 1) {
					WindowManager.KeepAlive();
				}
			}

			if (Settings.HeadlessKillGamesTime > 0) {
				if (NetworkPlayer.Players.Count < 2) {
					emptySeconds++;
				} else {
					emptySeconds = 0;
				}

				if (reloadRoomTimes.Count > 0) {
					float timeOfDay = (float)DateTime.Now.TimeOfDay.TotalDays;
					foreach (float reloadTime in reloadRoomTimes) {
						if (Mathf.Abs(timeOfDay - reloadTime) <= 0.00004f) { // Approximately 3.4 seconds.
							shouldReload = true;
						}
					}
				}

				// The setting is in minutes: with 10, the idle action runs after 600 empty
				// seconds. If a reload time matched earlier, it reloads the room instead of
				// closing games.
				if (emptySeconds >= Settings.HeadlessKillGamesTime * 60) {
					OnInputText(shouldReload ? "load" : "kill games");
					emptySeconds = 0;
					shouldReload = false;
				}
			}

			if (File.Exists("command.txt")) {
				try {
					string[] commands = File.ReadAllLines("command.txt");
					if (commands.Length > 0) {
						if (!string.IsNullOrEmpty(commands[0])) {
							// The file is emptied before the command runs, so each line is handled
							// once. Only the first line is read, and the command runs on the next
							// Update. Read and write errors are ignored and retried next second.
							File.WriteAllText("command.txt", null);
							RemoteCmd(commands[0]);
						}
					}
				}
				catch (Exception) {}
			}

			if (NetworkPlayer.Players.Count > 1) {
				if (!hasScreenshot) {
					hasScreenshot = true;
					// This 5 second wait pauses the whole loop. A failed request clears the flag,
					// so it is retried on a later tick.
					yield return new WaitForSeconds(5);
					if (!NetworkPlayer.RequestClientScreenshot()) {
						hasScreenshot = false;
					}
				}
			}
		}
	}

	/// <summary>
	/// Only stores the command; Update runs it on the main loop.
	/// </summary>
	public static void RemoteCmd(string cmd) {
		remoteCmd = cmd;
	}

	/// <summary>
	/// Single dispatcher for typed, remote, file and automatic commands. It is ignored while
	/// blockLog is set, and words are split on single spaces.
	/// </summary>
	static void OnInputText(string cmd) {
		if (string.IsNullOrEmpty(cmd))
			return;

		if (blockLog) {
			return;
		}

		string[] split = cmd.Split(' ');
		if (split.Length == 0) {
			return;
		}

		if (cmd == "help") {
			Log(
				"" +
				"address:          Show this room's address.\n" +
				"players:          List players in the room.\n" +
				"kick <index>:     Kick player.\n" +
				"kick all:         Kick all players.\n" +
				"ban <index>:      Ban player.\n" +
				"visitors:         List all players who have visited you this session.\n" +
				"save:             Save room to current slot.\n" +
				"save <slot>:      Save room to slot number.\n" +
				"qsave <slot>:     Save room to slot number but do not assign as auto-loading.\n" +
				"load:             Load room from current slot.\n" +
				"load <slot>:      Load room from slot number.\n" +
				"season:           List available seasons.\n" +
				"season <index>:   Set season.\n" +
				"time <hh:mm>:     Set time.\n" +
				"time real:        Toggle real time clock mode.\n" +
				"light:            Switch lights.\n" +
				"games:            List currently running games.\n" +
				"kill games:       Turn off all consoles.\n" +
				"restart:          Restart server.\n" +
				"restart tcp:      Restart TCP server.\n" +
				"quit:             Shut down MelreRa.\n"
			);
		} else if (cmd == "exit" || cmd == "quit") {
			Log("Shutting down server.");
			// Unsubscribes from engine logs first, so shutdown messages do not clear input or
			// write to the log file.
			Application.logMessageReceived -= HandleLog;
			Application.Quit();
		} else if (cmd == "restart" && !Application.isEditor) {
			Log("Restarting server.");
			Application.logMessageReceived -= HandleLog;
			NetworkManager.StopListen();
			System.Diagnostics.Process currentProcess = System.Diagnostics.Process.GetCurrentProcess();
			// After 1 second the app quits and a new process is started. Under Wine with the shell
			// script present, it only writes an empty "restart" marker. Otherwise it writes and
			// runs a batch file that waits (ping count 70, like restartWaitTime) before launching
			// again.
			CoroutineManager.Instance.Invoke(() => {
				Application.Quit();
				if (isWine) {
					if (File.Exists("melrera.sh")) {
						File.WriteAllText("restart", "");
					} else {
						// Waiting about 30 seconds seems to allow the TCP port to be free again.
						File.WriteAllText("restart.bat", "cd \"" + Path.GetFullPath(".") + "\"\ntaskkill /F /IM retroarch.exe\nping 127.0.0.1 -w 1 -n 70 > nul\n" + currentProcess.ProcessName + ".exe");
						System.Diagnostics.Process.Start("restart.bat");
					}
				} else {
					System.Diagnostics.Process.Start(currentProcess.ProcessName + ".exe");
				}
			}, 1);
		} else if (cmd == "restart tcp") {
			WebServer.ServerRestart();
		} else if (cmd == "address") {
			Log(NetplayMenu.roomAddress);
		} else if (cmd == "visitors") {
			if (ServerInfo.persistentData.visitors_count > 0) {
				Log(ServerInfo.GetRecentVisitorsList());
			}

		} else if (cmd == "players") {
			if (NetworkPlayer.Players.Count > 1) {
				Log("Players: " + (NetworkPlayer.Players.Count - 1) + (Settings.MaxPlayers == 99 ? "" : "/" + Settings.MaxPlayers) + "");
				foreach (KeyValuePair<int, NetworkPlayer> pair in NetworkPlayer.Players) {
					if (pair.Key > 0)
						Log(pair.Key + " - " + pair.Value.playerName);
				}
			} else {
				Log("No players.");
			}
		} else if ((split[0] == "kick" || split[0] == "ban") && split.Length == 2 && int.TryParse(split[1], out int kickIndex)) {
			NetworkPlayer kickPlayer;
			// Index 0 is excluded, matching the player list, which skips key 0.
			if (kickIndex > 0 && NetworkPlayer.Players.TryGetValue(kickIndex, out kickPlayer)) {
				// Disconnect runs 0.5 later, after the notices below are sent.
				CoroutineManager.Instance.Invoke(() => kickPlayer.connectionToClient.Disconnect(), 0.5f);
				if (split[0] == "kick") {
					NetworkPlayer.NetworkLog(kickPlayer.playerName + " was kicked.", NetworkPlayer.LogMode.Clients, -1000);
				} else {
					NetworkPlayer.NetworkLog(kickPlayer.playerName + " was banned.", NetworkPlayer.LogMode.Clients, -kickIndex);
					NetworkPlayer.NetworkLog("My mom said we can't be friends anymore. (You're banned from this room.)", NetworkPlayer.LogMode.Clients, kickIndex);
					NetworkPlayer p;
					if (NetworkPlayer.Players.TryGetValue(kickIndex, out p)) {
						// Adds "name,device,address|" to the ban list setting.
						Settings.BannedPlayers += p.playerName + "," + 
							p.deviceIdentifier + "," + 
							p.addressIdentifier + "|";
					}
				}
			} else {
				Log("Invalid player index.", ConsoleColor.Yellow);
			}
		} else if (cmd == "kick all") {
			foreach (NetworkPlayer kickPlayer in NetworkPlayer.Players.Values) {
				if (kickPlayer != NetworkPlayer.HostPlayer) {
					kickPlayer.connectionToClient.Disconnect();
				}
			}
		} else if (split[0] == "save" || split[0] == "qsave" || split[0] == "load" || split[0] == "qload") {
			bool isSaving = split[0].Contains("save");
			int previousAutoLoadLevel = Settings.AutoLoadLevel;
			int slot = -1;
			// Rejects a non-numeric slot, slot 0 or below for saves, or extra words. "load 0" is
			// allowed and sets the default room, while a bare "save" or "load" keeps the current
			// slot (slot stays -1).
			if (split.Length == 2 && (!int.TryParse(split[1], out slot) || (isSaving && slot <= 0)) || split.Length > 2) {
				Log("Invalid room save slot.", ConsoleColor.Yellow);
				return;
			}
			if (slot >= 0) {
				Settings.AutoLoadLevel = slot;
			}
			if (isSaving) {
				if (Settings.AutoLoadLevel <= 0) {
					Log("Invalid room save slot.", ConsoleColor.Yellow);
					return;
				}
				LevelSerializer.Instance.Save(Settings.AutoLoadLevel);
				Log("Saving room to slot " + Settings.AutoLoadLevel + ".");
				if (split[0] == "qsave") {
					// qsave saves without changing the auto-load slot.
					Settings.AutoLoadLevel = previousAutoLoadLevel;
				}
				return;
			} else {
				// Output is blocked during the reload and restored 0.5 later with a message. qload
				// brings back the old slot at 0.6, after that message.
				blockLog = true;
				CoroutineManager.Instance.Invoke(() => {
					blockLog = false;
					if (!Settings.HeadlessDebug) {
						Console.Clear();
					}
					if (Settings.AutoLoadLevel > 0) {
						Log("Room " + Settings.AutoLoadLevel + " loaded.");
					} else {
						Log("Default room loaded.");
					}
				}
				, 0.5f);
				if (split[0] == "qload") {
					CoroutineManager.Instance.Invoke(() => {
						Settings.AutoLoadLevel = previousAutoLoadLevel;
					}, 0.6f);
				}
			}

			Console.ForegroundColor = ConsoleColor.White;
			GameManager.ReloadLevel(true);
		} else if (cmd == "season") {
			Log("0 - Auto\n1 - Summer\n2 - Fall\n3 - Fall (Halloween)\n4 - Winter\n5 - Winter (Christmas)");
		} else if (split[0] == "season" && split.Length == 2 && int.TryParse(split[1], out int seasonIndex)) {
			if (seasonIndex >= 0 && seasonIndex <= 5) {
				SeasonManager.SetSeason(seasonIndex);
			} else {
				Log("Invalid season.", ConsoleColor.Yellow);
			}
		} else if (split[0] == "time" && split.Length == 2) {
			if (split[1] == "real") {
				TimeManager.RealTime = !TimeManager.RealTime;
				Log("Real time clock mode: " + (TimeManager.RealTime ? "On" : "Off"));
			} else {
				float timeOfDay = ParseTime(split[1]);
				if (timeOfDay >= 0) {
					TimeManager.RealTime = false;
					TimeManager.Time = timeOfDay;
				} else {
					Log("Invalid time.", ConsoleColor.Yellow);
				}
			}

		} else if (cmd == "light") {
			FanController.Instance.LightEnabled = !FanController.Instance.LightEnabled;
		} else if (cmd == "games") {
			Retroarch[] retroarchs = UnityEngine.Object.FindObjectsOfType<Retroarch>();
			foreach (Retroarch r in retroarchs) {
				if (r.isRunning) {
					Log(r.game.media + " | " + r.game.name);
				}
			}
		} else if (cmd == "kill games") {
			Retroarch.CloseAll();
			ScreenController[] screens = UnityEngine.Object.FindObjectsOfType<ScreenController>();
			foreach (ScreenController screen in screens) {
				if (screen.tvOn) {
					screen.TVToggle(false);
				}
			}


		} else if (cmd == "screenshot") {
			NetworkPlayer.RequestClientScreenshot();
		} else {
			Log("Invalid command: " + cmd, ConsoleColor.Yellow);
		}
	}

	/// <summary>
	/// Returns a fraction of a day, or -1 if the input is invalid. "12" gives 0.5, "6:30" gives
	/// 0.25 + 30/60/24 ≈ 0.2708, and "24" or "6:60" give -1. Negative numbers are not rejected
	/// here.
	/// </summary>
	static float ParseTime(string time) {
		int i;
		float value = -1;
		if (int.TryParse(time, out i)) {
			if (i < 24) {
				value = i / 24f;
			}
		} else {
			string[] timeSplit = time.Split(':');
			int h, m;
			if (timeSplit.Length == 2 && int.TryParse(timeSplit[0], out h) && h < 24 && int.TryParse(timeSplit[1], out m) && m < 60) {
				value = (h % 24) / 24f + (m % 60) / 60f / 24f;
			}
		}

		return value;
	}

	/// <summary>
	/// Redraws the prompt and text in green, then puts the cursor back at its previous column plus
	/// offset, clamped to the text. With no text the cursor stays after the prompt.
	/// </summary>
	static void RedrawInputLine(int offset=0) {
		if (blockLog) {
			return;
		}

		int previousCursor = Console.CursorLeft;

		if (Console.CursorLeft > 0) {
			ClearLine();
		}

		Console.ForegroundColor = ConsoleColor.Green;
		Console.Write(isWine ? inputString : "> " + inputString);
		if (!string.IsNullOrEmpty(inputString)) {
			Console.CursorLeft = Math.Min(inputString.Length + cursorOffset, Math.Max(previousCursor + offset, cursorOffset));
		}
		Console.ForegroundColor = ConsoleColor.White;
	}

	static void ClearLine() {
		Console.CursorLeft = 0;
		Console.Write(new string(' ', Console.BufferWidth));
		if (!isWine && Console.CursorLeft == 0) {
			// On a Windows console, writing a full buffer width wraps to the next line, so the
			// cursor is moved back up to the cleared line; a Unix terminal keeps it on the line.
			Console.CursorTop = Console.CursorTop - 1;
		}
		Console.CursorLeft = 0;
	}

	static void ClearInput() {
		inputString = "";
	}

	/// <summary>
	/// Each engine log message clears the typed input, is appended to the log file, and marks the
	/// prompt for a redraw in LateUpdate.
	/// </summary>
	static void HandleLog (string text, string stackTrace, LogType type) {
		ClearInput();
		AppendLog(text);
		shouldRedrawInputLine = true;
	}

	/// <summary>
	/// Clears any partly drawn prompt line so the message starts at column 0, then redraws the
	/// prompt below it. Loading messages pass appendLog false so they stay out of the file.
	/// </summary>
	public static void Log(string text, ConsoleColor color=ConsoleColor.White, bool appendLog=true) {
		Console.ForegroundColor = color;

		if (Console.CursorLeft > 0) {
			ClearLine();
		}
		Console.WriteLine(text);
		RedrawInputLine();
		if (appendLog)
			AppendLog(text);
	}

	/// <summary>
	/// Drops two known rendering warnings. The first write works out the path and adds a session
	/// header. File errors are ignored.
	/// </summary>
	static void AppendLog(string text) {
		if (text.Contains("Global Illumination requires") || text.Contains("Render Texture")) {
			return;
		}
		try {
			if (string.IsNullOrEmpty(logFilePath)) {
				logFilePath = Path.GetFullPath("Saved Data/headless_log.txt");
				File.AppendAllText(logFilePath, "\n\n------------------------------------\n------------------------------------\n[ " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " ]\n\nStarting MelreRa Headless Server.\r\nDebug error messages are expected (but harmless) from running this with completely disabled graphics.\r\n\r\n");
			}
			File.AppendAllText(logFilePath, text + "\r\n");
		}
		catch (Exception) {}
	}

	static void SetTitle(string strName) {
		SetConsoleTitle(strName);
	}

	void OnApplicationQuit() {
		// Uptime in hours to three decimals: 5400 seconds shows "1.500". The player peak is
		// reduced by one for the host and not shown below 0.
		Log("Uptime: " + (Time.realtimeSinceStartup / 60 / 60).ToString("f3") + " |  Max Concurrent Players: " + Math.Max(Analytics.maxHostNetplayPlayers - 1, 0));
	}

	/// <summary>
	/// Gives Console its original writer back before releasing the console.
	/// </summary>
	void OnDestroy() {
		Console.ForegroundColor = ConsoleColor.White;
		Console.Clear();

		Console.SetOut(oldOutput);
		FreeConsole();
		Application.Quit();
	}
}
