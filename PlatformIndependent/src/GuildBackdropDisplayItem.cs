/*
 * A selectable backdrop tile. SetData loads its texture, adds the click callback, clears the
 * selection look, and shows the lock state along with any reward needed to unlock it. Setting
 * Disabled also toggles an overlay, and SetBackdropSelected swaps the default background and label
 * for a selected sprite.
 */
using UnityEngine;

public class GuildBackdropDisplayItem : GWButtonDraggable
{
	public UILabel Title;
	public UITexture BackgroundTexture;
	public GameObject SelectedSprite;
	public GameObject DisabledOverlay;
	public string BackdropName { get; private set; }

	public UITexture TargetIcon;
	public UILabel TargetAmount;

	private const float StartXOffset = 0.25f;

	public override bool Disabled
	{
		get
		{
			return base.Disabled;
		}
		set
		{
			base.Disabled = value;

			DisabledOverlay.gameObject.SetActive(value);
		}
	}

	public void SetData(string filename, GuildBackdropUnlocksData unlockData, EventDelegate.Callback onClickCallback, int backgroundUsageIndex = 1)
	{
		BackdropName = filename;

		// The texture's x offset scales with the usage index. Index 1 gives 0.25, and index 2
		// gives 0.5.
		var xOffset = StartXOffset * backgroundUsageIndex;
		HelperFunctions.SetTextureAndOffset(BackgroundTexture, HelperFunctions.GetBackgroundTextureFilePath(BackdropName), BackdropName, xOffset: xOffset);
		EventDelegate.Add(OnClick, onClickCallback);
		SetBackdropSelected(false);

		// A tile stays disabled, with no requirement shown, when no unlock data is passed.
		bool disabled = true;
		TargetIcon.cachedGameObject.SetActive(false);
		TargetAmount.cachedGameObject.SetActive(false);

		if (unlockData != null)
		{
			disabled = !unlockData.Unlocked;

			var requirement = unlockData.RequiredReward;
			bool hasRequirement = requirement != null;
			if (hasRequirement)
			{
				var typeContainer = requirement.AsRewardTypeContainer;
				IconTextureHelper.SetTextureFromType(typeContainer.RewardType, typeContainer.Id, TargetIcon);
				TargetAmount.text = HelperFunctions.LocalizeInt(requirement.Amount);
			}

			TargetIcon.cachedGameObject.SetActive(hasRequirement);
			TargetAmount.cachedGameObject.SetActive(hasRequirement);
		}

		Disabled = disabled;
	}

	public void SetBackdropSelected(bool selected)
	{
		SelectedSprite.SetActive(selected);
		if (Background != null)
		{
			// While selected, the button's own background and label are hidden in favour of
			// SelectedSprite. Both checks allow either one to be absent.
			Background.enabled = !selected;
		}

		if (Label != null)
		{
			Label.enabled = !selected;
		}
	}
}
