// Stand-in for the in-game log viewer's Reporter (it keeps the game's log lines from when it is turned on, shows them in its window and closes it with its own close button), written for this game's calls.
using System.Collections.Generic;
using UnityEngine;

namespace LogReporter
{
    public class Reporter : MonoBehaviour
    {
        private static Reporter s_Viewer;
        private static bool s_Show;
        private static readonly List<string> s_Lines = new List<string>();

        /// <summary>
        /// True while the log window is shown; menus block their input then. Setting it, shown or hidden, turns the
        /// viewer on: from then on it keeps the game's log lines.
        /// </summary>
        public static bool ShowReporter
        {
            get { return s_Show; }
            set
            {
                if (s_Viewer == null)
                {
                    GameObject go = new GameObject("Reporter");
                    DontDestroyOnLoad(go);
                    s_Viewer = go.AddComponent<Reporter>();
                }
                s_Show = value;
            }
        }

        /// <summary>The log lines kept since the viewer was turned on, oldest first (nothing is drawn: the start prints them).</summary>
        public static List<string> Lines
        {
            get
            {
                lock (s_Lines)
                {
                    return new List<string>(s_Lines);
                }
            }
        }

        private void Awake()
        {
            Application.logMessageReceived += OnLogMessageReceived;
        }

        private void OnDestroy()
        {
            Application.logMessageReceived -= OnLogMessageReceived;
        }

        private static void OnLogMessageReceived(string condition, string stackTrace, LogType type)
        {
            lock (s_Lines)
            {
                s_Lines.Add(type == LogType.Log ? condition : type.ToString().ToUpperInvariant() + ": " + condition);
            }
        }

        // The window's close button, which the pad's back button (joystick button 1) presses. It acts after the
        // frame's updates, so the menu under the window, whose input is blocked while it shows, does not take the press.
        private void LateUpdate()
        {
            if (s_Show && Input.GetKeyDown(KeyCode.Joystick1Button0 + 1))
                s_Show = false;
        }
    }
}
