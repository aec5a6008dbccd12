/// <summary>
/// Slots of the 9-entry mana arrays handed to PuzzleUI.AdjustPlayerMana that carry damage instead
/// of mana: skull damage and the doom skull (instant kill) damage.
/// </summary>
public enum eArrayManaType
{
    M_DAMAGE_STATS = (int)GemColor.Skull,
    M_INSTAKILL_DAMAGE_STATS = (int)GemColor.Doomskull
}
