/*
 * Holds a delve run's progress and its rooms. Init passes the delve level and the linked user data
 * to each room. Each room then takes its saved progress from that user data by id, or creates
 * fresh progress at that level.
 */
using UnityEngine;

public class DelveDataProgress
{
    public int Id;
    public string UniqueId;

    public int Level;
    public Team DelveTeam;

    public float TreasureMultiplier = 0;
    public int ChestLevel = 0;

    public int[] AllyAffixes;
    public string[] AllyTraits;

    public int[] EnemyAffixes;
    public string[] EnemyTraits;

    public int[] AllySkillBonus;
    public int[] EnemySkillBonus;

    public enum ProgressStatus
    {
        Start = 0,
        Preparation = 1,
        Cleared = 1,
        InProgress = 2,
        Complete = 3
    }

    /// <summary>
    /// ProgressStatus values under the names some callers give them.
    /// </summary>
    public static class State
    {
        public const ProgressStatus Progress = ProgressStatus.InProgress;
    }

    public static class DelveStatus
    {
        public const ProgressStatus NotStarted = ProgressStatus.Start;
    }

    public ProgressStatus Status;
    public GWUserData LinkedUserData;

    public int KingdomId;
    public string Name;
    public string FileBase;
    public DelveRoomData[] Rooms;

    public int StartRoomIndex;
    public int CurrentRoomIndex;
    public int EndRoomIndex;

    public bool IgnoreDelveMode = false;

    /// <summary>
    /// True for ids of 4000 and above.
    /// </summary>
    public bool IsLiveEventDelve
    {
        get { return Id > 3999; }
    }

    public void Init()
    {
        InitRooms();
    }

    protected void InitRooms()
    {
        // A null room array or null entries are skipped.
        if ( Rooms == null )
            return;

        for ( int i = 0; i < Rooms.Length; i++ ) {
            DelveRoomData curRoom = Rooms[i];
            if ( curRoom == null )
                continue;

            curRoom.Init( Level, linkedUserData: LinkedUserData );
        }
    }
}

public class DelveRoomData
{
    public int Id;
    public float PosX;
    public float PosY;
    
    //Data
    public enum RoomStatus
    {
        /// <summary>
        /// Uses the values 0, 2 and 3; no member has the value 1.
        /// </summary>
        Locked = 0,
        Unlocked = 2,
        Complete = 3,
    }
    public RoomDataProgress RoomProgress;

    public RoomStatus Status;
    public GWUserData LinkedUserData;

    /// <summary>
    /// overrideId replaces Id only when it is positive. LinkedUserData is overwritten on every
    /// call, including with null. An Id of -1 leaves RoomProgress untouched; otherwise stored
    /// progress is used when found, else a new RoomDataProgress is created with this Id and level.
    /// </summary>
    public void Init(int level, int overrideId = -1, GWUserData linkedUserData = null)
    {
        LinkedUserData = linkedUserData;

        if( overrideId > 0)
            Id = overrideId;

        if(LinkedUserData == null)
            LinkedUserData = linkedUserData;

        if( Id != -1 )
        {
            if(LinkedUserData != null)
				RoomProgress = LinkedUserData.GetRoomProgress( Id );
            if ( RoomProgress == null )
                RoomProgress = new RoomDataProgress( Id, level );
        }
    }
}
