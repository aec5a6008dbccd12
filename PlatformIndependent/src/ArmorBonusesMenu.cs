/*
 * Shows one armour costume: its name, its gold, souls and XP bonus percentages, the background of
 * its kingdom, and two avatar previews wearing it. InitialiseMenuData resolves the armour from the
 * passed InitData, fills the labels, builds both previews and sets the background texture. The
 * left preview uses the player's own gender. The right preview uses the opposite gender unless the
 * player's race fixes it.
 */
using UnityEngine;

public class ArmorBonusesMenu : GWMenu 
{
	public Avatar AvatarPrefab;						// prefab used to create Avatar
	public UIWidget AvatarHolderLeft;				// holder for Avatar
	public UIWidget AvatarHolderRight;				// holder for Avatar

    public UITexture BackgroundImage;               // KD background image
    public UILabel TitleLabel;                      // costume name (armour name)

    public UILabel BonusGoldLabel;                  // gold bonus
    public UILabel BonusSoulsLabel;                 // souls bonus
    public UILabel BonusXPLabel;                    // xp bonus

    protected AvatarSkin Armour;


    public override void InitialiseMenuData(GWMenuData menuData)
    {
        // Without InitData, Armour keeps its earlier value, and the code after this block reads it
        // anyway.
        InitData initData = menuData as InitData;
        if(initData != null)
        {
            Armour = GWGameState.Inst.WorldData.GetAvatarSkin(initData.ArmourId);
            if(Armour == null)
            {
                Debug.LogWarning("Failed to find armour with ID: " + initData.ArmourId);

                // An unknown id falls back to the first skin in world data, so the screen still
                // fills in.
                Armour = GWGameState.Inst.WorldData.AvatarSkins[0];
            }
        }

        TitleLabel.TextId(Armour.Name);
        BonusGoldLabel.TextId("[COSTUME_GOLD_BONUS]", HelperFunctions.LocalizeInt(Armour.Bonus_Gold));
        BonusSoulsLabel.TextId("[COSTUME_SOUL_BONUS]", HelperFunctions.LocalizeInt(Armour.Bonus_Souls));
        BonusXPLabel.TextId("[COSTUME_XP_BONUS]", HelperFunctions.LocalizeInt(Armour.Bonus_XP));

        KingdomData kd = KingdomDataMgr.Inst.GetKingdomData(Armour.KingdomId);
        // Armour with no known kingdom uses the Broken Spire kingdom's background.
        if (kd == null)
        {
            kd = KingdomDataMgr.Inst.GetKingdomData(KingdomIds.BrokenSpire);
        }

        SetUpAvatarImage(AvatarHolderLeft, true);
        SetUpAvatarImage(AvatarHolderRight, false);
        BackgroundImage.SetTextureName(HelperFunctions.GetBackgroundTextureFilePath(kd.FileBase), kd.FileBase);
    }

    protected void SetUpAvatarImage(UIWidget instantiateObject, bool isLeft)
    {
        // Each call creates a new avatar under the given holder.
        Avatar avatarPrefab = instantiateObject.gameObject.InstantiateChild(AvatarPrefab);
        // Builds a fresh AvatarData from the player's data, and the gender and costume overrides
        // below are applied to it.
        AvatarData ad = new AvatarData(GWGameState.Inst.UserData.AvatarData);
        Avatar.Genders gender = ad.Gender;
        if (!isLeft)
        {
            // The right preview flips the gender, except that Dwarf is always shown male and
            // Lapina always female. For example, a male Dwarf player sees a male avatar on both
            // sides.
            gender = (gender == Avatar.Genders.Female) ? Avatar.Genders.Male : Avatar.Genders.Female;

            if (ad.Race == Avatar.Races.Dwarf)
            {
                gender = Avatar.Genders.Male;
            }
            else if (ad.Race == Avatar.Races.Lapina)
            {
                gender = Avatar.Genders.Female;
            }
        }
        // Changing theses settings cause the avatar to intialise differently when it is created
        ad.Gender = gender;
        int id = Armour.Id;
        // A negative armour id keeps the armour and helmet from the player's data. Otherwise both
        // pieces show this costume.
        if (id >= 0)
        {
            ad.CostumeArmor = id;
            ad.CostumeHelmet = id;
        }
            
        avatarPrefab.Init(ad);
        // Gives the avatar the holder's depth, so it draws at the holder's layer.
        avatarPrefab.SetDepth(instantiateObject.depth);
    }

    #region Init Data

    /// <summary>
    /// Menu data that carries the id of the armour to display.
    /// </summary>
    public class InitData : GWMenuData
    {
        public int ArmourId;

        public InitData(int armourId)
        {
            ArmourId = armourId;
        }
    }

    #endregion
}
