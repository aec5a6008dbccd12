// Stand-in for the Unity engine API (Input: nothing is held unless the host or a test sets it through EngineHost), written for this game's calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Moved = 1,
    }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum DeviceOrientation
    {
        Unknown = 0,
        LandscapeLeft = 3,
        LandscapeRight = 4,
    }

    public static class Input
    {
        // Held keys and buttons, and those pressed or released since the last frame ended.
        private static readonly HashSet<KeyCode> s_Keys = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_KeysDown = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_KeysUp = new HashSet<KeyCode>();
        private static readonly HashSet<string> s_Buttons = new HashSet<string>();
        private static readonly HashSet<string> s_ButtonsDown = new HashSet<string>();
        private static readonly HashSet<string> s_ButtonsUp = new HashSet<string>();
        private static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
        private static readonly List<Touch> s_Touches = new List<Touch>();

        public static Vector3 mousePosition { get; internal set; }

        public static Vector2 mouseScrollDelta { get; internal set; }

        /// <summary>The characters typed this frame.</summary>
        public static string inputString { get; internal set; } = "";

        /// <summary>
        /// Always Unknown in this stub, whereas Unity reports the device's actual orientation on
        /// hardware that has a sensor.
        /// </summary>
        public static DeviceOrientation deviceOrientation
        {
            get { return DeviceOrientation.Unknown; }
        }

        public static bool GetKey(KeyCode key) { return s_Keys.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return s_KeysDown.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return s_KeysUp.Contains(key); }

        public static bool GetKey(string name) { return GetKey(KeyFromName(name)); }

        // Key names as written in input settings; the game names joystick buttons: "joystick 1 button 3".
        private static KeyCode KeyFromName(string name)
        {
            // Only names of the form "joystick N button M" resolve; any other name, such as
            // "space" or "a", throws here, whereas Unity accepts every named key.
            string[] parts = (name ?? "").Trim().ToLowerInvariant().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            int a, b;
            if (parts.Length == 4 && parts[0] == "joystick" && parts[2] == "button" && int.TryParse(parts[1], out a) && int.TryParse(parts[3], out b) && a >= 1 && a <= 8 && b >= 0 && b < 20)
                return KeyCode.JoystickButton0 + 20 * a + b;
            throw new ArgumentException("Input Key named: " + name + " is unknown");
        }

        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

        public static bool GetButton(string buttonName) { return s_Buttons.Contains(buttonName); }
        public static bool GetButtonDown(string buttonName) { return s_ButtonsDown.Contains(buttonName); }
        public static bool GetButtonUp(string buttonName) { return s_ButtonsUp.Contains(buttonName); }

        /// <summary>
        /// An axis that was never set reads as 0 in this stub, whereas Unity throws for an axis
        /// name that is not set up in the input settings.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            float v;
            return s_Axes.TryGetValue(axisName, out v) ? v : 0f;
        }

        /// <summary>
        /// Any nonzero value is rounded to -1 or 1 here, whereas Unity's GetAxisRaw returns a
        /// joystick's analog value unsmoothed.
        /// </summary>
        public static float GetAxisRaw(string axisName)
        {
            float v = GetAxis(axisName);
            return v > 0f ? 1f : v < 0f ? -1f : 0f;
        }

        public static int touchCount
        {
            get { return s_Touches.Count; }
        }

        public static Touch[] touches
        {
            get { return s_Touches.ToArray(); }
        }

        public static Touch GetTouch(int index)
        {
            return s_Touches[index];
        }

        // ---- set by EngineHost ----

        internal static void SetKey(KeyCode key, bool held)
        {
            if (held && s_Keys.Add(key))
                s_KeysDown.Add(key);
            else if (!held && s_Keys.Remove(key))
                s_KeysUp.Add(key);
        }

        internal static void SetAxis(string name, float value)
        {
            s_Axes[name] = Mathf.Clamp(value, -1f, 1f);
        }

        // Presses and releases count for one frame; the scroll delta too.
        internal static void EndFrame()
        {
            s_KeysDown.Clear();
            s_KeysUp.Clear();
            s_ButtonsDown.Clear();
            s_ButtonsUp.Clear();
            mouseScrollDelta = Vector2.zero;
            inputString = "";
        }
    }
}
