/*
 * Draws labeled IMGUI text boxes: a box showing its header, plus a text area inset by InnerRect. A
 * second variant scrolls for long text.
 */
using UnityEngine;

public static class UIHelper
{
	public static Rect InnerRect(Rect outerRect)
	{
		// Insets 5 on each side and 20 at the top to leave room for the header, so a 400x240 rect
		// gives a 390x215 inner one.
		Rect inner;
		inner = outerRect;
		inner.x += 5.0f;
		inner.y += 20.0f;
		inner.width -= 10.0f;
		inner.height -= 25.0f;
		return inner;
	}

	public static void TextBox(Rect r, string header, string text)
	{
		// Turns on rich text in the shared skin styles, which also affects later GUI calls that
		// use them.
		GUI.skin.box.richText = true;
		GUI.skin.textArea.richText = true;
		GUI.skin.textField.richText = true;

		Rect outer, inner;
		outer = r;
		inner = InnerRect(r);

		GUI.Box(outer, "<color=white>" + header + "</color>");
		GUI.TextArea(inner, "<color=white>" + text + "</color>");
	}

	public static void TextBox(Rect r, string header, string text, ref Vector2 scrollPos)
	{
		GUIStyle richText = new GUIStyle();
		richText.richText = true;

		Rect outer, inner;
		outer = r;
		inner = InnerRect(r);

		GUI.Box(outer, header);

		// The content is at least as tall as the view, so a scroll bar appears only when the text
		// needs more height.
		float innerContentHeight = Mathf.Max(inner.height, GUIStyle.none.CalcHeight(new GUIContent(text), inner.width));
		scrollPos = GUI.BeginScrollView(inner, scrollPos, new Rect(0, 0, inner.width - 30, innerContentHeight));
		GUI.TextArea(new Rect(0, 0, inner.width, innerContentHeight), "<color=white>" + text + "</color>", richText);
		GUI.EndScrollView();
	}
}
