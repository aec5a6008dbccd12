using System;

namespace Dalnorex.Utility.DebugConsole
{
	/// <summary>
	/// Command definition for custom command processor
	/// </summary>
	public class CommandDefinition
	{
		/// <summary>
		/// The name of the command
		/// </summary>
		public string Name { get; protected set; }

		/// <summary>
		/// Function to perform when command is processed
		/// </summary>
		public Func<string[], bool> Function { get; protected set; }

		/// <summary>
		/// Help text
		/// </summary>
		public string HelpText { get; protected set; }

		/// <summary>
		/// The number of arguments
		/// </summary>
		public int? ArgCount { get; protected set; }
		/// <summary>
		/// Initializes a new instance of the <see cref="Dalnorex.Utility.DebugConsole.CommandDefinition"/> class.
		/// </summary>
		protected CommandDefinition()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Dalnorex.Utility.DebugConsole.CommandDefinition"/> class.
		/// </summary>
		/// <param name="name">The name of the command as typed in the debug console.</param>
		/// <param name="func">Function to be executed when this command is typed.</param>
		/// <param name="helpText">Help text to be displayed in the user console when something goes wrong with the command.</param>
		/// <param name="argCount">Number of required arguments. If null, nothing is checked.</param>
		public CommandDefinition(string name, Func<string[], bool> func, string helpText, int? argCount = null)
		{
			Name = name;
			Function = func;
			HelpText = helpText;
			ArgCount = argCount;
		}

		/// <summary>
		/// Do the work of processing the command.  Assumes command is valid.
		/// </summary>
		/// <param name="args">Command with arguments (cut down to just the arguments).</param>
		public bool Process(string[] args)
		{
			// A command runs only when it has at least ArgCount arguments; extra arguments are
			// allowed. Any failure, including a short argument list, prints the help text.
			var res = (ArgCount == null || args.Length >= ArgCount) && Function(args);
			if (!res)
			{
				MelravikDebug.Trace(HelpText);
			}
			return res;
		}
	}
}
