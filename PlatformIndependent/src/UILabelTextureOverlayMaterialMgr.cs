/*
 * Builds and caches materials that copy a bitmap font's atlas and take each glyph's RGB from an
 * effect texture while keeping the atlas alpha. GetOrCreateEntry reuses an Entry that matches both
 * font and effect texture. Otherwise Setup stores them and calls Apply. Apply clones the font
 * material, copies the atlas pixels, rewrites glyph codes 0 to 255 through SetGlyphTextureEffect,
 * and uploads the result to a new texture.
 */
using System.Collections.Generic;
using UnityEngine;

public class UILabelTextureOverlayMaterialMgr
{
    static UILabelTextureOverlayMaterialMgr _Inst;

    public static UILabelTextureOverlayMaterialMgr Inst { get { if (_Inst == null) { _Inst = new UILabelTextureOverlayMaterialMgr(); } return _Inst; } }

    public class Entry
    {
        public UIFont Font;
        public Texture2D EffectTexture;
        public Material OutputMaterial;

        Texture2D OutputTexture;
        Color[] Pixels;
        Color[] EffectTexturePixels;

        public void Setup(UIFont font, Texture2D effectTexture)
        {
            Font = font;
            EffectTexture = effectTexture;
            Apply();
            // Apply must run first because it fills these buffers, and the material keeps its own
            // reference to the output texture after they are cleared.
            OutputTexture = null;
            Pixels = null;
            EffectTexturePixels = null;
        }

        public void SetGlyphTextureEffect(int glyphI)
        {
            // Relies on NGUIText.bitmapFont having been set by Apply, and codes with no glyph are
            // skipped.
            NGUIText.GlyphInfo glyphInfo = NGUIText.GetGlyph(glyphI, glyphI); 
            if (glyphInfo == null)
                return;

            int offsX0 = (int)glyphInfo.u0.x;
            int offsX2 = (int)glyphInfo.u2.x;
            // Flips the glyph's y coordinates against the output height and shifts them by the
            // font's uvRect height in atlas pixels.
            int offsY0 = OutputTexture.height - (int)glyphInfo.u0.y - (int)(NGUIText.bitmapFont.uvRect.height * NGUIText.bitmapFont.texture.height);
            int offsY2 = OutputTexture.height - (int)glyphInfo.u2.y - (int)(NGUIText.bitmapFont.uvRect.height * NGUIText.bitmapFont.texture.height);

            int effW = EffectTexture.width;
            int effH = EffectTexture.height;

            for (int x = offsX0; x < offsX2; ++x)
            {
                for (int y = offsY0; y < offsY2; ++y)
                {
                    int outputI = x + y * OutputTexture.width;

                    // Clamping to the effect texture's edges makes a glyph wider than the effect
                    // repeat its last column.
                    int effX = Mathf.Clamp(x - offsX0, 0, effW-1);
                    // The effect row starts from the glyph's v0.y and is clamped to the texture in
                    // the same way.
                    int effY = Mathf.Clamp((int)(effH + glyphInfo.v0.y - 30) + (y - offsY0), 0, effH - 1);

                    Color col = EffectTexturePixels[effX + effY * effW];
                    Pixels[outputI].r = col.r;
                    Pixels[outputI].g = col.g;
                    Pixels[outputI].b = col.b;
                }
            }
        }

        public void Apply()
        {
            NGUIText.bitmapFont = Font;
            Material mat = Font.material;
            Texture2D tex = mat.mainTexture as Texture2D;

            OutputTexture = new Texture2D(tex.width, tex.height);
            OutputMaterial = new Material(mat);
            OutputMaterial.mainTexture = OutputTexture;

            Pixels = tex.GetPixels();
            EffectTexturePixels = EffectTexture.GetPixels();

            for (int i = 0; i < 256; ++i)
            {
                SetGlyphTextureEffect(i);
            }
            
            OutputTexture.SetPixels(Pixels);
            OutputTexture.Apply();
        }
    }

    public List<Entry> Entries = new List<Entry>();

    public Entry GetOrCreateEntry(UIFont font, Texture2D effectTexture)
    {
        // Both font and effect texture must be the same objects for a cached entry to be reused.
        Entry existing = Entries.Find(el => el.Font == font && el.EffectTexture == effectTexture); 

        if (existing != null)
            return existing;
        
        existing = new Entry();
        existing.Setup(font, effectTexture);
        Entries.Add(existing);
        return existing;
    }
}
