/// <summary>
/// Anything with mana colours that can stand in a team slot: a troop's progress or a hero weapon.
/// </summary>
public interface ManaColorOwner
{
    ManaColors GetManaColors();
}
