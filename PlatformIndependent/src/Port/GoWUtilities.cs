using System;
using System.Collections.Generic;
using UnityEngine;

namespace Port
{
	/// <summary>
	/// Analytics and error reports. Events go to DeltaDNA (only when an analytics address is set in
	/// GoWApplication); errors go to the game server's "report_error" function.
	/// </summary>
	public static class GoWUtilities
	{
		private static string ServerLoadSegmentName;
		private static float ServerLoadSegmentStartTime;

		/// <summary>
		/// Queues an analytics event for the next bulk send, or sends it at once.
		/// </summary>
		/// <param name="addPlayerLevel">Adds the hero's level as "userLevel".</param>
		/// <param name="doSendTime">Adds the seconds since the game started as "timeSinceLaunch".</param>
		public static void SendEvent(string eventName, GenericObject eventParams, bool sendImmediately = false, bool addPlayerLevel = true, bool doSendTime = true)
		{
			if (string.IsNullOrEmpty(GoWApplication.DELTADNA_API_URL))
			{
				return;
			}

			if (eventParams == null)
			{
				eventParams = new GenericObject();
			}

			if (addPlayerLevel && GWGameState.Inst != null && GWGameState.Inst.UserData != null)
			{
				eventParams.Set("userLevel", GWGameState.Inst.UserData.Level);
			}

			if (doSendTime)
			{
				eventParams.Set("timeSinceLaunch", Mathf.RoundToInt(Time.realtimeSinceStartup));
			}

			if (sendImmediately)
			{
				DeltaDNA.SendEvent(eventName, eventParams);
			}
			else
			{
				DeltaDNA.RegisterEvent(eventName, eventParams);
			}
		}

		public static void SendOptionsEvent(string optionName, string optionValue)
		{
			SendEvent("optionsChanged", new GenericObject("optionName", optionName, "optionValue", optionValue));
		}

		/// <summary>
		/// A "transaction" event: what was spent and received, by whom and as what kind of deal.
		/// Extra parameters are copied into the event.
		/// </summary>
		public static void SendTransactionEvent(GenericObject productsSpent, GenericObject productsReceived, string transactorID, string transactionType, string transactionName, GenericObject additionalParams = null, int? transactionCount = null)
		{
			GenericObject eventParams = new GenericObject();
			if (additionalParams != null)
			{
				foreach (KeyValuePair<string, object> field in additionalParams.Fields)
				{
					eventParams.Set(field.Key, field.Value);
				}
			}

			eventParams.Set("productsSpent", productsSpent ?? new GenericObject());
			eventParams.Set("productsReceived", productsReceived ?? new GenericObject());
			eventParams.Set("transactorID", transactorID);
			eventParams.Set("transactionType", transactionType);
			eventParams.Set("transactionName", transactionName);
			if (transactionCount.HasValue)
			{
				eventParams.Set("transactionCount", transactionCount.Value);
			}
			eventParams.Set("uniqueTracking", Utilities.GenerateRandomString(10));

			SendEvent("transaction", eventParams);
		}

		/// <summary>
		/// A shop purchase: the price as spent, the rewards (or, without them, the unlocks) as
		/// received.
		/// </summary>
		public static void RecordPurchase(GWShopData shopData, UnlockData[] unlocks, SimpleReward[] simpleRewards, string transactorID, string transactionType, GenericObject eventData)
		{
			GenericObject productsSpent = new GenericObject();
			if (shopData.GetCostType() == GWShopData.CostTypes.Cash)
			{
				productsSpent.Set("realCurrency", new GenericObject(
					"realCurrencyType", shopData.StoreCurrencyType,
					"realCurrencyAmount", shopData.GetRealCashCost()));
			}
			else
			{
				productsSpent.Set("virtualCurrencies", new List<GenericObject> { CreateCostCurrency(shopData.GetCostType(), shopData.Cost) });
			}

			GenericObject productsReceived = new GenericObject();
			if (simpleRewards != null)
			{
				simpleRewards.GetAllProductsFromSimpleReward(productsReceived);
			}
			else
			{
				unlocks.GetProductsFromUnlocks(productsReceived);
			}

			SendTransactionEvent(productsSpent, productsReceived, transactorID, transactionType, shopData.ReferenceName, eventData);
		}

		/// <summary>
		/// Something bought with gems or glory: the item itself plus whatever it unlocked.
		/// </summary>
		public static void RecordVirtualCurrencyPurchase(string itemName, string transactionName, int cost, GWShopData.CostTypes costType, string transactorID, UnlockData[] unlocks, SimpleReward[] simpleRewards, bool sendImmediately, string transactionType)
		{
			GenericObject productsSpent = new GenericObject("virtualCurrencies", new List<GenericObject> { CreateCostCurrency(costType, cost) });

			GenericObject productsReceived = new GenericObject();
			if (simpleRewards != null)
			{
				simpleRewards.GetAllProductsFromSimpleReward(productsReceived);
			}
			else if (unlocks != null)
			{
				unlocks.GetProductsFromUnlocks(productsReceived);
			}
			List<GenericObject> items = GetList(productsReceived, "items");
			AddProductItem(items, itemName, 1, transactionType);

			GenericObject eventParams = new GenericObject(
				"productsSpent", productsSpent,
				"productsReceived", productsReceived,
				"transactorID", transactorID,
				"transactionType", transactionType,
				"transactionName", transactionName,
				"uniqueTracking", Utilities.GenerateRandomString(10));
			SendEvent("transaction", eventParams, sendImmediately);
		}

		public static void AddProductItem(List<GenericObject> items, string itemName, int amount, string itemType)
		{
			items.Add(DeltaDNA.CreateProductItemObject(itemName, amount, itemType));
		}

		/// <summary>
		/// Turns a reward key ("souls", "gems") into its analytics name ("Souls", "Gems").
		/// </summary>
		public static string ConvertSimpleRewardTypeToAnalytics(string rewardType)
		{
			if (string.IsNullOrEmpty(rewardType))
			{
				return string.Empty;
			}
			return char.ToUpperInvariant(rewardType[0]) + rewardType.Substring(1);
		}

		/// <summary>
		/// Unlocks as products: souls, gold, diamonds and shards as virtual currencies, the rest as
		/// items.
		/// </summary>
		public static void GetProductsFromUnlocks(this UnlockData[] unlocks, GenericObject products)
		{
			GetProductsFromUnlocks(unlocks, GetList(products, "virtualCurrencies"), GetList(products, "items"));
		}

		public static void GetProductsFromUnlocks(this UnlockData[] unlocks, List<GenericObject> virtualCurrencies, List<GenericObject> items)
		{
			if (unlocks == null)
			{
				return;
			}

			for (int i = 0; i < unlocks.Length; i++)
			{
				UnlockData unlock = unlocks[i];
				if (unlock == null)
				{
					continue;
				}

				string idString = unlock.GetIdString();
				int colon = idString.IndexOf(':');
				string kind = (colon < 0) ? idString : idString.Substring(0, colon);
				bool isCurrency = kind == "Souls" || kind == "Gold" || kind == "Diamonds" || kind == "Shards";
				if (isCurrency && virtualCurrencies != null)
				{
					virtualCurrencies.Add(DeltaDNA.CreateVirtualCurrencyObject(kind, unlock.GetAmount(), "GRIND"));
				}
				else if (items != null)
				{
					AddProductItem(items, idString, unlock.GetAmount(), kind.ToUpperInvariant());
				}
			}
		}

		/// <summary>
		/// Rewards as products: gold, souls, glory and gems as virtual currencies, the rest as items.
		/// </summary>
		public static void GetAllProductsFromSimpleReward(this SimpleReward[] rewards, GenericObject products)
		{
			if (rewards == null)
			{
				return;
			}

			List<GenericObject> virtualCurrencies = GetList(products, "virtualCurrencies");
			List<GenericObject> items = GetList(products, "items");
			for (int i = 0; i < rewards.Length; i++)
			{
				SimpleReward reward = rewards[i];
				if (reward == null || string.IsNullOrEmpty(reward.Type))
				{
					continue;
				}

				string name = ConvertSimpleRewardTypeToAnalytics(reward.Type);
				string type = reward.Type.ToLowerInvariant();
				if (type == "gold" || type == "souls" || type == "glory" || type == "gems")
				{
					virtualCurrencies.Add(DeltaDNA.CreateVirtualCurrencyObject(name, reward.Amount, type == "gems" ? "PREMIUM" : "GRIND"));
				}
				else
				{
					AddProductItem(items, (reward.Data != 0) ? name + reward.Data : name, reward.Amount, reward.Type.ToUpperInvariant());
				}
			}
		}

		/// <summary>
		/// Warns when the products built from the rewards count differently from those the unlocks
		/// give.
		/// </summary>
		public static void DebugCompareProductsSimpleRewardUnlockData(this GenericObject products, UnlockData[] unlocks)
		{
			GenericObject fromUnlocks = new GenericObject();
			unlocks.GetProductsFromUnlocks(fromUnlocks);

			int rewardCount = GetList(products, "virtualCurrencies").Count + GetList(products, "items").Count;
			int unlockCount = GetList(fromUnlocks, "virtualCurrencies").Count + GetList(fromUnlocks, "items").Count;
			if (rewardCount != unlockCount)
			{
				Debug.LogWarning(string.Format("Analytics products differ: {0} from the rewards, {1} from the unlocks.", rewardCount, unlockCount));
			}
		}

		public static void GetDungeonAnalyticsData(uint dungeonBattleId, out string missionName, out string missionId, out string missionType)
		{
			missionName = "Dungeon";
			missionId = "Dungeon_" + dungeonBattleId;
			missionType = "DUNGEON";
		}

		public static void GetVaultAnalyticsData(out string missionName, out string missionId, out string missionType)
		{
			missionName = "Vault";
			missionId = "Vault";
			missionType = "VAULT";
		}

		public static void GetLiveEventsAnalyticsData(int liveEventId, int battleIndex, out string missionName, out string missionId, out string missionType)
		{
			LiveEventsData eventData = GWGameState.Inst.GetLiveEventDataFromId(liveEventId);
			string eventType = (eventData != null) ? eventData.Type.ToString() : "LiveEvent";
			missionName = eventType;
			missionId = string.Format("{0}_{1}_{2}", eventType, liveEventId, battleIndex);
			missionType = eventType.ToUpperInvariant();
		}

		public static void SendChangeAppearanceEvent(bool isInitialCreation = false)
		{
			GWUserData userData = GWGameState.Inst.UserData;
			if (userData == null)
			{
				return;
			}

			SendEvent("changeAppearance", new GenericObject(
				"initialCreation", isInitialCreation,
				"gender", userData.Gender,
				"race", userData.Race,
				"skinHead", userData.Skin_Head,
				"skinBody", userData.Skin_Body,
				"skinCostume", userData.Skin_Costume,
				"skinHair", userData.Skin_Hair,
				"skinHairColor", userData.Skin_HairColor));
		}

		public static string GetDeviceName()
		{
			return SystemInfo.deviceModel;
		}

		#region Server load timing

		/// <summary>
		/// Starts timing a stretch of loading; its steps and its end are reported as "serverLoad"
		/// events.
		/// </summary>
		public static void InitServerLoadSegment(string segmentName)
		{
			ServerLoadSegmentName = segmentName;
			ServerLoadSegmentStartTime = Time.realtimeSinceStartup;
		}

		public static bool IsTrackingServerLoad()
		{
			return !string.IsNullOrEmpty(ServerLoadSegmentName);
		}

		public static void SendServerLoadEvent(string loadStep, float loadTime, bool sendImmediately)
		{
			if (!IsTrackingServerLoad())
			{
				return;
			}

			SendEvent("serverLoad", new GenericObject(
				"loadSegment", ServerLoadSegmentName,
				"loadStep", loadStep,
				"loadTime", loadTime), sendImmediately, false, false);
		}

		public static void FinishServerLoadSegment()
		{
			if (!IsTrackingServerLoad())
			{
				return;
			}

			SendServerLoadEvent("segmentComplete", Time.realtimeSinceStartup - ServerLoadSegmentStartTime, false);
			ServerLoadSegmentName = null;
		}

		#endregion

		#region Error reports

		public static void SendError(Exception exception)
		{
			SendError(exception.Message, exception.StackTrace, "report_error");
		}

		/// <summary>
		/// Sends an error report to the game server. Nothing is sent before the loaders exist.
		/// </summary>
		public static void SendError(string errorMessage, string stackTrace = "", string action = "report_error")
		{
			SendErrorReport(action, new Dictionary<string, object>
			{
				{ "ErrorMessage", errorMessage },
				{ "StackTrace", stackTrace },
			});
		}

		/// <summary>
		/// Reports a reply that could not be read and returns the code the player is shown, which
		/// is sent with the report so the two can be matched.
		/// </summary>
		public static string SendParseError(string errorReport, string functionName, string response, string stackTrace)
		{
			string errorCode = Utilities.GenerateRandomString(8).ToUpperInvariant();
			SendErrorReport("report_error", new Dictionary<string, object>
			{
				{ "ErrorCode", errorCode },
				{ "ErrorMessage", errorReport },
				{ "FunctionName", functionName },
				{ "Response", response },
				{ "StackTrace", stackTrace },
			});
			return errorCode;
		}

		private static void SendErrorReport(string action, Dictionary<string, object> report)
		{
			if (GWLoaderMgr.Inst == null || GWLoaderMgr.Inst.Loaders == null
				|| GWLoaderMgr.Inst.Loaders.Find(el => el is GWReportErrorLoader) == null)
			{
				Debug.LogWarning("No error report loader; not sent: " + report["ErrorMessage"]);
				return;
			}

			report["Version"] = GWGameState.Inst.Version;
			report["Platform"] = (int)GoWApplication.PLATFORM;
			report["DeviceModel"] = GetDeviceName();
			GWReportErrorLoader.LoadAction(action, report);
		}

		#endregion

		private static GenericObject CreateCostCurrency(GWShopData.CostTypes costType, int amount)
		{
			return DeltaDNA.CreateVirtualCurrencyObject(costType.ToString(), amount, costType == GWShopData.CostTypes.Gems ? "PREMIUM" : "GRIND");
		}

		/// <summary>
		/// The product list stored under key, created when missing.
		/// </summary>
		private static List<GenericObject> GetList(GenericObject products, string key)
		{
			List<GenericObject> list = products.Get(key) as List<GenericObject>;
			if (list == null)
			{
				list = new List<GenericObject>();
				products.Set(key, list);
			}
			return list;
		}
	}
}
