/*
 * Singleton that outlives scene loads and pools pet cards by style, so menus can borrow and return
 * them instead of instantiating each time. InitialisePools must run after Awake has set Inst; it
 * fills three stacks and yields a frame after each style to spread the instantiation cost.
 * GetPetCard pops a card (or creates one when its stack is empty), activates it and reparents it.
 * ReturnPetCard moves the card back under the manager, clears its data, pushes it onto the stack
 * for its CardStyle and hides it.
 */
using UnityEngine;
using Dalnorex;
using System.Collections.Generic;

public class PetCardMgr : MonoBehaviour
{
	/// <summary>
	/// Set by the first Awake; every static method reads the pools and prefabs through it.
	/// </summary>
	public static PetCardMgr Inst;

	/// <summary>
	/// Prewarm counts and initial stack capacities, not limits; stacks grow as cards are returned.
	/// </summary>
	private const int INITIAL_PET_POOL_SIZE = 25;
	private const int INITIAL_BONUS_POOL_SIZE = 1;
	private const int INITIAL_UNLOCK_POOL_SIZE = 1;
	private const int INITIAL_QUANTITY_CONTAINER_POOL_SIZE = 25;

	public PetCardPet PetCardPetPrefab;
	public PetCardBonus PetCardBonusPrefab;
	public PetCardUnlock PetCardUnlockPrefab;
	public QuantityContainer QuantityContainerPrefab;

	protected Stack<PetCard> PetCardPetPool;
	protected Stack<PetCard> PetCardBonusPool;
	protected Stack<PetCard> PetCardUnlockPool;

	private GameObject CardPoolHolder;

	private void Awake()
	{
		if (Inst != null)
		{
			// A second manager destroys itself so only one set of pools exists.
			Object.Destroy(gameObject);
			return;
		}

		Inst = this;
		Object.DontDestroyOnLoad(gameObject);

		// Idle cards are parented to the manager's own object, which survives scene loads along
		// with them.
		CardPoolHolder = Inst.gameObject;
	}

	public static Coroutine InitialisePools()
	{
		return Inst.StartCoroutine(Inst.InitPoolsCoroutine());
	}

	private System.Collections.IEnumerator InitPoolsCoroutine()
	{
		PetCardPetPool = new Stack<PetCard>(INITIAL_PET_POOL_SIZE);
		PetCardBonusPool = new Stack<PetCard>(INITIAL_BONUS_POOL_SIZE);
		PetCardUnlockPool = new Stack<PetCard>(INITIAL_UNLOCK_POOL_SIZE);
		for (int i = 0; i < INITIAL_PET_POOL_SIZE; i++)
		{
			PetCardPet card = CreateNewPetCard(CardPoolHolder, PetCard.CardStyles.Pet) as PetCardPet;
			card.gameObject.SetActive(false);
			PetCardPetPool.Push(card);
		}
		// One frame is yielded between styles so the 25 pet cards and the rest are not all built
		// in a single frame.
		yield return null;

		for ( int i = 0; i < INITIAL_BONUS_POOL_SIZE; i++ )
		{
			PetCardBonus card = CreateNewPetCard(CardPoolHolder, PetCard.CardStyles.Bonus) as PetCardBonus;
			card.gameObject.SetActive(false);
			PetCardBonusPool.Push(card);
		}
		yield return null;

		for ( int i = 0; i < INITIAL_UNLOCK_POOL_SIZE; i++ )
		{
			PetCardUnlock card = CreateNewPetCard(CardPoolHolder, PetCard.CardStyles.Unlock) as PetCardUnlock;
			card.gameObject.SetActive(false);
			PetCardUnlockPool.Push(card);
		}
		yield return null;
	}

	public static QuantityContainer InitialiseQuantityContainer(GameObject parent, string nameOverride = null)
	{
		return parent.InstantiateChild(Inst.QuantityContainerPrefab, nameOverride);
	}

	public static PetCard GetPetCard(GameObject parent, PetCard.CardStyles cardType, string nameOverride = null, bool resetTransform = false)
	{
		PetCard card = GetPetCardFromPool(cardType);
		if (card == null)
		{
            // Null only for a style without a pool, such as Count.
            return null;
		}

		if (!string.IsNullOrEmpty(nameOverride))
		{
			card.gameObject.name = nameOverride;
		}
		card.transform.parent = parent.transform;
		// Widgets are notified because the card was reparented by setting transform.parent
		// directly.
		card.ParentHasChanged();

		if (resetTransform)
		{
			ResetPetCardTransform(ref card);
		}

		return card;
	}

	public static void ReturnPetCard(PetCard petCard)
	{
		// ResetData also unsubscribes from profile updates. A card with a style outside the three
		// pooled ones is hidden but not kept in any stack.
		petCard.transform.parent = Inst.CardPoolHolder.transform;
		petCard.ResetData();
		switch (petCard.CardStyle)
		{
			case PetCard.CardStyles.Pet:
				Inst.PetCardPetPool.Push(petCard);
				break;
			case PetCard.CardStyles.Bonus:
				Inst.PetCardBonusPool.Push(petCard);
				break;
			case PetCard.CardStyles.Unlock:
				Inst.PetCardUnlockPool.Push(petCard);
				break;
		}

		petCard.gameObject.SetActive(false);
	}

	private static PetCard GetPetCardFromPool(PetCard.CardStyles cardType)
	{
		switch (cardType)
		{
			case PetCard.CardStyles.Pet:
				return GetPetCardFromStack(ref Inst.PetCardPetPool, cardType);
			case PetCard.CardStyles.Bonus:
				return GetPetCardFromStack(ref Inst.PetCardBonusPool, cardType);
			case PetCard.CardStyles.Unlock:
				return GetPetCardFromStack(ref Inst.PetCardUnlockPool, cardType);
		}

		return null;
	}

	private static PetCard GetPetCardFromStack(ref Stack<PetCard> cardStack, PetCard.CardStyles cardType)
	{
		PetCard card;
		// An empty stack is not an error: a new card is created under the holder and joins the
		// pool when it is returned.
		if (cardStack.Count <= 0)
		{
			card = CreateNewPetCard(Inst.CardPoolHolder, cardType);
		}
		else
		{
			card = cardStack.Pop();
		}

		card.gameObject.SetActive(true);
		return card;
	}

	private static PetCard CreateNewPetCard(GameObject parent, PetCard.CardStyles cardType, string nameOverride = null)
	{

		switch (cardType)
		{
			case PetCard.CardStyles.Pet:
				return parent.InstantiateChild<PetCard>(Inst.PetCardPetPrefab, nameOverride);
			case PetCard.CardStyles.Bonus:
				return parent.InstantiateChild<PetCard>(Inst.PetCardBonusPrefab, nameOverride);
			case PetCard.CardStyles.Unlock:
				return parent.InstantiateChild<PetCard>(Inst.PetCardUnlockPrefab, nameOverride);
		}

		return null;
	}

	public static GameObject GetPetCardPrefab(PetCard.CardStyles cardType)
	{
		switch (cardType)
		{
			case PetCard.CardStyles.Pet:
				return Inst.PetCardPetPrefab.gameObject;
			case PetCard.CardStyles.Bonus:
				return Inst.PetCardBonusPrefab.gameObject;
			case PetCard.CardStyles.Unlock:
				return Inst.PetCardUnlockPrefab.gameObject;
		}

		return null;
	}

	public static void ResetPetCardTransform(ref PetCard petCard)
	{
		// Zero position, no rotation and unit scale, all relative to the new parent.
		petCard.transform.localPosition = Vector3.zero;
		petCard.transform.localRotation = Quaternion.identity;
		petCard.transform.localScale = Vector3.one;
	}
}
