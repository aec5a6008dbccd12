/*
 * Builds analytics events and posts them as JSON to a URL made from API_URL and ENVIRONMENT_KEY.
 * Each event is an envelope of eventName, userID, sessionID, eventTimestamp and eventParams, and
 * eventParams always gets a "platform" entry. SendEvent posts one event at once to the base URL.
 * RegisterEvent queues events and schedules one delayed batch post to "/bulk" through
 * SendQueuedEvents. All state is static: the session and user IDs are filled lazily, the platform
 * string is cached, and each send replaces the shared request, loader and callback fields. Helpers
 * also turn reward data into virtualCurrency objects and summarise selected talents as a string.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Port
{
	public class DeltaDNA
	{
		public delegate void Function();


		/// <summary>
		/// Replaced by every SendEvent or SendQueuedEvents call, so only the latest loader and
		/// request are held here.
		/// </summary>
		private static URLLoader pRequestor;
		private static string API_URL = GoWApplication.DELTADNA_API_URL;
		private static string QA_URL = "https://www.deltadna.net/qa/YOUR_QA_ENVIRONMENT_KEY/";
		private static string ENVIRONMENT_KEY = GoWApplication.DELTADNA_KEY;
		private static string sUrl;
		private static URLRequest pRequest;
		private static string _sSessionId = null;
		private static string _sUserId = null;
		private static string sPlatform = null;
		/// <summary>
		/// Events waiting for the next bulk post. SendQueuedEvents swaps in a fresh list, so events
		/// registered later join the next batch.
		/// </summary>
		private static List<GenericObject> pQueuedEvents = new List<GenericObject>();
		/// <summary>
		/// True while a delayed bulk send is scheduled, so a burst of RegisterEvent calls schedules
		/// only one send.
		/// </summary>
		private static bool bWillSendQueue = false;

		private static Function m_fCallback;

		public static void trace(string message)
		{
			Debug.Log(message);
		}

		/// <summary>
		/// Made lazily as a 20-character random string the first time it is read while empty. Init
		/// always replaces it with a new one.
		/// </summary>
		public static string sSessionId
		{
			get
			{
				if (string.IsNullOrEmpty(_sSessionId))
				{
					_sSessionId = Utilities.GenerateRandomString(20);
				}
				return _sSessionId;
			}
			private set
			{
				_sSessionId = value;
			}
		}

		private static string sUserId
		{
			get
			{
				// Falls back to the logged-in username. An empty result is kept as an empty
				// string, so later reads check the credentials again until a username appears.
				if (string.IsNullOrEmpty(_sUserId) && GWGameState.Inst.UserCredentials != null)
				{
					_sUserId = GWGameState.Inst.UserCredentials.username;
				}

				if (string.IsNullOrEmpty(_sUserId))
				{
					_sUserId = string.Empty;
				}

				return _sUserId;
			}
			set
			{
				_sUserId = value;
			}
		}

		/// <summary>
		/// Sets the user and starts a new session ID. It also fills the platform cache so later
		/// events don't compute it.
		/// </summary>
		public static void Init(string sUID)
		{
			sUserId = sUID;
			sSessionId = Utilities.GenerateRandomString(20);
			GetPlatformString();

		}

		public static string GetPlatformString()
		{
			// Computed once and cached. PS4 adds the config region, Steam becomes "PC_CLIENT", and
			// any other platform uses its enum name in upper case.
			if (string.IsNullOrEmpty(sPlatform))
			{
				if (GoWApplication.PLATFORM == GoWApplication.Platforms.PS4)
				{
					sPlatform = "PS4_" + GoWConfig.Inst.Data.Region;
				}
				else if (GoWApplication.PLATFORM == GoWApplication.Platforms.Steam)
				{
					sPlatform = "PC_CLIENT";
				}
				else
				{
					sPlatform = GoWApplication.PLATFORM.ToString().ToUpper();
				}
			}
			return sPlatform;
		}

		public static string GetTimestamp()
		{
			return GetTimestamp(GWGameState.Inst.CurrentServerTime);
		}

		public static string GetTimestamp(long unixTime)
		{
			DateTime date = TimeUtil.EpochToDateTime(unixTime, true);
			string timeStamp;
			string format = "yyyy-MM-dd hh:mm:ss";
			int ms = date.Millisecond;
			string strMs = ms.ToString();
			// Pads milliseconds to three digits: 7 becomes "007", 45 becomes "045", and 123 stays
			// as it is.
			if (ms < 10)
			{
				strMs = "00" + strMs;
			}
			else if (ms < 100)
			{
				strMs = "0" + strMs;
			}
			// Uses 24-hour HH with literal colons, giving a "yyyy-MM-dd HH:mm:ss.fff"-shaped
			// string.
			timeStamp = date.ToString("yyyy-MM-dd HH':'mm':'ss") + "." + strMs;
			return timeStamp;
		}

		public static void SendEvent(string sEventName, GenericObject pParams = null, Function fCallback = null)
		{
			// Single events go to the base endpoint with a trailing "/"; batches go to "/bulk".
			sUrl = API_URL + ENVIRONMENT_KEY + "/";
			pRequest = new URLRequest(sUrl);
			pRequest.contentType = "application/json";
			pRequest.method = "POST";

			// A caller-supplied pParams is changed in place, because "platform" is written into
			// that same object.
			if (pParams == null)
			{
				pParams = new GenericObject();
			}
			pParams.Set("platform", GetPlatformString());
			GenericObject eventData =
			new GenericObject(
			   "eventName", sEventName,
			   "userID", sUserId,
			   "sessionID", sSessionId,
			   "eventTimestamp", GetTimestamp(),
			   "eventParams", pParams);

			pRequest.data = JSON.stringify(eventData);

			// Overwrites any callback stored by an earlier send that is still in flight.
			m_fCallback = fCallback;
			pRequestor = new URLLoader();
			pRequestor.addEventListener(Event.COMPLETE, EventComplete);
			pRequestor.addEventListener(IOErrorEvent.IO_ERROR, OnError);
			pRequestor.addEventListener(SecurityErrorEvent.SECURITY_ERROR, OnError);
			pRequestor.addEventListener(HTTPStatusEvent.HTTP_RESPONSE_STATUS, OnResponseStatus);
			pRequestor.addEventListener(HTTPStatusEvent.HTTP_STATUS, OnStatus);
			pRequestor.load(pRequest, true);
		}

		public static void RegisterEvent(string sEventName, GenericObject pParams = null)
		{
			if (pParams == null)
			{
				pParams = new GenericObject();
			}
			pParams.Set("platform", GetPlatformString());
			GenericObject eventData =
			new GenericObject(
			   "eventName", sEventName,
			   "userID", sUserId,
			   "sessionID", sSessionId,
			   "eventTimestamp", GetTimestamp(),
			   "eventParams", pParams);

			// The timestamp in the envelope is taken when the event is queued, not when the batch
			// is posted.
			pQueuedEvents.Add(eventData);

			// Only the first registration after a flush schedules the send. Registrations inside
			// the 10-unit delay join the same batch.
			if (!bWillSendQueue)
			{
				HelperFunctions.DoActionAfterDelay(() =>
				{
					SendQueuedEvents();
				}, 10);
				bWillSendQueue = true;
			}
		}

		public static void SendQueuedEvents(Function fCallback = null)
		{
			// Cleared first, so an event registered from now on schedules a new batch instead of
			// being left waiting.
			bWillSendQueue = false;

			sUrl = API_URL + ENVIRONMENT_KEY + "/bulk";
			pRequest = new URLRequest(sUrl);
			pRequest.contentType = "application/json";
			pRequest.method = "POST";

			// The body is {"eventList": [envelope, …]} holding the events queued so far.
			GenericObject pEvent =
			new GenericObject(
			"eventList",
			pQueuedEvents);

			// The list is replaced before serialising. The body object keeps its reference to the
			// old list, and new events go to the fresh one.
			pQueuedEvents = new List<GenericObject>();
			pRequest.data = JSON.stringify(pEvent);

			m_fCallback = fCallback;
			pRequestor = new URLLoader();
			pRequestor.addEventListener(Event.COMPLETE, EventComplete);
			pRequestor.addEventListener(IOErrorEvent.IO_ERROR, OnError);
			pRequestor.addEventListener(SecurityErrorEvent.SECURITY_ERROR, OnError);
			pRequestor.addEventListener(HTTPStatusEvent.HTTP_RESPONSE_STATUS, OnResponseStatus);
			pRequestor.addEventListener(HTTPStatusEvent.HTTP_STATUS, OnStatus);
			pRequestor.load(pRequest, false);
		}

		/// <summary>
		/// Adds only positive amounts. A null lootRewards gives an empty list.
		/// </summary>
		public static List<GenericObject> BuildRewardCurrenciesData(TreasureGameRewards lootRewards)
		{
			var currenciesRewarded = new List<GenericObject>();

			if (lootRewards != null)
			{
				if (lootRewards.Glory > 0)
				{
					currenciesRewarded.DeltaAddVirtualCurrencyGlory(lootRewards.Glory);
				}

				if (lootRewards.EventPoints > 0)
				{
					currenciesRewarded.DeltaAddVirtualCurrencyEventPoints(lootRewards.EventPoints);
				}
			}

			return currenciesRewarded;
		}

		/// <summary>
		/// pReward is read directly, so it must not be null. Positive amounts are added in a fixed
		/// order: XP from Glory, Glory from Tokens, then Gold, Souls, Gems, gold keys, maps, guild
		/// war, event points and trophies.
		/// </summary>
		public static List<GenericObject> BuildRewardCurrenciesData(Reward pReward, RankData rankData = null, LiveEventsData liveEventData = null)
		{
			var currenciesRewarded = new List<GenericObject>();

			if (pReward.Glory > 0)
			{
				// WARNING! With the old version of DNA the GE-XP is registered as "Glory"
				// However currently they are slightly different currencies!
				currenciesRewarded.DeltaAddVirtualCurrencyXP(pReward.Glory);
			}

			// WARNING! In the old DNA the Tokens were registered as "Glory"
			// However currently they are slightly different currencies!
			if (pReward.Tokens > 0)
			{
				currenciesRewarded.DeltaAddVirtualCurrencyGlory(pReward.Tokens);
			}

			if (pReward.Gold > 0)
			{
				currenciesRewarded.DeltaAddVirtualCurrencyGold(pReward.Gold);
			}

			if (pReward.Souls > 0)
			{
				currenciesRewarded.DeltaAddVirtualCurrencySouls(pReward.Souls);
			}

			if (pReward.Gems > 0)
			{
				currenciesRewarded.DeltaAddVirtualCurrencyGems(pReward.Gems);
			}

			if (pReward.Keys > 0)
			{
				// WARNING! Gold Keys!
				currenciesRewarded.DeltaAddVirtualCurrencyKeyType(RewardKeyType.GoldKeys, pReward.Keys);
			}

			if (pReward.TreasureMaps > 0)
			{
				currenciesRewarded.DeltaAddVirtualCurrencyTreasureMaps(pReward.TreasureMaps);
			}

			if (pReward.GuildWarsScore > 0)
			{
				currenciesRewarded.DeltaAddVirtualCurrencyGuildWarsPoints(pReward.GuildWarsScore);
			}

			if (pReward.EventPoints > 0)
			{
				currenciesRewarded.DeltaAddVirtualCurrencyEventPoints(pReward.EventPoints);
			}

			if (pReward.Trophies > 0)
			{
				currenciesRewarded.DeltaAddVirtualCurrencyTrophies(pReward.Trophies);
			}

			// Register the live event damage only when a live event's data is passed to this method
			// and a valid live event score exists
			if (pReward.LiveEventScore > 0 && liveEventData != null)
			{
				switch (liveEventData.Type)
				{
					case LiveEventsData.EventType.Bounty:
						currenciesRewarded.Add(CreateBountyPointsVirtualCurrencyObject(pReward.LiveEventScore));
						break;
					case LiveEventsData.EventType.Invasion:
						currenciesRewarded.Add(CreateInvasionDamageVirtualCurrencyObject(pReward.LiveEventScore));
						break;
					case LiveEventsData.EventType.RaidBoss:
						currenciesRewarded.Add(CreateRaidBossDamageVirtualCurrencyObject(pReward.LiveEventScore));
						break;
					// The Vault event type doesn't award currency directly
					case LiveEventsData.EventType.Vault:
						break;
					default:
						currenciesRewarded.Add(CreateGenericLiveEventVirtualCurrencyObject(liveEventData.Type, pReward.LiveEventScore));
						break;
				}
			}

			// Tested against non-zero rather than positive, so a negative PvP score change is
			// recorded too, unlike the other currencies.
			if (rankData != null && rankData.PvPScoreDifference != 0)
			{
				currenciesRewarded.DeltaAddVirtualCurrencyPvPPoints(rankData.PvPScoreDifference);
			}

			return currenciesRewarded;
		}


		/// <summary>
		/// Each Create…VirtualCurrencyObject helper fixes a currency name and a type category
		/// ("GRIND", "EVENT POINTS", "PREMIUM" or "PREMIUM_GRIND") and passes them to
		/// CreateVirtualCurrencyObject.
		/// </summary>
		public static GenericObject CreateXPVirtualCurrencyObject(int amount)
		{
			return CreateVirtualCurrencyObject("XP", amount, "GRIND");
		}
		public static GenericObject CreateGoldVirtualCurrencyObject(int amount)
		{
			return CreateVirtualCurrencyObject("Gold", amount, "GRIND");
		}
		public static GenericObject CreateGloryVirtualCurrencyObject(int amount)
		{
			return CreateVirtualCurrencyObject("Glory", amount, "GRIND");
		}
		public static GenericObject CreateSoulsVirtualCurrencyObject(int amount)
		{
			return CreateVirtualCurrencyObject("Souls", amount, "GRIND");
		}
		public static GenericObject CreateTreasureMapVirtualCurrencyObject(int amount)
		{
			return CreateVirtualCurrencyObject("TreasureMaps", amount, "GRIND");
		}
		public static GenericObject CreateEventPointsVirtualCurrencyObject(int amount)
		{
			return CreateVirtualCurrencyObject("EventPoints_WeeklyLadder_Snotstones", amount, "EVENT POINTS");
		}
		public static GenericObject CreateGuildWarsPointsVirtualCurrencyObject(int amount)
		{
			return CreateVirtualCurrencyObject("EventPoints_GuildWar_GuildWarPoints", amount, "EVENT POINTS");
		}
		public static GenericObject CreateRaidBossDamageVirtualCurrencyObject(int amount)
		{
			return CreateVirtualCurrencyObject("EventPoints_RaidBoss_PortalDamage", amount, "EVENT POINTS");
		}
		public static GenericObject CreateInvasionDamageVirtualCurrencyObject(int amount)
		{
			return CreateVirtualCurrencyObject("EventPoints_Invasion_CastleDamage", amount, "EVENT POINTS");
		}
		public static GenericObject CreateBountyPointsVirtualCurrencyObject(int amount)
		{
			return CreateVirtualCurrencyObject("EventPoints_Bounty_BountyPoints", amount, "EVENT POINTS");
		}
		public static GenericObject CreateGenericLiveEventVirtualCurrencyObject(LiveEventsData.EventType liveEventType, int amount)
		{
			return CreateVirtualCurrencyObject($"EventPoints_{liveEventType.SafeToString()}_Score", amount, "EVENT POINTS");
		}
		public static GenericObject CreatePvPPointsVirtualCurrencyObject(int amount)
		{
			return CreateVirtualCurrencyObject("PvPPoints", amount, "GRIND");
		}
		public static GenericObject CreateTrophiesVirtualCurrencyObject(int amount)
		{
			return CreateVirtualCurrencyObject("Trophies", amount, "GRIND");
		}
		public static GenericObject CreateGemsVirtualCurrencyObject(int amount)
		{
			return CreateVirtualCurrencyObject("Gems", amount, "PREMIUM");
		}
		public static GenericObject CreateKeyTypeVirtualCurrencyObject(RewardKeyType keyType, int amount)
		{
			// The enum member name is the currency name, so RewardKeyType.GoldKeys gives
			// "GoldKeys".
			return CreateVirtualCurrencyObject(keyType.ToString(), amount, "PREMIUM_GRIND");
		}
		/// <summary>
		/// Builds {"virtualCurrency": {"virtualCurrencyName", "virtualCurrencyAmount",
		/// "virtualCurrencyType"}}.
		/// </summary>
		public static GenericObject CreateVirtualCurrencyObject(string name, int amount, string type)
		{
			return new GenericObject("virtualCurrency",
				new GenericObject(
					"virtualCurrencyName", name,
					"virtualCurrencyAmount", amount,
					"virtualCurrencyType", type));
		}
		/// <summary>
		/// Same nested shape as the currency object, under an "item" key with item-prefixed fields.
		/// </summary>
		public static GenericObject CreateProductItemObject(string name, int amount, string type)
		{
			return new GenericObject("item",
				new GenericObject(
					"itemName", name,
					"itemAmount", amount,
					"itemType", type));
		}

		public static void ValidateEvent(string sEventName, GenericObject pParams, Function fCallback = null)
		{
		}

		#region Internal

		private static void EventComplete(Event evt)
		{
		}

		private static void OnError(Event error)
		{
			// Logs the "text" entry of the error event.
			trace("An error occured, probably lost connection: " + error.Get("text"));
		}

		private static void OnResponseStatus(Event evt)
		{
		}

		private static void OnStatus(Event evt)
		{
		}

		public static string GetTalentsSelectedString(GWUserData userData, string sClassCode = null)
		{
			// Default for when the class has no progress: seven numbered slots, all NONE.
			string sResult = "1NONE_2NONE_3NONE_4NONE_5NONE_6NONE_7NONE_";
			if (string.IsNullOrEmpty(sClassCode))
			{
				// With no class code given, the user's most recent class is used.
				sClassCode = userData.RecentClass;
			}

			HeroClassProgress prog = userData.GetClassProgress(sClassCode);
			if (prog != null)
			{
				sResult = string.Empty;
				HeroClassData data = GWGameState.Inst.WorldData.GetHeroClass(sClassCode);
				int index = -1;
				string sTalent = "NONE";
				for (int i = 0; i < prog.ChampionTraits.Length; i++)
				{
					// Traits are 1-based indices into the class's TalentTrees. A value of 0 or one
					// outside the array gives NONE.
					index = prog.ChampionTraits[i] - 1;
					sTalent = "NONE";
					if (index >= 0 && index < data.TalentTrees.Length)
					{
						sTalent = data.TalentTrees[index].ToUpperInvariant();
					}
					// For example, traits [2, 0] with TalentTrees ["a", "b"] build "1B_2NONE_".
					sResult += string.Format("{0}{1}_", (i + 1).ToString(), sTalent);
				}
			}

			if (!string.IsNullOrEmpty(sResult))
			{
				// Drops the trailing underscore, so "1B_2NONE_" becomes "1B_2NONE". A class with
				// no traits leaves an empty string.
				sResult = sResult.Remove(sResult.Length - 1);
			}
			return sResult;
		}
		#endregion
	}

}
