/// <summary>
/// A troop collection tab listing equipment buttons, with the one the weapon tutorial points at.
/// </summary>
public class TroopCollectionTabPanelEquipment : TroopCollectionTabPanel
{
    public GWScrollingList ScrollingList;

    /// <summary>
    /// The button the weapon tutorial points at, and its index in ScrollingList.
    /// </summary>
    public HeroClassButton WeaponButtonToEvo;
    public int WeaponButtonToEvoIndex;
}
