// Stand-in for the SmartFoxServer 2X client's connection settings and error-message table, written for this game's calls.
using System.Collections.Generic;

namespace Sfs2X.Util
{
    public class ConfigData
    {
        public string Host;
        public int Port;
        public string Zone;
        public bool Debug;
    }

    /// <summary>
    /// Error messages by server error code. A message may hold {0}, {1}, ... for the parameters
    /// the server sends with the error.
    /// </summary>
    public static class SFSErrorCodes
    {
        private static readonly Dictionary<int, string> messages = new Dictionary<int, string>();

        public static void SetErrorMessage(int code, string message)
        {
            lock (messages)
            {
                messages[code] = message;
            }
        }

        /// <summary>
        /// With no message set for the code, the text names the code and lists the parameters.
        /// </summary>
        internal static string GetErrorMessage(int code, string[] parameters)
        {
            string message;
            lock (messages)
            {
                messages.TryGetValue(code, out message);
            }

            if (message == null)
            {
                return "Error " + code + (parameters.Length > 0 ? ": " + string.Join(", ", parameters) : string.Empty);
            }
            return string.Format(message, parameters);
        }
    }
}
