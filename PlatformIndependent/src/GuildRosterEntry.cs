/*
 * Displays one guild roster row: a member's level, name, rank title, weekly and total gold, seal
 * and trophy contributions, a purchase badge, a marker for the local player, and pet and class
 * icons. PopulateMemberData stores the member and guild, copies the guild's weekly requirements as
 * targets, fills the labels, then starts the image loads. RefreshMemberData can be called again
 * later to redraw the labels from the stored member. Weekly values below their target turn red,
 * and IsBusy makes the row swallow controller input while its options menu is being pushed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GuildRosterEntry : GWButtonDraggable
{
    public UILabel PlayerLevel = null;
    public UILabel PlayerName = null;
    public UILabel RankName = null;
    public UILabel GoldContributedWeek = null;
    public UILabel GoldContributedTotal = null;
    public UILabel SealsContributedWeek = null;
    public UILabel SealsContributedTotal = null;
    public UILabel TrophiesContributedWeek = null;
    public UILabel TrophiesContributedTotal = null;

    public GameObject ThisPlayerSprite = null;
    public UISprite GuildPurchaseIcon = null;
    public UITexture PetTexture;
    public UITexture ClassTexture;
    public UISprite NoPet;
    public UISprite NoClass;
    public UISprite InactiveIcon = null;

    public GuildRosterEntryOptions RosterOptions;

    public ProfileHonorGuildMenu ProfileRosterOptions;

    [HideInInspector]
    public GuildMenuTabRoster ParentRoster;

    const string BKG_SPRITE_NAME = "rank_frame";
    const string BKG_SPRITE_NAME_ME = "rank_frame_me";

    /// <summary>
    /// Grey marks members not recently active and gold marks active ones; RefreshMemberData applies
    /// one of them to the name.
    /// </summary>
    private Color InactiveMemberNameColor = new Color32(138, 138, 138, 255); 
    private Color ActiveMemberNameColor = new Color32(249, 197, 75, 255);

    /// <summary>
    /// True for the whole run of PushOptionsMenuCoroutine, during which OnControllerEvent swallows
    /// input.
    /// </summary>
    bool IsBusy;

    /// <summary>
    /// Weekly requirement targets copied from the guild on populate; they stay 0 if guildData is
    /// null, so every weekly value then counts as met.
    /// </summary>
    int TargetGoldContributed;
    int TargetSealsContributed;
    int TargetTrophiesContributed;

    public UserGuildResponseUsers GuildUserData { get; private set; }
    public GuildData GuildData { get; private set; }

    public void PopulateMemberData(UserGuildResponseUsers guildMemberUserData, GuildData guildData)
    {
        GuildUserData = guildMemberUserData;
        GuildData = guildData;
        if (guildData != null)
        {
            TargetGoldContributed = guildData.WeeklyGoldRequirement;
            TargetSealsContributed = guildData.WeeklySealRequirement;
            TargetTrophiesContributed = guildData.WeeklyTrophyRequirement;
        }
        // Labels are filled before the images start loading, and both loaders read the
        // GuildUserData set just above.
        RefreshMemberData();

        LoadPetImage();
        LoadClassImage();
    }

    public void RefreshMemberData()
    {
        // Nothing is drawn until PopulateMemberData has supplied a member.
        if (GuildUserData == null)
        {
            return;
        }

        PlayerLevel.text = GuildUserData.Level.LocalizeInt();
        PlayerName.text = GuildUserData.Name;
        PlayerName.color = GuildUserData.RecentlyActive ? ActiveMemberNameColor : InactiveMemberNameColor;
        InactiveIcon.gameObject.SetActive(!GuildUserData.RecentlyActive);

        // The rank title comes from the game state's GuildData rather than the one given to this
        // row, and uses the member's rank minus one.
        RankName.TextId(GWGameState.Inst.GuildData.GetGuildRankTitleName(GuildUserData.GuildRank - 1, GuildUserData.Gender));

        ColorTextBasedOffOfTarget(GoldContributedWeek, GuildUserData.GuildGoldContributedWeekly, TargetGoldContributed);
        GoldContributedTotal.text = GuildUserData.GuildGoldContributedTotal.LocalizeInt();

        ColorTextBasedOffOfTarget(SealsContributedWeek, GuildUserData.GuildSealsWeekly, TargetSealsContributed);
        SealsContributedTotal.text = GuildUserData.GuildSealsTotal.LocalizeInt();

        ColorTextBasedOffOfTarget(TrophiesContributedWeek, GuildUserData.GuildTrophiesWeekly, TargetTrophiesContributed);
        TrophiesContributedTotal.text = GuildUserData.GuildTrophiesTotal.LocalizeInt();

        // A null purchase counts as none and hides the badge. Values 1, 2 and 3 pick the minor,
        // major and elite sprites; any other positive value logs a warning and leaves the icon
        // enabled with its previous sprite.
        int guildPurchase = GuildUserData.GuildPurchase ?? 0;
        if (GuildPurchaseIcon != null)
        {
            if (guildPurchase > 0)
            {
                GuildPurchaseIcon.enabled = true;
                switch (guildPurchase)
                {
                    case 1:
                        GuildPurchaseIcon.spriteName = "bought_minor"; break;
                    case 2:
                        GuildPurchaseIcon.spriteName = "bought_major"; break;
                    case 3:
                        GuildPurchaseIcon.spriteName = "bought_elite"; break;
                    default:
                        Debug.LogWarning("Not sure what to do with Guild Purchase " + guildPurchase); break;
                }
            }
            else
            {
                GuildPurchaseIcon.enabled = false;
            }
        }

        // Name codes are compared to mark the row that belongs to the local player.
        ThisPlayerSprite.SetActive(GuildUserData.NameCode == GWGameState.Inst.UserData.NameCode);
    }

    protected void ColorTextBasedOffOfTarget(UILabel label, int value, int target)
    {
        label.text = value.LocalizeInt();
        // Meeting the target exactly counts as met: 500 against a target of 500 is white, 499 is
        // red.
        label.color = (value >= target) ? Color.white : Color.red;
    }

    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        // Returns true so the event counts as handled while the options menu push is in progress.
        if(IsBusy)
        {
            return true;
        }
        return base.OnControllerEvent(controllerEvent);

    }

    public void PushOptionsMenu()
    {
        StartCoroutine(PushOptionsMenuCoroutine());
    }

    IEnumerator PushOptionsMenuCoroutine()
    {
        IsBusy = true;

        // IsBusy is cleared only after the coroutine resumes from the yielded push.
        yield return ParentRoster.Menu.MenuSystem.PushMenu(ProfileRosterOptions, null, menuData: new ProfileMenu.IDs(GuildUserData));

        IsBusy = false;
    }

    void LoadClassImage()
    {
        // A class code with no hero class data shows the NoClass placeholder instead of the
        // texture.
        HeroClassData classData = GWGameState.Inst.WorldData.GetHeroClass(GuildUserData.Class);

        if (classData != null)
        {
            GWGameState.Inst.StartCoroutine(IconTextureHelper.SetHeroClassImage(ClassTexture, classData.Code));
            NoClass.gameObject.SetActive(false);
            ClassTexture.gameObject.SetActive(true);
        }
        else
        {
            NoClass.gameObject.SetActive(true);
            ClassTexture.gameObject.SetActive(false);
        }
    }

    protected Coroutine LoadPetImage()
    {
        // Runs on the game state object rather than this row, so deactivating the row does not
        // stop the load.
        return GWGameState.Inst.StartCoroutine(LoadPetImageAsync());
    }

    protected IEnumerator LoadPetImageAsync()
    {
        // The texture stays hidden until loaded; an unknown pet id shows NoPet, clears the texture
        // and ends here.
        PetTexture.gameObject.SetActive(false);
        int petId = 0;
        petId = GuildUserData.EquippedPetId;

        PetData petData = PetDataMgr.Inst.GetPetData(petId);
        if (petData == null)
        {
            NoPet.gameObject.SetActive(true);
            PetTexture.mainTexture = null;
            yield break;
        }
        string fileBase = petData.FileBase;
        string filePath = HelperFunctions.GetPetTextureFilePath(fileBase);

        // Yielding waits for the texture load, and the callback anchors the pet at bottom centre;
        // only after that is the texture shown and the placeholder hidden.
        yield return PetTexture.SetTextureName(filePath, fileBase, maintainAspectRatio: false, fitInWidgetAfterAsyncLoad: true, 
            onTextureLoaded: delegate () 
            {
                PetTexture.FitInWidget(filePath, fileBase, GWTextureManager_UITextureExtensions.HorizontalAnchor.Center, GWTextureManager_UITextureExtensions.VerticalAnchor.Bottom, true);
            });
        PetTexture.gameObject.SetActive(true);
        NoPet.gameObject.SetActive(false);
    }
}
