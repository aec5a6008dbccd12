/*
 * Extension methods that set a UILabel's text from a localization id or a format string. All
 * writes go through the private SetText, which skips unchanged text and otherwise adds controller
 * emoji icons when needed. A null label is logged and yields an empty string or no change.
 */
using System;
using UnityEngine;

public static class UILabelExtensionEx
{
    public static string GetText(this UILabel label)
    {
        if (label == null)
        {
            Debug.LogError($"UILabelExtensionEx::GetText - label is null. This function should never run if this function is null!");
            return string.Empty;
        }
        return label.text;
    }

    public static string TextId(this UILabel label, string textId)
    {
        if (label == null)
        {
            Debug.LogError($"UILabelExtensionEx::GetText - label is null. Unable to show text for this label - " + textId.SafeToString());
            return string.Empty;
        }

        // When the label has a GWLocalize, the id is stored there, so later localization changes
        // reapply it. Otherwise the entry is looked up once and the label keeps that text.
        var localize = label.GetComponent<GWLocalize>();
        if (localize)
        {
            localize.SetTextId(textId);
        }
        else
        {
            var entry = LocalizationMgr.Inst.GetEntry(textId);
            label.SetText(entry);
        }

        return label.text;
    }

    public static string TextId(this UILabel label, string locId, params object[] parms)
    {
        if (label == null)
        {
            Debug.LogError($"UILabelExtensionEx::GetText - label is null. Unable to show text for this label - " + locId.SafeToString());
            return String.Empty;
        }

        // The formatted variant bypasses GWLocalize, so the id is not remembered. The emoji check
        // runs again here even when SetText skipped an unchanged text.
        label.SetText(LocalizationMgr.GetText(LocalizationMgr.Inst.GetEntry(locId), parms));
        label.AddControllerEmojisIfRequired();
        return label.text;
    }

    /// <summary>
    /// fmt is used directly as the format string, not as a localization id. A null label reaches
    /// SetText, which logs it.
    /// </summary>
    public static void UpdateText(this UILabel label, string fmt, params object[] parms)
    {
        label.SetText(LocalizationMgr.GetText(fmt, parms));
    }

    /// <summary>
    /// Takes the array as one argument instead of params, for callers that already hold the
    /// arguments.
    /// </summary>
    public static void UpdateTextNonParams(this UILabel label, string fmt, object[] parms)
    {
        label.SetText(LocalizationMgr.GetTextNonParams(fmt, parms));
    }

    static void SetText(this UILabel label, string text)
    {
        if (label == null)
        {
            Debug.LogError($"UILabelExtensionEx::GetText - label is null. Set Text unable to localize - " + text.SafeToString());
            return;
        }

        // Equal text is left alone, which avoids repeating the emoji setup and MarkAsChanged.
        if (label.text != text)
        {
            label.text = text;
            label.AddControllerEmojisIfRequired();
        }
    }

    public static void AddControllerEmojisIfRequired(this UILabel label)
    {
        // Runs only when the language is Chinese and the text contains controller emoji
        // characters, compared case-insensitively. In that case it switches the label to the
        // controller icon provider with left alignment and marks it changed.
        if (GWLocalizationMgr.Inst.Language == LocalizationMgr.Languages.Chinese &&
            label != null &&
            label.text.ContainsCaseInsenitive(EmojiMgr.ControllerEmojiCharacters, StringComparison.OrdinalIgnoreCase))
        {
            label.useEmojis = true;
            label.emojiProvider = EmojiMgr.GetControllerIconProvider();
            label.emojiAlignment = NGUIText.EmojiAlignment.Left;
            label.MarkAsChanged();
        }
    }
}
