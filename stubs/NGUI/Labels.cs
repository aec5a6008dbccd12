// Stand-in for the NGUI UI kit, written for this game's calls: labels, bitmap fonts and emoji symbols keep their data and measure text; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Supplies the emoji symbols a label shows in place of character sequences.
/// </summary>
public interface IEmojiProvider
{
    /// <summary>The symbol whose sequence starts at offset in text, or null.</summary>
    BMSymbol MatchEmoji(string text, int offset, int length, bool checkUserOwnsEmoji);
}

/// <summary>A picture shown in text in place of a character sequence, cut from a sprite of a texture.</summary>
public class BMSymbol
{
    public string sequence;
    public string spriteName;

    [SerializeField] int mHeight;
    [SerializeField] int mAdvance;

    internal int length { get { return sequence != null ? sequence.Length : 0; } }
    internal int height { get { return mHeight; } }
    internal int advance { get { return mAdvance; } }

    /// <summary>
    /// Takes the symbol's height and advance from the sprite. False when there is no sprite or
    /// texture to take them from.
    /// </summary>
    public bool Validate(UISpriteData sprite, Texture texture)
    {
        if (sprite == null || texture == null || texture.width <= 0 || texture.height <= 0) return false;

        mHeight = sprite.height;
        mAdvance = sprite.width + sprite.paddingLeft + sprite.paddingRight;
        return true;
    }
}

/// <summary>
/// A bitmap font: a texture of glyphs and where each glyph is. A font with a replacement forwards
/// to it, so the labels using it follow a language change.
/// </summary>
public class UIFont : MonoBehaviour
{
    /// <summary>One character's rectangle in the font texture (pixels, y down) and its placement.</summary>
    public class Glyph
    {
        public int index;
        public int x;
        public int y;
        public int width;
        public int height;
        public int offsetX;
        public int offsetY;
        public int advance;
    }

    public List<Glyph> glyphs = new List<Glyph>();
    public int defaultSize = 16;

    [SerializeField] Material mMaterial;
    [SerializeField] Rect mUVRect = new Rect(0f, 0f, 1f, 1f);
    [SerializeField] UIFont mReplacement;

    public UIFont replacement
    {
        get { return mReplacement; }
        set
        {
            UIFont rep = value;
            if (rep == this) rep = null;
            mReplacement = rep;
        }
    }

    public Material material
    {
        get { return mReplacement != null ? mReplacement.material : mMaterial; }
        set
        {
            if (mReplacement != null) mReplacement.material = value;
            else mMaterial = value;
        }
    }

    public Texture2D texture
    {
        get
        {
            Material mat = material;
            return mat != null ? mat.mainTexture as Texture2D : null;
        }
    }

    /// <summary>Part of the texture the font occupies, in 0..1 texture coordinates.</summary>
    public Rect uvRect
    {
        get { return mReplacement != null ? mReplacement.uvRect : mUVRect; }
        set
        {
            if (mReplacement != null) mReplacement.uvRect = value;
            else mUVRect = value;
        }
    }

    internal UIFont finalFont
    {
        get
        {
            UIFont f = this;
            for (int i = 0; i < 10 && f.mReplacement != null; ++i) f = f.mReplacement;
            return f;
        }
    }

    internal Glyph GetGlyph(int ch)
    {
        List<Glyph> list = finalFont.glyphs;
        for (int i = 0; i < list.Count; ++i)
        {
            if (list[i] != null && list[i].index == ch) return list[i];
        }
        return null;
    }
}

/// <summary>
/// A widget showing text. The text is wrapped to the widget's width and shrunk until it fits its
/// height and line limit; printedSize is the size it then takes.
/// </summary>
public class UILabel : UIWidget
{
    public enum Effect
    {
        None,
    }

    public enum Overflow
    {
        ShrinkContent,
    }

    [SerializeField] string mText = "";
    [SerializeField] UIFont mFont;
    [SerializeField] Material mMaterial;
    [SerializeField] int mFontSize = 16;
    [SerializeField] int mFinalFontSize = 16;
    [SerializeField] NGUIText.Alignment mAlignment = NGUIText.Alignment.Left;
    [SerializeField] Effect mEffectStyle = Effect.None;
    [SerializeField] Overflow mOverflow = Overflow.ShrinkContent;
    [SerializeField] bool mApplyGradient;
    [SerializeField] int mMaxLineCount;
    [SerializeField] bool mUseEmojis;
    [SerializeField] IEmojiProvider mEmojiProvider;
    [SerializeField] NGUIText.EmojiAlignment mEmojiAlignment = NGUIText.EmojiAlignment.Left;
    [SerializeField] bool mShouldProcess = true;
    [SerializeField] Vector2 mPrintedSize;

    /// <summary>The child texture that shows this label's emojis, if it has one.</summary>
    public UITexture emojiTexture;

    public string text
    {
        get { return mText; }
        set
        {
            if (value == null) value = "";
            if (mText == value) return;
            mText = value;
            MarkAsChanged();
        }
    }

    public int fontSize
    {
        get { return mFontSize; }
        set
        {
            value = Mathf.Clamp(value, 0, 256);
            if (mFontSize == value) return;
            mFontSize = value;
            MarkAsChanged();
        }
    }

    public NGUIText.Alignment alignment
    {
        get { return mAlignment; }
        set
        {
            if (mAlignment == value) return;
            mAlignment = value;
            MarkAsChanged();
        }
    }

    public UIFont bitmapFont
    {
        get { return mFont; }
        set
        {
            if (mFont == value) return;
            mFont = value;
            MarkAsChanged();
        }
    }

    /// <summary>The label's own material, or else its font's.</summary>
    public Material material
    {
        get
        {
            if (mMaterial != null) return mMaterial;
            return mFont != null ? mFont.material : null;
        }
        set
        {
            if (mMaterial == value) return;
            mMaterial = value;
            MarkAsChanged();
        }
    }

    public Effect effectStyle
    {
        get { return mEffectStyle; }
        set
        {
            if (mEffectStyle == value) return;
            mEffectStyle = value;
            MarkAsChanged();
        }
    }

    public Overflow overflowMethod
    {
        get { return mOverflow; }
        set
        {
            if (mOverflow == value) return;
            mOverflow = value;
            MarkAsChanged();
        }
    }

    public bool applyGradient
    {
        get { return mApplyGradient; }
        set
        {
            if (mApplyGradient == value) return;
            mApplyGradient = value;
            MarkAsChanged();
        }
    }

    /// <summary>Most lines shown; 0 means no limit.</summary>
    public int maxLineCount
    {
        get { return mMaxLineCount; }
        set
        {
            value = Mathf.Max(value, 0);
            if (mMaxLineCount == value) return;
            mMaxLineCount = value;
            MarkAsChanged();
        }
    }

    public bool useEmojis
    {
        get { return mUseEmojis; }
        set
        {
            if (mUseEmojis == value) return;
            mUseEmojis = value;
            MarkAsChanged();
        }
    }

    public IEmojiProvider emojiProvider
    {
        get { return mEmojiProvider; }
        set
        {
            if (mEmojiProvider == value) return;
            mEmojiProvider = value;
            MarkAsChanged();
        }
    }

    public NGUIText.EmojiAlignment emojiAlignment
    {
        get { return mEmojiAlignment; }
        set
        {
            if (mEmojiAlignment == value) return;
            mEmojiAlignment = value;
            MarkAsChanged();
        }
    }

    /// <summary>Size of the text as it is laid out in the widget.</summary>
    public Vector2 printedSize
    {
        get
        {
            if (mShouldProcess) ProcessText();
            return mPrintedSize;
        }
    }

    public override void MarkAsChanged()
    {
        mShouldProcess = true;
        base.MarkAsChanged();
    }

    /// <summary>Puts this label's settings into NGUIText for the measuring calls that follow.</summary>
    public void UpdateNGUIText()
    {
        if (mShouldProcess) ProcessText();
        PushSettings();
    }

    void PushSettings()
    {
        NGUIText.bitmapFont = mFont;
        NGUIText.fontSize = mFinalFontSize;
        NGUIText.rectWidth = mWidth;
        NGUIText.maxLines = mMaxLineCount;
        NGUIText.emojiProvider = mUseEmojis ? mEmojiProvider : null;
    }

    void ProcessText()
    {
        mShouldProcess = false;
        string plain = NGUIText.StripSymbols(mText);

        // Shrinks the font a point at a time until the wrapped text fits the height and line limit.
        mFinalFontSize = Mathf.Max(mFontSize, 1);
        List<string> lines = null;
        Vector2 size = Vector2.zero;
        for (; ; )
        {
            PushSettings();
            NGUIText.maxLines = 0;
            size = NGUIText.WrapText(plain, out lines);
            bool fitsLines = mMaxLineCount == 0 || lines.Count <= mMaxLineCount;
            if ((fitsLines && size.y <= mHeight) || mFinalFontSize <= 1) break;
            --mFinalFontSize;
        }

        if (mMaxLineCount > 0 && lines.Count > mMaxLineCount)
        {
            lines.RemoveRange(mMaxLineCount, lines.Count - mMaxLineCount);
            size = NGUIText.MeasureLines(lines);
        }

        mPrintedSize = size;
        PushSettings();
    }
}
