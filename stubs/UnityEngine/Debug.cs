// Stand-in for the Unity engine API (UnityEngine.Debug: messages to the console and to Application.logMessageReceived), written for this game's calls.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        [ThreadStatic] private static bool s_InHandler;

        /// <summary>
        /// Always true here, unlike Unity, where this is false in a non-development player build.
        /// </summary>
        public static bool isDebugBuild
        {
            get { return true; }
        }

        public static void Log(object message)
        {
            Write(message, LogType.Log, null);
        }

        /// <summary>
        /// The context argument is ignored here, while Unity uses it to point at that object in the
        /// editor console.
        /// </summary>
        public static void LogWarning(object message, Object context)
        {
            Write(message, LogType.Warning, null);
        }

        public static void LogError(object message)
        {
            Write(message, LogType.Error, null);
        }

        internal static void LogException(Exception exception)
        {
            Write(exception.GetType().Name + ": " + exception.Message, LogType.Exception, exception.StackTrace ?? "");
        }

        // Nothing is drawn.
        public static void DrawLine(Vector3 start, Vector3 end)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
        {
        }

        private static void Write(object message, LogType type, string stackTrace)
        {
            string text = message == null ? "Null" : message.ToString();
            string prefix = type == LogType.Log ? "" : type.ToString().ToUpperInvariant() + ": ";
            if (type == LogType.Log || type == LogType.Warning)
                Console.Out.WriteLine(prefix + text);
            else
                Console.Error.WriteLine(prefix + text + (string.IsNullOrEmpty(stackTrace) ? "" : Environment.NewLine + stackTrace));
            if (s_InHandler)
                return;
            s_InHandler = true;
            try
            {
                Application.RaiseLog(text, stackTrace ?? "", type);
            }
            finally
            {
                s_InHandler = false;
            }
        }
    }
}
