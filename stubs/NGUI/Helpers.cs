// Stand-in for the NGUI UI kit, written for this game's calls: the static helpers for objects, text measuring and layout maths.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>Object helpers: children, activity and lookups up the hierarchy.</summary>
public static class NGUITools
{
    /// <summary>The screen's size in pixels.</summary>
    public static Vector2 screenSize
    {
        get { return new Vector2(Screen.width, Screen.height); }
    }

    /// <summary>A new empty object under parent, at its origin, on its layer.</summary>
    public static GameObject AddChild(GameObject parent)
    {
        GameObject go = new GameObject();
        Attach(parent, go);
        return go;
    }

    /// <summary>A copy of prefab under parent, at its origin, on its layer.</summary>
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        GameObject go = Object.Instantiate<GameObject>(prefab);
        if (go == null) return null;
        go.name = prefab.name;
        Attach(parent, go);
        return go;
    }

    static void Attach(GameObject parent, GameObject go)
    {
        if (parent == null) return;
        Transform t = go.transform;
        t.SetParent(parent.transform, false);
        t.localPosition = Vector3.zero;
        t.localRotation = Quaternion.identity;
        t.localScale = Vector3.one;
        go.layer = parent.layer;
    }

    /// <summary>Destroys every child of t. They are detached first, so t has no children at once.</summary>
    public static void DestroyChildren(Transform t)
    {
        if (t == null) return;
        for (int i = t.childCount - 1; i >= 0; --i)
        {
            Transform child = t.GetChild(i);
            child.SetParent(null, false);
            Object.Destroy(child.gameObject);
        }
    }

    public static bool GetActive(Behaviour mb)
    {
        return mb != null && mb.enabled && mb.gameObject.activeInHierarchy;
    }

    public static bool GetActive(GameObject go)
    {
        return go != null && go.activeInHierarchy;
    }

    /// <summary>The first T on go or on one of its parents.</summary>
    public static T FindInParents<T>(GameObject go) where T : Component
    {
        return go != null ? go.GetComponentInParent<T>(true) : null;
    }
}

/// <summary>
/// Text measuring with the settings a label puts in by UpdateNGUIText: markup is dropped, lines
/// wrap at the width, and characters advance by the font's glyphs (half the font size without them).
/// </summary>
public static class NGUIText
{
    public enum Alignment
    {
        Left,
        Center,
        Right,
    }

    public enum EmojiAlignment
    {
        Left,
    }

    /// <summary>
    /// A glyph's place: v0 its bottom-left corner in print space; u0 its bottom-left and u2 its
    /// top-right corner in the font texture (pixels, y down).
    /// </summary>
    public class GlyphInfo
    {
        public Vector2 v0;
        public Vector2 u0;
        public Vector2 u2;
    }

    public static UIFont bitmapFont;

    internal static int fontSize = 16;
    internal static int rectWidth;
    internal static int maxLines;
    internal static IEmojiProvider emojiProvider;

    /// <summary>The glyph of character ch in the current font, or null.</summary>
    public static GlyphInfo GetGlyph(int ch, int prev)
    {
        if (bitmapFont == null) return null;
        UIFont.Glyph g = bitmapFont.GetGlyph(ch);
        if (g == null) return null;

        GlyphInfo info = new GlyphInfo();
        info.v0 = new Vector2(g.offsetX, -(g.offsetY + g.height));
        info.u0 = new Vector2(g.x, g.y + g.height);
        info.u2 = new Vector2(g.x + g.width, g.y);
        return info;
    }

    /// <summary>Width of the widest line and height of all lines of text as it would print.</summary>
    public static Vector2 CalculatePrintedSize(string text)
    {
        List<string> lines;
        return WrapText(StripSymbols(text), out lines);
    }

    /// <summary>Splits plain text into lines no wider than rectWidth (when set) and returns their size.</summary>
    internal static Vector2 WrapText(string text, out List<string> lines)
    {
        lines = new List<string>();
        if (string.IsNullOrEmpty(text)) return Vector2.zero;

        bool wrap = rectWidth > 0;
        string[] paragraphs = text.Split('\n');
        for (int p = 0; p < paragraphs.Length; ++p)
        {
            string current = null;
            string[] words = paragraphs[p].Split(' ');
            for (int w = 0; w < words.Length; ++w)
            {
                string word = words[w];
                string candidate = current == null ? word : current + " " + word;
                if (!wrap || MeasureLine(candidate) <= rectWidth)
                {
                    current = candidate;
                    continue;
                }
                if (current != null) lines.Add(current);
                current = null;
                if (MeasureLine(word) <= rectWidth)
                {
                    current = word;
                    continue;
                }

                // A word wider than the line is broken between characters.
                StringBuilder piece = new StringBuilder();
                for (int i = 0; i < word.Length; ++i)
                {
                    int start = i;
                    Advance(word, ref i);
                    string s = word.Substring(start, i - start + 1);
                    if (piece.Length > 0 && MeasureLine(piece + s) > rectWidth)
                    {
                        lines.Add(piece.ToString());
                        piece.Length = 0;
                    }
                    piece.Append(s);
                }
                current = piece.ToString();
            }
            lines.Add(current ?? "");
        }

        if (maxLines > 0 && lines.Count > maxLines) lines.RemoveRange(maxLines, lines.Count - maxLines);
        return MeasureLines(lines);
    }

    /// <summary>Width of the widest line and height of all the lines.</summary>
    internal static Vector2 MeasureLines(List<string> lines)
    {
        float width = 0f;
        for (int i = 0; i < lines.Count; ++i) width = Mathf.Max(width, MeasureLine(lines[i]));
        return new Vector2(Mathf.Ceil(width), lines.Count * fontSize);
    }

    static float MeasureLine(string line)
    {
        float w = 0f;
        for (int i = 0; i < line.Length; ++i) w += Advance(line, ref i);
        return w;
    }

    /// <summary>How far the character, or the emoji sequence, at i moves the pen. Leaves i on its last character.</summary>
    static float Advance(string text, ref int i)
    {
        if (emojiProvider != null)
        {
            BMSymbol symbol = emojiProvider.MatchEmoji(text, i, text.Length, false);
            if (symbol != null && symbol.length > 0)
            {
                i += symbol.length - 1;
                // Symbols are scaled to the line height.
                return symbol.height > 0 ? (float)symbol.advance * fontSize / symbol.height : fontSize;
            }
        }

        if (bitmapFont != null)
        {
            UIFont font = bitmapFont.finalFont;
            UIFont.Glyph g = font.GetGlyph(text[i]);
            if (g != null) return font.defaultSize > 0 ? (float)g.advance * fontSize / font.defaultSize : g.advance;
        }
        return fontSize * 0.5f;
    }

    /// <summary>
    /// Drops markup: colours [rrggbb], [rrggbbaa] and [-], styles [b] [i] [u] [s] [c] [sub] [sup]
    /// and their closings, and [url=...] [/url]. Other brackets are text.
    /// </summary>
    internal static string StripSymbols(string text)
    {
        if (string.IsNullOrEmpty(text) || text.IndexOf('[') < 0) return text ?? "";

        StringBuilder sb = new StringBuilder(text.Length);
        for (int i = 0; i < text.Length; ++i)
        {
            if (text[i] == '[')
            {
                int end = text.IndexOf(']', i + 1);
                if (end > i && IsMarkup(text.Substring(i + 1, end - i - 1)))
                {
                    i = end;
                    continue;
                }
            }
            sb.Append(text[i]);
        }
        return sb.ToString();
    }

    static bool IsMarkup(string tag)
    {
        switch (tag)
        {
            case "-":
            case "b": case "/b":
            case "i": case "/i":
            case "u": case "/u":
            case "s": case "/s":
            case "c": case "/c":
            case "sub": case "/sub":
            case "sup": case "/sup":
            case "/url":
                return true;
        }
        if (tag.StartsWith("url=")) return true;
        if (tag.Length != 6 && tag.Length != 8) return false;
        for (int i = 0; i < tag.Length; ++i)
        {
            if (!System.Uri.IsHexDigit(tag[i])) return false;
        }
        return true;
    }
}

/// <summary>Layout maths: pivots, widget bounds and placing UI over the world.</summary>
public static class NGUIMath
{
    /// <summary>The pivot as fractions of the rectangle: x 0 left to 1 right, y 0 bottom to 1 top.</summary>
    public static Vector2 GetPivotOffset(UIWidget.Pivot pv)
    {
        Vector2 v = Vector2.zero;
        if (pv == UIWidget.Pivot.Top || pv == UIWidget.Pivot.Center || pv == UIWidget.Pivot.Bottom) v.x = 0.5f;
        else if (pv == UIWidget.Pivot.TopRight || pv == UIWidget.Pivot.Right || pv == UIWidget.Pivot.BottomRight) v.x = 1f;

        if (pv == UIWidget.Pivot.Left || pv == UIWidget.Pivot.Center || pv == UIWidget.Pivot.Right) v.y = 0.5f;
        else if (pv == UIWidget.Pivot.TopLeft || pv == UIWidget.Pivot.Top || pv == UIWidget.Pivot.TopRight) v.y = 1f;
        return v;
    }

    /// <summary>Bounds of the active widgets under trans, in trans's own space.</summary>
    public static Bounds CalculateRelativeWidgetBounds(Transform trans)
    {
        return CalculateRelativeWidgetBounds(trans, trans);
    }

    /// <summary>Bounds of the active widgets under content, in relativeTo's space.</summary>
    public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content)
    {
        if (content == null || relativeTo == null) return new Bounds(Vector3.zero, Vector3.zero);

        UIWidget[] widgets = content.GetComponentsInChildren<UIWidget>(false);
        bool found = false;
        Bounds b = new Bounds(Vector3.zero, Vector3.zero);
        for (int i = 0; i < widgets.Length; ++i)
        {
            UIWidget w = widgets[i];
            if (!w.enabled) continue;
            Vector3[] corners = w.worldCorners;
            for (int j = 0; j < 4; ++j)
            {
                Vector3 p = relativeTo.InverseTransformPoint(corners[j]);
                if (!found)
                {
                    b = new Bounds(p, Vector3.zero);
                    found = true;
                }
                else
                {
                    b.Encapsulate(p);
                }
            }
        }
        if (!found) b = new Bounds(relativeTo.InverseTransformPoint(content.position), Vector3.zero);
        return b;
    }

    /// <summary>Moves trans so that it shows over worldPos as seen by worldCam, drawn by myCam.</summary>
    public static void OverlayPosition(Transform trans, Vector3 worldPos, Camera worldCam, Camera myCam)
    {
        if (trans == null || worldCam == null || myCam == null) return;
        Vector3 sp = worldCam.WorldToScreenPoint(worldPos);
        Vector3 pos = myCam.ScreenToWorldPoint(new Vector3(sp.x, sp.y, 0f));
        Transform parent = trans.parent;
        Vector3 local = parent != null ? parent.InverseTransformPoint(pos) : pos;
        local.x = Mathf.Round(local.x);
        local.y = Mathf.Round(local.y);
        local.z = trans.localPosition.z;
        trans.localPosition = local;
    }
}
