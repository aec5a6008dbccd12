/// <summary>
/// Copies a troop's progress into a flat record of id, level, rarity and traits owned; for a hero,
/// Id is taken from the weapon that GetWeapon(true) returns.
/// </summary>
public class GWTroopDataProgressServer {
    public int Id;
    public int Level;
    public int CurrentRarity;
    public int TraitsOwned;

    public GWTroopDataProgressServer(GWTroopDataProgress troopProgress) {
        if (troopProgress.IsHero) {
            GWHeroDataProgress heroProgress = troopProgress as GWHeroDataProgress;
            Id = heroProgress.GetWeapon(true).Id;
        }
        else {
            Id = troopProgress.TroopId;
        }
        Level = troopProgress.Level;
        CurrentRarity = troopProgress.CurrentRarity;
        TraitsOwned = troopProgress.TraitsOwned;
    }
}
