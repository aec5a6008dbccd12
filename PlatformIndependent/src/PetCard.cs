/*
 * Base behaviour for a draggable pet card. It binds a pet's progress record and the user data that
 * owns it, colours the borders, fills the text, loads the art, and can follow profile changes.
 * Callers use an InitData overload, which resolves an id or PetData into a PetDataProgress and
 * starts InitDataAsync on the game state. That coroutine sets the current data, may subscribe
 * RefreshData to user-data changes, runs RefreshData, and waits for SetCardTexture before setting
 * IsReady. Subclasses override SetText, SetCardTexture and SetCardBorders. ResetData clears the
 * binding so a pool can reuse the card.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PetCard : GWButtonDraggable
{
	/// <summary>
	/// Selects which pool a card belongs to; Count has no case in the manager's switches, so asking
	/// for it yields null there.
	/// </summary>
	public enum CardStyles
	{
		Pet,
		Bonus,
		Unlock,
		Count,
	}

	public UITexture CardImage;
	public UISprite[] CardBorders;
	public CardStyles CardStyle;
	public bool BlockOnClick;
	/// <summary>
	/// Each child widget's authored depth, recorded once so SetUIDepth offsets from the original
	/// values rather than from values it already shifted.
	/// </summary>
	protected Dictionary<UIWidget, int> WidgetDepths;

	public PetData CurrentPetData { get; protected set; }

	public PetDataProgress CurrentPetDataProgress { get; protected set; }

	public GWUserData LinkedUserData { get; protected set; }

	public bool ShowQuantity { get; protected set; }

	public bool IsReady { get; protected set; }

	/// <summary>
	/// Null means undecided, true means RefreshData is subscribed to OnUserDataChanged, and false
	/// means unsubscribed; InitDataAsync subscribes only when this is not false.
	/// </summary>
	public bool? UpdateWithProfile;
	/// <summary>
	/// When true, SetProfileUpdates(true) returns without subscribing.
	/// </summary>
	private bool DisableUpdateWithProfile;

	public string GetPetName()
	{
		if (CurrentPetData == null)
		{
			return null;
		}
		return CurrentPetData.Name;
	}

	public virtual int Quantity
	{
		// A card with no progress record reports 0.
		get { return (CurrentPetDataProgress != null) ? CurrentPetDataProgress.Amount : 0; }
	}

	public virtual TroopRarity Rarity
	{
		// Falls back to rarity value 0 when no progress record is bound.
		get { return (TroopRarity)((CurrentPetDataProgress != null) ? CurrentPetDataProgress.Rarity : 0); }
	}

	protected KingdomData _kingdomData;
	public virtual KingdomData KingdomData
	{
		get
		{
			// Looked up once per binding; ResetData sets it back to null so a reused card does not
			// keep the previous pet's kingdom.
			if (_kingdomData == null)
			{
				_kingdomData = KingdomDataMgr.Inst.GetKingdomData(CurrentPetData.KingdomId);
			}
			return _kingdomData;
		}
		set { _kingdomData = value; }
	}

	public int GetPetID()
	{
		if (CurrentPetData == null)
		{
			return 0;
		}
		return CurrentPetData.Id;
	}

	public int GetKingdomID()
	{
		if (CurrentPetData == null)
		{
			return -1;
		}
		return CurrentPetData.KingdomId;
	}

	protected virtual void Awake()
	{
		GetWidgetDepths();
	}

	protected virtual void OnDestroy()
	{
		// Unsubscribes so OnUserDataChanged no longer calls RefreshData on a destroyed card.
		SetProfileUpdates(false);
	}

	public void ResetData()
	{
		CurrentPetData = null;
		CurrentPetDataProgress = null;
		LinkedUserData = null;
		KingdomData = null;
		SetProfileUpdates(false);
		// SetProfileUpdates(false) leaves this at false, which would block the next init from
		// subscribing; resetting to null lets a reused card follow the profile again.
		UpdateWithProfile = null;
	}

	public Coroutine InitData(int petId, bool showQuantity = false, GWUserData linkedUserData = null)
	{
		PetData petData = PetDataMgr.Inst.GetPetData(petId);
		return InitData(petData, showQuantity, linkedUserData);
	}

	/// <summary>
	/// A null pet returns null without starting anything; a pet the user has no record for gets a
	/// fresh PetDataProgress so the card can still show it.
	/// </summary>
	public Coroutine InitData(PetData petData, bool showQuantity = false, GWUserData linkedUserData = null)
	{
		if (petData == null)
		{
			return null;
		}
        
		if (linkedUserData == null)
		{
			linkedUserData = GWGameState.Inst.UserData;
		}

		PetDataProgress newProgress = linkedUserData.GetPetProgress(petData.Id);
		if ( newProgress == null )
		{
			newProgress = new PetDataProgress( petData.Id );
		}

		return InitData(newProgress, showQuantity, linkedUserData);

	}

	public Coroutine InitData(PetDataProgress petProgress, bool showQuantity = false, GWUserData linkedUserData = null)
	{
		LinkedUserData = linkedUserData;
		ShowQuantity = showQuantity;

		// Runs on GWGameState rather than on this card, so it keeps running even if this card's
		// GameObject is inactive, and callers can yield the returned Coroutine.
		return GWGameState.Inst.StartCoroutine(InitDataAsync(petProgress));
	}

	protected IEnumerator InitDataAsync(PetDataProgress petProgress)
	{
		IsReady = false;

		// A null record hides the card and leaves IsReady false.
		if (petProgress == null)
		{
			gameObject.SetActive(false);
			yield break;
		}

		CurrentPetDataProgress = petProgress;
		CurrentPetData = petProgress.PetData;

		if (LinkedUserData == null)
		{
			LinkedUserData = GWGameState.Inst.UserData;
		}

		// Only the local player's profile is followed; cards showing other user data, or whose
		// UpdateWithProfile was set to false beforehand, stay static.
		if (LinkedUserData == GWGameState.Inst.UserData && UpdateWithProfile != false)
		{
			SetProfileUpdates(true);
		}
        

		RefreshData();

		// SetCardTexture may return null, in which case the yield below just waits one frame.
		List<Coroutine> runningCoroutines = new List<Coroutine>();
		
		runningCoroutines.Add(SetCardTexture());
		

		for (int i = 0; i < runningCoroutines.Count; i++)
		{
			yield return runningCoroutines[i];
		}

		IsReady = true;
	}

	public virtual void UpdateProgress(PetDataProgress newProgress)
	{
		if (newProgress == null)
		{
			return;
		}

		// Only swaps the record; borders and text are redrawn when RefreshData next runs.
		CurrentPetDataProgress = newProgress;
	}

	/// <summary>
	/// Entering the card sets the highlight alpha to 0 and turns the button highlight off.
	/// </summary>
	public override void OnEnter()
	{
		if (Highlight != null)
		{
			Highlight.alpha = 0f;
		}
		if (ButtonHighlight != null)
		{
			ButtonHighlight.Active = false;
		}
	}

	public virtual void RefreshData()
	{
		if (CurrentPetData == null)
		{
			return;
		}

		// Border colour comes from the progress record's rarity, not from the pet definition.
		SetCardBorders(CurrentPetDataProgress.Rarity);
		SetText();
	}

	protected virtual Coroutine SetCardTexture()
	{
		return null;
	}

	protected virtual void SetText()
	{
		return;
	}

	protected virtual void SetCardBorders(int rarity)
	{
		// A null CardBorders array leaves the card without borders to colour.
		Color borderColor = HelperFunctions.RarityToColor(rarity);
		if (CardBorders != null)
		{
			for (int borderIndex = 0; borderIndex < CardBorders.Length; borderIndex++)
			{
				CardBorders[borderIndex].color = borderColor;
			}
		}
	}

	public void SetVisible(bool value)
	{
		gameObject.SetActive(value);
	}

	protected void GetWidgetDepths()
	{
		// Collects all child widgets, inactive ones included, only on the first call; widgets
		// added later must be put in WidgetDepths by the caller, as PetCardPet does for its
		// quantity container.
		if (WidgetDepths == null)
		{
			WidgetDepths = new Dictionary<UIWidget, int>();
			UIWidget[] widgets = gameObject.GetComponentsInChildren<UIWidget>(true);
			foreach (var w in widgets)
			{
				WidgetDepths.Add(w, w.depth);
			}
		}
	}

	/// <summary>
	/// Example: a widget authored at depth 3 becomes 103 with baseDepth 100, and 203 on a later
	/// call with 200, not 303. Destroyed widgets are skipped.
	/// </summary>
	public void SetUIDepth(int baseDepth)
	{
		foreach (var w in WidgetDepths.Keys)
		{
			if (w == null)
			{
				continue;
			}
			w.depth = WidgetDepths[w] + baseDepth;
		}
	}

	public void SetUIDirty()
	{
		foreach (var w in WidgetDepths.Keys)
		{
			if (w == null)
			{
				continue;
			}
			w.SetDirty();
		}
	}

	public void ParentHasChanged()
	{
		foreach (var w in WidgetDepths.Keys)
		{
			if (w == null)
			{
				continue;
			}
			w.ParentHasChanged();
		}
	}

	/// <summary>
	/// The flag checks keep the subscription single: subscribing only when not already true and
	/// unsubscribing only when true, so repeated calls never add RefreshData twice. The flag still
	/// changes when GWGameState.Inst is null.
	/// </summary>
	public void SetProfileUpdates(bool updates)
	{
		if (updates)
		{
			if (DisableUpdateWithProfile)
			{
				return;
			}
			if (UpdateWithProfile == null || UpdateWithProfile == false)
			{
				UpdateWithProfile = true;
				if (GWGameState.Inst != null)
				{
					GWGameState.Inst.OnUserDataChanged += RefreshData;
				}
			}
		}
		else
		{
			if (UpdateWithProfile == true)
			{
				UpdateWithProfile = false;
				if (GWGameState.Inst != null)
				{
					GWGameState.Inst.OnUserDataChanged -= RefreshData;
				}
			}
		}
	}

	/// <summary>
	/// Selects this card in the menu and sends a South button event, so a click acts like the
	/// controller's confirm button.
	/// </summary>
	public virtual void OnClicked()
	{
		if (BlockOnClick)
		{
			return;
		}
		
		Menu.SelectedElement = this;
		Menu.OnControllerEvent(new ControllerEvent(GameController.Buttons.South));
	}

	public void ReturnCard()
	{
		PetCardMgr.ReturnPetCard(this);
	}

	/// <summary>
	/// Ignores presses, replacing the base class's press handling.
	/// </summary>
	protected override void OnPress(bool isDown)
	{
		return;
	}
}
