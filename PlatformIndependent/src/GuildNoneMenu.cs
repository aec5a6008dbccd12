/*
 * Menu for a player with no guild. It shows their friend code and prices guild creation in gold
 * from the economy model. Join always pushes the join menu. Create pushes the create menu behind a
 * loading screen only when the player has enough gold; otherwise a dialog offers to open the gold
 * store.
 */
using UnityEngine;
using PlatformIndependent;

public class GuildNoneMenu : GWMenu
{

    public UILabel HintLabel;
    public GWButton JoinGuildButton;
    public GWButtonCurrency CreateGuildButton;

    public GuildJoinMenu GuildJoinMenuPrefab;
    public CreateGuildMenu CreateGuildMenuPrefab;    

    public int CreateGuildCost { get; private set; }

    void Awake()
    {
        // display the current user's Friend Code for copying
        HintLabel.TextId( string.Format( "{0} {1}", "[YOUR_FRIEND_CODE_]".GetText(), GWGameState.Inst.InviteCode ) );

        // The cost is read only here; OnClickCreateGuild compares the player's gold against this
        // cached value.
        CreateGuildCost = GWGameState.Inst.EconomyModel.CreateGuild_Gold;
        CreateGuildButton.SetCurrency( new GWButtonCurrency.RewardCost( RewardType.Gold, CreateGuildCost ) );

        // kinda hacky, but just want the two buttons to be the same size
        if ( JoinGuildButton != null && JoinGuildButton.Label != null )
        {
            CreateGuildButton.SetCurrencyDisplayItemFontSize( JoinGuildButton.Label.fontSize );
        }
    }

    public override void OnPush()
    {
        base.OnPush();


    }

    public override bool OnControllerEvent( ControllerEvent controllerEvent )
    {
        // While the loading-screen counter is above zero, every event is reported as handled, so
        // nothing reaches the base menu.
        if ( GWMenuSuperSystem.Inst.LoadingScreenUsageCounter > 0 )
            return true;
        else
            return base.OnControllerEvent( controllerEvent );
    }

    public void OnClickJoinGuild()
    {
        PushMenu( GuildJoinMenuPrefab );
    }

    public void OnClickCreateGuild()
    {
        bool hasEnoughGold = GWGameState.Inst.Gold >= CreateGuildCost;
        if ( !hasEnoughGold )
        {
            MessageDialog.ShowMessage( "[NOT_ENOUGH_GOLD]", "[NOT_ENOUGH_GOLD_CREATE_GUILD]", "[CANCEL]", "[STORE]", OnNotEnoughGold );
        }
        else
        {
            DoWithLoadingScreen( PushMenu( CreateGuildMenuPrefab ) );
        }

    }

    void OnNotEnoughGold( int value )
    {
        // Index 1 is the second dialog button, "[STORE]"; index 0, cancel, does nothing.
        if ( value == 1 )
        {
            GWMenuSuperSystem.Inst.LaunchStore( GWShopData.Tabs.Gold );
        }
    }

    public void LaunchGoldShop()
    {
        GWMenuSuperSystem.Inst.LaunchStore( GWShopData.Tabs.Gold );
    }

}
