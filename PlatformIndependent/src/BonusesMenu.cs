/*
 * Shows a table of gold, souls and XP bonus percentages by source (VIP, armour, guild, special,
 * Ring of Wonder, pets) with a total row. On push it starts loading the three resource icons, then
 * CalcBonuses runs. CalcBonuses reads each source from the user and game state, writes its label
 * and adds it to running totals. Each total is the plain sum of the numbers written to that
 * column's source labels.
 */
using UnityEngine;
using PlatformIndependent;

public class BonusesMenu : GWMenu 
{
    public UITexture GoldIcon;
    public UITexture SoulsIcon;
    public UITexture XpIcon;

    public UILabel VipGold;
    public UILabel VipSouls;
    public UILabel VipXp;
    public UILabel ArmorGold;
    public UILabel ArmorSouls;
    public UILabel ArmorXp;
    public UILabel GuildGold;
    public UILabel GuildSouls;
    public UILabel GuildXp;
    public UILabel SpecialGold;
    public UILabel SpecialSouls;
    public UILabel SpecialXp;
    public UILabel RingOfWonderGold;
    public UILabel RingOfWonderSouls;
    public UILabel RingOfWonderXp;
    public UILabel PetsGold;
    public UILabel PetsSouls;
    public UILabel PetsXp;
    public UILabel TotalGold;
    public UILabel TotalSouls;
    public UILabel TotalXp;

    public override void OnPush()
    {
        // The icon loads run as coroutines on the game state object and are not awaited, so the
        // labels are filled before the icons arrive.
        GWGameState.Inst.StartCoroutine( IconTextureHelper.SetGoldImage( GoldIcon ) );

        IconTextureOptions soulsOptions = new IconTextureOptions();
        // The souls icon is not fitted inside its widget. The gold and XP icons are loaded without
        // any options.
        soulsOptions.FitInWidget = false;
        GWGameState.Inst.StartCoroutine( IconTextureHelper.SetSoulsImage( SoulsIcon, soulsOptions ) );
        GWGameState.Inst.StartCoroutine( IconTextureHelper.SetXPImage( XpIcon ) );
        CalcBonuses();
        base.OnPush();
    }

    private void CalcBonuses() 
    {
        int totalGoldPct = 0;
        int totalSoulsPct = 0;
        int totalXpPct = 0;

        GWUserData user = GWGameState.Inst.UserData;

        VIPBonus vipBonus = user.VIPBonus;
        SetTextColor( VipGold, vipBonus.BonusGold );
        totalGoldPct += vipBonus.BonusGold;
        SetTextColor( VipSouls, vipBonus.BonusSouls );
        totalSoulsPct += vipBonus.BonusSouls;
        SetTextColor( VipXp, vipBonus.BonusXP );
        totalXpPct += vipBonus.BonusXP;

        int armorID = user.AvatarData.Armor;
        // The armour bonuses come from the skin that matches the equipped armour id.
        AvatarSkin avatarSkin = GWGameState.Inst.WorldData.GetAvatarSkin( armorID );
        SetTextColor( ArmorGold, avatarSkin.Bonus_Gold );
        totalGoldPct += avatarSkin.Bonus_Gold;
        SetTextColor( ArmorSouls, avatarSkin.Bonus_Souls );
        totalSoulsPct += avatarSkin.Bonus_Souls;
        SetTextColor( ArmorXp, avatarSkin.Bonus_XP );
        totalXpPct += avatarSkin.Bonus_XP;

        GuildData guild = GWGameState.Inst.GuildData;
        if( guild != null )
        {
            // Guild gold is shown as 0 and adds nothing to the total. Only guild souls and XP
            // count.
            SetTextColor( GuildGold, 0 );
            SetTextColor( GuildSouls, guild.GetGuildSoulsBonus() );
            totalSoulsPct += guild.GetGuildSoulsBonus();
            SetTextColor( GuildXp, guild.GetGuildXPBonus() );
            totalXpPct += guild.GetGuildXPBonus();
        }
        else
        {
            SetTextColor( GuildGold, 0 );
            SetTextColor( GuildSouls, 0 );
            SetTextColor( GuildXp, 0 );
        }

        // Special bonuses
        SetTextColor( SpecialGold, 0 );
        SetTextColor( SpecialSouls, 0 );
        // Better not just read the total value directly because we need to exclude the armor and guild ones

        CostumeBonuses costumeBonuses = user.CostumeBonus;
        // Subtracts the armour and guild XP, which were already added above, from the costume XP
        // bonus. For example, costume 30, armour 10 and guild 5 give special 15, so the XP total
        // still counts armour and guild only once.
        int specialXpValue = costumeBonuses.BonusXP - avatarSkin.Bonus_XP - ( (guild != null) ? guild.GetGuildXPBonus() : 0 );
        SetTextColor( SpecialXp, specialXpValue );
        totalXpPct += specialXpValue;


        // RingOfWonder
        if( GWGameState.Inst.UserData.RingOfWonderBonus != null )
        {
            // A null Ring of Wonder bonus is shown as zeros in the else branch.
            RingOfWonderBonus rowBonus = user.RingOfWonderBonus;
            SetTextColor( RingOfWonderGold, rowBonus.BonusGold );
            totalGoldPct += rowBonus.BonusGold;
            SetTextColor( RingOfWonderSouls, rowBonus.BonusSouls );
            totalSoulsPct += rowBonus.BonusSouls;
            SetTextColor( RingOfWonderXp, rowBonus.BonusXP );
            totalXpPct += rowBonus.BonusXP;
        }
        else
        {
            SetTextColor( RingOfWonderGold, 0 );
            SetTextColor( RingOfWonderSouls, 0 );
            SetTextColor( RingOfWonderXp, 0 );
        }

        // pet effects
        int petGold = (int)user.GetPetEffectBonus( PetData.EffectType.LootGold );
        totalGoldPct += petGold;
        int petSouls = (int)user.GetPetEffectBonus( PetData.EffectType.LootSouls );
        totalSoulsPct += petSouls;
        int petXp = (int)user.GetPetEffectBonus( PetData.EffectType.LootXP );
        totalXpPct += petXp;
        SetTextColor( PetsGold, petGold );
        SetTextColor( PetsSouls, petSouls );
        SetTextColor( PetsXp, petXp );

        // Totals always get a "+" prefix, and unlike the source labels their colour is not changed
        // here.
        TotalGold.text = string.Format( "+{0}%", HelperFunctions.LocalizeInt( totalGoldPct ) );
        TotalSouls.text = string.Format( "+{0}%", HelperFunctions.LocalizeInt( totalSoulsPct ) );
        TotalXp.text = string.Format( "+{0}%", HelperFunctions.LocalizeInt( totalXpPct ) );
    }

    /// <summary>
    /// Gold above zero, grey otherwise; a 0 shows as grey "+0%".
    /// </summary>
    private void SetTextColor( UILabel label, int amount )
    {
        Color grey = new Color32( 146, 157, 166, 255 );
        Color gold = new Color32( 248, 216, 39, 255 );
        if( amount > 0 )
        {
            label.color = gold;
        }
        else
        {
            label.color = grey;
        }
        label.text = string.Format( "+{0}%", HelperFunctions.LocalizeInt( amount ) );
    }
}
