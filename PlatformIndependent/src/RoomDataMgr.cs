/*
 * Holds the room array and finds rooms by id. It first tries the position implied by the id and
 * falls back to a linear scan. InitData copies release dates for unreleased rooms from the economy
 * model onto the matching RoomData, then fills in each room's localized name. Rooms must be set
 * before InitData runs.
 */
using UnityEngine;

public class RoomDataMgr : MonoBehaviour
{
    public static RoomDataMgr Inst
		{
			get
			{
				return GWGameState.Inst.RoomDataMgr;
			}
		}

    RoomData[] _Rooms;

    public RoomData[] Rooms
    {
        get
        {
            return _Rooms;
        }

        set
        {
            _Rooms = value;
        }
    }

    /// <summary>
    /// Assumes linear sorted by Id in Rooms array for performance (best-case O(1))...
    /// </summary>
    /// <param name="roomId"></param>
    /// <returns></returns>
    public RoomData GetRoomData(int roomId)
    {
        if (_Rooms == null)
        {
            return null;
        }

        // For example, id 16003 is tried at index 3. Ids below 16000 return null without a scan,
        // even if a room with that id is in the array.
        int room_idx = roomId - RoomData.START_ROOM_ID_INDEX;

        if (room_idx < 0)
        {
            return null;
        }

        // The length check guards the index. A mismatch, from gaps or an unsorted array, falls
        // through to the full scan.
        if (room_idx < _Rooms.Length && _Rooms[room_idx].Id == roomId)
        {
            return _Rooms[room_idx];
        }

        for (int i = 0; i < _Rooms.Length; i++)
        {
            if (_Rooms[i].Id == roomId)
            {
                return _Rooms[i];
            }
        }

        return null;
    }

    public void InitData()
    {
        GWEconomyModel.RoomReleaseDate[] releaseDates = GWGameState.Inst.EconomyModel.RoomReleaseDates;
        if (releaseDates == null)
        {
            // When there are no release dates, the method also returns before the localized-name
            // pass.
            return;
        }

        for (int i = 0; i < releaseDates.Length; i++)
        {
            GWEconomyModel.RoomReleaseDate releaseDate = releaseDates[i];
            // Released entries are skipped, so a room keeps its default IsReleased of true unless
            // it is listed as unreleased.
            if (releaseDate.IsReleased)
            {
                continue;
            }

            RoomData roomData = this.GetRoomData(releaseDate.RoomId);
            if (roomData == null)
            {
                continue;
            }

            roomData.ReleaseDate = releaseDate.Date;
            roomData.IsReleased = releaseDate.IsReleased;
        }

        foreach (RoomData roomData in this.Rooms)
        {
            roomData.UpdateLocalizedName();
        }
    }

    public int CountReleasedRooms()
    {
        int count = 0;
        foreach (RoomData petData in Rooms)
        {
            if (petData.IsReleased)
            {
                ++count;
            }
        }
        return count;
    }
}
