/*
 * Startup loading screen built on LoadingMenu's progress bar. Start keeps the device awake, spawns
 * a background animator for a single kingdom background, and starts two coroutines: one cycles
 * lore hints without end, and one waits for server status and then decides whether to show a
 * status display. Setting LoadingAllAssets true hides the loading zone and logos and shows the
 * skip group. While it is true, the West button opens a dialog that can cancel all downloads.
 */
using System.Collections;

using UnityEngine;

/// <summary>
/// Loading menu
/// </summary>
public class LoadingInitialMenu : LoadingMenu
{
    public const float MIN_ZOOM = 1.15f;
    public const float MAX_ZOOM = 1.35f;
    public UILabel HintLabel;
    public const float TimeBetweenHints = 5f;
    public Texture[] BackgroundTextures;

    public ServerStatusDisplay ServerStatusDisplayPrefab;
    public UIWidget ServerStatusHolder;
    public UIWidget Logos;
    public UISprite GemsLogo;
    
    public GameObject LoadingZone;
    
    public GameObject SkipGroup;

    public BackgroundAnimator BackgroundAnimatorPrefab;
    public UIWidget BackgroundAnimatorHolder;
    
    public bool Exiting = false;

    protected ServerStatusDisplay serverStatusDisplay;
    protected bool showingDeleteProfileDialog = false;

    private bool _loadingAllAssets;
    public bool LoadingAllAssets { get{
        return this._loadingAllAssets;
        }
        // Setting true hides the loading zone and makes both logos fully transparent. Setting
        // false only hides the skip group and leaves the zone and logos as they are.
        set{
            this._loadingAllAssets = value;
            if(this._loadingAllAssets)
            {
                this.LoadingZone.SetActive(false);
                this.GemsLogo.alpha = 0f;
                this.Logos.alpha = 0f;
            }
            SkipGroup.SetActive(this._loadingAllAssets);
        }
    }

    protected override void Start()
    {

        // Runs before the rest so that LoadingMenu records the start time for the progress
        // estimate.
        base.Start();
        // set sleepTimeout to -1 so the device never puts the device to sleep
        Screen.sleepTimeout = -1;

        int[] kingdomIds = this.GetKingdomIdsShown();
        BackgroundAnimator backgroundAnimator = this.BackgroundAnimatorHolder.cachedGameObject.InstantiateChild(this.BackgroundAnimatorPrefab);
        // Receives a one-element array, so the animator is given exactly one kingdom index.
        backgroundAnimator.Init(this.Panel, 0, true, 5, kingdomIds);
        this.StartCoroutine(this.Animate());
        this.StartCoroutine(this.ShowServerStatus());
        
        // Deferred to the end of the frame. Each fade starts from the logo's current alpha, so a
        // logo already set to 0 by LoadingAllAssets stays invisible.
        HelperFunctions.DoActionAtEndOfFrame(()=>
                                  {
                                      this.GemsLogo.FadeWidget( this.GemsLogo.alpha, 0f, 0.5f, 0.5f);
                                      this.Logos.FadeWidget( this.Logos.alpha , 0f, 0.5f, 2f);
                                  });
    }

    protected override void Update()
    {
        base.Update();

        // Puts the never-sleep setting back every frame if anything else has changed it.
        if(Screen.sleepTimeout != -1)
        {
            Screen.sleepTimeout = -1;
        }
    }

    /// <summary>
    /// Cycles through the lore hints
    /// </summary>
    /// <returns>Enumerator for the coroutine</returns>
    private IEnumerator Animate()
    {
        LocalizationMgr lm = LocalizationMgr.Inst;
        // Random.Range with int arguments excludes its upper bound, so the first hint key is
        // numbered 0 to 8. After that the number counts up and wraps to 0 at the first missing
        // key; for example, if keys 0 to 11 exist, 11 is followed by 0.
        int loreTextID = UnityEngine.Random.Range(0, 9);
        WaitForSeconds timeBetweenHintsYield = new WaitForSeconds(TimeBetweenHints);

        while (true)
        {
            this.HintLabel.alpha = 1f;

            this.HintLabel.TextId(lm.GetEntry(string.Format("[LORE_TEXT_{0}]", loreTextID)));
            
            // The same WaitForSeconds instance is reused for every pause between hints.
            yield return timeBetweenHintsYield;
            loreTextID++;
            if(!lm.EntryExists(string.Format("[LORE_TEXT_{0}]", loreTextID)))
            {
                loreTextID = 0;
            }
        }
    }
    
    protected IEnumerator ShowServerStatus()
    {
        GWMaster gwMaster = GWMaster.Inst;
        // Polls once per frame with no timeout until server status is available.
        while(gwMaster.ServerStatus == null)
            yield return null;
        
        if(gwMaster.ShouldDisplayServerStatus())
        {
            this.serverStatusDisplay = this.ServerStatusHolder.cachedGameObject.InstantiateChild(this.ServerStatusDisplayPrefab);
            this.serverStatusDisplay.Init(this);
            this.serverStatusDisplay.InitServerStatus(ServerStatusDisplay.TextDisplayDirection.Left, 600);
        }
    }
    
    private int[] GetKingdomIdsShown()
    {
        // Uses the startup splash's background when one was set and it indexes an existing
        // texture; otherwise it picks a random index. For example, with 4 textures, an unset
        // splash or an index of 4 gives a random 0 to 3.
        int kingdomIndex = StartupSplash.BackgroundIndex;
        if(!StartupSplash.BackgroundSet || kingdomIndex < 0 || kingdomIndex >= this.BackgroundTextures.Length)
            kingdomIndex = UnityEngine.Random.Range(0, this.BackgroundTextures.Length);
        
        return new int[] { kingdomIndex ,} ;
    }

    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        // A confirm press goes to the server status display when one exists. Otherwise, West opens
        // the skip prompt, but only while all assets are loading. The base handler runs in every
        // case.
        if(this.serverStatusDisplay != null && controllerEvent.IsConfirmButton)
        {
            this.serverStatusDisplay.OnControllerEvent(controllerEvent);
        }
        else if (this.LoadingAllAssets && controllerEvent.Button == GameController.Buttons.West)
        {
            this.OnSkip();
        }
        return base.OnControllerEvent(controllerEvent);
    }
    public override void OnExit()
    {
        this.Exiting = true;
        base.OnExit();
        // Runs after the base exit, once Exiting has already been set to true.
        GWMenuSuperSystem.Inst.UpdateDownloadingNotificationMenu();
    }

    public void OnSkip()
    {
        MessageDialog.ShowMessage( "[SKIP_DOWNLOAD]", "[SKIP_DOWNLOAD_MESSAGE]",
                                     "[CONTINUE_DOWNLOAD]" , "[SKIP_DOWNLOAD]",
                                     (results)=>
                                     {
                                        // Only result 1 cancels the downloads; any other result
                                        // leaves them running.
                                        if(results == 1)
                                        {
                                            GWAssetManager.Inst.CancelAllDownload();
                                        }
                                     });
    }
    
}
