using UnityEngine;

/// <summary>
/// One orb on the upgrade menu's orbs tab: its icon and how many the player holds. It is disabled
/// while the player has none.
/// </summary>
public class UpgradeMenuOrbButton : GWButton
{
    public OrbType OrbType;
    public UITexture OrbIcon;
    public UILabel CountLabel;

    public void RefreshData(GWTroopDataProgress troop)
    {
        int count = GWGameState.Inst.UserData.GetNumOrbs(OrbType);

        if (CountLabel != null)
        {
            CountLabel.text = HelperFunctions.LocalizeInt(count);
        }
        if (OrbIcon != null)
        {
            IconTextureHelper.SetTextureFromType(RewardType.Orb, (int)OrbType, OrbIcon);
        }

        Disabled = troop == null || count <= 0;
    }
}
