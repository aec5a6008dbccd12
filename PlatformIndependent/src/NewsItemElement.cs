/*
 * Fills a community news card from NewsData and handles its button press. The init coroutine runs
 * the base setup, then chooses the display parts by NewsItemType: a shield icon for kingdom, Delve
 * and live-event items, countdown timers for weekly, sale and live-event items, and a bonus prefab
 * for most types. GetEventTypeFromNewsItemType maps live-event news types to
 * LiveEventsData.EventType, and that value drives the background, the start or end countdown and
 * the menu opened on press. Button actions run as coroutines or end-of-frame actions on the global
 * game state, so they do not depend on this element staying alive once the news menu closes.
 */
using System.Collections;
using UnityEngine;

public class NewsItemElement : BaseCommunityItemElement
{
    public NewsItemType Type;
    public UILabel SubTitle;


    public UITexture TroopRight;

    public UITexture KingdomIcon;

    public GameObject ResourceHolder;

    public NewsEventsBonusDisplay TeamBonusEventPrefab;

    public enum NewsItemType
    {
        WeeklyEvent,
        KingdomRelease,
        TroopRelease,
        PatchEvent,
        GloryEvent,
        GoldEvent,
        SaleEvent,
        SoulsEvent,
        RuneEvent,
        XPEvent,
        BlankEvent,
        GuildWar,
        Invasion,
        RaidBoss,
        Vault,
        Bounty,
        PetRescue,
        HeroClass,
        Delve,
        TowerOfDoom,
        Hijack,
        Count
    }

    /// <summary>
    /// Kept after init so ButtonFunction can read KingdomId, LeftTroopId and URL; it is null when
    /// init got data that is not NewsData.
    /// </summary>
    private NewsData thisNewsData;
    
    protected override IEnumerator InitBaseCoroutine(BaseCommunityData baseData, bool loadComplete = true)
    {
        // HasLoaded stays false until every branch below has finished, so callers that poll it see
        // the card as loading while textures load.
        HasLoaded = false;
        thisNewsData = baseData as NewsData;
        // Null or non-NewsData input becomes BlankEvent, which matches no case in the type switch
        // below.
        Type = (NewsItemType)(thisNewsData is NewsData ? thisNewsData.NewsType : NewsItemType.BlankEvent);
        yield return StartCoroutine(base.InitBaseCoroutine(baseData, HasLoaded));

        // Once the base setup is done, missing NewsData ends the coroutine here and leaves
        // HasLoaded false.
        if (thisNewsData == null) yield break;
                
        // A missing RightTroopId becomes -1 and fails the minimum check. IsRightTroopAvailable
        // returns false for every type, so this branch is not entered for any type.
        if (thisNewsData.RightTroopId.GetValueOrDefault(-1) >= GWDataConstants.TroopData.MIN_TROOP_NUMBER && IsRightTroopAvailable())
        {
            GWTroopData rightTroopData = GWTroopDataMgr.Inst.GetTroopData((int)thisNewsData.RightTroopId);
            yield return TroopRight.SetTextureName(HelperFunctions.GetTroopTextureFilePath(rightTroopData.FileBase), false);
        }

        SetButtonLabel(thisNewsData.ButtonTextLocalised);

        SubTitle.TextId(thisNewsData.SubTitleTextLocalised);

        Message.TextId(thisNewsData.MessageTextLocalised);

        // At this point only kingdom and Delve items show the icon; the live-event cases below
        // switch it on again for their own icon.
        EnableKingdomAvailableData(Type == NewsItemType.KingdomRelease || Type == NewsItemType.Delve);
        EnableAdditionalEventData();

        bool enableEventTimerDisplay = false;

        // Delve takes the kingdom path here, not the live-event path, although SetBackgroundImage
        // and ButtonFunction treat it as a live event. HeroClass has no case here, so it gets no
        // timer.
        switch (Type)
        {
            case NewsItemType.KingdomRelease:
            case NewsItemType.Delve:
                yield return StartCoroutine(InitKingdomAvailableSpecificCode(thisNewsData));
                break;
            case NewsItemType.WeeklyEvent:
                enableEventTimerDisplay = true;
                yield return StartCoroutine(InitEventSpecificCode(thisNewsData));
                break;
            case NewsItemType.SaleEvent:
                enableEventTimerDisplay = true;
                yield return StartCoroutine(InitSaleSpecificCode(thisNewsData));
                break;
            case NewsItemType.GuildWar:
            case NewsItemType.Invasion:
            case NewsItemType.RaidBoss:
            case NewsItemType.Vault:
            case NewsItemType.Bounty:
            case NewsItemType.PetRescue:
            case NewsItemType.TowerOfDoom:
            case NewsItemType.Hijack:
                EnableKingdomAvailableData(true);
                enableEventTimerDisplay = true;
                // This runs on the global game state rather than on this element; the yield waits
                // until the event's shield icon has loaded.
                yield return InitLiveEventSpecificCode(GetEventTypeFromNewsItemType(Type));
                break;
        }

        // Applied after the switch, so types without a case in it, such as PatchEvent or
        // HeroClass, hide the expiry label.
        EnableEventData(enableEventTimerDisplay);

        HasLoaded = true;
    }

    /// <summary>
    /// Live-event types use their event's backdrop. Other types map to Count and fall back to the
    /// base background.
    /// </summary>
    protected override Coroutine SetBackgroundImage()
    {
        var liveEventType = GetEventTypeFromNewsItemType(Type);
        if (liveEventType != LiveEventsData.EventType.Count)
        {
            string backgroundImageName = SetKingdomBackdrop.GetLiveEventsBackgroundName(liveEventType);
            return HelperFunctions.SetTextureAndCalculateUVs(
                KingdomBackground,
                HelperFunctions.GetBackgroundTextureFilePath(backgroundImageName),
                backgroundImageName);
        }

        return base.SetBackgroundImage();
    }

    private IEnumerator InitKingdomAvailableSpecificCode(NewsData newsData)
    {
        // Loads the shield of the inherited kingdomData and fits it into the widget once it has
        // loaded; the newsData argument is not read.
        yield return KingdomIcon.SetTextureName(HelperFunctions.GetKingdomShieldTextureFilePath(kingdomData), kingdomData.FileBase, false, true,
            Rect.zero,
            () => { KingdomIcon.FitInWidget(HelperFunctions.GetKingdomShieldTextureFilePath(kingdomData), kingdomData.FileBase); });
    }

    private IEnumerator InitEventSpecificCode(NewsData newsData)
    {
        // The countdown coroutine is started but not awaited, so init continues at once while the
        // label keeps updating.
        StartCoroutine(UpdateTimeRemainingFull(newsData.EndDateTime, "[EVENT_ENDS_IN]", "[EVENT_HAS_ENDED]"));
        yield break;
    }

    private IEnumerator InitSaleSpecificCode(NewsData newsData)
    {
        StartCoroutine(UpdateTimeRemainingSale(newsData.EndDateTime));
        yield break;
    }
    
    protected Coroutine InitLiveEventSpecificCode(LiveEventsData.EventType eventType)
    {
        // Started on GWGameState so the coroutine is not stopped if this element is disabled or
        // destroyed.
        return GWGameState.Inst.StartCoroutine(InitLiveEventSpecificCodeAsync(eventType));
    }

    protected IEnumerator InitLiveEventSpecificCodeAsync(LiveEventsData.EventType eventType)
    {
        LiveEventsStartEndTime liveEventsStartEndTime = GWGameState.Inst.GetLiveEventStartEndTime(eventType);

        long liveEventStartTime = 0;
        long liveEventEndTime = 0;

        long currentServerTime = GWGameState.Inst.CurrentServerTime;

        // With no schedule, both times stay 0, so hasStarted is false and the target is not in the
        // future, which gives the "?" label below.
        if (liveEventsStartEndTime != null)
        {
            liveEventStartTime = liveEventsStartEndTime.StartDateMilliseconds;
            liveEventEndTime = liveEventsStartEndTime.EndDateMilliseconds;
        }

        // An event counts as started only when the time is strictly between its start and end.
        // With start 1000 and end 5000: at now 3000 it counts down to 5000 with the ENDS labels;
        // at now 500 it counts down to 1000 with the STARTS labels; at now 6000 it targets 1000,
        // which is already past, so the fallback label is used.
        bool hasStarted = currentServerTime > liveEventStartTime && currentServerTime < liveEventEndTime;
        var targetTime = hasStarted ? liveEventEndTime : liveEventStartTime;

        string eventTypeString = eventType.SafeToString().ToUpperInvariant();
        string startedString = hasStarted ? "ENDS" : "STARTS";
        // Label ids join the upper-cased event type text with ENDS or STARTS, in a days form and
        // an hours form.
        string startLabelDays = $"[{eventTypeString}_{startedString}_IN_DAYS]";
        string startLabelHours = $"[{eventTypeString}_{startedString}_IN_HOURS]";
        
        bool validTargetTime = targetTime > currentServerTime;
        if (validTargetTime)
        {
            var targetTimeDateTime = TimeUtil.EpochToDateTime(targetTime);
            GWGameState.Inst.StartCoroutine(HelperFunctions.SetStartsInLabel(EventExpires, targetTimeDateTime, startLabelDays, startLabelHours, null, null));
        }
        else
        {
            // When no future target exists, the days label gets "?" for each of its three
            // arguments.
            EventExpires.TextId(startLabelDays, "?","?", "?");
        }

        // The icon uses the generic shield file, with the event's background name as its file
        // base.
        string fileName = HelperFunctions.GetShieldTextureFilePath(true);

        string fileBase = SetKingdomBackdrop.GetLiveEventsBackgroundName(eventType);

        yield return KingdomIcon.SetTextureName(fileName, fileBase, false, true,
            Rect.zero,
            () => { KingdomIcon.FitInWidget(fileName, fileBase); });
    }

    private void EnableKingdomAvailableData(bool enabled)
    {
        KingdomIcon.gameObject.SetActive(enabled);
    }

    private void EnableEventData(bool enabled)
    {
        EventExpires.gameObject.SetActive(enabled);
    }

    private void EnableAdditionalEventData()
    {
        // Weekly events and troop or kingdom releases get no bonus display. Every other type,
        // BlankEvent included, instantiates one under ResourceHolder.
        if (Type == NewsItemType.WeeklyEvent || Type == NewsItemType.TroopRelease || Type == NewsItemType.KingdomRelease) return;

        var teamEventAdvert = ResourceHolder.InstantiateChild(TeamBonusEventPrefab);
        teamEventAdvert.Init(Type);
    }

    private void LaunchKeysMenuFromTroop()
    {
        // Defaults to gem keys. Only an Epic left troop switches to event keys, and missing news
        // or troop data keeps the default.
        RewardKeyType keyTab = RewardKeyType.GemKeys;
        if (thisNewsData != null)
        {
            GWTroopData tData = GWTroopDataMgr.Inst.GetTroopData(thisNewsData.LeftTroopId);
            if (tData != null)
            {
                TroopRarity rarity = (TroopRarity)tData.GetRarityIndex();
                switch (rarity)
                {
                    case TroopRarity.Epic:
                        {
                            keyTab = RewardKeyType.EventKeys;
                            break;
                        }
                    case TroopRarity.Rare:
                        {
                            keyTab = RewardKeyType.GemKeys;
                            break;
                        }
                    case TroopRarity.Legendary:
                        {
                            keyTab = RewardKeyType.GemKeys;
                            break;
                        }
                }
            }
        }

        LaunchKeysMenu(keyTab);
    }

    public override void ButtonFunction()
    {
        // Every branch closes the news menu except the URL branch when it actually opens a link.
        var closeMenu = true;

        switch (Type)
        {
            case NewsItemType.WeeklyEvent:
                LaunchStore(GWShopData.Tabs.Rewards);
                break;
            case NewsItemType.KingdomRelease:
                MoveMapToKingdomId(thisNewsData.KingdomId);
                break;
            case NewsItemType.TroopRelease:
                LaunchKeysMenuFromTroop();
                break;
            case NewsItemType.SaleEvent:
                LaunchStore(GWShopData.Tabs.Gems);
                break;
            // HeroClass maps to the Class event type here. Hijack has no case and falls through to
            // the URL branch.
            case NewsItemType.GuildWar:
            case NewsItemType.Invasion:
            case NewsItemType.RaidBoss:
            case NewsItemType.Vault:
            case NewsItemType.Bounty:
            case NewsItemType.PetRescue:
            case NewsItemType.HeroClass:
            case NewsItemType.Delve:
            case NewsItemType.TowerOfDoom:
                LaunchLiveEventsMenu(GetEventTypeFromNewsItemType(Type));
                break;
            default:
                var url = thisNewsData.URL;
                if(!string.IsNullOrEmpty(url))
                {
                    // A URL that contains neither scheme, such as a bare host name, gets the plain
                    // http scheme in front before it is opened.
                    if(url.Contains("http://") == false && url.Contains("https://") == false) url = "http://" + url;
                    WebBrowser.OpenURL(url);
                        
                    closeMenu = false;
                }
                break;
        }

        if (closeMenu)
        {
            // Closes the news menu in this frame. The launch coroutines above wait for the end of
            // the frame, so the new menu opens after the close.
            ParentMenu.OnBackButtonEvent(new ControllerEvent());
        }
    }

    private bool IsRightTroopAvailable()
    {
        // Every type, listed or not, returns false.
        switch (Type)
        {
            case NewsItemType.PatchEvent:
            case NewsItemType.GloryEvent:
            case NewsItemType.GoldEvent:
            case NewsItemType.SaleEvent:
            case NewsItemType.SoulsEvent:
            case NewsItemType.RuneEvent:
            case NewsItemType.XPEvent:
            default:
                return false;
        }
    }

    private Coroutine LaunchStore(GWShopData.Tabs desiredTab)
    {
        return GWGameState.Inst.StartCoroutine(LaunchStoreCoroutine(desiredTab));
    }

    private IEnumerator LaunchStoreCoroutine(GWShopData.Tabs storeTab)
    {
        // Waits for the end of the frame so the news menu has closed before the store opens.
        yield return HelperFunctions.waitForEndOfFrame;
        //Launch the menu
        if (GWShopDataMgr.Inst.ShopDatas == null)
        {
            // With no shop data, the player gets an error dialog instead of the store.
            MessageDialog.ShowMessage("[ERROR]", "[SHOP_UNAVAILABLE]", "[OK]");
        }
        else
        {
            GWMenuSuperSystem.Inst.LaunchStore(storeTab);
        }
    }

    private Coroutine MoveMapToKingdomId(int kingdomId)
    {
        return GWGameState.Inst.StartCoroutine(MoveMapToKingdomIdCoroutine(kingdomId));
    }

    private IEnumerator MoveMapToKingdomIdCoroutine(int kingdomId)
    {
        yield return HelperFunctions.waitForEndOfFrame;
        GWMenuSuperSystem.Inst.WorldMap.MoveMapToKingdomID(kingdomId);
    }

    private Coroutine LaunchKeysMenu(RewardKeyType keyTab)
    {
        return GWGameState.Inst.StartCoroutine(LaunchKeysMenuCoroutine(keyTab));
    }

    private IEnumerator LaunchKeysMenuCoroutine(RewardKeyType keyTab)
    {
        yield return HelperFunctions.waitForEndOfFrame;
        GWMenuSuperSystem.Inst.LaunchChestMenu(keyTab);
    }

    public void LaunchLiveEventsMenu(LiveEventsData.EventType eventType)
    {
        // Deferred to end of frame so the news menu closes first. A null eventStartEndTime counts
        // as not active, as in InitLiveEventSpecificCodeAsync.
        HelperFunctions.DoActionAtEndOfFrame(() =>
        {
            LiveEventsStartEndTime eventStartEndTime = GWGameState.Inst.GetLiveEventStartEndTime(eventType);
            bool currentlyActive = eventStartEndTime != null && eventStartEndTime.IsEventActive();

            if (currentlyActive)
            {
                // When the event is active, each type opens its own menu. Vault opens the minigame
                // choice menu whether or not it is active.
                switch (eventType)
                {
                    case LiveEventsData.EventType.Bounty:
                        GWMenuSuperSystem.Inst.LaunchBountyMenu();
                        break;
                    case LiveEventsData.EventType.GuildWars:
                        GWMenuSuperSystem.Inst.LaunchGuildWarsMenu(true);
                        break;
                    case LiveEventsData.EventType.Invasion:
                        GWMenuSuperSystem.Inst.LaunchInvasionMenu(false);
                        break;
                    case LiveEventsData.EventType.RaidBoss:
                        GWMenuSuperSystem.Inst.LaunchRaidMenu(false);
                        break;
                    case LiveEventsData.EventType.PetRescue:
                        GWMenuSuperSystem.Inst.LaunchPetRescueMenu();
                        break;
                    case LiveEventsData.EventType.Class:
                        GWMenuSuperSystem.Inst.LaunchClassEventMenu();
                        break;
                    case LiveEventsData.EventType.Vault:
                        GWMenuSuperSystem.Inst.LaunchChoiceMenu(BaseChoiceMenu.MenuType.Minigames);
                        break;
                    case LiveEventsData.EventType.Delve:
                        GWMenuSuperSystem.Inst.LaunchDelveEventMenu();
                        break;
                    case LiveEventsData.EventType.TowerOfDoom:
                        GWMenuSuperSystem.Inst.LaunchTowerOfDoomMenu();
                        break;
                    case LiveEventsData.EventType.Hijack:
                        GWMenuSuperSystem.Inst.LaunchHijackEventTargetMenu();
                        break;
                }
            }
            else
            {
                // When inactive, GuildWars, RaidBoss, Invasion and TowerOfDoom open the guild
                // popup, and the other listed types open the minigame choice menu. Hijack and
                // Count open nothing.
                switch (eventType)
                {
                    case LiveEventsData.EventType.GuildWars:
                    case LiveEventsData.EventType.RaidBoss:
                    case LiveEventsData.EventType.Invasion:
                    case LiveEventsData.EventType.TowerOfDoom:
                        GWMenuSuperSystem.Inst.LaunchGuildPopupMenu();
                        break;
                    case LiveEventsData.EventType.Vault:
                    case LiveEventsData.EventType.Bounty:
                    case LiveEventsData.EventType.PetRescue:
                    case LiveEventsData.EventType.Class:
                    case LiveEventsData.EventType.Delve:
                        GWMenuSuperSystem.Inst.LaunchChoiceMenu(BaseChoiceMenu.MenuType.Minigames);
                        break;
                }
            }
        });
    }

    public static LiveEventsData.EventType GetEventTypeFromNewsItemType(NewsItemType type)
    {
        // Count is the value for news types with no live event; SetBackgroundImage checks for it,
        // and LaunchLiveEventsMenu opens nothing for it.
        return type switch
        {
            NewsItemType.Bounty => LiveEventsData.EventType.Bounty,
            NewsItemType.GuildWar => LiveEventsData.EventType.GuildWars,
            NewsItemType.Invasion => LiveEventsData.EventType.Invasion,
            NewsItemType.RaidBoss => LiveEventsData.EventType.RaidBoss,
            NewsItemType.Vault => LiveEventsData.EventType.Vault,
            NewsItemType.PetRescue => LiveEventsData.EventType.PetRescue,
            NewsItemType.HeroClass => LiveEventsData.EventType.Class,
            NewsItemType.Delve => LiveEventsData.EventType.Delve,
            NewsItemType.TowerOfDoom => LiveEventsData.EventType.TowerOfDoom,
            NewsItemType.Hijack => LiveEventsData.EventType.Hijack,
            _ => LiveEventsData.EventType.Count
        };
    }
}
