/*
 * Keeps one reusable pool of room cards per card style, so screens borrow and return cards instead
 * of creating and destroying them. A single persistent instance holds the prefabs and pools and
 * parks inactive cards under its own object. InitialisePools must finish before GetRoomCard or
 * ReturnRoomCard run, because the stacks are null until then. After that, GetRoomCard pops or
 * creates a card, activates it and moves it under the caller's object. ReturnRoomCard resets the
 * card, moves it back and deactivates it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Dalnorex;

public class RoomCardMgr : MonoBehaviour
{
    public RoomCardRoom RoomCardRoomPrefab;
    public RoomCardTeam RoomCardTeamPrefab;
    public RoomCardEffect RoomCardEffectPrefab;
    public RoomCardScroll RoomCardScrollPrefab;

    public QuantityContainer QuantityContainerPrefab;

    protected Stack<RoomCard> RoomCardRoomPool;
    protected Stack<RoomCard> RoomCardTeamPool;
    protected Stack<RoomCard> RoomCardEffectPool;
    protected Stack<RoomCard> RoomCardScrollPool;

    GameObject CardPoolHolder;

    /// <summary>
    /// Each pool is pre-filled with this many cards; when a pool is empty, further cards are
    /// created on demand.
    /// </summary>
    const int INITIAL_ROOM_POOL_SIZE = 1;
    const int INITIAL_TEAM_POOL_SIZE = 1;
    const int INITIAL_EFFECT_POOL_SIZE = 1;

    const int INITIAL_SCROLL_POOL_SIZE = 1;

    const int INITIAL_QUANTITY_CONTAINER_POOL_SIZE = 1;

    /// <summary>
    /// Set by the first instance to wake; every static method goes through it.
    /// </summary>
    public static RoomCardMgr Inst;

    void Awake()
    {
        // A second instance destroys its own object, so the existing pools and prefabs stay the
        // only ones.
        if (Inst != null)
        {
            Destroy(gameObject);
            return;
        }

        Inst = this;
        DontDestroyOnLoad(gameObject);

        CardPoolHolder = Inst.gameObject;
    }

    /// <summary>
    /// Call to initialise the object pools of RoomCards.
    /// This MUST be called at some point.
    /// </summary>
    public static Coroutine InitialisePools()
    {
        return Inst.StartCoroutine(Inst.InitPoolsCoroutine());
    }

    /// <summary>
    /// Builds one style's cards per frame, yielding between styles to spread the instantiation
    /// cost. The cards start inactive inside their pool.
    /// </summary>
    private IEnumerator InitPoolsCoroutine()
    {
        RoomCardRoomPool = new Stack<RoomCard>(INITIAL_ROOM_POOL_SIZE);
        RoomCardTeamPool = new Stack<RoomCard>(INITIAL_TEAM_POOL_SIZE);
        RoomCardEffectPool = new Stack<RoomCard>(INITIAL_EFFECT_POOL_SIZE);
        RoomCardScrollPool = new Stack<RoomCard>(INITIAL_SCROLL_POOL_SIZE);

        for (int i = 0; i < INITIAL_ROOM_POOL_SIZE; i++)
        {
            RoomCardRoom roomCard = CreateNewRoomCard(CardPoolHolder, RoomCard.CardStyles.Room) as RoomCardRoom;
            roomCard.gameObject.SetActive(false);
            RoomCardRoomPool.Push(roomCard);
        }
        yield return null;

        for (int i = 0; i < INITIAL_TEAM_POOL_SIZE; i++)
        {
            RoomCardTeam teamCard = CreateNewRoomCard(CardPoolHolder, RoomCard.CardStyles.Team) as RoomCardTeam;
            teamCard.gameObject.SetActive(false);
            RoomCardTeamPool.Push(teamCard);
        }
        yield return null;

        for (int i = 0; i < INITIAL_EFFECT_POOL_SIZE; i++)
        {
            RoomCardEffect effectCard = CreateNewRoomCard(CardPoolHolder, RoomCard.CardStyles.Effect) as RoomCardEffect;
            effectCard.gameObject.SetActive(false);
            RoomCardEffectPool.Push(effectCard);
        }
        yield return null;

        for (int i = 0; i < INITIAL_SCROLL_POOL_SIZE; i++)
        {
            RoomCardScroll scrollCard = CreateNewRoomCard(CardPoolHolder, RoomCard.CardStyles.Scroll) as RoomCardScroll;
            scrollCard.gameObject.SetActive(false);
            RoomCardScrollPool.Push(scrollCard);
        }
        yield return null;
    }

    /// <summary>
    /// Quantity containers is not a pool yet.
    /// Will create a new quantity card each time its called and return it.
    /// </summary>
    public static QuantityContainer InitialiseQuantityContainer(GameObject parent, string nameOverride = null)
    {
        // Not pooled: each call creates a new container under parent.
        return parent.InstantiateChild(Inst.QuantityContainerPrefab, nameOverride);
    }

    /// <summary>
    /// Retrieves a RoomCard from its correct pool.
    /// </summary>
    /// <param name="cardType">Should determine which pool to pull from.</param>
    /// <param name="nameOverride">If this is not null, overrides the name of the returned object with this.</param>
    /// <param name="resetTransform">Reset to center or leave the transform?</param>
    public static RoomCard GetRoomCard(GameObject parent, RoomCard.CardStyles cardType, string nameOverride = null, bool resetTransform = false)
    {
        // The result is null only for a style with no pool, such as Count. Hunt shares Effect's
        // enum value and so uses the Effect pool.
        RoomCard card = GetRoomCardFromPool(cardType);

        if (card == null)
        {
            return null;
        }

        if (!string.IsNullOrEmpty(nameOverride))
        {
            card.gameObject.name = nameOverride;
        }

        // Assigning parent keeps the world position, so resetTransform is needed to centre the
        // card in its new parent. ParentHasChanged lets the card's widgets react to the new
        // hierarchy.
        card.transform.parent = parent.transform;
        card.ParentHasChanged();

        if (resetTransform)
        {
            ResetRoomCardTransform(ref card);
        }

        return card;
    }

    /// <summary>
    /// The pool is chosen from the card's own CardStyle, so each prefab's CardStyle must match its
    /// type; a style outside the switch is only deactivated. ResetData also drops the card's
    /// profile-change subscription.
    /// </summary>
    public static void ReturnRoomCard(RoomCard roomCard)
    {
        roomCard.transform.parent = Inst.CardPoolHolder.transform;
        roomCard.ResetData();

        switch(roomCard.CardStyle)
        {
            case RoomCard.CardStyles.Room:
                Inst.RoomCardRoomPool.Push(roomCard);
                break;

            case RoomCard.CardStyles.Team:
                Inst.RoomCardTeamPool.Push(roomCard);
                break;

            case RoomCard.CardStyles.Effect:
                Inst.RoomCardEffectPool.Push(roomCard);
                break;

            case RoomCard.CardStyles.Scroll:
                Inst.RoomCardScrollPool.Push(roomCard);
                break;
        }
        
        roomCard.gameObject.SetActive(false);
    }

    private static RoomCard GetRoomCardFromPool(RoomCard.CardStyles cardType)
    {
        switch (cardType)
        {
            case RoomCard.CardStyles.Room:
                return GetRoomCardFromStack(ref Inst.RoomCardRoomPool, cardType);

            case RoomCard.CardStyles.Team:
                return GetRoomCardFromStack(ref Inst.RoomCardTeamPool, cardType);

            case RoomCard.CardStyles.Effect:
                return GetRoomCardFromStack(ref Inst.RoomCardEffectPool, cardType);

            case RoomCard.CardStyles.Scroll:
                return GetRoomCardFromStack(ref Inst.RoomCardScrollPool, cardType);
        }

        return null;
    }

    private static RoomCard GetRoomCardFromStack(ref Stack<RoomCard> cardStack, RoomCard.CardStyles cardType)
    {
        RoomCard newCard;

        // An empty pool creates a fresh card under the holder, and GetRoomCard then reparents it.
        if (cardStack.Count <= 0)
        {
            newCard = CreateNewRoomCard(Inst.CardPoolHolder, cardType);
        }

        else
        {
            newCard = cardStack.Pop();
        }

        // Activation here pairs with the deactivation in ReturnRoomCard and InitPoolsCoroutine.
        newCard.gameObject.SetActive(true);
        return newCard;
    }

    private static RoomCard CreateNewRoomCard(GameObject parent, RoomCard.CardStyles cardType, string nameOverride = null)
    {
        switch (cardType)
        {
            case RoomCard.CardStyles.Room:
                return parent.InstantiateChild(Inst.RoomCardRoomPrefab, nameOverride);

            case RoomCard.CardStyles.Team:
                return parent.InstantiateChild(Inst.RoomCardTeamPrefab, nameOverride);

            case RoomCard.CardStyles.Effect:
                return parent.InstantiateChild(Inst.RoomCardEffectPrefab, nameOverride);

            case RoomCard.CardStyles.Scroll:
                return parent.InstantiateChild(Inst.RoomCardScrollPrefab, nameOverride);
        }

        return null;
    }

    /// <summary>
    /// Returns the prefab's own object, not a pooled instance.
    /// </summary>
    public static GameObject GetRoomCardPrefab(RoomCard.CardStyles cardType)
    {
        switch (cardType)
        {
            case RoomCard.CardStyles.Room: return Inst.RoomCardRoomPrefab.gameObject;
            case RoomCard.CardStyles.Team: return Inst.RoomCardTeamPrefab.gameObject;
            case RoomCard.CardStyles.Effect: return Inst.RoomCardEffectPrefab.gameObject;
            case RoomCard.CardStyles.Scroll: return Inst.RoomCardScrollPrefab.gameObject;
        }

        return null;
    }

	/// <summary>
	/// Zeroes local position and rotation and sets unit scale relative to the card's current
	/// parent.
	/// </summary>
	public static void ResetRoomCardTransform(ref RoomCard roomCard)
	{
		roomCard.transform.localPosition = Vector3.zero;
		roomCard.transform.localRotation = Quaternion.identity;
		roomCard.transform.localScale = Vector3.one;
	}
}
