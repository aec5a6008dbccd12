/*
 * At startup, swaps the sibling UILabel's material for a shared one whose glyphs are coloured from
 * EffectTexture.
 */
using UnityEngine;

public class UILabelTextureOverlay :MonoBehaviour
{
    public Texture2D EffectTexture;

    void Start()
    {
        UILabel label = GetComponent<UILabel>();
        var entry = UILabelTextureOverlayMaterialMgr.Inst.GetOrCreateEntry(label.bitmapFont, EffectTexture);
        label.material = entry.OutputMaterial;
    }
}
