/*
 * News entry with localized heading, subtitle, message and button text, a left and an optional
 * right troop id, and a URL. Its NewsTypeString is parsed on first use into NewsItemType and
 * cached, with Count meaning not yet parsed. List rows read the heading as the title, the subtitle
 * as the description and the left troop as the portrait.
 */
using System;
using UnityEngine;

public class NewsData : BaseCommunityData
{
   public string NewsTypeString;
   public int LeftTroopId;
   public int? RightTroopId;
   public string URL;
   public ServerLocalizedString HeadingText;
   public ServerLocalizedString SubTitleText;
   public ServerLocalizedString MessageText;
   public ServerLocalizedString ButtonText;

   public string HeadingTextLocalised { get { return HeadingText.GetLocalisedString( false ); } set { HeadingText.OverrideLocalisedString(value); } }
   public string SubTitleTextLocalised { get { return SubTitleText.GetLocalisedString( false ); } set { SubTitleText.OverrideLocalisedString(value); } }
   public string MessageTextLocalised { get { return MessageText.GetLocalisedString( false ); } set { MessageText.OverrideLocalisedString(value); } }

   public override string ButtonTextLocalised { get { return ButtonText.GetLocalisedString( false ); } set { ButtonText.OverrideLocalisedString(value); } }

   public string EventReferenceName
   {
      // Built from the en_US heading with non-alphanumeric characters stripped, so it stays the
      // same whatever language is shown.
      get{ return HelperFunctions.StripNonAlphanumericCharacters(HeadingText.en_US); }
   }

   NewsItemElement.NewsItemType _NewsType = NewsItemElement.NewsItemType.Count;

   public NewsData()
   {
      HeadingText = new ServerLocalizedString();
      SubTitleText = new ServerLocalizedString();
      MessageText = new ServerLocalizedString();
      ButtonText = new ServerLocalizedString();
   }

   public NewsData(NewsData other)
   {
      StartTime = other.StartTime;
      EndTime = other.EndTime;
      NewsTypeString = other.NewsTypeString;
      Priority = other.Priority;
      EndPriority = other.EndPriority;
      // Reading the source's CurrentPriority computes and caches it from the current server time
      // if needed. The setter stores that value, so the copy keeps a fixed priority rather than
      // interpolating.
      CurrentPriority = other.CurrentPriority;
      KingdomId = other.KingdomId;
      LeftTroopId = other.LeftTroopId;
      RightTroopId = other.RightTroopId;
      URL = other.URL;
      HeadingText = other.HeadingText;
      SubTitleText = other.SubTitleText;
      MessageText = other.MessageText;
      // _NewsType is left unset, so the copy parses NewsTypeString again on first read.
      ButtonText = other.ButtonText;
   }

   public override MenuType GetMenuType()
   {
      return MenuType.NewsItem;
   }

   public override int GetTroop()
   {
      return LeftTroopId;
   }

   public override string GetDescription()
   {
      return SubTitleTextLocalised;
   }

   public override string GetHeading()
   {
      return HeadingTextLocalised;
   }

   public override int GetTypeIndex()
   {
      return (int)NewsType;
   }

   public NewsItemElement.NewsItemType NewsType
   { 
      get
      {
         // A failed parse leaves Count, so each read retries the parse and reports the error
         // again.
         if (_NewsType == NewsItemElement.NewsItemType.Count)
         {
            _NewsType = ConvertStringToNewsType(NewsTypeString);
         }

         return _NewsType;
      } 
      set
      {
         _NewsType = value;
      } 
   }

    NewsItemElement.NewsItemType ConvertStringToNewsType(string text)
    {
        NewsItemElement.NewsItemType result = NewsItemElement.NewsItemType.Count;
        try
        {
            // The parse is case-sensitive, and null or an unknown name throws; the exception is
            // caught and reported, and the result becomes Count.
            result = (NewsItemElement.NewsItemType)Enum.Parse(typeof(NewsItemElement.NewsItemType), text);
        }
        catch (Exception e)
        {
            Port.GoWUtilities.SendError(e);
        }
        return result;
    }
}
