// Stand-in for the game's server: the command line that starts it (GameServer [--port N] [--data DIR] [--master-password P]).
using System;
using System.Threading;

namespace GameServer
{
	public static class Program
	{
		/// <summary>
		/// --port N: the port on 127.0.0.1 (0, the default, picks a free one); --data DIR: the folder the
		/// per-user records are kept in (default: server-data in the current folder); --master-password P: the
		/// password that lets a player copy another account into theirs (copy_account). The first line
		/// written is "listening http://127.0.0.1:PORT/". Runs until the process is stopped.
		/// </summary>
		public static int Main(string[] args)
		{
			int port = 0;
			string dataDir = "server-data";
			string masterPassword = null;
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--port" && i + 1 < args.Length && int.TryParse(args[i + 1], out port) && port >= 0 && port <= 65535)
				{
					i++;
				}
				else if (args[i] == "--data" && i + 1 < args.Length)
				{
					dataDir = args[++i];
				}
				else if (args[i] == "--master-password" && i + 1 < args.Length)
				{
					masterPassword = args[++i];
				}
				else
				{
					Console.Error.WriteLine("usage: GameServer [--port N] [--data DIR] [--master-password P]");
					return 2;
				}
			}

			GameServerHost host = new GameServerHost();
			host.Start(port, dataDir);
			host.MasterPassword = masterPassword;
			Console.Out.WriteLine("listening " + host.Url);
			Console.Out.Flush();

			// Serves until the process is stopped.
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}
	}
}
