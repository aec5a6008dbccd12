using UnityEngine;
using Loc = LocalizationMgr;

/// <summary>
/// Button for opening one or more chests, or portals when paid with chaos shards, by calling the
/// parent menu's TryToOpenChests. SetData sets the label and cost and clears both block flags;
/// SetNeedsVIP and SetNeedsGuild replace the label, disable the button and block TryOpenChests
/// until SetData runs again.
/// </summary>
public class OpenChestButton : GWButtonCurrency
{
    private ChestsMenu ParentMenu;
    private int OpenCount;
    private bool NeedsVIP;
    private bool NeedsGuild;

    private const string VALID_BUTTON_SPRITE_NAME = "btn_buy";
    private const string INVALID_BUTTON_SPRITE_NAME = "button_grey";
    private const string HIGHLIGHT_SUFFIX = "_highlight";

    public int CurrencyItemLabelFontSize = 40;

    void Start()
    {
        // Falls back to a ChaosPortalMenu, but as a ChestsMenu cast, so ParentMenu stays null if
        // the portal menu is not a ChestsMenu; TryOpenChests then does nothing.
        this.ParentMenu = GWMenuSuperSystem.Inst.PrimaryMenuSystem.FindMenuByType(typeof(ChestsMenu)) as ChestsMenu;

        if (this.ParentMenu == null)
        {
            ParentMenu = GWMenuSuperSystem.Inst.PrimaryMenuSystem.FindMenuByType(typeof(ChaosPortalMenu)) as ChestsMenu;
        }

        Init(ParentMenu);
    }

    public void SetData(int openCount, RewardType costType, int costId, int spentQuantity)
    {
        this.NeedsVIP = false;
        this.NeedsGuild = false;

        this.OpenCount = openCount;

        // One open uses the singular key; any other count uses the N key with the count as its
        // argument, e.g. 10 gives "[OPEN_N_CHESTS]" with 10.
        string labelText = this.OpenCount == 1 ? "[OPEN_1_CHEST]" : "[OPEN_N_CHESTS]";

        if (costType == RewardType.ChaosShards)
        {
            labelText = this.OpenCount == 1 ? "[OPEN_PORTAL]" : "[OPEN_N_PORTALS]";
        }

        UILabelExtensionEx.TextId(this.Label, labelText,this.OpenCount);

        this.SetCurrency(new GWButtonCurrency.RewardCost(costType, costId, spentQuantity), false);
        this.SetCurrencyDisplayItemFontSize(CurrencyItemLabelFontSize);
    }

    public void SetNeedsVIP()
    {
        UILabelExtensionEx.TextId(this.Label, "[VIP_LEVEL_N_NEEDED]", 5);

        this.NeedsVIP = true;

        // The label is centred because the cost display beside it is cleared below.
        this.Label.transform.localPosition = Vector3.zero;
        this.Disabled = true;
        this.ClearCostObjects();
    }

    public void SetNeedsGuild()
    {
        UILabelExtensionEx.TextId(this.Label, "[UNAVAILABLE]");

        this.NeedsGuild = true;

        this.Label.transform.localPosition = Vector3.zero;
        this.Disabled = true;
        this.ClearCostObjects();
    }

    public void TryOpenChests()
    {
        if (!this.NeedsVIP && !this.NeedsGuild && this.ParentMenu != null)
        {
            this.ParentMenu.TryToOpenChests(this.OpenCount);
        }
    }
}
