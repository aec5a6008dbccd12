// The player's device in place of a game pad and a screen: typed lines become controller buttons on the engine's input, and the menus' labels are printed as text.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Start
{
	public sealed class Device
	{
		// The game pad's buttons, by the names a player types, as GameController reads them:
		// "joystick 1 button N" with N the GameController.Buttons value.
		private static readonly Dictionary<string, GameController.Buttons> s_Buttons = new Dictionary<string, GameController.Buttons>(StringComparer.OrdinalIgnoreCase)
		{
			{ "confirm", GameController.CONFIRM_BUTTON }, { "a", GameController.Buttons.South }, { "south", GameController.Buttons.South },
			{ "back", GameController.BACK_BUTTON }, { "b", GameController.Buttons.East }, { "east", GameController.Buttons.East },
			{ "x", GameController.Buttons.West }, { "west", GameController.Buttons.West },
			{ "y", GameController.Buttons.North }, { "north", GameController.Buttons.North },
			{ "lb", GameController.Buttons.LeftBumper }, { "rb", GameController.Buttons.RightBumper },
			{ "select", GameController.Buttons.Select }, { "start", GameController.Buttons.Start },
			{ "l3", GameController.Buttons.LeftStickClick }, { "r3", GameController.Buttons.RightStickClick },
		};

		// The d-pad and the triggers are axes.
		private static readonly Dictionary<string, KeyValuePair<string, float>> s_Axes = new Dictionary<string, KeyValuePair<string, float>>(StringComparer.OrdinalIgnoreCase)
		{
			{ "up", new KeyValuePair<string, float>("DPad-Y", 1f) }, { "down", new KeyValuePair<string, float>("DPad-Y", -1f) },
			{ "left", new KeyValuePair<string, float>("DPad-X", -1f) }, { "right", new KeyValuePair<string, float>("DPad-X", 1f) },
			{ "lt", new KeyValuePair<string, float>("LeftTrigger", 1f) }, { "rt", new KeyValuePair<string, float>("RightTrigger", 1f) },
		};

		public const string Help = "confirm (a), back (b), x, y, up, down, left, right (with SECONDS: held that long), lb, rb, lt, rt, select, start, l3, r3, hold BUTTON (held until after the next press), key NAME (a keyboard key), type TEXT (typed into the selected text field), screen, wait SECONDS, quit";

		private readonly List<Action> m_Releases = new List<Action>();
		private readonly List<Action> m_Held = new List<Action>();
		private readonly List<KeyValuePair<float, Action>> m_Timed = new List<KeyValuePair<float, Action>>();
		private string m_LastStacks = string.Empty;

		public bool QuitAsked { get; private set; }

		/// <summary>Seconds of game time for which no further typed line is taken (the "wait" command).</summary>
		public float WaitUntil { get; private set; }

		/// <summary>Handles one typed line: presses a button for one frame, prints the screen, waits or quits.</summary>
		public void Handle(string line)
		{
			string[] words = line.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
				return;
			string command = words[0];
			GameController.Buttons button;
			KeyValuePair<string, float> axis;
			KeyCode key;
			float seconds;
			if (s_Buttons.TryGetValue(command, out button))
			{
				KeyCode pad = KeyCode.Joystick1Button0 + (int)button;
				EngineHost.SetKey(pad, true);
				m_Releases.Add(() => EngineHost.SetKey(pad, false));
			}
			else if (command == "hold" && words.Length == 2 && s_Buttons.TryGetValue(words[1], out button))
			{
				// A button held down while the next one is pressed, as the bumper for a troop's quick cast.
				KeyCode pad = KeyCode.Joystick1Button0 + (int)button;
				EngineHost.SetKey(pad, true);
				m_Held.Add(() => EngineHost.SetKey(pad, false));
			}
			else if (s_Axes.TryGetValue(command, out axis))
			{
				EngineHost.SetAxis(axis.Key, axis.Value);
				// "right 0.3": the d-pad held that many seconds, as the map's cursor moves while it is held.
				if (words.Length == 2 && float.TryParse(words[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out seconds))
					m_Timed.Add(new KeyValuePair<float, Action>(Time.realtimeSinceStartup + seconds, () => EngineHost.SetAxis(axis.Key, 0f)));
				else
					m_Releases.Add(() => EngineHost.SetAxis(axis.Key, 0f));
			}
			else if (command == "key" && words.Length == 2 && Enum.TryParse(words[1], true, out key))
			{
				EngineHost.SetKey(key, true);
				m_Releases.Add(() => EngineHost.SetKey(key, false));
			}
			else if (command == "type" && words.Length > 1)
			{
				// The rest of the line, as the keyboard types it.
				EngineHost.TypeText(line.Trim().Substring(command.Length).Trim());
			}
			else if (command == "screen")
			{
				Console.Out.Write(ScreenText());
			}
			else if (command == "wait" && words.Length == 2 && float.TryParse(words[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out seconds))
			{
				WaitUntil = Time.realtimeSinceStartup + seconds;
			}
			else if (command == "quit")
			{
				QuitAsked = true;
			}
			else
			{
				Console.Out.WriteLine("[device] unknown: " + line.Trim() + ". Commands: " + Help);
			}
		}

		/// <summary>After each frame: lets go of the buttons pressed for it (and of the held ones once another was pressed), and tells when the menus on the stacks change.</summary>
		public void AfterFrame()
		{
			if (m_Releases.Count > 0)
			{
				m_Releases.AddRange(m_Held);
				m_Held.Clear();
			}
			foreach (Action release in m_Releases)
				release();
			m_Releases.Clear();
			foreach (KeyValuePair<float, Action> timed in m_Timed.FindAll(t => t.Key <= Time.realtimeSinceStartup))
			{
				timed.Value();
				m_Timed.Remove(timed);
			}

			string stacks = Stacks();
			if (stacks != m_LastStacks)
			{
				m_LastStacks = stacks;
				Console.Out.WriteLine("[screen] " + stacks);
			}
		}

		private static IEnumerable<KeyValuePair<string, GWMenuSystem>> Systems()
		{
			GWMenuSuperSystem menus = GWMenuSuperSystem.Inst;
			if (menus == null)
				yield break;
			yield return new KeyValuePair<string, GWMenuSystem>("Background", menus.BackgroundMenuSystem);
			yield return new KeyValuePair<string, GWMenuSystem>("Primary", menus.PrimaryMenuSystem);
			yield return new KeyValuePair<string, GWMenuSystem>("Overlay", menus.OverlayMenuSystem);
			yield return new KeyValuePair<string, GWMenuSystem>("Loading", menus.LoadingMenuSystem);
			yield return new KeyValuePair<string, GWMenuSystem>("Popup", menus.PopupMenuSystem);
			yield return new KeyValuePair<string, GWMenuSystem>("Chat", menus.ChatMenuSystem);
			yield return new KeyValuePair<string, GWMenuSystem>("Error", menus.ErrorMenuSystem);
			yield return new KeyValuePair<string, GWMenuSystem>("Debug", menus.DebugMenuSystem);
			yield return new KeyValuePair<string, GWMenuSystem>("WebView", menus.WebViewMenuSystem);
		}

		// One line: the menus on each stack that has any, bottom first.
		private static string Stacks()
		{
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, GWMenuSystem> system in Systems())
			{
				if (system.Value == null || system.Value.MenuStack == null || system.Value.MenuStack.Count == 0)
					continue;
				if (sb.Length > 0)
					sb.Append(" | ");
				sb.Append(system.Key).Append(':');
				foreach (GWMenu menu in system.Value.MenuStack)
					sb.Append(' ').Append(menu == null ? "(destroyed)" : menu.name + (Shown(menu) ? string.Empty : " (hidden)"));
			}
			return sb.Length == 0 ? "(no menus)" : sb.ToString();
		}

		// An active menu is shown, but for the chat: it stays on its stack once opened, and closing it fades it out
		// (ChatMenu.OnDeactivated) until it is opened again.
		private static bool Shown(GWMenu menu)
		{
			return menu.gameObject.activeInHierarchy && !(menu is ChatMenu && !ChatMenu.IsChatActive);
		}

		/// <summary>The text of the active labels of the shown menus on the stacks, menu by menu, and the log viewer's window while it shows.</summary>
		public static string ScreenText()
		{
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, GWMenuSystem> system in Systems())
			{
				if (system.Value == null || system.Value.MenuStack == null)
					continue;
				foreach (GWMenu menu in system.Value.MenuStack)
				{
					if (menu == null || !Shown(menu))
						continue;
					sb.Append(system.Key).Append(" / ").Append(menu.name).AppendLine();
					foreach (UILabel label in menu.GetComponentsInChildren<UILabel>(false))
					{
						if (label.enabled && !string.IsNullOrEmpty(label.text))
							sb.Append("    ").Append(label.name).Append(": ").Append(label.text.Replace("\n", " / ")).AppendLine();
					}
					if (menu is PuzzleUI board && board.Gems != null)
						Board(board, sb);
				}
			}
			// The log viewer's window, over everything while it is shown: its last screenful of the game's log lines.
			if (LogReporter.Reporter.ShowReporter)
			{
				sb.Append("Reporter / log").AppendLine();
				List<string> lines = LogReporter.Reporter.Lines;
				for (int i = Math.Max(0, lines.Count - 20); i < lines.Count; i++)
					sb.Append("    ").Append(lines[i].Replace("\n", " / ")).AppendLine();
			}
			return sb.Length == 0 ? "(nothing on the screen)" + Environment.NewLine : sb.ToString();
		}

		// The board's gems, top row first: Blue, Green, Red, Yellow, Purple, brOwn, Skull, Doomskull, X a block,
		// the treasure hunt's loot from a (bronze) to h (safe), * any other; the gem the cursor is on is in brackets.
		private static void Board(PuzzleUI board, StringBuilder sb)
		{
			for (int y = PuzzleUI.GridWidth - 1; y >= 0; y--)
			{
				sb.Append("    ").Append(y).Append(' ');
				for (int x = 0; x < PuzzleUI.GridWidth; x++)
				{
					PuzzleGem gem = board.GetGemYX(y, x);
					char letter = gem == null ? '.' : (int)gem.GemColor >= 0 && (int)gem.GemColor < 18 ? "BGRYPOSDX*abcdefgh"[(int)gem.GemColor] : '*';
					bool selected = gem != null && gem == board.GetSelectedGem();
					sb.Append(selected ? '[' : ' ').Append(letter).Append(selected ? ']' : ' ');
				}
				sb.AppendLine();
			}
			sb.Append("       0  1  2  3  4  5  6  7").AppendLine();
		}
	}
}
