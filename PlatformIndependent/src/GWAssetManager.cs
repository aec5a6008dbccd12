/*
 * Downloads, caches and loads game content from a remote asset server, and keeps local and remote
 * version lists so that only changed files and bundles are fetched again. Awake makes one
 * instance, picks the quality level that goes into every file name and URL, and starts
 * CheckAssetsRemoteAsync, which loads both version lists and re-fetches the remote list when the
 * server timestamp is newer. LoadAssetListingsAsync merges the Resources listing with the
 * downloaded listings and passes every bundle listing to the texture, audio, data and game-object
 * managers. Asset bundles are fetched into Unity's cache keyed by their remote hash, either
 * straight away or through AssetRequests, which runs its last element next. Plain files are saved
 * through StorageManager under AssetFolderPath and recorded in AssetsLocalVersions.
 * InitAssetFolder and the version-list check must have run before Load, Save and
 * AssetNeedsDownloading give meaningful results.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using System;
using System.Linq;

/// <summary>
/// Manager for downloading and caching unity assets. Assets will be saved to Unity game save directory
/// so they won't be removed when updating the game. 
/// </summary>
public class GWAssetManager : MonoBehaviour
{
    /// <summary>
    /// Only seeds ASSETS_QUALITY; Awake replaces that value with the level chosen by
    /// HelperFunctions before any file name is built.
    /// </summary>
    public const int QUALITY_LEVELS = 3;
    /// <summary>
    /// Caps ConcurrentDownloads in LoadAssetBundleAsync and is also passed to every
    /// DownloadRequestManager call in this class.
    /// </summary>
    public const int MAX_CONCURRENT_DOWNLOADS = 10;

    /// <summary>
    /// Goes into every version-file name, the bundle download URL and the graphics path, so each
    /// quality level keeps its own cache files.
    /// </summary>
    public static string ASSETS_QUALITY = GWAssetManager.QUALITY_LEVELS.ToString();
    /// <summary>
    /// Returned by GetAssetBundleNameForAsset whenever AssetsListing has not been loaded yet.
    /// </summary>
    public static string DEFAULT_PLATFORM_ASSET_BUNDLE_FILENAME = "Base.unity3d";
    public static bool ASSETS_CDN_ENABLED = false;
    /// <summary>
    /// Appended to the remote-list, single-asset and bundle URLs; the timestamp URL is built
    /// without it. An empty value leaves those URLs unchanged.
    /// </summary>
    public static string ASSETS_QUERY_STRING = string.Empty;
    /// <summary>
    /// Overwritten by CheckAssetsRemoteAsync with the server timestamp, or with long.MaxValue again
    /// when the server gives none.
    /// </summary>
    public static long ASSETS_REMOTE_TIMESTAMP = long.MaxValue;

    public static string GetAssetPrefixFolder() {
        // One save subfolder per environment, so the assets of different environments do not
        // overwrite each other.
        string assetFolderPath = GoWApplication.ToPCMobSaveDataString(GoWApplication.EnvironmentID);
        // The slash is added only to a non-empty name, so "X" becomes "X/" while an empty name
        // leaves files at the asset data root.
        assetFolderPath += string.IsNullOrEmpty(assetFolderPath) ? string.Empty : "/";
        return assetFolderPath;
    }

    /// <summary>
    /// Loaded by LoadInitialAssetsAsync for players past the tutorial; Awake also copies these
    /// names into NeverUnloadAssetBundles.
    /// </summary>
    public static List<string> LoadOnStartAssetBundles = new List<string>() { "Base.unity3d", "Music.unity3d", "Troop_Spell.unity3d", "Troop_CastSpell.unity3d", "Troop_Death.unity3d", "Voice.unity3d", "Troop_Select.unity3d"};
    /// <summary>
    /// Used instead of the start list while the player is in the battle tutorial or has an empty or
    /// "unknown" name; GetAssetsThatNeedDownloading counts each name once when sizing it.
    /// </summary>
    public static List<string> LoadOnTutorialStartAssetBundles = new List<string>() { "K00.unity3d", "K01.unity3d", "Music.unity3d", "Base.unity3d", "Troop_Spell.unity3d", "Troop_CastSpell.unity3d", "Troop_Death.unity3d", "Troop_Select.unity3d", "HeroBackdrop_K00.unity3d", "Voice.unity3d", "Troop_Quest_K00.unity3d", "Weapons16.unity3d",
                                                                                         "Troop_K14_06.unity3d", "Troop_Boss_K24.unity3d", "Troop_K24_03.unity3d", "Troop_K24_01.unity3d", "Troop_K00_08.unity3d", "Troop_K00_03.unity3d", "Troop_K00_00.unity3d", "Troop_K00_00.unity3d" };
    /// <summary>
    /// Filled by InitAllAssetsAsync from GetAllAssetBundles and read by LoadAllAssetsAsync, so it
    /// stays empty until InitAllAssets has run.
    /// </summary>
    public static List<string> LoadAllAssetBundles = new List<string>();
    /// <summary>
    /// UnloadAssetBundle refuses every name in this list; Awake adds the start bundles and the
    /// world map bundles to it.
    /// </summary>
    public static List<string> NeverUnloadAssetBundles = new List<string>() { "Chat.unity3d" };

    public bool AllowTextureLoadingOverride = false;
    /// <summary>
    /// These four managers must be assigned before LoadAssetListingsAsync runs, because it calls
    /// AppendListing on each of them for every bundle listing.
    /// </summary>
    public GWTextureManager TextureManager ;
    public GWAudioManager AudioManager ;
    public GWDataManager DataManager ;
    public GWGameObjectManager GameObjectManager ;

    /// <summary>
    /// Built by LoadResourcesBundleAsync with every BundleIdx forced to -1.
    /// </summary>
    public Listing ResourcesListing { get; private set; }                               // Listing that points to Asset Resources
    public AssetsListing AssetsListing { get; private set; }                            // All Asset Listings
    /// <summary>
    /// Becomes true once LoadInitialAssetsAsync has waited out its downloads; nothing in this class
    /// sets it back to false.
    /// </summary>
    public bool InitialAssetsLoaded { get; private set; }

    /// <summary>
    /// UpdateLocalAssetVersionAsync copies each entry from the matching remote entry, and
    /// SerializeLocalAssets writes the whole list to ASSETS_LOCAL_FILENAME.
    /// </summary>
    private AssetsList AssetsLocalVersions;                                             // The locally stored version of assets. New versions will be downloaded if there is a version mismatch.
    /// <summary>
    /// Loaded from disk or downloaded by CheckAssetsRemoteAsync; UpdateLocalAssetVersionAsync may
    /// add entries for assets the server list lacks.
    /// </summary>
    private AssetsList AssetsRemoteVersions;                                            // The remote version list that stores the remote versions of assets
    /// <summary>
    /// Set once in Awake; any later instance destroys itself in Awake.
    /// </summary>
    private static GWAssetManager _Inst = null;									    	// Instance of the singleton
    /// <summary>
    /// Non-null while a save of the local list is running, so that concurrent callers share that
    /// one coroutine.
    /// </summary>
    private Coroutine SavingAssetsLocalCoroutine = null;                                // Coroutine for serializing AssetsLocalVersions.
    /// <summary>
    /// Set by InitAssetFolder and put in front of every path used by Load, Save, DeleteAsset,
    /// DoesAssetExist and GetAssetHash; while it is still null, string concatenation treats it as
    /// empty.
    /// </summary>
    private string AssetFolderPath;                                                     // Folder path within the Unity local save directory for assets
    /// <summary>
    /// Filled once per type by GetAllAssetDownloadSize; nothing in this class removes entries, so
    /// later downloads do not change the size returned for a type already asked for.
    /// </summary>
    public Dictionary<DownloadAllType, ulong> DownloadAllCachedSizes = new Dictionary<DownloadAllType, ulong>();

    /// <summary>
    /// Holds the bundle names whose LoadAssetBundleAsync is between its start and its end. It keeps
    /// a second load of the same name waiting, throttles queued loads, and lets
    /// ClearAssetLoadQueueAsync wait for running loads.
    /// </summary>
    private List<string> LoadingAssetBundles = new List<string>();
    /// <summary>
    /// Only bundles in this map count as loaded; LoadAssetBundle and QueueLoadAssetBundle return
    /// null for names already in it.
    /// </summary>
    private Dictionary<string, AssetBundle> LoadedAssetBundles = new Dictionary<string, AssetBundle>();       // Asset Name to Loaded AssetBundle Pair. 
    /// <summary>
    /// Reset to 0 whenever a bundle is stored and removed on unload; nothing in this class
    /// increments it, and GetAssetAsync reloads a bundle whose entry is missing.
    /// </summary>
    private Dictionary<string, int> AssetBundleAssetUsage = new Dictionary<string, int>();                    // Used for doing AssetBundle.UnloadUnusedAssets(). 
    /// <summary>
    /// Pairs a bundle name with a load enumerator that has not been started;
    /// QueueLoadAssetBundleAsync starts it only when the request reaches the end of AssetRequests.
    /// </summary>
    private class QueuedAssetRequest {
        public string AssetBundleName;
        public IEnumerator AssetBundleQueueRequest;
        public QueuedAssetRequest(string assetBundleName, IEnumerator assetBundleRequest) {
            this.AssetBundleName = assetBundleName;
            this.AssetBundleQueueRequest = assetBundleRequest;
        }
    }
    /// <summary>
    /// The last element is processed next and new or repeated requests are appended, so the most
    /// recent request runs first.
    /// </summary>
    private List<QueuedAssetRequest> AssetRequests = new List<QueuedAssetRequest>();

    /// <summary>
    /// In GetAllAssetBundles only Some changes the result, by leaving out most troop bundles; None
    /// and All give the same list there.
    /// </summary>
    public enum DownloadAllType {
        None = 0,
        Some = 1,
        All = 2,
    }

    private static string ASSETS_LOCAL_FILENAME {
        get {
            // Example: quality "2" gives "AssetsLocal2_" followed by the platform name and
            // ".json"; the other file-name properties follow the same pattern.
            return string.Format("AssetsLocal{0}_{1}.json", ASSETS_QUALITY, GoWApplication.PLATFORM);
        }
    }
    private static string ASSETS_REMOTE_FILENAME {
        get {
            return string.Format("AssetsRemote{0}_{1}.json", ASSETS_QUALITY, GoWApplication.PLATFORM);
        }
    }
    public static string ASSETS_TIMESTAMP_FILENAME {
        get {
            return string.Format("AssetsTimestamp{0}_{1}.json", ASSETS_QUALITY, GoWApplication.PLATFORM);
        }
    }
    private static string ASSET_LISTINGS_FILENAME {
        get {
            return string.Format("AssetListings{0}_{1}.json", ASSETS_QUALITY, GoWApplication.PLATFORM);
        }
    }
    private static string ASSET_BUNDLE_DOWNLOAD_LOCATION {
        get {
            // Recomputed on every read, so after GoWApplication.OverwriteAssetsURLs changes the
            // server base, new URLs point to the new server.
            return GoWServerConfig.DATA_SERVER_ASSETS_URL + string.Format("Bundles/{0}/{1}/", GoWApplication.PLATFORM.ToString(), ASSETS_QUALITY);
        }
    }
    public static string ASSET_GRAPHICS_QUALITY_PATH {
        get {
            return string.Format("Graphics/{0}/", ASSETS_QUALITY);
        }
    }

    public bool DownloadingAssetBundle { get; private set; }
    public bool ProcessingAssetRequest { get; private set; }
    public double TotalDownloadSize = 0;
    public double CumulativeDownloadProgress = 0;
    public bool DownloadingOnLoadingScreen = false;
    public int ConcurrentDownloads = 0;
    /// <summary>
    /// False while a remote check is running, even when both lists are already loaded from an
    /// earlier check.
    /// </summary>
    public bool HasLoadedRemoteAssets { get { return this.AssetsLocalVersions != null && this.AssetsRemoteVersions != null && !this.RetrievingRemoteAssets; } }
    /// <summary>
    /// Chosen option for the download-all flow; InitAllAssetsAsync uses it and the dialog callback
    /// puts its name in the server load segment label.
    /// </summary>
    public DownloadAllType DownloadAllOption = DownloadAllType.All;

    public static GWAssetManager Inst {
        get {
            // Before Awake has run, each access searches the scene again, because the result is
            // not stored in _Inst.
            if (_Inst == null) {
                return GWAssetManager.FindObjectOfType<GWAssetManager>();
            }
            return _Inst;
        }
    }
    public static string GetResourcesDataPath() {
        return Application.dataPath + "/Resources/Data/";
    }
    public static string GetResourcesDataPathRelativeToProject() {
        return "Assets/Resources/Data/";
    }
    public static string GetResourcesDataPathRelativeToResources() {
        return "Data/";
    }

    void Awake() {
        // Initialize local references
        if (_Inst != null) {
            // The whole GameObject of the duplicate is destroyed, not only this component.
            Destroy(this.gameObject);
            return;
        }
        _Inst = this;
        // Must come before CheckAssetsRemote, because the version-file names read ASSETS_QUALITY
        // when that check builds them.
        ASSETS_QUALITY = HelperFunctions.DetermineAssetsQualityLevel().ToString();
        InitNeverUnloadAssetBundleList();
        CheckAssetsRemote();
        DontDestroyOnLoad(this.gameObject);
    }
    private void InitNeverUnloadAssetBundleList() {
        if (NeverUnloadAssetBundles == null)
            NeverUnloadAssetBundles = new List<string>();
        // Every start bundle is also kept loaded for good.
        NeverUnloadAssetBundles.AddRange(LoadOnStartAssetBundles);

        // Can't unload any world maps
        for (WorldMapManager.MapType curMapType = WorldMapManager.MapType.Main; curMapType < WorldMapManager.MapType.Count; curMapType++) {
            // Example: MapType.Main gives "WorldMap_Main.unity3d"; the loop covers every value
            // from Main up to, but not including, Count.
            string curMapBundle = "WorldMap_" + curMapType.ToString() + ".unity3d";
            NeverUnloadAssetBundles.Add(curMapBundle);
        }
    }

    /// <summary>
    /// Load assets so that they are ready during the engagement session. [Will pop up a download notification dialog in front of player] SKIPPABLE BY USER!
    /// </summary>
    /// <param name="waitTime">Time to wait before loading first loading menu</param>
    public void LoadAssetsOnLoadScreen(float waitTime, bool loadAllAssets = false) {
        // Returns at once; the loading-screen wait and the load run in a coroutine on this object.
        StartCoroutine(LoadAssetsOnLoadScreenAync(waitTime, loadAllAssets));
    }
    /// <summary>
    /// For a full load it first waits for the WorldMap menu, pushes that menu's loading menu when
    /// no LoadingInitialMenu is shown, and marks it LoadingAllAssets so CheckLoadingMenusForClosing
    /// removes it later. It then waits for a LoadingInitialMenu, waits waitTime seconds and starts
    /// the chosen load.
    /// </summary>
    private IEnumerator LoadAssetsOnLoadScreenAync(float waitTime, bool loadAllAssets = false)
    {
        // Show download assets notification on the loading screen
        if (loadAllAssets)
        {
            while (GWMenuSuperSystem.Inst.PrimaryMenuSystem.FindMenuByType(typeof(WorldMap)) == null) {
                yield return null;
            }

			if( GWMenuSuperSystem.Inst.LoadingMenuSystem.FindMenuByType( typeof( LoadingInitialMenu ) ) == null ) {
				// The pushed menu is expected to be a LoadingInitialMenu, because the next
				// statement looks it up by that type and sets its flag without a null check.
				yield return GWMenuSuperSystem.Inst.LoadingMenuSystem.PushMenu( GWMenuSuperSystem.Inst.PrimaryMenuSystem.FindMenuByType( typeof( WorldMap ) ).LoadingMenu, null, false, false, null );
			}
			( GWMenuSuperSystem.Inst.LoadingMenuSystem.FindMenuByType( typeof( LoadingInitialMenu ) ) as LoadingInitialMenu ).LoadingAllAssets = true;
        }

        while (false == GWMenuSuperSystem.Inst.LoadingMenuSystem.FindMenuByType(typeof(LoadingInitialMenu))) yield return null;

        // WaitForSeconds uses scaled time, so a zero time scale would hold the load back.
        yield return new WaitForSeconds(waitTime);

        if (loadAllAssets) {
            LoadAllAssets();
        } else { 
            LoadInitialAssets();
        }
    }
    public void LoadInitialAssets() {
        StartCoroutine(LoadInitialAssetsAsync());
    }
    public void InitAssets() {
        StartCoroutine(InitAssetsAsync());
    }
    public void LoadAllAssets() {
        StartCoroutine(LoadAllAssetsAsync());
    }
    public void InitAllAssets(bool manualDownload = false) {
        StartCoroutine(InitAllAssetsAsync(manualDownload));
    }
    public void LoadAllAssetsOnLoadScreen(float waitTime) {
        StartCoroutine(LoadAssetsOnLoadScreenAync(waitTime, true));
    }
    /// <summary>
    /// Makes sure the version lists exist, loads the listings, waits for user data, and then asks
    /// the player about the tutorial set or the start set.
    /// </summary>
    private IEnumerator InitAssetsAsync() {
        if (this.AssetsRemoteVersions == null || this.AssetsLocalVersions == null) {
            // CheckAssetsRemoteAsync ends at once when a check is already running, so in that case
            // this yield does not wait for the earlier check.
            yield return CheckAssetsRemote();
        }
        yield return LoadAssetListings();
        while (GWGameState.Inst.UserData == null) {
            yield return null;
        }

        // Same tutorial test as in LoadInitialAssetsAsync: battle tutorial, empty name, or the
        // literal name "unknown".
        if (GWGameState.Inst.UserData.IsBattleTutorial() ||
            string.IsNullOrEmpty(GWGameState.Inst.UserData.Name) ||
            GWGameState.Inst.UserData.Name == "unknown") {
            // The tutorial size check includes World.json but no avatar bundles; both branches
            // make the download required and not manual.
            CheckShowDownloadRequiredMessage(LoadOnTutorialStartAssetBundles, false, true, true, false);
        } else {
            CheckShowDownloadRequiredMessage(LoadOnStartAssetBundles, true, false, true, false);
        }
    }
    private IEnumerator LoadInitialAssetsAsync() {
        // Waits until every queued and running bundle load has stopped, so older on-demand
        // requests do not compete with the start-up download.
        yield return this.ClearAssetLoadQueue();
        // With this flag set, LoadAssetBundlesAsync starts bundles without waiting for each one,
        // and LoadAssetBundle skips the queue.
        this.DownloadingOnLoadingScreen = true;

        if (GWGameState.Inst.UserData.IsBattleTutorial() || 
            string.IsNullOrEmpty(GWGameState.Inst.UserData.Name) || 
            GWGameState.Inst.UserData.Name == "unknown") {
            // Arguments: load every asset in each bundle, allow downloads, and save the local
            // version list when the loop ends.
            yield return this.LoadAssetBundles(LoadOnTutorialStartAssetBundles.ToArray(), true, false, true, true);
        } else {
            // Load avatar asset bundles if applicable
            List<string> assetBundlesToLoad = new List<string>(LoadOnStartAssetBundles);
            // Avatar bundles are added only when the user has avatar data; names already in the
            // start list may be added a second time.
            AvatarData curAvatarData = GWGameState.Inst.UserData != null ? GWGameState.Inst.UserData.AvatarData: null;
            if( curAvatarData != null )
                assetBundlesToLoad.AddRange(curAvatarData.GetRequiredAvatarAssetBundleNames());

            yield return this.LoadAssetBundles(assetBundlesToLoad.ToArray(), true, false, true, true);
        }
        // Ends when every download has finished, or once CheckLoadingMenusForClosing clears
        // DownloadingOnLoadingScreen after the expected bytes have arrived.
        while (this.DownloadingOnLoadingScreen && this.ConcurrentDownloads > 0) {
            yield return null;
        }

        this.InitialAssetsLoaded = true;
    }
    /// <summary>
    /// Unlike InitAssetsAsync, listings are reloaded only when none exist yet; the resulting list
    /// becomes the static LoadAllAssetBundles used later by LoadAllAssetsAsync.
    /// </summary>
    private IEnumerator InitAllAssetsAsync(bool manualDownload = false) {
        if (this.AssetsRemoteVersions == null || this.AssetsLocalVersions == null) {
            yield return CheckAssetsRemote();
        }
        if(this.AssetsListing == null) {
            yield return LoadAssetListings();
        }
        LoadAllAssetBundles = GetAllAssetBundles(DownloadAllOption);
        // An optional prompt: includes avatar bundles, leaves out World.json, and shows a "nothing
        // to download" notice only when manualDownload is true.
        CheckShowDownloadRequiredMessage(LoadAllAssetBundles, true, false, false, manualDownload);
    }
    /// <summary>
    /// Sorts listing names into kingdom bundles, which go first, and everything else, and adds
    /// ".unity3d" to each; null or empty names are skipped.
    /// </summary>
    public List<string> GetAllAssetBundles(DownloadAllType type) {
        List<string> bundlePaths = new List<string>();
        List<string> kingdomBundlePaths = new List<string>();
        if (this.AssetsListing != null) {
            for (int i = 0; i < this.AssetsListing.BundleListings.Count; i++) {
                if (this.AssetsListing.BundleListings[i].BundleName != null &&
                    this.AssetsListing.BundleListings[i].BundleName != string.Empty) {
                    // A kingdom bundle is a three-character name starting with "K", for example
                    // "K05" giving "K05.unity3d".
                    if (this.AssetsListing.BundleListings[i].BundleName.Length == 3 &&
                        this.AssetsListing.BundleListings[i].BundleName.IndexOf("K") == 0) {
                        kingdomBundlePaths.Add(this.AssetsListing.BundleListings[i].BundleName + ".unity3d");
                    } else if (this.AssetsListing.BundleListings[i].BundleName.Length == 12 &&
                        this.AssetsListing.BundleListings[i].BundleName.IndexOf("Troop") == 0 &&
                        this.AssetsListing.BundleListings[i].BundleName.IndexOf("Troop_K00") == -1 && 
                        this.AssetsListing.BundleListings[i].BundleName.IndexOf("Troop_K01") == -1 &&
                        this.AssetsListing.BundleListings[i].BundleName.IndexOf("Troop_K02") == -1 &&
                        this.AssetsListing.BundleListings[i].BundleName.IndexOf("Troop_K03") == -1) {

                        // Twelve-character troop names outside kingdoms K00 to K03, such as
                        // "Troop_K10_01", are left out only for Some; "Troop_K00_03" falls through
                        // to the else and is always kept.
                        if (type != DownloadAllType.Some) {
                            bundlePaths.Add(this.AssetsListing.BundleListings[i].BundleName + ".unity3d");
                        }
                    } else {
                        bundlePaths.Add(this.AssetsListing.BundleListings[i].BundleName + ".unity3d");
                    }
                }
            }
            // Kingdom bundles keep their listing order but are moved ahead of every other bundle.
            bundlePaths.InsertRange(0, kingdomBundlePaths);
        }
        return bundlePaths;
    }
    private IEnumerator LoadAllAssetsAsync() {
        // Stops earlier queued loads first, as LoadInitialAssetsAsync does.
        yield return this.ClearAssetLoadQueue();
        this.DownloadingOnLoadingScreen = true;
        yield return this.LoadAssetBundles(LoadAllAssetBundles.ToArray(), true, false, true, true);

		// Closes the server load segment that the dialog callback opens before it starts this full
		// download.
		Port.GoWUtilities.FinishServerLoadSegment();
    }
    /// <summary>
    /// Works out which of the given assets still need downloading and how many bytes they take,
    /// then shows a required or optional dialog, a "nothing needed" notice, or simply carries on
    /// loading.
    /// </summary>
    private void CheckShowDownloadRequiredMessage(List<string> bundlesToDownload, bool includeAvatarDownload, bool includeWorld, bool requiredDownload = true, bool manualDownload = false) {
        // May be null; every branch checks this and returns to the world map when no engagement
        // menu is open.
        EngagementMenu curEngagementMenu = GWMenuSuperSystem.Inst.PrimaryMenuSystem.FindMenuByType(typeof(EngagementMenu)) as EngagementMenu;

        ulong assetsByteDownloadSize = 0;
        List<string> assetNamesToComputeDownloadSize = new List<string>();
        if( includeWorld ) {
            assetNamesToComputeDownloadSize.Add("World.json");
        }
        assetNamesToComputeDownloadSize.AddRange(bundlesToDownload);
        if(includeAvatarDownload) {
            AvatarData userAvatarData = GWGameState.Inst.UserData != null ? GWGameState.Inst.UserData.AvatarData : null;
            if( userAvatarData != null )
                assetNamesToComputeDownloadSize.AddRange(userAvatarData.GetRequiredAvatarAssetBundleNames());
        }
        string[] assetsThatNeedDownloading = GetAssetsThatNeedDownloading(assetNamesToComputeDownloadSize, out assetsByteDownloadSize);

        // Both checks are needed: names without a remote size entry add 0 bytes, so a list of only
        // such names shows no dialog.
        if (assetsThatNeedDownloading.Length > 0 && assetsByteDownloadSize > 0) {
            // Tells the user that a download is required.
            string button0 = "[OK]", button1 = string.Empty, description = "[ASSET_DOWNLOAD_REQUIRED_MSG]";
            if (!requiredDownload) {
                description = "[ASSET_DOWNLOAD_MSG]";
                button0 = "[SKIP]";
                button1 = "[OK]";
            }
            // Setting the total before the download starts lets LoadAssetBundleAsync add
            // downloaded bytes and lets CheckLoadingMenusForClosing close the menus when they
            // reach it.
            CumulativeDownloadProgress = 0;
            TotalDownloadSize = assetsByteDownloadSize;
            // The size is shown in mebibytes with two decimals; for example, 5,242,880 bytes shows
            // as 5.00.
            MessageDialog.ShowMessage("[ASSET_DOWNLOAD_REQUIRED]", LocalizationMgr.GetText(description, new object[] { assetsThatNeedDownloading.Length, HelperFunctions.LocalizeFloat((float)assetsByteDownloadSize / (1024.0f * 1024.0f), '0', 2) }), button0, button1, delegate(int results) {
                // A required dialog always continues. With one button a Success result counts as
                // acceptance; with two buttons the code treats a Cancel result as acceptance.
                if (requiredDownload || (button1 == string.Empty && results == (int)MessageDialog.Results.Success) || (button1 != string.Empty && results == (int)MessageDialog.Results.Cancel)) {
                    // Inside an engagement the engagement menu resumes its own loading; otherwise
                    // the world map returns and the full download starts on the loading screen
                    // without delay.
                    if (null != curEngagementMenu) {
                        curEngagementMenu.ContinueLoading();
                    } else {
                        GWGameState.Inst.StartCoroutine(GWMenuSuperSystem.Inst.ReturnToWorldMap());
                        Port.GoWUtilities.FinishServerLoadSegment();
						// The label carries the chosen DownloadAllType, for example
						// "DownloadAllOption_All".
						Port.GoWUtilities.InitServerLoadSegment("DownloadAllOption_" + DownloadAllOption.ToString());
                        // This loads the static LoadAllAssetBundles list, not the
                        // bundlesToDownload argument.
                        LoadAssetsOnLoadScreen(0, true);
                    }
                } else {
                    // Clearing both totals on decline keeps CheckLoadingMenusForClosing from
                    // acting on this prompt.
                    CumulativeDownloadProgress = 0;
                    TotalDownloadSize = 0;
                    GWGameState.Inst.StartCoroutine(GWMenuSuperSystem.Inst.ReturnToWorldMap());
                }
            }, null, null);
        }
        // Toggle off so the user doesn't get spammed, if they have the settings they needed. 
        else if (manualDownload) {
            // Shown only for a manual request, so automatic checks stay silent when nothing is
            // missing.
            MessageDialog.ShowMessage("[NO_ASSET_DOWNLOAD_REQUIRED]", LocalizationMgr.GetText("[NO_ASSET_DOWNLOAD_REQUIRED_MSG]", new object[] { assetsThatNeedDownloading.Length, HelperFunctions.LocalizeFloat((float)assetsByteDownloadSize / (1024.0f * 1024.0f), '0', 2) }), "[OK]", null, null, null, null, null);
        } else {
            // Nothing to download and not manual: carry on exactly as an accepted required
            // download would.
            if (null != curEngagementMenu) {
                curEngagementMenu.ContinueLoading();
            } else {
                GWGameState.Inst.StartCoroutine(GWMenuSuperSystem.Inst.ReturnToWorldMap());
            }
        }
    }
    /// <summary>
    /// Checks each non-null name, treating names containing ".unity3d" as bundles, and adds each
    /// needed name only once along with its remote size.
    /// </summary>
    private string[] GetAssetsThatNeedDownloading(List<string> assetNames, out ulong downloadSize) {
        downloadSize = 0;
        List<string> assetsThatNeedDownloading = new List<string>();
        for (int i = 0; i < assetNames.Count; i++) {
            if(assetNames[i] != null &&
               AssetNeedsDownloading(assetNames[i], assetNames[i].Contains(".unity3d"))) {
                bool containsDuplicateEntry = false;
                for( int j = 0; j < assetsThatNeedDownloading.Count; j++ ) {
                    // Linear duplicate check; for example ["Base.unity3d", "Base.unity3d"] gives
                    // one entry and adds the size once.
                    if( assetsThatNeedDownloading[j] == assetNames[i] ) {
                        containsDuplicateEntry = true;
                        break;
                    }
                }
                if( containsDuplicateEntry == false ) {
                    assetsThatNeedDownloading.Add(assetNames[i]);
                    // Names the remote list does not contain add 0 bytes but still count as
                    // needing a download.
                    downloadSize += GetAssetBundleDownloadSize(assetNames[i]);
                }
            }
        }
        return assetsThatNeedDownloading.ToArray();
    }
    public ulong GetAllAssetDownloadSize(DownloadAllType type) {
        // Returns the first size computed for this type, even if bundles have been downloaded
        // since.
        if (DownloadAllCachedSizes.ContainsKey(type)) {
            return DownloadAllCachedSizes[type];
        }
        ulong byteDownloadSize;
        // The list of names is thrown away; only the byte total is kept.
        GetAssetsThatNeedDownloading(GetAllAssetBundles(type), out byteDownloadSize);
        DownloadAllCachedSizes[type] = byteDownloadSize;
        return byteDownloadSize;
    }

    /// <summary>
    /// Loads the resources listing.
    /// </summary>
    /// <returns></returns>
    public Coroutine LoadResourcesBundle() {
        return StartCoroutine(LoadResourcesBundleAsync());
    }
    /// <summary>
    /// Reads the Listing text asset under Resources/Data; that asset must exist, since its text is
    /// read without a null check.
    /// </summary>
    private IEnumerator LoadResourcesBundleAsync() {
        string filename = GetResourcesDataPathRelativeToResources() + "Listing";
        ResourceRequest req = Resources.LoadAsync(filename);
        yield return req;

        TextAsset listingAsset = req.asset as TextAsset;
        Listing listing = GWJson.DeserializeObject<Listing>(listingAsset.text);
        // -1 fails the index range checks in GetAsset, GetAssetBundleNameForAsset and
        // UnloadAssetBundle, so Resources entries are never matched to a bundle by index.
        listing.BundleIdx = -1; // so the resouces listing doesn't use any asset bundles
        for (int i = 0; i < listing.Entries.Count; i++) {
            listing.Entries[i].BundleIdx = -1;
        }
        this.ResourcesListing = listing;
    }

    /// <summary>
    /// Progress per bundle name, set by callers of SetBundleProgress; nothing in this class removes
    /// entries.
    /// </summary>
    private Dictionary<string, float> BundleNameToProgressDict = new Dictionary<string, float>();
    public float GetTotalBundleProgress() {
        float totalProgress = 0;
        float totalBundles = 0;
        foreach (KeyValuePair<string, float> curBundle in this.BundleNameToProgressDict) {
            totalProgress += curBundle.Value;
            totalBundles += 1;
        }
        // Plain average over known bundles, for example 0.5 and 1.0 give 0.75; with no bundles it
        // reports 1, meaning complete.
        return totalBundles == 0 ? 1 : totalProgress / totalBundles;
    }
    public float GetBundleProgress(string bundleName) {
        float progress = 0;
        // An unknown name leaves progress at its default of 0.
        this.BundleNameToProgressDict.TryGetValue(bundleName, out progress);
        return progress;
    }
    public void SetBundleProgress(string bundleName, float progress) {
        this.BundleNameToProgressDict[bundleName] = progress;
    }

    public Coroutine LoadBundle(string bundleName) {
        return StartCoroutine(LoadBundleAsync(bundleName));
    }
    /// <summary>
    /// Loads a bundle from the local bundles path through the WWW cache; a failure only logs. The
    /// bundle is not put into LoadedAssetBundles, so GetAsset does not see it.
    /// </summary>
    private IEnumerator LoadBundleAsync(string bundleName) {
        string localBundlePath = GWBundleMgr.Inst.GetBundlesPath();
        string downloadPath = localBundlePath + bundleName;
        // The version number is fixed at 1, so once version 1 is cached for this path the cached
        // copy is used.
        WWW assetBundleWWW = WWW.LoadFromCacheOrDownload(downloadPath, 1);
        yield return assetBundleWWW;
        if (!string.IsNullOrEmpty(assetBundleWWW.error)) {
            Debug.LogError("Cannot download AssetBundle at path " + downloadPath);
            yield break;
        }

        AssetBundle bundle = assetBundleWWW.assetBundle;

        if (HelperFunctions.ShouldLoadAssetsOnStart()) {
            AssetBundleRequest loadAllRequest = LoadAllAssetsInBundle(bundle);
            yield return loadAllRequest;
        }
    }
    public static AssetBundleRequest LoadAsset(AssetBundle bundle, string name, System.Type type) {
        // Returns a request that has not finished; the caller has to yield on it before reading
        // the asset.
        AssetBundleRequest request = bundle.LoadAssetAsync(name, type);
        return request;
    }

    /// <summary>
    /// Loads ALL assets within a bundle.
    /// </summary>
    public static AssetBundleRequest LoadAllAssetsInBundle(AssetBundle bundle) {
        // Also returns an unfinished request; callers yield on it to wait for every asset to load.
        AssetBundleRequest request = bundle.LoadAllAssetsAsync();
        return request;
    }

    public bool ResourcesBundleLoaded() {
        // True once LoadResourcesBundleAsync has finished.
        return this.ResourcesListing != null;
    }

    /// <summary>
    /// Kick off a check for the available remote assets.
    /// </summary>
    public Coroutine UpdateAssetsRemote() {
        // Same as CheckAssetsRemote; the returned coroutine ends at once if a check is already
        // running.
        return CheckAssetsRemote();
    }
    private Coroutine CheckAssetsRemote() {
        return StartCoroutine(CheckAssetsRemoteAsync());
    }
    /// <summary>
    /// Guards CheckAssetsRemoteAsync so only one check runs at a time; HasLoadedRemoteAssets also
    /// reads it.
    /// </summary>
    bool RetrievingRemoteAssets = false;
    /// <summary>
    /// Loads the local list once and the cached remote list every time, fetches the server
    /// timestamp, and downloads a new remote list when no cached one exists or the cached one is
    /// older.
    /// </summary>
    private IEnumerator CheckAssetsRemoteAsync() {
        if (this.RetrievingRemoteAssets) {
            yield break;
        }
        this.RetrievingRemoteAssets = true;

        // Waits while the assets URL is exactly empty; the server config is expected to fill it in
        // later.
        while (GoWServerConfig.DATA_SERVER_ASSETS_URL == string.Empty) {
            yield return null;
        }

        // Must run before the Load calls below, since it sets the AssetFolderPath that they put in
        // front of each file name.
        this.InitAssetFolder();

        if (this.AssetsLocalVersions == null) {
            // Get the local version of assets.
            // This list represents all the assets currently saved within the game directory
            this.Load<AssetsList>(ASSETS_LOCAL_FILENAME, out this.AssetsLocalVersions, true);
        }

        // True when no cached remote list could be read; Load deletes a file it cannot parse, so a
        // damaged cache also leads to a fresh download.
        bool downloadAssetsRemote = !this.Load<AssetsList>(ASSETS_REMOTE_FILENAME, out this.AssetsRemoteVersions, true);

        // Get the timestamp of the remote version of assets the server is hosting
        // If the timestamp is different, we should download the remote version of the list
        // so that we can compare it to the local version. 
        // This timestamp is done to eliminate the downloading the remote version list
        // more than we have to. 
        string assetsRemoteTimestampJson = "{}";

        yield return DownloadRequestManager.DownloadRequest(GoWServerConfig.DATA_SERVER_ASSETS_URL + ASSETS_TIMESTAMP_FILENAME, delegate (Port.Event evt) {
            // A missing event or missing text falls back to "{}", which has no "timestamp" key.
            assetsRemoteTimestampJson = (evt != null) ? evt.GetString("text", "{}") : "{}";
        }, 102, null, false, 0, "application/json", MAX_CONCURRENT_DOWNLOADS, false);

        // Download the remote assets list if the timestamps don't match
        // This means that there is a potential request to update assets.
        Dictionary<string, long> assetsRemoteTimestamp = !string.IsNullOrEmpty(assetsRemoteTimestampJson) ? GWJson.DeserializeObject<Dictionary<string, long>>(assetsRemoteTimestampJson) : null;
        // A missing timestamp becomes long.MaxValue, which is larger than any real cached
        // timestamp, so the list is fetched again; with a cached 100 and a server 120 it is also
        // fetched, and with 120 and 120 it is not.
        long serverAssetsRemoteTimestamp = assetsRemoteTimestamp != null && assetsRemoteTimestamp.ContainsKey("timestamp") ? assetsRemoteTimestamp["timestamp"] : long.MaxValue;

        ASSETS_REMOTE_TIMESTAMP = serverAssetsRemoteTimestamp;

        if (downloadAssetsRemote || this.AssetsRemoteVersions == null || this.AssetsRemoteVersions.timestamp < serverAssetsRemoteTimestamp) {
            // OnAssetsRemoteDownloadComplete replaces AssetsRemoteVersions and saves it to disk
            // when the download finishes.
            yield return DownloadRequestManager.DownloadRequest(GoWServerConfig.DATA_SERVER_ASSETS_URL + ASSETS_REMOTE_FILENAME + ASSETS_QUERY_STRING, OnAssetsRemoteDownloadComplete, 103, null, false, 0, "application/json", MAX_CONCURRENT_DOWNLOADS, false);
        }               

        // Not reset if the coroutine stops early, for example when this object is destroyed.
        this.RetrievingRemoteAssets = false;
    }

    /// <summary>
    /// Creates the environment folder under the asset data path and remembers its relative prefix
    /// for every later file path.
    /// </summary>
    private void InitAssetFolder() {
        string assetFolderPath = string.Empty;
        assetFolderPath = GetAssetPrefixFolder();

        FileSystem.CreateDirectory(PlatformIndependent.StorageManager.ASSET_DATA_PATH + assetFolderPath);
        this.AssetFolderPath = assetFolderPath;
    }
    public Coroutine LoadAssetListings() {
        return StartCoroutine(LoadAssetListingsAsync());
    }
    /// <summary>
    /// Loads the Resources listing, updates the listings file when it is out of date, then reads
    /// the cached copy; when no cached copy exists it stops and leaves AssetsListing unchanged.
    /// </summary>
    private IEnumerator LoadAssetListingsAsync() {
        yield return LoadResourcesBundle();
        // Saves the file as downloaded text, not as a re-serialized object, with the progress
        // display on and load times off. It returns null when the file is current, and yielding
        // null waits one frame.
        yield return UpdateAsset(ASSET_LISTINGS_FILENAME, false, true, false, true, true, false);

        string assetListingsJson;
        bool loadedCachedAssetListings = this.Load(ASSET_LISTINGS_FILENAME, out assetListingsJson, true);
        if (loadedCachedAssetListings == false)
            yield break;

        List<Listing> listings = new List<Listing>();
        // The Resources listing goes first, so it stays ahead of the downloaded listings in the
        // list given to Init.
        if (this.ResourcesListing != null) {
            listings.Add(this.ResourcesListing);
        } else {
            Debug.LogWarning("ResourcesListing is null!");
        }
        listings.AddRange(GWJson.DeserializeObject<List<Listing>>(assetListingsJson));

		// An existing AssetsListing is reused and initialised again from the full list.
		if ( AssetsListing == null ) {
			AssetsListing = new AssetsListing();
		}

        yield return AssetsListing.Init(listings, true);

        // Each bundle listing goes to all four managers so that any of them can resolve its own
        // asset types.
        for (int i = 0; i < AssetsListing.BundleListings.Count; i++) {
            Listing curListing = AssetsListing.BundleListings[i];
            TextureManager.AppendListing(curListing);
            AudioManager.AppendListing(curListing);
            DataManager.AppendListing(curListing);
            GameObjectManager.AppendListing(curListing);
        }
    }

    /// <summary>
    /// Callback for GetAsset; it receives null whenever the bundle or the asset could not be
    /// loaded.
    /// </summary>
    public delegate void OnLoadedAssetDelegate<T>(T loadedAsset) where T : UnityEngine.Object;

    public Coroutine GetAsset<T>(ListingEntry assetEntry, OnLoadedAssetDelegate<T> onGotAsset, bool showDownloadingNotification = false) where T : UnityEngine.Object {
        // Needs AssetsListing to be loaded; an index out of range, such as the -1 of Resources
        // entries, gives a null callback.
        if (assetEntry.BundleIdx >= 0 && assetEntry.BundleIdx < this.AssetsListing.AssetBundleNames.Count) {
            return StartCoroutine(GetAssetAsync(assetEntry.FilePath, this.AssetsListing.AssetBundleNames[assetEntry.BundleIdx], onGotAsset, showDownloadingNotification));
        } else {
            // The callback runs at once, and null is returned instead of a coroutine, so a caller
            // that yields on it waits one frame.
            if (onGotAsset != null)
                onGotAsset(null);
            return null;
        }
    }
    public Coroutine GetAsset<T>(string assetNamePath, OnLoadedAssetDelegate<T> onGotAsset, bool showDownloadingNotification = false) where T : UnityEngine.Object {
        // Looks the bundle up by path; without a listing it falls back to the default platform
        // bundle.
        string assetBundleName = this.GetAssetBundleNameForAsset(assetNamePath);
        return StartCoroutine(GetAssetAsync(assetNamePath, assetBundleName, onGotAsset, showDownloadingNotification));
    }
    private IEnumerator GetAssetAsync<T>(string assetNamePath, string assetBundleName, OnLoadedAssetDelegate<T> onGotAsset, bool showDownloadingNotification = false) where T: UnityEngine.Object {
        // Bundles store assets without their extension, so "Textures/Icon.png" becomes
        // "Textures/Icon"; a path with no dot makes Remove throw.
        assetNamePath = assetNamePath.Remove(assetNamePath.LastIndexOf("."));
        // Unlike GetAsset(ListingEntry), this path needs onGotAsset to be non-null.
        if (string.IsNullOrEmpty(assetBundleName)) {
            onGotAsset(null);
            yield break;
        }

        // A bundle missing from either map is loaded again, which goes through the queue unless
        // the bundle is cached or a loading-screen download is running.
        if (LoadedAssetBundles.ContainsKey(assetBundleName) == false || AssetBundleAssetUsage.ContainsKey(assetBundleName) == false)
            yield return LoadAssetBundle(assetBundleName, showDownloadingNotification: showDownloadingNotification);

        // The load may have produced nothing, for example with no remote entry or after a queue
        // stop, and then the callback gets null.
        if (LoadedAssetBundles.ContainsKey(assetBundleName)) {
            AssetBundleRequest request = LoadedAssetBundles[assetBundleName].LoadAssetAsync<T>(assetNamePath);
            yield return request;

            // A missing asset is logged, but the callback is still called with null.
            if (request.asset == null) {
                Debug.LogError(string.Format("Failed to retrieve {0} from {1}", assetNamePath, assetBundleName));
            }

            onGotAsset((T)request.asset);
        } else {
            onGotAsset(null);
        }
    }

    /// <summary>
    /// Downloads a newer asset from the remote source and overrides any cached assets of that same name.
    /// Both the Asset names are in the form of \assetType\assetName.extension
    /// The assetName that is passed in for the bundle also contains: \bundleName\assetName.extension
    /// To get the asset out of the bundle, we must remove \bundleName\ from
    /// for the assetName
    /// </summary>
    public Coroutine UpdateAsset( string assetName, bool saveAsDeserializedObject = true, bool useCryptKeeper = true, bool saveUsingDownloadedBytes = false, bool saveLocalAssetUpdateToDisk = true, bool showDownloadProgress = true, bool sendLoadTimes = false ) {
        // Only the name decides the kind: anything containing ".unity3d" counts as a bundle.
        bool isAssetBundle = assetName.Contains(".unity3d");
        if (AssetNeedsDownloading(assetName, isAssetBundle)) {
            if(isAssetBundle) {
                // For a bundle nothing is downloaded here; only its local version entry is
                // updated, because bundles are fetched by LoadAssetBundleAsync into Unity's cache.
                return UpdateLocalAssetVersion(assetName, saveLocalAssetUpdateToDisk);
            } else {
                // Grab the remote size of the asset so that we know how many bytes to expect from the download.
                // We can then notify the user of a progress percentage based on this number, if we want to.
                long remoteAssetSize = 0;
                // The expected size drives the download progress display; it stays 0 when the
                // remote list lacks the asset.
                if (this.AssetsRemoteVersions != null && this.AssetsRemoteVersions.AssetVersionEntries.ContainsKey(assetName)) {
                    remoteAssetSize = this.AssetsRemoteVersions.AssetVersionEntries[assetName].nSize;
                }

                return StartCoroutine(UpdateAssetAsync(assetName, saveAsDeserializedObject, useCryptKeeper, saveUsingDownloadedBytes, remoteAssetSize, saveLocalAssetUpdateToDisk, showDownloadProgress, sendLoadTimes));
            }
        } else {
            // Already current; callers that yield on this null wait one frame.
            return null;
        }
    }
    /// <summary>
    /// Downloads one file, saves it in one of three forms, then checks the stored file's hash
    /// against the remote hash and offers retry or quit on a mismatch.
    /// </summary>
    private IEnumerator UpdateAssetAsync(string assetName, bool saveAsDeserializedObject, bool useCryptKeeper, bool saveUsingDownloadedBytes, long downloadByteSize, bool saveLocalAssetUpdateToDisk, bool showDownloadProgress, bool sendLoadTimes) {
        Coroutine saveRequest = null;
        string fileLocation = GoWServerConfig.DATA_SERVER_ASSETS_URL + assetName + ASSETS_QUERY_STRING;

        yield return DownloadRequestManager.DownloadRequest(fileLocation, delegate (Port.Event evt) {
            // A failed download saves nothing, but the hash check below still runs.
            string error = evt.GetString("error", null);

            if (string.IsNullOrEmpty(error)) {
                string asset = evt.GetString("text", "{}");
                // The three save modes are exclusive, and deserialized JSON wins over raw bytes,
                // which win over plain text.
                if (saveAsDeserializedObject) {
                    var deserializedAsset = GWJson.DeserializeObject<object>(asset);
                    saveRequest = SaveNewAssetVersion(assetName, deserializedAsset, useCryptKeeper, saveLocalAssetUpdateToDisk);
                } else if (saveUsingDownloadedBytes) {
                    byte[] bytes = (byte[])evt.Get("bytes");
                    saveRequest = this.SaveNewAssetVersion(assetName, bytes, useCryptKeeper, saveLocalAssetUpdateToDisk);
                } else {
                    saveRequest = SaveNewAssetVersion(assetName, asset, useCryptKeeper, saveLocalAssetUpdateToDisk);
                }
            }
        }, 104, null, showDownloadProgress, downloadByteSize, "application/json", MAX_CONCURRENT_DOWNLOADS, sendLoadTimes);

        // saveRequest is set only inside the callback, so it stays null after an error and then
        // nothing is waited on.
        if (saveRequest != null) {
            yield return saveRequest;
        }

        AssetVersionsEntry assetEntry = GetAssetsRemoteEntry(assetName);
        string remoteAssetHash = assetEntry != null ? assetEntry.sHash : string.Empty;
        string savedAssetHash = string.Empty;
        // Assets without a remote hash are never checked.
        if (string.IsNullOrEmpty(remoteAssetHash) == false && DoesAssetHashMatch(assetName, remoteAssetHash, out savedAssetHash) == false) {
            Debug.LogError(string.Format("{0} downloaded hash ({1}) does not match remote asset hash ({2})", assetName, savedAssetHash, remoteAssetHash));

            // Asset hashes don't match, downloaded asset is corrupt. Delete it.
            this.DeleteAsset(assetName);

            // Show dialog that tells the user that an asset downloaded is corrupt and that it should retry downloading again
            Coroutine retryCoroutine = null;

            // Waits until no other dialog is showing before it shows this error.
            while (MessageDialog.ShowingDialog) {
                yield return null;
            }
            // Quit closes the application; Retry switches to other asset servers and runs
            // UpdateAsset again, which first checks again whether the download is still needed.
            yield return MessageDialog.ShowError("[ERROR]", LocalizationMgr.GetText("[ASSET_CORRUPTION_ERROR]", new object[] { 16 }), "[RETRY]", "[QUIT]", delegate(int results) {
                if (results == (int)MessageDialog.Results.Cancel) {
                    Application.Quit();
                } else {
                    // Try downloading this asset again
                    GoWApplication.OverwriteAssetsURLs(true);
                    // The retry can reach this same dialog again, so the user can retry as often
                    // as the hashes keep failing to match.
                    retryCoroutine = UpdateAsset(assetName, saveAsDeserializedObject, useCryptKeeper, saveUsingDownloadedBytes, saveLocalAssetUpdateToDisk, showDownloadProgress, false);
                }
            }, null, null, null);
            // retryCoroutine is set only when the user answers, so the dialog must be closed
            // before it can be waited on.
            yield return null;
            while (MessageDialog.ShowingDialog) {
                yield return null;
            }
            yield return null;

            if (retryCoroutine != null) {
                yield return retryCoroutine;
            }
        }
    }

    /// <summary>
    /// Returns the coroutine for the whole batch; on the loading screen it ends before the
    /// individual downloads do.
    /// </summary>
    public Coroutine LoadAssetBundles(string[] assetBundleNames, bool loadAllAssets = false, bool onlyLoadCachedBundles = false, bool saveLocalAssetUpdate = true, bool showDownloadingNotification = false) {
        return StartCoroutine(LoadAssetBundlesAsync(assetBundleNames, loadAllAssets, onlyLoadCachedBundles, saveLocalAssetUpdate, showDownloadingNotification));
    }
    /// <summary>
    /// On the loading screen every bundle starts at once, limited by MAX_CONCURRENT_DOWNLOADS;
    /// otherwise they load one after another. Either way the local version list is saved once at
    /// the end.
    /// </summary>
    private IEnumerator LoadAssetBundlesAsync(string[] assetBundleNames, bool loadAllAssets, bool onlyLoadCachedBundles, bool saveLocalAssetUpdate, bool showDownloadingNotification) {
        for(int i = 0; i < assetBundleNames.Length; i++) {
            if (this.DownloadingOnLoadingScreen) {
                // Each call passes saveLocalAssetUpdate false so the list is written once after
                // the loop, not per bundle.
                LoadAssetBundle(assetBundleNames[i], loadAllAssets, onlyLoadCachedBundles, null, false, showDownloadingNotification);
            } else {
                yield return LoadAssetBundle(assetBundleNames[i], loadAllAssets, onlyLoadCachedBundles, null, false, showDownloadingNotification);
            }
        }

        // Without a local list there is nothing to save, so only a warning is logged.
        if(this.AssetsLocalVersions == null) {
            Debug.LogWarning("Assets local versions is null!");
        } else if(saveLocalAssetUpdate) {
            // Serialize all Local Assets once they are done loading
            yield return SerializeLocalAssets();
        }
    }
    /// <summary>
    /// Returns null for a bundle that is already loaded; otherwise it loads directly or through the
    /// queue.
    /// </summary>
    public Coroutine LoadAssetBundle(string assetBundleName, bool loadAllAssets = false, bool onlyLoadCachedBundles = false, System.Action<float, ulong> onDownloadUpdate = null, bool saveLocalAssetUpdate = true, bool showDownloadingNotification = false) {
        if (this.LoadedAssetBundles.ContainsKey(assetBundleName)) {
            return null;
        }
        // We want to download the asset bundles in the right oreder
        // when loaded from the loading screen.  If it's an on demand request
        // then we don't need to check that, so that behaviour is acceptable
        // in that case. 
        AssetVersionsEntry curAssetVersion = AssetsLocalVersions != null ? HelperFunctions.GetAssetVersionEntry(this.AssetsLocalVersions, assetBundleName) : null;
        // Direct loading is used on the loading screen, when only cached bundles are wanted, or
        // when the cached copy matches the local version hash; everything else is queued.
        if (this.DownloadingOnLoadingScreen ||
            onlyLoadCachedBundles ||
            (curAssetVersion != null && Caching.IsVersionCached(assetBundleName, Hash128.Parse(curAssetVersion.sHash)))) {
            return StartCoroutine(LoadAssetBundleAsync(assetBundleName, loadAllAssets, onlyLoadCachedBundles, onDownloadUpdate, saveLocalAssetUpdate, showDownloadingNotification));
        } else {
            return StartCoroutine(QueueLoadAssetBundleAsync(assetBundleName, loadAllAssets, onDownloadUpdate, saveLocalAssetUpdate, showDownloadingNotification));
        }
    }
    /// <summary>
    /// Always queues, and does nothing for loaded bundles or for names missing from AssetsListing,
    /// which must be loaded.
    /// </summary>
    public Coroutine QueueLoadAssetBundle(string assetBundleName, bool loadAllAssets = false, bool onlyLoadCachedBundles = false, System.Action<float, ulong> onDownloadUpdate = null, bool saveLocalAssetUpdate = true, bool showDownloadingNotification = false) {
        if (this.LoadedAssetBundles.ContainsKey(assetBundleName) ||
            !this.AssetsListing.AssetBundleNames.Contains(assetBundleName)) {
            return null;
        }
        return StartCoroutine(QueueLoadAssetBundleAsync(assetBundleName, loadAllAssets, onDownloadUpdate, saveLocalAssetUpdate, showDownloadingNotification));
    }

    // Move asset request to first to process since a new one has been added
    public void RequestLoadAssetFirst( string assetBundleName ) {
        // Moving the request to the end makes it the next to run, since the queue always processes
        // its last element.
        QueuedAssetRequest request = this.AssetRequests.Find(el => { return el.AssetBundleName == assetBundleName; });
        if (request != null) {
            this.AssetRequests.Remove(request);
            this.AssetRequests.Add(request);
        }
    }

    /// <summary>
    /// Raised by ClearAssetLoadQueueAsync; queued requests drop out and running download loops stop
    /// retrying while it is set.
    /// </summary>
    public bool StopLoadingAssets { get; private set; }
    public Coroutine ClearAssetLoadQueue()
    {
        return StartCoroutine(ClearAssetLoadQueueAsync());
    }
    /// <summary>
    /// Raises the stop flag and keeps it raised until every queued request and running load has
    /// ended.
    /// </summary>
    private IEnumerator ClearAssetLoadQueueAsync() {
        this.StopLoadingAssets = true;
        while(this.AssetRequests.Count > 0 || this.LoadingAssetBundles.Count > 0) {
            yield return null;
        }
        this.StopLoadingAssets = false;
    }

    /// <summary>
    /// This function will yield until the file has finished downloading. This way multiple asset bundles
    /// aren't trying to download at the same time.
    /// </summary>
    private IEnumerator QueueLoadAssetBundleAsync(string assetBundleName, bool loadAllAssets, System.Action<float, ulong> onDownloadUpdate, bool saveLocalAssetUpdate, bool showDownloadingNotification) {
        // Only one request exists per bundle name; a repeated request is moved to the end instead
        // of being added again.
        QueuedAssetRequest curRequest = this.AssetRequests.Find(el => { return el.AssetBundleName == assetBundleName; });
        if (curRequest == null) {
            // The enumerator is created but not started; queued loads never save the local list
            // and are throttled by the loadFromQueue argument.
            IEnumerator assetBundleRequest = LoadAssetBundleAsync(assetBundleName, loadAllAssets, false, onDownloadUpdate, false, showDownloadingNotification, true);
            curRequest = new QueuedAssetRequest(assetBundleName, assetBundleRequest);
            this.AssetRequests.Add(curRequest);
        } else {
            // Move asset request to first to process since a new one has been added
            this.AssetRequests.Remove(curRequest);
            this.AssetRequests.Add(curRequest);
        }
        // check to see if this request is first in line, if we are the included requests
        // WHILE: wait for other to finish downloading OR it's the active one.
        int assetRequestsCount = this.AssetRequests.Count;
        // Waits while any bundle is downloading, another queued request is running, or this
        // request is not last in the list.
        while (this.DownloadingAssetBundle ||
               this.ProcessingAssetRequest ||
               (assetRequestsCount > 0 && this.AssetRequests[assetRequestsCount - 1] != curRequest)) {
            // Drops out early when another path already loaded the bundle or when the queue is
            // being cleared.
            if (this.LoadedAssetBundles.ContainsKey(assetBundleName) ||  // it has been downloaded already due to spamming
                this.StopLoadingAssets == true) {                        // force-stop queued requests (i.e., leaving kingdom early)
                if (this.AssetRequests.Contains(curRequest)) {
                    this.AssetRequests.Remove(curRequest);
                }
                break;
            }
            yield return null;
            // The count is read again each frame because other coroutines add and remove requests.
            assetRequestsCount = this.AssetRequests.Count;
        }

        assetRequestsCount = this.AssetRequests.Count;
        // After an early drop-out the request is gone, so this test fails and the load is never
        // started.
        if (assetRequestsCount > 0 && curRequest != null &&   
            this.AssetRequests[assetRequestsCount - 1] == curRequest) {
            // Blocks every other queued request until this load has finished and been removed.
            this.ProcessingAssetRequest = true;
            yield return StartCoroutine(curRequest.AssetBundleQueueRequest);
            this.AssetRequests.Remove(curRequest);
            this.ProcessingAssetRequest = false;
        }
    }
    /// <summary>
    /// Loads one bundle: waits out other loads of the same name, reads its remote version, fetches
    /// it from StreamingAssets or the server with retries, and records it as loaded.
    /// </summary>
    private IEnumerator LoadAssetBundleAsync(string assetBundleName, bool loadAllAssets, bool onlyLoadCachedBundles, System.Action<float, ulong> onDownloadUpdate, bool saveLocalAssetUpdate, bool showDownloadingNotification, bool loadFromQueue = false) {
        // Queued loads also wait while more than 50 loads are running.
        while(this.LoadingAssetBundles.Contains(assetBundleName) ||
              (loadFromQueue && this.LoadingAssetBundles.Count > 50)) {
            yield return null; // wait for it to finish downloading
        }
        
        // Another load of the same name may have finished during the wait.
        if (this.LoadedAssetBundles.ContainsKey(assetBundleName) == true) {
            yield break;
        }
        
        this.LoadingAssetBundles.Add(assetBundleName);

        AssetBundle downloadedBundle = null;

        // Grab the remote version and specifications for that bundle
        AssetVersionsEntry bundleVersion = AssetsRemoteVersions != null ? HelperFunctions.GetAssetVersionEntry(this.AssetsRemoteVersions, assetBundleName) : null;
        // Without a remote entry there is no hash to cache against, so the load ends with nothing
        // stored.
        if (bundleVersion == null) {
            // Can't download the bundle but don't clear waiting status because that will occur within queue sequence.
            this.LoadingAssetBundles.Remove(assetBundleName);
            yield break;
        }

        string fileLocation = ASSET_BUNDLE_DOWNLOAD_LOCATION + assetBundleName + ASSETS_QUERY_STRING;
        // A URL inside StreamingAssets is read straight from the file, with no cache check, retry
        // or progress tracking.
        bool isLocalFile = fileLocation.Contains(Application.streamingAssetsPath);

        Hash128 bundleHash = Hash128.Parse(bundleVersion.sHash);
        // A local file is never reported as cached.
        bool versionCached = isLocalFile ? false : Caching.IsVersionCached(assetBundleName, bundleHash);

        // Load all assets in the asset bundle if set
        if (isLocalFile) {
            // A file that cannot be read leaves assetBundle null, so nothing is stored below.
            AssetBundleCreateRequest bundleRequest = AssetBundle.LoadFromFileAsync(fileLocation);
            yield return bundleRequest;

            downloadedBundle = bundleRequest.assetBundle;
        } else if (onlyLoadCachedBundles == false || versionCached) {
            // On the loading screen, downloads run side by side; elsewhere, only one runs at a
            // time. Both cases keep under MAX_CONCURRENT_DOWNLOADS.
            while ((this.DownloadingAssetBundle && !this.DownloadingOnLoadingScreen) || this.ConcurrentDownloads >= MAX_CONCURRENT_DOWNLOADS) {
                yield return null;
            }

            this.DownloadingAssetBundle = true;

            // Clear all previous cached versions of this asset bundle. Only using one (the latest).
            if (Caching.ClearOtherCachedVersions(assetBundleName, bundleHash) == false) {
                Debug.Log("Failed to clear other versions of " + assetBundleName);
            }

            // attempts only decides when to look up a support link; it never stops the retry loop.
            int attempts = 0;
            string supportLink = string.Empty;
            bool downloadSucceeded = false;
            // This keeps retrying until this bundle's download succeeds,
            // or until ClearAssetLoadQueue raises StopLoadingAssets. There is no attempt limit;
            // each failure only shows the retry dialog again.
            while (!downloadSucceeded && this.StopLoadingAssets == false) {
                // Counted per attempt and decremented on both success and failure.
                this.ConcurrentDownloads++;
                // The hash ties the download to Unity's cache, so a cached version is served
                // without network traffic; a CRC of 0 turns off the CRC check.
                UnityWebRequest assetBundleRequest = UnityWebRequest.GetAssetBundle(fileLocation, bundleHash, 0);
                UnityWebRequestAsyncOperation asyncOp = assetBundleRequest.SendWebRequest();

                // The popup is shown only when the caller gave no progress callback and the bundle
                // is not already cached.
                if (onDownloadUpdate == null && !versionCached) {
                    GWMenuSuperSystem.Inst.LaunchDownloadingNotificationMenu(asyncOp, false, bundleVersion.nSize, showDownloadingNotification);
                }

                // Wait until done
                bool timeout = false;
                float downloadProgress = 0;
                float timer = 0;
                // Any change in progress resets the stall timer; if progress stays the same, frame
                // times add up until the timer passes URLRequestManager.DURATION_BEFORE_TIMEOUT
                // and the attempt counts as failed.
                while (!asyncOp.isDone) {
                    if (onDownloadUpdate != null) {
                        onDownloadUpdate(asyncOp.progress, assetBundleRequest.downloadedBytes);
                    }

                    // On the first frame both values are 0, so time starts counting until progress
                    // first moves.
                    if (downloadProgress != asyncOp.progress) {
                        timer = 0;
                    } else {
                        if (timer > URLRequestManager.DURATION_BEFORE_TIMEOUT) {
                            // Time out when no progress is made so the app doesn't freeze on a stalled download
                            timeout = true;
                            break;
                        } else {
                            timer += Time.deltaTime;
                        }
                    }
                    downloadProgress = asyncOp.progress;

                    yield return null;
                }

                // Wait for the end of the frame. Prevents crashing if trying to download assets too quickly.
                yield return HelperFunctions.waitForEndOfFrame;

                // Don't need to decompress asset bundles since they are compressed with LZMA
                if (assetBundleRequest.isNetworkError == false &&
                    assetBundleRequest.isHttpError == false &&
                    timeout == false) {
                    // Downloaded bytes are added only while a total was set by the download
                    // prompt, so that CheckLoadingMenusForClosing can compare the two.
                    downloadedBundle = DownloadHandlerAssetBundle.GetContent(assetBundleRequest);
                    if (Inst.TotalDownloadSize != 0) {
                        Inst.CumulativeDownloadProgress += assetBundleRequest.downloadedBytes;
                    }

                    // May close the download and loading menus once the expected total has
                    // arrived.
                    CheckLoadingMenusForClosing();

                    downloadSucceeded = true;
                    this.DownloadingAssetBundle = false;
					this.ConcurrentDownloads--;
                }
                // Asset Bundle download failed
                else {
                    // A stall shows the localized timeout text; other failures show the request's
                    // own error.
                    string errorString = timeout ? LocalizationMgr.GetText("[CONNECTION_TIMEOUT]") : assetBundleRequest.error;
                    Debug.LogError("Asset bundle failed to download: " + errorString);
                    DownloadingNotificationMenu[] downloadingMenus = GWMenuSuperSystem.Inst.PopupMenuSystem.GetAllMenusOfType<DownloadingNotificationMenu>();
                    // Detaches the failed request from any notification menu still tracking it.
                    for (int i = 0; i < downloadingMenus.Length; i++) {
                        if (downloadingMenus[i].ActiveAssetBundleRequest == asyncOp) {
                            downloadingMenus[i].ActiveAssetBundleRequest = null;
                        }
                    }

                    assetBundleRequest.Dispose();
                    this.ConcurrentDownloads--;

                    // After five failed attempts it looks once for a community link whose English
                    // name contains "Support"; when one is found the dialog gets a second button.
                    if (attempts >= 5 && string.IsNullOrEmpty(supportLink)) {
                        CommunityLink[] links = GWGameState.Inst.Features != null ? GWGameState.Inst.Features.Community_Links : null;
                        if (links != null) {
                            foreach (CommunityLink link in links) {
                                if (link.Name.GetEnglishString().ContainsCaseInsenitive("Support", System.StringComparison.CurrentCultureIgnoreCase)) {
                                    supportLink = link.Link;
                                    break;
                                }
                            }
                        }
                    }

                    // Show dialog that tells the user that an asset downloaded is corrupt and that it should retry downloading again
                    yield return MessageDialog.ShowError("[ERROR]", string.Format("{0}\n\n{1}", LocalizationMgr.GetText("[ASSET_CORRUPTION_ERROR]", new object[] { 13 }), errorString), "[RETRY]", !string.IsNullOrEmpty(supportLink) ? "[SUPPORT]" : null, delegate(int results) {

                        if (results == (int)MessageDialog.Results.Cancel && !string.IsNullOrEmpty(supportLink)) {
                            if (!supportLink.Contains("http://")) {
                                supportLink = "http://" + supportLink;
                            }
                            Application.OpenURL(supportLink);
                        }
                    }, null, null, null);
                    // Waits for the dialog to close before the next attempt.
                    while (MessageDialog.ShowingDialog) {
                        yield return null;
                    }
                    yield return null;

                    // Add to the attempts counter
                    attempts++;

                    // Check if any other servers to download assets from
                    if (GoWApplication.OverwriteAssetsURLs(true)) {
                        // The URL is rebuilt only when the server base changed.
                        fileLocation = ASSET_BUNDLE_DOWNLOAD_LOCATION + assetBundleName + ASSETS_QUERY_STRING;
                    }
                }
            }
            // Also cleared when the loop ends because of the stop flag, so other downloads are not
            // blocked.
            this.DownloadingAssetBundle = false;
        }

        if (downloadedBundle != null) {
            // Add is reached only for a name that is not stored yet, because of the earlier check
            // and the LoadingAssetBundles wait.
            LoadedAssetBundles.Add(assetBundleName, downloadedBundle);
            if(!AssetBundleAssetUsage.ContainsKey(assetBundleName))
                AssetBundleAssetUsage.Add(assetBundleName, 0);
            else
                AssetBundleAssetUsage[assetBundleName] = 0;

            // Load all assets in the asset bundle if set
            if (HelperFunctions.ShouldLoadAssetsOnStart() && loadAllAssets) {
                // Preloads every asset only when both the caller and the start-up setting ask for
                // it.
                yield return downloadedBundle.LoadAllAssetsAsync();
            }
        }
        // Every path that added the name removes it here, except the early return for a missing
        // remote entry, which removes it before leaving.
        this.LoadingAssetBundles.Remove(assetBundleName);
    }

    /// <summary>
    /// Replaces the remote list with the downloaded one and saves it for the next run; a missing
    /// text field gives "{}".
    /// </summary>
    private void OnAssetsRemoteDownloadComplete(Port.Event evt) {
        string assetsRemoteStr = evt.GetString("text", "{}");

        this.AssetsRemoteVersions = GWJson.DeserializeObject<AssetsList>(assetsRemoteStr);
        this.Save(ASSETS_REMOTE_FILENAME, this.AssetsRemoteVersions);
    }
    public string GetAssetBundleNameForAsset(string assetNamePath) {
        // Falls back to the default platform bundle until AssetsListing exists.
        string assetBundleName = this.AssetsListing != null ? this.AssetsListing.GetAssetBundleName(assetNamePath) : DEFAULT_PLATFORM_ASSET_BUNDLE_FILENAME;
        return assetBundleName;
    }
    public string GetAssetBundleNameForAsset(ListingEntry assetEntry) {
        if (assetEntry == null)
            return string.Empty;

        // Uses the entry's bundle index when it is in range and falls back to a lookup by file
        // path otherwise.
        return (assetEntry.BundleIdx >= 0 && assetEntry.BundleIdx < this.AssetsListing.AssetBundleNames.Count) ? this.AssetsListing.AssetBundleNames[assetEntry.BundleIdx] : this.GetAssetBundleNameForAsset(assetEntry.FilePath);
    }
    /// <summary>
    /// Starts from true, so it reports a download whenever a file is missing from storage or either
    /// version list is missing.
    /// </summary>
    public bool AssetNeedsDownloading( string assetName, bool isAssetBundle = true ) {
        bool needsDownloading = true;

        if (isAssetBundle || this.DoesAssetExist(assetName)) {
            if (this.AssetsLocalVersions != null && this.AssetsRemoteVersions != null) {
                AssetVersionsEntry remoteVersionEntry = (this.AssetsRemoteVersions.AssetVersionEntries != null && this.AssetsRemoteVersions.AssetVersionEntries.ContainsKey(assetName)) ? this.AssetsRemoteVersions.AssetVersionEntries[assetName] : null;

                // For asset bundles, check to see if it exists in the cache
                if (isAssetBundle) {
                    // A bundle counts as current only when its remote hash is in Unity's cache.
                    if (remoteVersionEntry != null && Caching.IsVersionCached(assetName, Hash128.Parse(remoteVersionEntry.sHash))) {
                        return false;
                    } else {
                        return true;
                    }
                // For non-bundle assets, check to see if the asset file exists on the FileSystem
                } else {
                    AssetVersionsEntry localVersionEntry = (this.AssetsLocalVersions.AssetVersionEntries != null && this.AssetsLocalVersions.AssetVersionEntries.ContainsKey(assetName)) ? this.AssetsLocalVersions.AssetVersionEntries[assetName] : null;
                    // The stored file's hash must equal the remote hash.
                    bool assetHashesMatch = remoteVersionEntry != null ? this.DoesAssetHashMatch(assetName, remoteVersionEntry.sHash) : false;

                    // The local entry must also match the remote one in version, size and hash;
                    // for example a local version 3 against a remote version 4 still needs a
                    // download.
                    if (assetHashesMatch && localVersionEntry != null && remoteVersionEntry != null && localVersionEntry.nVersion == remoteVersionEntry.nVersion &&
                        localVersionEntry.nSize == remoteVersionEntry.nSize && localVersionEntry.sHash == remoteVersionEntry.sHash) {
                        needsDownloading = false;
                    }
                }
            }
        }
        return needsDownloading;
    }
    private bool DoesAssetHashMatch(string assetName, string remoteAssetVersionHash) {
        string assetHash;
        return this.DoesAssetHashMatch(assetName, remoteAssetVersionHash, out assetHash);
    }
    private bool DoesAssetHashMatch(string assetName, string remoteAssetVersionHash, out string assetHash) {
        // The hash comes from StorageManager for the stored file under AssetFolderPath.
        assetHash = this.GetAssetHash(assetName);
        return assetHash == remoteAssetVersionHash;
    }
    private string GetAssetHash(string assetName) {
        return PlatformIndependent.StorageManager.Inst.GetAssetHash(AssetFolderPath + assetName);
    }

    /// <summary>
    /// Unloads an asset bundle from memory.
    /// </summary>
    /// <param name="assetEntry">Asset entry for the assetbundle we want to unload.</param>
    /// <param name="unloadAllLoadedAssets">True if we should also unload all assets loaded from this bundle. This looks at all objects loaded including GameObjects.</param>
    /// <returns>true if the unload was successful</returns>
    public bool UnloadAssetBundle(ListingEntry assetEntry, bool unloadAllLoadedAssets) {
        // Resolves the bundle in the same way as GetAssetBundleNameForAsset(ListingEntry), except
        // that a null entry is not handled here.
        string assetBundleName = ((assetEntry.BundleIdx >= 0 && assetEntry.BundleIdx < this.AssetsListing.AssetBundleNames.Count) ? this.AssetsListing.AssetBundleNames[assetEntry.BundleIdx] : this.GetAssetBundleNameForAsset(assetEntry.FilePath));
        return this.UnloadAssetBundle(assetBundleName, unloadAllLoadedAssets);
    }

    /// <summary>
    /// Unloads an asset bundle from memory.
    /// </summary>
    /// <param name="assetBundle">Asset entry for the assetbundle we want to unload.</param>
    /// <param name="unloadAllLoadedAssets">True if we should also unload all assets loaded from this bundle. This looks at all objects loaded including GameObjects.</param>
    /// <returns>true if the unload was successful</returns>
    public bool UnloadAssetBundle(string assetBundleName, bool unloadAllLoadedAssets) {
        // Bundles that are not loaded or are marked never-unload are left alone and give false.
        if (this.LoadedAssetBundles.ContainsKey(assetBundleName) == false || NeverUnloadAssetBundles.Contains(assetBundleName))
            return false;

        // With true, Unity also destroys every object already loaded from the bundle, including
        // instances still in use.
        LoadedAssetBundles[assetBundleName].Unload(unloadAllLoadedAssets);
        LoadedAssetBundles.Remove(assetBundleName);
        if (AssetBundleAssetUsage.ContainsKey(assetBundleName))
            AssetBundleAssetUsage.Remove(assetBundleName);

        return true;
    }

    private Coroutine SaveNewAssetVersion( string assetName, string asset, bool useCryptKeeper = true, bool saveLocalAssetsToDisk = true ) {
        return StartCoroutine(SaveNewAssetVersionAsync(assetName, asset, useCryptKeeper, saveLocalAssetsToDisk));
    }
    private IEnumerator SaveNewAssetVersionAsync( string assetName, string asset, bool useCryptKeeper, bool saveLocalAssetsToDisk ) {
        // The text is written before the local entry is updated, so the entry never points to a
        // file that is not there yet.
        Save(assetName, asset, useCryptKeeper);

        yield return UpdateLocalAssetVersion(assetName, saveLocalAssetsToDisk);	// This will save a reference to any of the requested saves
    }
    private Coroutine SaveNewAssetVersion<T>( string assetName, T asset, bool useCryptKeeper = true, bool saveLocalAssetsToDisk = true ) {
        return StartCoroutine(SaveNewAssetVersionAsync(assetName, asset, useCryptKeeper, saveLocalAssetsToDisk));
    }
    private IEnumerator SaveNewAssetVersionAsync<T>( string assetName, T asset, bool useCryptKeeper, bool saveLocalAssetsToDisk ) {
        // Serializing goes through the shared threaded job, and the local entry is updated only
        // after it has finished.
        yield return SerializeAsset(assetName, asset, useCryptKeeper);

        yield return UpdateLocalAssetVersion(assetName, saveLocalAssetsToDisk);	// This will save a reference to any of the requested saves
    }
    private Coroutine SerializeLocalAssets() {
        // Only one save of the local list runs at a time; callers during a save get the running
        // coroutine.
        if (SavingAssetsLocalCoroutine == null) {
            SavingAssetsLocalCoroutine = StartCoroutine(SerializeLocalAssetsAsync());
        }
        return SavingAssetsLocalCoroutine;
    }
    private IEnumerator SerializeLocalAssetsAsync() {
        yield return this.SerializeAsset(ASSETS_LOCAL_FILENAME, this.AssetsLocalVersions, true);
        // Cleared afterwards so the next call starts a new save.
        SavingAssetsLocalCoroutine = null;
    }
    private Coroutine SerializeAsset<T>(string assetName, T asset, bool useCryptKeeper = true) {
        return StartCoroutine(SerializeAssetAsync(assetName, asset, useCryptKeeper));
    }
    private IEnumerator SerializeAssetAsync<T>(string assetName, T asset, bool useCryptKeeper) {
        // Wait on other coroutines to finish using the threaded job before continuing
        while (SerializeAssetThreadedJob.Busy) {
            // All coroutines run on the main thread, so no other coroutine can take the job
            // between this wait ending and the call below.
            yield return null;
        }

        // The job is shared by the whole class, which is why each caller waits for it to be free
        // before and after.
        SerializeAssetThreadedJob.SerializeAsset(assetName, asset, useCryptKeeper);

        // wait for serialization job to finish before continuing
        while(SerializeAssetThreadedJob.Busy) {
            yield return null;
        }
    }
    private Coroutine UpdateLocalAssetVersion( string assetName, bool saveToDisk = false ) {
        return StartCoroutine(UpdateLocalAssetVersionAsync(assetName, saveToDisk));
    }
    /// <summary>
    /// Copies the remote entry into the local list and creates the local list when needed; without
    /// a remote list it does nothing.
    /// </summary>
    private IEnumerator UpdateLocalAssetVersionAsync( string assetName, bool saveToDisk ) {
        if (this.AssetsRemoteVersions == null) {
            yield break;
        }

        AssetsRemoteVersions.Init();

        if (this.AssetsLocalVersions == null) {
            this.AssetsLocalVersions = new AssetsList();
        }

        AssetVersionsEntry remoteVersionEntry = HelperFunctions.GetAssetVersionEntry(AssetsRemoteVersions, assetName);
        if (remoteVersionEntry == null) {
            // An asset missing from the remote list gets an entry with size 0, version 0 and the
            // stored file's own hash, so the next AssetNeedsDownloading check finds it current.
            remoteVersionEntry = new AssetVersionsEntry(0, this.GetAssetHash(assetName), 0);
            AssetsRemoteVersions.AssetVersionEntries.Add(assetName, remoteVersionEntry);

            // We assume to SkipRemoteAssetCheck since we just downloaded this asset
            if (saveToDisk) {
                // The remote list is saved only when such an entry was added.
                yield return this.SerializeAsset(ASSETS_REMOTE_FILENAME, AssetsRemoteVersions);
            }
        }

        // A copy is stored, so later changes to the remote entry do not change the local one.
        if (this.AssetsLocalVersions.AssetVersionEntries.ContainsKey(assetName)) {
            this.AssetsLocalVersions.AssetVersionEntries[assetName] = new AssetVersionsEntry(remoteVersionEntry.nSize, remoteVersionEntry.sHash, remoteVersionEntry.nVersion);
        } else {
            this.AssetsLocalVersions.AssetVersionEntries.Add(assetName, new AssetVersionsEntry(remoteVersionEntry.nSize, remoteVersionEntry.sHash, remoteVersionEntry.nVersion));
        }

        // Saving goes through SerializeLocalAssets, so several updates finishing together share
        // one save.
        if(saveToDisk) {
            yield return this.SerializeLocalAssets();
        }
    }

    public void Save(string fileName, object assetToSave, bool useCryptKeeper = true) {
        // Serializes the object to JSON, then saves it through the string overload.
        string assetString = GWJson.SerializeObject(assetToSave, false);
        this.Save(fileName, assetString, useCryptKeeper);
    }
    public void Save(string fileName, string assetString, bool useCryptKeeper = true) {
        // Creates each folder in the path under the asset folder first; for example
        // "Data/Maps/a.json" creates "Data" and then "Data/Maps".
        if(fileName.IndexOf("/") != -1) {
            string[] fileNameSplit = fileName.Split(new char[] { '/' });
            string visitedPath = string.Empty;
            for(int i = 0; i < fileNameSplit.Length - 1; i ++) {
                string createFolder = PlatformIndependent.StorageManager.ASSET_DATA_PATH + AssetFolderPath + visitedPath + fileNameSplit[i];
                FileSystem.CreateDirectory(createFolder);
                visitedPath += string.Format("{0}/", fileNameSplit[i]);
            }
        }
        PlatformIndependent.StorageManager.Inst.Save(AssetFolderPath + fileName, assetString, useCryptKeeper);
    }
    /// <summary>
    /// False when the file is missing or cannot be parsed; on a parse error it reports it, deletes
    /// the file and leaves data null.
    /// </summary>
    public bool Load<T>(string fileName, out T data, bool useCryptKeeper = true) where T : class, new() {
        data = null;

        string jsonData;
        bool loadSuccess = this.Load(fileName, out jsonData, useCryptKeeper);
        if (loadSuccess) {
            try {
                data = GWJson.DeserializeObject<T>(jsonData);
            } catch (Exception e) {
                if(e != null)
                    Port.GoWUtilities.SendError("Load<T> failed trying to load: " + fileName + ". Exception message: " + e.Message, e.StackTrace, "report_error");
                else
                    Port.GoWUtilities.SendError("Load<T> failed trying to load: " + fileName + ". No exception object?", string.Empty, "report_error");

                // Is the file corrupt? Try to delete it
                this.DeleteAsset(fileName);

                // The caller sees a failure as if the file had never existed, which makes
                // CheckAssetsRemoteAsync download the list again.
                loadSuccess = false;

                Debug.LogError(string.Format("Failed to deserialize {0} : {1}", fileName, jsonData));
            }
        }
        return loadSuccess;
    }
    public bool Load(string fileName, out string data, bool useCryptKeeper = true) {
        // Paths are relative to AssetFolderPath, as in Save.
        return PlatformIndependent.StorageManager.Inst.Load(string.Format("{0}{1}", AssetFolderPath, fileName), out data, useCryptKeeper);
    }
    public void DeleteAsset(string fileName) {
        PlatformIndependent.StorageManager.Inst.DeleteAsset(string.Format("{0}{1}", AssetFolderPath, fileName));
    }
    public bool DoesAssetExist(string fileName) {
        return PlatformIndependent.StorageManager.Inst.DoesAssetExist(string.Format("{0}{1}", AssetFolderPath, fileName));
    }
    /// <summary>
    /// Returns every listed bundle whose current remote hash is not in Unity's cache; AssetsListing
    /// must be loaded.
    /// </summary>
    public string[] GetOutOfDateAssetBundleNames() {
        string[] outOfDateAssetBundleNames;
        List<string> outOfDateAssetBundleList = new List<string>(this.AssetsListing.AssetBundleNames);
        // Walking backwards lets RemoveAt drop items without skipping the next one.
        for (int i = outOfDateAssetBundleList.Count - 1; i >= 0; i--) {
            if (AssetNeedsDownloading(outOfDateAssetBundleList[i], true) == false) {
                outOfDateAssetBundleList.RemoveAt(i);
            }
        }
        outOfDateAssetBundleNames = outOfDateAssetBundleList.ToArray();

        return outOfDateAssetBundleNames;
    }
    public ulong GetAssetBundleDownloadSize(string assetBundleName) {
        AssetVersionsEntry assetRemoteEntry = this.AssetsRemoteVersions != null ? HelperFunctions.GetAssetVersionEntry(AssetsRemoteVersions, assetBundleName) : null;
        // Returns 0 for names that the remote list lacks and while that list is missing.
        return (ulong)(assetRemoteEntry != null ? assetRemoteEntry.nSize : 0);
    }

    public void CheckLoadingMenusForClosing() {
        // Does nothing until a total is set and the counted bytes reach it.
        if (Inst.TotalDownloadSize != 0 && Inst.CumulativeDownloadProgress >= Inst.TotalDownloadSize)
        {
            Inst.CumulativeDownloadProgress = 0;
            Inst.TotalDownloadSize = 0;
            // Clearing this flag also ends the wait in LoadInitialAssetsAsync.
            this.DownloadingOnLoadingScreen = false;

            // Close off the download notification menus that may still be lingering around
            GWMenuSuperSystem.Inst.CloseDownloadNotificationMenus();

            // We must check if the LoadingMenu is still showing due to a download operation over a kingdom. (LoadingAllAssets == true)
            LoadingInitialMenu curInitialLoadingMenu = GWMenuSuperSystem.Inst.LoadingMenuSystem.FindMenuByType(typeof(LoadingInitialMenu)) as LoadingInitialMenu;
            // Only a loading menu marked LoadingAllAssets is removed here, so the normal start-up
            // loading menu is left for its own code.
            if (curInitialLoadingMenu != null && curInitialLoadingMenu.LoadingAllAssets == true)
            {
                GWMenuSuperSystem.Inst.LoadingMenuSystem.RemoveMenu(curInitialLoadingMenu);
            }
        }
    }

    private AssetVersionsEntry GetAssetsRemoteEntry(string assetName) {
        // Null while the remote list is missing or has no entry for the name.
        return AssetsRemoteVersions != null ? HelperFunctions.GetAssetVersionEntry(this.AssetsRemoteVersions, assetName) : null;
    }

    /// <summary>
    /// Cancel all downloads that are queued.
    /// </summary>
    public void CancelAllDownload()
    {
        // The clear runs as a coroutine and is not waited on, so the menus below can close while
        // loads are still stopping.
        ClearAssetLoadQueue();
        // Making progress equal the total meets the close test; when no total was set, both stay 0
        // and nothing closes.
        this.CumulativeDownloadProgress = this.TotalDownloadSize;
        CheckLoadingMenusForClosing();
    }
}
