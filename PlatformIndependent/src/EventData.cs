/*
 * Event entry whose EventType string is parsed on first use into the Type enum and cached, with
 * Count meaning not yet parsed. The description comes from localized text or, for the two bonus
 * event kinds, from a localization key built out of the event type and bonus fields. The battle
 * type string decides whether the event applies to PvP battles, explore battles or all battles.
 */
using System;

public class EventData : BaseCommunityData
{
   public class RewardDisplay
   {
      public int Points;
      public string Type;
      public int Amount;
      public string Data;

      /// <summary>
      /// Returns Data as an integer, or 0 when it is null or not a whole number.
      /// </summary>
      public int DataInt
      {
         get
         {
            int result = 0;
            if (int.TryParse(Data, out result))
            {
               return result;
            }
            else
            {
               return 0;
            }
         }
      }

      public bool IsTroopOrWeapon()
      {
         // The comparison is exact and case-sensitive.
         if (Type == "weapon" || Type == "troop")
         {
            return true;
         }
         else
         {
            return false;
         }
      }
   };

   public string EventType;
   public int IconBackdrop;
   public int TroopId;
   public ServerLocalizedString Name;
   public ServerLocalizedString Description;
   public ServerLocalizedString ButtonText;
   public RewardDisplay[] Rewards;
   public RewardDisplay[] Points;

   public string NameLocalised { get { return Name.GetLocalisedString( false ); } set { Name.OverrideLocalisedString(value); } }
   public string DescriptionLocalised { get { return Description.GetLocalisedString( false ); } set { Description.OverrideLocalisedString(value); } }

   public override string ButtonTextLocalised { get { return ButtonText.GetLocalisedString( false ); } set { ButtonText.OverrideLocalisedString(value); } }

   public string BattleType;
   public string Difficulty;
   public string BonusType;
   public int BonusKingdom;
   public int Bonus;
   public string RewardType;
   public int RewardAmount;
   public string TeamType;
   public int TeamTroop;
   public int TeamColor;
   public string TeamTroopType;
   public int TeamKingdom;

   public enum Type
   {
      TroopTypeBonusEvent,
      /// <summary>
      /// This alias has the same value, so both names parse to the same Type and a switch cannot
      /// list both.
      /// </summary>
      TroopBonusEvent = TroopTypeBonusEvent,
      TroopKingdomBonusEvent,
      TeamBonusEvent,
      ProgressEvent,
      Count
   }

   /// <summary>
   /// Count marks the type as unparsed, and it is also what a failed parse yields.
   /// </summary>
   Type _EventType = Type.Count;

   public EventData()
   {
      Name = new ServerLocalizedString();
      Description = new ServerLocalizedString();
      ButtonText = new ServerLocalizedString();
   }

   /// <summary>
   /// Copies only the fields declared in this class. The Rewards and Points arrays are shared with
   /// the source, and the event type is parsed again from EventType on first read.
   /// </summary>
   public EventData(EventData otherEventData)
   {
      EventType = otherEventData.EventType;
      IconBackdrop = otherEventData.IconBackdrop;
      TroopId = otherEventData.TroopId;
      Name = otherEventData.Name;
      Description = otherEventData.Description;
      ButtonText = otherEventData.ButtonText;
      Rewards = otherEventData.Rewards;
      Points = otherEventData.Points;
      BattleType = otherEventData.BattleType;
      Difficulty = otherEventData.Difficulty;
      BonusType = otherEventData.BonusType;
      BonusKingdom = otherEventData.BonusKingdom;
      Bonus = otherEventData.Bonus;
      RewardType = otherEventData.RewardType;
      RewardAmount = otherEventData.RewardAmount;
      TeamType = otherEventData.TeamType;
      TeamTroop = otherEventData.TeamTroop;
      TeamColor = otherEventData.TeamColor;
      TeamTroopType = otherEventData.TeamTroopType;
      TeamKingdom = otherEventData.TeamKingdom;
   }

   public override MenuType GetMenuType()
   {
      return MenuType.EventItem;
   }

   public Type GetEventType
   {
      get
      {
         // Because a failed parse leaves Count, every read of an unparseable EventType retries the
         // parse and reports the error again.
         if(_EventType == Type.Count)
         {
            _EventType = ConvertStringToNewsType(EventType);
         }

         return _EventType;
      }
      set { _EventType = value; }
   }

   public override int GetTroop()
   {
      return TroopId;
   }

   public override string GetHeading()
   {
      return NameLocalised;
   }

   public override int GetTypeIndex()
   {
      return (int)GetEventType;
   }

   public override string GetDescription()
   {
      var messageText = DescriptionLocalised;
      string value = string.Empty;

      // A key is built only when no localized description exists. For example, EventType
      // "TroopKingdomBonusEvent" with BonusKingdom 3001 gives "[TROOPKINGDOMBONUSEVENT_3001]",
      // filled with Bonus as its value. Other types pass the empty text through unchanged.
      if(string.IsNullOrEmpty(messageText))
      {
         switch(GetEventType)
         {
            case Type.TroopTypeBonusEvent:
            {
               // EventType and BonusType must be non-null here, since ToUpper is called on both.
               messageText = "[" + EventType.ToUpper() + "_" + BonusType.ToUpper() + "]";
               value = Bonus.ToString();
               break;
            }
            case Type.TroopKingdomBonusEvent:
            {
               messageText = "[" + EventType.ToUpper() + "_" + BonusKingdom.ToString() + "]";
               value = Bonus.ToString();
               break;
            }
         }
      }

      return LocalizationMgr.GetText(messageText, value);
   }

   Type ConvertStringToNewsType(string text)
   {
      Type result = Type.Count;
      try
      {
         // Enum.Parse is case-sensitive here and throws for null or an unknown name; the exception
         // is caught and reported, and the result becomes Count.
         result = (Type)Enum.Parse(typeof(Type), text);
      }
      catch (Exception e)
      {
         Port.GoWUtilities.SendError(e);
      }
      return result;
   }

   public bool IsAllEvent()
   {
      return BattleType == "all";
   }

   public bool IsPvPEvent()
   {
      // BattleType "all" matches every kind of battle. Otherwise this is a substring test, and a
      // null BattleType throws at Contains.
      return IsAllEvent() || BattleType.Contains("pvp");
   }

   public bool IsExploreEvent()
   {
      return IsAllEvent() || BattleType.Contains("explore");
   }
}
