/*
 * Shows the result of a tribute collection as a staged, skippable animation. OnPush takes the
 * collect-gold loader's result, sends an analytics transaction for it, then SetupUI runs
 * StartAnimation. StartAnimation chains the stages: the panel opens, home and other-kingdom gold
 * count up, per-kingdom tributes and other resources appear, then honors and any change of honor
 * rank. All stages share the skipToEnd flag, so one CloseMenu call jumps every stage to its final
 * state. AnimationRunning blocks re-entry and controller scrolling until the sequence ends, and a
 * rank change opens a message dialog at the end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Port;

public class TributeMenu : GWMenu
{
    /// <summary>
    /// Both gold stages wait this long in StartAnimation, unless skipToEnd cuts the wait short.
    /// </summary>
    public const float TRIBUTE_DURATION = 1.2f;
	/// <summary>
	/// Fade-in length of each kingdom entry in the tribute list.
	/// </summary>
	public float KingdomTributeEntryDisplayDuration = 0.3f;
	/// <summary>
	/// Window across which entry fade-ins are staggered and tribute resources count up; with 4
	/// kingdoms, entries start 0.5s apart.
	/// </summary>
	public float KingdomTributeListDisplayDuration = 2.0f;
	public float TributeListScrollSpeed = 5.0f;
	public UITexture[] BackgroundTextures;
	public UIWidget BackgroundCutoutWidget;
    public GameObject BackgroundFiller;
    public UIWidget[] ContentParentWidgets;
    public UISprite BackgroundSprite;
    /// <summary>
    /// Rank shown before the animation. It defaults to 2 unless InitData overrides it, and is
    /// compared with the user's current rank to decide whether the rank-change visuals and dialog
    /// run.
    /// </summary>
    public int PreviousHonorRank = 2;
    private bool ShowBackgroundFiller = true;

    /// <summary>
    /// Target width for the opening animation, captured from the sprite in SetupAnimation just
    /// before its width is set to 0.
    /// </summary>
    private int BackgroundSpriteWidth = 1350;

	// Home Kingdom Gold
	public UILabel TributeText;
	public UILabel GoldText;
	public UILabel GemText;
    public UILabel SoulsText;
    public UILabel GloryText;
    public UILabel KeysText;
	public UILabel TributeTitleLabel;
	public UIWidget TributeGroupInactiveOverlay;

	public UIWidget TributeReceivedGroup;
	public UIWidget NoTributeReceivedGroup;
	public GWScrollingList TributeList;
	public KingdomTributeDisplay KingdomTributeDisplayPrefab;
	public UISprite ControllerScrollingIcon;

	// Honors
	public UIWidget HonorsGroupInactiveOverlay;
	public UILabel HonorsReceivedLabel;

	public UILabel HelpfulHonorsLabel;
	public UIWidget HelpfulHonorsIcon;

	public UILabel FunHonorsLabel;
	public UIWidget FunHonorsIcon;

	public UILabel HighFiveHonorsLabel;
	public UIWidget HighFiveHonorsIcon;

	public UITexture HonorRankTexture;
    public GameObject[] HonorReceivedGroupObjects;
    public GWButton ContinueButton;
    /// <summary>
    /// Indexed by rank, clamped to the array bounds, to colour the rank name in the rank-change
    /// dialog.
    /// </summary>
    private Color[] HonorRankColours;

    public delegate bool OnControllerEventDelegate (ControllerEvent controllerEvent);

	/// <summary>
	/// Set by the first CloseMenu call and at the end of StartAnimation, and never cleared in this
	/// class. Every wait loop, count-up and FadeTo checks it to finish at once.
	/// </summary>
	private bool skipToEnd = false;
	/// <summary>
	/// True from the start of StartAnimation until the dialog step is done; guards re-entry,
	/// controller scrolling and the D-pad link fix.
	/// </summary>
	private bool AnimationRunning = false;

	/// <summary>
	/// Cached on the first SetupUI call; AnimateOpen re-runs their anchors each frame while the
	/// background widens.
	/// </summary>
	private UIWidget[] ChildWidgets;

    /// <summary>
    /// Menu data carrying the rank the player held before collecting.
    /// </summary>
    public class InitData : GWMenuData
    {
        public int PreviousHonorRank;

        public InitData(int previousHonorRank)
            : base()
        {
            this.PreviousHonorRank = previousHonorRank;
        }
    }

    /// <summary>
    /// Any other data type is ignored, so PreviousHonorRank keeps its default.
    /// </summary>
    public override void InitialiseMenuData(GWMenuData menuData)
    {
        InitData initData = menuData as InitData;

        if (initData != null)
        {
            this.PreviousHonorRank = initData.PreviousHonorRank;
        }
    }

    /// <summary>
    /// Never null once OnPush has run, because an empty Result replaces a missing loader result.
    /// </summary>
    GWCollectGoldLoader.Result Data;

	/// <summary>
	/// Data must be set before SendTributeCollectedAnalytics and SetupUI, since both read it. The
	/// button reads [SKIP] until StartAnimation finishes and sets [CONTINUE].
	/// </summary>
	public override void
	OnPush ()
	{
        GWCollectGoldLoader collectLoader = GWLoaderMgr.Inst.GetLoader(typeof(GWCollectGoldLoader)) as GWCollectGoldLoader;
		Data = collectLoader.Results;
		if (Data == null)
		{
			Data = new GWCollectGoldLoader.Result();
		}

		HonorRankColours = GWHonorPlayerLoader.Inst.HonorRankColours;
	
        SendTributeCollectedAnalytics();

		BackgroundFiller.SetActive(ShowBackgroundFiller);

		SoundManager.Inst.PlayByPath ("Sounds/FX/LoadWhoosh");

		ContinueButton.Label.TextId("[SKIP]");

		StartCoroutine (SetupUI ());
	}

    void
    Update ()
    {
		UpdateControllerScrolling ();
    }

	/// <summary>
	/// Controller scrolling only runs after the animation, while the tribute group is visible and
	/// the list reports it can move.
	/// </summary>
	private void
	UpdateControllerScrolling()
	{
		if (AnimationRunning || TributeReceivedGroup.alpha <= 0.0f || !TributeList.ShouldMove)
		{
			return;
		}

		TributeList.UpdateControllerScrolling (TributeListScrollSpeed, true);
	}

	/// <summary>
	/// Loads the home kingdom background and the previous rank's texture, then runs the whole
	/// animation. The texture is fitted in its load callback, because sizing needs the loaded
	/// texture.
	/// </summary>
	private IEnumerator
	SetupUI()
	{
		if (ChildWidgets == null)
		{
			ChildWidgets = this.GetComponentsInDescendants<UIWidget> ();
		}

        int homeKingdomId = GWGameState.Inst.UserData.HomeKingdomId;
        KingdomData homeKingdomData = KingdomDataMgr.Inst.GetKingdomData(homeKingdomId);
        HelperFunctions.SetTextureCutout(BackgroundTextures, BackgroundCutoutWidget, HelperFunctions.GetBackgroundTextureFilePath(homeKingdomData.FileBase), homeKingdomData.FileBase);

        string honorRankFilePath = GWAssetManager.ASSET_GRAPHICS_QUALITY_PATH + "HonorRanks/HonorRanks.png";
        // Rank 2 formats as "honor_rank02".
        string honorRankTextureName = string.Format("honor_rank{0:D2}", PreviousHonorRank);

        HonorRankTexture.SetTextureName(honorRankFilePath, honorRankTextureName, onTextureLoaded: () =>
           {
               HonorRankTexture.FitInWidget(honorRankFilePath, honorRankTextureName, GWTextureManager_UITextureExtensions.HorizontalAnchor.Center, GWTextureManager_UITextureExtensions.VerticalAnchor.Center);
           });

		yield return StartCoroutine(StartAnimation ());

		yield break;
	}

	/// <summary>
	/// Stages run strictly in order, each awaited before the next. A second call while running
	/// returns at once.
	/// </summary>
	private IEnumerator
	StartAnimation()
	{
		if (AnimationRunning)
		{
			yield break;
		}

		AnimationRunning = true;

		SetupAnimation();

		yield return StartCoroutine(AnimateOpen (0.25f));
		yield return StartCoroutine(HomeGoldAnimation (TRIBUTE_DURATION));
		yield return StartCoroutine(OtherGoldAnimation (TRIBUTE_DURATION));
		yield return StartCoroutine(TributesAnimation (1.5f));
        yield return StartCoroutine (HonorsAnimation (0.25f));

		// From here on, FadeTo snaps instantly and the next CloseMenu closes the menu.
		skipToEnd = true;

		if (PreviousHonorRank != GWGameState.Inst.UserData.HonorRank)
		{
			int newRank = GWGameState.Inst.UserData.HonorRank;
			AssetBundleLink backgroundLink = new AssetBundleLink (HelperFunctions.GetBackgroundTextureFilePath ("Vault"), "Vault");

			string honorRankFilePath = GWAssetManager.ASSET_GRAPHICS_QUALITY_PATH + "HonorRanks/HonorRanks.png";
			string honorRankTextureName = string.Format("honor_rank{0:D2}", newRank);

			AssetBundleLink honorRankLink = new AssetBundleLink (honorRankFilePath, honorRankTextureName);

			GWTextureManager.Entry texEntry;
			GWTextureAtlas.Entry atlasEntry;

			GWTextureManager_UITextureExtensions.HorizontalAnchor honorRankHorizontalAnchor = GWTextureManager_UITextureExtensions.HorizontalAnchor.Right;
			// The callout is anchored Left when the rank's atlas entry is stored rotated, and
			// Right otherwise or when no entry is found.
			if (GWTextureManager.Inst.GetTextureAndAtlasEntries(honorRankFilePath, honorRankTextureName, out texEntry, out atlasEntry)
				&& atlasEntry.Rotated)
			{
				honorRankHorizontalAnchor = GWTextureManager_UITextureExtensions.HorizontalAnchor.Left;
			}

			// With 5 colours, rank 7 clamps to index 4; an empty array falls back to white.
			Color honorColor = HonorRankColours.Length == 0 ? Color.white : HonorRankColours[Mathf.Clamp(newRank, 0, HonorRankColours.Length - 1)];

			bool isHonorRankUp = PreviousHonorRank < newRank;

			string subtitle = "[HONOR_RANK_DOWN]";
			// The rank-down text is the default; it embeds the localized dishonor reason in the
			// defeat colour.
			string description = LocalizationMgr.GetText("[HONOR_RANK_DOWN_MSG]", HelperFunctions.ColourString(HelperFunctions.COLOR_DEFEAT, LocalizationMgr.GetText(Data.DishonorReason), false));
			string buttonLabel = "[OK]";

			if (isHonorRankUp)
			{
				subtitle = "[HONOR_RANK_UP]";
                // Rank 3 looks up "[HONOR_RANK_UP_MSG_03]"; the reward line is appended only when
                // the result says the rank-up was rewarded.
                description = LocalizationMgr.GetText(string.Format("[HONOR_RANK_UP_MSG_{0:D2}]", newRank));
                if(Data.HonorRankUpRewarded)
                {
                    description += "\n" + LocalizationMgr.GetText("[HONOR_RANK_UP_MSG_REWARDS]");
                }
				buttonLabel = "[THANK_YOU]";

                SoundManager.Inst.PlayByPath ("Sounds/FX/GlorySlide.mp3");
			}
			else
			{
                SoundManager.Inst.PlayByPath ("Sounds/FX/Debuff.mp3");
			}

			MessageDialog.ShowMessage (subtitle, description, buttonLabel, null, null, new MessageDialog.LayoutData ()
				{
					DialogType = MessageDialog.LayoutData.DialogTypes.CenteredCallout,
					Subtitle = HelperFunctions.ColourString(honorColor, LocalizationMgr.GetText(string.Format("[HONOR_RANK_{0:D2}]", newRank)), true),
					BackgroundLink = backgroundLink,
					CalloutLink = honorRankLink,
					CalloutHorizontalAnchor = honorRankHorizontalAnchor,
					CalloutVerticalAnchor = GWTextureManager_UITextureExtensions.VerticalAnchor.Center,
					TextAlignment = NGUIText.Alignment.Left,
					MessageColor = new Color32(167, 167, 167, 255)
				}
			);
		}

		ContinueButton.Label.TextId ("[CONTINUE]");
		AnimationRunning = false;
	}

    /// <summary>
    /// Puts every widget in the pre-animation state. It must run before AnimateOpen, which fades
    /// from these alphas and widens to the width stored here.
    /// </summary>
    private void
    SetupAnimation()
    {
		GoldText.text = "0";
		GemText.text = "0";
        SoulsText.text = "0";
        GloryText.text = "0";
        KeysText.text = "0";
        TributeText.text = string.Empty;

        NoTributeReceivedGroup.alpha = 0f;
        TributeReceivedGroup.alpha = 0f;

        HonorsReceivedLabel.alpha = 0f;

        HelpfulHonorsLabel.text = "-";
        FunHonorsLabel.text = "-";
        HighFiveHonorsLabel.text = "-";

		HelpfulHonorsIcon.alpha = 0.6f;
        FunHonorsIcon.alpha = 0.6f;
        HighFiveHonorsIcon.alpha = 0.6f;

		TributeGroupInactiveOverlay.alpha = 0.8f;
        HonorsGroupInactiveOverlay.alpha = 0.8f;

		ControllerScrollingIcon.alpha = 0f;

        foreach (UIWidget w in ContentParentWidgets)
        {
            w.alpha = 0;
        }

        BackgroundSprite.alpha = 0;
        // The designed width has to be read before it is zeroed, or AnimateOpen would have no
        // target.
        BackgroundSpriteWidth = BackgroundSprite.width;
        BackgroundSprite.width = 0;
    }

    /// <summary>
    /// The background fades in over half the duration. Content widgets fade over the full duration
    /// after a quarter-duration delay. Meanwhile the background width grows toward
    /// BackgroundSpriteWidth.
    /// </summary>
    private IEnumerator
    AnimateOpen(float duration = 0.25f)
    {
        List<Coroutine> coroutines = new List<Coroutine>();

        coroutines.Add (HelperFunctions.FadeWidget(BackgroundSprite, BackgroundSprite.alpha, 1.0f, duration / 2.0f, -1f, null, null, this));
        foreach (UIWidget w in ContentParentWidgets)
        {
            coroutines.Add (HelperFunctions.FadeWidget(w, w.alpha, 1f, duration, duration / 4f, null, null, this));
        }

        float widthLerpTimer = 0.0f;
        while (BackgroundSprite.width < BackgroundSpriteWidth)
        {
            // The lerp starts from the current width each frame, so growth eases out. Once the
            // timer reaches the duration, Lerp returns the exact target and the loop ends. A
            // target of 0 skips the loop entirely.
            BackgroundSprite.width = Mathf.RoundToInt(Mathf.Lerp(BackgroundSprite.width, BackgroundSpriteWidth, widthLerpTimer / duration));
            widthLerpTimer += Time.deltaTime;

			if (ChildWidgets != null)
			{
				for (int i = 0; i < ChildWidgets.Length; i++)
				{
					// Children anchored to the background are updated every frame so they follow
					// its changing width.
					ChildWidgets [i].UpdateAnchors ();
				}
			}

            yield return null;
        }

        // The width loop may finish before the fades, so each fade is awaited before the stage
        // ends.
        foreach (Coroutine coroutine in coroutines)
        {
            yield return coroutine;
        }

        yield break;
    }

    /// <summary>
    /// The gold count-up runs on its own for 1s and is not awaited; this stage only waits out its
    /// duration.
    /// </summary>
    private IEnumerator
    HomeGoldAnimation(float duration = 1.2f)
    {
        SoundManager.Inst.PlayByPath ("Sounds/FX/CollectGold");

		TributeText.TextId("[HOME_KINGDOM_GOLD]", HelperFunctions.LocalizeInt(Data.HomeGoldToCollect));

		StartCoroutine(AnimateResource (GoldText, 0, Data.HomeGoldToCollect, 1f));
        // FadeTo sets the label to full alpha at once; it fades out over 0.15s after a 1s delay.
        this.FadeTo(TributeText, 1f, 0f, 0.15f, 1f);

        while (duration >= 0f)
        {
            if (skipToEnd ) break;

            duration -= Time.deltaTime;
            yield return null;
        }

        yield break;
    }

	/// <summary>
	/// The collect sound only plays when the total exceeds home gold, meaning other kingdoms added
	/// gold.
	/// </summary>
	private IEnumerator
	OtherGoldAnimation(float duration = 1.2f)
	{
		if (Data.GoldToCollect > Data.HomeGoldToCollect)
		{
			SoundManager.Inst.PlayByPath ("Sounds/FX/CollectGold");
		}

		this.FadeTo(TributeText, 0f, 1f, 0.2f);

		TributeText.TextId("[OTHER_KINGDOMS_GOLD]", HelperFunctions.LocalizeInt(Data.OtherGoldToCollect));

		// Counting continues from the home amount: home 100, gold 250 and tribute 50 count from
		// 100 to 300.
		StartCoroutine(AnimateResource(GoldText, Data.HomeGoldToCollect, Data.GoldToCollect + Data.TributeGoldToCollect, 1f));

		while (duration >= 0f)
		{
			if (skipToEnd ) break;

			duration -= Time.deltaTime;
			yield return null;
		}

        // The label is faded out before the tribute stage begins.
        yield return this.FadeTo(TributeText, 1f, 0f, 0.15f);

		yield break;
	}

	/// <summary>
	/// Lifts the overlay, then either builds the tribute list or shows the no-tribute group. The
	/// list's collider is disabled while the list auto-scrolls and entries appear, and re-enabled
	/// after all counts finish.
	/// </summary>
	private IEnumerator
	TributesAnimation(float duration = 1.5f)
	{
        yield return this.FadeTo(TributeGroupInactiveOverlay, TributeGroupInactiveOverlay.alpha, 0f, 0.1f);

		if (Data.Tribute)
		{
            var tributeScrollCollider = TributeList.GetComponent<BoxCollider>();

            if (tributeScrollCollider != null)
            {
                tributeScrollCollider.enabled = false;
            }

            yield return this.FadeTo(TributeReceivedGroup, NoTributeReceivedGroup.alpha, 1f, 0.1f);
            SoundManager.Inst.PlayByPath ("Sounds/FX/Tribute");

			List<Coroutine> resourceCoroutines = new List<Coroutine>();
			Dictionary<int, KingdomTributeData> tributeData = Data.DetailedTributeData;

			// Spreads entry starts across the list display duration: 2.0s over 4 kingdoms gives
			// 0.5s.
			float delayBetweenEntries = KingdomTributeListDisplayDuration / tributeData.Count;
			foreach (KeyValuePair<int, KingdomTributeData> kvPair in tributeData)
			{
				var newDisplayItem = this.gameObject.InstantiateChild<KingdomTributeDisplay> (KingdomTributeDisplayPrefab, "Kingdom_"+kvPair.Key);

				newDisplayItem.SetData (kvPair.Key, kvPair.Value);
				TributeList.AddNewEntry (newDisplayItem, tween: false, recenter: true, canBeRemoved: true);
				newDisplayItem.Widget.alpha = 0;

				// The list count after adding gives this entry's index: the third entry starts at
				// 2 × 0.5 = 1.0s.
				float delay = delayBetweenEntries * Mathf.Max (TributeList.ListEntries.Count - 1, 0);

				resourceCoroutines.Add (this.FadeTo (newDisplayItem.Widget, 0.0f, 1f, KingdomTributeEntryDisplayDuration, delay));
			}

            //Fade out the title, then update the count and fade it back in
            HelperFunctions.FadeWidget(TributeTitleLabel, TributeTitleLabel.alpha, 0f, 0.1f, -1f, null, () =>
                {
                    // The title text changes only once the label is invisible, then fades back in
                    // showing the kingdom count.
                    TributeTitleLabel.TextId("[TRIBUTES_XN]", tributeData.Count);

                    HelperFunctions.FadeWidget(TributeTitleLabel, TributeTitleLabel.alpha, 1f, 0.1f);
                });

            // refresh ScrollItemSizer so that we can get an accurate EntryCount
            TributeList.ItemSizer.ForceRefresh();

			// Each resource counts up only when positive and spans the list display duration.
			// These coroutines join the entry fades awaited below.
			if (Data.TributeGemsToCollect > 0)
			{
				resourceCoroutines.Add (StartCoroutine (AnimateResource (GemText, 0, Data.TributeGemsToCollect, KingdomTributeListDisplayDuration)));
			}

			if (Data.TributeSoulsToCollect > 0)
			{
				resourceCoroutines.Add (StartCoroutine (AnimateResource (SoulsText, 0, Data.TributeSoulsToCollect, KingdomTributeListDisplayDuration)));
			}

			if (Data.TributeGloryToCollect > 0)
			{
				resourceCoroutines.Add (StartCoroutine (AnimateResource (GloryText, 0, Data.TributeGloryToCollect, KingdomTributeListDisplayDuration)));
			}

			if (Data.TributeKeysToCollect > 0)
			{
				resourceCoroutines.Add (StartCoroutine (AnimateResource (KeysText, 0, Data.TributeKeysToCollect, KingdomTributeListDisplayDuration)));
			}

			// Auto-scrolling only happens when the list holds more entries than fit on screen.
			if (TributeList.EntryCount > TributeList.OnscreenElementCount)
			{
				// Waits until the onscreen entries have started fading in: 0.5s spacing × 3
				// visible entries = 1.5s.
				float delayBeforeStart = (delayBetweenEntries * TributeList.OnscreenElementCount);
				float timer = 0f;
				while (timer < delayBeforeStart)
				{
					if (skipToEnd) {
						break;
					}

					timer += Time.deltaTime;
					yield return null;
				}

				// Work out how much time remains once all the list entries have faded in
				float totalDuration = KingdomTributeListDisplayDuration + KingdomTributeEntryDisplayDuration - delayBeforeStart;

				timer = 0f;
				// The scroll bar moves linearly from 0 to 1 over the remaining time, for example
				// 2.0 + 0.3 − 1.5 = 0.8s.
				while (timer < totalDuration)
				{
                    if (skipToEnd)
                    {
                        break;
                    }

					timer += Time.deltaTime;
					TributeList.ScrollBarValue = Mathf.Lerp (0f, 1f, timer/totalDuration);
					yield return null;
				}

				// The icon is faded in only when its object is active; otherwise its alpha is just
				// set.
				if (ControllerScrollingIcon.gameObject.activeSelf)
				{
					HelperFunctions.FadeWidget(ControllerScrollingIcon, 0, 1, 0.15f);
				}
				else
				{
					ControllerScrollingIcon.alpha = 1.0f;
				}
			}

            // FadeTo returns null when skipping, so yielding that entry only waits a frame.
            foreach (Coroutine coroutine in resourceCoroutines)
            {
                yield return coroutine;
            }
            if (tributeScrollCollider != null)
            {
                tributeScrollCollider.enabled = true;
            }
        }
        else
        {
            yield return this.FadeTo(NoTributeReceivedGroup, NoTributeReceivedGroup.alpha, 1f, 0.25f);
        }

        yield return null;
    }

	/// <summary>
	/// The shown value is a lerp from the initial to the final value over maxDuration. The loop
	/// ends when the rounded value equals the final one, and Lerp clamps, so it stops once time
	/// reaches maxDuration. Counting 0 to 100 over 1s shows "+50" at 0.5s. A final value of 0 skips
	/// the loop and leaves the label as it was.
	/// </summary>
	private IEnumerator
	AnimateResource(UILabel TextField, int initialValue, int finalValue, float maxDuration = 0.6f)
	{
		int currentValue = 0;

		int resourceDifference = finalValue;
        float time = 0f;
		while(resourceDifference != 0)
		{
			if (skipToEnd ) 
			{
				TextField.text = "+" + HelperFunctions.LocalizeInt (finalValue);
				break;
			}

			currentValue = Mathf.RoundToInt (Mathf.Lerp(initialValue, finalValue, time/maxDuration));
			resourceDifference = finalValue - currentValue;
			TextField.text = "+" + HelperFunctions.LocalizeInt (currentValue);

			time += Time.deltaTime;
			yield return null;
		}
	}

    /// <summary>
    /// Returns the Coroutine so HonorsAnimation can yield until both tutorial steps are done.
    /// </summary>
    public Coroutine RunHonorTutorial()
    {
        return StartCoroutine(RunHonorTutorialAsync());
    }

    /// <summary>
    /// Runs two highlight steps in order, each waiting for its completion callback only if the
    /// launch returned true. HonorReceivedGroupObjects needs at least one element.
    /// </summary>
    private IEnumerator RunHonorTutorialAsync()
    {
        bool tutorialComplete = false;

        // The sizer on the honor items' parent is disabled during the first step and re-enabled
        // after it.
        GWSizer honorItemSizer = this.HonorReceivedGroupObjects[0].transform.parent.GetComponent<GWSizer>();
        if(honorItemSizer != null)
        {
            honorItemSizer.enabled = false;
        }

        // Tutorial positions are given in this menu's local space.
        Vector3 tutorialPos = this.transform.InverseTransformPoint(HonorsGroupInactiveOverlay.transform.position);
        if (GWMenuSuperSystem.Inst.LaunchHighlightTutorialMenu(TutorialMenu.TutorialStep.TributeMenuHonorsReceived, ref HonorReceivedGroupObjects, tutorialPos.x, tutorialPos.y, TutorialMenu.HorizontalAlignments.Automatic, TutorialMenu.VerticalAlignments.Center, onTutorialComplete: () =>
        {
            tutorialComplete = true;
        }))
        {
            while (!tutorialComplete)
            {
                yield return null;
            }
        }

        if(honorItemSizer != null)
        {
            honorItemSizer.enabled = true;
        }

        tutorialComplete = false;
        tutorialPos = this.transform.InverseTransformPoint(HonorRankTexture.transform.position);
        GameObject honorRankTextureObject = HonorRankTexture.gameObject;

        // Moves the point down by half the texture height, toward its lower edge, with the callout
        // aligned Below.
        tutorialPos.y -= (HonorRankTexture.height / 2f);
        if(GWMenuSuperSystem.Inst.LaunchHighlightTutorialMenu(TutorialMenu.TutorialStep.TributeMenuHonorLevel, ref honorRankTextureObject, tutorialPos.x, tutorialPos.y, TutorialMenu.HorizontalAlignments.Automatic, TutorialMenu.VerticalAlignments.Below, onTutorialComplete: () =>
            {
                tutorialComplete = true;
            }))
        {
            while (!tutorialComplete)
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Reveals the honors: the label fades in, then each non-zero honor type fades its icon and
    /// counts up one after another. A changed rank swaps the texture, and the tutorial runs last,
    /// after all fades finish.
    /// </summary>
    private IEnumerator
    HonorsAnimation(float duration = 1.5f)
    {
        yield return this.FadeTo(HonorsGroupInactiveOverlay, HonorsGroupInactiveOverlay.alpha, 0f, 0.1f);

        List<Coroutine> coroutines = new List<Coroutine>();

        coroutines.Add(HelperFunctions.FadeWidget(HonorsReceivedLabel, HonorsReceivedLabel.alpha, 1f, 0.1f, preProcess: ShouldAnimationSkip));

		// The tutorial is wanted when the player's level is past the honor-granting level, or when
		// any honors were received.
		bool runHonorTutorial = GWGameState.Inst.UserData.Level > GWGameState.Inst.EconomyModel.GrantHonorAfterPlayerLevel;
		if (Data.HelpfulHonorCount > 0 || Data.FunHonorCount > 0 || Data.HighFiveHonorCount > 0)
		{
			SoundManager.Inst.PlayByPath ("Sounds/FX/GloryXP.mp3");

			HonorsReceivedLabel.TextId("[YOU_RECEIVED_HONORS]");

			if (Data.HelpfulHonorCount > 0)
			{
				coroutines.Add(HelperFunctions.FadeWidget(HelpfulHonorsIcon, HelpfulHonorsIcon.alpha, 1f, 0.1f, preProcess: ShouldAnimationSkip));
	            yield return StartCoroutine(AnimateResource (HelpfulHonorsLabel, 0, Data.HelpfulHonorCount, duration));
			}

	        if (Data.FunHonorCount > 0)
	        {
				coroutines.Add(HelperFunctions.FadeWidget(FunHonorsIcon, FunHonorsIcon.alpha, 1f, 0.1f, preProcess: ShouldAnimationSkip));
				yield return StartCoroutine(AnimateResource (FunHonorsLabel, 0, Data.FunHonorCount, duration));
	        }
	            
	        if (Data.HighFiveHonorCount > 0)
	        {
				coroutines.Add(HelperFunctions.FadeWidget(HighFiveHonorsIcon, HighFiveHonorsIcon.alpha, 1f, 0.1f, preProcess: ShouldAnimationSkip));
				yield return StartCoroutine(AnimateResource (HighFiveHonorsLabel, 0, Data.HighFiveHonorCount, duration));
			}

			runHonorTutorial = true;
		}
		else
		{
			HonorsReceivedLabel.TextId("[NO_HONORS_RECEIVED]");
		}

		if (PreviousHonorRank != GWGameState.Inst.UserData.HonorRank)
		{
			int newHonorRank = GWGameState.Inst.UserData.HonorRank;

			// Fades out, loads and fits the new rank texture, then fades back in, each step
			// awaited in turn.
			yield return HelperFunctions.FadeWidget(HonorRankTexture, HonorRankTexture.alpha, 0f, 0.25f, preProcess: ShouldAnimationSkip);
			string honorRankFilePath = GWAssetManager.ASSET_GRAPHICS_QUALITY_PATH + "HonorRanks/HonorRanks.png";
			yield return HonorRankTexture.SetTextureName(honorRankFilePath, string.Format("honor_rank{0:D2}", newHonorRank), onTextureLoaded: () =>
				{
					HonorRankTexture.FitInWidget(honorRankFilePath, string.Format("honor_rank{0:D2}", newHonorRank), GWTextureManager_UITextureExtensions.HorizontalAnchor.Center, GWTextureManager_UITextureExtensions.VerticalAnchor.Center);	
				});
			yield return HelperFunctions.FadeWidget(HonorRankTexture, HonorRankTexture.alpha, 1f, 0.25f, preProcess: ShouldAnimationSkip);

			// Adds a 0.75s pause, awaited with the fades, before the tutorial and the rank dialog.
			coroutines.Add(this.WaitForTime(0.75f));
		}

		foreach (Coroutine coroutine in coroutines)
		{
			yield return coroutine;
		}

		// need to do this last because we need them to all animate in first so the grid squares position correctly
		if (runHonorTutorial && !GWGameState.Inst.UserData.HasCompletedTutorial(TutorialMenu.TutorialStep.TributeMenuHonorsReceived))
		{
            yield return RunHonorTutorial();
		}
	}

	private Coroutine
	WaitForTime(float time)
	{
		return StartCoroutine (WaitForTimeAsync (time));
	}

	/// <summary>
	/// Returns immediately when already skipping, and stops early if skipping starts mid-wait.
	/// </summary>
	private IEnumerator
	WaitForTimeAsync(float time)
	{
		float timer = 0.0f;
		if (!skipToEnd)
		{
			while (timer < time)
			{
				if (skipToEnd) {
					break;
				}

				timer += Time.deltaTime;
				yield return null;
			}
		}
	}

    /// <summary>
    /// The back button acts like CloseMenu, so the first press skips and a later one closes. Every
    /// event is reported as handled.
    /// </summary>
    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        if (controllerEvent.IsBackButton)
        {
            CloseMenu();
            return true;
        }
		else if (!AnimationRunning &&
			controllerEvent.Button == GameController.Buttons.DPadDown && 
			SelectedElement != ContinueButton && SelectedElement != null && 
			SelectedElement.LinkDown == ContinueButton)
		{
			// The selected element has been set to the Continue button without calling this function
			// This must be a control setting change, so we reset it
			ContinueButton.LinkUp = SelectedElement;
		}

		base.OnControllerEvent(controllerEvent);

        return true;
    }

	/// <summary>
	/// When skipping, the target alpha is applied at once and null is returned. Otherwise the start
	/// alpha is set before fading, and ShouldAnimationSkip lets a running fade stop once skipping
	/// starts.
	/// </summary>
	private Coroutine
	FadeTo(UIWidget widget, float startFade, float fadeTarget, float duration, float delay = 0.0f)
	{
		if (skipToEnd)
		{
			widget.alpha = fadeTarget;
			return null;
		}
		widget.alpha = startFade;
		return HelperFunctions.FadeWidget(widget, startFade, fadeTarget, duration, delay, preProcess: ShouldAnimationSkip);
	}

	private bool
	ShouldAnimationSkip()
	{
		return skipToEnd;
	}

	/// <summary>
	/// Two-step close: the first call only skips the animation. Because StartAnimation sets
	/// skipToEnd when it ends, a single call closes the menu after that.
	/// </summary>
	public override void
	CloseMenu()
	{
		if (!skipToEnd)
		{
			skipToEnd = true;
		}
		else
		{
			base.CloseMenu();
		}
	}

    /// <summary>
    /// Reports one transaction holding only the positive gains. Gold combines collected and tribute
    /// gold, and keys are reported as gold keys.
    /// </summary>
    private void
    SendTributeCollectedAnalytics()
    {
        if (Data == null)
        {
            return;
        }

        int goldGain = this.Data.GoldToCollect + this.Data.TributeGoldToCollect;

        List<GenericObject> deltaVCItems = new List<GenericObject>();
        if (goldGain > 0)
        {
            deltaVCItems.DeltaAddVirtualCurrencyGold(goldGain);
        }
        if (Data.TributeGemsToCollect > 0)
        {
            deltaVCItems.DeltaAddVirtualCurrencyGems(Data.TributeGemsToCollect);
        }
        if (Data.TributeSoulsToCollect > 0)
        {
            deltaVCItems.DeltaAddVirtualCurrencySouls(Data.TributeSoulsToCollect);
        }
        if (Data.TributeGloryToCollect > 0)
        {
            deltaVCItems.DeltaAddVirtualCurrencyGlory(Data.TributeGloryToCollect);
        }
        if (Data.TributeKeysToCollect > 0)
        {
            deltaVCItems.DeltaAddVirtualCurrencyKeyType(RewardKeyType.GoldKeys, Data.TributeKeysToCollect);
        }

        GenericObject delta = new GenericObject(
            "virtualCurrencies", deltaVCItems
            );

        GoWUtilities.SendTransactionEvent(null, delta, "Map", "COLLECT_TRIBUTE", "CollectTribute", null);
    }

    /// <summary>
    /// Opens or closes a vertical reward help popup for the given reward type, attached to
    /// parentObject.
    /// </summary>
    private void
    ToggleRewardHelpPopup(GameObject parentObject, RewardType rewardType, int id = 0)
    {
        GWMenuSuperSystem.Inst.ToggleRewardHelpPopup(rewardType, id, parentObject, RewardHelpPopup.PopupOrientation.Vertical);
    }

    /// <summary>
    /// Public entry points that show the help popup for one reward type each.
    /// </summary>
    public void
	ShowGoldHelp(GameObject parentDisplay)
	{
		ToggleRewardHelpPopup (parentDisplay, RewardType.Gold);
	}

    public void
    ShowSoulsHelp(GameObject parentDisplay)
    {
        ToggleRewardHelpPopup(parentDisplay, RewardType.Souls);
    }

    public void
    ShowGloryHelp(GameObject parentDisplay)
    {
        ToggleRewardHelpPopup(parentDisplay, RewardType.Glory);
    }

    public void
    ShowKeysHelp(GameObject parentDisplay)
    {
        ToggleRewardHelpPopup(parentDisplay, RewardType.Keys);
    }

    public void
    ShowGemsHelp(GameObject parentDisplay)
    {
        ToggleRewardHelpPopup(parentDisplay, RewardType.Gems);
    }
}
