/*
 * Shows the hero's gold, souls and XP bonuses split by source, with a summed total row below the
 * list. EntryData pairs each source's localization tag with a callback. The callback reads the
 * user data and returns a BonusDataSet, or null when that source has nothing to add. Init builds
 * one list entry per descriptor, plus a separate total entry mounted outside the scrolling list,
 * and then computes every value once. Each Activate recalculates all entries and the total from
 * current user data and scrolls back to the entry that was last selected.
 */
using System.Collections.Generic;
using UnityEngine;

public class HeroMenuTabPanelBonuses : GWHeroMenuTabPanel
{
    #region Member Variables: User Defined Values
    /// <summary>
    /// The button-enabled scrolling list that shows all the bonus entries.
    /// </summary>
    public GWButtonScrollingList ButtonScrollingList;

    /// <summary>
    /// The prefab that's used to represent bonus entries.
    /// </summary>
    public BonusesEntry EntryPrefab;

    /// <summary>
    /// The parent object for the list.
    /// </summary>
    public GWSizer ListParent;

    /// <summary>
    /// The parent object that the total bonuses figure is placed under.
    /// </summary>
    public Transform TotalRowMount;

    public UITexture GoldHeadingIcon;
    public UITexture SoulsHeadingIcon;
    public UITexture XpHeadingIcon;
    #endregion

    #region Member Variables: Runtime
    /// <summary>
    /// Filled in InitializeCollectionElements in the same order as EntryData.
    /// UpdateCollectionElementNumbers walks this list, so nothing is counted before Init has run.
    /// </summary>
    private List<BonusesEntry> BonusEntries = new List<BonusesEntry>(10);
    /// <summary>
    /// A null field inside a returned set is added to the total as 0. A null set is skipped
    /// entirely.
    /// </summary>
    private List<BonusesEntry.BonusesEntryData> EntryData = new List<BonusesEntry.BonusesEntryData>
    {
        new BonusesEntry.BonusesEntryData()
        {
            Name = "[VIP_LEVEL]",
            ValueCallback = (userData) =>
            {
                return new BonusesEntry.BonusDataSet()
                {
                    Gold = userData.VIPBonus.BonusGold,
                    Souls = userData.VIPBonus.BonusSouls,
                    XP = userData.VIPBonus.BonusXP,
                };
            },
        },
        new BonusesEntry.BonusesEntryData()
        {
            Name = "[ARMOR]",
            ValueCallback = (userData) =>
            {
                // The armor bonus comes from the avatar skin whose id is stored as the avatar's
                // armor, looked up in world data.
                int avatarSkinId = userData.AvatarData.Armor;
                AvatarSkin avatarSkin = GWGameState.Inst.WorldData.GetAvatarSkin(avatarSkinId);
                return new BonusesEntry.BonusDataSet()
                        {
                            Gold = avatarSkin.Bonus_Gold,
                            Souls = avatarSkin.Bonus_Souls,
                            XP = avatarSkin.Bonus_XP,
                        };
            },
        },
        new BonusesEntry.BonusesEntryData()
        {
            Name = "[GUILD_STATUES]",
            ValueCallback = (userData) =>
            {
                var guildData = GWGameState.Inst.GuildData;
                // Without guild data this row still returns a set with zero souls and XP rather
                // than null.
                if (guildData != null)
                {
                    return new BonusesEntry.BonusDataSet()
                            {
                                Gold = null,
                                Souls = guildData.GetGuildSoulsBonus(),
                                XP = guildData.GetGuildXPBonus(),
                            };
                }

                return new BonusesEntry.BonusDataSet()
                {
                    Gold = null,
                    Souls = 0,
                    XP = 0,
                };
            },
        },
        new BonusesEntry.BonusesEntryData()
        {
            Name = "[SPECIAL_EVENT]",
            ValueCallback = (userData) =>
            {
                var guildData = GWGameState.Inst.GuildData;

                var costumeBon = userData.CostumeBonus;
                AvatarSkin avatarSkin = GWGameState.Inst.WorldData.GetAvatarSkin(costumeBon.Id);
                // The event XP is whatever the costume's XP bonus has beyond the skin's own XP
                // bonus and the guild XP bonus, clamped at 0. For example, costume 50, skin 20 and
                // guild 10 gives 20, while costume 25 gives -5, which is clamped to 0.
                var netXP = Mathf.Max(
                        0,
                        costumeBon.BonusXP - avatarSkin.Bonus_XP - (guildData != null ? guildData.GetGuildXPBonus() : 0));
                return new BonusesEntry.BonusDataSet()
                        {
                            Gold = null,
                            Souls = null,
                            XP = netXP,
                        };
            },
        },
        new BonusesEntry.BonusesEntryData()
        {
            Name = "[RING_OF_WONDER]",
            ValueCallback = (userData) =>
            {
                if (GWGameState.Inst.UserData.RingOfWonderBonus != null)
                {
                    var rowBon = userData.RingOfWonderBonus;
                    return new BonusesEntry.BonusDataSet()
                    {
                        Gold = (int?)(rowBon.BonusGold),
                        Souls = (int?)(rowBon.BonusSouls),
                        XP = (int?)(rowBon.BonusXP),
                    };
                }

                // Returning null makes UpdateCollectionElementNumbers leave this row out of the
                // total.
                return null;
            },
        },
        new BonusesEntry.BonusesEntryData()
        {
            Name = "[PETS]",
            ValueCallback = (userData) =>
            {
                return new BonusesEntry.BonusDataSet()
                {
                    Gold = (int?) userData.GetPetEffectBonus(PetData.EffectType.LootGold),
                    Souls = (int?) userData.GetPetEffectBonus(PetData.EffectType.LootSouls),
                    XP = (int?) userData.GetPetEffectBonus(PetData.EffectType.LootXP),
                };
            },
        },
    };

    /// <summary>
    /// Created in InitializeCollectionElements but never added to ButtonScrollingList, so it is not
    /// counted in EntryCount and is never found by GetLastCollectionSelectedIndex.
    /// </summary>
    private BonusesEntry TotalBonusesEntry;

    #endregion

    #region Init
    /// <summary>
    /// Initializes the menu.
    /// </summary>
    /// <param name="parent">The parent handler for any menu events in the menu.</param>
    public override void Init(GWMenuElement parent)
    {
        base.Init(parent);

        // The three heading icons are set through coroutines run on the game state object, so they
        // may appear after Init returns.
        GWGameState.Inst.StartCoroutine(IconTextureHelper.SetGoldImage(GoldHeadingIcon));
        // Turning off the group-of-souls image picks the single-soul variant for the souls
        // heading.
        var options = new IconTextureOptions()
        {
            Souls_UseImageOfAGroupOfSouls = false,
        };
        GWGameState.Inst.StartCoroutine(IconTextureHelper.SetSoulsImage(SoulsHeadingIcon, options));
        GWGameState.Inst.StartCoroutine(IconTextureHelper.SetXPImage(XpHeadingIcon));

        // Set up the bonus entries on the list and the total row.
        InitializeCollectionElements();
    }

    public override void Activate()
    {
        base.Activate();

        // Recalculating on every activation keeps the rows and total in step with user data that
        // may have changed while the tab was hidden.
        UpdateCollectionElementNumbers();

        // Scroll to the last selected entry
        int lastSelected = GetLastCollectionSelectedIndex();
        // DragInstantly is true only while the list is repositioned here and is reset afterward,
        // so only this jump to the saved entry is affected.
        ButtonScrollingList.DragInstantly = true;
        Menu.SelectedElement = ButtonScrollingList.GetEntry(lastSelected);
        RefreshCollectionList(lastSelected);
        ButtonScrollingList.DragInstantly = false;
    }
    #endregion
    #region Collection List Display/Navigation
    /// <summary>
    /// Creates an entry for each bonus source, plus the total row.
    /// </summary>
    private void InitializeCollectionElements()
    {
        var userData = GWGameState.Inst.UserData;

        // Set up all the entries themselves.
        int numEntries = EntryData.Count;
        for (int i = 0; i < numEntries; ++i)
        {
            var entryData = EntryData[i];
            var newEntry = Instantiate(EntryPrefab);
            ButtonScrollingList.AddNewEntry(newEntry, true, true, true);
            BonusEntries.Add(newEntry);
            newEntry.Init(Parent);
            newEntry.ParentDragScrollView = ButtonScrollingList.GetComponent<UIDragScrollView>();

            newEntry.EntryData = entryData;
            // This first calculation is repeated by UpdateCollectionElementNumbers at the end of
            // this method, which also produces the total.
            newEntry.CalculateAndSetupDisplay();
        }

        TotalBonusesEntry = Instantiate(EntryPrefab);
        TotalBonusesEntry.Init(Parent);
        TotalBonusesEntry.SetParent(TotalRowMount);
        TotalBonusesEntry.transform.localScale = Vector3.one;
        // The total row reuses the entry prefab but hides its background.
        TotalBonusesEntry.Background.gameObject.SetActive(false);
        // Must follow the creation of TotalBonusesEntry, because the total is written into that
        // entry.
        UpdateCollectionElementNumbers();
    }

    private void UpdateCollectionElementNumbers()
    {
        // The sums start at 0 rather than null because adding anything to a null int? stays null.
        // For example, VIP gold 10 plus ring gold 5 plus a null gold from guild statues gives 15.
        var totalBon = new BonusesEntry.BonusDataSet()
        {
            Gold = 0, Souls = 0, XP = 0,
        };
        int numEntries = BonusEntries.Count;
        for (int i = 0, len = numEntries; i < len; ++i)
        {
            var entry = BonusEntries[i];
            BonusesEntry.BonusDataSet res = entry.CalculateAndSetupDisplay();
            if (res != null)
            {
                totalBon.Gold = totalBon.Gold + (res.Gold ?? 0);
                totalBon.Souls = totalBon.Souls + (res.Souls ?? 0);
                totalBon.XP = totalBon.XP + (res.XP ?? 0);
            }
        }
        // The summed set is displayed directly under the "[TOTAL]" tag, without any callback.
        TotalBonusesEntry.SetupDisplayFromCalculatedValues("[TOTAL]", totalBon);
    }

    /// <summary>
    /// Centers the list on the desired entry.
    /// </summary>
    /// <param name="selectedEntryIndex">The index of the selected entry in the list.</param>
    public void RefreshCollectionList(int selectedEntryIndex)
    {
        // The order matters here: positions are refreshed before the bounds are updated, and both
        // are refreshed before the shown entry is kept onscreen.
        ButtonScrollingList.SetShownEntryIndex(selectedEntryIndex);
        ButtonScrollingList.ItemSizer.RefreshPositions();
        ButtonScrollingList.UpdateBounds();
        ButtonScrollingList.KeepShownEntryOnscreen();
    }

    /// <summary>
    /// Returns the index of the currently selected entry in the list.
    /// </summary>
    /// <returns>The index of the currently selected entry in the list.</returns>
    private int GetLastCollectionSelectedIndex()
    {
        // Falls back to index 0 when the list is empty or no entry is selected. If several entries
        // are selected, the first one wins.
        int index = 0;
        var entries = ButtonScrollingList;
        int count = entries.EntryCount;
        for (int i = 0; i < count; ++i)
        {
            GWMenuChild entry = entries.GetEntry(i);
            if (entry != null && entry.Selected)
            {
                index = i;
                break;
            }
        }

        return index;
    }
    #endregion
}
