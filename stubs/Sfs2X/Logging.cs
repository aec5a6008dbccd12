// Stand-in for the SmartFoxServer 2X client's logger, written for this game's calls.
using System;

namespace Sfs2X.Logging
{
    public class Logger
    {
        /// <summary>
        /// When set, the client's connection messages are written to the console.
        /// </summary>
        public bool EnableConsoleTrace { get; set; }

        internal void Info(string message)
        {
            if (EnableConsoleTrace)
            {
                Console.WriteLine("[SFS2X] " + message);
            }
        }
    }
}
