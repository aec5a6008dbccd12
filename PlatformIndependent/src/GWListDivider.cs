/*
 * Fills a list divider's icon and labels, and every overload ends in the string-array version.
 */
using UnityEngine;

public class GWListDivider : GWMenuChild {

	public UISprite DividerIcon;
	public UILabel[] DividerLabels;

	public void SetDividerData(string spriteName, string dividerDetails) {
		SetDividerData(spriteName, new[] {dividerDetails});
	}
	public void SetDividerData(string spriteName, string[] dividerDetails) {
		if(DividerIcon != null) {
			DividerIcon.spriteName = spriteName;
		}
		SetDividerData(dividerDetails);
    }

    public void SetDividerData(string dividerDetails) {
        SetDividerData(new[] {dividerDetails});
    }

    public void SetDividerData(string[] dividerDetails) {
		if(DividerLabels == null || dividerDetails == null) {
			return;
		}

        // Labels pair with details by index: with three labels and two details, the third label
        // keeps its text, and extra details are ignored.
        for(int i = 0; i < DividerLabels.Length; i++) {
			if(i >= dividerDetails.Length) {
				continue;
			}
            DividerLabels[i].TextId(dividerDetails[i]);
        }
	}
}
