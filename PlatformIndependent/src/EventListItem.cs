/*
 * A draggable list row that shows one news or event entry. Init picks a pet or troop portrait from
 * the entry's troop id and, for events, sets the reward icon by event type. It then starts
 * InitCoroutine, which sets the title and its colour and loads a kingdom or live-event background.
 * HasLoaded becomes true only once that background is set, and the returned coroutine lets the
 * caller wait for it; null is returned when the entry is neither news nor event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Dalnorex.Core;
using Port;

public class EventListItem : GWButtonDraggable
{
   public UITexture KingdomBackground;
   public UILabel Title;
   public UITexture Troop;
   public UITexture RewardIcon;

   BaseCommunityData.MenuType menuType;
   EventData eventData;
   NewsData newsData;

   public bool HasLoaded { get; set; }

   public Coroutine Init(GWMenuElement parentMenu, BaseCommunityData data, UIDragScrollView dragScrollParent)
   {
      base.Init(parentMenu);

      var troopId = data.GetTroop();
      // Pet ids are checked first, so an id at or above START_PET_ID_INDEX never reaches the troop
      // lookup. Ids below MIN_TROOP_NUMBER, or ids with no data, leave the portrait untouched.
      if (troopId >= PetData.START_PET_ID_INDEX)
      {
        var petData = PetDataMgr.Inst.GetPetData(troopId);
        if (petData != null)
        {
          // Fitting waits for the load callback so the widget is sized to a texture that has
          // loaded; a missing texture is replaced by a placeholder.
          Troop.SetTextureName(HelperFunctions.GetPetTextureFilePath(petData.FileBase), petData.FileBase, onTextureLoaded: () =>
          {
            Troop.FitInWidget(HelperFunctions.GetPetTextureFilePath(petData.FileBase), petData.FileBase);
          }, replaceMissingWithPlaceholder: true);
        }
     }
      else if (troopId >= GWDataConstants.TroopData.MIN_TROOP_NUMBER)
      {
        var troopData = GWTroopDataMgr.Inst.GetTroopData(troopId);
        if(troopData != null)
        {
         Troop.SetTextureName(HelperFunctions.GetTroopTextureFilePath(troopData.FileBase), troopData.FileBase, onTextureLoaded: () =>
         {
            Troop.FitInWidget(HelperFunctions.GetTroopTextureFilePath(troopData.FileBase), troopData.FileBase);
         }, replaceMissingWithPlaceholder: true);
        }
      }

      if(data.GetMenuType() == BaseCommunityData.MenuType.NewsItem)
      {
         // The cast follows GetMenuType, so an entry that reports a menu type not matching its
         // class ends up with both fields null.
         newsData = data as NewsData;
         eventData = null;
      }
      else if(data.GetMenuType() == BaseCommunityData.MenuType.EventItem)
      {
         eventData = data as EventData;
         newsData = null;
      }
      else
      {
         newsData = null;
         eventData = null;
      }

      int kingdomId = data.KingdomId;
      string title = data.GetHeading();
      BaseCommunityData.MenuType type = data.GetMenuType();
      // -1 is outside NewsItemType's members; event rows pass it on to InitCoroutine unchanged.
      NewsItemElement.NewsItemType newsType = (NewsItemElement.NewsItemType)(-1);

      if(newsData == null && eventData == null)
      {
         // Returning here skips the drag view and background, although a portrait may already have
         // been set above.
         return null;
      }

      if(newsData != null)
      {
         newsType = newsData.NewsType;
      }
      else if(eventData != null)
      {
         switch(eventData.GetEventType)
         {
               case EventData.Type.TroopTypeBonusEvent:
                  // Icon loads run on GWGameState rather than on this row and are not part of the
                  // coroutine returned below, so HasLoaded does not wait for them.
                  GWGameState.Inst.StartCoroutine(IconTextureHelper.SetWeeklyBonusImage(RewardIcon));
                  break;
               case EventData.Type.TroopKingdomBonusEvent:
                  GWGameState.Inst.StartCoroutine(IconTextureHelper.SetWeeklyBonusImage(RewardIcon));
                  break;
               case EventData.Type.TeamBonusEvent:
                  // Reward types match exact lowercase strings; any other value leaves RewardIcon
                  // unchanged.
                  switch (eventData.RewardType)
                  {
                     case "gold":
                        GWGameState.Inst.StartCoroutine(IconTextureHelper.SetGoldImage(RewardIcon));
                        break;
                     case "souls":
                        GWGameState.Inst.StartCoroutine(IconTextureHelper.SetSoulsImage(RewardIcon));
                        break;
                     case "maps":
                        GWGameState.Inst.StartCoroutine(IconTextureHelper.SetTreasureMapImage(RewardIcon));
                        break;
                     case "xp":
                        GWGameState.Inst.StartCoroutine(IconTextureHelper.SetXPImage(RewardIcon));
                        break;
                     case "glory":
                        GWGameState.Inst.StartCoroutine(IconTextureHelper.SetGloryImage(RewardIcon));
                        break;
                     case "keys":
                        GWGameState.Inst.StartCoroutine(IconTextureHelper.SetKeysImage(RewardIcon, RewardKeyType.GoldKeys));
                        break;
                     case "runes":
                        GWGameState.Inst.StartCoroutine(IconTextureHelper.SetRuneImage(RewardIcon, 0, new IconTextureOptions {Traits_UseImageOfAGroupOfTraitstones = true }));
                        break;
                     default:
                        break;
                  }
                  break;
               case EventData.Type.ProgressEvent:
                  GWGameState.Inst.StartCoroutine(IconTextureHelper.SetEventPointsImage(RewardIcon));
                  break;
               // Count is what an unparseable EventType yields.
               case EventData.Type.Count:
                  Debug.LogError("Event Data Type not found!");
                  break;
               default:
                  Debug.LogError("Event Data Type not found!");
                  break;
         }
      }

      ParentDragScrollView = dragScrollParent;
      // Unity runs a coroutine up to its first yield inside StartCoroutine, so the title, colour
      // and menuType are set before Init returns.
      return GWGameState.Inst.StartCoroutine(InitCoroutine(kingdomId, title, type, newsType));
   }

   IEnumerator InitCoroutine(int kingdomId, string title, BaseCommunityData.MenuType type, NewsItemElement.NewsItemType newsType)
   {
      HasLoaded = false;

      Title.TextId(title);
      Title.color = BaseCommunityData.GetColorForMenuType(type, Title.color);
      menuType = type;

      // An unknown kingdom id falls back to the BrokenSpire kingdom's backdrop.
      KingdomData kingdom = GWGameState.Inst.WorldData.GetKingdom(kingdomId);
      if(kingdom == null)
         kingdom = GWGameState.Inst.WorldData.GetKingdom(KingdomIds.BrokenSpire);

      AssetBundleLink assetBundleLink = new AssetBundleLink();
      assetBundleLink.FileName = HelperFunctions.GetBackgroundTextureFilePath(kingdom.FileBase);
      assetBundleLink.FileBase = kingdom.FileBase;

      // News types that map to a live event swap the kingdom background for that event's
      // background; Count means there is no mapping.
      var liveEventType = NewsItemElement.GetEventTypeFromNewsItemType(newsType);
      if (liveEventType != LiveEventsData.EventType.Count)
      {
         string liveEventBackgroundName = SetKingdomBackdrop.GetLiveEventsBackgroundName(liveEventType);
         assetBundleLink.FileName = HelperFunctions.GetBackgroundTextureFilePath(liveEventBackgroundName);
         assetBundleLink.FileBase = liveEventBackgroundName;
      }
      // Waits until the texture is applied and its UVs are calculated before marking the row as
      // loaded.
      yield return HelperFunctions.SetTextureAndCalculateUVs(KingdomBackground, assetBundleLink.FileName, assetBundleLink.FileBase);

      HasLoaded = true;
   }

   public BaseCommunityData.MenuType GetMenuType()
   {
      // Holds the enum's default first member, NewsItem, if Init returned before starting
      // InitCoroutine.
      return menuType;
   }
}
