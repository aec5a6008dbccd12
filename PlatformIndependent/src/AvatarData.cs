/*
 * Holds one avatar's appearance (race, gender, armor, costume pieces, hair, face feature, colour
 * indexes and pet) and works in one of three modes. When a GWUserData is attached, reads and
 * writes go to that record. When only a guild user record is attached, they go to the guild
 * record. Otherwise they go to private fields. The property region picks the source on every
 * access, so the constructors and CopyFromData only need to assign properties.
 * GetRequiredAvatarAssetBundleNames turns the current values into asset bundle file names, and
 * PreloadAvatarSkinTextures loads them in a coroutine hosted by the game state.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;

public class AvatarData
{
    /// <summary>
    /// Set only by the guild-record constructor; properties use it only while UserData is null.
    /// </summary>
    public UserGuildResponseUsers GuildUserData { get; private set; } // cache variable so we have access to the parent guild user data
    /// <summary>
    /// When set, every property getter reads this record first, ahead of GuildUserData and the
    /// private fields.
    /// </summary>
    public GWUserData UserData { get; private set; } // cache variable so we have access to the parent GWUserData

    /// <summary>
    /// These backing fields are read only when no record is attached. The Armor, PetId and
    /// WearingHelmet setters write only to their fields, even when a record is attached.
    /// </summary>
    private Avatar.Genders _gender;
    private Avatar.Races _race;
    private int _raceAlt;
    private int _costumeArmor;
    private int _costumeHelmet;
    private int _faceFeature;
    private int _faceFeatureColor;
    private int _hair;
    private int _hairColor;
    private int _armor; // 0 is underwear, 2 is heavy armor
    private int _petId;
    private bool _wearingHelmet;

    /// <summary>
    /// Palette indexed by HairColor and FaceFeatureColor, starting at 0. Index 0 is the entry
    /// marked "1", so HairColor 1 picks the entry marked "2 hair". Randomize draws indexes in [0,
    /// Length), which is 0..15 for these 16 entries.
    /// </summary>
    public static readonly Color[] AVATAR_COLORS = new Color[]
    {
            new Color(0.592f, 0.388f, 0.282f, 1f), // 1 skin
		new Color(1f, 0.553f, 0f, 1f), // 2 hair
		new Color(0.839f, 0.722f, 0.506f, 1f), // 3 skin
		new Color(0.353f, 0.216f, 0f, 1f), // 4 hair (dark warm brown)
		new Color(0.227f, 0.227f, 0.227f, 1f), // 5 hair (dark grey)
		new Color(1f, 0.737f, 0f, 1f), // 6 hair (honey blonde)
		new Color(1f, 0.906f, 0.604f, 1f), // 7 hair (light blonde)
		new Color(0.843f, 0.843f, 0.843f, 1f), // 8 hair (light grey - white)
		new Color(0.773f, 0.027f, 0.094f, 1f), // 9 (red)
		new Color(0.075f, 0.247f, 1f, 1f), // 10 (blue)
		new Color(0.451f, 0.922f, 0.078f, 1f), // 11 (green)
		new Color(0.855f, 0.459f, 1f, 1f), // 12 (pink)
        new Color(0.490f, 0.000f, 0.851f, 1f), // 13 (purple)
        new Color(0.341f, 0.867f, 1f, 1f), // 14 (blue)
        new Color(0.07f, 0.722f, 0.467f, 1f), // 15
        new Color(1f, 0.384f, 0.498f, 1f), // 16
    };

    /// <summary>
    /// Nothing is attached here, so every assignment lands in the private fields. CostumeHelmet -1
    /// means no helmet costume, which is the value WearingHelmet tests against. CostumeArmor starts
    /// equal to Armor, that is 0.
    /// </summary>
    public AvatarData()
    {
        Race = Avatar.Races.Elf;
        Gender = Avatar.Genders.Male;
        Armor = 0;
        RaceAlt = 0;
        CostumeHelmet = -1;
        CostumeArmor = Armor;
        FaceFeature = 0;
        FaceFeatureColor = 0;
        Hair = 0;
        HairColor = 0;
        PetId = 0;
    }

    /// <summary>
    /// No record is attached, so CopyFromData writes into local fields. The result is a detached
    /// snapshot whose later changes never reach the source's record.
    /// </summary>
    public AvatarData(AvatarData otherAvatarData)
    {
        CopyFromData(otherAvatarData);
    }

    /// <summary>
    /// UserData is assigned first so that Race and Gender below read and write the record itself. A
    /// stored race outside 0..7 is clamped and written back; for example 9 becomes 7. The record is
    /// then corrected so that Lapina is always Female and Dwarf is always Male.
    /// </summary>
    public AvatarData(GWUserData userData)
    {
        UserData = userData;
        Race = (Avatar.Races)Mathf.Clamp((int)Race, 0, 7);
        if (Race == Avatar.Races.Lapina && Gender == Avatar.Genders.Male)
        {
            Gender = Avatar.Genders.Female;
            UserData.Gender = (int)Gender;
        }
        else if (Race == Avatar.Races.Dwarf && Gender == Avatar.Genders.Female)
        {
            Gender = Avatar.Genders.Male;
            UserData.Gender = (int)Gender;
        }
    }

    /// <summary>
    /// Applies the same race clamp and race/gender correction as the GWUserData constructor, but to
    /// the guild record.
    /// </summary>
    public AvatarData(UserGuildResponseUsers userData)
    {
        GuildUserData = userData;
        Race = (Avatar.Races)Mathf.Clamp((int)Race, 0, 7);
        if (Race == Avatar.Races.Lapina && Gender == Avatar.Genders.Male)
        {
            Gender = Avatar.Genders.Female;
            GuildUserData.Gender = (int)Gender;
        }
        else if (Race == Avatar.Races.Dwarf && Gender == Avatar.Genders.Female)
        {
            Gender = Avatar.Genders.Male;
            GuildUserData.Gender = (int)Gender;
        }
    }

    /// <summary>
    /// Compares the eleven appearance values through the properties, so each side is read from
    /// whichever source it has attached. WearingHelmet is not compared. A null argument throws
    /// NullReferenceException.
    /// </summary>
    public bool IsSame(AvatarData otherAvatarData)
    {
        return Race == otherAvatarData.Race &&
            RaceAlt == otherAvatarData.RaceAlt &&
            Gender == otherAvatarData.Gender &&
            Armor == otherAvatarData.Armor &&
            CostumeArmor == otherAvatarData.CostumeArmor &&
            CostumeHelmet == otherAvatarData.CostumeHelmet &&
            Hair == otherAvatarData.Hair &&
            HairColor == otherAvatarData.HairColor &&
            FaceFeature == otherAvatarData.FaceFeature &&
            FaceFeatureColor == otherAvatarData.FaceFeatureColor &&
            PetId == otherAvatarData.PetId;
    }

    /// <summary>
    /// Assigns through the setters, so the values reach this instance's attached record. The
    /// exceptions are Armor and PetId, whose setters store only the local field. WearingHelmet is
    /// not copied, and the race/gender correction is not reapplied.
    /// </summary>
    public void CopyFromData(AvatarData otherAvatarData)
    {
        Race = otherAvatarData.Race;
        Gender = otherAvatarData.Gender;
        Armor = otherAvatarData.Armor;
        RaceAlt = otherAvatarData.RaceAlt;
        CostumeHelmet = otherAvatarData.CostumeHelmet;
        CostumeArmor = otherAvatarData.CostumeArmor;
        FaceFeature = otherAvatarData.FaceFeature;
        FaceFeatureColor = otherAvatarData.FaceFeatureColor;
        Hair = otherAvatarData.Hair;
        HairColor = otherAvatarData.HairColor;
        PetId = otherAvatarData.PetId;
    }

    public void Randomize()
    {
        // Random.Range with int arguments excludes the upper bound, so race is 0..5 and gender is
        // 0 or 1. The Lapina/Dwarf gender correction from the record constructors is not applied
        // here.
        Race = (Avatar.Races)UnityEngine.Random.Range(0, 6);
        Gender = (Avatar.Genders)UnityEngine.Random.Range(0, 2);
        Armor = UnityEngine.Random.value < 0.5f ? 0 : 2;
        // A non-zero RaceAlt is only ever produced for Human, with a 50% chance.
        RaceAlt = (Race == Avatar.Races.Human) && (UnityEngine.Random.value < 0.5f) ? 1 : 0;
        CostumeHelmet = -1;
        CostumeArmor = Armor;
        FaceFeature = UnityEngine.Random.Range(0, HeroCustomisationFieldFeature.FEATURE_FIELD_NAMES.Length);
        FaceFeatureColor = UnityEngine.Random.Range(0, AVATAR_COLORS.Length);
        Hair = UnityEngine.Random.Range(0, HeroCustomisationFieldHair.HAIR_STYLE_FIELD_NAMES.Length);
        HairColor = UnityEngine.Random.Range(0, AVATAR_COLORS.Length);
        // -1 means no pet, which GetRequiredAvatarAssetBundleNames skips.
        PetId = -1;        
    }

    #region Get and set data from either GWUserData or AvatarData depending on which one exists
    /// <summary>
    /// Each property in this region follows the same order: UserData, then GuildUserData, then the
    /// private field. The stored int is cast to the enum without any range check.
    /// </summary>
    public Avatar.Genders Gender
    {
        get
        {
            if (UserData != null)
            {
                return (Avatar.Genders)UserData.Gender;
            }

            if (GuildUserData != null)
            {
                return (Avatar.Genders)GuildUserData.Gender;
            }

            return _gender;
        }
        set
        {
            if (UserData != null)
            {
                UserData.Gender = (int)value;
            }
            else if(GuildUserData != null)
            {
                GuildUserData.Gender = (int)value;
            }
            else
            {
                _gender = value;
            }
        }
    }

    /// <summary>
    /// Only the two record constructors clamp race; this getter returns whatever int is stored.
    /// </summary>
    public Avatar.Races Race
    {
        get
        {
            if (UserData != null)
            {
                return (Avatar.Races)UserData.Race;
            }

            if (GuildUserData != null)
            {
                return (Avatar.Races)GuildUserData.Race;
            }

            return _race;
        }
        set
        {
            if (UserData != null)
            {
                UserData.Race = (int)value;
            }
            else if(GuildUserData != null)
            {
                GuildUserData.Race = (int)value;
            }
            else
            {
                _race = value;
            }
        }
    }

    public int RaceAlt
    {
        get
        {
            if (UserData != null)
            {
                return UserData.RaceAlt;
            }

            if (GuildUserData != null)
            {
                return GuildUserData.RaceAlt;
            }

            return _raceAlt;
        }
        set
        {
            if (UserData != null)
            {
                UserData.RaceAlt = value;
            }
            else if(GuildUserData != null)
            {
                GuildUserData.RaceAlt = value;
            }
            else
            {
                _raceAlt = value;
            }
        }
    }

    /// <summary>
    /// Backed by Skin_Costume on records. Together with CostumeHelmet, it selects the armour
    /// bundles to load.
    /// </summary>
    public int CostumeArmor
    {
        get
        {
            if (UserData != null)
            {
                return UserData.Skin_Costume;
            }

            if (GuildUserData != null)
            {
                return GuildUserData.Skin_Costume;
            }

            return _costumeArmor;
        }
        set
        {
            if (UserData != null)
            {
                UserData.Skin_Costume = value;
            }
            else if(GuildUserData != null)
            {
                GuildUserData.Skin_Costume = value;
            }
            else
            {
                _costumeArmor = value;
            }
        }
    }

    /// <summary>
    /// Backed by Skin_Head on records, where -1 means no helmet costume.
    /// </summary>
    public int CostumeHelmet
    {
        get
        {
            if (UserData != null)
            {
                return UserData.Skin_Head;
            }

            if (GuildUserData != null)
            {
                return GuildUserData.Skin_Head;
            }

            return _costumeHelmet;
        }
        set
        {
            if (UserData != null)
            {
                UserData.Skin_Head = value;
            }
            else if(GuildUserData != null)
            {
                GuildUserData.Skin_Head = value;
            }
            else
            {
                _costumeHelmet = value;
            }
        }
    }

    public int FaceFeature
    {
        get
        {
            if (UserData != null)
            {
                return UserData.Skin_FaceFeature;
            }

            if (GuildUserData != null)
            {
                return GuildUserData.Skin_FaceFeature;
            }

            return _faceFeature;
        }
        set
        {
            if (UserData != null)
            {
                UserData.Skin_FaceFeature = value;
            }
            else if(GuildUserData != null)
            {
                GuildUserData.Skin_FaceFeature = value;
            }
            else
            {
                _faceFeature = value;
            }
        }
    }

    public int FaceFeatureColor
    {
        get
        {
            if (UserData != null)
            {
                return UserData.Skin_FaceFeatureColor;
            }

            if (GuildUserData != null)
            {
                return GuildUserData.Skin_FaceFeatureColor;
            }

            return _faceFeatureColor;
        }
        set
        {
            if (UserData != null)
            {
                UserData.Skin_FaceFeatureColor = value;
            }
            else if(GuildUserData != null)
            {
                GuildUserData.Skin_FaceFeatureColor = value;
            }
            else
            {
                _faceFeatureColor = value;
            }
        }
    }

    public int Hair
    {
        get
        {
            if (UserData != null)
            {
                return UserData.Skin_Hair;
            }

            if (GuildUserData != null)
            {
                return GuildUserData.Skin_Hair;
            }

            return _hair;
        }
        set
        {
            if (UserData != null)
            {
                UserData.Skin_Hair = value;
            }
            else if(GuildUserData != null)
            {
                GuildUserData.Skin_Hair = value;
            }
            else
            {
                _hair = value;
            }
        }
    }

    public int HairColor
    {
        get
        {
            if (UserData != null)
            {
                return UserData.Skin_HairColor;
            }

            if (GuildUserData != null)
            {
                return GuildUserData.Skin_HairColor;
            }

            return _hairColor;
        }
        set
        {
            if (UserData != null)
            {
                UserData.Skin_HairColor = value;
            }
            else if(GuildUserData != null)
            {
                GuildUserData.Skin_HairColor = value;
            }
            else
            {
                _hairColor = value;
            }
        }
    }

    /// <summary>
    /// The getter follows a record's Skin_Body, but the setter writes only _armor. With a record
    /// attached, assigning Armor therefore does not change what Armor returns.
    /// </summary>
    public int Armor
    {
        get
        {
            if (UserData != null)
            {
                return UserData.Skin_Body;
            }

            if (GuildUserData != null)
            {
                return GuildUserData.Skin_Body;
            }

            return _armor;
        }
        set
        {
            _armor = value;
        }
    }

    /// <summary>
    /// Same split as Armor: the getter reads EquippedPetId from a record, and the setter writes
    /// only the local field.
    /// </summary>
    public int PetId
    {
        get
        {
            if (UserData != null)
            {
                return UserData.EquippedPetId;
            }

            if (GuildUserData != null)
            {
                return GuildUserData.EquippedPetId;
            }

            return _petId;
        }
        set { _petId = value; }
    }

    /// <summary>
    /// With a record attached, the helmet state is derived from Skin_Head not being -1. Without
    /// one, it is the stored flag, which defaults to false.
    /// </summary>
    public bool WearingHelmet
    {
        get
        {
            if (UserData != null)
            {
                return UserData.Skin_Head != -1;
            }

            if (GuildUserData != null)
            {
                return GuildUserData.Skin_Head != -1;
            }

            return _wearingHelmet;
        }
        set
        {
            _wearingHelmet = value;
        }
    }

    /// <summary>
    /// Works only with UserData attached. Searches the world's skin array linearly for an Id equal
    /// to Skin_Body, and returns an empty string when there is no UserData or no match.
    /// </summary>
    public string ArmorLocalizedName
    {
        get
        {
            if (UserData == null)
                return string.Empty;

            AvatarSkin avatarSkin = Array.Find<AvatarSkin>(GWGameState.Inst.WorldData.AvatarSkins, delegate(AvatarSkin el) { return el.Id == UserData.Skin_Body; });
            if (avatarSkin == null)
                return string.Empty;

            return LocalizationMgr.Inst.GetEntry(avatarSkin.Name);
        }
    }

    public bool Blank
    {
        get
        {
            // PvP data never counts as blank, whatever its kingdom id.
            if (UserData.IsPvPData)
                return false;

            return UserData.CurrentKingdomId == 3031; // blank kingdom
        }
    }
    #endregion

    #region Get other data members
    /// <summary>
    /// Builds the bundle list in this order: costume armour, helmet armour if different, the avatar
    /// body, every initial-kingdom hero backdrop, then the pet. The body bundle is the gender
    /// letter followed by race index plus one; for example a Female with race index 2 gives
    /// "F3.unity3d".
    /// </summary>
    public List<string> GetRequiredAvatarAssetBundleNames()
    {
        List<string> ret = new List<string>();

        int costume = CostumeArmor;
        int helmet = CostumeHelmet;
        // need to add all the possible skins that current player might have on

        string genderString = (Gender == Avatar.Genders.Male) ? "M" : "F";

        // A negative costume or an unknown skin id adds no armour bundle.
        AvatarSkin skin = (costume >= 0) ? GWGameState.Inst.WorldData.GetAvatarSkin(costume) : null;
        if (skin != null)
        {
            string armorFile = String.Format("Armour{0}.unity3d", skin.FileBase);
            ret.Add(armorFile);
        }

        // When helmet equals costume, skin still holds the costume skin, and the Contains check
        // below stops a second copy. Costume 5 with helmet 5 yields a single Armour bundle.
        // Costume -1 with helmet 3 yields only the helmet's bundle.
        if (helmet != costume)
        {
            skin = (helmet >= 0) ? GWGameState.Inst.WorldData.GetAvatarSkin(helmet) : null;
        }
        if (skin != null)
        {
            string armorFile = String.Format("Armour{0}.unity3d", skin.FileBase);
            if (!ret.Contains(armorFile))
            {
                ret.Add(armorFile);
            }
        }

        // add the avatar asset bundle itself
        ret.Add(String.Format("{0}{1}.unity3d", genderString, ((int)Race) + 1));

        // we need to load all the kingdoms from the center hub, and all the possible hero screen backgrounds        
        int[] kingdomIds = GWGameState.Inst.Features.InitialAvatarKingdomIds ?? InitialCharacterCreationMenu.BACKUP_AVATAR_KINGDOMS;

        {
            KingdomData kingdomData;
            // Kingdom ids come from Features, or from the fallback array when that is null. Ids
            // with no kingdom data are skipped, and duplicate backdrop names are not filtered out
            // here.
            for (int i = 0; i < kingdomIds.Length; ++i)
            {
                kingdomData = KingdomDataMgr.Inst.GetKingdomData(kingdomIds[i]);
                if (kingdomData == null)
                    continue;

                ret.Add(string.Format("HeroBackdrop_{0}.unity3d", kingdomData.FileBase));
            }
        }

        // -1 means no pet. An id that PetDataMgr does not know also adds nothing.
        if (PetId != -1)
        {
            PetData pet = PetDataMgr.Inst.GetPetData(PetId);
            if (pet != null)
            {
                ret.Add(pet.FileBase + ".unity3d");
            }
        }

        return ret;
    }

    /// <summary>
    /// The coroutine is started on GWGameState.Inst because AvatarData is not a MonoBehaviour. The
    /// returned Coroutine lets callers yield until the bundles are loaded.
    /// </summary>
    public Coroutine PreloadAvatarSkinTextures(bool showDownloadingNotification = false)
    {
        return GWGameState.Inst.StartCoroutine(PreloadAvatarSkinTexturesAsync(showDownloadingNotification));
    }

    IEnumerator PreloadAvatarSkinTexturesAsync(bool showDownloadingNotification)
    {
        List<string> assetBundles = GetRequiredAvatarAssetBundleNames();

        yield return GWAssetManager.Inst.LoadAssetBundles(assetBundles.ToArray(), true, false, true, showDownloadingNotification);
    }
    #endregion
}
