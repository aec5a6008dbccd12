// Stand-in for the NGUI UI kit, written for this game's calls: sprites, textures and atlases keep their data; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

/// <summary>Shared state of sprite-like widgets: how the image fills the rectangle.</summary>
public abstract class UIBasicSprite : UIWidget
{
    public enum Type
    {
        Simple,
        Sliced,
        Tiled,
        Filled,
    }

    public enum FillDirection
    {
        Radial360,
    }

    public enum Flip
    {
        Nothing,
        Horizontally,
        Vertically,
    }

    [SerializeField] protected Type mType = Type.Simple;
    [SerializeField] protected FillDirection mFillDirection = FillDirection.Radial360;
    [SerializeField] protected float mFillAmount = 1f;
    [SerializeField] protected bool mInvert;
    [SerializeField] protected Flip mFlip = Flip.Nothing;

    public virtual Type type
    {
        get { return mType; }
        set
        {
            if (mType == value) return;
            mType = value;
            MarkAsChanged();
        }
    }

    public Flip flip
    {
        get { return mFlip; }
        set
        {
            if (mFlip == value) return;
            mFlip = value;
            MarkAsChanged();
        }
    }

    public FillDirection fillDirection
    {
        get { return mFillDirection; }
        set
        {
            if (mFillDirection == value) return;
            mFillDirection = value;
            MarkAsChanged();
        }
    }

    /// <summary>Shown part of a filled sprite, 0..1.</summary>
    public float fillAmount
    {
        get { return mFillAmount; }
        set
        {
            float v = Mathf.Clamp01(value);
            if (mFillAmount == v) return;
            mFillAmount = v;
            MarkAsChanged();
        }
    }

    /// <summary>Fills from the other end.</summary>
    public bool invert
    {
        get { return mInvert; }
        set
        {
            if (mInvert == value) return;
            mInvert = value;
            MarkAsChanged();
        }
    }
}

/// <summary>One sprite's rectangle in an atlas texture, in pixels, with its borders and trimmed padding.</summary>
public class UISpriteData
{
    public string name = "Sprite";
    public int x;
    public int y;
    public int width;
    public int height;
    public int borderLeft;
    public int borderRight;
    public int borderTop;
    public int borderBottom;
    public int paddingLeft;
    public int paddingRight;
    public int paddingTop;
    public int paddingBottom;
}

/// <summary>A texture holding many sprites, with the list of where each one is.</summary>
public class UIAtlas : MonoBehaviour
{
    public List<UISpriteData> spriteList = new List<UISpriteData>();

    internal UISpriteData GetSprite(string name)
    {
        if (string.IsNullOrEmpty(name)) return null;
        for (int i = 0; i < spriteList.Count; ++i)
        {
            if (spriteList[i] != null && spriteList[i].name == name) return spriteList[i];
        }
        return null;
    }
}

/// <summary>A widget showing one sprite of an atlas, looked up by name.</summary>
public class UISprite : UIBasicSprite
{
    [SerializeField] UIAtlas mAtlas;
    [SerializeField] string mSpriteName;

    public UIAtlas atlas
    {
        get { return mAtlas; }
        set
        {
            if (mAtlas == value) return;
            mAtlas = value;
            MarkAsChanged();
        }
    }

    public string spriteName
    {
        get { return mSpriteName; }
        set
        {
            if (mSpriteName == value) return;
            mSpriteName = value;
            MarkAsChanged();
        }
    }

    UISpriteData spriteData
    {
        get { return mAtlas != null ? mAtlas.GetSprite(mSpriteName) : null; }
    }

    /// <summary>A sliced sprite cannot be narrower than its borders and padding.</summary>
    public override int minWidth
    {
        get
        {
            UISpriteData sd = spriteData;
            if (mType != Type.Sliced || sd == null) return base.minWidth;
            int w = sd.borderLeft + sd.borderRight + sd.paddingLeft + sd.paddingRight;
            return Mathf.Max(base.minWidth, (w & 1) == 1 ? w + 1 : w);
        }
    }

    public override int minHeight
    {
        get
        {
            UISpriteData sd = spriteData;
            if (mType != Type.Sliced || sd == null) return base.minHeight;
            int h = sd.borderTop + sd.borderBottom + sd.paddingTop + sd.paddingBottom;
            return Mathf.Max(base.minHeight, (h & 1) == 1 ? h + 1 : h);
        }
    }

    /// <summary>Sizes the widget to the sprite's untrimmed pixel size. Sliced and tiled sprites keep their size.</summary>
    public void MakePixelPerfect()
    {
        if (mType == Type.Sliced || mType == Type.Tiled) return;
        UISpriteData sd = spriteData;
        if (sd == null) return;
        int w = sd.width + sd.paddingLeft + sd.paddingRight;
        int h = sd.height + sd.paddingTop + sd.paddingBottom;
        SetDimensions(w, h, false);
    }
}

/// <summary>A widget showing a whole texture, or the uvRect part of it.</summary>
public class UITexture : UIBasicSprite
{
    [SerializeField] Texture mTexture;
    [SerializeField] Texture mAlphaTexture;
    [SerializeField] Texture mMaskTexture;
    [SerializeField] Shader mShader;
    [SerializeField] Rect mRect = new Rect(0f, 0f, 1f, 1f);

    public Texture mainTexture
    {
        get { return mTexture; }
        set
        {
            if (mTexture == value) return;
            mTexture = value;
            MarkAsChanged();
        }
    }

    /// <summary>Separate alpha channel, for textures stored without one.</summary>
    public Texture alphaTexture
    {
        get { return mAlphaTexture; }
        set
        {
            if (mAlphaTexture == value) return;
            mAlphaTexture = value;
            MarkAsChanged();
        }
    }

    /// <summary>Texture whose alpha masks this one.</summary>
    public Texture maskTexture
    {
        get { return mMaskTexture; }
        set
        {
            if (mMaskTexture == value) return;
            mMaskTexture = value;
            MarkAsChanged();
        }
    }

    /// <summary>The texture's shader; a texture given none draws with the kit's plain transparent one.</summary>
    public Shader shader
    {
        get
        {
            if (mShader == null) mShader = Shader.Find("Unlit/Transparent Colored");
            return mShader;
        }
        set
        {
            if (mShader == value) return;
            mShader = value;
            MarkAsChanged();
        }
    }

    /// <summary>Part of the texture shown, in 0..1 texture coordinates.</summary>
    public Rect uvRect
    {
        get { return mRect; }
        set
        {
            mRect = value;
            MarkAsChanged();
        }
    }
}
