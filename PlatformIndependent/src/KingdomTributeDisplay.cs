/*
 * Fills one row with a kingdom's shield, name and the gold, souls and glory it paid as tribute.
 * The id-based SetData looks the kingdom up and forwards its localized name, a shield texture path
 * and its file base to the explicit SetData, which does the actual display work. The shield is
 * hidden when no file base is given; otherwise it loads and is fitted centered in its widget once
 * loaded.
 */
using UnityEngine;

public class KingdomTributeDisplay : GWMenuChild
{
    public UIWidget Widget;
    public UITexture KingdomShield;
    public UILabel KingdomNameLabel;
    public UILabel GoldReceivedLabel;
    public UILabel SoulsReceivedLabel;
    public UILabel GloryReceivedLabel;

    private string KingdomFileBase;

    /// <summary>
    /// A failed kingdom lookup logs an error and returns, leaving every label showing whatever it
    /// showed before.
    /// </summary>
    public void SetData(int kingdomId, KingdomTributeData tributeData)
    {
        KingdomData kingdomData = KingdomDataMgr.Inst.GetKingdomData(kingdomId);
        if (kingdomData == null)
        {
            Debug.LogError("Failed to find kingdom from kingdomId: " + kingdomId);
            return;
        }

        SetData(
            kingdomData.LocalizedName,
            HelperFunctions.GetShieldTextureFilePath(false, 0), kingdomData.FileBase,
            tributeData.Gold, tributeData.Souls, tributeData.Glory
        );
    }

    public void SetData(string name, string iconFilePath, string iconFileBase, int gold, int souls, int glory)
    {
        KingdomNameLabel.TextId(name);
        // Kept in a field that the load callback below reads when it runs, so a second SetData
        // before the texture arrives changes the file base used for fitting.
        KingdomFileBase = iconFileBase;
        if (string.IsNullOrEmpty(KingdomFileBase))
        {
            KingdomShield.gameObject.SetActive(false);
        }
        else
        {
            KingdomShield.gameObject.SetActive(true);
            KingdomShield.SetTextureName(iconFilePath, KingdomFileBase, false, true, new Rect(), () => {
                KingdomShield.FitInWidget(iconFilePath, KingdomFileBase,
                                          GWTextureManager_UITextureExtensions.HorizontalAnchor.Center,
                                          GWTextureManager_UITextureExtensions.VerticalAnchor.Center);
            });
        }

        SetIncomeValue(GoldReceivedLabel, gold);
        SetIncomeValue(SoulsReceivedLabel, souls);
        SetIncomeValue(GloryReceivedLabel, glory);
    }
    /// <summary>
    /// Any value of zero or below shows "-", so 0 gold gives "-" while 1500 gives the localized
    /// form of 1500.
    /// </summary>
    private void SetIncomeValue(UILabel label, int value)
    {
        label.TextId(value > 0 ? HelperFunctions.LocalizeInt(value) : "-");
    }

}
