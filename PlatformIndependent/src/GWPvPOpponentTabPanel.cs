/*
 * A PvP tab showing up to three opponent cards, ranked or casual according to IsRanked, and a paid
 * button to refresh the opponents. Init creates the cards side by side, links them to each other
 * and down to the refresh button, and wires their clicks. Activate rebinds the cards only when the
 * game state's opponent array has changed; cards without an opponent are hidden and visible cards
 * fade in one after another. A card click starts a fight with the opponent at that index. Refresh
 * charges gems for ranked and gold for casual, and offers the store when the player is short.
 */
using UnityEngine;
using System.Collections.Generic;

public class GWPvPOpponentTabPanel : GWPvPTabPanel
{
	public const int OPPONENT_BUTTON_AMOUNT = 3;

	// Opponents
	public GameObject OpponentButtonPrefab;
	public GameObject ButtonHolder;
	public GWButton RefreshButton;
	public UILabel RefreshCostLabel;

	public bool IsRanked;
	public GWPvPCardButton[] OpponentButtons;

	/// <summary>
	/// Horizontal spacing between cards. Because the first card starts at minus this value, three
	/// cards sit at -510, 0 and 510.
	/// </summary>
	private float buttonDistanceIteration = 510;

	private GWUserData[] opponentData;

	private static MessageDialog.Delegate ddb;

	private GWUserData UserData
	{
		get
		{
			return GWGameState.Inst.UserData;
		}
	}

	public override void Init(GWMenuElement parent)
	{
		base.Init(parent);

		OpponentButtons = new GWPvPCardButton[OPPONENT_BUTTON_AMOUNT];
		// Instantiate Button Prefabs to opponents list

		Vector3 newPosition = new Vector3(-buttonDistanceIteration, 0, 0);
		for (int i = 0; i < OpponentButtons.Length; i++)
		{
			// A per-iteration copy of i, so each click delegate keeps its own index instead of the
			// shared loop variable.
			int buttonNumber = i;

			var button = ButtonHolder.InstantiateChildGameObject(OpponentButtonPrefab);
			button.name = buttonNumber + "_" + (IsRanked ? "Ranked" : "Casual") + button.name;

			button.transform.localScale = Vector3.one;
			button.transform.localPosition = newPosition;
			OpponentButtons[buttonNumber] = button.GetComponent<GWPvPCardButton>();
			EventDelegate.Set(OpponentButtons[buttonNumber].OnClick, delegate() { FightOpponent(buttonNumber, IsRanked); });

			OpponentButtons[buttonNumber].AvatarPrefab = PvPMenu.AvatarPrefab;
			OpponentButtons[buttonNumber].InitialiseCard(IsRanked);
			OpponentButtons[buttonNumber].Init(parent);

			int prevIndex = buttonNumber - 1;
			// Link prev and next
			if (prevIndex >= 0)
			{
				OpponentButtons[buttonNumber].LinkLeft = OpponentButtons[prevIndex];
				OpponentButtons[prevIndex].LinkRight = OpponentButtons[buttonNumber];
			}

			// Every card links down to the refresh button; OnControllerEvent sets the return link.
			OpponentButtons[buttonNumber].LinkDown = RefreshButton;

			newPosition.x += buttonDistanceIteration;
		}

		InitialSelection = OpponentButtons[0];

		EventDelegate.Set(RefreshButton.OnClick, delegate() { RefreshOpponentList(IsRanked); });
	}

	public override void Activate()
	{
		base.Activate();

		// Refresh only if our cached list is different
		GWUserData[] newList = (IsRanked) ? GWGameState.Inst.RankedOpponents : GWGameState.Inst.CasualOpponents;
		if(newList == null)
        {
            Debug.LogError("PvP Opponent data is incorrect");
            return;
        }

		// This is a reference comparison: the same array object means the cards are already
		// current, even if its contents changed.
		if(opponentData == newList)
		{
			return;
		}
		else
		{
			opponentData = newList;
		}

		int numAvailableOpponents = 0;
		// One list is shared by every SetCardData call in this pass.
		List<int> initializedOpponentIds = new List<int>(OPPONENT_BUTTON_AMOUNT);
		for(; numAvailableOpponents < OpponentButtons.Length &&
			numAvailableOpponents < newList.Length; numAvailableOpponents++)
		{
			if (!OpponentButtons[numAvailableOpponents].gameObject.activeSelf)
			{
				OpponentButtons[numAvailableOpponents].gameObject.SetActive(true);
			}

			GWUserData opponent = newList[numAvailableOpponents];
			OpponentButtons[numAvailableOpponents].SetCardData(ref opponent, IsRanked, initializedOpponentIds);
		}

		// Cards left over when there are fewer opponents than buttons are hidden.
		for (; numAvailableOpponents < OpponentButtons.Length; numAvailableOpponents++)
		{
			OpponentButtons[numAvailableOpponents].gameObject.SetActive(false);
		}

		RefreshButton.Highlight.alpha = (0.0f);

		int refreshCost = IsRanked ? GWGameState.Inst.EconomyModel.PvPRankedRefresh_Cost : GWGameState.Inst.EconomyModel.PvPCasualRefresh_Cost;
		RefreshCostLabel.text = refreshCost.ToString ();

		// Each active card starts 0.07 seconds after the previous one, and refresh follows 0.05
		// seconds later. With three cards the delays are 0, 0.07 and 0.14, and refresh starts at
		// 0.26.
		float fadeDelay = 0.0f;
		foreach (GWPvPCardButton cardButton in OpponentButtons)
		{
			if (cardButton != null && cardButton.isActiveAndEnabled)
			{
				iTween.FadeFrom(cardButton.gameObject, iTween.Hash("delay", fadeDelay, "islocal", true, "alpha", 0.0f, "time", 0.15f, "easetype", iTween.EaseType.easeOutQuad));
				fadeDelay += 0.07f;
			}
		}
		fadeDelay += 0.05f;
		iTween.FadeFrom(RefreshButton.gameObject, iTween.Hash("delay", fadeDelay, "islocal", true, "alpha", 0.0f, "time", 0.1f, "easetype", iTween.EaseType.easeOutQuad));
	}

	public override void Deactivate()
	{
		base.Deactivate();

		for(int i = 0; i < OpponentButtons.Length; i++)
		{
			// Avatars are released for every card, including hidden ones.
			OpponentButtons[i].CleanUpAvatar();
		}
	}

	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		base.OnControllerEvent (controllerEvent);
		if(controllerEvent.Button == GameController.Buttons.DPadDown)
		{
			// The refresh button's up link is pointed at the selected card, so moving back up
			// returns there. If several cards report Selected, the last one wins.
			for (int i = 0; i < OpponentButtons.Length; i++)
			{
				if (OpponentButtons[i].Selected)
				{
					RefreshButton.LinkUp = OpponentButtons[i];
				}
			}
		}

		return false;
	}

	protected void FightOpponent(int opponentNumber, bool ranked)
	{
		// The opponent is read from the game state's current list at this index, not from the
		// cached opponentData.
		GWUserData opponentData = (IsRanked) ? GWGameState.Inst.RankedOpponents[opponentNumber] : GWGameState.Inst.CasualOpponents[opponentNumber];	
		GWGameState.Inst.StartCoroutine(PvPMenu.FightPlayer(opponentData, !ranked));
	}

	protected void RefreshOpponentList(bool ranked)
	{
		// Check if the player has enough currency
		int refreshCost = ranked ? GWGameState.Inst.EconomyModel.PvPRankedRefresh_Cost : GWGameState.Inst.EconomyModel.PvPCasualRefresh_Cost;
		int currency = ranked ? UserData.Gems : UserData.Gold;

		// Refresh is allowed when the cost equals the balance exactly. For example, a cost of 50
		// with 50 gold passes.
		if (refreshCost <= currency)
		{
			PvPMenu.RefreshUserList (ranked);
			// New opponents may change the cards, so the up link is reset to the first card.
			RefreshButton.LinkUp = OpponentButtons[0];
		}
		else
		{
			string typeOfCoin = ranked ? "GEMS" : "GOLD";
			string noMoneyTitle = "[MORE_" + typeOfCoin + "]";
			string noMoneyBody = "[NOT_ENOUGH_" + typeOfCoin + "]";
			// Dialog text is built from keys such as "[MORE_GOLD]" and "[NOT_ENOUGH_GOLD]".
			// Choosing the store opens its Gems tab for both currencies.
			MessageDialog.ShowMessage(noMoneyTitle, noMoneyBody, "[CANCEL]", "[STORE]", delegate(int results)
			{
				if (results == (int)MessageDialog.Results.OK)
				{
					GWMenuSuperSystem.Inst.LaunchStore(GWShopData.Tabs.Gems);
				}
			});
		}
	}
}
