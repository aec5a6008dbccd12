/*
 * Holds the settings for one choice button: its texts, currency cost, click callback, kingdom,
 * tutorials and help entries, plus the art it loads from asset bundles. Each art link pairs a file
 * name with a file base and is built on first read from the matching string properties. When
 * unset, those strings fall back to the Kingdom's FileBase or to a map location sheet under the
 * current asset quality folder. A subclass adds a clan orb type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.Purchasing;

[SerializeField]
public class ChoiceButtonInfo
{
    /// <summary>Expiry time in unixTimestamp, relative to UTC. Use -1 for non-expiring.</summary>
    public long ExpiresTime = -1;
    public int Width = -1;
    public ChoiceButtonType Type;
    public string Heading;
    public string Description;
    public string ButtonText;
    public List<GWButtonCurrency.RewardCost> CurrencyCost;
    public string DisabledMessage;
    public bool Disabled;
    public Action OnClickCallback;
    public KingdomData Kingdom;
    public float BackgroundOffset;
    public Rect MinigameButtonUVRect;

    public TutorialInfo[] TutorialInfoArray;

    public GWMenu ParentMenu { get; set; }

    protected AssetBundleLink _backgroundImage;
    /// <summary>
    /// Built once from BackgroundFileName and BackgroundFileBase on first read and then cached.
    /// Changing those strings afterwards has no effect unless the link is reassigned or set to
    /// null.
    /// </summary>
    public AssetBundleLink BackgroundImage
    {
        get
        {
            if (_backgroundImage == null)
            {
                _backgroundImage = new AssetBundleLink(BackgroundFileName, BackgroundFileBase);
            }
            return _backgroundImage;
        }
        set { _backgroundImage = value; }
    }

    protected AssetBundleLink _shieldIcon;
    public AssetBundleLink ShieldIcon
    {
        get
        {
            if (_shieldIcon == null)
            {
                _shieldIcon = new AssetBundleLink(ShieldIconFileName, ShieldIconFileBase);
            }
            return _shieldIcon;
        }
        set { _shieldIcon = value; }
    }

    protected AssetBundleLink _subShieldIcon;
    /// <summary>
    /// Unlike the other links, this stays null until both sub-icon strings are non-empty, and it
    /// has no kingdom fallback.
    /// </summary>
    public AssetBundleLink SubShieldIcon
    {
        get
        {
            if (_subShieldIcon == null && !string.IsNullOrEmpty(ShieldSubIconFileName) && !string.IsNullOrEmpty(ShieldSubIconFileBase))
            {
                _subShieldIcon = new AssetBundleLink(ShieldSubIconFileName, ShieldSubIconFileBase);
            }
            return _subShieldIcon;
        }
        set { _subShieldIcon = value; }
    }

    protected string _backgroundFileBase;
    /// <summary>
    /// Falls back to the Kingdom's FileBase, or to empty without a kingdom. Because an empty result
    /// still counts as unset, the fallback is re-evaluated on each read until a kingdom or a value
    /// is present.
    /// </summary>
    public string BackgroundFileBase
    {
        get
        {
            if (string.IsNullOrEmpty(_backgroundFileBase))
            {
                _backgroundFileBase = Kingdom != null ? Kingdom.FileBase : string.Empty;
            }
            return _backgroundFileBase;
        }
        set { _backgroundFileBase = value; }
    }

    protected string _backgroundFileName;
    /// <summary>
    /// When unset, this is derived from Kingdom.FileBase through HelperFunctions, so a Kingdom is
    /// needed before the first read unless a name was assigned.
    /// </summary>
    public string BackgroundFileName
    {
        get
        {
            if (string.IsNullOrEmpty(_backgroundFileName))
            {
                _backgroundFileName = HelperFunctions.GetBackgroundTextureFilePath(Kingdom.FileBase);
            }
            return _backgroundFileName;
        }
        set { _backgroundFileName = value; }
    }

    protected string _shieldIconFileBase;
    public string ShieldIconFileBase
    {
        get
        {
            if (string.IsNullOrEmpty(_shieldIconFileBase))
            {
                _shieldIconFileBase = Kingdom != null ? Kingdom.FileBase : string.Empty;
            }
            return _shieldIconFileBase;
        }
        set { _shieldIconFileBase = value; }
    }

    protected string _shieldIconFileName;
    /// <summary>
    /// Defaults to the MapLocations sheet under the current asset quality folder.
    /// </summary>
    public string ShieldIconFileName
    {
        get
        {
            if (string.IsNullOrEmpty(_shieldIconFileName))
            {
                _shieldIconFileName = string.Format("Graphics/{0}/MapLocations.png", GWAssetManager.ASSETS_QUALITY);
            }
            return _shieldIconFileName;
        }
        set { _shieldIconFileName = value; }
    }

    public string ShieldSubIconFileBase;

    public string ShieldSubIconFileName;

    /// <summary>
    /// Starts as an empty array rather than null.
    /// </summary>
    public BaseChoiceHelpData[] HelpData = new BaseChoiceHelpData[0];

    public class TutorialInfo
    {
        public delegate bool CanShowCondition();
        public TutorialMenu.HorizontalAlignments HorizontalAlignment = TutorialMenu.HorizontalAlignments.Automatic;
        public TutorialMenu.VerticalAlignments VerticalAlignment = TutorialMenu.VerticalAlignments.Automatic;
        public TutorialMenu.TutorialStep TutorialStep;
        public TutorialTarget Target;
        public Vector2 TargetOffset = Vector2.zero;
        public bool ShowArrow;
        public GameController.Buttons[] TutorialDismissButtons;
        /// <summary>
        /// Defaults to always allowing the tutorial.
        /// </summary>
        public TutorialInfo.CanShowCondition CanShowTutorial = () => true;
        public System.Action onTutorialClose;
       

        /// <summary>
        /// If this tutorial relates to the button itself (the button is the focus) or the Help template item hanging off this Sceptre (ie Sceptre Help)
        /// </summary>
        public enum TutorialTarget
        {
            Button
            , Help
            , Count
        }
    }

    public enum ChoiceButtonType
    {
        Base
        , Challenge
        , Count
    }

    /// <summary>
    /// Pairs an asset file name with the base it is loaded from; the properties above create these
    /// lazily.
    /// </summary>
    public class AssetBundleLink
    {
        public string FileName;
        public string FileBase;

        public AssetBundleLink(string fileName, string fileBase)
        {
            FileName = fileName;
            FileBase = fileBase;
        }
    }
}

/// <summary>
/// Choice button data that also carries a clan orb type.
/// </summary>
public class ClanOrbChoiceButtonInfo : ChoiceButtonInfo
{
    public OrbType ClanOrbType;

    public ClanOrbChoiceButtonInfo() : base() { }
}
