/*
 * Shared base for timed community entries that appear in a menu list. Each entry holds a start and
 * end time in seconds, a kingdom id, and a priority that can move from Priority toward EndPriority
 * across that window. Validity is checked against server time. Subclasses supply the menu type,
 * heading, description, troop id, type index and button text that list rows read.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public abstract class BaseCommunityData
{
   public long StartTime;                               //in seconds
   public long EndTime;                                 //in seconds
   public int Priority;
   public int? EndPriority;
   /// <summary>
   /// int.MaxValue marks the priority as not yet computed; any other value, including one set
   /// through CurrentPriority, is returned as is.
   /// </summary>
   public int _currentPriority = int.MaxValue;
   public int KingdomId;

   public int CurrentPriority
   { 
      get 
      { 
         if(_currentPriority >= int.MaxValue)
         {
            long curServerTime = GWGameState.Inst.CurrentServerTime;
            long timespan = EndTimeMilliseconds - StartTimeMilliseconds;
            // This is the fraction of the window that has elapsed, and a zero-length window
            // divides by 1 instead. Mathf.Lerp clamps t to 0..1, so before the start it gives
            // Priority and after the end it gives EndPriority. Example: Priority 10 and
            // EndPriority 20 halfway through give 15; with EndPriority null, both ends are
            // Priority.
            float t = ((float)(curServerTime - StartTimeMilliseconds) / (float)(timespan == 0 ? 1 : timespan));
            float lerpPriority = Mathf.Lerp((float)Priority, (float)(EndPriority.GetValueOrDefault(Priority)), t);
            // The result is cached, so later reads do not follow the clock.
            _currentPriority = Mathf.RoundToInt(lerpPriority);
         }
         
         return _currentPriority;
      }
      set { _currentPriority = value; }
   }

   public long StartTimeMilliseconds{ get { return StartTime * 1000; } }
   public long EndTimeMilliseconds{ get { return EndTime * 1000; } }
   public DateTime EndDateTime { get { return TimeUtil.EpochToDateTime(EndTime * 1000);} }
   public DateTime StartDateTime { get { return TimeUtil.EpochToDateTime(StartTimeMilliseconds);} }

   public bool IsItemValid()
   {
      return IsItemValid(GWGameState.Inst.ServerTime);
   }

   public bool IsItemValid( DateTime checkTime )
   {
      TimeSpan fromStart = StartDateTime - checkTime;
      TimeSpan fromEnd = EndDateTime - checkTime;

      // The entry is valid only strictly inside the window: a check time equal to the start, or at
      // or past the end, returns false.
      if( fromStart.TotalMinutes >= 0 || fromEnd.TotalMinutes <= 0 )
      {
         return false;
      }
      
      return true;
   }

   public abstract MenuType GetMenuType();

   public enum MenuType
   {
      NewsItem,
      EventItem,
      Count
   }

   public abstract string GetHeading();
   public abstract string GetDescription();

   public abstract int GetTroop();

   public abstract int GetTypeIndex();

   public static Color GetColorForMenuType(MenuType type, Color defaultColor)
   {
      switch (type)
      {
         case MenuType.EventItem:
         {
            // Event rows use the sixth rarity colour; every other menu type gets the caller's
            // colour.
            return GWTroopDataMgr.Inst.RarityColors[5];
         }
      }

      return defaultColor;
   }

   public abstract string ButtonTextLocalised {get; set;}
}
