/*
 * Completes a quest by looking up its kingdom and loot table and storing them, with the quest id
 * and the kingdom's file base, on the instance. Load then sends these values along with the hero
 * data. The reply updates hero data and unlocks. A few specific quest ids also trigger an
 * achievement, a trophy or analytics events.
 */
using System.Collections;

using PlatformIndependent;

using Port;

public class GWCompleteQuestLoader : GWParseLoader<GWCompleteQuestLoader.Data>
{
	public const int UNLOCK_LUTHER_QUEST_LINE = 9011;

	public class Data
	{
		public string error;
		public Result result;
	}

	public class Result
	{
		public object NewHeroData;
		public Reward RewardData;
		public UnlockData[] UnlockData;
		public SimpleReward[] SimpleRewardArray;
		public bool IsLastQuestInLine;
	}

	public string FileBase = null;
	public int KingdomId;
	public int LootTableId;
	public int QuestId;

	public GWCompleteQuestLoader() : base() { }

	public override string FunctionName { get { return "complete_quest"; } }

	protected override void SetupRequestData(Port.GenericObject pData)
	{
		pData.Set("HeroData", new ParseRequestHeroData());
		pData.Set("FileBase", FileBase);
		pData.Set("KingdomId", KingdomId);
		pData.Set("LootTableId", LootTableId);
		pData.Set("QuestId", QuestId);
	}

	protected override IEnumerator OnLoadFinished(Data loadResult)
	{
		// Glory is read before SetUserData so that the value from before this quest can be saved
		// as OldGlory afterwards.
		int oldGlory = GWGameState.Inst.Glory;
		yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);
		GWGameState.Inst.PushUnlockData(loadResult.result.UnlockData);
		GWGameState.Inst.UserData.OldGlory = oldGlory;

		// For quest 9012, achievement 11 is set to the count returned by GetKingdomsOwned(-1), and
		// a map-type trophy count of 1 is awarded.
		if (QuestId == 9012)
		{
			AchievementManager manager = AchievementManager.Inst;

			if (manager != null)
			{
				int numRaids = GWGameState.Inst.UserData.GetKingdomsOwned(-1).Count;
				manager.UpdateAchievement(11, numRaids);
			}

			GWTrophyMgr.Inst.AwardMapTypeCountAward("Student", 1, WorldMapManager.MapType.Main);
		}
		
		if(QuestId == UNLOCK_LUTHER_QUEST_LINE)
		{
			com.adjust.sdk.Adjust.SendEvent(com.adjust.sdk.Adjust.AdjustTrackingEvents.luther);
		}

		// For quest 9392, an analytics event reports the Soul Forge level read from the freshly
		// updated user data.
		if (QuestId == 9392)
		{
			Port.GenericObject data = new Port.GenericObject(new object[]
			{
				"soulForgeLevel", GWGameState.Inst.UserData.SoulForgeLevelForAnalytics
			});
			
			GoWUtilities.SendEvent("levelUpSoulForge", data);
		}

	}

	public static new GWCompleteQuestLoader Inst
	{
		get
		{
			return (GWCompleteQuestLoader)GWLoaderMgr.Inst.Loaders.Find(
				delegate (GWLoader el)
				{
					return el is GWCompleteQuestLoader;
				});
		}
	}

	// Complete the quest
	public static UnityEngine.Coroutine DoRequest(int questId)
	{
		var loader = Inst;
		return loader.StartCoroutine(loader.DoRequestAsync(questId));
	}

	IEnumerator DoRequestAsync(int questId)
    {
        while (Loading) yield return null;

		QuestData quest = GWGameState.Inst.QuestDataMgr.GetQuestData(questId);
		// An unknown quest id ends the coroutine without sending any request, leaving the previous
		// field values untouched.
		if (quest == null)
		{
			yield break;
		}
		KingdomId = quest.KingdomId;
		LootTableId = quest.LootTableId;
		QuestId = questId;
		FileBase = GWGameState.Inst.KingdomDataMgr.GetKingdomData(KingdomId).FileBase;
		yield return Load();
    }
}
