using System;
using System.Collections.Generic;
using System.Linq;

namespace Dalnorex.Utility.DebugConsole
{
	/// <summary>
	/// A custom command processor for in game command processing, e.g. from the debug console
	/// </summary>
	public class CommandProcessor
	{
		/// <summary>
		/// Name of the built in help command.
		/// </summary>
		private const string HelpName = "help";

		/// <summary>
		/// The command look up table.
		/// </summary>
		private Dictionary<string, CommandDefinition> CommandTable = new Dictionary<string, CommandDefinition>();

		/// <summary>
		/// Initializes a new instance of the <see cref="Dalnorex.Utility.DebugConsole.CommandProcessor"/> class.
		/// </summary>
		public CommandProcessor()
		{
			// The help command is registered first, so a later RegisterCommand named "help" is
			// refused.
			CommandTable[HelpName] = new CommandDefinition(HelpName, OnHelp, string.Format("Usage: {0} [command]", HelpName));
		}

		/// <summary>
		/// Does the work of displaying help for a specific command, or a list of available commands.
		/// </summary>
		/// <param name="args">The command-line style arguments passed in (excludes the "help" text).</param>
		public bool OnHelp(string[] args)
		{
			// Returning false makes CommandDefinition.Process print the help usage text.
			if (args.Length > 1)
			{
				return false;
			}

			if (args.Length == 1)
			{
				CommandDefinition def = null;
				if (!CommandTable.TryGetValue(args[0], out def))
				{
					MelravikDebug.Warning("'{0}' is not recognized as a valid command.", args[0]);
					return false;
				}

				MelravikDebug.Trace(def.HelpText);
			}
			else
			{
				MelravikDebug.Trace("Registered commands:");
				// Commands are listed in dictionary enumeration order, which is not guaranteed to
				// be sorted.
				foreach (var entry in CommandTable)
				{
					MelravikDebug.Trace("\t{0}", entry.Value.Name);
				}
			}

			return true;
		}

		/// <summary>
		/// Does the work of registering a command definition
		/// </summary>
		/// <returns><c>true</c>, if command was registered, <c>false</c> otherwise.</returns>
		/// <param name="def">The definition to store.</param>
		public bool RegisterCommand(CommandDefinition def)
		{
			if (CommandTable.ContainsKey(def.Name))
			{
				MelravikDebug.Warning("Command '{0}' already registered", def.Name);
				return false;
			}

			CommandTable[def.Name] = def;
			return true;
		}

		/// <summary>
		/// Does the work of parsing and processing command strings.
		/// </summary>
		/// <param name="text">The command string to parse and execute.</param>
		public bool Process(string text)
		{
			// Tokens are split on spaces only, so quoting is not supported and tabs stay inside
			// tokens. Runs of spaces produce no empty arguments.
			var commandParts = text.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

			if (commandParts.Length == 0)
			{
				// Blank or all-space input counts as success, and nothing runs.
				return true;
			}

			CommandDefinition def = null;
			if (!CommandTable.TryGetValue(commandParts[0], out def))
			{
				MelravikDebug.Warning("'{0}' is not recognized as a valid command.", commandParts[0]);
				return false;
			}

			// The command name is dropped, so handlers receive only the arguments.
			return def.Process(commandParts.Skip(1).ToArray());
		}
	}
}
