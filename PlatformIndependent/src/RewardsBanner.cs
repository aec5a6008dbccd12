/*
 * Builds a vertical column of reward icons for one banner and sets its title, progress bar,
 * heading sprite and colours. Initialise turns each reward with a positive amount into an icon
 * cloned from RewardIconPrefab, then adds an optional special reward the same way. Every creation
 * path goes through CreateIcon and then SetUpRewardIconTransform, which parents the icon under
 * RewardsParent and stacks it by its running index. The created icons are collected in
 * RewardIcons. SetParentScrollView later walks that list to hook each icon into a drag scroll
 * view, so it has to be called after Initialise.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RewardsBanner : GWMenuChild
{
    /// <summary>
    /// Filled by Initialise and stays null until an Initialise call gets past the empty-rewards
    /// check, which is why SetParentScrollView guards against null.
    /// </summary>
    public List<RewardsIcon> RewardIcons { get; private set; }

    public Transform RewardsParent;

    public GameObject RewardIconPrefab;

    public UILabel Title;

    public UISprite BannerSprite;

    public UISprite ProgressSprite;

    public UISprite HeadingSprite;

    public UISprite TabColour;

    public UITexture BannerTexture;

    public GWSizer Sizer;

    public Color BannerNotDoneColor;
    public Color BannerDoneColor;

    public Color[] BannerRankColors;

    /// <summary>
    /// Gap added between stacked icons, in the same local units as the icon height.
    /// </summary>
    public float ItemSpacing = 10;

    public void Awake()
    {
    }

    /// <summary>
    /// Null or empty rewards only log an error and leave the banner untouched. RewardIcons is
    /// created once and kept, so icons made here are added after any already in the list, while the
    /// stacking index starts again at 0 for this call.
    /// </summary>
    public void Initialise(string bannerHeading, List<RewardIconData> rewards, int[] order, bool rewardsClaimed, float normalisedFillValue, GWGetPvPDataLoader.SpecialReward special = null, string headingSpriteName = "", string troopName = "")
    {
        if (rewards == null || rewards.Count == 0)
        {
            Debug.LogError("No rewards!");
            return;
        }

        Title.text = bannerHeading;

        if(RewardIcons == null)
        {
            RewardIcons = new List<RewardsIcon>();
        }

        // Counts only icons that were actually created, so a skipped reward leaves no gap: with
        // amounts 5, 0 and 3, the two icons get indices 0 and 1.
        int orderOffset = 0;

        for (int i = 0; i < rewards.Count; ++i)
        {
            if (rewards[i].amount <= 0)
            {
                continue;
            }

            RewardsIcon rewardIcon = CreateRewardsIconWithTexture(rewards[i], rewardsClaimed, orderOffset);

            if (rewardIcon)
            {
                RewardIcons.Add(rewardIcon);
                orderOffset++;
            }
        }

        // The special reward always sits below the regular ones because it uses the index reached
        // after the loop.
        if (special != null)
        {
            RewardsIcon specialRewardIcon = CreateSpecialRewardIcon(special, rewardsClaimed, orderOffset);

            if (specialRewardIcon)
            {
                RewardIcons.Add(specialRewardIcon);
                orderOffset++;
            }
        }

        // The fill is hidden at zero or below, and its width scales the banner width: a 400 wide
        // banner at 0.25 gives a 100 wide fill. Values above 1 are not clamped here.
        ProgressSprite.enabled = normalisedFillValue > 0;
        ProgressSprite.width = Mathf.RoundToInt(BannerSprite.width * normalisedFillValue);

        // A non-empty heading sprite name shows the heading and moves the title's parent to x 0;
        // with none, the parent takes the title's own local x instead.
        bool hasHeading = headingSpriteName != string.Empty;
        HeadingSprite.gameObject.SetActive(hasHeading);
        Vector3 pos = Title.transform.parent.localPosition;
        if (hasHeading)
        {
            HeadingSprite.spriteName = headingSpriteName;
            pos.x = 0;
        }
        else
        {
            pos.x = Title.transform.localPosition.x;
        }
        Title.transform.parent.localPosition = pos;

        // Recompute the sizer after the icons and heading have changed the layout.
        Sizer.ForceRefresh();
    }

    /// <summary>
    /// on picks the done or not-done banner colour. A rank outside BannerRankColors falls back to
    /// its first colour, e.g. rank -1, or rank 5 with three colours.
    /// </summary>
    public void SetBannerRank(bool on, int rank)
    {
        BannerSprite.color = on ? BannerDoneColor : BannerNotDoneColor;

        if (rank >= 0 && rank < BannerRankColors.Length)
        {
            TabColour.color = BannerRankColors[rank];
        }
        else
        {
            TabColour.color = BannerRankColors[0];
        }
    }

    /// <summary>
    /// Loads a fixed troop's texture into BannerTexture, waits for the load, then fits the texture
    /// centred in the widget.
    /// </summary>
    IEnumerator LoadTierTroopImage()
    {
        GWTroopData troop = GWGameState.Inst.WorldData.GetTroop(6080);

        string troopImageName = HelperFunctions.GetTroopTextureFilePath(troop.FileBase);

        yield return BannerTexture.SetTextureName(troopImageName, troop.FileBase);

        // Resize to fit widget
        BannerTexture.FitInWidget(troopImageName, troop.FileBase, 
            GWTextureManager_UITextureExtensions.HorizontalAnchor.Center, 
            GWTextureManager_UITextureExtensions.VerticalAnchor.Center);
    }

    /// <summary>
    /// Does nothing before the first successful Initialise, and icons added later are not hooked up
    /// unless this is called again.
    /// </summary>
    public void SetParentScrollView(UIDragScrollView parentScrollView)
    {
        if(RewardIcons == null)
        {
            return;
        }

        for (int i = 0; i < RewardIcons.Count; i++)
        {
            RewardIcons[i].ScrollParentComponent.ParentDragScrollView = parentScrollView;
        }
    }

    private RewardsIcon CreateTroopRewardIcon(string iconSpriteName, int amount, bool rewardsClaimed, int orderOffset, string troopName)
    {
        // Two-line label with the troop name above the localised amount; the claimed flag also
        // controls the controller icon.
        return CreateRewardsIcon(iconSpriteName, string.Format("{0}\n{1}", troopName, "x" + amount.LocalizeInt()), rewardsClaimed, orderOffset, 0, rewardsClaimed);
    }

    private RewardsIcon CreateRewardsIcon(string iconSpriteName, int amount, bool rewardsClaimed, int orderOffset)
    {
        return CreateRewardsIcon(iconSpriteName, "x" + amount.LocalizeInt(), rewardsClaimed, orderOffset);
    }

    /// <summary>
    /// Sprite-based path. maxLineCount defaults to one line, so multi-line labels must pass a
    /// larger value. Returns a value that tests false when the prefab lacks a RewardsIcon.
    /// </summary>
    private RewardsIcon CreateRewardsIcon(string iconSpriteName, string rewardLabel, bool rewardsClaimed, int orderOffset, int maxLineCount = 1, bool showControllerIcon = false)
    {
        RewardsIcon rewardsIcon = CreateIcon();

        if (rewardsIcon)
        {
            rewardsIcon.Init(rewardLabel, iconSpriteName, rewardsClaimed, showControllerIcon);
            rewardsIcon.rewardLabel.maxLineCount = maxLineCount;
            SetUpRewardIconTransform(rewardsIcon.transform, rewardsIcon.Height, orderOffset);
        }

        return rewardsIcon;
    }

    private RewardsIcon CreateRewardsIconWithTexture(RewardIconData data, bool rewardsClaimed, int orderOffset)
    {
        RewardsIcon rewardsIcon = CreateIcon();

        if (rewardsIcon)
        {
            rewardsIcon.InitTexture(data, rewardsClaimed);
            SetUpRewardIconTransform(rewardsIcon.transform, rewardsIcon.Height, orderOffset);
        }

        return rewardsIcon;
    }

    private RewardsIcon CreateRewardsIconWithTexture(string iconTextureFilePath, string rewardLabel, bool rewardsClaimed, int orderOffset)
    {
        RewardsIcon rewardsIcon = CreateIcon();

        if (rewardsIcon)
        {
            rewardsIcon.InitTexture(rewardLabel, iconTextureFilePath, rewardsClaimed);
            SetUpRewardIconTransform(rewardsIcon.transform, rewardsIcon.Height, orderOffset);
        }

        return rewardsIcon;
    }

    /// <summary>
    /// Variant that picks one named entry out of an atlas texture; CreateSpecialRewardIcon uses it
    /// for troop shields and runes.
    /// </summary>
    private RewardsIcon CreateRewardsIconWithTexture(string iconTextureFilePath, string iconNameInAtlas, 
        string rewardLabel, bool rewardsClaimed, int orderOffset)
    {
        RewardsIcon rewardsIcon = CreateIcon();
        if (rewardsIcon)
        {
            rewardsIcon.InitTexture(rewardLabel, iconTextureFilePath, iconNameInAtlas, rewardsClaimed);
            SetUpRewardIconTransform(rewardsIcon.transform, rewardsIcon.Height, orderOffset);
        }

        return rewardsIcon;
    }

    /// <summary>
    /// Clones the prefab. If the clone has no RewardsIcon, the clone is destroyed and the returned
    /// value tests false, which every caller checks before using it.
    /// </summary>
    private RewardsIcon CreateIcon()
    {
        GameObject rewardIcon = Instantiate(RewardIconPrefab) as GameObject;
        RewardsIcon rewardsIcon = rewardIcon.GetComponent<RewardsIcon>();

        // RewardsIcons MUST need this component
        if (!rewardsIcon)
        {
            Debug.LogError("Created Reward Icon had no RewardsIcon component");
            Destroy(rewardIcon);
        }

        return rewardsIcon;
    }

    /// <summary>
    /// Stacks icons downward at y = -offset * (height + spacing), so with height 80, spacing 10 and
    /// offset 2 the icon sits at y -180. Scale is reset because reparenting keeps the world scale.
    /// </summary>
    private void SetUpRewardIconTransform(Transform rewardIconTransform, float iconHeight, int orderOffset)
    {
        rewardIconTransform.SetParent(RewardsParent);
        rewardIconTransform.localPosition = new Vector3(0, -((iconHeight * orderOffset) + (ItemSpacing * orderOffset)));
        rewardIconTransform.localScale = Vector3.one;
    }

    private RewardsIcon CreateSpecialRewardIcon(GWGetPvPDataLoader.SpecialReward special, bool claimed, int orderOffset)
    {
        string spriteName = string.Empty;
        // The default label is the localised amount; the troop case replaces it with the troop
        // name.
        string name = "x" + special.Amount.LocalizeInt();
        string ShieldAtlasFileName = string.Empty;

        switch (special.Type)
        {
            case "Troop":
                GWTroopData troopdata = GWTroopDataMgr.Inst.GetTroopData(special.Id);
                // Missing troop data leaves the name and sprite empty instead of failing; the
                // shield comes from the troop's first kingdom.
                KingdomData kingdomdata = troopdata != null ? troopdata.GetKingdom(0) : null;
                name = (troopdata != null) ? troopdata.Name : string.Empty;
                spriteName = kingdomdata != null ? kingdomdata.FileBase : string.Empty;

                ShieldAtlasFileName = string.Format("Graphics/{0}/TroopCardShields.png", GWAssetManager.ASSETS_QUALITY);

                return CreateRewardsIconWithTexture(ShieldAtlasFileName, spriteName, name, claimed, orderOffset);

            case "Rune":
                // Zero-padded to two digits, e.g. Id 5 gives Rune05.
                string runeFormat = "Rune{0:D2}";
                spriteName = string.Format(runeFormat, special.Id);
                ShieldAtlasFileName = string.Format("Graphics/{0}/Runes.png", GWAssetManager.ASSETS_QUALITY);
                return CreateRewardsIconWithTexture(ShieldAtlasFileName, spriteName, name, claimed, orderOffset);

            case "Weapon":
                Weapon weapon = GWGameState.Inst.WorldData.GetWeapon(special.Id);
                ShieldAtlasFileName = string.Format("Graphics/{0}/Spells/Cards/{1}.png",
                    GWAssetManager.ASSETS_QUALITY, weapon.SpellId);

                // Uses a whole-file texture with no atlas entry, and the label stays the amount.
                return CreateRewardsIconWithTexture(ShieldAtlasFileName, name, claimed, orderOffset);

            // Key and unhandled types fall through to a sprite icon after the switch; an unhandled
            // type gets an empty sprite name.
            case "Key":
                spriteName = string.Format("rwd_key{0}_new", special.Id);
                break;

            default:
                Debug.Log(string.Format("CreateRewardsDictionary: Type {0} not handled", special.Type));
                break;
        }

        return CreateRewardsIcon(spriteName, name, claimed, orderOffset);
    }
}
