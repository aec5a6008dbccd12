using UnityEngine;
using System;

/// <summary>
/// This is a prefab for each button in the DropDownOptionsMenu. Fill in the Options list in that menu to create new dropdown options.
/// </summary>
public class DropDownMenuOption : GWButtonDraggable
{
	public UITexture OptionIcon;
	public UILabel OptionName;
	public GWSizer OptionsSizer;

	public void InitOption(DropDownOptionsMenu.Option option)
	{
        InitOption(option.OptionName, option.IconTextureFilePath, option.IconNameInTexture, option.OnSelected, option.OptionFontSize);
    }

    public void InitOption(string optionName, string iconFilePath, string iconNameInAtlas, Action onSelect, int optionFontSize)
    {
		if (!string.IsNullOrEmpty(optionName))
		{
			OptionName.TextId(optionName);
			// Zero or a negative size keeps the prefab's font size.
			if (optionFontSize > 0)
			{
				OptionName.fontSize = optionFontSize;
			}
		}
		else
		{
			OptionName.gameObject.SetActive(false);
		}

		// The icon needs both a file path and an atlas name; if either is missing it is hidden.
		if (!string.IsNullOrEmpty(iconNameInAtlas) && !string.IsNullOrEmpty(iconFilePath))
		{
            OptionIcon.SetTextureName(iconFilePath, iconNameInAtlas);
		}
		else
		{
            OptionIcon.gameObject.SetActive(false);
		}
		if (onSelect != null)
		{
			// Each call adds another handler, so initialising the same option twice runs onSelect
			// twice per click.
			EventDelegate.Add(this.OnClick,
				delegate
				{
					onSelect();
				});
		}
		if (OptionsSizer != null)
		{
			// Refreshed last, so the layout sees which label and icon ended up hidden.
			OptionsSizer.ForceRefresh();
		}
	}
}
