/// <summary>
/// Economy model entry giving the bonus of one pet effect per rarity; Bonuses[0] is rarity 1.
/// </summary>
public class PetEffectBonus
{
	public PetData.EffectType EffectName;
	public float[] Bonuses;
}
