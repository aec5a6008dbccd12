/*
 * Keeps the game's per-user settings and its list of local accounts in the platform save store,
 * and moves them between that store and the live game objects. Each static property reads or
 * writes one key through PlatformIndependent.SaveDataManager and returns a fixed default when the
 * key is absent. InitAsync drives startup: it waits for the audio, save and user managers, loads
 * the account list, compares it with any downloaded cloud save, then pushes the stored values into
 * MusicManager, SoundManager and GWGameState through LoadSettings before setting Ready.
 * SaveSettings and SaveUsers go the other way, copying live state back into the keys and raising
 * OnSettingsChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Unity component reached through GWMaster. Its instance members hold the in-memory account list
/// and the startup flag, while the setting properties are static and dereference
/// SaveDataManager.Inst directly, so touching any of them before that manager exists throws a
/// NullReferenceException.
/// </summary>
public class GWLocalSave : MonoBehaviour
{
    //-------------------------------------------------------------------------

    private const string SAVE_VARIABLE_USER_LIST            = "LocalUsers";
    /// <summary>
    /// Each key string is the stored name of one value; renaming a key makes existing saves read
    /// back the property's default instead of the player's old value.
    /// </summary>
    private const string SAVE_VARIABLE_BLUR_QUALITY         = "BlurShaderQuality";
    private const string SAVE_VARIABLE_GRAPHICS_QUALITY     = "GraphicsQuality";    // From 0 (low) to 2 high
    private const string SAVE_VARIABLE_CHAT_POSITION_X      = "ChatCachedPositionX";
    private const string SAVE_VARIABLE_CHAT_POSITION_Y      = "ChatCachedPositionY";
    private const string SAVE_VARIABLE_CHAT_WINDOW_WIDTH    = "ChatCachedWidth";
    private const string SAVE_VARIABLE_CHAT_WINDOW_HEIGHT   = "ChatCachedHeight";

    //Default size index setting for the Chat Window UI. this is done here to keep the save data settings in one place
    //The GWGameState will load this information, then [re]set its own ChatWindowSizeIndex variable right after launch
    private const int     DefaultChatSizeIndex = 1;                                     

    private const string SAVE_VARIABLE_CHAT_FONT_SIZE       = "ChatFontSize";
    private const string SAVE_VARIABLE_TOTAL_SESSIONS       = "TotalSessions"; //Starts at 10 so we can tell if this is a new player
    private const string SAVE_VARIABLE_VOLUME_MUSIC         = "MusicVolume";
    private const string SAVE_VARIABLE_VOLUME_SFX           = "SFXVolume";
    private const string SAVE_VARIABLE_CHAT_OPACITY         = "ChatInactiveFade";
    private const string SAVE_VARIABLE_ASPECT_RATIO         = "AspectRatio";
    private const string SAVE_VARIABLE_ASPECT_RATIO_SET     = "AspectRatio";
    private const string SAVE_VARIABLE_ANIMATION_SPEED      = "AnimationSpeed";
    private const string SAVE_VARIABLE_FULLSCREEN           = "Fullscreen";
    private const string SAVE_VARIABLE_FACEBOOK             = "Facebook";
    private const string SAVE_VARIABLE_GOOGLE_PLAY          = "GooglePlay";
    private const string SAVE_VARIABLE_GOOGLE_PLUS          = "GooglePlus";

    private const string SAVE_VARIABLE_SHOW_MANA_DETAILS    = "ShowManaValues";
    private const string SAVE_VARIABLE_SHOW_HINTS           = "PuzzleHints";
    private const string SAVE_VARIABLE_RATED                = "Rated";
    private const string SAVE_VARIABLE_VIBRATION_ENABLED    = "Vibration";
    private const string SAVE_VARIABLE_SHOW_CHAT_WORLD_POPUPS       = "ChatShowWorldMapPopups";
    private const string SAVE_VARIABLE_CHAT_ONLY_SYSTEM_MESSAGES    = "ChatOnlySystemMessages";
    private const string SAVE_VARIABLE_POWER_SAVING_MODE            = "PowerSavingMode";
    private const string SAVE_VARIABLE_CONNECT_CHAT                 = "ConnectToChatOnLogin";
    private const string SAVE_VARIABLE_LOGIN_ATTEMPTED              = "LoginAttempted";
    private const string HAS_CHECKED_CLOUD_SAVE                     = "CheckedCloudSave";
    private const string FIX_3_1_1_IOS_DEFAULT_SETTING              = "Fix311iOSDefaultSettings";


    private const string SAVE_VARIABLE_FESTIVE_GEM          = "ShowFestiveGem";
    private const string SAVE_VARIABLE_WATER_QUALITY        = "HighQualityWater";
    private const string SAVE_VARIABLE_ALL_NOTIFICATIONS    = "AllNotifiationsEnabled";        
    private const string SAVE_VARIABLE_NOTIFICATION_TYPES   = "NotificationTypesEnabled";

    //USER CACHED DATA: Masters Items
    private const string SAVE_VARIABLE_TROOPS_FILTER            = "SavedTroopsFilter"; //Obsolete
    private const string SAVE_VARIABLE_PETS_FILTER              = "SavedPetsFilter"; //Obsolete
    private const string SAVE_VARIABLE_BANNERS_FILTER           = "SavedBannersFilter"; //Obsolete
    private const string SAVE_VARIABLE_INVENTORY_FILTER         = "SavedInventoryFilter"; //Obsolete

    //CONTROLLER
    private const string SAVE_VARIABLE_CONTROLLER_HIGHLIGHT_SPEED_MODIFIER    = "ControllerHighlightSpeedModifier";

    private const string SAVE_VARIABLE_ACTIVE_CHAT_WINDOW_TYPE  = "ActiveChatWindowType"; //Obsolete

    private const string SAVE_VARIABLE_CHAT_SHOW_GLOBAL_CHAT_NOTIFICATION = "ChatShowGlobalChatNotification";

    private const string SAVE_VARIABLE_CHAT_SHOW_GUILD_CHAT_NOTIFICATION = "ChatShowGuildChatNotification";

    private const string SAVE_VARIABLE_UNLOCK_ALL_MODES         = "UnlockAllModes"; //Obsolete
    private const string SAVE_VARIABLE_UNLOCK_KINGDOMS_TROOPS   = "UnlockAllKingdomsTroops"; //Obsolete

    private const string SAVE_VARIABLE_TROOP_BONUSES_BUTTON     = "ShowTroopBonusesButton"; 

    /// <summary>
    /// The key string differs from the property name, and changing it would make DefaultSettingsSet
    /// read false again, so LoadSettings would rerun its first-run defaults over the player's blur,
    /// water and quality choices.
    /// </summary>
    private const string SAVE_VARIABLE_HAS_SET_DEFAULT_SETTINGS = "DefaultSettingsSet400";
    //-------------------------------------------------------------------------

    public LocalUserList UserList;

    /// <summary>
    /// Initialised with an empty delegate so SaveSettings can raise it without a null check even
    /// when nothing has subscribed.
    /// </summary>
    public event Action OnSettingsChanged = delegate{ };

    public static GWLocalSave Inst
    {
        get
        {
            // Yields null while GWMaster.Inst is null, so callers that run early in startup must
            // check the result before using it.
            return GWMaster.Inst == null ? null : GWMaster.Inst.LocalSave;
        }
    }

    /// <summary>
    /// False for the whole run of InitAsync and true only after LoadSettings has finished; only
    /// InitAsync sets it.
    /// </summary>
    public bool Ready
    {
        get;
        private set;
    }

    public static string LocalUsersJson
    {
        get
        {
            // Holds the serialized LocalUserList. An empty string comes back when nothing is
            // stored, which LoadUsers treats as having no accounts.
            return PlatformIndependent.SaveDataManager.Inst.GetUserString(SAVE_VARIABLE_USER_LIST, string.Empty);
        }

        set
        {
            // This setter, like Facebook, GooglePlay, GooglePlus, ShowManaDetails and
            // ShowPuzzleHints, passes true as the last argument to the store; every other setter
            // in this class passes false.
            PlatformIndependent.SaveDataManager.Inst.SetUserString(SAVE_VARIABLE_USER_LIST, value, true);
        }
    }

    public static int BlurQuality
    {
        get
        {
            // Reads 0 until the first-run branch of LoadSettings stores 0 or 1; LoadSettings then
            // hands the value to GWMaster.SetBlurShaderQuality.
            return PlatformIndependent.SaveDataManager.Inst.GetUserInt(SAVE_VARIABLE_BLUR_QUALITY, 0);
        }

        set
        {
            PlatformIndependent.SaveDataManager.Inst.SetUserInt(SAVE_VARIABLE_BLUR_QUALITY, value, false);
        }
    }

    public static int GraphicsQuality
    {
        get
        {
            // With no stored value this falls back to the level Unity's QualitySettings reports at
            // the moment of the call, so an unset key mirrors the running configuration rather
            // than a fixed number.
            return PlatformIndependent.SaveDataManager.Inst.GetUserInt(SAVE_VARIABLE_GRAPHICS_QUALITY, QualitySettings.GetQualityLevel());
        }

        set
        {
            PlatformIndependent.SaveDataManager.Inst.SetUserInt(SAVE_VARIABLE_GRAPHICS_QUALITY, value, false);
        }
    }

    public static int ChatPositionX
    {
        get
        {
            // Chat position and size all default to 0; LoadSettings packs X/Y and width/height
            // into two Vector2 values on GWGameState, and SaveSettings unpacks them.
            return PlatformIndependent.SaveDataManager.Inst.GetUserInt(SAVE_VARIABLE_CHAT_POSITION_X, 0);
        }

        set
        {
            PlatformIndependent.SaveDataManager.Inst.SetUserInt(SAVE_VARIABLE_CHAT_POSITION_X, value, false);
        }
    }

    public static int ChatPositionY
    {
        get
        {
            return PlatformIndependent.SaveDataManager.Inst.GetUserInt(SAVE_VARIABLE_CHAT_POSITION_Y, 0);
        }

        set
        {
            PlatformIndependent.SaveDataManager.Inst.SetUserInt(SAVE_VARIABLE_CHAT_POSITION_Y, value, false);
        }
    }

    public static int ChatWindowWidth
    {
        get
        {
            return PlatformIndependent.SaveDataManager.Inst.GetUserInt(SAVE_VARIABLE_CHAT_WINDOW_WIDTH, 0);
        }

        set
        {
            PlatformIndependent.SaveDataManager.Inst.SetUserInt(SAVE_VARIABLE_CHAT_WINDOW_WIDTH, value, false);
        }
    }

    public static int ChatWindowHeight
    {
        get
        {
            return PlatformIndependent.SaveDataManager.Inst.GetUserInt(SAVE_VARIABLE_CHAT_WINDOW_HEIGHT, 0);
        }

        set
        {
            PlatformIndependent.SaveDataManager.Inst.SetUserInt(SAVE_VARIABLE_CHAT_WINDOW_HEIGHT, value, false);
        }
    }

    public static int ChatFontSize
    {
        get
        {
            // The default comes from DefaultChatSizeIndex, so a save with no font size stored
            // starts at index 1.
            return PlatformIndependent.SaveDataManager.Inst.GetUserInt(SAVE_VARIABLE_CHAT_FONT_SIZE, DefaultChatSizeIndex);
        }

        set
        {
            PlatformIndependent.SaveDataManager.Inst.SetUserInt(SAVE_VARIABLE_CHAT_FONT_SIZE, value, false);
        }
    }

    public static int TotalSessions
    {
        get
        {
            // Returns 10 when unset. LoadSettings increments it on every run, so the first load
            // stores 11 and each later startup adds one.
            return PlatformIndependent.SaveDataManager.Inst.GetUserInt(SAVE_VARIABLE_TOTAL_SESSIONS, 10);
        }

        set
        {
            PlatformIndependent.SaveDataManager.Inst.SetUserInt(SAVE_VARIABLE_TOTAL_SESSIONS, value, false);
        }
    }

    public static float VolumeMusic
    {
        get
        {
            // Both volumes default to 0.8 and become the MaxVolume of MusicManager and
            // SoundManager in LoadSettings; LoadUsers may overwrite them from imported data.
            return PlatformIndependent.SaveDataManager.Inst.GetUserFloat(SAVE_VARIABLE_VOLUME_MUSIC, 0.8f);
        }

        set
        {
            PlatformIndependent.SaveDataManager.Inst.SetUserFloat(SAVE_VARIABLE_VOLUME_MUSIC, value, false);
        }
    }

    public static float VolumeSFX
    {
        get
        {
            return PlatformIndependent.SaveDataManager.Inst.GetUserFloat(SAVE_VARIABLE_VOLUME_SFX, 0.8f);
        }

        set
        {
            PlatformIndependent.SaveDataManager.Inst.SetUserFloat(SAVE_VARIABLE_VOLUME_SFX, value, false);
        }
    }

    public static float ChatWindowOpacity
    {
        get
        {
            // 0 when unset; LoadSettings maps it onto GWGameState.ChatInactiveFadeAmount.
            return PlatformIndependent.SaveDataManager.Inst.GetUserFloat(SAVE_VARIABLE_CHAT_OPACITY, 0f);
        }

        set
        {
            PlatformIndependent.SaveDataManager.Inst.SetUserFloat(SAVE_VARIABLE_CHAT_OPACITY, value, false);
        }
    }


    public static float AspectRatio
    {
        get
        {
            // Returns 1 when unset. SaveSettings writes it from GWGameState.AspectRatio.
            return PlatformIndependent.SaveDataManager.Inst.GetUserFloat(SAVE_VARIABLE_ASPECT_RATIO, 1f);
        }

        set
        {
            PlatformIndependent.SaveDataManager.Inst.SetUserFloat(SAVE_VARIABLE_ASPECT_RATIO, value, false);
        }
    }

    public static bool AspectRatioSet
    {
        get
        {
            return PlatformIndependent.SaveDataManager.Inst.GetUserBool(SAVE_VARIABLE_ASPECT_RATIO_SET, false);
        }

        set
        {
            PlatformIndependent.SaveDataManager.Inst.SetUserBool(SAVE_VARIABLE_ASPECT_RATIO_SET, value, false);
        }
    }

    public static float AnimationSpeed
    {
        get
        {
            // Returns 1 when unset; LoadUsers stores 0.5 when the imported user data has slow mode
            // on.
            return PlatformIndependent.SaveDataManager.Inst.GetUserFloat(SAVE_VARIABLE_ANIMATION_SPEED, 1f);
        }

        set
        {
            PlatformIndependent.SaveDataManager.Inst.SetUserFloat(SAVE_VARIABLE_ANIMATION_SPEED, value, false);
        }
    }

    public static bool Fullscreen
    {
        get
        {
            // Written by the LoadUsers import from the saved user's fullScreen flag.
            return PlatformIndependent.SaveDataManager.Inst.GetUserBool(SAVE_VARIABLE_FULLSCREEN, false);
        }

        set
        {
            PlatformIndependent.SaveDataManager.Inst.SetUserBool(SAVE_VARIABLE_FULLSCREEN, value, false);
        }
    }

    public static bool Facebook
    {
        get
        {
            // True means shown: LoadSettings stores the inverse into GWGameState.HideFacebook and
            // SaveSettings inverts it back.
            return PlatformIndependent.SaveDataManager.Inst.GetUserBool(SAVE_VARIABLE_FACEBOOK, false);
        }

        set
        {
            PlatformIndependent.SaveDataManager.Inst.SetUserBool(SAVE_VARIABLE_FACEBOOK, value, true);
        }
    }

    public static bool GooglePlay
    {
        get
        {
            return PlatformIndependent.SaveDataManager.Inst.GetUserBool(SAVE_VARIABLE_GOOGLE_PLAY, false);
        }

        set
        {
            PlatformIndependent.SaveDataManager.Inst.SetUserBool(SAVE_VARIABLE_GOOGLE_PLAY, value, true);
        }
    }

    public static bool GooglePlus
    {
        get
        {
            return PlatformIndependent.SaveDataManager.Inst.GetUserBool(SAVE_VARIABLE_GOOGLE_PLUS, false);
        }

        set
        {
            PlatformIndependent.SaveDataManager.Inst.SetUserBool(SAVE_VARIABLE_GOOGLE_PLUS, value, true);
        }
    }

    public static bool ShowManaDetails
    {
        get
        {
            return PlatformIndependent.SaveDataManager.Inst.GetUserBool(SAVE_VARIABLE_SHOW_MANA_DETAILS, true);
        }

        set
        {
            PlatformIndependent.SaveDataManager.Inst.SetUserBool(SAVE_VARIABLE_SHOW_MANA_DETAILS, value, true);
        }
    }

    public static bool ShowPuzzleHints
    {
        get
        {
            return PlatformIndependent.SaveDataManager.Inst.GetUserBool(SAVE_VARIABLE_SHOW_HINTS, true);
        }

        set
        {
            PlatformIndependent.SaveDataManager.Inst.SetUserBool(SAVE_VARIABLE_SHOW_HINTS, value, true);
        }
    }

    public static bool Rated
    {
        get
        {
            return PlatformIndependent.SaveDataManager.Inst.GetUserBool(SAVE_VARIABLE_RATED, false);
        }

        set
        {
            PlatformIndependent.SaveDataManager.Inst.SetUserBool(SAVE_VARIABLE_RATED, value, false);
        }
    }

    public static bool VibrationEnabled
    {
        get
        {
            // Vibration, world-map chat popups, mana details and puzzle hints all default to true
            // on a fresh save.
            return PlatformIndependent.SaveDataManager.Inst.GetUserBool(SAVE_VARIABLE_VIBRATION_ENABLED, true);
        }

        set
        {
            PlatformIndependent.SaveDataManager.Inst.SetUserBool(SAVE_VARIABLE_VIBRATION_ENABLED, value, false);
        }
    }

    public static bool ChatShowWorldPopups
    {
        get
        {
            return PlatformIndependent.SaveDataManager.Inst.GetUserBool(SAVE_VARIABLE_SHOW_CHAT_WORLD_POPUPS, true);
        }

        set
        {
           PlatformIndependent.SaveDataManager.Inst.SetUserBool(SAVE_VARIABLE_SHOW_CHAT_WORLD_POPUPS, value, false);
        }
    }

    public static bool ChatOnlyDisplaySystemMessages
    {
        get
        {
            return false;
        }

        set
        {
            PlatformIndependent.SaveDataManager.Inst.SetUserBool(SAVE_VARIABLE_CHAT_ONLY_SYSTEM_MESSAGES, value, false);
        }
    }

    public static bool PowerSavingMode
    {
        get
        {
            return PlatformIndependent.SaveDataManager.Inst.GetUserBool(SAVE_VARIABLE_POWER_SAVING_MODE, false);
        }

        set
        {
            PlatformIndependent.SaveDataManager.Inst.SetUserBool(SAVE_VARIABLE_POWER_SAVING_MODE, value, false);
        }
    }

    public static bool ConnectToChat
    {
        get
        {
            return PlatformIndependent.SaveDataManager.Inst.GetUserBool(SAVE_VARIABLE_CONNECT_CHAT, true);
        }

        set
        {
            PlatformIndependent.SaveDataManager.Inst.SetUserBool(SAVE_VARIABLE_CONNECT_CHAT, value, false);
        }
    }

    public static bool LoginAttempted
    {
        get
        {
            // LoadSettings calls UserManager.OnLogIn(false) only while this reads false, then sets
            // it, so that call happens at most once per save.
            return PlatformIndependent.SaveDataManager.Inst.GetUserBool(SAVE_VARIABLE_LOGIN_ATTEMPTED, false);
        }

        set
        {
            PlatformIndependent.SaveDataManager.Inst.SetUserBool(SAVE_VARIABLE_LOGIN_ATTEMPTED, value, false);
        }
    }

    public static bool CheckedCloudSave
    {
        get
        {
            // Decides which branch InitAsync takes: the first-time cloud check that is waited on,
            // or the later one that runs alongside startup.
            return PlatformIndependent.SaveDataManager.Inst.GetUserBool(HAS_CHECKED_CLOUD_SAVE, false);
        }

        set
        {
            PlatformIndependent.SaveDataManager.Inst.SetUserBool(HAS_CHECKED_CLOUD_SAVE, value, false);
        }
    }

    public static bool Fix311iOSDefaultSettings
    {
        get
        {
            return PlatformIndependent.SaveDataManager.Inst.GetUserBool(FIX_3_1_1_IOS_DEFAULT_SETTING, false);
        }

        set
        {
            PlatformIndependent.SaveDataManager.Inst.SetUserBool(FIX_3_1_1_IOS_DEFAULT_SETTING, value, false);
        }
    }


    public static bool FestiveGem
    {
        get
        {
            return PlatformIndependent.SaveDataManager.Inst.GetUserBool(SAVE_VARIABLE_FESTIVE_GEM, true);
        }

        set
        {
            PlatformIndependent.SaveDataManager.Inst.SetUserBool(SAVE_VARIABLE_FESTIVE_GEM, value, false);
        }
    }

    public static bool WaterQuality
    {
        get
        {
            // Defaults to true, but the delayed first-run step in LoadSettings overwrites it from
            // the recommended graphics quality level.
            return PlatformIndependent.SaveDataManager.Inst.GetUserBool(SAVE_VARIABLE_WATER_QUALITY, true);
        }

        set
        {
            PlatformIndependent.SaveDataManager.Inst.SetUserBool(SAVE_VARIABLE_WATER_QUALITY, value, false);
        }
    }


    public static bool AllNotificationsEnabled
    {
        get
        {
            return PlatformIndependent.SaveDataManager.Inst.GetUserBool(SAVE_VARIABLE_ALL_NOTIFICATIONS, true);
        }

        set
        {
            PlatformIndependent.SaveDataManager.Inst.SetUserBool(SAVE_VARIABLE_ALL_NOTIFICATIONS, value, false);
        }
    }

    public static string NotificationTypes
    {
        get
        {
            return PlatformIndependent.SaveDataManager.Inst.GetUserString(SAVE_VARIABLE_NOTIFICATION_TYPES, "1111");
        }

        set
        {
            PlatformIndependent.SaveDataManager.Inst.SetUserString(SAVE_VARIABLE_NOTIFICATION_TYPES, value, false);
        }
    }

    //=========================================================================

    public static string SavedTroopsFilterJSON
    {
        get
        {
            // Each filter string defaults to empty when nothing is stored.
            return PlatformIndependent.SaveDataManager.Inst.GetUserString(SAVE_VARIABLE_TROOPS_FILTER, string.Empty);
        }

        set
        {
            PlatformIndependent.SaveDataManager.Inst.SetUserString(SAVE_VARIABLE_TROOPS_FILTER, value, false);
        }
    }

    public static string SavedPetsFilterJSON
    {
        get
        {
            return PlatformIndependent.SaveDataManager.Inst.GetUserString(SAVE_VARIABLE_PETS_FILTER, string.Empty);
        }

        set
        {
            PlatformIndependent.SaveDataManager.Inst.SetUserString(SAVE_VARIABLE_PETS_FILTER, value, false);
        }
    }

    public static string SavedBannersFilterJSON
    {
        get
        {
            return PlatformIndependent.SaveDataManager.Inst.GetUserString(SAVE_VARIABLE_BANNERS_FILTER, string.Empty);
        }

        set
        {
            PlatformIndependent.SaveDataManager.Inst.SetUserString(SAVE_VARIABLE_BANNERS_FILTER, value, false);
        }
    }

    public static string SavedInventoryFilterJSON
    {
        get
        {
            return PlatformIndependent.SaveDataManager.Inst.GetUserString(SAVE_VARIABLE_INVENTORY_FILTER, string.Empty);
        }

        set
        {
            PlatformIndependent.SaveDataManager.Inst.SetUserString(SAVE_VARIABLE_INVENTORY_FILTER, value, false);
        }
    }

    public static float ControllerMapHighlightSensitivity
    {
        get
        {
            // Defaults to 0.5. The setter clamps into 0.15 to 1 before storing, so 2.0 is saved as
            // 1 and 0.05 as 0.15; the getter returns the stored value as is.
            return PlatformIndependent.SaveDataManager.Inst.GetUserFloat(SAVE_VARIABLE_CONTROLLER_HIGHLIGHT_SPEED_MODIFIER, 0.5f);
        }

        set
        {
            PlatformIndependent.SaveDataManager.Inst.SetUserFloat(SAVE_VARIABLE_CONTROLLER_HIGHLIGHT_SPEED_MODIFIER, Mathf.Clamp(value, 0.15f, 1f), false);
        }
    }



    public static int ActiveChatWindowType
    {
        get
        {
            return PlatformIndependent.SaveDataManager.Inst.GetUserInt(SAVE_VARIABLE_ACTIVE_CHAT_WINDOW_TYPE, 0);
        }

        set
        {
            // The setter clamps into 0 or 1: storing 5 keeps 1 and storing -2 keeps 0.
            PlatformIndependent.SaveDataManager.Inst.SetUserInt(SAVE_VARIABLE_ACTIVE_CHAT_WINDOW_TYPE, Mathf.Clamp(value, 0, 1), false);
        }
    }

    public static bool ChatShowGlobalChatNotification
    {
        get
        {
            // Global chat notifications default to off while guild chat notifications below
            // default to on.
            return PlatformIndependent.SaveDataManager.Inst.GetUserBool(SAVE_VARIABLE_CHAT_SHOW_GLOBAL_CHAT_NOTIFICATION, false);
        }

        set
        {
            PlatformIndependent.SaveDataManager.Inst.SetUserBool(SAVE_VARIABLE_CHAT_SHOW_GLOBAL_CHAT_NOTIFICATION, value, false);
        }
    }

    public static bool ChatShowGuildChatNotification
    {
        get
        {
            return PlatformIndependent.SaveDataManager.Inst.GetUserBool(SAVE_VARIABLE_CHAT_SHOW_GUILD_CHAT_NOTIFICATION, true);
        }

        set
        {
            PlatformIndependent.SaveDataManager.Inst.SetUserBool(SAVE_VARIABLE_CHAT_SHOW_GUILD_CHAT_NOTIFICATION, value, false);
        }
    }

    public static bool UnlockAllModes
    {
        get
        {
            return PlatformIndependent.SaveDataManager.Inst.GetUserBool(SAVE_VARIABLE_UNLOCK_ALL_MODES, false);
        }

        set
        {
            PlatformIndependent.SaveDataManager.Inst.SetUserBool(SAVE_VARIABLE_UNLOCK_ALL_MODES, value, false);
        }
    }

    public static bool ShowUnreleasedTroopsAndKingdoms
    {
        get
        {
            return PlatformIndependent.SaveDataManager.Inst.GetUserBool(SAVE_VARIABLE_UNLOCK_KINGDOMS_TROOPS, false);
        }

        set
        {
            PlatformIndependent.SaveDataManager.Inst.SetUserBool(SAVE_VARIABLE_UNLOCK_KINGDOMS_TROOPS, value, false);
        }
    }

    public static bool ShowTroopBonusesButton
    {
        get
        {
            return PlatformIndependent.SaveDataManager.Inst.GetUserBool(SAVE_VARIABLE_TROOP_BONUSES_BUTTON, false);
        }

        set
        {
            PlatformIndependent.SaveDataManager.Inst.SetUserBool(SAVE_VARIABLE_TROOP_BONUSES_BUTTON, value, false);
        }
    }

    public static bool DefaultSettingsSet
    {
        get
        {
            // Guards the first-run defaults in LoadSettings; it reads false on any save that has
            // never run that branch.
            return PlatformIndependent.SaveDataManager.Inst.GetUserBool(SAVE_VARIABLE_HAS_SET_DEFAULT_SETTINGS, false);
        }

        set
        {
            PlatformIndependent.SaveDataManager.Inst.SetUserBool(SAVE_VARIABLE_HAS_SET_DEFAULT_SETTINGS, value, false);
        }
    }

    //=========================================================================

    public IEnumerator InitAsync()
    {
        // Cleared first so anything polling Ready sees false for the whole run, including when
        // InitAsync is started again.
        Ready = false;
        // Polls once per frame until every dependency exists and reports itself initialised.
        // LoadUsers reads the save store and LoadSettings writes into MusicManager, SoundManager
        // and the user manager, so neither can run earlier. There is no timeout here, so a
        // dependency that never initialises keeps this coroutine waiting.
        while (MusicManager.Inst == null || 
            SoundManager.Inst == null || 
            PlatformIndependent.SaveDataManager.Inst == null ||
            !PlatformIndependent.SaveDataManager.Inst.Initialised ||
            PlatformIndependent.UserManager.Inst == null || 
            !PlatformIndependent.UserManager.Inst.IsInitialised)
        {
            yield return null;
        }

        // Accounts are loaded before the cloud comparison because CheckCloudSaveAsync compares the
        // cloud account with UserList.
        LoadUsers();

        if (!CheckedCloudSave)
        {
            // Set before the check runs, so the waited-on first-time branch happens only once per
            // save even if that check is abandoned part way.
            CheckedCloudSave = true;
            // Waits for the whole first-time check, so any overwrite with cloud data is done
            // before LoadSettings reads the settings.
            yield return CheckCloudSave();
        }
        else
        {
            // Later starts launch the check without waiting and pass restartGame, so LoadSettings
            // runs at once; if the player later picks the cloud account, that path reloads the
            // main scene instead of continuing.
            CheckCloudSave(true);
        }

        // Runs only after the cloud decision on the first-time path, and before it on later
        // starts.
        LoadSettings();
        
        Ready = true;
    }

    //=========================================================================

    public void LoadSettings()
    {
        // First-run block. The flag is set before any of the work, so the block runs at most once
        // per save even if a later step fails.
        if (!DefaultSettingsSet)
        {
            DefaultSettingsSet = true;
            int detectedDeviceLevel = HelperFunctions.DetectedDeviceLevel();
            // Device level below 95 gets blur 0 and 95 or above gets 1; for example 94 gives 0 and
            // 120 gives 1.
            if (detectedDeviceLevel < 95)
            {
                BlurQuality = 0;
            }
            else
            {
                BlurQuality = 1;
            }

            // Runs one second later, after the rest of LoadSettings has already applied the stored
            // values, so the quality level and water flag are set after startup has copied
            // everything else.
            HelperFunctions.DoActionAfterDelay(() =>
            {
                int recommendedQualityLevel = HelperFunctions.GetRecommendedGraphicsQualityLevel();
                // Clamped to 0..2, so a recommendation of 5 becomes 2 and -1 becomes 0.
                recommendedQualityLevel = Mathf.Clamp(recommendedQualityLevel, 0, 2);

                int totalQualityLevels = HelperFunctions.GetTotalGraphicsQualityLevels();

                // With 3 total levels the threshold is 1.5, so a recommended level of 2 turns
                // reflective water on and 1 leaves it off; with 4 levels the threshold is 2, so
                // level 2 qualifies.
                WaterQuality = recommendedQualityLevel >=
                               totalQualityLevels * 0.5f; //at least half of the quality settings water will be reflective.
                HelperFunctions.SetQualitySettings(recommendedQualityLevel, inAutoDetect: false);
            }, 1f); //an extra second delay to help make sure everything gets settled before setting these.

        }

        MusicManager.Inst.MaxVolume            = VolumeMusic;
        SoundManager.Inst.MaxVolume            = VolumeSFX;

        GWGameState.Inst.PuzzleHints           = ShowPuzzleHints;
        GWGameState.Inst.ShowManaValues        = ShowManaDetails;
        GWGameState.Inst.HideFacebook          = !Facebook;
        GWGameState.Inst.UseVibration          = VibrationEnabled;
        GWGameState.Inst.ShowWorldMapChatPopups = ChatShowWorldPopups;
        GWGameState.Inst.ShowNewGlobalChatNotificationIcon = ChatShowGlobalChatNotification;
        GWGameState.Inst.ShowNewGuildChatNotificationIcon = ChatShowGuildChatNotification;
        GWGameState.Inst.OnlyShowSystemChatMessages = ChatOnlyDisplaySystemMessages;
        GWGameState.Inst.ChatInactiveFadeAmount = ChatWindowOpacity;
        // Position and size are stored as ints, so these vectors always hold whole numbers.
        GWGameState.Inst.ChatCachedPosition = new Vector2(ChatPositionX, ChatPositionY);
        GWGameState.Inst.ChatCachedSize     = new Vector2(ChatWindowWidth, ChatWindowHeight);
        GWGameState.Inst.ChatFontSize       = ChatFontSize;

        // A static member of GWGameState, set without going through its instance.
        GWGameState.ControllerMapHighlightSensitivity = ControllerMapHighlightSensitivity;

        GWMaster.Inst.SetBlurShaderQuality(BlurQuality, false);

        HelperFunctions.SetPowerSavingSettings(PowerSavingMode);


        // One-time login attempt per save.
        if (!LoginAttempted)
        {
            PlatformIndependent.UserManager userManger = PlatformIndependent.UserManager.Inst;
            // If UserManager.Inst is null the flag stays false, so the attempt is tried again on
            // the next LoadSettings.
            if (userManger != null)
            {
                userManger.OnLogIn(false);
                LoginAttempted = true;
            }
        }

        // Read-modify-write through the store: an unset key reads as 10 and is saved as 11.
        TotalSessions++;
    }


    /// <summary>
    /// Reverse of LoadSettings for the values the player can change in game. It reads MusicManager,
    /// SoundManager and GWGameState without null checks, so it must run only while they exist.
    /// </summary>
    public void SaveSettings()
    {
        VolumeMusic = MusicManager.Inst.MaxVolume;
        VolumeSFX = SoundManager.Inst.MaxVolume;

        ShowPuzzleHints = GWGameState.Inst.PuzzleHints;
        ShowManaDetails = GWGameState.Inst.ShowManaValues;
        // Inverted back from HideFacebook, matching the inversion in LoadSettings.
        Facebook = !GWGameState.Inst.HideFacebook;
        VibrationEnabled = GWGameState.Inst.UseVibration;

        ChatShowWorldPopups = GWGameState.Inst.ShowWorldMapChatPopups;
        ChatShowGlobalChatNotification = GWGameState.Inst.ShowNewGlobalChatNotificationIcon;
        ChatShowGuildChatNotification = GWGameState.Inst.ShowNewGuildChatNotificationIcon;

        ChatOnlyDisplaySystemMessages = GWGameState.Inst.OnlyShowSystemChatMessages;
        ChatWindowOpacity = GWGameState.Inst.ChatInactiveFadeAmount;
        // The casts truncate toward zero: a position of 12.7 is saved as 12 and -3.9 as -3.
        ChatPositionX = (int)GWGameState.Inst.ChatCachedPosition.x;
        ChatPositionY = (int)GWGameState.Inst.ChatCachedPosition.y;
        ChatWindowWidth = (int)GWGameState.Inst.ChatCachedSize.x;
        ChatWindowHeight = (int)GWGameState.Inst.ChatCachedSize.y;
        ChatFontSize = GWGameState.Inst.ChatFontSize;
        AspectRatio = GWGameState.Inst.AspectRatio;
        // Passes through the setter's clamp, so the stored sensitivity can differ from the live
        // GWGameState value.
        ControllerMapHighlightSensitivity = GWGameState.ControllerMapHighlightSensitivity;

        // Raised after every key is written, so listeners read the updated values.
        OnSettingsChanged();
    }

    //=========================================================================

    public void LoadUsers()
    {
        string usersStr = LocalUsersJson;

        // Missing JSON and a failed parse both end with a fresh empty LocalUserList, so UserList
        // is never null after this block.
        if (!string.IsNullOrEmpty(usersStr))
        {
            try
            {
                UserList = GWJson.DeserializeObject<LocalUserList>(usersStr);
            }
            catch (Exception ex)
            {
                // Reports the parse failure and discards the stored list in memory; the unreadable
                // JSON stays in the store until SaveUsers writes over it.
                Port.GoWUtilities.SendError("Error Deserializing UserList! Error Message = " + ex.Message, ex.StackTrace, "report_error");
                UserList = new LocalUserList();
            }
        }
        else
        {
            UserList = new LocalUserList();
        }

        // With no valid account, tries to import previously saved user data for the configured
        // default environment.
        if (!UserList.HasValidUser())
        {
            // Makes sure the inner list exists before the Add below.
            if (UserList.UserList == null)
            {
                UserList.UserList = new List<LocalUser>();
            }

            GoWApplication.eEnvironment defaultEnvironment = GoWConfig.Inst.Data.DefaultNewUserEnvironment;
            PCMobSavedUserData savedUser = PCMobSavedUserData.GetPCMobSavedUserData(defaultEnvironment);
            // Null means nothing to import, and the list stays as it is.
            if (savedUser != null)
            {
                // The imported entry becomes the main account, tagged with the default environment
                // it was looked up for.
                LocalUser newSaveUser = new LocalUser();
                newSaveUser.Username = savedUser.username;
                newSaveUser.Password = savedUser.password;
                newSaveUser.Main = true;
                newSaveUser.Environment = defaultEnvironment;

                // Numeric flags in the imported data count as on when greater than zero, so 0 maps
                // to false and 1 or 2 map to true.
                Fullscreen          = savedUser.fullScreen>0;
                VolumeSFX           = savedUser.sound;
                VolumeMusic         = savedUser.music;
                Facebook            = savedUser.facebook > 0;
                GooglePlay          = savedUser.googleplay > 0;


                ShowManaDetails     = savedUser.detailedInfoMode > 0;
                GooglePlus          = savedUser.googleplus > 0;
                ShowPuzzleHints     = savedUser.hint > 0;
                Rated               = savedUser.rated > 0;

                // Only slow mode changes the speed; otherwise the stored or default speed is left
                // alone.
                if (savedUser.slowMode > 0)
                {
                    AnimationSpeed = 0.5f;
                }

                // Added in memory only; it reaches the store when SaveUsers next serializes
                // UserList.
                UserList.UserList.Add(newSaveUser);
            }
        }
    }

    /// <summary>
    /// Records the logged-in account as the main one and writes the whole list to LocalUsersJson.
    /// UserList must already have been filled by LoadUsers.
    /// </summary>
    public void SaveUsers()
    {
        var UserCredentials = GWGameState.Inst.UserCredentials;
        var gameData = GWGameState.Inst.UserData;
        // Without credentials or game data the list is left unchanged but still written back
        // below.
        if (UserCredentials != null && gameData != null)
        {
            // A match needs the same username, password and current environment, so the same name
            // in another environment becomes a separate entry.
            var match = UserList.UserList.Find(el => el.Username == UserCredentials.username && 
                el.Password == UserCredentials.password && 
                el.Environment == GoWApplication.EnvironmentID);

            // A new entry is added for an account seen for the first time.
            if (match == null)
            {
                match = new LocalUser();
                match.Environment = GoWApplication.EnvironmentID;
                match.HeroName = gameData.Name;
                match.Username = UserCredentials.username;
                match.Password = UserCredentials.password;
                UserList.UserList.Add(match);
            }

            match.Main = true;
            // The hero name is refreshed on every save so a renamed hero is recorded on the
            // existing entry.
            match.HeroName = gameData.Name;


            // Exactly one entry ends up Main because the comparison is by reference: with [A main,
            // B] and match B, A becomes false and B true, and another entry with equal fields but
            // not the found instance also becomes false.
            for (int i = 0, imax = UserList.UserList.Count; i < imax; i++)
            {
                UserList.UserList[i].Main = (UserList.UserList[i] == match);
            }
        }

        string jsonStr = GWJson.SerializeObject(UserList, false);
        LocalUsersJson = jsonStr; //Cross-Platform way to save value
    }

    //=========================================================================

    public Coroutine CheckCloudSave(bool restartGame = false)
    {
        // The coroutine runs on GWMaster rather than on this component, so its lifetime follows
        // that object; the returned Coroutine lets InitAsync yield on it.
        return GWMaster.Inst.StartCoroutine(CheckCloudSaveAsync(restartGame));
    }

    /// <summary>
    /// Decides whether the downloaded cloud save should replace local data. It waits for the save
    /// manager's cloud status, quits quietly when there is no usable cloud account or it equals the
    /// local one, otherwise asks the player which account to keep and overwrites when the cloud one
    /// is picked. restartGame selects the path that reloads the main scene.
    /// </summary>
    public IEnumerator CheckCloudSaveAsync(bool restartGame)
    {
        while (PlatformIndependent.SaveDataManager.Inst == null)
        {
            yield return null;
        }

        // Countdown in seconds, reduced by each frame's deltaTime while the status stays Pending.
        float timeOutDuration = URLRequestManager.DURATION_BEFORE_TIMEOUT;
        while (PlatformIndependent.SaveDataManager.Inst.DoesCloudCodeRequireAttention ==
               PlatformIndependent.SaveDataManager.CloudDataStatus.Pending)
        {
            yield return null;
            timeOutDuration -= Time.deltaTime;
            if (timeOutDuration <= 0f)
            {
                //out of time.
                if (restartGame)//if we are restarting the game, dont bother asking, just bring back the dialog after a few more seconds
                {
                    // On the restart path no dialog is shown: the whole check is scheduled again
                    // after one more timeout period and this run ends.
                    HelperFunctions.DoActionAfterDelay(() => CheckCloudSave(restartGame), URLRequestManager.DURATION_BEFORE_TIMEOUT);
                    yield break;
                }
                // Starts true, so if the dialog finishes without calling back, the check ends.
                bool breakOut = true;
                yield return MessageDialog.ShowMessage("[CLOUD_SAVE]", "[CLOUD_SAVE_TIMEOUT]", "[RETRY]", "[CONTINUE]", results =>
                {
                    // A result of 1 ends the check; any other result resets the countdown below
                    // and keeps waiting.
                    breakOut = results == 1;
                });
                if (breakOut)
                {
                    yield break;
                }
                else
                {
                    timeOutDuration = URLRequestManager.DURATION_BEFORE_TIMEOUT;
                }
            }
        }

        // Only RequiresAttention goes on to compare accounts; any other settled status ends the
        // check.
        if (PlatformIndependent.SaveDataManager.Inst.DoesCloudCodeRequireAttention !=
            PlatformIndependent.SaveDataManager.CloudDataStatus.RequiresAttention)
        {
            yield break;
        }

        // Each missing piece ends the check: no downloaded data, no user-list key, or a value that
        // is not a non-empty string, since the as cast yields null for other types.
        var downloadedCloudSaveData = PlatformIndependent.SaveDataManager.Inst.DownloadedCloudSaveData;
        if (downloadedCloudSaveData == null)
        {
            yield break;
        }

        if (!downloadedCloudSaveData.ContainsKey(SAVE_VARIABLE_USER_LIST))
        {
            yield break;
        }

        LocalUserList cloudUsers = null;
        string cloudUserJson = downloadedCloudSaveData[SAVE_VARIABLE_USER_LIST] as string;
        if (string.IsNullOrEmpty(cloudUserJson))
        {
            yield break;
        }

        try
        {
            cloudUsers = GWJson.DeserializeObject<LocalUserList>(cloudUserJson);
        }
        catch (Exception ex)
        {
            // The failure is reported and cloudUsers stays null, so the next check ends the
            // coroutine.
            Port.GoWUtilities.SendError("GWLocalSave::CheckCloudSaveAsync - Error Deserializing Cloud UserList! Error Message = " + ex.Message,ex.StackTrace, "report_error");
        }

        if (cloudUsers == null || !cloudUsers.HasValidUser())
        {
            yield break;
        }

        // The local user is looked up only when UserList exists, so a missing list counts like a
        // blank local account below.
        LocalUser cloudLocalUser = cloudUsers.GetLocalUser();
        LocalUser currentLocalUser = null;
        if (UserList != null)
        {
            currentLocalUser = UserList.GetLocalUser();
        }

        bool isDifferent = false;
        bool promptUser = false;
        // Three outcomes: no or blank local user asks the player, an equal user ends the check,
        // and a different user asks the player; every path that reaches the dialog has both flags
        // true.
        if (currentLocalUser == null || currentLocalUser.IsBlankLocal())
        {
            isDifferent = true;
            promptUser = true;
        }
        else if (currentLocalUser.Equals(cloudLocalUser))
        {
            yield break;
        }
        else
        {
            //there is both a local user and a cloud user and they are different
            isDifferent = true;
            promptUser = true;
        }

        if (promptUser && isDifferent)
        {
            // The local button shows the [NEW_ACCOUNT] token when there is no local hero name.
            string localUserName = "[NEW_ACCOUNT]";
            if (currentLocalUser != null && !string.IsNullOrEmpty(currentLocalUser.HeroName))
            {
                localUserName = currentLocalUser.HeroName;
            }
            string cloudUserName = cloudLocalUser.HeroName;
            // Both names go through LocalizationMgr.GetText before being placed into the
            // [CLOUD_SAVE_USER_FOUND] message.
            string chatMessage = LocalizationMgr.GetText("[CLOUD_SAVE_USER_FOUND]",
                LocalizationMgr.GetText(localUserName), LocalizationMgr.GetText(cloudUserName));
            bool accountChosen = false;
            // The dialog repeats until it returns 0 or 1; any other result shows it again.
            while (!accountChosen)
            {
                yield return MessageDialog.ShowMessage("[CHOOSE_ACCOUNT]", chatMessage, localUserName, cloudUserName,
                    results =>
                    {
                        // 0 keeps the local account by clearing isDifferent, so no overwrite
                        // happens; 1 keeps it set and the cloud data is applied below.
                        if (results == 0)
                        {
                            //Use the local account.
                            isDifferent = false;
                            accountChosen = true;
                        }
                        else if (results == 1)
                        {
                            //use the cloud account
                            isDifferent = true;
                            accountChosen = true;
                        }
                    });
            }
        }

        // Reached with isDifferent true only when the player chose the cloud account.
        if (isDifferent)
        {
            //overwrite local data with cloud data
            if (restartGame)
            {
                // On the restart path the player sees a timed notice of up to 15 seconds first,
                // then the store is overwritten, one frame passes and the main scene reloads so
                // startup runs again on the cloud data.
                yield return MessageDialog.ShowTimedMessage("[CLOUD_SAVE]", "[CLOUD_SAVE_OVERWRITE_SUCCESS]", 15f, "[OK]");
                PlatformIndependent.SaveDataManager.Inst.OverwriteSaveDataWithCloudData();
                yield return null;
                yield return HelperFunctions.ReloadMainSceneSafe();
            }
            else
            {
                // On the first-time path the overwrite happens and one frame passes, then control
                // returns to InitAsync, which continues to LoadSettings.
                PlatformIndependent.SaveDataManager.Inst.OverwriteSaveDataWithCloudData();
                yield return null;
            }

        }

        yield break;
    }
}
