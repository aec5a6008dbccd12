/*
 * Runs the Tower of Doom guild leaderboard tab. After the base refresh, it fills one boon display
 * per stat and loads the event background atlas, then cuts this event type's background into the
 * boon background textures.
 */
using UnityEngine;

public class TowerOfDoomGuildLeaderboardTab : LiveEventsGuildLeaderboardTab
{
    public TowerOfDoomBoonDisplay[] SkillBoons;
    public UITexture[] BoonBackgrounds;
    public UIWidget BoonBackgroundAreaWidget;

    #region Data Setup

    public override void RefreshData()
    {
        base.RefreshData();

        // Element i is given the stat type with enum value i, so the array order must follow the
        // enum.
        for (int i = 0; i < SkillBoons.Length; ++i)
        {
            SkillBoons[i].SetData((GuildWarsSentinelDisplay.SentinelType)i, liveEventsData);
        }

        string tableauxAtlasName = string.Format("Graphics/{0}/LiveEvents/LiveEventsBackgrounds.png", GWAssetManager.ASSETS_QUALITY);
        // The name follows "background_<event type>_individualscore", lowercased.
        string textureName = string.Format("background_{0}_{1}",
            liveEventsData.Type.SafeToString().ToLowerInvariant(), LiveEventsData.ScoreType.IndividualScore.SafeToString().ToLowerInvariant());

        // The cutout runs in the load callback, so only after the atlas texture is available.
        GWTextureManager.Inst.LoadTexture(tableauxAtlasName, null, null, false, false, default(Rect), () =>
        {
            HelperFunctions.SetTextureCutout(BoonBackgrounds, BoonBackgroundAreaWidget, tableauxAtlasName,
                textureName, setPivot: true);
        });
    }

    #endregion
}
