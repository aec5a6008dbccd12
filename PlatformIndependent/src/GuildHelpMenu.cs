/*
 * Guild help menu that picks a help panel from the player's guild state and fills it with textures
 * and seal task rows. OnPush sets PanelSelected, then starts loading the background texture behind
 * a loading screen and hands InitialiseMenu to the load call. InitialiseMenu fills the guardian
 * panel, then the seal panel, then the games panel. The seal panel builds one row per seal reward
 * from economy data and the user's weekly counts, keeping the rows in SealTasks so later rebuilds
 * reuse them.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class GuildHelpMenu : HelpMenu
{
	/// <summary>
	/// The same string is the base name passed to GetBackgroundTextureFilePath and the atlas entry
	/// name for the games background and the Guild Wars icon.
	/// </summary>
	private const string BACKGROUND_GAMES_FILEBASE = "GuildWars";
    
	public UITexture GamesBackground;
    
	public UITexture RaidBossIcon;
	public UITexture GuildWarsIcon;
	public UITexture InvasionIcon;
	public UITexture TowerOfDoomIcon;
	public UITexture PetRescueIcon;
	public UITexture GuardianMasteryIcon;
	public UITexture GuardianMasteryBack;
    
    /// <summary>
    /// Vertical step between seal rows in local units; it is negative so each row is placed below
    /// the one before.
    /// </summary>
    private const float TASK_SPACING = -40;
    
    public GuildSealTaskDisplay SealTaskDisplayPrefab;
    public Transform SealTasksParent;
    /// <summary>
    /// Grows to the longest seal list built so far; UpdateSealPanel adds rows here and never
    /// removes them.
    /// </summary>
    private List<GuildSealTaskDisplay> SealTasks = new List<GuildSealTaskDisplay>();
    
    /// <summary>
    /// UpdateGamesPanel calls this when the background atlas entry cannot be found.
    /// </summary>
    public override void CloseMenu()
    {
        base.CloseMenu();
    }

    /// <summary>
    /// Opens the panel that matches the open guild menu tab; panel 5 is used when the user is not
    /// in a guild.
    /// </summary>
    public override void OnPush()
    {
        if(!GWGameState.Inst.UserData.IsInGuild)
        {
            // With no guild there is no guild menu tab to follow.
            PanelSelected = 5;
        }
        else
        {
            // If no GuildMenu is found in the primary menu system, PanelSelected keeps the value
            // it already had.
            var guildMenu = GWMenuSuperSystem.Inst.PrimaryMenuSystem.FindMenuByType(typeof(GuildMenu)) as GuildMenu;
            if (null != guildMenu)
            {
                PanelSelected = guildMenu.ActiveTabIndex;
                // Maps guild menu tabs 4 and 5 onto help panels 3 and 4.
                if (PanelSelected == 4)
                {
                    PanelSelected = 3;
                }
                else if (PanelSelected == 5)
                {
                    PanelSelected = 4;
                }
            }
        }
        // The panels are set up only after the background texture has loaded.
        DoWithLoadingScreen(GWTextureManager.Inst.LoadTexture(HelperFunctions.GetBackgroundTextureFilePath(BACKGROUND_GAMES_FILEBASE), null, null, false, false, default(Rect), InitialiseMenu));
        // Runs after PanelSelected has been chosen and the load has been started.
        base.OnPush();
    }

    /// <summary>
    /// UpdateGamesPanel runs last, so if it closes the menu, the guardian and seal panels have
    /// already been filled.
    /// </summary>
    private void InitialiseMenu()
    {
        UpdateGuardianPanel();
        UpdateSealPanel();
        UpdateGamesPanel();
    }
    
    private void UpdateGamesPanel()
    {
        GWTextureManager.Entry gamesBGEntry;
        GWTextureAtlas.Entry gamesBGAtlasEntry;
        // Closes the menu if the background atlas entry cannot be found.
        if (!GWTextureManager.Inst.GetTextureAndAtlasEntries(HelperFunctions.GetBackgroundTextureFilePath(BACKGROUND_GAMES_FILEBASE), BACKGROUND_GAMES_FILEBASE, out gamesBGEntry, out gamesBGAtlasEntry))
        {
            CloseMenu();
            return;
        }
        // Runs only after the entry lookup above has succeeded for the same path and entry name.
        HelperFunctions.SetTextureAndOffset(GamesBackground, HelperFunctions.GetBackgroundTextureFilePath(BACKGROUND_GAMES_FILEBASE), BACKGROUND_GAMES_FILEBASE, 0.25f, 0.25f, true, HelperFunctions.ImageRatio.Width, 1.5f, false);
        {
            // All four icons use the same shield texture path and differ only in atlas entry name.
            // Each block keeps its own path variable for its lambda, and FitInWidget centres the
            // icon once its texture is set.
            string raidTexPath = HelperFunctions.GetShieldTextureFilePath(true, 0);
            RaidBossIcon.SetTextureName(raidTexPath, "RaidBoss", false, true, default(Rect), () =>
            {
                RaidBossIcon.FitInWidget(raidTexPath, "RaidBoss", GWTextureManager_UITextureExtensions.HorizontalAnchor.Center, GWTextureManager_UITextureExtensions.VerticalAnchor.Center);
            }
            );
        }
        {
            string guildTexPath = HelperFunctions.GetShieldTextureFilePath(true, 0);
            GuildWarsIcon.SetTextureName(guildTexPath, BACKGROUND_GAMES_FILEBASE, false, true, default(Rect), () =>
            {
                GuildWarsIcon.FitInWidget(guildTexPath, BACKGROUND_GAMES_FILEBASE, GWTextureManager_UITextureExtensions.HorizontalAnchor.Center, GWTextureManager_UITextureExtensions.VerticalAnchor.Center);
            }
            );
        }
        {
            string invasionTexPath = HelperFunctions.GetShieldTextureFilePath(true, 0);
            InvasionIcon.SetTextureName(invasionTexPath, "Invasion", false, true, default(Rect), () =>
            {
                InvasionIcon.FitInWidget(invasionTexPath, "Invasion", GWTextureManager_UITextureExtensions.HorizontalAnchor.Center, GWTextureManager_UITextureExtensions.VerticalAnchor.Center);
            }
            );
        }
        {
            string towerTexPath = HelperFunctions.GetShieldTextureFilePath(true, 0);
            TowerOfDoomIcon.SetTextureName(towerTexPath, "TowerOfDoom", false, true, default(Rect), () =>
            {
                TowerOfDoomIcon.FitInWidget(towerTexPath, "TowerOfDoom", GWTextureManager_UITextureExtensions.HorizontalAnchor.Center, GWTextureManager_UITextureExtensions.VerticalAnchor.Center);
            }
            );
        }
    }
    
    private void UpdateGuardianPanel()
    {
        // The folder depends on GWAssetManager.ASSETS_QUALITY, so the cards sheet is read from the
        // folder for the current asset quality.
        string guardianMasteryCardsPath = string.Format("Graphics/{0}/MasteryCards.png", GWAssetManager.ASSETS_QUALITY);
        
        // The blue gem colour is applied in the callback, after the circle's texture has been set.
        GuardianMasteryBack.SetTextureName(guardianMasteryCardsPath, "spell_mastery_circle_big", false, true, default(Rect), () =>
        {
            GuardianMasteryBack.color = HelperFunctions.GemColorToColor(GemColor.Blue);
        }
        );
        
        GuardianMasteryIcon.SetTextureName(guardianMasteryCardsPath, "icon_sm_00", false, true, default(Rect), () =>
        {
            GuardianMasteryIcon.FitInWidget(guardianMasteryCardsPath, "icon_sm_00", GWTextureManager_UITextureExtensions.HorizontalAnchor.Center, GWTextureManager_UITextureExtensions.VerticalAnchor.Center);
        }
        );
    }
    
    private void UpdateSealPanel()
    {
        // The number of entries here sets the number of rows. Each entry's Amount and Type are
        // passed to its row.
        var seals = GWGameState.Inst.EconomyModel.GuildSealsRewards;
        // The user's completed counts per seal task, read by index (none yet: 0 for each); any
        // index past the end counts as 0.
        int [] completed = GWGameState.Inst.UserData.SealsTasksCompleteWeekly ?? new int[seals.Length];
        GuildSealTaskDisplay newDisplay = null;
        var currentCompleted = 0;
        
        for (int i = 0; i < seals.Length; ++i)
        {
            // Display rows are created once and reused when the panel is rebuilt.
            if (i >= SealTasks.Count)
            {
                // The cast needs the prefab to be a GuildSealTaskDisplay.
                newDisplay = (GuildSealTaskDisplay)UnityEngine.GameObject.Instantiate(SealTaskDisplayPrefab);
                // The parent is set first so the local position, scale and rotation below are
                // relative to SealTasksParent.
                newDisplay.transform.parent = SealTasksParent;
                // Each row sits TASK_SPACING lower, e.g. the third row is at y = -80.
                newDisplay.transform.localPosition = new Vector3(0,i*TASK_SPACING,0);
                newDisplay.transform.localScale = Vector3.one;
                newDisplay.transform.localRotation = Quaternion.identity;
                SealTasks.Add(newDisplay);
            }
            else
            {
                // A reused row keeps its transform; only its Init call changes it.
                newDisplay = SealTasks[i];
            }
            
            if(completed.Length <= i)
            {
                currentCompleted = 0;
                // The warning is logged once for each seal index that has no completed count.
                Debug.LogWarning("userTasksComplete array is shorter than sealRewards array!");
            }
            else
            {
                currentCompleted = completed[i];
            }
            
            // The last argument is true on even rows, e.g. rows 0, 2 and 4.
            newDisplay.Init(seals[i].Amount, "[SEALS_TASK_" + seals[i].Type.ToUpper() + "]", currentCompleted, (i % 2 == 0) );            
        }
    }
    
    /// <summary>
    /// Gives the background's local bounds, made to fit the aspect ratio of the atlas entry.
    /// </summary>
    private Rect CalculateKingdomBackgroundImageSize(bool fitToWidth, GWTextureAtlas.Entry atlasEntry)
    {
        // Edges come from the widget's local centre plus or minus half its size. For example,
        // width 200 at x 50 gives xLeft -50 and xRight 150.
        float hMaxYDiff = GamesBackground.height / 2f;

        float xLeft = GamesBackground.transform.localPosition.x - GamesBackground.width / 2f;
        float xRight = GamesBackground.transform.localPosition.x + GamesBackground.width / 2f;
        float yTop = GamesBackground.transform.localPosition.y + hMaxYDiff;
        float yBottom = GamesBackground.transform.localPosition.y - hMaxYDiff;

        float width = xRight - xLeft;
        float height = yTop - yBottom;
        // The left-bottom corner and the full size are passed on, and the fitted rect is returned
        // as it is.
        var normalizedRect = GWTextureManager.FitToAtlasAspectRatio(fitToWidth, atlasEntry, xLeft, yBottom, width, height);
        return normalizedRect;
    }

}
