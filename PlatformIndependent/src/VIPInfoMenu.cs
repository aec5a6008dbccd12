/*
 * Shows the VIP menu: a progress arc for one selected VIP level and a list of that level's
 * benefits, with controller or button navigation that wraps through all levels. Awake builds the
 * benefit labels and Start selects the user's level, but not below 1. ShowSelectedVIPLevel then
 * calls SetupBenefits and SetupProgress each time the selection changes. Benefits are read by
 * reflection from the public fields of VIPData, starting at field index 5, and compared with the
 * previous level to colour the values. The background texture loads asynchronously on push and is
 * cut out for each background widget.
 */
using UnityEngine;
using System.Reflection;
using System;

public class VIPInfoMenu : GWMenu
{
    #region variable declarations
    public ProgressElements Progress;
    public BenefitElements Benefits;
    public UITexture[] BackgroundTextures;
    public UIWidget BackgroundTextureWidget;
    /// <summary>
    /// Base name used both to build the background texture path and to look it up in the texture
    /// atlas.
    /// </summary>
    public string BackgroundFileBase = "TreasureHunt";
    public UILabel UnlockVIPWithPurchaseMessage;
    public UILabel PreviewVIPLevelLabel;
    #endregion
    #region helper classes
    [System.Serializable]
    public class ProgressElements
    {
        public UILabel Current;
        public UILabel Progress;
        public GWArcProgressBar Slider;
    }

    [System.Serializable]
    public class BenefitElements
    {
        public UILabel Level;
        public UILabel Status;
        public UISprite TextSize;
        public UILabel BenefitLabelPrefab;
        public GWSizer BenefitSizer;
        [HideInInspector]
        public UILabel[] BenefitLabels = new UILabel[VIPData.GetVipBonusesCount()];
        public Color CurrentBonusValueColor = Color.white;
        public Color FutureBonusValueColor = Color.green;
        public Color OldBonusValueColor = Color.grey;

        public void CreateBenefits()
        {
            // The array has one slot per VIP bonus plus one extra, whose last slot holds the
            // team-slot line set in SetupBenefits.
            if (BenefitLabels == null || BenefitLabels.Length != VIPData.GetVipBonusesCount() + 1)
            {
                BenefitLabels = new UILabel[VIPData.GetVipBonusesCount() + 1];
            }
            // Labels are instantiated only from index 5, matching the reflected field indices that
            // SetupBenefits fills.
            for (int index = 5; index < BenefitLabels.Length; index++)
            {
                BenefitLabels[index] = NGUITools.AddChild(BenefitSizer.gameObject, BenefitLabelPrefab.gameObject).GetComponent<UILabel>();
            }
            // The prefab is hidden once it has been cloned so that it does not appear as an extra
            // row.
            BenefitLabelPrefab.gameObject.SetActive(false);
            BenefitSizer.ForceRefresh();
        }

        public void SetupBenefits(int VIPLevel, int userCurrentVIPLevel)
        {
            VIPData beneifits, oldBenefits;
            var Data = GWGameState.Inst.VIPDataMgr.VIPData;
            // VIP levels are 1-based and VIPData is 0-based, so level n reads entry n-1; level 1
            // has no previous entry.
            beneifits = Data[Mathf.Clamp(VIPLevel - 1, 0, Data.Length)];
            oldBenefits = ((VIPLevel - 2) >= 0) ? Data[Mathf.Clamp(VIPLevel - 2, 0, Data.Length)] : null;
            // Field index doubles as label index, so label k always shows the kth public field of
            // VIPData.
            var fieldList = typeof(VIPData).GetFields();
            {
                string newFieldValue;
                for (int index = 5; index < fieldList.Length; index++)
                {
                    if (fieldList[index].FieldType == typeof(int))
                    {
                        newFieldValue = HelperFunctions.LocalizeInt((int)fieldList[index].GetValue(beneifits));
                    }
                    else if (fieldList[index].FieldType == typeof(float))
                    {
                        newFieldValue = HelperFunctions.LocalizeFloat((float)fieldList[index].GetValue(beneifits));
                    }
                    else
                    {
                        newFieldValue = fieldList[index].GetValue(beneifits).SafeToString(); // bool
                    }
                    BenefitLabels[index].TextId(string.Format("[VIP_BENEFIT_{0}]", fieldList[index].Name.ToUpperInvariant()), newFieldValue);
                    // A value is drawn in the current colour at level 1 or when it differs from
                    // the previous level, and in the old colour when it is unchanged.
                    if (oldBenefits == null || !fieldList[index].GetValue(beneifits).Equals(fieldList[index].GetValue(oldBenefits)))
                    {
                        BenefitLabels[index].color = CurrentBonusValueColor;
                    }
                    else
                    {
                        // We could also not change the text from the default white, but this is superior
                        BenefitLabels[index].color = OldBonusValueColor;
                    }
                    // Disable the bonus if it is 0
                    if ((fieldList[index].FieldType == typeof(bool) && !(bool)fieldList[index].GetValue(beneifits)) ||
                        (fieldList[index].FieldType == typeof(int) && (int)fieldList[index].GetValue(beneifits) <= 0) ||
                        (fieldList[index].FieldType == typeof(float) && (float)fieldList[index].GetValue(beneifits) <= 0f))
                    {
                        // Hides a benefit whose value is false, zero or negative.
                        BenefitLabels[index].gameObject.SetActive(false);
                    }
                    else
                    {
                        BenefitLabels[index].gameObject.SetActive(true);
                    }
                    // ScoutCost flips the rule above, so its label is shown only when the value is
                    // zero, false or negative.
                    if (fieldList[index].Name == "ScoutCost")
                    {
                        BenefitLabels[index].gameObject.SetActive(!BenefitLabels[index].gameObject.activeSelf);
                    }
                    else if (fieldList[index].Name == "TroopStartLevel")
                    {
                        // TroopStartLevel is shown only when it differs from 1.
                        BenefitLabels[index].gameObject.SetActive(((int)fieldList[index].GetValue(beneifits)) != 1);
                    }
                }
            }

            // The team-slot line uses the level number itself as its value.
            BenefitLabels[BenefitLabels.Length - 1].TextId("[VIP_BENEFIT_TEAMSLOTS]", VIPLevel);
            BenefitSizer.ForceRefresh();
            // Levels above the user's own are marked locked, with the defeat colour.
            bool isLocked = VIPLevel > userCurrentVIPLevel;
            // Setup level/unlocked info
            Level.TextId(string.Format("{0} {1}", LocalizationMgr.Inst.GetEntry("[VIP_LEVEL]"), VIPLevel));
            Status.TextId(LocalizationMgr.Inst.GetEntry(isLocked ? "[LOCKED]" : "[UNLOCKED]"));
            Status.color = isLocked ? HelperFunctions.COLOR_DEFEAT : HelperFunctions.COLOR_VICTORY;
        }
    }
    #endregion
    #region GWMenu extensions/ implementations
    public override void OnPush()
    {
        // Shows the user's own level on the progress arc until Start's selection redraws it.
        Progress.Current.TextId(HelperFunctions.LocalizeInt(UserData.VIPLevel));
        // OnBackgroundTextureLoaded runs when the load finishes.
        GWTextureManager.Inst.LoadTexture(HelperFunctions.GetBackgroundTextureFilePath(BackgroundFileBase), null, null, false, false, new Rect(), OnBackgroundTextureLoaded);
    }

    void OnBackgroundTextureLoaded()
    {
        GWTextureManager.Entry mgrEntry;
        GWTextureAtlas.Entry atlasEntry;
        string texturePath = HelperFunctions.GetBackgroundTextureFilePath(BackgroundFileBase);
        // Leaves the backgrounds unset if the texture or its atlas entry cannot be found.
        if (!GWTextureManager.Inst.GetTextureAndAtlasEntries(texturePath, BackgroundFileBase, out mgrEntry, out atlasEntry))
        {
            return;
        }
        // The region starts at the widget's left edge, taken as its x position minus half its
        // width, so the cutout lines up with the widget.
        Rect LoadedROI = GWTextureManager.FitToAtlasAspectRatio(true, atlasEntry,
            BackgroundTextureWidget.transform.localPosition.x - (BackgroundTextureWidget.width / 2f),
            BackgroundTextureWidget.transform.localPosition.y,
            BackgroundTextureWidget.width,
            BackgroundTextureWidget.height);
        for (int index = 0; index < BackgroundTextures.Length; index++)
        {
            HelperFunctions.SetTextureCutout(BackgroundTextures[index], texturePath, BackgroundFileBase, LoadedROI, mgrEntry, atlasEntry);
        }
    }
    #endregion
    #region Data
    GWUserData UserData
    {
        get
        {
            return GWGameState.Inst.UserData;
        }
    }
    VIPDataMgr VIPDataManager
    {
        get
        {
            return GWGameState.Inst.VIPDataMgr;
        }
    }
    int NumVIPLevels
    {
        get
        {
            return VIPDataManager.VIPData.Length;
        }
    }
    #endregion


    #region VIPLevel Selector
    int SelectedLevel { get; set; }

    /// <summary>
    /// Labels are built in Awake so that they exist before Start first fills them.
    /// </summary>
    void Awake()
    {
        Benefits.CreateBenefits();
    }

    void Start()
    {
        // A user at VIP 0 still starts on level 1, because there is no level 0 entry to show.
        SelectedLevel = Math.Max(1, UserData.VIPLevel);
        ShowSelectedVIPLevel();
    }

    void SetupProgress()
    {
        int maxVIPLevels = NumVIPLevels;
		// Uses the data for the selected level, clamped so that index 0 is the lowest read.
		VIPData SelectedVIP = VIPDataManager.GetVIPData(System.Math.Max(0, SelectedLevel - 1) );

		// Points are counted from the level's MinPoints and capped at the level's span. Example:
		// MinPoints 100, Points 200 and 150 user points give 50/200 and a bar at 0.25.
		int points = System.Math.Max(0, UserData.VIPPoints - SelectedVIP.MinPoints);
		points = Mathf.Min(points, SelectedVIP.Points);


        string currentVipLbl = HelperFunctions.LocalizeInt(SelectedLevel);
        string progressLbl = string.Format("{0}/{1}", HelperFunctions.LocalizeInt(points), HelperFunctions.LocalizeInt(SelectedVIP.Points));
        float progressBarValue = (float)points / (float)SelectedVIP.Points;
        // The hint to unlock VIP by purchasing shows only while the user has no VIP points.
        UnlockVIPWithPurchaseMessage.enabled = (UserData.VIPPoints == 0);
        if (UserData.VIPPoints == 0 && SelectedLevel == 0)
        {
            currentVipLbl = "0";
        }
        else if (SelectedLevel == 1)
        {
            // At level 1 both numbers are raised by one unless the user has no points. Example:
            // Points 9 with 4 points shows 5/10, and with 0 points it shows 0/10.
            progressLbl = string.Format("{0}/{1}", (UserData.VIPPoints == 0) ? points : (points + 1), (SelectedVIP.Points + 1));

        }
        else if (SelectedLevel >= maxVIPLevels)
        {
            progressLbl = "[MAX_VIP_LEVEL]";
            currentVipLbl = maxVIPLevels.ToString();
            // At the top level the bar is full only once the user has reached it; a preview keeps
            // the computed fraction.
            progressBarValue = (UserData.VIPLevel >= maxVIPLevels) ? 1f : progressBarValue;
        }
        // Any selection other than the user's own level is labelled as a preview.
        PreviewVIPLevelLabel.TextId((SelectedLevel == UserData.VIPLevel) ? "[VIP_LEVEL_PROGRESS]" : "[PREVIEW_VIP_LEVEL]");
        Progress.Slider.SetLabels(currentVipLbl, progressLbl);
        Progress.Slider.AnimateFill(progressBarValue);
    }


    #region Controller support
    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        if (controllerEvent.IsBackButton)
        {
            CloseMenu();
        }
        // Prev
        else if (controllerEvent.Button == GameController.Buttons.LeftBumper || controllerEvent.Button == GameController.Buttons.DPadLeft)
        {
            ShowPreviousVIPLevel();
        }
        // Nexts
        else if (controllerEvent.Button == GameController.Buttons.RightBumper || controllerEvent.Button == GameController.Buttons.DPadRight)
        {
            ShowNextVIPLevel();
        }
        // Always returns true, so the base menu never receives controller events from this one.
        return true;
    }
    #endregion


    public void ShowNextVIPLevel()
    {
        SelectedLevel++;

        // Wraps past the last level back to level 1. Example: with 10 levels, next from 10 goes to
        // 1.
        if (SelectedLevel > NumVIPLevels)
        {
            SelectedLevel = 1;
        }

        ShowSelectedVIPLevel();
    }
    public void ShowPreviousVIPLevel()
    {
        SelectedLevel--;

        // Wraps below level 1 to the last level.
        if (SelectedLevel < 1)
        {
            SelectedLevel = NumVIPLevels;
        }
        

        ShowSelectedVIPLevel();
    }

    protected void ShowSelectedVIPLevel() {

        // Benefits are set before progress; both read SelectedLevel and the user's own level.
        Benefits.SetupBenefits(SelectedLevel, UserData.VIPLevel);
        SetupProgress();
    }
    #endregion


}
