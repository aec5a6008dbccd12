/*
 * Shows one pet as three overlapping cards (pet, bonus, unlock) that the player cycles between,
 * with equip, craft and screenshot callouts and a hero avatar preview. Menu data sets the pet id,
 * data and progress, then Init starts InitAsync. InitAsync fetches the cards, records their rest
 * positions and scales, sets depths and buttons, subscribes to user-data and control-method
 * changes, and sets IsInitialized once the card data has loaded. Controller input changes
 * CardState. MoveCards animates each change by bouncing cards off and back while swapping panel
 * depths and fading gradients.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PetInfoMenu : GWMenu {
	/// <summary>
	/// All three constructors fill the same fields from different sources. A null PetData or
	/// progress returns early, leaving PetId 0, null data and ShowCalloutButtons false.
	/// </summary>
	public class PetInfoData : GWMenuData {
		public int PetId;
		public PetData PetData;
		public PetDataProgress PetDataProgress;
		public PetCard.CardStyles InitialState;
		public bool ShowCalloutButtons;

		public PetInfoData(int petId, PetCard.CardStyles initialState = PetCard.CardStyles.Pet, bool showCalloutButtons = false) {
			InitialState = initialState;
			PetId = petId;
			// Progress can be null here; InitAsync then looks it up again or creates a new one.
			PetData = PetDataMgr.Inst.GetPetData(PetId);
			PetDataProgress = GWGameState.Inst.UserData.GetPetProgress(PetId);
			ShowCalloutButtons = showCalloutButtons;
		}
		
		public PetInfoData(PetData petData, PetCard.CardStyles initialState = PetCard.CardStyles.Pet, bool showCalloutButtons = false) {
			if (petData == null) {
				return;
			}
			InitialState = initialState;

			PetData = petData;
			PetId = petData.Id;
			PetDataProgress = GWGameState.Inst.UserData.GetPetProgress(PetId);
			ShowCalloutButtons = showCalloutButtons;
		}
		
		public PetInfoData(PetDataProgress petDataProgress, PetCard.CardStyles initialState = PetCard.CardStyles.Pet, bool showCalloutButtons = false) {
			if (petDataProgress == null) {
				return;
			}
			InitialState = initialState;

			PetDataProgress = petDataProgress;
			PetData = petDataProgress.PetData;
			PetId = petDataProgress.PetId;
			ShowCalloutButtons = showCalloutButtons;
		}
	}

	public UIPanel CardPetPanel;
	public UIPanel CardBonusPanel;
	public UIPanel CardUnlockPanel;
	public UISprite PetCardGradient;
	public UISprite BonusCardGradient;
	public UISprite UnlockCardGradient;
	public GWSizer ButtonSizer;
	public TroopUsageHandler TroopUsageHandler { get; set; }
	public PetCard.CardStyles CardState { get; protected set; }
	public bool IsInitialized { get; set; }

	public event System.Action OnBackButtonPressed   = () => { };

	protected int BasePanelDepth { get; set; }
	protected PetCard PetSide;
	protected PetCard BonusSide;
	protected PetCard UnlockSide;
	public TroopInfoMenu.Callout EquipCallout;
	public TroopInfoMenu.Callout CraftingCallout;
	public TroopInfoMenu.Callout ScreenshotCallout;

	/// <summary>
	/// Added to each card's rest position for the outgoing half of a move: the pet card goes up
	/// 400, the bonus card left 300 and up 200, the unlock card right 300 and up 200.
	/// </summary>
	private Vector3 PetCardMovementBounce = new Vector3(0, 400);
	private Vector3 BonusCardMovementBounce = new Vector3(-300, 200);
	private Vector3 UnlockCardMovementBounce = new Vector3(300, 200);
	/// <summary>
	/// Applied to whichever side card has focus. ScaleCard uses only x and y.
	/// </summary>
	private Vector3 SideCardFocusScale = new Vector3(.95f, .95f);

	public Transform HeroAvatarAnchor;
	public UIPanel HeroAvatarPanel;
	private Avatar avatar;
	public GameObject AvatarPrefab;
	private bool AnimationRunning;
	private Coroutine AvatarAnimationCoroutine;
	private bool Busy { get; set; }
	private bool InitRunning;
	/// <summary>
	/// When true, RefreshUI skips reloading progress from the local user's data.
	/// </summary>
	private bool IsOtherPlayersCard { get; set; }

	public override bool InputBlocked
	{
		get
		{
			return base.InputBlocked || Busy;
		}
	}

	public int PetId {
		get; 
		protected set; 
	}

	public PetData PetData {
		get;
		protected set;
	}

	public PetDataProgress PetDataProgress {
		get;
		protected set;
	}

	public bool _showCalloutButtons = false;
	public bool ShowCalloutButtons {
		get {
			// Callouts also need the pet to be owned, meaning an Amount above zero.
			if (!_showCalloutButtons || PetDataProgress == null || PetDataProgress.Amount <= 0) {
				return false;
			}
			return true;
		}
	}
		
	public override void InitialiseMenuData (GWMenuData menuData)
	{
		base.InitialiseMenuData (menuData);
		
		PetInfoData petInfoData = menuData as PetInfoData;
		// Any other menu data type leaves the pet fields unchanged and skips Init.
		if(petInfoData == null) {
			return;
		}

		PetId = petInfoData.PetId;
		PetData = petInfoData.PetData;
		PetDataProgress = petInfoData.PetDataProgress;

		_showCalloutButtons = petInfoData.ShowCalloutButtons;

		Init(petInfoData.InitialState);
	}


	protected Coroutine Init(PetCard.CardStyles onOpenCardState = PetCard.CardStyles.Pet)
	{
		// The coroutine runs on the game-state object, not on this menu.
		return GWGameState.Inst.StartCoroutine(InitAsync(onOpenCardState));
	}

	protected IEnumerator InitAsync(PetCard.CardStyles onOpenCardState = PetCard.CardStyles.Pet)
	{
		// Together with IsInitialized, this flag stops RefreshUI from starting a second Init while
		// one is in progress.
		InitRunning = true;

		if (PetDataProgress == null)
		{
			PetDataProgress = GWGameState.Inst.UserData.GetPetProgress(PetId);
		}

		if (PetDataProgress == null)
		{
			PetDataProgress = new PetDataProgress(PetId);
		}

		CardState = onOpenCardState;

		List<Coroutine> runningCoroutines = new List<Coroutine>();

		// Card panels are layered at BasePanelDepth + 1 to + 3, above this menu's own panel.
		BasePanelDepth = GetComponent<UIPanel>().depth;

		PetSide = PetCardMgr.GetPetCard(CardPetPanel.gameObject, PetCard.CardStyles.Pet, "CardPet");
		BonusSide = PetCardMgr.GetPetCard(CardBonusPanel.gameObject, PetCard.CardStyles.Bonus, "CardBonus");
		UnlockSide = PetCardMgr.GetPetCard(CardUnlockPanel.gameObject, PetCard.CardStyles.Unlock, "CardUnlock");

		PetSide.Init(this);
		BonusSide.Init(this);
		UnlockSide.Init(this);
		// The three data loads start now and are awaited only at the end, so the setup below runs
		// while they load.
		runningCoroutines.Add(PetSide.InitData(PetDataProgress));
		runningCoroutines.Add(BonusSide.InitData(PetDataProgress));
		runningCoroutines.Add(UnlockSide.InitData(PetDataProgress));

		// Rest positions and start scales are captured once here. MoveCards returns cards to these
		// positions, and a side card shrinks back to its start scale when it loses focus.
		PetCardPosition = CardPetPanel.transform.localPosition;
		BonusCardPosition = CardBonusPanel.transform.localPosition;
		UnlockCardPosition = CardUnlockPanel.transform.localPosition;

		BonusCardStartScale = CardBonusPanel.transform.localScale;
		UnlockCardStartScale = CardUnlockPanel.transform.localScale;

		PetSide.gameObject.SetActive(true);
		BonusSide.gameObject.SetActive(true);
		UnlockSide.gameObject.SetActive(true);
		UpdateCardDepths(onOpenCardState);

		UpdateButtonElements();
		SetupHeroAvatar();
		RestoreAvatarOriginalAlpha();

		// These subscriptions are removed in OnDestroy; any earlier ones are removed first so
		// calling Init again does not add them a second time.
		GWGameState.Inst.OnUserDataChanged -= RefreshUI;
		GameController.OnPrimaryControlMethodChanged -= OnControlMethodChanged;
		GWGameState.Inst.OnUserDataChanged += RefreshUI;
		GameController.OnPrimaryControlMethodChanged += OnControlMethodChanged;

		// The loads are already running together, so waiting on each in turn finishes once all
		// three are done.
		foreach (Coroutine coroutine in runningCoroutines)
		{
			yield return coroutine;
		}

		IsInitialized = true;
		InitRunning = false;
	}

	public void SetupHeroAvatar ()
	{
		// The avatar is created once and re-initialised on each call, so an equip change shows on
		// the same object.
		if(null == avatar) {
			GameObject avatarGO = gameObject.InstantiateChildGameObject (AvatarPrefab);
			avatar = avatarGO.GetComponent<Avatar> ();
		}
		avatar.Init (GWGameState.Inst.UserData, HeroAvatarAnchor, 0, 0, 2.3f);
	}

	public bool IsShowingTutorials()
	{
		return false;
	}
	
	public void OnDestroy() {
		GameController.OnPrimaryControlMethodChanged -= OnControlMethodChanged;
		if (GWGameState.Inst != null) {
			GWGameState.Inst.OnUserDataChanged -= RefreshUI;
		}

		StopAllCoroutines ();
		TroopUsageHandler = null;
	}

	public override void OnEnter()
	{
		base.OnEnter ();
		StopAvatarAnimation ();
		ButtonSizer.ForceRefresh ();
	}

	public override void OnExit()
	{
		StopAvatarAnimation ();
		base.OnExit();
	}
	
	public override void OnPop() 
	{
		// Needs InitAsync to have assigned all three cards.
		PetSide.ReturnCard();
		BonusSide.ReturnCard();
		UnlockSide.ReturnCard();
	}
	
	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		if (InputBlocked) {
			// Blocked input is still reported as handled, so nothing below or in the base class
			// sees it.
			return true;
		}

		// These two checks sit outside the else-if chain below. The same event then goes through
		// that chain as well and, unless a later case matches, reaches the base handler.
		if (controllerEvent.Button == GameController.Buttons.North) {
			OnClickCraftPet();
		}

		if (controllerEvent.Button == GameController.Buttons.West) {
			OnClickEquipPet();
		}

		if (controllerEvent.Button == GameController.Buttons.LeftBumper) {
			OnScreenShotButtonPressed();
		}
		else if (controllerEvent.Button == GameController.Buttons.DPadLeft || controllerEvent.Button == GameController.Buttons.DPadRight ||
		    controllerEvent.Button == GameController.Buttons.LeftTrigger || controllerEvent.Button == GameController.Buttons.RightTrigger) {
			PetCard.CardStyles newCardState = CardState;

			if (UnlockSide.gameObject.activeSelf) {
				int states = 3;
				// Left moves +1 and right -1. Adding states keeps the sum non-negative before the
				// modulo. For example, from state 0 going right: (0 - 1 + 3) % 3 = 2.
				int dir = (controllerEvent.Button == GameController.Buttons.DPadLeft || controllerEvent.Button == GameController.Buttons.LeftTrigger) ? 1 : -1;
				newCardState = (PetCard.CardStyles)(((int)CardState + dir + states) % states);
			}
			else if (BonusSide.gameObject.activeSelf) {
				// With only the bonus card active, the state toggles between Pet and Bonus; any
				// state other than Pet goes to Pet.
				newCardState = CardState == PetCard.CardStyles.Pet ? PetCard.CardStyles.Bonus : PetCard.CardStyles.Pet;
			}

			// With only the pet card active, the state never changes, so no animation runs.
			if (newCardState != CardState) {
				SetNewCardState(newCardState);
			}

		}
		else if (controllerEvent.IsConfirmButton)
		{
			// Confirming on a card focuses it and clears the selection.
			PetCard selectedCard = SelectedElement as PetCard;
			if (selectedCard != null)
			{
				PetCard.CardStyles selectedCardState = selectedCard.CardStyle;				
				if (selectedCardState != CardState)
				{
					SetNewCardState(selectedCardState);
				}
				SelectedElement = null;
			}
			else
			{
				base.OnControllerEvent(controllerEvent);
			}
		}
		else if (controllerEvent.IsBackButton) {
			OnBackButtonEvent(controllerEvent);
			OnBackButtonPressed?.Invoke();
		}
		else
		{
			base.OnControllerEvent(controllerEvent);
		}

		// Every event is reported as handled.
		return true;
	}
	
	private void SetNewCardState(PetCard.CardStyles newCardState)
	{
		PetCard.CardStyles oldCardState = CardState;
		CardState = newCardState;

		MoveCards(CardState, oldCardState);
	}

	public void RefreshUI(PetCard.CardStyles onInitCardState) {

		// Init starts only when it has neither finished nor is running.
		if(!IsInitialized && !InitRunning) {
			Init(onInitCardState);
		}

		RefreshUI();
	}

	/// <summary>
	/// Also subscribed to OnUserDataChanged.
	/// </summary>
	public void RefreshUI() {

		if(!IsInitialized && !InitRunning) {
			Init ();
		}

		if(!IsOtherPlayersCard) {
			PetDataProgress petDataProgress = GWGameState.Inst.UserData.GetPetProgress(PetId);
	
			PetSide.UpdateProgress(petDataProgress);
			BonusSide.UpdateProgress(petDataProgress);
			UnlockSide.UpdateProgress(petDataProgress);
		}

		PetSide.RefreshData();
		BonusSide.RefreshData();
		UnlockSide.RefreshData();

		// The focused side card gets its focus scale again. Pet has no case because the pet card
		// is never scaled.
		switch(CardState)
		{
			case PetCard.CardStyles.Bonus:
			{
				CardBonusPanel.transform.localScale = SideCardFocusScale;
				break;
			}
			case PetCard.CardStyles.Unlock:
			{
				CardUnlockPanel.transform.localScale = SideCardFocusScale;
				break;
			}
		}

		// Depths go back to the fixed order for the current state.
		UpdateCardDepths(CardState);
		UpdateButtonElements();
	}

	public void UpdateButtonElements ()
	{
		bool showCalloutButtons = ShowCalloutButtons;

		if (showCalloutButtons)
		{
			int equippedPetId = GWGameState.Inst.UserData.EquippedPetId;
			EquipCallout.SetText(PetId == equippedPetId ? "[UNEQUIP]" : "[EQUIP]");
		}

		EquipCallout.SetActive(showCalloutButtons);
		CraftingCallout.SetActive(showCalloutButtons);
		ScreenshotCallout.SetActive(showCalloutButtons);

		// The sizer refresh waits until end of frame, after the callouts have been toggled.
		HelperFunctions.DoActionAtEndOfFrame(ButtonSizer.ForceRefresh);
	}

	////////////////////////////////
	// Card Movement
	////////////////////////////////
	private Vector3 PetCardPosition;
	private Vector3 BonusCardPosition;
	private Vector3 UnlockCardPosition;

	private Vector3 BonusCardStartScale;
	private Vector3 UnlockCardStartScale;

	private IEnumerator MoveCards (GameObject target, Vector3 endPosition, Vector3 moveAmount, float moveDuration, 
	                              Vector3 scaleTarget, PetCard.CardStyles currCardState, PetCard.CardStyles lastCardState, bool fadeGradients)
	{
		// The move is split into an outgoing half and a returning half. For example, 0.2s gives
		// 0.1s each.
		float eachMoveDuration = moveDuration/2;

		// Move Card
		iTween.MoveTo(target, iTween.Hash("islocal", true, "x", endPosition.x + moveAmount.x, "y", endPosition.y + moveAmount.y, 
		                                  "easetype", iTween.EaseType.easeInQuad, "time", eachMoveDuration));

		SoundManager.Inst.PlayByPath("Sounds/FX/CardChange");
		if (scaleTarget != Vector3.zero)
		{
			// Scale to defined size.
			ScaleCard(target, scaleTarget, moveDuration);
		}

		// With a 0.1s half, the gradient fades out over 0.06s.
		float fadeDuration = eachMoveDuration * .6f;
		if (fadeGradients) {
			FadeGradients(currCardState, 0, fadeDuration, 0);
			// On a return to the pet card, the previous card's gradient fades out and back in as
			// well.
			if (currCardState != lastCardState && currCardState == PetCard.CardStyles.Pet){
				FadeGradients(lastCardState, 0, fadeDuration, 0);
			}
		}

		// wait for the time it takes to move off screen.
		yield return new WaitForSeconds(eachMoveDuration);

		// Check to see if the object hasn't been destroyed
		if (target == null) {
			yield break;
		}

		// Update the panel's depths now that the cards will be switching places (this is when they're off screen)
		UpdateCardDepths(currCardState, lastCardState);

		// Move the card back onto the screen.
		iTween.MoveTo(target, iTween.Hash("islocal", true, "x", endPosition.x, "y", endPosition.y, 
		                                  "easetype", iTween.EaseType.easeOutQuad, "time", eachMoveDuration));

		// Fade the card in.
		if (fadeGradients) {
			// With moveDuration 0.2: the fade-in waits 0.1 - 0.06 = 0.04s, then runs for 0.2 ×
			// 0.75 = 0.15s.
			float fadeAfterWait = eachMoveDuration - fadeDuration;
			fadeDuration = moveDuration * .75f;
			FadeGradients(currCardState, 1, fadeDuration, fadeAfterWait);
			if (currCardState != lastCardState && currCardState == PetCard.CardStyles.Pet){
				FadeGradients(lastCardState, 1, fadeDuration, 0);
			}
		}

	}

	private void MoveCards (PetCard.CardStyles currentState, PetCard.CardStyles lastState)
	{
		float lastCardScaleTime = 0.2f;
		float lastCardFadeTime;
		// lastState may be rewritten to Pet below, so the real previous card is kept for its
		// scale-down.
		PetCard.CardStyles saveLastState = lastState;
		//Handle special case of Bonus <-> Unlocked SideCard.
		if((currentState == PetCard.CardStyles.Bonus && lastState == PetCard.CardStyles.Unlock) ||
		   (currentState == PetCard.CardStyles.Unlock && lastState == PetCard.CardStyles.Bonus))
		{
			// A switch between the two side cards also bounces the pet card for 0.15s. Depths and
			// fades then treat the pet card as the previous card. The pet gradient fades out over
			// 0.045s and back in after 0.075 + (0.075 - 0.09) = 0.06s, over 0.1125s.
			lastState = PetCard.CardStyles.Pet;
			lastCardScaleTime = 0.15f;
			GWGameState.Inst.StartCoroutine (MoveCards (CardPetPanel.gameObject, PetCardPosition, PetCardMovementBounce, 0.15f, Vector3.zero, currentState, lastState, false));
			lastCardFadeTime = lastCardScaleTime * .5f;
			FadeGradients(PetCard.CardStyles.Pet, 0, lastCardFadeTime * .6f, 0);
			HelperFunctions.DoActionAfterDelay(delegate {FadeGradients(PetCard.CardStyles.Pet, 1, lastCardScaleTime * .75f, 0);}, lastCardFadeTime + (lastCardFadeTime - lastCardScaleTime * .6f));
		}
		// The card that lost focus shrinks to its recorded start scale. Pet has no case because it
		// is never scaled.
		switch (saveLastState)
		{
			case PetCard.CardStyles.Bonus: {
				ScaleCard(CardBonusPanel.gameObject, BonusCardStartScale, lastCardScaleTime);
				break;
			}
			case PetCard.CardStyles.Unlock: {
				ScaleCard(CardUnlockPanel.gameObject, UnlockCardStartScale, lastCardScaleTime);
				break;
			}
		}

		switch (currentState)
		{
			case PetCard.CardStyles.Pet:
			{
				// The pet card passes Vector3.zero, which MoveCards treats as no scaling.
				GWGameState.Inst.StartCoroutine (MoveCards (CardPetPanel.gameObject, PetCardPosition, PetCardMovementBounce, 0.2f, Vector3.zero, currentState, lastState, true));

				break;
			}
			case PetCard.CardStyles.Bonus:
			{
				GWGameState.Inst.StartCoroutine (MoveCards (CardBonusPanel.gameObject, BonusCardPosition, BonusCardMovementBounce, 0.2f, SideCardFocusScale, currentState, lastState, true));

				break;
			}
			case PetCard.CardStyles.Unlock:
			{
				GWGameState.Inst.StartCoroutine (MoveCards (CardUnlockPanel.gameObject, UnlockCardPosition, UnlockCardMovementBounce, 0.2f, SideCardFocusScale, currentState, lastState, true));

				break;
			}
		}
	}

	////////////////////////////////
	// Gradient Handling
	////////////////////////////////
	private void FadeGradients(float alpha, float duration, float delay)
	{
		// Uses one argument set for all three gradients, so they fade together.
		Hashtable args = iTween.Hash("alpha", alpha, "delay", delay, "time", duration);
		iTween.FadeTo(PetCardGradient.gameObject, args);
		iTween.FadeTo(BonusCardGradient.gameObject, args);
		iTween.FadeTo(UnlockCardGradient.gameObject, args);
	}


	private void FadeGradients(PetCard.CardStyles cardState, float alpha, float duration, float delay)
	{
		Hashtable args = iTween.Hash("alpha", alpha, "delay", delay, "time", duration);
		switch (cardState)
		{
			case PetCard.CardStyles.Pet: {
				iTween.FadeTo(PetCardGradient.gameObject, args);
				break;
			}
			case PetCard.CardStyles.Bonus: {
				iTween.FadeTo(BonusCardGradient.gameObject, args);
				break;
			}
			case PetCard.CardStyles.Unlock: {
				iTween.FadeTo(UnlockCardGradient.gameObject, args);
				break;
			}
		}
	}

	////////////////////////////////
	// Panel Scaling
	////////////////////////////////
	private void ScaleCard (GameObject target, Vector3 scaleTarget, float time)
	{
		iTween.ScaleTo(target, iTween.Hash("islocal", true, "x", scaleTarget.x, "y", scaleTarget.y, 
				"easetype", iTween.EaseType.easeOutQuad, "time", time));
	}

	/// <summary>
	/// All panels start at base + 1; the previous card gets +1 and the current card +2. For
	/// example, current Bonus and previous Pet give Bonus +3, Pet +2, Unlock +1. If both states are
	/// the same, that panel reaches base + 4.
	/// </summary>
	private void UpdateCardDepths(PetCard.CardStyles cardState, PetCard.CardStyles lastCardState)
	{
		CardBonusPanel.depth = BasePanelDepth+1;
		CardPetPanel.depth = BasePanelDepth+1;
		CardUnlockPanel.depth = BasePanelDepth+1;

		switch (lastCardState)
		{
			case PetCard.CardStyles.Bonus: {
				CardBonusPanel.depth++;
				break;
			}
			case PetCard.CardStyles.Pet: {
				CardPetPanel.depth++;
				break;
			}
			case PetCard.CardStyles.Unlock: {
				CardUnlockPanel.depth++;
				break;
			}
		}

		switch (cardState)
		{
			case PetCard.CardStyles.Bonus: {
				CardBonusPanel.depth += 2;
				break;
			}
			case PetCard.CardStyles.Pet: {
				CardPetPanel.depth += 2;
				break;
			}
			case PetCard.CardStyles.Unlock: {
				CardUnlockPanel.depth += 2;
				break;
			}
		}
	}

	/// <summary>
	/// The focused card is always on top at +3. Behind it the bonus card sits above the unlock card
	/// for Pet, and the pet card sits in the middle for either side card.
	/// </summary>
	private void UpdateCardDepths(PetCard.CardStyles cardState)
	{
		switch (cardState)
		{
			case PetCard.CardStyles.Pet: {
				CardBonusPanel.depth = BasePanelDepth+2;
				CardPetPanel.depth = BasePanelDepth+3;
				CardUnlockPanel.depth = BasePanelDepth+1;
				break;
			}
			case PetCard.CardStyles.Bonus: {
				CardBonusPanel.depth = BasePanelDepth+3;
				CardPetPanel.depth = BasePanelDepth+2;
				CardUnlockPanel.depth = BasePanelDepth+1;
				break;
			}
			case PetCard.CardStyles.Unlock: {
				CardBonusPanel.depth = BasePanelDepth+1;
				CardPetPanel.depth = BasePanelDepth+2;
				CardUnlockPanel.depth = BasePanelDepth+3;
				break;
			}
		}
	}

	public void OnClickCraftPet()
	{
		if (ShowCalloutButtons)
		{
			GWMenuSuperSystem.Inst.LaunchPetUpgradeMenu(PetId);
		}
	}
	
	public void OnClickEquipPet()
	{
		if (ShowCalloutButtons)
		{
			//Send Event to server
			string actionId = "user_equip_pet";
			Dictionary<string, object> eventObject = new Dictionary<string, object>();
			// Sends -1 to unequip when this pet is already equipped; otherwise sends this pet's
			// id.
			eventObject.Add("PetId", PetId == GWGameState.Inst.UserData.EquippedPetId ? -1 : PetDataProgress.PetId);
			// When the action completes, the appearance event is sent, the avatar is rebuilt and
			// its fade is played.
			DoWithLoadingScreen(GWSimpleLoader.LoadAction(actionId, eventObject, delegate {
				Port.GoWUtilities.SendChangeAppearanceEvent(false);
				SetupHeroAvatar();
				StartAvatarAnimation();
			}));
		}
	}
		
	public void OnScreenShotButtonPressed()
	{
		if (!ShowCalloutButtons) {
			return;
		}

		GWMenuSuperSystem.Inst.LaunchPhotoModeMenu(PetId);
	}

	private void StartAvatarAnimation () {
		// The avatar preview plays only while this menu is the top menu.
		if (GWMenuSuperSystem.Inst.PrimaryMenuSystem.GetTopMenu() != this) {
			return;
		}
		StopAvatarAnimation ();
		AvatarAnimationCoroutine = StartCoroutine (FadeHeroAvatar ());
	}

	private void StopAvatarAnimation () {
		// The alpha is always reset and the flag cleared, whether or not a fade was running.
		if (AnimationRunning && AvatarAnimationCoroutine != null) {
			StopCoroutine (AvatarAnimationCoroutine);
		}
		RestoreAvatarOriginalAlpha ();
		AnimationRunning = false;
	}

	private void RestoreAvatarOriginalAlpha () {
		// The avatar panel stays hidden at alpha 0 except during FadeHeroAvatar.
		HeroAvatarPanel.alpha = 0.0f;
	}

	public IEnumerator FadeHeroAvatar() {
		const float greatestWaitTime = 0.2f;
		const float lessThanWaitTime = 0.1f;
		const float holdTime = 1.5f;

		// This guard and the flag allow only one fade at a time.
		if (AnimationRunning) {
			yield break;
		}
		if (GWMenuSuperSystem.Inst.PrimaryMenuSystem.GetTopMenu() != this) {
			yield break;
		}
		AnimationRunning = true;

		// Timing: fade in over 0.2s, hold 1.5s, fade out over 0.1s, then wait 0.3s more before
		// clearing the flag, about 2.1s in all.
		yield return HelperFunctions.FadePanel (HeroAvatarPanel, 0.0f, 1.0f, greatestWaitTime);
		yield return new WaitForSeconds (holdTime);
		yield return HelperFunctions.FadePanel (HeroAvatarPanel, 1.0f, 0.0f, lessThanWaitTime);
		yield return new WaitForSeconds (greatestWaitTime + lessThanWaitTime);
		AnimationRunning = false;
	}

	public void OnControlMethodChanged(GameController.InputType newControlScheme) {
		// Deferred to end of frame. Each callout is then made active to match its parent, and the
		// button sizer is refreshed.
		HelperFunctions.DoActionAtEndOfFrame(() => {

			if (EquipCallout.Parent != null){
				EquipCallout.SetActive(EquipCallout.Parent.gameObject.activeSelf);
			}

			if (CraftingCallout.Parent != null){
				CraftingCallout.SetActive(CraftingCallout.Parent.gameObject.activeSelf);
			}

			if (ScreenshotCallout.Parent != null){
				ScreenshotCallout.SetActive(ScreenshotCallout.Parent.gameObject.activeSelf);
			}

			ButtonSizer.ForceRefresh();
		});
	}
}
