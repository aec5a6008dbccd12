// Stand-in for the Unity engine API (IMGUI: GUI, GUILayout, GUIStyle; nothing is drawn and nothing is clicked), written for this game's calls.
using System;

namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft = 0,
    }

    public class GUIContent
    {
        public GUIContent(string text)
        {
            this.text = text;
        }

        internal string text { get; private set; }
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
    }

    public class GUIStyle
    {
        public GUIStyle()
        {
        }

        public static GUIStyle none { get; } = new GUIStyle();

        public bool richText { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public int fontSize { get; set; }
        public GUIStyleState normal { get; private set; } = new GUIStyleState();

        // Lines of text at the font size (13 when unset), wrapping at width with a rough glyph width.
        public float CalcHeight(GUIContent content, float width)
        {
            int size = fontSize > 0 ? fontSize : 13;
            float lineHeight = size * 1.2f;
            string text = content != null && content.text != null ? content.text : "";
            int charsPerLine = Math.Max(1, (int)(width / (size * 0.55f)));
            int lines = 0;
            foreach (string line in text.Split('\n'))
                lines += wordWrap ? Math.Max(1, (line.Length + charsPerLine - 1) / charsPerLine) : 1;
            return lines * lineHeight;
        }
    }

    public sealed class GUISkin
    {
        public GUIStyle box { get; set; } = new GUIStyle();
        public GUIStyle textArea { get; set; } = new GUIStyle { wordWrap = true };
        public GUIStyle textField { get; set; } = new GUIStyle();
    }

    public sealed class GUILayoutOption
    {
        internal GUILayoutOption(string kind, float value)
        {
            Kind = kind;
            Value = value;
        }

        internal string Kind { get; private set; }
        internal float Value { get; private set; }
    }

    public static class GUI
    {
        public static GUISkin skin { get; set; } = new GUISkin();

        public static void Box(Rect position, string text)
        {
        }

        /// <summary>
        /// Returns the text it was given unchanged, since nothing is typed into it here, while
        /// Unity returns the text as edited by the user.
        /// </summary>
        public static string TextArea(Rect position, string text)
        {
            return text;
        }

        public static string TextArea(Rect position, string text, GUIStyle style)
        {
            return text;
        }

        /// <summary>
        /// Always false here, unlike Unity, which returns true in the frame the button is clicked.
        /// </summary>
        public static bool Button(Rect position, string text)
        {
            return false;
        }

        /// <summary>
        /// Returns the scroll position it was given, since nothing scrolls here, while Unity
        /// returns the position after the user's scrolling.
        /// </summary>
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
        {
            return scrollPosition;
        }

        public static void EndScrollView()
        {
        }
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width)
        {
            return new GUILayoutOption("width", width);
        }

        public static GUILayoutOption Height(float height)
        {
            return new GUILayoutOption("height", height);
        }

        public static void BeginArea(Rect screenRect)
        {
        }

        public static void BeginArea(Rect screenRect, GUIStyle style)
        {
        }

        public static void EndArea()
        {
        }

        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
        {
            return scrollPosition;
        }

        public static void EndScrollView()
        {
        }

        public static void BeginHorizontal(params GUILayoutOption[] options)
        {
        }

        public static void EndHorizontal()
        {
        }

        public static void Space(float pixels)
        {
        }

        public static void FlexibleSpace()
        {
        }

        public static void Label(string text, params GUILayoutOption[] options)
        {
        }

        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options)
        {
        }
    }
}
