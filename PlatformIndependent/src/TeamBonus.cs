/// <summary>
/// Describes one team bonus for display: localization keys, an icon, a kingdom file base and the
/// resolved stat Data. The pet fields hold an effect type plus a string or int filter, and the
/// default type Count means no pet effect. IsPetMultiplierActive looks up pets matching that type
/// and filter, using the string filter when it is set. It returns true with the first pet's file
/// base and texture path only if the user owns that first pet; otherwise both outputs stay null.
/// </summary>
public class TeamBonus
{
  public PetData.EffectType PetBonusEffectType = PetData.EffectType.Count;

	public string Heading;
	public string Description;
	public string Icon;
	public string DisplayKingdomFileBase;
	public string PetBonusEffectStringFilter;
	public int PetBonusEffectFilter;
	public TeamBonusData Data;

	public TeamBonus() { }

	public TeamBonus(string heading, string description, string iconName, string displayKingdomFileBase, TeamBonusData skillBonusData)
	{
		Heading = heading;
		Description = description;
		Icon = iconName;
		DisplayKingdomFileBase = displayKingdomFileBase;
		Data = skillBonusData;
	}

  public bool IsPetMultiplierActive(out string petFileBase, out string filePath)
  {
    petFileBase = null;
    filePath = null;

    PetData[] petDataToTest = null;

    if (PetBonusEffectType != PetData.EffectType.Count)
    {
      if (!string.IsNullOrEmpty(PetBonusEffectStringFilter))
        petDataToTest = PetDataMgr.Inst.GetFilteredPetData(PetBonusEffectType, PetBonusEffectStringFilter);
      else
        petDataToTest = PetDataMgr.Inst.GetFilteredPetData(PetBonusEffectType, PetBonusEffectFilter);
    }

    if (petDataToTest != null && petDataToTest.Length > 0 && GWGameState.Inst.UserData.DoesOwnPet(petDataToTest[0].Id))
    {
      petFileBase = petDataToTest[0].FileBase;
      filePath = HelperFunctions.GetPetTextureFilePath(petFileBase);
      return true;
    }

    return false;
  }

}
