using UnityEngine;
using System.Collections;

public class ChestOpenMenu : GWMenu
{
	public enum UIModes
	{
		ChestOpen,
		TroopOffer,
	}
	
	public	UIWidget				BannerTop;
	
	public	UIWidget				BannerBottom;
	
	public	GWButton  				DoneButton;
	
	public	GWButton  				NoThanksButton;
	
	public	GWButton  				PurchaseButton;
	
	public 	UILabel					Title;
	
	public	UILabel					Message;
	
	public	GameObject				TroopCardsGroup;
	
	public	CardRevealData[]		CardRevealData;
	
	public	GameObject				ChestLocation;
	
	private	int						ExposedCards 		= 0;
	
	private	bool					Animating			= false;
	
	private	UIModes					UIMode				= UIModes.ChestOpen;
	
	private	float					TextHelpElapsed		= 0f;
	
	private	int						TextHelpIndex		= 0;

	private	GWCompleteArenaLoader	CompleteArenaLoader;
	
	private void Start()
	{
		
	}
	
	public override void OnEnter()
	{
		base.OnEnter();
		
		// The puzzle intro menu is shown again on re-entry in troop offer mode; OnNotEnoughGems
		// hides it before launching the store.
		if(UIMode == UIModes.TroopOffer)
		{
			PuzzleIntroMenu puzzleIntroMenu = MenuSystem.FindMenuByType(typeof(PuzzleIntroMenu)) as PuzzleIntroMenu;
			puzzleIntroMenu.gameObject.SetActive(true);
		}
	}
	
	/// <summary>
	/// Switches the menu into troop offer mode; the buttons stay hidden until ShowArenaUI has
	/// revealed the cards.
	/// </summary>
	public void Init(GWCompleteArenaLoader arenaLoader)
	{
		UIMode				= UIModes.TroopOffer;
		CompleteArenaLoader	= arenaLoader;
		
		Title.TextId("[TROOP_OFFER]");
		Message.TextId("[TROOP_OFFER_HELP_1]");
		
		DoneButton.gameObject.SetActive(false);
		NoThanksButton.gameObject.SetActive(false);
		PurchaseButton.gameObject.SetActive(false);
		
		PurchaseButton.Label.TextId(arenaLoader.ArenaResults.OfferData.Gems.ToString());
		
		// Setup the troop cards
		TroopCardsGroup.transform.localPosition = new Vector3(0, 40);
		
		int index = 0;
		
		// Only ids of 6000 and above make a card, so fewer than three cards may be created, and
		// ShowArenaUI and FixupButtonLinks skip the slots left without a card.
		foreach(int troopId in arenaLoader.ArenaResults.OfferData.Troops)
		{
			// Create a troop card
			if(troopId >= GWDataConstants.TroopData.MIN_TROOP_NUMBER)
			{
				// index++ yields the old value, so the card goes into slot index before the
				// increment; by the time the ternary runs, index is already incremented, so only
				// the first card (slot 0) links down to No Thanks and the rest link to Purchase.
				CreateTroopCard(troopId, index++, (index==1) ? NoThanksButton : PurchaseButton);
			}
		}
		
		FixupButtonLinks();
		
		StartCoroutine(ShowArenaUI());
	}
	
	private void CreateTroopCard(int troopId, int index, GWButton downButton)
	{
		// Instantiate the card in the reveal
		GameObject go = TroopCardMgr.InitTroopCard(CardRevealData[index].CardLoc.gameObject, troopId, "TroopCard" + index, false).gameObject;
		go.transform.localPosition 	= Vector3.zero;
		go.transform.localScale 	= TroopCardMgr.GetTroopCardPrefab(troopId).transform.localScale;
		
		CardRevealData[index].TroopCard	= go.GetComponent<TroopCard>();
		CardRevealData[index].TroopCard.Init(this, troopId, TroopCard.CardStyles.LargeTroop, index, false, false);
		CardRevealData[index].TroopCard.LinkDown = downButton;
		CardRevealData[index].Init();
	}
	
	/// <summary>
	/// Input is blocked through Animating until the cards have revealed and the buttons have
	/// started fading in.
	/// </summary>
	private IEnumerator ShowArenaUI()
	{
		Animating = true;
		
		yield return StartCoroutine(ShowUI());
		
		for(int i = 0; i < 3; i++)
		{
			if(CardRevealData[i].TroopCard == null)
				continue;
			
			StartCoroutine(CardRevealData[i].RevealCard());
			
			// The reveals are staggered by 0.55s, so the three cards take about 1.65s before the
			// buttons appear.
			yield return new WaitForSeconds(0.55f);
		}
		
		// show the buttons
		NoThanksButton.gameObject.SetActive(true);
		PurchaseButton.gameObject.SetActive(true);
		
		// Fade the buttons in
		NoThanksButton.Background.alpha 	= 0;
		PurchaseButton.Background.alpha 	= 0;
		
		iTween.FadeTo(NoThanksButton.gameObject, 1, 0.5f);
		iTween.FadeTo(PurchaseButton.gameObject, 1, 0.5f);
		
		SelectedElement = NoThanksButton;
		
		Animating = false;
	}
	
	/// <summary>
	/// The card entries are started but not awaited, so the reveal loop begins while the cards at
	/// 0.40s and 0.65s may still be flying in.
	/// </summary>
	private IEnumerator ShowUI()
	{
		// Fade the chests background in
		StartCoroutine(BringInCard(CardRevealData[0], 0.15f));
		StartCoroutine(BringInCard(CardRevealData[1], 0.40f));
		StartCoroutine(BringInCard(CardRevealData[2], 0.65f));
		
		// Fade the banners in
		BannerTop.alpha		= 0;
		
		iTween.FadeTo(BannerTop.gameObject, iTween.Hash("alpha", 1f, "time", 1.5f, "delay", 0.5f));
		
		BannerBottom.alpha	= 0;
		
		iTween.FadeTo(BannerBottom.gameObject, iTween.Hash("alpha", 1f, "time", 1.5f, "delay", 0.5f));
		
		// fade the title
		iTween.FadeTo(Title.gameObject, 	1.0f, 0.4f);
		
		// fade the message in
		iTween.FadeTo(Message.gameObject, 	1.0f, 0.4f);
		
		yield break;
	}
	
	private IEnumerator BringInCard(CardRevealData cardData, float delay)
	{
		// The position set in the scene is the target; the card starts shrunk at the chest and
		// grows and moves back to it.
		Vector3		endPos	= cardData.Button.transform.localPosition;
		
		// Move the card into position
		cardData.Background.alpha				= 0;
		cardData.Button.transform.localScale 	= Vector3.one * 0.01f;
		cardData.Button.transform.localPosition = ChestLocation.transform.localPosition;
		
		yield return new WaitForSeconds(delay);
		
		iTween.ScaleTo(cardData.Button.gameObject, 	iTween.Hash("isLocal", true, "scale", Vector3.one, "time", 0.4f, "easetype", iTween.EaseType.easeOutBack));
		iTween.MoveTo(cardData.Button.gameObject, 	iTween.Hash("islocal", true, "position", endPos, "time", 0.4f, "easetype", iTween.EaseType.easeOutBack));
		iTween.FadeTo(cardData.Background.gameObject, 1f, 0.4f);
		
		yield break;
	}
	
	private IEnumerator ShowCard(CardRevealData cardData)
	{
		Animating = true;
		
		StartCoroutine(cardData.RevealCard());
		
		// now set the UI focus on the next card
		SelectedElement			= GetNextCard(cardData);
		SelectedElement.Selected	= true;
		
		Animating = false;
		yield break;
	}
	
	private GWMenuElement GetNextCard(CardRevealData currentCard)
	{
		int currentIndex = System.Array.IndexOf(CardRevealData, currentCard);
		
		// Find the next card that hasnt been exposed
		for(int i = 1; i < 3; i++)
		{
			// Wraps around from the current card, so from card 2 it checks 0 then 1; if all three
			// are revealed, focus goes to the Done button.
			if(!CardRevealData[(i + currentIndex) % 3].Revealed)
			{
				return CardRevealData[(i + currentIndex) % 3].Button;
			}
		}
		
		return DoneButton;
	}
	
	private IEnumerator ShowDoneButton()
	{
		// Show the done button
		DoneButton.gameObject.SetActive(true);
		DoneButton.Background.alpha = 0;
		
		// Fade the banner out and the done button in
		iTween.FadeTo(BannerBottom.gameObject,	0, 0.5f);
		iTween.FadeTo(DoneButton.gameObject, 	1, 0.5f);
		
		yield break;
	}
	
	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		// All input is consumed while animating or blocked, so nothing reaches the base menu.
		if(Animating || InputBlocked)
		{
			// Block the controller when animating
			return true;
		}
		
		if(UIMode == UIModes.ChestOpen)
		{
			OnChestOpenControllerEvent(controllerEvent);
		}
		// Troop offer UI
		else
		{
			OnTroopOfferControllerEvent(controllerEvent);
		}
		
		return true;
	}
	
	private void OnChestOpenControllerEvent(ControllerEvent controllerEvent)
	{
		if(controllerEvent.IsConfirmButton)
		{
			// Try to reveal a card
			CardRevealData	revealData = System.Array.Find(CardRevealData, e => e.Button == SelectedElement);
			
			if(revealData == null)
			{
				revealData = System.Array.Find(CardRevealData, e => e.TroopCard == SelectedElement);
			}
			
			if(revealData != null)
			{
				if(!revealData.Revealed)
				{
					// Show the card
					StartCoroutine(ShowCard(revealData));
					
					FixupButtonLinks();
					
					// Increment the exposed card count
					if((++ExposedCards) == 3)
					{
						StartCoroutine(ShowDoneButton());
					}
				}
				else
				{
					// Show the troop info
					GWMenuSuperSystem.Inst.LaunchTroopInfoMenu(revealData.TroopCard.TroopId,
															   TroopInfoMenu.ButtonFlags.Inspecting,
															   -1,
															   false);
				}
			}
			// Check for the done button
			else if(ExposedCards == 3)
			{
				OnBackButtonEvent(controllerEvent);
			}
		}
		// handle back button to exit the menu
		else if(controllerEvent.IsBackButton)
		{
			if(ExposedCards == 3)
			{
				base.OnControllerEvent(controllerEvent);
			}
		}
		else if(controllerEvent.IsDPadButton)
		{
			// Manually route message for eventkey buttons
			base.OnControllerEvent(controllerEvent);
		}
	}
	
	private void OnTroopOfferControllerEvent(ControllerEvent controllerEvent)
	{
		if(controllerEvent.IsConfirmButton)
		{
			if(SelectedElement != null)
			{
				// Show the troop info for a selected card
				if(SelectedElement is TroopCard)
				{
					TroopCard troopCard = SelectedElement as TroopCard;
					OnTroopCardButton(troopCard.TroopId);
				}
				else
				{
					base.OnControllerEvent(controllerEvent);
				}
			}
		}
		else if(controllerEvent.IsDPadButton)
		{
			// Manually route message for eventkey buttons
			base.OnControllerEvent(controllerEvent);
		}
	}
	
	// Callback from No Thanks button
	public void OnNoThanksButton()
	{
		GWGameState.Inst.StartCoroutine( GWMenuSuperSystem.Inst.ReturnToWorldMap() );
	}
	
	public void OnPurchaseButton()
	{
		// Check to see if we have enough gems
		if(GWGameState.Inst.UserData.Gems < CompleteArenaLoader.ArenaResults.OfferData.Gems)
		{
			MessageDialog.ShowMessage("[MORE_CRYSTALS]", "[NOT_ENOUGH_CRYSTALS]", "[STORE]", "[CANCEL]", OnNotEnoughGems);
		}
		else
		{
			string prompt = LocalizationMgr.Inst.GetEntry("[DO_TROOP_OFFER_PURCHASE]").Replace("%1", CompleteArenaLoader.ArenaResults.OfferData.Gems.ToString());
			
			// The buttons are No then Yes, so Yes comes back as result 1 in OnPurchaseTroops.
			MessageDialog.ShowMessage("[TROOP_OFFER_CONFIRM]", prompt, "[NO]", "[YES]", OnPurchaseTroops);
		}
	}
	
	public void OnTroopCardButton(int troopId)
	{
		GWMenuSuperSystem.Inst.LaunchTroopInfoMenu(troopId, TroopInfoMenu.ButtonFlags.Inspecting, -1, false);
	}
	
	/*
	 * HELPERS
	 */
	private void FixupButtonLinks()
	{
		if(UIMode == UIModes.ChestOpen)
		{
			// L-R links between cards
			CardRevealData[0].GetLink().LinkRight 	= CardRevealData[1].GetLink();
			
			CardRevealData[1].GetLink().LinkLeft 	= CardRevealData[0].GetLink();
			CardRevealData[1].GetLink().LinkRight 	= CardRevealData[2].GetLink();
			
			CardRevealData[2].GetLink().LinkLeft 	= CardRevealData[1].GetLink();
			
			DoneButton.LinkUp						= CardRevealData[1].GetLink();
		}
		else
		{
			if(CardRevealData[0].TroopCard != null)
				CardRevealData[0].TroopCard.LinkRight		= CardRevealData[1].TroopCard;
			
			if(CardRevealData[1].TroopCard != null)
			{
				CardRevealData[1].TroopCard.LinkLeft 		= CardRevealData[0].TroopCard;
				CardRevealData[1].TroopCard.LinkRight 		= CardRevealData[2].TroopCard;
			}
			
			if(CardRevealData[2].TroopCard != null)
				CardRevealData[2].TroopCard.LinkLeft 		= CardRevealData[1].TroopCard;
			
			NoThanksButton.LinkUp						= CardRevealData[0].TroopCard;
			PurchaseButton.LinkUp						= CardRevealData[2].TroopCard;
		}
	}
	
	private void Update()
	{
		// Check for a text update
		if(UIMode == UIModes.TroopOffer)
		{
			TextHelpElapsed += Time.deltaTime;
		
			// Every 5 seconds the help text cycles through three messages.
			if(TextHelpElapsed > 5f)
			{
				TextHelpElapsed = 0f;
				StartCoroutine(ChangeTextHelp());
			}
		}
	}
	
	private IEnumerator ChangeTextHelp()
	{
		iTween.FadeTo(Message.gameObject, 0f, 0.25f);
		
		yield return new WaitForSeconds(0.25f);
		
		TextHelpIndex	= (TextHelpIndex + 1) % 3;		
		
		// The third message is built by hand as the localized prefix followed by the gem count.
		if(TextHelpIndex == 2)
		{
			string prefix = LocalizationMgr.Inst.GetEntry("[TROOP_OFFER_HELP_3]");
			
			Message.TextId(prefix + " " + GWGameState.Inst.UserData.Gems);
		}
		else
		{
			Message.TextId(string.Format("[TROOP_OFFER_HELP_{0}]", (TextHelpIndex + 1)), GWGameState.Inst.UserData.Gems);
		}
			
		iTween.FadeTo(Message.gameObject, 1f, 0.25f);
	}
	
	private void OnNotEnoughGems(int results)
	{
		// Result 0 is the first button, which is Store.
		if(results == 0)
		{
			// Hide the puzzle intro
			PuzzleIntroMenu puzzleIntroMenu = MenuSystem.FindMenuByType(typeof(PuzzleIntroMenu)) as PuzzleIntroMenu;
			puzzleIntroMenu.gameObject.SetActive(false);
			
			// Display the store to the user
			GWMenuSuperSystem.Inst.LaunchStore(GWShopData.Tabs.Gems);
		}
	}
	
	private void OnPurchaseTroops(int results)
	{
		if(results == 1)
		{
			GWGameState.Inst.StartCoroutine( OnPurchaseArenaTroops() );
		}
	}
	
	private IEnumerator OnPurchaseArenaTroops()
	{
		GWBuyArenaTroopsLoader	buyLoader = GWLoaderMgr.Inst.GetLoader(typeof(GWBuyArenaTroopsLoader)) as GWBuyArenaTroopsLoader;
		
		// Get the loading screen up
		yield return DoWithLoadingScreen(buyLoader.Load());
		
		// if you didnt have enough crystals, you'll be here too
		MenuSystem.PopActiveMenu();
		
		// Show the dialog
		if(buyLoader.SimpleRewards != null && buyLoader.SimpleRewards.Length > 0)
		{			
			GWGameState.Inst.PushUnlockData(buyLoader.UnlockData.ToArray());
			GWMenuSuperSystem.Inst.ShowAllUnlocks(	buyLoader.SimpleRewards, 
													false,
													true,
													null,
													delegate() {
														// Once we are done showing the dialog, return to the world map / quest menu
														GWMenuSuperSystem.Inst.ReturnToMapOrQuest();
													});
		}
		else if(buyLoader.UnlockData != null && buyLoader.UnlockData.Count > 0)
		{
			GWGameState.Inst.PushUnlockData(buyLoader.UnlockData.ToArray());
			GWMenuSuperSystem.Inst.ShowAllUnlocks(	null, 
													false,
													true,
													null,
													delegate() {
														// Once we are done showing the dialog, return to the world map / quest menu
														GWMenuSuperSystem.Inst.ReturnToMapOrQuest();
													});
		}
	}
}
