/*
 * A button that previews one guild shield option. Init records the index, press callback and
 * disabled state, then starts a coroutine on the global state object. That coroutine takes a
 * shield from the pool if none is held and loads the shield and background texture in parallel.
 * UpdateGuildShield refreshes the requirement icon, equipped highlight and heading, then re-inits
 * the held shield, keeping its current value for any part or color left unspecified.
 * OnButtonPressed hands Index to the callback, and OnCloseMenu gives the shield back to the pool,
 * so an Init must run before UpdateGuildShield can change the shield again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GuildShieldPreviewButton : GWButtonCurrency
{
	public UILabel Heading;
	public UITexture BackgroundTexture;
	public Transform GuildShieldHolder;
	public UISprite EquippedHighlight;
	public GameObject DisabledOverlay;

	public UITexture TargetIcon;
	public UILabel TargetAmount;

	/// <summary>
	/// Reported to the press callback; the unlock-data Init sets it from the unlock Id.
	/// </summary>
	public int Index { get; protected set; }
	private bool _IsEquipped;
	/// <summary>
	/// Setting this also shows or hides the equipped highlight through its alpha, so the flag and
	/// the visual change together.
	/// </summary>
	public bool IsEquipped
	{
		get
		{
			return _IsEquipped;
		}
		protected set
		{
			_IsEquipped = value;
			EquippedHighlight.alpha = _IsEquipped ? 1 : 0;
		}
	}

	protected Shield GuildShield;
	protected UILabel[] FeatureLabels;

	protected System.Action<int> OnButtonPressedCallback;

	/// <summary>
	/// Also toggles DisabledOverlay, so every assignment, including the one in Init, keeps the
	/// overlay in step with the disabled state.
	/// </summary>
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

	public Coroutine Init(GuildUnlocksData unlockData, GuildData guildData, string backgroundFileBase, System.Action<int> callback)
	{
		// With no unlock data the button is disabled and the requirement display keeps its current
		// state.
		bool disabled = true;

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

		// Without unlock data the current index is kept.
		return Init(unlockData != null ? unlockData.Id : Index, guildData, backgroundFileBase, callback, disabled);
	}

	public Coroutine Init(int index, GuildData guildData, string backgroundFileBase, System.Action<int> callback, bool disabled = false)
	{
		// The alpha is reset directly rather than through IsEquipped, so the stored flag is left
		// unchanged until UpdateGuildShield sets both.
		EquippedHighlight.alpha = 0;
		Index = index;
		OnButtonPressedCallback = callback;
		Disabled = disabled;

		// Started on the global state object, so loading can finish even if this button's
		// GameObject is deactivated; callers can yield on the returned Coroutine.
		return GWGameState.Inst.StartCoroutine(InitAsync(guildData, backgroundFileBase));
	}

	protected IEnumerator InitAsync(GuildData guildData, string backgroundFileBase)
	{
		List<Coroutine> runningCoroutines = new();

		// The shield is taken from the pool once and reused on later inits; OnCloseMenu returns
		// it.
		if (GuildShield == null)
		{
			GuildShield = GuildShieldMgr.Inst.GetGuildShieldFromStack(GuildShieldHolder);
		}
		runningCoroutines.Add(GuildShield.Init(guildData));

		var backgroundFilePath = HelperFunctions.GetBackgroundTextureFilePath(backgroundFileBase);
		runningCoroutines.Add(HelperFunctions.SetTextureAndOffset(BackgroundTexture, backgroundFilePath, backgroundFileBase, 0.5f, 0.5f, true));

		// Both loads are already running; yielding on each in turn ends only after both have
		// finished.
		for (int i = 0; i < runningCoroutines.Count; i++)
		{
			yield return runningCoroutines[i];
		}
	}

	public Coroutine UpdateGuildShield(GuildUnlocksData unlockData, string name, bool isEquipped, int shieldIndex = -1, int maskIndex = -1, int frameIndex = -1, int emblemIndex = -1, int shieldColorIndex = -1, int maskColorIndex = -1, int frameColorIndex = -1, int emblemColorIndex = -1)
	{
		// Same requirement handling as the unlock-data Init, except that LevelUp requirements are
		// shown with the guild-level icon.
		if (unlockData != null)
		{
			Disabled = !unlockData.Unlocked;

			var requirement = unlockData.RequiredReward;
			bool hasRequirement = requirement != null;
			if (hasRequirement)
			{
				var typeContainer = requirement.AsRewardTypeContainer;
				// Level-up requirements use the guild-level icon so they show as a guild level.
				if (typeContainer.RewardType == RewardType.LevelUp)
				{
					// use what this represents in text if we can
					typeContainer.RewardType = RewardType.GuildLevel;
				}
				IconTextureHelper.SetTextureFromType(typeContainer.RewardType, typeContainer.Id, TargetIcon);
				TargetAmount.text = HelperFunctions.LocalizeInt(requirement.Amount);
			}
			TargetIcon.cachedGameObject.SetActive(hasRequirement);
			TargetAmount.cachedGameObject.SetActive(hasRequirement);
		}

		IsEquipped = isEquipped;

		// A null or empty name keeps the current heading.
		if (!string.IsNullOrEmpty(name))
		{
			Heading.TextId(name);
		}

		// Before InitAsync has fetched a shield there is nothing to update, so this returns null
		// and callers must allow a null coroutine.
		if (GuildShield == null)
		{
			return null;
		}

		// Any negative index means keep the shield's current part or color, so one part can change
		// without passing the rest.
		if (shieldIndex < 0)
		{
			shieldIndex = GuildShield.ShieldIndex;
		}

		if (shieldColorIndex < 0)
		{
			shieldColorIndex = GuildShield.ShieldColorIndex;
		}

		if (maskIndex < 0)
		{
			maskIndex = GuildShield.MaskIndex;
		}

		if (maskColorIndex < 0)
		{
			maskColorIndex = GuildShield.MaskColorIndex;
		}

		if (frameIndex < 0)
		{
			frameIndex = GuildShield.FrameIndex;
		}

		if (frameColorIndex < 0)
		{
			frameColorIndex = GuildShield.FrameColorIndex;
		}

		if (emblemIndex < 0)
		{
			emblemIndex = GuildShield.EmblemIndex;
		}

		if (emblemColorIndex < 0)
		{
			emblemColorIndex = GuildShield.EmblemColorIndex;
		}

		// Example: passing only emblemIndex 3 keeps the other seven values from the current shield
		// and changes only the emblem.
		return GWGameState.Inst.StartCoroutine(UpdateGuildShieldAsync(shieldIndex, maskIndex, frameIndex, emblemIndex, shieldColorIndex, maskColorIndex, frameColorIndex, emblemColorIndex));
	}

	protected IEnumerator UpdateGuildShieldAsync(int shieldIndex, int maskIndex, int frameIndex, int emblemIndex, int shieldColorIndex, int maskColorIndex, int frameColorIndex, int emblemColorIndex)
	{
		// Re-inits the held shield with all eight values already resolved by the caller.
		yield return GuildShield.Init(shieldIndex, maskIndex, frameIndex, emblemIndex, shieldColorIndex, maskColorIndex, frameColorIndex, emblemColorIndex);
	}

	public void OnButtonPressed()
	{
		// With no callback set, a press does nothing.
		if (OnButtonPressedCallback != null)
		{
			OnButtonPressedCallback(Index);
		}
	}

	public void OnCloseMenu()
	{
		// Clearing the reference makes the next InitAsync take a fresh shield from the pool, and
		// UpdateGuildShield returns null until then.
		GuildShieldMgr.ReturnShieldToPool(GuildShield);
		GuildShield = null;
	}
}
