/*
 * Builds the kingdom location popup: four buttons (quests, explore, challenges, kingdom) with
 * icons, progress text and staggered entry animations, then shows at most one tutorial. The base
 * class calls GetUserValues from Awake, and later calls InitialiseMenu once the button backgrounds
 * are cut from the kingdom background texture. SetProgressData runs both at that point and on
 * every OnEnter, so quest and challenge counts stay current when the popup is shown again. The
 * MenuBusy flag is shared between the tutorial coroutine and input handling: it blocks controller
 * input from the moment the animations start until the menu transition ends. LocationPopupButton
 * wraps one button's widgets and handles its text, icon and animation.
 */
using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

public class KingdomPopupMenu : LocationPopupMenu<KingdomPopupMenu>
{
	//======================================================
	//        Public Variables
	//======================================================
	public LocationPopupButton QuestsBtn;
    public LocationPopupButton ExploreBtn;
    public LocationPopupButton ChallengesBtn;
    public LocationPopupButton KingdomBtn;

    public bool IsHomeKingdom = false;
    public bool ShowQuestNotification = false;
    public int Tier;

    //======================================================
    //        Public Properties
    //======================================================

    public override bool InputBlocked
    {
        // MenuBusy is true while ShowTutorials waits, so input is refused until the buttons have
        // animated in and the transition has ended.
        get { return base.InputBlocked || MenuBusy; }
    }

    

	//======================================================
	//        Private Variables
	//======================================================
	
	private bool MenuBusy = false;

    
   

    
    protected override void InitialiseMenu()
	{
		GWUserData UserData = GWGameState.Inst.UserData;

		// intialAnimationDelay is passed as the first argument of AnimateButtonIn, which is its
		// duration, so each button animates for 0.25 s. buttonAnimationDelay is passed as the
		// start delay and grows by buttonDelayDelta per button: 0.15, 0.20, 0.25 and 0.30 s.
		float intialAnimationDelay = 0.25f ;
		float buttonAnimationDelay = 0.15f ;
        float buttonDelayDelta = 0.05f;



        // Start button animations
        // QUEST
        string titleKingdomIcon = string.Format( "{0}_Char", KingdomData.FileBase ) ;
	    string titleKingdomIconPath = string.Format( "Graphics/{0}/Conversation/{1}.png", GWAssetManager.ASSETS_QUALITY, titleKingdomIcon);

        // Title and subtitle are left empty here and filled by SetProgressData at the end of this
        // method.
        QuestsBtn.SetupButton(string.Empty, string.Empty, titleKingdomIconPath, titleKingdomIcon, true);
        QuestsBtn.AnimateButtonIn(intialAnimationDelay, buttonAnimationDelay);

        buttonAnimationDelay += buttonDelayDelta;

        // EXPLORE
        string runeFilePath;
        string runeFileBase;
        GetExploreRuneTextureFilePath(out runeFilePath, out runeFileBase);

        // The -1 argument is passed unchanged to IsMiniGameAvailable. The same check is repeated
        // in ShowExploreMenu, so a button shown as disabled is also refused on press.
        bool exploreAvailable = UserData.IsMiniGameAvailable(Minigame.Explore, -1);

        string exploreDescriptiveText = exploreAvailable ? ("[EXPLORE_INTRO_2]") : ("[COMPLETE_QUESTS_TO_UNLOCK_EXPLORE]");

        ExploreBtn.SetupButton("[EXPLORE]", exploreDescriptiveText, runeFilePath, runeFileBase, true);
        ExploreBtn.AnimateButtonIn(intialAnimationDelay, buttonAnimationDelay);
        ExploreBtn.ButtonComponent.Disabled = !exploreAvailable;

        buttonAnimationDelay += buttonDelayDelta;
		
		// CHALLENGE
		string titleKingdomBossIcon = string.Format( "{0}_Boss", KingdomData.FileBase ) ;
		string titleKingdomBossIconPath = string.Format( "Graphics/{0}/Boss/{1}.png", GWAssetManager.ASSETS_QUALITY, titleKingdomBossIcon);
		
		ChallengesBtn.SetupButton(string.Empty, string.Empty, titleKingdomBossIconPath, titleKingdomBossIcon, false);
		// The boss icon is not fitted to the widget (last SetupButton argument false). Instead it
		// is placed with a fixed texture offset and scale.
		HelperFunctions.SetTextureAndOffset(ChallengesBtn.DisplayIcon, titleKingdomBossIconPath, titleKingdomBossIcon, 0.0f, 0.7f, false, HelperFunctions.ImageRatio.Automatic, 0.6f);
		ChallengesBtn.AnimateButtonIn(intialAnimationDelay, buttonAnimationDelay);
        buttonAnimationDelay += buttonDelayDelta;
		
        // KINGDOM    
        var kingdomIconName = HelperFunctions.GetShieldTextureFilePath(false, KingdomData.MapIndex);
        KingdomBtn.SetupButton("[KINGDOM]", "[LEVELS_&_POWER]", kingdomIconName, KingdomData.FileBase, true);
        KingdomBtn.AnimateButtonIn(intialAnimationDelay, buttonAnimationDelay);

        buttonAnimationDelay += buttonDelayDelta;

        // With four buttons the delay reaches 0.35, so tutorials wait 0.35 + 0.25 = 0.6 s. That is
        // just after the last button, which starts at 0.30 s and runs 0.25 s.
        StartCoroutine(ShowTutorials(buttonAnimationDelay + intialAnimationDelay));
		SetProgressData();
    }


    public override void OnEnter()
    {
        base.OnEnter();
        SetProgressData();
    }

    /// <summary>
    /// Quest text is built from the kingdom's done and total objectives, e.g. "&lt;localised
    /// QUEST_PROGRESS&gt;: 3/10". Challenge text comes from GetKingdomChallengesProgressString.
    /// </summary>
    protected void SetProgressData()
    {
		GWUserData UserData = GWGameState.Inst.UserData;
		
        int objectivesComplete = UserData.GetObjectivesDoneInKingdom(KingdomData.Id);
        int objectivesTotal = UserData.GetObjectivesInKingdom(KingdomData.Id);
	    string objectiveProgress = string.Format("{0}: {1}/{2}", LocalizationMgr.GetText("[QUEST_PROGRESS]"), objectivesComplete, objectivesTotal);
	    QuestsBtn.SetupButton("[QUEST]", objectiveProgress);
	    
	    ChallengesBtn.SetupButton("[CHALLENGES]", GetKingdomChallengesProgressString());
	}
	
	/// <summary>
	/// The first waits for the animations, then for MenuSystem to finish transitioning. Only then
	/// is input unblocked. The three tutorial checks run in order, and the first one that shows
	/// stops the chain, so at most one tutorial appears per entry.
	/// </summary>
	IEnumerator ShowTutorials(float delayDuration)
	{
		MenuBusy = true; // Want to stop tutorial from showing during menu transition
		
		yield return new WaitForSeconds(delayDuration);
		
		while(MenuSystem.Transitioning)
		{
			yield return null;
		}
		
		MenuBusy = false;
		
		bool tutorialShown = TryToShowTutorial_LocationQuests();
		
		if( !tutorialShown )
		{
			tutorialShown = TryToShowTutorial_LocationChallenges();
		}
		
		if( !tutorialShown )
		{
			tutorialShown = TryToShowTutorial_LocationKingdom();
		}
		
	}
	
	private bool TryToShowTutorial_LocationQuests()
	{
		// Applies only to the kingdom whose Id is 3000, and only while the user's level is below
		// the economy model's TutorialFreeGemKeysLevel.
		if( KingdomData.Id == 3000 && GWGameState.Inst.UserData.Level < GWGameState.Inst.EconomyModel.TutorialFreeGemKeysLevel )
		{
			Vector3 pos = GetPositionOfChildRelativeToMenu(QuestsBtn.ButtonComponent.gameObject);
			// The tutorial anchor is moved right by half the button background's width, to match
			// the right alignment passed below.
			float x = pos.x + QuestsBtn.Background.width * 0.5f;
			float y = pos.y;
			GWButton button = QuestsBtn.ButtonComponent;
			return GWMenuSuperSystem.Inst.LaunchInteractionTutorialMenu(TutorialMenu.TutorialStep.WorldMapBrokenSpireQuests, ref button, x, y, false, null, TutorialMenu.HorizontalAlignments.Right);
		}
		
		return false;
	}
	
	private bool TryToShowTutorial_LocationChallenges()
	{
		GWUserData UserData = GWGameState.Inst.UserData;
		// Requires level 9 or higher and at least two available challenges in this kingdom.
		if( UserData.Level > 8 && UserData.CountAvailableChallengesInKingdom(KingdomData.Id) >= 2 )
		{
			Vector3 pos = GetPositionOfChildRelativeToMenu(ChallengesBtn.ButtonComponent.gameObject);
			float x = pos.x;
			float y = pos.y;
			GameObject button = ChallengesBtn.ButtonComponent.gameObject;
			return GWMenuSuperSystem.Inst.LaunchHighlightTutorialMenu(TutorialMenu.TutorialStep.LocationChallenges, ref button, x, y, TutorialMenu.HorizontalAlignments.Left);
		}
		return false;
	}
	
	private bool TryToShowTutorial_LocationKingdom()
	{
		GWUserData UserData = GWGameState.Inst.UserData;
		if( UserData.ShouldRunKingdomLevelTutorial(KingdomData.Id ) )
		{
			Vector3 pos = GetPositionOfChildRelativeToMenu(KingdomBtn.ButtonComponent.gameObject);
			// The anchor is moved left by half the background width, mirroring the quests
			// tutorial's right-hand offset.
			float x = pos.x - KingdomBtn.Background.width / 2.0f;
			float y = pos.y;
			return GWMenuSuperSystem.Inst.LaunchInteractionTutorialMenu(TutorialMenu.TutorialStep.KingdomSelectInfo, ref KingdomBtn.ButtonComponent, x, y, true, null, TutorialMenu.HorizontalAlignments.Left);
		}
		return false;
	}
	
	/// <summary>
	/// Runs from the base Awake, before the menu is built, so KingdomData must already have been
	/// set through Init.
	/// </summary>
	protected override void GetUserValues()
	{
		GWUserData userData = GWGameState.Inst.UserData;
		
        IsHomeKingdom = userData.HomeKingdomId == KingdomData.Id;
        // A quest id of 0 means the kingdom has no current quest; the same rule is used by
        // ShowQuestMenuIfPossible.
        ShowQuestNotification = userData.GetKingdomQuestId(KingdomData.Id) != 0;
        
        if(IsHomeKingdom)
        {
            // Only the home kingdom gets a tier, which rises by one every ten levels and is
            // clamped to 1..6. Level 25 gives 1 + 2 = 3, and level 70 gives 8, clamped to 6.
            // Otherwise Tier keeps its previous value.
            Tier = Mathf.Clamp((1 + GWGameState.Inst.UserData.Level / 10), 1, 6);
        }
    }

	
	//======================================================
	//        Event Callbacks
	//======================================================

    public void ShowExploreMenu()
    {
		if( !GWGameState.Inst.UserData.IsMiniGameAvailable(Minigame.Explore, -1) )
		{
			MessageDialog.ShowMessage("[EXPLORE]",  "[COMPLETE_QUESTS_TO_UNLOCK_EXPLORE]", "[OK]");
		}
		else
		{
			// The current kingdom and battle mode are set before launching, so the explore mode
			// starts in this kingdom.
			GWGameState.Inst.UserData.CurrentKingdomId = KingdomData.Id;
			GWGameState.Inst.BattleMode = GWGameState.BattleModes.Explore;
			GWMenuSuperSystem.Inst.LaunchExploreMode();
		}
    }
    
	public void ShowChallengesMenu()
    {
        GWGameState.Inst.UserData.CurrentKingdomId = KingdomData.Id;
        GWMenuSuperSystem.Inst.LaunchChallengesChoiceMenu(KingdomData);
    }
	
	private void GetExploreRuneTextureFilePath( out string atlasPath, out string nameInAtlas )
	{
		Dictionary<string, int[]> runes = GWGameState.Inst.EconomyModel.Rune_AfterBattleKingdomData;
		
		// Fallback rune index 39 is kept when the kingdom has no entry or its array has two or
		// fewer values. For longer arrays the second-to-last value is used: {5, 12, 20} gives 12.
		int kingdomRuneIndex = 39;
		int[] reward = new int[] { 39 };
		string kingdomId = KingdomData.Id.ToString();
		if(runes != null && runes.ContainsKey(kingdomId))
		{
			reward = runes[ kingdomId ];
		}
		
		if( reward.Length > 2 )
		{
			kingdomRuneIndex = reward[reward.Length-2];
		}
		
		atlasPath = HelperFunctions.GetRuneTextureFilePath();
		nameInAtlas = HelperFunctions.GetRuneTextureFileBase(kingdomRuneIndex);
	}
	
	private string GetKingdomChallengesProgressString()
	{
		List<KingdomBattle> chals = KingdomData.GetChallenges();
		int max = 0;
		int earnedPoints = 0;
		
		if(chals != null)
		{
			// Each challenge is worth up to 5 points, so 4 challenges give max 20.
			max = chals.Count * 5;
		}
		
		GWProgress progressData = GWGameState.Inst.UserData.GetKingdomProgressData(KingdomData.Id);
		
		if( progressData != null && progressData.Battles != null )
		{
			for( int i = 0; i < progressData.Battles.Length; ++i )
			{
				// A stored battle value is reduced by one and clamped to 0..5. Null or 0 counts as
				// 0, 4 counts as 3, and 7 counts as 6, clamped to 5.
				int points = progressData.Battles[i].GetValueOrDefault( 0 ) - 1;
				points = points < 0 ? 0 : ( points >= 6 ? 5 : points ) ;
				earnedPoints += (points > 0)? points : 0;
			}
		}
		
		return LocalizationMgr.GetText("[PROGRESS_N_OF_N]", earnedPoints, max);
	}

    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        // Returning true while blocked consumes the event, so neither help nor the base class sees
        // it.
        if( InputBlocked )
            return true;

        // A left-stick click press opens help, and the event still goes on to the base handler.
        if (controllerEvent.IsPressedEvent && controllerEvent.Button == GameController.Buttons.LeftStickClick)
        {
            ShowHelp();
        }
        
        return base.OnControllerEvent(controllerEvent);
    }

    public void ShowHelp()
    {
        GWMenuSuperSystem.Inst.LaunchWebViewMenu(GoWApplication.GetExternalLink("kingdom"));
    }
}

/// <summary>
/// Serializable so each button's widgets and anchors can be set in the Unity inspector on the
/// owning menu.
/// </summary>
[System.Serializable]
public class LocationPopupButton
{
    public GWButton ButtonComponent;
    public UILabel Title;
    public UILabel Subtitle;
    public UILabel DisabledSubtitle;
    public UITexture Background;
    public UITexture DisplayIcon;
    public GWTextureManager_UITextureExtensions.HorizontalAnchor DisplayIconHorizontalAnchor = GWTextureManager_UITextureExtensions.HorizontalAnchor.Center;
    public GWTextureManager_UITextureExtensions.VerticalAnchor DisplayIconVerticalAnchor = GWTextureManager_UITextureExtensions.VerticalAnchor.Center;
    public Vector3 AnimateMoveAmount;

    public ControllerIcon ControllerCalloutIcon;

    /// <summary>
    /// The callback below reads this field rather than the captured argument, so a later
    /// SetupButton call changes which atlas name the icon is fitted with.
    /// </summary>
    private string DisplayIconNameInAtlas;

    public void SetupButton(string title, string subtitle)
    {
        Title.TextId(title);
        Subtitle.TextId(subtitle);
    }
    
    public void SetupButton(string title, string subtitle, string iconTextureNamePath, string iconNameInAtlas, bool fitIconToWidget = true)
    {
        SetupButton(title, subtitle);

        DisplayIconNameInAtlas = iconNameInAtlas;
        if(DisplayIcon != null)
        {
            // Fitting to the widget happens in the load-completion callback, when the texture is
            // available.
            DisplayIcon.SetTextureName(iconTextureNamePath, iconNameInAtlas, false, true, default(Rect), () =>
                                       {
                                           if(fitIconToWidget)
                                               DisplayIcon.FitInWidget(iconTextureNamePath, DisplayIconNameInAtlas, DisplayIconHorizontalAnchor, DisplayIconVerticalAnchor);
                                       });
        }
        
        ButtonComponent.gameObject.SetActive(true);
    }
    
    /// <summary>
    /// Forwards to the overload below, using the kingdom's FileBase as the background file base.
    /// </summary>
    public void SetupButton(KingdomData kingdomData, string title, string subtitle, string iconTextureNamePath, string iconNameInAtlas, Rect backgroundImageRect, GWTextureManager.Entry bgTextureEntry, GWTextureAtlas.Entry bgAtlasEntry, bool fitIconToWidget)
    {
	    SetupButton(kingdomData.FileBase, title, subtitle, iconTextureNamePath, iconNameInAtlas, backgroundImageRect, bgTextureEntry, bgAtlasEntry, fitIconToWidget);
    }
	
	public void SetupButton(string BackgroundFileBase, string title, string subtitle, string iconTextureNamePath, string iconNameInAtlas, Rect backgroundImageRect, GWTextureManager.Entry bgTextureEntry, GWTextureAtlas.Entry bgAtlasEntry, bool fitIconToWidget = true)
    {
        SetupButton(title, subtitle, iconTextureNamePath, iconNameInAtlas, fitIconToWidget);

        // The background cutout is applied only when both texture and atlas entries are given;
        // otherwise only text and icon are set.
        if (bgTextureEntry != null && bgAtlasEntry != null)
        {
		    HelperFunctions.SetTextureCutout(Background, HelperFunctions.GetBackgroundTextureFilePath(BackgroundFileBase), BackgroundFileBase, backgroundImageRect, bgTextureEntry, bgAtlasEntry, () => 
		        {
		            // Enable references to this location object once its been created	    
		            ButtonComponent.gameObject.SetActive(true);
		        }
                );
		}
    }
    
    
    /// <summary>
    /// With a menu system, the animation runs in a coroutine on that system that waits for its
    /// transition. Without one it starts at once.
    /// </summary>
    public void AnimateButtonIn(float duration, float delay, GWMenuSystem menuSystem = null)
    {
        if (menuSystem != null)
        {
            // Menu transition in really laggy - this script should get some priority via a coroutine
            menuSystem.StartCoroutine(AnimateButtonInAsync(duration, delay, menuSystem));
        }
        else
        {
            // Alpha is zeroed before the fade so the background does not show before its delay has
            // passed.
            Background.alpha = 0.0f;
            HelperFunctions.FadeWidget(Background, 0f, 1f, duration * 0.75f, delay);
            HelperFunctions.MoveTransform(ButtonComponent.transform, AnimateMoveAmount, duration, delay, iTween.EaseType.easeInCirc, ButtonComponent, null, null, () =>
                                          {
                                              // The completion callback subtracts
                                              // AnimateMoveAmount from the local position.
                                              ButtonComponent.transform.localPosition -= AnimateMoveAmount;
                                          });
        }
    }

    IEnumerator AnimateButtonInAsync(float duration, float delay, GWMenuSystem menuSystem)
    {
        // The background is hidden straight away, even while the transition is still running.
        this.Background.alpha = 0.0f;
        while (menuSystem != null && menuSystem.Transitioning)
        {
            yield return null;
        }

        HelperFunctions.FadeWidget(Background, 0f, 1f, duration * 0.75f, delay);
        HelperFunctions.MoveTransform(ButtonComponent.transform, AnimateMoveAmount, duration, delay, iTween.EaseType.easeInCirc, ButtonComponent, null, null, () =>
                                      {
                                          ButtonComponent.transform.localPosition -= AnimateMoveAmount;
                                      });
    }

    /// <summary>
    /// The callout icon is shown only while the button is selected; missing references leave it
    /// unchanged.
    /// </summary>
    public void UpdateControllerIcon()
    {
        if (ControllerCalloutIcon == null || ButtonComponent == null)
            return;

        ControllerCalloutIcon.gameObject.SetActive(ButtonComponent.Selected);
    }
}
