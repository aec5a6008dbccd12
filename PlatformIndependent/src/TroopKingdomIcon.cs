/// <summary>
/// A toggle icon for a kingdom's shield: SetKingdom stores the ID and points both the dark and the
/// bright texture at the same quality-specific shield sheet, passing the kingdom's FileBase as the
/// second argument.
/// </summary>
public class TroopKingdomIcon : GWToggle
{
    public UITexture DarkIcon;
    public UITexture BrightIcon;

    public int KingdomID;

    public void SetKingdom(int kingdomID)
    {
        KingdomID = kingdomID;
        DarkIcon.SetTextureName(string.Format("Graphics/{0}/TroopCardShields.png", GWAssetManager.ASSETS_QUALITY),
                                GWGameState.Inst.WorldData.GetKingdom(KingdomID).FileBase);
        BrightIcon.SetTextureName(string.Format("Graphics/{0}/TroopCardShields.png", GWAssetManager.ASSETS_QUALITY),
                                  GWGameState.Inst.WorldData.GetKingdom(KingdomID).FileBase);
    }
}
