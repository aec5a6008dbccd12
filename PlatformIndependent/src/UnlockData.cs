/*
 * Describes one reward or unlock item, with one field per kind of reward. Zero means unset, except
 * for Id and LiveEventEnergyId, where -1 means unset, and RewardType, where None does. The methods
 * work out the reward's kind by testing these fields in a fixed order and return a sort rarity, a
 * numeric id, a text key, an amount or display text. GetDescription builds on GetIdString, and
 * ToString builds on GetDescription. Troop, weapon, hero class and pet lookups go through data
 * held in game state.
 */
using UnityEngine;
using System;
using System.Linq;
using Dalnorex.Utility;

public class UnlockData
{
    /// <summary>
    /// Id is the last fallback in GetId, and for reward-type items it also feeds GetRarity and
    /// GetDescription.
    /// </summary>
    public int Id = -1;
    public int Amount;
    public string Description;
    public string IconFile;
    public string IconTextureName;
    public string Name;
    public int ChallengeId;
    public int TroopId;
    public int TroopAmount;
    public int KingdomId;
    public int WeaponId;
    public GWShopData.RewardTypes RewardType = GWShopData.RewardTypes.None;
    public int SkinId;
    public int Race;
    public int MiniGameId;
    public int IncomeKingdomId;
    public bool CasketOfSouls;
    public int Team;
    public int RuneAmount;
    public int RuneId;
    public int Souls;
    public int JewelId;
    public int JewelAmount;
    public int DiamondAmount;
    public int JewelShards;
    public int OrbId;
    public int OrbAmount;
    public int OrbChaosId;
    /// <summary>
    /// GetId and GetIdString test this field for -1, not 0.
    /// </summary>
    public int LiveEventEnergyId = -1;
    public bool New;
    public int TreasureTroopId;
    public string ListType;
    public string HeroClass;
    public bool FromVIP;

    public UnlockData() { }

    /// <summary>
    /// The copied fields are ints, bools, strings and an enum, so the new object shares nothing
    /// mutable with the source.
    /// </summary>
    public UnlockData(UnlockData copy)
    {
        Amount = copy.Amount;
        Description = copy.Description;
        IconFile = copy.IconFile;
        IconTextureName = copy.IconTextureName;
        Name = copy.Name;
        ChallengeId = copy.ChallengeId;
        TroopId = copy.TroopId;
        TroopAmount = copy.TroopAmount;
        KingdomId = copy.KingdomId;
        WeaponId = copy.WeaponId;
        SkinId = copy.SkinId;
        Race = copy.Race;
        MiniGameId = copy.MiniGameId;
        IncomeKingdomId = copy.IncomeKingdomId;
        CasketOfSouls = copy.CasketOfSouls;
        Team = copy.Team;
        RuneAmount = copy.RuneAmount;
        RuneId = copy.RuneId;
        Souls = copy.Souls;
        New = copy.New;
        ListType = copy.ListType;
        HeroClass = copy.HeroClass;
        JewelId = copy.JewelId;
        JewelAmount = copy.JewelAmount;
        DiamondAmount = copy.DiamondAmount;
        JewelShards = copy.JewelShards;
        OrbId = copy.OrbId;
        OrbAmount = copy.OrbAmount;
        OrbChaosId = copy.OrbChaosId;
        LiveEventEnergyId = copy.LiveEventEnergyId;
        TreasureTroopId = copy.TreasureTroopId;
        Id = copy.Id;
        RewardType = copy.RewardType;
    }

    /// <summary>
    /// Returns a sort weight, and each branch applies only when the fields tested before it are
    /// zero. Troops and weapons score 1000 and up, most other reward kinds score 100 and up, and
    /// chat rewards score 151 to 154. List types containing glory, gold or souls score 10, 9 or 8,
    /// and anything else scores 0.
    /// </summary>
    public int GetRarity()
    {
        if (TroopId != 0)
        {
            var troop = GWGameState.Inst.WorldData.GetTroop( TroopId );
            if( troop != null )
                return 1000 + (troop.GetRarityIndex() * 2);
            return 1000;
        	}
        else if (WeaponId != 0)
        {
            var weaponData = GWGameState.Inst.WorldData.GetWeapon( WeaponId );
            if( weaponData != null )
                return 1001 + (weaponData.GetRarityIndex() * 2);
            return 1001;
        }
        else if (TreasureTroopId >= 6000)
        {
            return 103;
        }
        else if (RuneAmount != 0)
        {
            // RuneId bands: 0 to 5 give 100, 6 to 11 give 101, 12 to 17 give 102, 18 to 38 give
            // 103, and 39 and up give 104.
            if (RuneId < 6)
            {
                return 100;
            }
            else if (RuneId < 12)
            {
                return 101;
            }
            else if (RuneId < 18)
            {
                return 102;
            }
            else if (RuneId < 39)
            {
                return 103;
            }
            else
            {
                return 104;
            }
        }
        else if (OrbId != 0)
        {
            var orbType = (OrbType)OrbId;
            if (orbType == OrbType.AscensionMajor ||
                orbType == OrbType.ClansMajor ||
                orbType == OrbType.ChaosMajor ||
                orbType == OrbType.GrowthMajor ||
                orbType == OrbType.WisdomMajor)
            {
                return 102;
            }
            else if (orbType == OrbType.Power)
            {
                return 103;
            }

            return 104;
        }
        else if (!string.IsNullOrEmpty(ListType))
        {
            // Matching is by substring and ignores case, in the order glory, gold, souls; a
            // ListType that matches none of them falls through to the RewardType switch.
            if (ListType.ToLower().Contains("glory"))
            {
                return 10;
            }
            else if (ListType.ToLower().Contains("gold"))
            {
                return 9;
            }
            else if (ListType.ToLower().Contains("souls"))
            {
                return 8;
            }
        }

        switch (RewardType)
        {
            case GWShopData.RewardTypes.Pet:
                return 102;
            case GWShopData.RewardTypes.PetFood:
                return 100;
            case GWShopData.RewardTypes.Ingots:
                // For example, Ingots with Id 3 score 103, and a LiveEventScroll with Id 5 scores
                // 100 + floor(2.5) = 102.
                return 100 + Mathf.FloorToInt(Id);
            case GWShopData.RewardTypes.ChampionXP:
                return 100;
            case GWShopData.RewardTypes.ChaosShards:
                return 100;
            case GWShopData.RewardTypes.ForgeScroll:
                return 106;
            case GWShopData.RewardTypes.LiveEventScroll:
                return 100 + Mathf.FloorToInt(Id / 2.0f);
            case GWShopData.RewardTypes.ChatPortrait:
                return 153;
            case GWShopData.RewardTypes.ChatTitle:
                return 151;
            case GWShopData.RewardTypes.ChatEmoji:
                return 154;
            case GWShopData.RewardTypes.ChatSticker:
                return 152;
        }

        return 0;
    }

    /// <summary>
    /// Returns the first set id in this order: challenge, troop, kingdom, weapon, skin, minigame,
    /// rune (when RuneAmount is set), race, jewel (when JewelAmount is positive), orb (when
    /// OrbAmount is set), live event energy, the hero class's kingdom id, and finally Id.
    /// </summary>
    public int GetId()
    {
        if (ChallengeId != 0)
            return ChallengeId;
        if (TroopId != 0)
            return TroopId;
        if (KingdomId != 0)
            return KingdomId;
        if (WeaponId != 0)
            return WeaponId;
        if (SkinId != 0)
            return SkinId;
        if (MiniGameId != 0)
            return MiniGameId;
        if (RuneAmount != 0)
            return RuneId;
        if (Race != 0)
            return Race;
        if (JewelAmount > 0)
            return JewelId;
        if (OrbAmount != 0)
            return OrbId;
        if (LiveEventEnergyId != -1)
            return LiveEventEnergyId;
        // A hero class missing from world data falls through to Id.
        if (!string.IsNullOrEmpty(HeroClass)) {
            HeroClassData hc = GWGameState.Inst.WorldData.GetHeroClass( HeroClass );
            if( hc != null )
                return hc.KingdomId;
        }

        return Id;
    }

    /// <summary>
    /// Builds a text key from the first set field; the order differs from GetId, since race comes
    /// before minigame and the souls, gold and hero class keys sit between the rune and jewel keys.
    /// </summary>
    public string GetIdString()
    {
        if (ChallengeId != 0)
            return "Challenge:" + ChallengeId;
        if (TroopId != 0)
            return "Troop:" + TroopId;
        if (KingdomId != 0)
            return "Kingdom:" + KingdomId;
        if (WeaponId != 0)
            return "Weapon:" + WeaponId;
        if (SkinId != 0)
            return "Skin:" + SkinId;
        if (Race != 0)
            return "Race:" + Race;
        if (MiniGameId != 0)
            return "Mingame:" + MiniGameId;
        if (RuneAmount != 0)
            return "Rune:" + RuneId;
        if (Souls != 0)
            return "Souls";
        if (ListType == "[GOLD]")
            return "Gold";
        if (!string.IsNullOrEmpty(HeroClass))
            return "HeroClass:" + HeroClass;
        if (JewelShards != 0)
            return "Shards";
        // D2 pads the jewel id to two digits, so JewelId 7 gives Jewel07.
        if (JewelAmount != 0)
            return string.Format("Jewel{0:D2}", JewelId);
        if (DiamondAmount != 0)
            return "Diamonds";
        if( OrbAmount != 0 )
            return ( OrbId == 8 || OrbId == 9) && OrbChaosId != -1 ? "ChaosOrb" + OrbChaosId : "Orb" + OrbId;
        if (LiveEventEnergyId != -1)
            return "LiveEventEnergy" + LiveEventEnergyId;
        if( ListType == "[VAULT_KEYS]" )
            return "VaultKeys:" + Amount;

        if (!string.IsNullOrEmpty(ListType))
        {
            // Brackets are stripped and only the first letter is capitalised, so [GLORY] becomes
            // Glory.
            var s = ListType.Replace("[", string.Empty).Replace("]", string.Empty).ToLower();
            s = s.Substring(0, 1).ToUpper() + s.Substring(1);
            return s;
        }

        if (RewardType != GWShopData.RewardTypes.None)
        {
            // Gives the enum name plus the id, for example "Pet: 12"; GetDescription compares
            // against this exact form.
            return RewardType + ": " + Id;
        }

        return "Unknown";
    }

    /// <summary>
    /// Troops report TroopAmount, and all other kinds use Amount.
    /// </summary>
    public int GetAmount()
    {
        if (TroopId != 0) 
            return TroopAmount;

        return Amount;
    }

    public override string ToString()
    {
        var desc = GetDescription();
        if (string.IsNullOrEmpty(desc))
        {
            return "UnlockData";
        }
        return desc;
    }

    /// <summary>
    /// Troops, runes, vault keys and the reward kinds of the switch below get localised text.
    /// Everything else uses the GetIdString key cut at its first colon.
    /// </summary>
    public string GetDescription()
    {
        // A troop not found in world data falls through to the checks below.
        if (TroopId != 0)
        {
            var troopData = GWGameState.Inst.WorldData.GetTroop( TroopId );
            if (troopData != null)
            {
                return string.Format("{0} - {1}: {2}", LocalizationMgr.Inst.GetEntry(troopData.Name), TroopId, troopData.TroopRarity);
            }
        }

        if (RuneAmount != 0)
        {
            // The rune name key pads the id to two digits, so RuneId 5 looks up [RUNE05_NAME].
            return LocalizationMgr.Inst.GetEntry(string.Format("[RUNE{0:00}_NAME]", RuneId));
        }

        if( ListType == "[VAULT_KEYS]" )
        {
            return LocalizationMgr.GetText( Amount > 1 ? "[N_VAULT_KEYS]" : "[N_VAULT_KEY]", Amount );
        }

        // When GetIdString only falls back to the reward type, the RewardType switch below is used.
        var idString = GetIdString();
        // For example, Troop:12 yields Troop, Gold stays Gold and Unknown is returned as is; only
        // the RewardType-and-Id fallback goes on to the switch.
        if (!string.IsNullOrEmpty(idString) && idString != RewardType + ": " + Id)
        {
            if (idString.Contains(":"))
            {
                return idString.Substring(0, idString.IndexOf(":"));
            }

            return idString;
        }

        switch (RewardType)
        {
            // A pet missing from pet data breaks out to the final return, which gives the plain
            // enum name.
            case GWShopData.RewardTypes.Pet:
                PetData pet = PetDataMgr.Inst.GetPetData(Id);
                
                if (pet != null)
                {
                    return string.Format("{0} - {1}", LocalizationMgr.Inst.GetEntry(pet.Name), Id);   
                }
                break;
            case GWShopData.RewardTypes.PetFood:
                // Pet food and ingot keys pad Id to two digits, so Id 3 gives [PETFOOD03_NAME].
                return LocalizationMgr.GetText("[PETFOOD" + Id.ToString("00") + "_NAME]");
            case GWShopData.RewardTypes.Ingots:
                return LocalizationMgr.GetText("[INGOT" + Id.ToString("00") + "_NAME]");
            case GWShopData.RewardTypes.ChampionXP:
                return LocalizationMgr.GetText("[CHAMPION_XP_" + Id + "_NAME]");
            case GWShopData.RewardTypes.ChaosShards:
                return LocalizationMgr.GetText( Amount > 1 ? "[N_CHAOS_SHARDS]" : "[N_CHAOS_SHARD]", Amount );
        }

        // Reward kinds not handled above return their enum name; None returns an empty string,
        // which ToString replaces with UnlockData.
        return RewardType != GWShopData.RewardTypes.None ? RewardType.ToString() : string.Empty;
    }
}
