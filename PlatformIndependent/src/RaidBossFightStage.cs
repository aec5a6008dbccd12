/*
 * Shows one raid boss fight stage: a troop image and a subtitle naming the troop, with a damage
 * counter where the stage has a total. Init stores the event and reward, runs the base setup, then
 * chooses the image once. UpdateProgress recomputes the subtitle from the data it is given.
 */
using UnityEngine;

public class RaidBossFightStage : LiveEventsFightStage
{
    public UILabel   Stage;
    public UILabel   Subtitle;
    public UITexture troopImage;

    /// <summary>
    /// Stored by Init so InitInfo can read the stage after base.Init runs.
    /// </summary>
    private LiveEventsData eventData;
    private LiveEventsReward eventReward;
    #region Data Setup
    public override void Init(LiveEventsData eventsData, LiveEventsReward eventsReward, System.Action callback)
    {
        eventData = eventsData;
        eventReward = eventsReward;
        base.Init(eventData, eventReward, callback);

        InitInfo();
    }

    private void InitInfo()
    {
        int stageIndex = eventReward.Index;
        LiveEventsReward stageData = eventData.GetStageData(stageIndex);
        // A missing stage falls back to troop id 0, and the troop result is null-checked at each
        // use below.
        int TroopID = stageData != null ? stageData.DisplayTroopId : 0;
        GWTroopData troop = GWGameState.Inst.TroopDataMgr.GetTroopData(TroopID);
        string path = string.Empty;
        string textureName = string.Empty;

        // Need to swap it over to the boss image directly for the large boss graphics
        if(troop != null && HelperExtensions.ContainsCaseInsenitive(troop.FileBase, "boss"))
        {
            // Boss troops use their first kingdom's large boss art, named "<kingdom
            // FileBase>_Boss" under the current asset-quality folder.
            KingdomData kingdom = troop.GetKingdom(0);
            textureName = string.Format("{0}_Boss", kingdom.FileBase);
            path = string.Format("Graphics/{0}/Boss/{1}.png", GWAssetManager.ASSETS_QUALITY, textureName);
        }

        // Non-boss troops use their normal troop texture. If no troop was found, path and name
        // stay empty.
        if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(textureName))
        {
            if (troop != null)
            {
                path = HelperFunctions.GetTroopTextureFilePath(troop.FileBase);
                textureName = troop.FileBase;
            }
        }
        // The image is anchored to the widget's bottom-left corner when fitted.
        troopImage.SetTextureName(path, textureName, false, false, default(Rect), () => troopImage.FitInWidget(path, textureName, GWTextureManager_UITextureExtensions.HorizontalAnchor.Left, GWTextureManager_UITextureExtensions.VerticalAnchor.Bottom));
       
    }

    public override void UpdateProgress(LiveEventsData eventData, LiveEventsReward eventReward)
    {
        base.UpdateProgress(eventData, eventReward);

        // Uses the parameters passed in, which hide the fields of the same names.
        int stageIndex = eventReward.Index;
        LiveEventsReward stageData = eventData.GetStageData(stageIndex);
        int TroopID = stageData != null ? stageData.DisplayTroopId : 0;
        GWTroopData troop = GWGameState.Inst.TroopDataMgr.GetTroopData(TroopID);
        string troopName = string.Empty;
        string subtitle = string.Empty;
        

        if (troop != null)
        {
            troopName = troop.Name;
        }

        // A stage total of -1 shows just the troop name, with no progress counter. A missing
        // stage is shown the same way.
        if (stageData == null || stageData.Total == -1)
        {
            subtitle = troopName;
        }
        else
        {
            // "[MINIONS]" is the default localization key. For a boss troop, the troop's name is
            // passed to GetText instead, giving a subtitle like "Minions (3/5)" or "<boss name>
            // (3/5)".
            string prefix = "[MINIONS]";
            if (troop != null && HelperExtensions.ContainsCaseInsenitive(troop.FileBase, "boss"))
            {
                prefix = troopName;
            }

            int damageDone = eventData.GetProgressForStage(stageIndex, true);
            int totalFights = eventData.GetFightsForStage(stageIndex);
            subtitle = string.Format("{0} {1}", LocalizationMgr.GetText(prefix), "(" + damageDone + "/" + totalFights + ")");
        }

        // stageNumber comes from the base stage.
        Stage.TextId("[STAGE_N]", stageNumber);
        Subtitle.TextId(subtitle);
    }

    #endregion
}
