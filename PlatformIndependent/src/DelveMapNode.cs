/*
 * A map pin button for one delve room. RefreshRoomData stores the room, scales the delve level by
 * the room's rarity, reinitialises the room progress, picks the pin sprite from the room's status
 * and places the pin over the map texture. OnNodeSelected reports the room index to the callback
 * given there.
 */
using System;
using UnityEngine;

public class DelveMapNode : GWButton
{
    public int DelveRoomIndex;

    private Action<int> OnRoomSelectedAction;

    public DelveRoomData DelveRoomProgress { get; private set; }

    public void RefreshRoomData(DelveRoomData delveRoomProgress, int delveLevel, int roomIndex, UITexture mapTexture, Action<int> onRoomSelectedAction)
    {
        DelveRoomIndex = roomIndex;

        DelveRoomProgress = delveRoomProgress;

        var currentDelveLevel = delveLevel;

        var levelPercentPerRarity = GWGameState.Inst.Features.DelveRoomLevelPercentPerRarity;

        var roomData = RoomDataMgr.Inst.GetRoomData(DelveRoomProgress.Id);

        if (roomData != null)
        {
            // Rarity scaling: delve level 10 with a 1.5 factor gives 15. Mathf.RoundToInt rounds
            // halves to even, so 12.5 gives 12. Without room data the level is left unscaled.
            currentDelveLevel = Mathf.RoundToInt((currentDelveLevel * levelPercentPerRarity[roomData.RarityIndex]));
        }

        DelveRoomProgress.RoomProgress = null;
        DelveRoomProgress.Init(currentDelveLevel, -1, null);

        switch (DelveRoomProgress.Status)
        {
            case DelveRoomData.RoomStatus.Locked:
                // Pin sprites use rarity 0 when the progress holds no room progress.
                Background.spriteName = String.Format("map_pin_{0}_off", DelveRoomProgress.RoomProgress != null ? DelveRoomProgress.RoomProgress.RoomData.RarityIndex.ToString() : "0");
                break;
            case DelveRoomData.RoomStatus.Unlocked:
                Background.spriteName = String.Format("map_pin_{0}", DelveRoomProgress.RoomProgress != null ? DelveRoomProgress.RoomProgress.RoomData.RarityIndex.ToString() : "0");
                break;
            case DelveRoomData.RoomStatus.Complete:
                Background.spriteName = "room_complete";
                break;
        }

        var position = Vector2.zero;

        // PosX and PosY are scaled by the texture's size, so 0.25 on a map 1000 wide puts the pin
        // at x 250.
        position.x = mapTexture.width * DelveRoomProgress.PosX;
        position.y = mapTexture.height * DelveRoomProgress.PosY;

        transform.localPosition = position;

        OnRoomSelectedAction = onRoomSelectedAction;
    }

    public void OnNodeSelected()
    {
        if (OnRoomSelectedAction != null)
        {
            OnRoomSelectedAction(DelveRoomIndex);
        }
    }
}
