/*
 * Fills a small faction panel by looking up the faction's kingdom data and showing its localized
 * name and the user's renown for it. It then loads the faction's shield texture and returns that
 * coroutine so a caller can wait on it; the result is null when the faction id is unknown.
 */
using UnityEngine;

public class FactionInfoSmall : MonoBehaviour
{
	public UILabel FactionNameLabel;
	public UILabel RenownLabel;
	public UITexture FactionIcon;


	public Coroutine SetData(GWUserData userData, int factionId)
	{
		var factionData = KingdomDataMgr.Inst.GetKingdomData(factionId);
		if (factionData == null)
		{
			Debug.LogError("Failed to find faction data for faction id: " + factionId);
			return null;
		}

		FactionNameLabel.TextId(factionData.LocalizedName);
		RenownLabel.text = HelperFunctions.LocalizeInt(userData.GetKingdomRenown(factionId));

		var factionFileBase = factionData != null ? factionData.FileBase : "K00";
		var factionMapIndex = factionData != null ? factionData.MapIndex : 0;

		return FactionIcon.SetTextureName(HelperFunctions.GetShieldTextureFilePath(false, factionMapIndex), factionFileBase,
			false, true, default(Rect), () =>
				{
					// Runs only after the texture has loaded, reusing the same path and file base
					// to centre the shield inside the icon widget.
					FactionIcon.FitInWidget(HelperFunctions.GetShieldTextureFilePath(false, factionMapIndex), factionFileBase,
						GWTextureManager_UITextureExtensions.HorizontalAnchor.Center,
						GWTextureManager_UITextureExtensions.VerticalAnchor.Center);
				});
	}
}
