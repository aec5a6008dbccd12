using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Supplies labels with emoji symbols. A symbol is found by its sequence (the emoji's name put into
/// EmojiOutputForm) or by one of its aliases. Subclasses fill the symbol table in LoadEmojis; aliases
/// given before their emoji is loaded are kept and added again by ReAddQueuedAliases.
/// </summary>
[Serializable]
public class BasicEmojiProvider : IEmojiProvider
{
    /// <summary>
    /// The text that shows an emoji, with {0} standing for its name, e.g. ":{0}:" gives ":angry:".
    /// </summary>
    public string EmojiOutputForm = ":{0}:";

    /// <summary>
    /// Symbols by the text that shows them, sequences and aliases alike.
    /// </summary>
    protected Dictionary<string, BMSymbol> mEmojis;

    public bool HasInitialized { get; protected set; }

    private readonly List<KeyValuePair<string, string>> QueuedAliases = new List<KeyValuePair<string, string>>();

    public virtual void Init()
    {
        LoadEmojis();
        HasInitialized = true;
    }

    /// <summary>
    /// The basic provider has no picture of its own, so it starts an empty table.
    /// </summary>
    protected virtual void LoadEmojis()
    {
        if (mEmojis == null)
        {
            mEmojis = new Dictionary<string, BMSymbol>();
        }
    }

    public virtual Texture mainTexture
    {
        get { return null; }
    }

    public virtual Texture alphaTexture
    {
        get { return null; }
    }

    /// <summary>
    /// The longest symbol text that starts at offset and ends before length. With
    /// checkUserOwnsEmoji, an emoji the player does not own gives null.
    /// </summary>
    public virtual BMSymbol MatchEmoji(string text, int offset, int length, bool checkUserOwnsEmoji)
    {
        if (mEmojis == null || string.IsNullOrEmpty(text) || offset < 0 || offset >= text.Length)
        {
            return null;
        }

        int end = Mathf.Min(length, text.Length);
        string matchedKey = null;
        foreach (KeyValuePair<string, BMSymbol> entry in mEmojis)
        {
            string key = entry.Key;
            if (string.IsNullOrEmpty(key) || offset + key.Length > end)
            {
                continue;
            }
            if ((matchedKey == null || key.Length > matchedKey.Length) &&
                string.CompareOrdinal(text, offset, key, 0, key.Length) == 0)
            {
                matchedKey = key;
            }
        }

        if (matchedKey == null)
        {
            return null;
        }

        if (checkUserOwnsEmoji && EmojiMgr.Inst != null && !EmojiMgr.Inst.DoesPlayerOwnEmoji(matchedKey))
        {
            return null;
        }

        return mEmojis[matchedKey];
    }

    /// <summary>
    /// Lets alias show the emoji called emojiName. Kept for later if that emoji is not loaded yet.
    /// </summary>
    public void AddEmojiAlias(string emojiName, string alias)
    {
        if (string.IsNullOrEmpty(emojiName) || string.IsNullOrEmpty(alias))
        {
            return;
        }

        KeyValuePair<string, string> pair = new KeyValuePair<string, string>(emojiName, alias);
        if (!QueuedAliases.Contains(pair))
        {
            QueuedAliases.Add(pair);
        }
        AddAlias(emojiName, alias);
    }

    protected void ReAddQueuedAliases()
    {
        for (int i = 0; i < QueuedAliases.Count; i++)
        {
            AddAlias(QueuedAliases[i].Key, QueuedAliases[i].Value);
        }
    }

    private void AddAlias(string emojiName, string alias)
    {
        BMSymbol symbol;
        if (mEmojis == null || !mEmojis.TryGetValue(string.Format(EmojiOutputForm, emojiName), out symbol))
        {
            return;
        }

        // The alias gets a symbol of its own, since a symbol's sequence is the text it replaces.
        mEmojis[alias] = new BMSymbol()
        {
            sequence = alias,
            spriteName = symbol.spriteName
        };
    }
}
