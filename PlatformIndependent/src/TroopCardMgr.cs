/*
 * Keeps one stack of ready, inactive card objects for each of four card styles and hands them out
 * on request. Awake stores the instance in Inst, and the pool and prefab lookups all go through
 * Inst, so nothing here works before Awake. InitialisePools must then run before cards are
 * requested, because it creates the stacks and fills them over several frames. InitTroopCard picks
 * a style, either from an id or given directly. It takes a card from the matching stack, or
 * creates one when the stack is empty, then activates, renames and reparents it and can reset its
 * local transform. Cards given back are destroyed, not stacked again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Dalnorex;

/// <summary>
/// Singleton that keeps pools of card objects, one stack for each card style.
/// </summary>
public class TroopCardMgr : MonoBehaviour
{
	/// <summary>
	/// Set in Awake; if more than one manager wakes, the last one replaces the others.
	/// </summary>
	public static TroopCardMgr Inst;

	/// <summary>
	/// One prefab per card style. The style switches map Small to the puzzle prefab and each large
	/// style to its own prefab.
	/// </summary>
	public TroopCardLargeTroop TroopCardLargeTroopPrefab;
	public TroopCardLargeSpell TroopCardLargeSpellPrefab;
	public TroopCardLargeTrait TroopCardLargeTraitPrefab;
	public TroopCardPuzzle TroopCardPuzzlePrefab;
	public QuantityContainer QuantityContainerPrefab;

	/// <summary>
	/// Typed as TroopCard so that one GetTroopCardFromStack serves every style. Each stack holds
	/// inactive cards parented under this manager's object.
	/// </summary>
	protected Stack<TroopCard> TroopCardLargeTroopPool;
	protected Stack<TroopCard> TroopCardLargeSpellPool;
	protected Stack<TroopCard> TroopCardLargeTraitPool;
	protected Stack<TroopCard> TroopCardPuzzlePool;

	/// <summary>
	/// Starting sizes only. An empty pool creates new cards when they are needed.
	/// </summary>
	const int INITIAL_LARGE_TROOP_POOL_SIZE = 25;
	const int INITIAL_LARGE_SPELL_POOL_SIZE = 25;
	const int INITIAL_LARGE_TRAIT_POOL_SIZE = 1;
	const int INITIAL_PUZZLE_POOL_SIZE = 8;
	const int INITIAL_QUANTITY_CONTAINER_POOL_SIZE = 25;

	void Awake()
	{
		TroopCardMgr.Inst = this;
	}

	/// <summary>
	/// Must run after Awake has set Inst.
	/// </summary>
	public static Coroutine InitialisePools()
	{
		// The coroutine runs on the manager's own object. Callers can yield on the returned
		// Coroutine to wait until all four stacks are filled.
		return Inst.StartCoroutine(Inst.InitPoolsCoroutine());
	}

	IEnumerator InitPoolsCoroutine()
	{
		// Each stack's capacity is its starting size, so pushing the first cards does not make it
		// grow.
		TroopCardLargeTroopPool = new Stack<TroopCard>(INITIAL_LARGE_TROOP_POOL_SIZE);
		TroopCardLargeSpellPool = new Stack<TroopCard>(INITIAL_LARGE_SPELL_POOL_SIZE);
		TroopCardLargeTraitPool = new Stack<TroopCard>(INITIAL_LARGE_TRAIT_POOL_SIZE);
		TroopCardPuzzlePool = new Stack<TroopCard>(INITIAL_PUZZLE_POOL_SIZE);

		for (var i = 0; i < INITIAL_LARGE_TROOP_POOL_SIZE; ++i)
		{
			var card = CreateNewTroopCard(gameObject, TroopCard.CardStyles.LargeTroop) as TroopCardLargeTroop;
			card.gameObject.SetActive(false);
			TroopCardLargeTroopPool.Push(card);
		}
		// Each pool is filled on its own frame so the instantiation cost is spread out.
		yield return null;

		for (var i = 0; i < INITIAL_LARGE_SPELL_POOL_SIZE; ++i)
		{
			var card = CreateNewTroopCard(gameObject, TroopCard.CardStyles.LargeSpell) as TroopCardLargeSpell;
			card.gameObject.SetActive(false);
			TroopCardLargeSpellPool.Push(card);
		}
		yield return null;

		for (var i = 0; i < INITIAL_LARGE_TRAIT_POOL_SIZE; ++i)
		{
			var card = CreateNewTroopCard(gameObject, TroopCard.CardStyles.LargeTrait) as TroopCardLargeTrait;
			card.gameObject.SetActive(false);
			TroopCardLargeTraitPool.Push(card);
		}
		yield return null;

		for (var i = 0; i < INITIAL_PUZZLE_POOL_SIZE; ++i)
		{
			// The Small style uses the puzzle prefab, so this stack holds puzzle cards.
			var card = CreateNewTroopCard(gameObject, TroopCard.CardStyles.Small) as TroopCardPuzzle;
			card.gameObject.SetActive(false);
			TroopCardPuzzlePool.Push(card);
		}
	}

	#region Add and Retrieve Cards from the Pools

	/// <summary>
	/// The range includes Weapon_ID_Min and excludes Weapon_ID_Max. So the minimum id itself gets a
	/// spell card and the maximum id gets a troop card.
	/// </summary>
	public static TroopCard InitTroopCard(GameObject parent, int troopId, string nameOverride = null, bool resetTransform = false)
	{
		// Ids from 1000 up to 1999 get spell cards. GetTroopCardTypeFromTroopId uses IsWeaponId to
		// decide the same thing.
		if (troopId >= GWDataConstants.Weapon_ID_Min && troopId < GWDataConstants.Weapon_ID_Max)
		{
			return InitTroopCard(parent, TroopCard.CardStyles.LargeSpell, nameOverride, resetTransform);
		}
		return InitTroopCard(parent, TroopCard.CardStyles.LargeTroop, nameOverride, resetTransform);
	}

	public static GameObject InitTroopCardGameObject(TroopCard.CardStyles cardType, Transform parent = null, string nameOverride = null, bool resetTransform = false)
	{
		GameObject targetParent = null;
		if(parent != null)
		{
			targetParent = parent.gameObject;
		}

		TroopCard card = TroopCardMgr.InitTroopCard(targetParent, cardType, nameOverride, resetTransform);
		return card.gameObject;
	}

	public static TroopCard InitTroopCard(GameObject parent, TroopCard.CardStyles cardType, string nameOverride = null, bool resetTransform = false)
	{
		var card = GetTroopCardFromPool(cardType);
		// Only the four known styles have a stack; any other style value gives null here, and the
		// caller gets null too.
		if (card == null) { return null; }

		if (!string.IsNullOrEmpty(nameOverride))
		{
			card.gameObject.name = nameOverride;
		}
		// A null parent places the card at the scene root. InitTroopCardGameObject passes null when it gets no parent.
		card.transform.parent = parent != null ? parent.transform : null;

		if (resetTransform)
		{
			// Setting transform.parent keeps the card's world position, so its local values depend
			// on where it came from. The reset puts it at the new parent's origin with no rotation
			// and unit scale.
			ResetTroopCardTransform(ref card);
		}

		return card;
	}

	private static TroopCard GetTroopCardFromPool(TroopCard.CardStyles cardType)
	{
		switch (cardType)
		{
		case TroopCard.CardStyles.Small:
			return GetTroopCardFromStack(ref Inst.TroopCardPuzzlePool, cardType);
		case TroopCard.CardStyles.LargeTroop:
			return GetTroopCardFromStack(ref Inst.TroopCardLargeTroopPool, cardType);
		case TroopCard.CardStyles.LargeSpell:
			return GetTroopCardFromStack(ref Inst.TroopCardLargeSpellPool, cardType);
		case TroopCard.CardStyles.LargeTrait:
			return GetTroopCardFromStack(ref Inst.TroopCardLargeTraitPool, cardType);
		}

		return null;
	}

	private static TroopCard GetTroopCardFromStack(ref Stack<TroopCard> cardStack, TroopCard.CardStyles cardType)
	{
		TroopCard card;
		// An empty stack is not an error: a new card is made under the manager's object, the same
		// parent the pool uses.
		if (cardStack.Count <= 0)
		{
			card = CreateNewTroopCard(Inst.gameObject, cardType);
		}
		else
		{
			card = cardStack.Pop();
		}

		// Pooled cards are stored inactive and switched on when they are handed out.
		card.gameObject.SetActive(true);
		return card;
	}

	private static TroopCard CreateNewTroopCard(GameObject parent, TroopCard.CardStyles cardType, string nameOverride = null)
	{
		switch (cardType)
		{
		case TroopCard.CardStyles.Small:
			return GameObjectExtension.InstantiateChild<TroopCard>(parent, Inst.TroopCardPuzzlePrefab, nameOverride);
		case TroopCard.CardStyles.LargeTroop:
			return GameObjectExtension.InstantiateChild<TroopCard>(parent, Inst.TroopCardLargeTroopPrefab, nameOverride);
		case TroopCard.CardStyles.LargeSpell:
			return GameObjectExtension.InstantiateChild<TroopCard>(parent, Inst.TroopCardLargeSpellPrefab, nameOverride);
		case TroopCard.CardStyles.LargeTrait:
			return GameObjectExtension.InstantiateChild<TroopCard>(parent, Inst.TroopCardLargeTraitPrefab, nameOverride);
		}

		return null;
	}

	/// <summary>
	/// Cards are destroyed, not pushed back, so the pools only ever shrink and are then refilled by
	/// creating new cards.
	/// </summary>
	public static void ReturnTroopCard(TroopCard troopCard)
	{
		GameObject.Destroy(troopCard.gameObject);
	}

	public static TroopCard.CardStyles GetTroopCardTypeFromTroopId(int troopId)
	{
		// The result is only ever LargeSpell or LargeTroop; an id never selects the trait or
		// puzzle style.
		return (HelperFunctions.IsWeaponId(troopId) ? TroopCard.CardStyles.LargeSpell : TroopCard.CardStyles.LargeTroop);
	}

	public static GameObject GetTroopCardPrefab(int troopId)
	{
		// An id only reaches the spell or troop prefab; the trait and puzzle prefabs are returned
		// only by the style overload.
		return GetTroopCardPrefab(GetTroopCardTypeFromTroopId(troopId));
	}

	public static GameObject GetTroopCardPrefab(TroopCard.CardStyles cardType)
	{
		switch (cardType)
		{
		case TroopCard.CardStyles.Small:
			return Inst.TroopCardPuzzlePrefab.gameObject;
		case TroopCard.CardStyles.LargeTroop:
			return Inst.TroopCardLargeTroopPrefab.gameObject;
		case TroopCard.CardStyles.LargeSpell:
			return Inst.TroopCardLargeSpellPrefab.gameObject;
		case TroopCard.CardStyles.LargeTrait:
			return Inst.TroopCardLargeTraitPrefab.gameObject;
		}

		return null;
	}

	/// <summary>
	/// Quantity containers are created fresh every time; no pool is used.
	/// </summary>
	public static QuantityContainer InitialiseQuantityContainer(GameObject parent, string nameOverride = null)
	{
		// The container becomes a child of the given parent; TroopCardLarge passes its
		// QuantityLocator and keeps the result for reuse.
		return GameObjectExtension.InstantiateChild<QuantityContainer>(parent, Inst.QuantityContainerPrefab, nameOverride);
	}

	public static void ResetTroopCardTransform(ref TroopCard troopCard)
	{
		// Puts the card at the parent's origin, with no rotation and unit scale, after it has been
		// reparented.
		troopCard.transform.localPosition = Vector3.zero;
		troopCard.transform.localRotation = Quaternion.identity;
		troopCard.transform.localScale = Vector3.one;
	}

	#endregion
}
