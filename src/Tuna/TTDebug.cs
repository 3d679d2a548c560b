/*
 * Static debug services covering console logging with an in-memory list of recent lines, stopwatch
 * and memory profiling, a stats text buffer, and developer bindings from pad buttons and touches
 * to script commands. PreInitialiseGame must run first: it registers the script keywords, loads
 * the debug config script and reads the flags that gate most other methods. The Bind keywords fill
 * per-name command lists, Update fires or cycles them while Select is held, and the query methods
 * expose those lists by name. Logging, profiling and stats all take the same lock object.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;
using dcolor = ZalsaLix.Color;
using dvector2 = ZalsaLix.Vector2;


namespace Tuna
{
	public class TTDebug
	{
        public const int ConsoleOutputLinesMax = 256;

		/// <summary>
		/// Profile slots for StartProfile (0 to 3). MapEffect is slot 0, the one Profile(string) reports on.
		/// </summary>
		public static class ProfileCat
		{
			public const int MapEffect = 0;
		}

		static TTScript sDebugScript;
		/// <summary>
		/// Holds four stopwatch slots, so an index outside 0-3 throws. sLastTime keeps each slot's
		/// last reported milliseconds, which lets Profile print the time since its previous report.
		/// </summary>
		static Stopwatch[] sStopwatches = new Stopwatch[4];
		static long[] sLastTime = new long[4];
		/// <summary>
		/// Total managed memory seen at the previous LogMemory call, used to compute its delta.
		/// </summary>
		static long sMemoryLast;

		// Debug config settings
		public static bool DeveloperMode { get; set; }
		public static bool HasGamePad { get; set; }
		public static bool Logging { get; set; }
		public static bool SplashScreens { get; set; }
		public static bool ProfilingEnabled { get; set; }
		public static bool MemoryEnabled { get; set; }
		public static bool ThrowAllExceptions { get; set; }
		public static bool EchoScript { get; set; }
		public static bool PopUpErrors { get; set; }
		public static bool PopUpWarnings { get; set; }

		// In game debug controls
		class DebugCommandInfo
		{
			/// <summary>
			/// mIndex selects which bound command fires. Update with Start held advances it, and
			/// DebugCommandSetValue sets it directly.
			/// </summary>
			public int mIndex = 0;
			public List<string> mCommands = new List<string>();
		};
		/// <summary>
		/// Keyed by the binding name from script. Update parses pad keys as GamePadButtons names
		/// and reads only the Touch entry of the pointer map.
		/// </summary>
		static Dictionary<string, DebugCommandInfo> sDebugPadCommands = new Dictionary<string, DebugCommandInfo>();
		static Dictionary<string, DebugCommandInfo> sDebugPointerCommands = new Dictionary<string, DebugCommandInfo>();
		static Dictionary<string, DebugCommandInfo> sDebugKeyCommands = new Dictionary<string, DebugCommandInfo>();

		// Console output
        public static List<string> sConsoleOutput = new List<string>(ConsoleOutputLinesMax);
        private static StringBuilder sConsoleOutputLineBuffer = new StringBuilder(ConsoleOutputLinesMax);
		public static int sConsoleOutputLine;

		// Recorded Stats
		static StringBuilder sRecordedStats = new StringBuilder(2048);

		// Thread Lock
		static object sThreadLock = new object();

		/// <summary>
		/// True while Select is held in developer mode. Update sets it each frame, but leaves it
		/// unchanged outside developer mode.
		/// </summary>
		public static bool InputIsDebug { get; set; }

		public static void PreInitialiseGame()
		{
			TTScript.AddKeywordDelegate("Nop", NopCB);
			TTScript.AddKeywordDelegate("BindDebugPad", BindDebugPadCB);
			TTScript.AddKeywordDelegate("BindDebugPointer", BindDebugPointerCB);
			TTScript.AddKeywordDelegate("BindDebugKey", BindDebugKeyCB);
			TTScript.AddKeywordDelegate("LogMemory", LogMemoryCB);

			sDebugScript = new TTScript();
			sDebugScript.Load("/Application/Settings/Debug.cfg", false);

			// Ok - to avoid cross-references we need to do a limited load
			TTSetting debugConfig = TTScript.Get("Debug");

			TTSetting param;
			if (debugConfig.GetFast("DeveloperMode", out param))
			{
				DeveloperMode = param.Boolean;
			}
			if (debugConfig.GetFast("HasGamePad", out param))
			{
				HasGamePad = param.Boolean;
			}
			// Logging is forced on in developer mode, but only when the config contains a Logging
			// key.
			if (debugConfig.GetFast("Logging", out param))
			{
				Logging = param.Boolean || DeveloperMode;
			}
			// The remaining flags are read only in developer mode, so outside it they stay false.
			if (DeveloperMode)
			{
				sDebugScript.Call("PreInitialiseGame", false);

				// Get the stats
				if (debugConfig.GetFast("SplashScreens", out param))
				{
					SplashScreens = param.Boolean;
				}
				if (debugConfig.GetFast("ProfilingEnabled", out param))
				{
					ProfilingEnabled = param.Boolean; 
				}
				if (debugConfig.GetFast("MemoryEnabled", out param))
				{
					MemoryEnabled = param.Boolean;
				}
				if (debugConfig.GetFast("ThrowAllExceptions", out param))
				{
					ThrowAllExceptions = param.Boolean;
				}
				if (debugConfig.GetFast("EchoScript", out param))
				{
					EchoScript = param.Boolean;
				}
				if (debugConfig.GetFast("PopUpErrors", out param))
				{
					PopUpErrors = param.Boolean;
				}
				if (debugConfig.GetFast("PopUpWarnings", out param))
				{
					PopUpWarnings = param.Boolean;
				}
			}
		}

		public static void InitialiseLevel()
		{
			if (DeveloperMode)
			{
				sDebugScript.Call("InitialiseLevel", false);
			}
		}

		public static void InitialisePostPopulate()
		{
			if (DeveloperMode)
			{
				sDebugScript.Call("InitialisePostPopulate", false);
			}
		}

		/// <summary>
		/// Without Select held, Update returns with InputIsDebug false. With Select held, a newly
		/// pressed bound button runs its current command through the global parser. If Start is
		/// also held, it instead advances to the next command, wrapping to 0, and logs it.
		/// </summary>
		public static void Update(float time)
		{
			if (DeveloperMode)
			{
				// To use the debugging controls you need to have select held down
				if ((App.sGamePadData.Buttons & GamePadButtons.Select) == 0)
				{
					InputIsDebug = false;
					return;
				}
				InputIsDebug = true;

				bool test = (App.sGamePadData.Buttons & GamePadButtons.Start) != 0;

				// Iterate through the buttons, override input tests
				foreach (var kvp in sDebugPadCommands)
				{
					DebugCommandInfo info = kvp.Value;

					string name = kvp.Key;
					// The parse is case-insensitive and throws for a key that is not a button
					// name. A combined name such as "Left, Up" parses as flags, and a press of any
					// of those buttons triggers it.
					GamePadButtons button = (GamePadButtons)Enum.Parse(typeof(GamePadButtons), name, true);
					if ((App.sGamePadData.ButtonsDown & button) != 0)
					{
						if (!test)
						{
							string command = info.mCommands[info.mIndex];
							App.sGlobalParser.Parse(command, false, false);
						}
						else
						{
							info.mIndex++;
							if (info.mIndex >= info.mCommands.Count)
								info.mIndex = 0;
							TTDebug.LogLine("BindPad: " + name + " : " + info.mCommands[info.mIndex]);
						}
					}
				}

				foreach (var touch in App.sInputManager.TouchesPending)
				{
					DebugCommandInfo info;
					if (touch.m_State == InputManager.TouchState.Pressed)
					{
						if (sDebugPointerCommands.TryGetValue("Touch", out info))
						{
							if (!test)
							{
								// The touch is converted to world space and appended as
								// Position:x,y. The break stops after the first pressed touch, so
								// one frame fires the command only once.
								dvector2 pos = App.sGame.mCamera.ScreenToWorld(new dvector2(touch.m_X, touch.m_Y));
								string command = info.mCommands[info.mIndex] + " Position:" + pos.x + "," + pos.y;
								App.sGlobalParser.Parse(command, false, false);
								break;
							}
							else
							{
								info.mIndex++;
								if (info.mIndex >= info.mCommands.Count)
									info.mIndex = 0;
								TTDebug.LogLine("BindPointer: Touch : " + info.mCommands[info.mIndex]);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Fragments are appended to the line buffer, and only a call whose whole string is exactly
		/// "\n" closes the line. For example, Log("a"), Log("b"), Log("\n") stores "ab\n".
		/// </summary>
		public static void Log(string s)
		{
			if (Logging)
			{
				lock (sThreadLock)
				{
					Console.Out.Write(s);

                    sConsoleOutputLineBuffer.Append(s);

                    if (s == "\n")
                    {
                        sConsoleOutput.Add(sConsoleOutputLineBuffer.ToString());
                        sConsoleOutputLineBuffer.Length = 0;

                        if (sConsoleOutput.Count == ConsoleOutputLinesMax)
                        {
                            sConsoleOutput.RemoveAt(0);
                        }

                        sConsoleOutputLine = sConsoleOutput.Count - 1;
                    }
				}
			}
		}

		public static void LogLine(string s)
		{
			if (Logging)
			{
				lock (sThreadLock)
				{
					Console.Out.WriteLine(s);

                    // A pending Log fragment is joined onto this line, so Log("x=") followed by
                    // LogLine("5") stores "x=5".
                    if (sConsoleOutputLineBuffer.Length != 0)
                    {
                        sConsoleOutputLineBuffer.Append(s);
                        s = sConsoleOutputLineBuffer.ToString();
                        sConsoleOutputLineBuffer.Length = 0;
                    }

					sConsoleOutput.Add(s);
					if (sConsoleOutput.Count == ConsoleOutputLinesMax)
					{
						sConsoleOutput.RemoveAt(0);
					}

					sConsoleOutputLine = sConsoleOutput.Count - 1;
				}
			}
		}

		public static void LogLine(string format, params object[] args)
		{
			TTDebug.LogLine(String.Format(format, args));
		}

		public static void Log(int value)
		{
			TTDebug.Log(value.ToString());
		}

		public static void Log(long value)
		{
			TTDebug.Log(value.ToString());
		}

		public static void Log(float value)
		{
			TTDebug.Log(value.ToString());
		}

		public static void LogLine()
		{
			TTDebug.LogLine("");
		}

		public static void LogLine(int value)
		{
			TTDebug.LogLine(value.ToString());
		}

		public static void LogLine(long value)
		{
			TTDebug.LogLine(value.ToString());
		}

		public static void LogLine(float value)
		{
			TTDebug.LogLine(value.ToString());
		}

		public static void LogMemory(string s, bool always = false)
		{
			if (Logging)
			{
				if (always || MemoryEnabled)
				{
					lock (sThreadLock)
					{
						// Collect
						GC.Collect();

						// Used memory         
						long memory = GC.GetTotalMemory(true);
						// The delta since the previous call is narrowed to int, and the first call
						// measures from 0. Both figures are printed in truncated KB and in bytes.
						int memoryDelta = (int)(memory - sMemoryLast);
						TTDebug.LogLine("Used Memory: " + s + ": " + (int)(memory / 1024.0f) + "KB [" + memory + "] Last:" + (int)(memoryDelta / 1024.0f) + "KB [" + memoryDelta + "]");
						sMemoryLast = memory;
					}
				}
			}
		}

		public static void Warning(string s)
		{
			if (Logging)
			{
				lock (sThreadLock)
				{
					TTDebug.LogLine("WARNING: " + s);

					// The console only pops up once a game exists.
					if (PopUpWarnings && App.sGame != null)
					{
						App.sGame.PopUpConsole();
					}
				}
			}
		}

		public static void Error(string s)
		{
			if (Logging)
			{
				lock (sThreadLock)
				{
					TTDebug.LogLine("ERROR: " + s);

					if (PopUpErrors && App.sGame != null)
					{
						App.sGame.PopUpConsole();
					}
				}
			}
		}

		/// <summary>
		/// Restarts the slot's stopwatch from zero and clears its last reported time. Profile on
		/// the same index needs this call to have created the stopwatch first.
		/// </summary>
		public static void StartProfile(int index = 0)
		{
			if (DeveloperMode && Logging && ProfilingEnabled)
			{
				lock (sThreadLock)
				{
					if (sStopwatches[index] == null)
						sStopwatches[index] = new Stopwatch();
					else
						sStopwatches[index].Reset();
					sStopwatches[index].Start();
					sLastTime[index] = 0;
				}
			}
		}

		public static void Profile(string s)
		{
			Profile(0, s);
		}

		public static void Profile(int index, string s)
		{
			if (DeveloperMode && Logging && ProfilingEnabled)
			{
				lock (sThreadLock)
				{
					long current = sStopwatches[index].ElapsedMilliseconds;
					// Prints the milliseconds since the previous Profile on this slot, or since
					// StartProfile. Reports at 12 ms and 30 ms print 12 and then 18.
					TTDebug.LogLine("Profile (" + index + "): " + s + ": " + (int)(current - sLastTime[index]));
					sLastTime[index] = current;
				}
			}
		}

		/// <summary>
		/// Entries are separated by spaces, and StatRecordLine ends a line with a newline. Nothing
		/// is recorded outside developer mode.
		/// </summary>
		public static void StatRecord(string s)
		{
			if (DeveloperMode)
			{
				lock (sThreadLock)
				{
					sRecordedStats.Append(s);
					sRecordedStats.Append(" ");
				}
			}
		}


		public static void StatRecordLine(string s)
		{
			if (DeveloperMode)
			{
				lock (sThreadLock)
				{
					sRecordedStats.Append(s);
					sRecordedStats.Append("\n");
				}
			}
		}

		/// <summary>
		/// Not gated by developer mode; returns an empty string if nothing was recorded.
		/// </summary>
		public static string StatsGetString()
		{
			string s;
			lock (sThreadLock)
			{
				s = sRecordedStats.ToString();
			}

			return s;
		}

		public static void StatsClear()
		{
			if (DeveloperMode)
			{
				lock (sThreadLock)
				{
					sRecordedStats.Length = 0;
				}
			}
		}

		/// <summary>
		/// Names come pointer first, then key, then pad. A name bound in more than one map appears
		/// once per map.
		/// </summary>
		public static string[] GetDebugCommandInputNames()
		{
			List<string> values = new List<string>();
			{
				var dict = sDebugPointerCommands.Keys;
				foreach (var key in dict)
				{
					values.Add(key);
				}
			}
			{
				var dict = sDebugKeyCommands.Keys;
				foreach (var key in dict)
				{
					values.Add(key);
				}
			}
			{
				var dict = sDebugPadCommands.Keys;
				foreach (var key in dict)
				{
					values.Add(key);
				}
			}
			return values.ToArray();
		}

		public static int GetDebugCommandInputNamesCount()
		{
			return sDebugPadCommands.Count + sDebugPointerCommands.Count + sDebugKeyCommands.Count;
		}

		/// <summary>
		/// Lookups use the same order, so when a name exists in several maps the pointer entry
		/// wins. An unbound name returns null here, and 0 in the count method.
		/// </summary>
		public static string[] GetDebugCommandInputValues(string key)
		{
			DebugCommandInfo info;
			if (sDebugPointerCommands.TryGetValue(key, out info))
			{
				return info.mCommands.ToArray();
			}
			if (sDebugKeyCommands.TryGetValue(key, out info))
			{
				return info.mCommands.ToArray();
			}
			if (sDebugPadCommands.TryGetValue(key, out info))
			{
				return info.mCommands.ToArray();
			}
			return null;
		}

		public static int GetDebugCommandInputValuesCount(string key)
		{
			DebugCommandInfo info;
			if (sDebugPointerCommands.TryGetValue(key, out info))
			{
				return info.mCommands.Count;
			}
			if (sDebugKeyCommands.TryGetValue(key, out info))
			{
				return info.mCommands.Count;
			}
			if (sDebugPadCommands.TryGetValue(key, out info))
			{
				return info.mCommands.Count;
			}
			return 0;
		}

		/// <summary>
		/// The index is stored as given, and an unknown key changes nothing.
		/// </summary>
		public static void DebugCommandSetValue(string key, int value)
		{
			DebugCommandInfo info;
			if (sDebugPointerCommands.TryGetValue(key, out info))
			{
				info.mIndex = value;
				return;
			}
			if (sDebugKeyCommands.TryGetValue(key, out info))
			{
				info.mIndex = value;
				return;
			}
			if (sDebugPadCommands.TryGetValue(key, out info))
			{
				info.mIndex = value;
				return;
			}
		}

		static void NopCB(string[] parameters)
		{
		}
		/// <summary>
		/// Given a script, the binding adds it to that name's command list, so repeated lines build
		/// a list that Update cycles through. Given only a name, it removes all of that name's
		/// commands. A missing first parameter is caught and logged.
		/// </summary>
		static void BindDebugPadCB(string[] parameters)
		{
			try
			{
				string buttons = parameters[0];
				if (parameters.Length > 1)
				{
					string script = parameters[1];

					DebugCommandInfo info;
					if (!sDebugPadCommands.TryGetValue(buttons, out info))
					{
						info = new DebugCommandInfo();
						sDebugPadCommands.Add(buttons, info);
					}
					info.mCommands.Add(script);
				}
				else
				{
					// Remove
					sDebugPadCommands.Remove(buttons);
				}
			}
			catch (Exception )
			{
				TTDebug.Error("BindDebugPadCB: Syntax error");
			}
		}
		/// <summary>
		/// Follows the same add and remove rules as BindDebugPadCB, for the pointer map whose Touch
		/// key Update reads.
		/// </summary>
		static void BindDebugPointerCB(string[] parameters)
		{
			try
			{
				string buttons = parameters[0];
				if (parameters.Length > 1)
				{
					string script = parameters[1];

					DebugCommandInfo info;
					if (!sDebugPointerCommands.TryGetValue(buttons, out info))
					{
						info = new DebugCommandInfo();
						sDebugPointerCommands.Add(buttons, info);
					}
					info.mCommands.Add(script);
				}
				else
				{
					// Remove
					sDebugPointerCommands.Remove(buttons);
				}
			}
			catch (Exception )
			{
				TTDebug.Error("BindDebugPointerCB: Syntax error");
			}
		}
		/// <summary>
		/// Follows the same add and remove rules as BindDebugPadCB, for the key map, which is only
		/// listed and queried.
		/// </summary>
		static void BindDebugKeyCB(string[] parameters)
		{
			try
			{
				string buttons = parameters[0];
				if (parameters.Length > 1)
				{
					string script = parameters[1];

					DebugCommandInfo info;
					if (!sDebugKeyCommands.TryGetValue(buttons, out info))
					{
						info = new DebugCommandInfo();
						sDebugKeyCommands.Add(buttons, info);
					}
					info.mCommands.Add(script);
				}
				else
				{
					// Remove
					sDebugKeyCommands.Remove(buttons);
				}
			}
			catch (Exception )
			{
				TTDebug.Error("BindDebugKeyCB: Syntax error");
			}
		}

		/// <summary>
		/// Forces a memory log even when MemoryEnabled is off, though Logging must still be on.
		/// </summary>
		static void LogMemoryCB(string[] parameters)
		{
			TTDebug.LogMemory("", true);
		}
	}
}
