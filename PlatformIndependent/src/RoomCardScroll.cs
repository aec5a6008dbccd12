/*
 * Shows a scroll card for a room in a delve, with content filled in only for the Tower of Doom
 * live event. InitData records the delve and room ids, which SetCardTexture and SetText use to
 * look up the delve progress and the live event data. Both methods apply the same test: the room
 * is the delve's end room, the event data exists, and its battle index plus one does not exceed
 * the ultimate doom floor. When the test holds, the card shows a forge scroll in the event's color
 * with a boss effect; otherwise it shows a random live event scroll.
 */
using UnityEngine;
using System;

public class RoomCardScroll : RoomCard
{

	public UILabel EffectDescription;
    public UILabel ScrollTitle;
	public UITexture ScrollImage;
    public GameObject RandomScrollMark;

    private int DelveId;
	private int DelveRoomId;

    public override void RefreshData()
	{
		base.RefreshData();
	}

	public override void Init(GWMenuElement parent)
	{
		base.Init(parent);
	}

	public Coroutine InitData(RoomDataProgress roomProgress, int delveId, int delveRoomId, bool showQuantity = false, GWUserData linkedUserData = null, SimpleReward[] extraRoomRewards = null, LiveEventsData.EventType liveEventType = LiveEventsData.EventType.Count)
	{
        // The ids are stored before the call goes on to the base InitData with the remaining
        // arguments.
        DelveId = delveId;
		DelveRoomId = delveRoomId;
		return InitData(roomProgress, showQuantity, linkedUserData, extraRoomRewards, liveEventType);
	}

	protected override Coroutine SetCardTexture()
	{
        DelveDataProgress delveProgress = GWGameState.Inst.GetDelveDataProgress(this.DelveId);

        switch (LiveEventType)
		{
            case LiveEventsData.EventType.TowerOfDoom:
            {
                    Coroutine retValue = null;

                    bool currentRoomEnd = (delveProgress != null) && (delveProgress.EndRoomIndex == DelveRoomId);
                    LiveEventsData liveEventData = currentRoomEnd ? GWGameState.Inst.GetLiveEventDataFromId(DelveId) : null;

                    // For example, with an ultimate doom floor of 50, a battle index of 49 gives
                    // 50 and passes, while 50 gives 51 and falls to the random scroll.
                    if (currentRoomEnd && liveEventData != null && (liveEventData.CurrentBattleIndex + 1 <= GWGameState.Inst.Features.TowerOfDoomUltimateDoomFloor))
                    {
                        ScrollImage.color = Color.white;

                        // The forge scroll texture is chosen by the event color and drawn
                        // untinted, and the random mark is hidden.
                        retValue = IconTextureHelper.SetTextureFromType(RewardType.ForgeScroll, liveEventData.Color, ScrollImage);

                        RandomScrollMark.SetActive(false);
                    }
                    else
                    {
                        // Otherwise a generic live event scroll is tinted black and marked as
                        // random.
                        ScrollImage.color = Color.black;

                        retValue = IconTextureHelper.SetTextureFromType(RewardType.LiveEventScroll, 0, ScrollImage);

                        RandomScrollMark.SetActive(true);
                    }

                    return retValue;
            }
		}

		// Other event types set no texture and return null.
		return null;
	}

	protected override void SetText()
	{
        DelveDataProgress delveProgress = GWGameState.Inst.GetDelveDataProgress(DelveId);

        string effectDescription = "-";

        switch (LiveEventType)
        {
            case LiveEventsData.EventType.TowerOfDoom:
                {
                    bool currentRoomEnd = (delveProgress != null) && (delveProgress.EndRoomIndex == DelveRoomId);
                    LiveEventsData liveEventData = currentRoomEnd ? GWGameState.Inst.GetLiveEventDataFromId(DelveId) : null;

                    if (currentRoomEnd && liveEventData != null && (liveEventData.CurrentBattleIndex + 1 <= GWGameState.Inst.Features.TowerOfDoomUltimateDoomFloor))
                    {
                        string scrollAffinity = RewardTypeHelperFunctions.GetTextFromType(RewardType.ForgeScroll, 1, liveEventData.Color);
                        this.ScrollTitle.TextId(scrollAffinity);

                        Weapon bossWeapon = GWGameState.Inst.WorldData.GetWeapon(liveEventData.EventWeaponId);
                        // When the boss weapon is missing, the boss name is left empty.
                        string bossName = bossWeapon != null ? bossWeapon.LocalizedName : string.Empty;

                        effectDescription = LocalizationMgr.GetText("[TOWEROFDOOM_BOSS_ROOM_EFFECT_TEXT]", scrollAffinity, bossName);
                    }
                    else
                    {
                        this.ScrollTitle.text = RewardTypeHelperFunctions.GetTextFromType(RewardType.LiveEventScroll, 1);
                        effectDescription = string.Format("[TOWEROFDOOM_ROOM_EFFECT_TEXT]");
                    }
                }
                break;
            default:
                break;
        }

        // For event types other than Tower of Doom, the effect shows "-" and the title is left
        // unchanged.
        EffectDescription.TextId(effectDescription);
	}
}
