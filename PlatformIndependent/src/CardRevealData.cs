/*
 * Holds the UI pieces for one face-down troop card and plays its reveal, picking sprites, sounds
 * and effect names from the card's rarity. Init hides the card, flash and sword, zeroes the
 * background alpha and picks the flash sprite, so TroopCard must be set before it runs. RevealCard
 * is a coroutine that shows the card and then steps through timed tweens, sounds and an SCML
 * effect. GetLink gives menu navigation the button before the reveal and the card after it.
 */
using System.Collections;
using UnityEngine;

[System.Serializable]
public class CardRevealData
{
    public GWButton Button;
    public UISprite Background;
    public UISprite CardFlash;
    public UISprite CardSword;
    public GameObject CardLoc;
    public TroopCard TroopCard { get; set; }
    public SCMLEffect RarityEffect { get; set; }
    public bool Revealed { get; set; }
    public SCMLEffect SCMLEffectPrefab;
    /// <summary>
    /// Uses the troop definition's rarity index when TroopCard has troop data with a troop, and
    /// otherwise the card's own Rarity; TroopCard itself must not be null.
    /// </summary>
    public TroopRarity TroopRarity
    {
        get
        {
            if (TroopCard.TroopData != null && TroopCard.TroopData.Troop != null)
            {
                return (TroopRarity)(TroopCard.TroopData.Troop.GetRarityIndex());
            }
            return TroopCard.Rarity;
        }
    }
    /// <summary>
    /// Rarities share sound tiers: Uncommon and Rare both get the rare sound, and Epic and Mythic
    /// the legendary one. Unlisted rarities give null.
    /// </summary>
    public string SoundFx
    {
        get
        {
            switch (TroopRarity)
            {
                case global::TroopRarity.Common:
                    return "Sounds/FX/RevealCommon";
                case global::TroopRarity.Uncommon:
                case global::TroopRarity.Rare:
                    return "Sounds/FX/RevealRare";
                case global::TroopRarity.UltraRare:
                    return "Sounds/FX/RevealEpic";
                case global::TroopRarity.Epic:
                case global::TroopRarity.Mythic:
                    return "Sounds/FX/RevealLegendary";
                default:
                    return null;
            }
        }
    }
    /// <summary>
    /// Voice lines sit one tier above the rarity name, so Uncommon plays the Rare line and Rare
    /// plays the UltraRare line. Common has no voice.
    /// </summary>
    public string VoiceFx
    {
        get
        {
            switch (TroopRarity)
            {
                case global::TroopRarity.Common:
                    return null;
                case global::TroopRarity.Uncommon:
                    return "Sounds/Voice/Rare";
                case global::TroopRarity.Rare:
                    return "Sounds/Voice/UltraRare";
                case global::TroopRarity.UltraRare:
                    return "Sounds/Voice/Epic";
                case global::TroopRarity.Epic:
                case global::TroopRarity.Mythic:
                    return "Sounds/Voice/Legendary";
                default:
                    return null;
            }
        }
    }
    public string EffectName
    {
        get
        {
            switch (TroopRarity)
            {
                case global::TroopRarity.Common:
                    return "RevealCommon";
                case global::TroopRarity.Uncommon:
                    return "RevealRare";
                case global::TroopRarity.Rare:
                    return "RevealUltraRare";
                case global::TroopRarity.UltraRare:
                    return "RevealEpic";
                case global::TroopRarity.Epic:
                case global::TroopRarity.Mythic:
                    return "RevealLegendary";
                default:
                    return null;
            }
        }
    }
    /// <summary>
    /// Only Common uses the CardReveal atlas, and every other listed rarity uses PuzzleEffectsText,
    /// so a change to EffectName may need a matching change here.
    /// </summary>
    public string EffectAtlas
    {
        get
        {
            switch (TroopRarity)
            {
                case global::TroopRarity.Common:
                    return "CardReveal";
                case global::TroopRarity.Uncommon:
                case global::TroopRarity.Rare:
                case global::TroopRarity.UltraRare:
                case global::TroopRarity.Epic:
                case global::TroopRarity.Mythic:
                    return "PuzzleEffectsText";
                default:
                    return null;
            }
        }
    }
    public void Init()
    {
        CardFlash.gameObject.SetActive(false);
        CardSword.gameObject.SetActive(false);
        TroopCard.gameObject.SetActive(false);
        Background.alpha = 0f;

        Revealed = false;

        // UltraRare flashes purple, Epic and Mythic flash gold, and all other rarities, Common
        // included, flash white.
        switch (TroopRarity)
        {
            case global::TroopRarity.UltraRare:
                CardFlash.spriteName = "purple_card";
                break;
            case global::TroopRarity.Epic:
            case global::TroopRarity.Mythic:
                CardFlash.spriteName = "gold_card";
                break;
            default:
                CardFlash.spriteName = "white_card";
                break;
        }
    }
    public IEnumerator RevealCard()
    {
        Revealed = true;
        Background.gameObject.SetActive(false);
        TroopCard.gameObject.SetActive(true);
        CardFlash.gameObject.SetActive(true);
        CardFlash.alpha = 1f;
        CardSword.gameObject.SetActive(true);
        CardSword.alpha = 1f;
        CardSword.transform.localPosition = new Vector3(0f, 40f);
        // The flash holds at full for 0.2 s. The sword then scales to 1.4 and rises from y 40 to
        // 250 over 0.25 s while the flash fades over 1.2 s. The effect spawns as the rise ends,
        // and the sword fades one second later.
        yield return new WaitForSeconds(0.2f);
        iTween.FadeTo(CardFlash.gameObject, iTween.Hash("alpha", 0f, "time", 1.2f));
        iTween.ScaleTo(CardSword.gameObject, iTween.Hash("isLocal", true, "scale", Vector3.one * 1.4f, "time", 0.25f, "easetype", iTween.EaseType.linear));
        iTween.MoveTo(CardSword.gameObject, iTween.Hash("islocal", true, "y", 250f, "time", 0.25f, "easetype", iTween.EaseType.linear));
        SoundManager.Inst.PlayByPath(SoundFx);
        yield return new WaitForSeconds(0.25f);
        // The effect is created on the sword's transform 84 units up, and DestroyOnComplete is
        // false so it is not destroyed when it finishes.
        SCMLEffect effect = SCMLEffect.CreateEffect(CardSword.transform, new Vector3(0f, 84f));
        effect.Init(EffectName, EffectAtlas, 1.0f, 1.0f, 95);
        effect.DestroyOnComplete = false;
        SoundManager.Inst.PlayByPath(VoiceFx);
        yield return new WaitForSeconds(1f);
        iTween.FadeTo(CardSword.gameObject, 0f, 1f);
    }
    public GWMenuElement GetLink()
    {
        return Revealed ? (GWMenuElement)TroopCard : Button;
    }
}
