/*
 * Option bag for icon textures: by default the image fits and centers in its widget, edges are not
 * trimmed, no downloading popup shows, and soul icons use the group image.
 */
using UnityEngine;

public class IconTextureOptions
{
	public bool FitInWidget = true;
	public GWTextureManager_UITextureExtensions.HorizontalAnchor HorizontalAnchor = GWTextureManager_UITextureExtensions.HorizontalAnchor.Center;
	public GWTextureManager_UITextureExtensions.VerticalAnchor VerticalAnchor = GWTextureManager_UITextureExtensions.VerticalAnchor.Center;
	public bool TrimEmptyEdges = false;
	public bool ShowDownloadingPopup = false;

	public bool Souls_UseImageOfAGroupOfSouls = true;
	public bool Traits_UseImageOfAGroupOfTraitstones = false;
	public bool CycleIconsWhenPossible = false;
}
