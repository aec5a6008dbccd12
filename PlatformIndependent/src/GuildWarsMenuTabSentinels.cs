/*
 * Shows four sentinel displays in a row and keeps them in step with the user's sentinel levels and
 * bonuses. Init creates the displays, sized from the window width, and links their buttons left
 * and right in a ring. RefreshData gives each sentinel its level and bonus, and disables those at
 * the top level. It then rebuilds the button ring over enabled sentinels only and picks a
 * selection. The bonuses button shows only while the tab is active, and the West face button opens
 * the bonuses breakdown menu.
 */
using UnityEngine;

public class GuildWarsMenuTabSentinels : GuildWarsMenuTab
{
	private enum SentinelCostCurrency
	{
		Gold,
		Gems,
		Glory,
		Souls
	}

	public GuildWarsSentinelDisplay SentinelDisplayPrefab;
	public Transform SentinelParent;
	public GuildWarsSentinelBonusesBreakdownMenu BonusesBreakdownMenuPrefab;
	public GameObject BonusesButtonDisplay;
	public GWSizer SentinelSizer;
	/// <summary>
	/// Local x offset between neighbouring sentinels when they are placed at creation.
	/// </summary>
	public float HorizontalSentinelSpacing = 300f;
	private GuildWarsSentinelDisplay[] Sentinels;
	/// <summary>
	/// Set after the first activation so that the sizer is refreshed only once.
	/// </summary>
	private bool SentinelsSized;
	public GameObject[] CurrencyDisplayObjects;

	public override void Init(GWMenuElement parent)
	{
		base.Init(parent);
		BonusesButtonDisplay.SetActive(false);
		CreateSentinelObjects();
	}

	public override void Activate()
	{
		base.Activate();
		BonusesButtonDisplay.SetActive(true);
		if (!SentinelsSized)
		{
			SentinelSizer.ForceRefresh();
			SentinelsSized = true;
		}
	}

	public override void Deactivate()
	{
		base.Deactivate();
		BonusesButtonDisplay.SetActive(false);
	}

	public override void RefreshData()
	{
		GuildWarsDataClass guildWarsData = GuildWarsData;
		if (guildWarsData == null || !guildWarsData.IsPlayingGuildWars)
		{
			GuildWarsMenu.NotInvolvedInCurrentWarMessage.SetActive(true);
			SentinelParent.gameObject.SetActive(false);
			return;
		}
		GWEconomyModel economyModel = GWGameState.Inst.EconomyModel;
		GuildWarsSentinelData sentinelData = null;
		GWButton selectedButton = Menu.SelectedElement as GWButton;
		for (int i = 0; i < Sentinels.Length; i++)
		{
			// Sentinel i is looked up by casting i to SentinelType. If no data comes back, that
			// display keeps whatever it showed before.
			sentinelData = economyModel.GetSentinelData((GuildWarsSentinelDisplay.SentinelType)i);
			if (sentinelData == null)
			{
				continue;
			}
			int level = guildWarsData.UserGuildWarsSentinelLevels[i];
			// The bonus is the HigherBonus value for the guild's rank times the level. For
			// example, 2.5 at level 3 gives 7.5.
			float bonusAmount = sentinelData.HigherBonus[guildWarsData.GuildWarsRank] * level;
			// A sentinel is maxed, and its button disabled, once its level reaches the number of
			// gem-cost entries. With 5 costs, level 5 is disabled.
			bool disabled = level >= economyModel.GuildWarsSentinelsGemsCost.Length;
			Sentinels[i].SetSentinelData((GuildWarsSentinelDisplay.SentinelType)i, level, GWGameState.Inst.UserData.GuildWarsStatBonuses[i], bonusAmount, !disabled);
			Sentinels[i].Button.Disabled = disabled;
			// Keeps the current selection while it is usable. Otherwise it takes the first enabled
			// sentinel reached after the selection became unusable.
			selectedButton = ((selectedButton == null || selectedButton.Disabled) && !Sentinels[i].Button.Disabled) ? Sentinels[i].Button : selectedButton;
		}
		UpdateButtonLinks();
		// The fallback loop does not break, so it picks the last enabled sentinel, or null when
		// all are disabled.
		if (selectedButton == null || selectedButton.Disabled)
		{
			selectedButton = null;
			for (int j = 0; j < Sentinels.Length; j++)
			{
				if (!Sentinels[j].Button.Disabled)
				{
					selectedButton = Sentinels[j].Button;
				}
			}
		}
		Menu.SelectedElement = selectedButton;
		InitialSelection = selectedButton;
		if (selectedButton != null)
		{
			// Runs the button's OnSelected actions directly so the display reacts as if the button
			// had just been selected.
			for (int k = 0; k < selectedButton.OnSelected.Count; k++)
			{
				selectedButton.OnSelected[k].Execute();
			}
		}
	}

	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		// While input is blocked, every event is swallowed.
		if (InputBlocked)
		{
			return true;
		}
		if (controllerEvent.Button == GameController.Buttons.West)
		{
			ShowBonusesBreakdownMenu();
			return true;
		}
		return base.OnControllerEvent(controllerEvent);
	}

	private void CreateSentinelObjects()
	{
		DestroySentinelObjects();
		// The count is fixed at four, matching the four bonus slots built in
		// ShowBonusesBreakdownMenu.
		Sentinels = new GuildWarsSentinelDisplay[4];
		GuildWarsSentinelDisplay sentinelDisplay = null;
		GWButton previousButton = null;
		// Takes the width from the prefab's UISprite, or 325 if it has none.
		int sentinelWidth = ((((Component)SentinelDisplayPrefab).GetComponent<UISprite>() != null) ? ((UIWidget)((Component)SentinelDisplayPrefab).GetComponent<UISprite>()).width : 325);
		int windowWidth = Mathf.FloorToInt(((Component)GuildWarsMenu).GetComponent<UIPanel>().GetWindowSize().x);
		// Spacing is (windowWidth / sentinelWidth - 4) / 4 * 100, clamped to 0..25. A 1500-wide
		// window with 325-wide sentinels gives 15.4, rounded to 15. A 1920-wide window gives about
		// 47.7, clamped to 25.
		float spacing = Mathf.Clamp(((float)windowWidth / (float)sentinelWidth - (float)Sentinels.Length) / (float)Sentinels.Length * 100f, 0f, 25f);
		SentinelSizer.ItemSpacing = Mathf.Round(spacing);
		for (int i = 0; i < Sentinels.Length; i++)
		{
			sentinelDisplay = Object.Instantiate(SentinelDisplayPrefab, SentinelParent);
			sentinelDisplay.transform.localScale = Vector3.one;
			sentinelDisplay.transform.localPosition = new Vector3(HorizontalSentinelSpacing * (float)i, 0f);
			sentinelDisplay.Init(Parent);
			if (previousButton != null)
			{
				previousButton.LinkRight = sentinelDisplay.Button;
				sentinelDisplay.Button.LinkLeft = previousButton;
			}
			previousButton = sentinelDisplay.Button;
			Sentinels[i] = sentinelDisplay;
		}
		// Closes the ring by linking the last button back to the first, which also becomes the
		// initial selection.
		GWButton button = Sentinels[0].Button;
		if (button != null && previousButton != null)
		{
			previousButton.LinkRight = button;
			button.LinkLeft = previousButton;
			InitialSelection = button;
		}
	}

	private void DestroySentinelObjects()
	{
		if (Sentinels != null)
		{
			for (int i = 0; i < Sentinels.Length; i++)
			{
				Object.Destroy(((Component)Sentinels[i]).gameObject);
			}
		}
		Sentinels = null;
	}

	public void ShowBonusesBreakdownMenu()
	{
		GuildWarsDataClass guildWarsData = GuildWarsData;
		GWEconomyModel economyModel = GWGameState.Inst.EconomyModel;
		int[] bonusAmounts = new int[4];
		for (int i = 0; i < bonusAmounts.Length; i++)
		{
			// Level L reads BonusAmount[L - 1], so level 2 uses index 1. Level 0 gives 0.
			bonusAmounts[i] = ((guildWarsData.UserGuildWarsSentinelLevels[i] > 0) ? economyModel.GuildWarsSentinels[i].BonusAmount[guildWarsData.UserGuildWarsSentinelLevels[i] - 1] : 0);
		}
		GuildWarsSentinelBonusesBreakdownMenu.InitData initData = new GuildWarsSentinelBonusesBreakdownMenu.InitData(guildWarsData.GuildWarsRank, GWGameState.Inst.UserData.GuildWarsStatBonuses, bonusAmounts, guildWarsData.GuildWarsSentinelLevels);
		GuildWarsMenu.MenuSystem.PushMenu(BonusesBreakdownMenuPrefab, null, false, false, initData);
	}

	/// <summary>
	/// Rebuilds the left/right chain over enabled buttons only, so disabled ones are skipped. The
	/// ends wrap when two or more are enabled. Disabled buttons keep their old links.
	/// </summary>
	private void UpdateButtonLinks()
	{
		GWMenuElement firstElement = null;
		GWMenuElement lastElement = null;
		for (int i = 0; i < Sentinels.Length; i++)
		{
			if (!Sentinels[i].Button.Disabled)
			{
				Sentinels[i].Button.LinkLeft = null;
				Sentinels[i].Button.LinkRight = null;
				if (lastElement != null)
				{
					Sentinels[i].Button.LinkLeft = lastElement;
					lastElement.LinkRight = Sentinels[i].Button;
				}
				lastElement = Sentinels[i].Button;
				if (firstElement == null)
				{
					firstElement = lastElement;
				}
			}
		}
		if (firstElement != null && lastElement != null && lastElement != firstElement)
		{
			firstElement.LinkLeft = lastElement;
			lastElement.LinkRight = firstElement;
		}
	}
}
