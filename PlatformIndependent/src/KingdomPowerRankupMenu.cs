/*
 * Shows a kingdom's shield, name and new power rank, with a row of star sprites that encodes the
 * rank. InitialiseMenuData resolves the kingdom data and the new rank, fills the star pattern
 * table and draws the stars for the previous rank. The two AnimEvent methods then switch the stars
 * to the new rank and spawn burst effects. Stars must not have more entries than a pattern has,
 * because each pattern is indexed by star position.
 */
using UnityEngine;

public class KingdomPowerRankupMenu : GWMenu
{
    public UITexture KingdomShield;
    public UILabel Title;
    public UILabel Subtitle;
    public UISprite[] Stars;

    public ParticleEffect StarsUpgradedEffectPrefab;

    private int KingdomId;
    private KingdomData MyKingdomData;
    private int NewKingdomPowerRank = 0;

    /// <summary>
    /// Pattern k lights k + 1 of the five positions at the higher star value, spreading outward
    /// from the centre.
    /// </summary>
    private bool[][] POWER_STAR_SPRITE_CHANGES = new bool[5][];

    public override void InitialiseMenuData(GWMenuData menuData) {
        InitData data = menuData as InitData;
        if (data == null) {
            Debug.LogError("Need menu data!");
            CloseMenu();
            return;
        }

        KingdomId = data.KingdomId;
        MyKingdomData = KingdomDataMgr.Inst.GetKingdomData(KingdomId);
        if (MyKingdomData == null) {
            Debug.LogError("No kingdom data");
            CloseMenu();
            return;
        }

        NewKingdomPowerRank = GWGameState.Inst.UserData.GetKingdomProgressData(KingdomId).PowerRank;

        // Setup the sprite changes
        for (int i = 0; i < POWER_STAR_SPRITE_CHANGES.Length; i++) {
            switch (i) {
                case 0:
                    POWER_STAR_SPRITE_CHANGES[i] = new bool[] { false, false, true, false, false };
                    break;
                case 1:
                    POWER_STAR_SPRITE_CHANGES[i] = new bool[] { false, true, false, true, false };
                    break;
                case 2:
                    POWER_STAR_SPRITE_CHANGES[i] = new bool[] { true, false, true, false, true };
                    break;
                case 3:
                    POWER_STAR_SPRITE_CHANGES[i] = new bool[] { true, true, false, true, true };
                    break;
                case 4:
                    POWER_STAR_SPRITE_CHANGES[i] = new bool[] { true, true, true, true, true };
                    break;
            }
        }

        // The previous rank is drawn first, without hiding any stars;
        // AnimEvent_UpdateKingdomPowerStars later changes them to the new rank.
        SetKingdomPowerStars(NewKingdomPowerRank - 1, false);
    }

    public override void OnPush() {
        Title.TextId(MyKingdomData.Name);
        Subtitle.TextId("[POWER_LEVEL_N]", NewKingdomPowerRank);
        KingdomShield.SetTextureName(HelperFunctions.GetShieldTextureFilePath(false, MyKingdomData.MapIndex),
            MyKingdomData.FileBase, alterTextureSize: false, onTextureLoaded: () => {
                KingdomShield.FitInWidget(HelperFunctions.GetShieldTextureFilePath(false, MyKingdomData.MapIndex),
                    MyKingdomData.FileBase, GWTextureManager_UITextureExtensions.HorizontalAnchor.Center, GWTextureManager_UITextureExtensions.VerticalAnchor.Center);
            });
    }

    public void AnimEvent_UpdateKingdomPowerStars() {
        // With bursts enabled, stars whose value falls below zero are hidden instead of drawn.
        SetKingdomPowerStars(NewKingdomPowerRank, true);
    }

    public void AnimEvent_ShowStarbursts() {
        ShowStarbursts(NewKingdomPowerRank);
    }

    private bool[] GetStarEnabledSpriteArray(int powerLevel) {
        // Patterns repeat every five levels: level 1 uses pattern 0, level 5 uses pattern 4 and
        // level 6 uses pattern 0 again.
        bool[] starSpriteArray = POWER_STAR_SPRITE_CHANGES[Mathf.Max(0, powerLevel - 1) % POWER_STAR_SPRITE_CHANGES.Length];
        // Levels of zero or below get a fresh all-false array, so the shared table entry is never
        // changed.
        if (powerLevel <= 0) {
            starSpriteArray = new bool[starSpriteArray.Length];
            for (int i = 0; i < starSpriteArray.Length; i++) {
                starSpriteArray[i] = false;
            }
        }
        return starSpriteArray;
    }

    private void SetKingdomPowerStars(int powerLevel, bool enableBurstEffects) {
        bool[] starSpriteArray = GetStarEnabledSpriteArray(powerLevel);
        // Level 7 gives starNumber 1 with pattern 1, so stars 1 and 3 become "star1" and the rest
        // "star0". Level 3 gives starNumber 0 with pattern 2, so stars 0, 2 and 4 become "star0"
        // and the others get value -1.
        int starNumber = Mathf.FloorToInt((powerLevel - 1) / starSpriteArray.Length);
        for (int i = 0; i < Stars.Length; i++) {
            int starValue = starSpriteArray[i] ? starNumber : starNumber - 1;
            if (starValue < 0 && enableBurstEffects) {
                Stars[i].gameObject.SetActive(false);
            }
            else {
                Stars[i].gameObject.SetActive(true);
                Stars[i].spriteName = "star" + starValue;
            }
        }
    }

    private void ShowStarbursts(int powerLevel) {
        bool[] starSpriteArray = GetStarEnabledSpriteArray(powerLevel);
        for (int i = 0; i < Stars.Length; i++) {
            // Bursts appear only on positions that the new level's pattern marks true, which are
            // the stars holding the higher value.
            if (starSpriteArray[i]) {
                ParticleEffect.Create(StarsUpgradedEffectPrefab, Stars[i].cachedTransform, widget: Stars[i]);
            }
        }
    }

    public class InitData : GWMenuData {
        public int KingdomId;

        public InitData(int kingdom) {
            KingdomId = kingdom;
        }
    }
}
