/*
 * A modal callout with a title, messages, an optional troop image, a kingdom background and up to
 * three button outcomes. InitialiseMenuData stores the menu data, and OnPush applies it. Init
 * resolves the troop and background file bases from the layout data and starts SetupUI. SetupUI
 * hides the content, starts every texture load and waits for all of them, then animates the
 * background open and fades the content in. The buttons pass 1, 0 or 2 to
 * CallResultsDelegateAfterPopping, which applies the effects for the callout type, takes the menu
 * off the stack and only then calls the results delegate.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CalloutActionMenu : GWMenu
{
    public PlatformIndependent.PlatformManager PlatformManager;

    public UILabel Title;
    public UILabel SubTitle;
    public UILabel SubMessage;
    public UILabel Message;
    public UITexture BackgroundGraphic;
    public UISprite BackgroundSprite;
    public UISprite BackgroundOutline;
    public UIWidget ContentHolder;   // holds all the content (close buttons, highlight card, buttons, etc)
    public UITexture Troop;

    public GWButton ActionButton;
    public GWButton OtherButton;
    public string TroopFilebase;
    public string KingdomFilebase;

    public UISprite BannerLeft;
    public UISprite BannerRight;
    public UISprite BackgroundColor;

    // Example Group
    public GameObject ExampleGroup;
    public GameObject GemRewardCard;
    public UILabel GemRewardAmountLabel;
    public UITexture GemRewardIcon;
    public UILabel ExampleDateLabel;

    /// <summary>
    /// Set by InitialiseMenuData. SetupUI and CallResultsDelegateAfterPopping read it directly, so
    /// it must be non-null whenever they run.
    /// </summary>
    public InitData MenuInitData;
    public InitData.Delegate ResultsDelegate;

    /// <summary>
    /// Read for the gem reward amount of account-link callouts.
    /// </summary>
    private GWEconomyModel Economy { get { return GWGameState.Inst.EconomyModel; } }

    public override void InitialiseMenuData( GWMenuData menuData )
    {
        MenuInitData = menuData as InitData;
    }

    public override void OnPush()
    {
        if( MenuInitData != null )
        {
            // Without menu data, Init never runs, so no texture loads or animations start.
            Init( MenuInitData.Title, MenuInitData.Message, MenuInitData.Button0Text, MenuInitData.Button1Text, MenuInitData.ResultsDelegate, MenuInitData.LayoutData );
        }
    }

    protected virtual void Init( string title, string message, string button0Text, string button1Text, InitData.Delegate resultsDelegate, LayoutData layoutData )
    {
        SoundManager.Inst.PlayByPath( "Sounds/FX/LoadWhoosh" );
        // Marks the alerts prompt as viewed whenever any callout is shown, not only the opt-in
        // one.
        GWGameState.Inst.UserData.HasViewedAlertsPrompt = true;

        if (layoutData != null)
        {
            // Both links are read with .Value, so any layout data must carry both a callout link
            // and a background link.
            TroopFilebase = layoutData.CalloutLink.Value.FileBase;
            KingdomFilebase = layoutData.BackgroundLink.Value.FileBase;
        }

        // Falls back to the Arena background when no kingdom file base is set.
        if (string.IsNullOrEmpty(KingdomFilebase)) KingdomFilebase = "Arena";

        ResultsDelegate = resultsDelegate;
        StartCoroutine(SetupUI());
    }

    IEnumerator SetupUI()
    {
        ContentHolder.gameObject.SetActive(false);
        // Collects the texture loads, so the reveal below waits until every one has finished.
        List<Coroutine> coroutineList = new List<Coroutine>(); 
        BackgroundGraphic.alpha = 0f;
        BackgroundOutline.gameObject.SetActive(false);
        BackgroundOutline.alpha = 0f;

        Title.TextId(MenuInitData.Title);
        SubTitle.TextId(MenuInitData.SubTitle);
        Message.TextId(MenuInitData.Message);
        SubMessage.TextId(MenuInitData.SubMessage);

        if (MenuInitData.Button0Text != null) ActionButton.Label.TextId(MenuInitData.Button0Text);
        if (MenuInitData.LayoutData != null)
        {
            BackgroundColor.color = MenuInitData.LayoutData.Color;
            BannerLeft.color = MenuInitData.LayoutData.Color;
            BannerRight.color = MenuInitData.LayoutData.Color;
        }
        string calloutType = MenuInitData.LayoutData != null ? MenuInitData.LayoutData.CalloutType : null;

        // Account-link callouts add a gem card texture load to the wait list. Alert opt-in
        // callouts show the example group instead.
        if (calloutType == "AccountLink")
        {
            if (Economy.Link_Account_Gems > 0)    // Only show the reward if there is one.
            {
                GemRewardCard.SetActive(true);
                GemRewardAmountLabel.TextId("[BONUS_GEMS_AMOUNT]", LocalizationMgr.Inst.LocalizeInt(Economy.Link_Account_Gems));

                GemRewardIcon.ClearAnchors();
                string rewardFilebase = RewardTypeHelperFunctions.GetResourceCardFileBaseFromType(RewardType.Gems);
                coroutineList.Add(GemRewardIcon.SetTextureName(RewardTypeHelperFunctions.GetResourceCardFilename(), rewardFilebase, false, true));
            }
        }
        else if (calloutType == "AlertOptIn")
        {
            ExampleGroup.SetActive(true);
        }

        // The troop image is optional. When it is present, its own load callback fits it and fades
        // it in, apart from the background reveal.
        if (TroopFilebase != null)
        {
            string imageName = string.Format("Graphics/{0}/Troops/{1}.png", GWAssetManager.ASSETS_QUALITY, TroopFilebase);
            coroutineList.Add(DoWithLoadingScreen(Troop.SetTextureName(imageName, TroopFilebase, false, true, default(Rect), ()=>
            {
                Troop.FitInWidget(imageName, TroopFilebase);
                HelperFunctions.FadeWidget(Troop, 0f, 1f, 0.2f);
            }, false)));

        }

        // When it loads, the background callback sets all three background alphas to 0 so they
        // stay hidden until the reveal. It also crops the texture with uvRect to a 0.46 by 0.46
        // window starting at (0.18, 0.46) in texture space.
        coroutineList.Add(DoWithLoadingScreen(BackgroundGraphic.SetTextureName(HelperFunctions.GetBackgroundTextureFilePath(KingdomFilebase), KingdomFilebase, false, false, default(Rect), ()=>
            {
                BackgroundSprite.alpha = 0;
                BackgroundGraphic.alpha = 0;
                BackgroundOutline.alpha = 0;

                BackgroundGraphic.uvRect = new Rect(new Vector2(0.18f, 0.46f), new Vector2(0.46f, 0.46f));
            }, true)));
        
        BackgroundSprite.alpha = 0;
        ContentHolder.alpha = 0;
        // The sprite starts at zero height and is later scaled back to 1, so it opens vertically.
        BackgroundSprite.transform.localScale = new Vector3(1.0f, 0.0f, 1.0f);
        
        // The stored coroutines already run at the same time, so the total wait is the longest
        // load, not the sum of all of them.
        for (int i = 0; i < coroutineList.Count; i++)
        {
            yield return coroutineList[i];
        }

        BackgroundOutline.gameObject.SetActive(true);
        HelperFunctions.FadeWidget(BackgroundSprite, 0.0f, 1f, 0.2f);
        HelperFunctions.FadeWidget(BackgroundGraphic, 0.0f, 1f, 0.2f);
        HelperFunctions.FadeWidget(BackgroundOutline, 0.0f, 1f, 0.2f);
        // The three fades run alongside the 0.2 second scale, and only the scale is awaited.
        yield return HelperFunctions.ScaleTransform(BackgroundSprite.transform, new Vector3(1.0f, 1.0f, 1.0f), 0.2f, -1f, iTween.EaseType.linear );

        ContentHolder.gameObject.SetActive(true);
        yield return HelperFunctions.FadeWidget(ContentHolder, 0f, 1, 0.2f);

        // load the particle effect
        string particleName = "Callout" + calloutType;
        KingdomParticleEffect kingdomParticlesPrefab = KingdomParticleEffectMgr.Inst.GetKingdomParticleEffect(particleName);

        // if it exists (often not used)
        if (kingdomParticlesPrefab != null)
        {
            KingdomParticleEffect kingdomParticles = BackgroundGraphic.gameObject.InstantiateChild(kingdomParticlesPrefab);
            kingdomParticles.Init(BackgroundGraphic);
        }
    }

    /// <summary>
    /// Results are 1 for confirm, 0 for dismiss and 2 for decline. Account link stores the raw
    /// result in HasLinkedAccount and saves. Alert opt-in marks the prompt viewed and saves. For
    /// Rate, a result of 1 claims the rating gem reward when the economy sets one above zero, and
    /// otherwise only shows the rate prompt.
    /// </summary>
    protected virtual IEnumerator CallResultsDelegateAfterPopping( int result )
    {
        string calloutType = MenuInitData.LayoutData != null ? MenuInitData.LayoutData.CalloutType : null;
        if (calloutType == "AccountLink")
        {
            GWGameState.Inst.UserData.HasLinkedAccount = result;
            StartCoroutine(SaveHeroAsync());
        }
        else if (calloutType == "AlertOptIn")
        {
            GWGameState.Inst.UserData.HasViewedAlertsPrompt = true;
            StartCoroutine(SaveHeroAsync());
        }
        else if (calloutType == "Rate")
        {
            yield return HelperFunctions.waitForEndOfFrame;

            if (result == 1)         //  "YES"
            {
                if( GWGameState.Inst.EconomyModel != null && GWGameState.Inst.EconomyModel.Rating_Gems > 0 )
                {
                    GWMaster.Inst.StartCoroutine( ClaimRateRewardAsync() );
                }
                else if( PlatformIndependent.UtilityManager.Inst != null )
                {
                    PlatformIndependent.UtilityManager.Inst.ShowRateUsPopup( true );
                }
            }
        }

        if( MenuSystem.GetTopMenu() == this ) //Destroy() also pops the menu from the stack, so we only want to do it if Destroy() didn't find it.
        {
            yield return MenuSystem.PopActiveMenu(true);
        }
        else
        {
            yield return MenuSystem.RemoveMenu( this );
        }

        // The delegate runs only after the menu has been popped or removed, so callers find it
        // already gone.
        if (ResultsDelegate != null)
        {
            ResultsDelegate(result);
        }
    }

    #region Button callbacks
    // 'Yes!'
    public void OnButtonConfirm()
    {
        // Result 1.
        GWMaster.Inst.StartCoroutine(CallResultsDelegateAfterPopping(1));
    }

    public void OnButtonDismiss()
    {
        // Result 0. The East controller button also triggers this.
        GWMaster.Inst.StartCoroutine(CallResultsDelegateAfterPopping(0));
    }

    // Dismissal button -- different label and behavior than the other close-out buttons
    public void OnButtonDecline()
    {
        // Result 2.
        GWMaster.Inst.StartCoroutine(CallResultsDelegateAfterPopping(2));
    }
    #endregion

    #region Network Methods
    IEnumerator SaveHeroAsync()
    {
        yield return DoWithLoadingScreen( GWSaveHeroLoader.DoRequest() );
    }

    IEnumerator ClaimRateRewardAsync()
    {
        GWClaimRateRewardLoader claimRateRewardLoader = GWClaimRateRewardLoader.Inst;
        // Claims the reward behind the global loading screen, then shows the rate prompt once the
        // load returns.
        yield return GWMenuSuperSystem.Inst.DoWithLoadingScreen( claimRateRewardLoader.Load() );

        if( PlatformIndependent.UtilityManager.Inst != null )
        {
            PlatformIndependent.UtilityManager.Inst.ShowRateUsPopup( true );
        }
    }
    #endregion

    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        // East maps to dismiss, and the event is still passed to the base handler afterwards.
        if (controllerEvent.Button == GameController.Buttons.East)
        {
            OnButtonDismiss();
        }

        return base.OnControllerEvent(controllerEvent);
    }

    #region Helper Classes
    public class LayoutData
    {
        /// <summary>
        /// Nullable asset links that Init turns into the background and troop file bases.
        /// </summary>
        public AssetBundleLink? BackgroundLink;
        public AssetBundleLink? CalloutLink;
        /// <summary>
        /// Tints the background colour sprite and both banners.
        /// </summary>
        public Color32 Color;
        /// <summary>
        /// "AccountLink", "AlertOptIn" and "Rate" get special handling in this menu. The value also
        /// forms the particle effect name.
        /// </summary>
        public string CalloutType;
    }

    public class InitData : GWMenuData
    {
        public string Title;
        public string SubTitle;
        public string Message;
        public string SubMessage;
        public string Button0Text;
        public string Button1Text;
        public Delegate ResultsDelegate;
        public LayoutData LayoutData;

        public InitData( string title, string subTitle, string message, string subMessage, string button0Text, string button1Text, Delegate resultsDelegate, LayoutData layoutData )
        {
            Title = title;
            SubTitle = subTitle;
            Message = message;
            SubMessage = subMessage;
            Button0Text = button0Text;
            Button1Text = button1Text;
            ResultsDelegate = resultsDelegate;
            LayoutData = layoutData;
        }

        /// <summary>
        /// Receives the button result: 1, 0 or 2.
        /// </summary>
        public delegate void Delegate(int results);
    }
    #endregion
}
