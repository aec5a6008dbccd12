/*
 * Shows one mail message in a menu. It fills the icon, title, sender, sent and expiry times, body
 * and a reward strip from a MailData, then shows Claim, Yes/No or no buttons depending on whether
 * the mail is collected, a guild invite or ordinary. Init is a coroutine that keeps yielding until
 * Busy is cleared by closing or accepting. Rewards come from either the SimpleReward array or the
 * LootTable; static helpers turn them into MailObject rows through AddRewardItem. Accepting runs
 * an "accept_mail" action behind a loading screen, reports through the results delegate, pops the
 * menu and then shows unlocks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MailOpenMenu : GWMenu
{
	/// <summary>
	/// Cap on reward widgets created at once. When there are more rewards, DisplayRewardItems pages
	/// through them in groups of this size.
	/// </summary>
	private const int MAX_REWARD_DISPLAYS = 5;

	#region Public Properties
	public MailData MailData { get; private set; }
	public int MailIndex { get; private set; }
	/// <summary>
	/// Init yields each frame while this is true. CloseMenu and AcceptMailCoroutine clear it, which
	/// lets a caller waiting on Init continue.
	/// </summary>
	public bool Busy { get; set; }
	/// <summary>
	/// Set once by AcceptMailCoroutine. It blocks input through InputBlocked and makes a second
	/// accept request return immediately.
	/// </summary>
	public bool IsClosing { get; private set; }
	private bool IsWeapon
	{
		get { return this.MailData.LootTable.WeaponId >= GWDataConstants.Weapon_ID_Min; }
	}

	// Overriden getters...
	public override bool InputBlocked
	{
		// Input stays blocked from the moment an accept starts, so the back button cannot also
		// fire CloseMenu.
		get { return base.InputBlocked || IsClosing; }
	}
	#endregion Public Properties

	#region Menu Elements
	public UISprite Icon = null;
	public UILabel Title = null;
	public UILabel StartTime = null;
	public UILabel StartTimeLabel = null;
	public UILabel ExpireTime = null;
	public UILabel Sender = null;
	public UILabel SenderLabel = null;
	public UILabel Message = null;
	public UILabel CollectedMessage = null;
	public GWSizer RewardsGroup = null;
	public MailItemReward RewardPrefab = null;

	public GWButton ClaimButton = null;
	public GWButton YesButton = null;
	public GWButton NoButton = null;
	#endregion Menu Elements

	#region Private Variables
	/// <summary>
	/// The first argument is true after the accept_mail action, together with the loader's new mail
	/// tab array. It is false when the menu is closed without accepting.
	/// </summary>
	public delegate void Delegate(bool mailRead, MailTab[] MailTabArray = null);
	private Delegate ResultsDelegate = null;

	private const int TEXT_LABEL_PADDING_PX = 15;
	public List<MailItemReward> Rewards = new List<MailItemReward>();
	#endregion Private Variables

	/// <summary>
	/// Filled by SetupRewardItems during Init. Its count decides the Claim button text, so reward
	/// setup must run before the button block in Init.
	/// </summary>
	private List<MailObject> MailObjects = new List<MailObject>();

	#region Public Functions
	/// <summary>
	/// Stores the mail and callback, fills every label, builds reward rows and then picks the
	/// button set. It keeps running until Busy is cleared, so the caller can yield on it to wait
	/// for the user's choice.
	/// </summary>
	public IEnumerator Init(MailData mailData, int mailIndex, Delegate resultsDelegate, bool isCollectedMail)
	{
		Busy = true;
		this.MailData = mailData;
		this.MailIndex = mailIndex;
		this.ResultsDelegate = resultsDelegate;

		// The Icon is optional. An empty sprite name leaves whatever sprite the prefab already
		// had.
		if(Icon )
		{
			string iconSprite = this.MailData.GetMailIconSpriteName( mailData, isCollectedMail );
			if( !string.IsNullOrEmpty( iconSprite ) )
			{
				this.Icon.spriteName = iconSprite;
			}
		}
		Title.TextId( mailData.GetTitle() );
		SetSenderStrings(this.MailData);
		SetStartString();
		SetExpireString(isCollectedMail);
		SetMessageText();
		SetupRewardItems();

		CollectedMessage.gameObject.SetActive(isCollectedMail);

		// Collected mail is read-only and gets no buttons. Guild invites get Yes/No, and all other
		// mail gets a single Claim/Continue button.
		if(isCollectedMail)
		{
			ClaimButton.gameObject.SetActive(false);
			YesButton.gameObject.SetActive(false);
			NoButton.gameObject.SetActive(false);
		}
		else
		if(this.MailData.IsGuildInvite)
		{
			ClaimButton.gameObject.SetActive(false);
			YesButton.gameObject.SetActive(true);
			NoButton.gameObject.SetActive(true);
			// Controller focus starts on declining the invite.
			SelectedElement = NoButton;
		}
		else
		{
			ClaimButton.gameObject.SetActive(true);
			YesButton.gameObject.SetActive(false);
			NoButton.gameObject.SetActive(false);
			SelectedElement = ClaimButton;
			// With no reward rows built, the button reads "[CONTINUE]" instead of "[CLAIM]".
			ClaimButton.Label.TextId(MailObjects.Count == 0 ? "[CONTINUE]" : "[CLAIM]");
		}

		// Keeps Init alive so a caller yielding on it waits until the menu is closed or the mail
		// is accepted.
		while(Busy)
		{
			yield return HelperFunctions.waitForEndOfFrame;
		}
	}

	#region Message Follow-up Functions
	private void SetMessageText()
	{
		this.Message.text = this.MailData.GetMessage();
	}

	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		// Returning true while blocked consumes the event, so no other handler sees it.
		if(InputBlocked) return true;
		if(controllerEvent.IsBackButton)
		{
			CloseMenu();
			return true;
		}

		return base.OnControllerEvent(controllerEvent);
	}
	/// <summary>
	/// Clears Busy so Init finishes, then reports the mail as not read before the base close runs.
	/// </summary>
	public override void CloseMenu()
	{
		this.Busy = false;
		ResultsDelegate(false); // false because not read...
		base.CloseMenu();
	}

	/// <summary>
	/// Non-invite mail falls through to the ordinary accept, so one button handler can serve both
	/// kinds.
	/// </summary>
	public void AcceptGuildInvite()
	{
		if(this.MailData.IsGuildInvite)
		{
			// Started on the game state object rather than this menu, because the coroutine closes
			// this menu partway through and must keep running.
			GWGameState.Inst.StartCoroutine(AcceptGuildInviteCoroutine());
		}
		else
		{
			AcceptMail();
		}
	}

	/// <summary>
	/// Accepts the mail, reports the new tabs, closes the menu and then tries to join the inviting
	/// guild. The server steps each run behind a loading screen.
	/// </summary>
	private IEnumerator AcceptGuildInviteCoroutine()
	{
		Dictionary<string, object> mailArgs = new Dictionary<string, object>()
		{
			{ "Index", MailIndex },
			{ "Mail", new MailData[]{ this.MailData} }
		};

		// Accept mail...
		yield return DoWithLoadingScreen(GWSimpleLoader.LoadAction("accept_mail", mailArgs));

		// Tell the main menu that there is a change...
		ResultsDelegate(true, GWSimpleLoader.Inst.Results.MailTabArray);

		// Close the menu...
		CloseMenu();

		// Runs after the menu has closed, using the guild id carried by the invite.
		yield return DoWithLoadingScreen(GWJoinGuildLoader.TryJoinGuild(this.MailData.GuildInviteGuildId));
	}

	/// <summary>
	/// Started on the game state object because the coroutine pops this menu before it shows
	/// unlocks.
	/// </summary>
	public void AcceptMail()
	{
		GWGameState.Inst.StartCoroutine(AcceptMailCoroutine());
	}

	/// <summary>
	/// The sequence is: guard against a repeat, release Init, send accept_mail, report results, pop
	/// the menu, then show any rewards or unlocks the server returned.
	/// </summary>
	private IEnumerator AcceptMailCoroutine()
	{
		// A second call while one is running exits here, so the mail is accepted only once.
		if(this.IsClosing) yield break;
		IsClosing = true;

		// Clears Busy so the Init coroutine can end while the accept continues.
		Busy = false;

		// The server action takes the mail's index and a one-element array holding this mail.
		Dictionary<string, object> mailArgs = new Dictionary<string, object>()
		{
			{ "Index", MailIndex },
			{ "Mail", new MailData[]{ this.MailData} }
		};

		// Accept mail...
		yield return DoWithLoadingScreen(GWSimpleLoader.LoadAction("accept_mail", mailArgs));

		// Tell the main menu that there is a change...
		ResultsDelegate(true, GWSimpleLoader.Inst.Results.MailTabArray);

		// Close the menu...
		MenuSystem.PopActiveMenu(); // needs to instant, because rewards may open a menu and this callstack is below that

		// The new-style reward array takes precedence. Unlock data is pushed in both branches, and
		// ShowAllUnlocks gets null when only legacy unlocks exist. If the server returns neither,
		// nothing more is shown.
		if(GWSimpleLoader.Inst.Results.SimpleRewardArray != null && GWSimpleLoader.Inst.Results.SimpleRewardArray.Length > 0) // New Style of rewards
		{
			//There're rewards so we need to see the chest open menu, and possibly some unlocks to go through
			GWGameState.Inst.PushUnlockData(GWSimpleLoader.Inst.Results.UnlockData);
			GWMenuSuperSystem.Inst.ShowAllUnlocks(GWSimpleLoader.Inst.Results.SimpleRewardArray, false);
		}
		else if(GWSimpleLoader.Inst.Results.UnlockData != null && GWSimpleLoader.Inst.Results.UnlockData.Length > 0) // Legacy support for unlock data
		{
			//There're unlocks to go through
			GWGameState.Inst.PushUnlockData(GWSimpleLoader.Inst.Results.UnlockData);
			GWMenuSuperSystem.Inst.ShowAllUnlocks(null, false);
		}
	}
	#endregion Message Follow-up Functions

	#endregion Public Functions

	#region Controls Set-Up
	/// <summary>
	/// Hides both the sender value and its label when there is no sender. It then positions the
	/// value just right of the localized "[MAIL_FROM]" label.
	/// </summary>
	private void SetSenderStrings(MailData mailData)
	{
		if (mailData != null && mailData.Sender != null)
		{
			Sender.text = mailData.Sender;
			Sender.gameObject.SetActive(true);
			SenderLabel.gameObject.SetActive(true);
		}
		else
		{
			Sender.gameObject.SetActive(false);
			SenderLabel.gameObject.SetActive(false);
		}

		//align text to label
		if (SenderLabel)
		{
			SenderLabel.TextId("[MAIL_FROM]");
			SenderLabel.UpdateNGUIText();
			Vector2 printSize = NGUIText.CalculatePrintedSize(SenderLabel.text);
			// For example, with the label at x = -200 and a printed width of 80, the sender text
			// moves to -200 + 80 + 15 = -105, keeping its y and z.
			Sender.transform.localPosition = new Vector3(SenderLabel.transform.localPosition.x + printSize.x + TEXT_LABEL_PADDING_PX, Sender.transform.localPosition.y, Sender.transform.localPosition.z);
		}
	}

	private void SetStartString()
	{
		// Picks the largest unit that is positive. For example, 1 day 5 hours gives Days = 1 and
		// the singular "[ROSTER_DAY_AGO]" with 1.
		TimeSpan dateDiff = GWGameState.Inst.ServerTime - this.MailData.StartDateTime;
		if (dateDiff.Days > 0)
		{
			StartTime.TextId((dateDiff.Days > 1) ? "[ROSTER_DAYS_AGO]" : "[ROSTER_DAY_AGO]", dateDiff.Days);
		}
		else
		if (dateDiff.Hours > 0)
		{
			StartTime.TextId((dateDiff.Hours > 1) ? "[ROSTER_HOURS_AGO]" : "[ROSTER_HOUR_AGO]", dateDiff.Hours);
		}
		else
		{
			// A start time in the future gives negative components that fall through to here, and
			// the clamp shows them as 0 minutes.
			StartTime.TextId("[ROSTER_MINUTES_AGO]", Mathf.Max(dateDiff.Minutes, 0));
		}

		//align text to label
		if (StartTimeLabel)
		{
			StartTimeLabel.TextId("[MAIL_SENT]");
			StartTimeLabel.UpdateNGUIText();
			Vector2 printSize = NGUIText.CalculatePrintedSize(StartTimeLabel.text);
			StartTime.transform.localPosition = new Vector3(StartTimeLabel.transform.localPosition.x + printSize.x + TEXT_LABEL_PADDING_PX, StartTime.transform.localPosition.y, StartTime.transform.localPosition.z);
		}
	}

	/// <summary>
	/// For collected mail this measures time since collection. Otherwise it measures time left
	/// until EndDateTime.
	/// </summary>
	private void SetExpireString(bool isCollectedMail)
	{
		TimeSpan dateDiff =
		(
			isCollectedMail ?
				GWGameState.Inst.ServerTime -this.MailData.CollectedDateTime
				:
				this.MailData.EndDateTime - GWGameState.Inst.ServerTime
		);

		// The open bracket is completed by a unit suffix below, for example "[EXPIRES_IN" +
		// "_DAYS]" = "[EXPIRES_IN_DAYS]". There is no singular/plural choice here, unlike the sent
		// time.
		string textId = isCollectedMail ? "[COLLECTED_AGO" : "[EXPIRES_IN";
		// Mail with no expiry (EndTime 0) shows no expiry label.
		if (!isCollectedMail && this.MailData.EndTime == 0)
		{
			ExpireTime.text = string.Empty;
		}
		else
		if (dateDiff.Days > 0)
		{
			ExpireTime.TextId(textId + "_DAYS]", dateDiff.Days);
		}
		else
		if (dateDiff.Hours > 0)
		{
			ExpireTime.TextId(textId + "_HOURS]", dateDiff.Hours);
		}
		else
		{
			// Mail already past its end time has all components negative, so it lands here and
			// shows 0 minutes.
			ExpireTime.TextId(textId + "_MINUTES]", Mathf.Max(dateDiff.Minutes, 0));
		}
	}

	/// <summary>
	/// The SimpleReward array wins over the LootTable when both exist. The HasRewards consistency
	/// warnings are only checked on the LootTable path.
	/// </summary>
	private void SetupRewardItems()
	{
		if( this.MailData.SimpleRewardArray == null && this.MailData.LootTable == null)
		{
			return;
		}

		if (this.MailData.SimpleRewardArray != null)
		{
			GetMailObjectsFromSimpleRewards(this.MailData.SimpleRewardArray, MailObjects);
		}
		else
		{
			GetMailObjectsFromLootData(this.MailData.LootTable, MailObjects );
			
			if( MailObjects.Count > 0 && this.MailData.HasRewards() == false )
			{
				Debug.LogWarning( "MailOpen menu has rewards to display but MailData says there's no rewards. MailData.HasRewards may need updated code." );
			}
			
			if( MailObjects.Count == 0 && this.MailData.HasRewards() == true )
			{
				Debug.LogWarning( "MailOpen menu has found no rewards to display but MailData says there are rewards. MailOpenMenu.SetupRewardItems may need updated code." );
			}
		}

		// Runs on this menu, so the endless paging loop stops when Unity stops this component's
		// coroutines.
		StartCoroutine(DisplayRewardItems(MailObjects));
	}

	/// <summary>
	/// Appends rows in a fixed order, which becomes the display order. Every amount goes through
	/// AddRewardItem, which drops zero and negative amounts.
	/// </summary>
	public static void GetMailObjectsFromLootData(LootTable lootTable, List<MailObject> mailObjects )
	{
		if( lootTable == null )
		{
			return;
		}
		LootTable loot = lootTable;

		// Both gold fields show as a single Gold row.
		int gold = loot.Gold + loot.ShopGold;

		int runeCount = 0;
		int runeId = 0;
		// All rune entries sum into one row. The id is kept only when there is exactly one rune
		// entry, otherwise it is 0. For example, amounts 3 and 2 give one "x5" row with id 0.
		if (loot.Runes != null && loot.Runes.Length > 0)
		{
			for(int i = 0; i < loot.Runes.Length; ++i)
			{
				runeCount += loot.Runes[i].RuneAmount;
			}

			if (loot.Runes.Length == 1)
			{
				runeId = loot.Runes[0].RuneId;
			}
		}

		AddRewardItem(mailObjects, RewardType.Rune, runeCount, runeId);
		AddRewardItem(mailObjects, RewardType.Gold, gold); // renamed from Coins -> Gold
		// Each key slot becomes its own row, with the slot number passed as the reward id.
		AddRewardItem(mailObjects, RewardType.Keys, loot.ShopKeyType0, 0);
		AddRewardItem(mailObjects, RewardType.Keys, loot.ShopKeyType1, 1);
		AddRewardItem(mailObjects, RewardType.Keys, loot.ShopKeyType2, 2);
		AddRewardItem(mailObjects, RewardType.Keys, loot.ShopKeyType3, 3);
		AddRewardItem(mailObjects, RewardType.Keys, loot.ShopKeyType4, 4);
		AddRewardItem(mailObjects, RewardType.Keys, loot.ShopKeyType5, 5);
		AddRewardItem(mailObjects, RewardType.Souls, loot.ShopSouls);
		AddRewardItem(mailObjects, RewardType.Gems, loot.ShopGems);
		AddRewardItem(mailObjects, RewardType.Glory, loot.Glory);
		AddRewardItem(mailObjects, RewardType.Trophies, loot.Trophies);
		// A TroopAmount of 0 is shown as 1 for both the specific and the random troop.
		AddRewardTroop(mailObjects, RewardType.Troop, loot.TroopId, loot.TroopAmount == 0 ? 1 : loot.TroopAmount);
		AddRewardRandomTroop(mailObjects, RewardType.RandomTroop, loot.RandomTroop, loot.TroopAmount == 0 ? 1 : loot.TroopAmount);
		AddRewardWeapon(mailObjects, RewardType.Weapon, loot.WeaponId);
		AddRewardItem(mailObjects, RewardType.TreasureMaps, loot.ShopTreasureMaps);
		AddRewardItem(mailObjects, RewardType.GuildSeals, loot.ShopSeals);
		AddRewardItem(mailObjects, RewardType.JewelDiamond, loot.Diamonds);
		AddRewardItem(mailObjects, RewardType.JewelShard, loot.JewelShards);
		AddRewardItem(mailObjects, RewardType.VaultKeys, loot.VaultKeys);
		AddRewardItem(mailObjects, RewardType.ChaosShards, loot.ChaosShards);
		AddRewardSkin(mailObjects, RewardType.Skin, loot.SkinId);
		AddRewardItem(mailObjects, RewardType.VIPPoints, loot.VIPPoints);
		AddRewardItem(mailObjects, RewardType.DelveAttempts, loot.DelveAttempts);

		// Jewels...
		if(loot.Jewels != null)
		{
			if(loot.Jewels.Length > 0)
			{
				for(int i = 0; i < loot.Jewels.Length; ++i)
				{
					LootTable.JewelData jewelData = loot.Jewels[i];
					AddRewardItem(mailObjects, RewardType.Jewel, jewelData.JewelAmount, jewelData.JewelId);
				}
			}
		}

		// Orbs...
		if(loot.Orbs != null)
		{
			if(loot.Orbs.Length > 0)
			{
				// Works on a copy, and merged entries are fresh OrbData clones, so adding amounts
				// never changes loot.Orbs itself.
				List<LootTable.OrbData> orbs = new List<LootTable.OrbData>(loot.Orbs);

				LootTable.OrbData orbData1 = null;
				LootTable.OrbData orbData2 = null;

				// Walks backwards so RemoveAt does not skip entries. All id 8 orbs merge into one
				// row, and likewise for id 9. For example, [8:2, 5:1, 8:3] becomes [5:1, 8:5].
				for(int i = orbs.Count - 1; i >= 0; --i)
				{
					LootTable.OrbData orbData = orbs[i];
					if(orbData.OrbId == 8)
					{
						if (orbData1 == null)
						{
							orbData1 = new LootTable.OrbData(orbData);
							orbs[i] = orbData1;
						}
						else
						{
							orbData1.OrbAmount += orbData.OrbAmount;
							orbs.RemoveAt(i);
						}
					}
					else
					if(orbData.OrbId == 9)
					{
						if (orbData2 == null)
						{
							orbData2 = new LootTable.OrbData(orbData);
							orbs[i] = orbData2;
						}
						else
						{
							orbData2.OrbAmount += orbData.OrbAmount;
							orbs.RemoveAt(i);
						}
					}
				}

				for(int i = 0; i < orbs.Count; ++i)
				{
					LootTable.OrbData orbData = orbs[i];
					AddRewardItem(mailObjects, RewardType.Orb, orbData.OrbAmount, orbData.OrbId);
				}
			}
		}

		// Live Event Currency Energy
		if(loot.LiveEventEnergyArray != null)
		{
			if(loot.LiveEventEnergyArray.Length > 0)
			{
				for(int i = 0; i < loot.LiveEventEnergyArray.Length; ++i)
				{
					LootTable.LiveEventEnergyData tmpData = loot.LiveEventEnergyArray[i];
					// Live event rows use the helper's text as override text instead of "xN".
					AddRewardItem(mailObjects, RewardType.LiveEventEnergy, tmpData.Amount, tmpData.LiveEventType, RewardTypeHelperFunctions.GetTextFromType(RewardType.LiveEventEnergy, tmpData.Amount, tmpData.LiveEventType));
				}
			}
		}

		// Live Event Currency Troop
		if(loot.LiveEventTroopArray != null)
		{
			if(loot.LiveEventTroopArray.Length > 0)
			{
				for(int i = 0; i < loot.LiveEventTroopArray.Length; ++i)
				{
					LootTable.LiveEventEnergyData tmpData = loot.LiveEventTroopArray[i];
					AddRewardItem(mailObjects, RewardType.LiveEventTroop, tmpData.Amount, tmpData.LiveEventType, RewardTypeHelperFunctions.GetTextFromType(RewardType.LiveEventTroop, tmpData.Amount, tmpData.LiveEventType));
				}
			}
		}

		// Live Event Currency Pool
		if(loot.LiveEventPoolArray != null)
		{
			if(loot.LiveEventPoolArray.Length > 0)
			{
				for(int i = 0; i < loot.LiveEventPoolArray.Length; ++i)
				{
					LootTable.LiveEventEnergyData tmpData = loot.LiveEventPoolArray[i];
					AddRewardItem(mailObjects, RewardType.LiveEventPoolTroop, tmpData.Amount, tmpData.LiveEventType, RewardTypeHelperFunctions.GetTextFromType(RewardType.LiveEventPoolTroop, tmpData.Amount, tmpData.LiveEventType));
				}
			}
		}

		// Pets...
		if(loot.Pets != null)
		{
			if(loot.Pets.Length > 0)
			{
				for(int i = 0; i < loot.Pets.Length; ++i)
				{
					LootTable.RewardData petData = loot.Pets[i];
					AddRewardItem(mailObjects, RewardType.Pet, petData.Amount, petData.Id);
				}
			}
		}

		// PetFood...
		if(loot.PetFood != null)
		{
			if(loot.PetFood.Length > 0)
			{
				for(int i = 0; i < loot.PetFood.Length; ++i)
				{
					LootTable.RewardData foodData = loot.PetFood[i];
					AddRewardItem(mailObjects, RewardType.PetFood, foodData.Amount, foodData.Id);
				}
			}
		}

		// Ingots...
		if(loot.Ingots != null)
		{
			if(loot.Ingots.Length > 0)
			{
				for(int i = 0; i < loot.Ingots.Length; ++i)
				{
					LootTable.RewardData ingotData = loot.Ingots[i];
					AddRewardItem(mailObjects, RewardType.Ingots, ingotData.Amount, ingotData.Id);
				}
			}
		}

		// ChampionXP...
		if(loot.ChampionXP != null)
		{
			if(loot.ChampionXP.Length > 0)
			{
				for(int i = 0; i < loot.ChampionXP.Length; ++i)
				{
					LootTable.RewardData xpData = loot.ChampionXP[i];
					AddRewardItem(mailObjects, RewardType.ChampionXP, xpData.Amount, xpData.Id);
				}
			}
		}

		// LiveEventScrolls...
		if(loot.LiveEventScrolls != null)
		{
			if(loot.LiveEventScrolls.Length > 0)
			{
				for(int i = 0; i < loot.LiveEventScrolls.Length; ++i)
				{
					LootTable.RewardData scrollData = loot.LiveEventScrolls[i];
					AddRewardItem(mailObjects, RewardType.LiveEventScroll, scrollData.Amount, scrollData.Id);
				}
			}
		}

		// ForgeScrolls...
		if(loot.ForgeScrolls != null)
		{
			if(loot.ForgeScrolls.Length > 0)
			{
				for(int i = 0; i < loot.ForgeScrolls.Length; ++i)
				{
					LootTable.RewardData scrollData = loot.ForgeScrolls[i];
					AddRewardItem(mailObjects, RewardType.ForgeScroll, scrollData.Amount, scrollData.Id);
				}
			}
		}

		// Gifts...
		if(loot.Gifts != null)
		{
			if(loot.Gifts.Length > 0)
			{
				for(int i = 0; i < loot.Gifts.Length; ++i)
				{
					LootTable.RewardData giftData = loot.Gifts[i];
					AddRewardItem(mailObjects, RewardType.Gift, giftData.Amount, giftData.Id);
				}
			}
		}
	}

	/// <summary>
	/// Converts server rewards into rows. Types listed in the dictionary get custom text, and all
	/// others fall back to "xN".
	/// </summary>
	public static void GetMailObjectsFromSimpleRewards(SimpleReward[] simpleRewardArray, List<MailObject> mailObjects )
	{
		if(simpleRewardArray == null || simpleRewardArray.Length <= 0)
		{
			return;
		}

		Dictionary<RewardType, GetOverrideTextFunc> GetOverrideFuncsDict = new Dictionary<RewardType, GetOverrideTextFunc>()
		{
			{
				RewardType.Troop,
				(int amount, int id) =>
				{
					string troopName = string.Empty;
					GWTroopData troopData = GWGameState.Inst.TroopDataMgr.GetTroopData(id);
					if (troopData != null)
					{
						troopName = troopData.Name;
					}
					troopName = LocalizationMgr.GetText(troopName);

					// For example, an amount of 3 gives "3x Name", while 1 gives just the name. A
					// missing troop localizes an empty string.
					return ((amount > 1) ? string.Format("{1}x {0}", troopName, amount.ToString("N0")) : troopName);
				}
			},
			{
				RewardType.RandomTroop,
				(int amount, int id) =>
				{
					// Returning null makes AddRewardItem fall back to the default "xN" text.
					if (id <= 0)
						return null;

					string troopName = LocalizationMgr.GetText("[RARITY_" + id + "]");

					// Unlike the Troop entry this tests amount > 0, so an amount of 1 still reads
					// "1x" plus the rarity text.
					return ((amount > 0) ? string.Format("{1}x {0}", troopName, amount.ToString("N0")) : troopName);
				}
			},
			{
				RewardType.Weapon,
				(int amount, int id) =>
				{
					Weapon weapon = GWGameState.Inst.WorldData.GetWeapon(id);
					if (weapon != null)
					{
						Spell spell = GWGameState.Inst.WorldData.GetSpell(weapon.SpellId);
						if (spell != null)
						{
							return LocalizationMgr.GetText(spell.Name);
						}
					}
					return null;
				}
			},
			{
				RewardType.LiveEventTroop,
				(int amount, int id) =>
				{
					return RewardTypeHelperFunctions.GetTextFromType(RewardType.LiveEventTroop, amount, id);
				}
			},
			{
				RewardType.LiveEventPoolTroop,
				(int amount, int id) =>
				{
					return RewardTypeHelperFunctions.GetTextFromType(RewardType.LiveEventPoolTroop, amount, id);
				}
			},
			{
				RewardType.LiveEventEnergy,
				(int amount, int id) =>
				{
					return RewardTypeHelperFunctions.GetTextFromType(RewardType.LiveEventEnergy, amount, id);
				}
			},
			{
				RewardType.Skin,
				(int amount, int id) =>
				{
				AvatarSkin skin = GWGameState.Inst.WorldData.GetAvatarSkin(id);
					if(skin != null)
					{
						return LocalizationMgr.GetText(skin.Name);
					}
					else
					{
						return string.Empty;
					}
				}
			},
		};

		//Collect all the runes together into 1 rune
		var newRewards = simpleRewardArray.CollapseSimpleRewards(new HashSet<RewardType>(){RewardType.Rune});

		//Convert All chaos orbs together
		newRewards = newRewards.ConsolidateChaosOrbs();

		// newRewards is the array after the two extension-method passes above. Each reward gets
		// override text only when its type has an entry in the dictionary.
		foreach(var reward in newRewards)
		{
			string rewardText = null;

			var rewardType = reward.AsRewardTypeContainer.RewardType;

			if (GetOverrideFuncsDict.ContainsKey(rewardType))
			{
				rewardText = GetOverrideFuncsDict[rewardType](reward.Amount, reward.AsRewardTypeContainer.Id);
			}

			AddRewardItem(mailObjects, reward.AsRewardTypeContainer.RewardType, reward.Amount, reward.AsRewardTypeContainer.Id, rewardText);
		}
	}

	/// <summary>
	/// Skips ids of zero or below. The troop name replaces "xN" only when the id is at least
	/// MIN_TROOP_NUMBER.
	/// </summary>
	private static void AddRewardTroop(List<MailObject> mailObjects, RewardType type, int troopId, int amount)
	{
		if (troopId <= 0)
		{
			return;
		}

		MailObject mailObject = AddRewardItem(mailObjects, type, amount, troopId);

		if (mailObject != null && troopId >= GWDataConstants.TroopData.MIN_TROOP_NUMBER)
		{
			string troopName = string.Empty;
			GWTroopData troopData = GWGameState.Inst.TroopDataMgr.GetTroopData(troopId);
			if (troopData != null)
			{
				troopName = troopData.Name;
			}
			troopName = LocalizationMgr.GetText(troopName);
			// For example, an amount of 2 gives "2x Name" and 1 gives just the localized name.
			mailObject.AmountText = ((amount > 1) ? string.Format("{1}x {0}", troopName, amount.ToString( "N0" )) : troopName);
		}
	}

	/// <summary>
	/// Skips rarity zero or below. The text is built from the "[RARITY_n]" key for the given
	/// rarity.
	/// </summary>
	private static void AddRewardRandomTroop(List<MailObject> mailObjects, RewardType type, int troopRarity, int amount)
	{
		if (troopRarity <= 0)
		{
			return;
		}

		MailObject mailObject = AddRewardItem(mailObjects, type, amount, troopRarity);

		if (mailObject != null)
		{			
			string troopName = LocalizationMgr.GetText("[RARITY_"+troopRarity+"]");
			mailObject.AmountText = ((amount > 0) ? string.Format("{1}x {0}", troopName, amount.ToString( "N0" )) : troopName);
		}
	}

	/// <summary>
	/// A weapon row always has amount 1. Its text becomes the localized spell name only for ids in
	/// the range from Weapon_ID_Min up to, but not including, Weapon_ID_Max.
	/// </summary>
	private static void AddRewardWeapon(List<MailObject> mailObjects, RewardType type, int weaponId)
	{
		if (weaponId <= 0)
		{
			return;
		}

		MailObject mailObject = AddRewardItem(mailObjects, type, 1, weaponId);

		if (mailObject != null && weaponId >= GWDataConstants.Weapon_ID_Min && weaponId < GWDataConstants.Weapon_ID_Max)
		{
			string weaponName = string.Empty;
			Weapon weapon = GWGameState.Inst.WorldData.GetWeapon(weaponId);
			if (weapon != null)
			{
				Spell spell = GWGameState.Inst.WorldData.GetSpell(weapon.SpellId);
				if (spell != null)
				{
					weaponName = spell.Name;
				}
			}
			mailObject.AmountText = LocalizationMgr.GetText(weaponName);
		}
	}

	/// <summary>
	/// A skin row always has amount 1. A skin missing from world data localizes an empty name.
	/// </summary>
	private static void AddRewardSkin(List<MailObject> mailObjects, RewardType type, int skinId)
	{
		if (skinId <= 0)
		{
			return;
		}

		MailObject mailObject = AddRewardItem(mailObjects, type, 1, skinId);

		if (mailObject != null)
		{
			string skinName = string.Empty;
			AvatarSkin skin = GWGameState.Inst.WorldData.GetAvatarSkin(skinId);
			if (skin != null)
			{
				skinName = skin.Name;
			}

			mailObject.AmountText = LocalizationMgr.GetText(skinName);
		}
	}

	/// <summary>
	/// Returns null for non-positive amounts so callers skip naming a row that was never added.
	/// Default text uses "N0" grouping, for example 1500 gives "x1,500" under an English culture.
	/// </summary>
	private static MailObject AddRewardItem(List<MailObject> mailObjects, RewardType reward, int amount, int id = 0, string overrideText = null)
	{
		if (amount <= 0)
		{
			return null;
		}

		string amountText = string.IsNullOrEmpty(overrideText) ? string.Format("x{0}", amount.ToString("N0")) : overrideText;

		MailObject mailObject = new MailObject(reward, amountText, id);
		mailObjects.Add(mailObject);

		return mailObject;
	}

	/// <summary>
	/// Builds at most MAX_REWARD_DISPLAYS widgets. With more rewards it pages forever: wait delay,
	/// fade out, refill and fade in, then wait fadeDuration.
	/// </summary>
	private IEnumerator DisplayRewardItems(List<MailObject> mailObjects, float delay = 3f, float fadeDuration = 0.35f)
	{
		if (mailObjects == null || mailObjects.Count <= 0)
			yield break;

		// Create reward items...
		int displayAmount = Mathf.Min(mailObjects.Count, MAX_REWARD_DISPLAYS);
		List<MailItemReward> displayRewards = new List<MailItemReward>(displayAmount);
		for (int i = 0; i < displayAmount; ++i)
		{
			MailObject mailObj = mailObjects[i];
			// Each widget is parented under the sizer with its transform reset so ForceRefresh can
			// lay it out.
			MailItemReward mailReward = (MailItemReward)GameObject.Instantiate(RewardPrefab);
			mailReward.transform.parent = RewardsGroup.transform;

			mailReward.transform.localPosition = Vector3.zero;
			mailReward.transform.localScale = Vector3.one;
			mailReward.transform.localRotation = Quaternion.identity;

			UpdateMailItemRewardLook(mailObj, mailReward);
			displayRewards.Add(mailReward);
		}

		RewardsGroup.ForceRefresh();

		if (mailObjects.Count > MAX_REWARD_DISPLAYS)
		{
			// Continue looping them, every 3 seconds...
			int currentIndex = displayRewards.Count - 1;
			// Trace with 7 rewards: the first page shows 0–4 and currentIndex = 4. The next page
			// fills slots 0–1 with rewards 5–6 and hides slots 2–4, leaving currentIndex = 9. That
			// is at least 6, so it resets to -1 and the next page shows 0–4 again.
			while (true)
			{
				yield return new WaitForSeconds(delay);

				for (int i = 0; i < displayRewards.Count; ++i)
				{
					iTween.FadeTo(displayRewards[i].gameObject, 0f, fadeDuration);
				}

				yield return new WaitForSeconds(fadeDuration);

				for (int i = 0; i < displayRewards.Count; ++i)
				{
					currentIndex++;
					if (currentIndex < mailObjects.Count)
					{
						// Reactivates slots that were hidden on a short previous page.
						displayRewards[i].gameObject.SetActive(true);
						MailObject mailObj = mailObjects[currentIndex];
						UpdateMailItemRewardLook(mailObj, displayRewards[i]);
						iTween.FadeTo(displayRewards[i].gameObject, 1f, fadeDuration);
					}
					else
					{
						displayRewards[i].gameObject.SetActive(false);
					}
				}
				// Relays out the group after slots are hidden or shown.
				RewardsGroup.ForceRefresh();


				if (currentIndex >= mailObjects.Count - 1)
				{
					currentIndex = -1;
				}

				yield return new WaitForSeconds(fadeDuration);
			}
		}
	}

	/// <summary>
	/// Copies a row's type, id and text into a widget. It uses trimmed icon edges, a group image
	/// for traitstones and a single image for souls.
	/// </summary>
	private static void UpdateMailItemRewardLook(MailObject mailObj, MailItemReward mailDisplay)
	{
		bool trimEmptyEdges = true;
		var textureOptions = new IconTextureOptions()
		{
			Souls_UseImageOfAGroupOfSouls = false,
			Traits_UseImageOfAGroupOfTraitstones = true,
			TrimEmptyEdges = trimEmptyEdges
		};

		// set the icon texture
		IconTextureHelper.SetTextureFromType(mailObj.Type, mailObj.RewardId, mailDisplay.Icon, textureOptions);

		// set the value text
		mailDisplay.Value.text = mailObj.AmountText;
	}
	#endregion Controls Set-Up

	/// <summary>
	/// One reward row. AmountText holds either "xN" or a display name, depending on how the row was
	/// built.
	/// </summary>
	public class MailObject
	{
		public RewardType Type;
		public int RewardId;
		public string AmountText;

		public MailObject(RewardType rewardType, string amount, int id)
		{
			Type = rewardType;
			RewardId = id;
			AmountText = amount;
		}
	}

	/// <summary>
	/// Returning null or empty from one of these lets AddRewardItem use its default "xN" text.
	/// </summary>
	private delegate string GetOverrideTextFunc(int amount, int id);
}
