// Stand-in for the game's server: a kingdom's challenges, fought through start_battle and submit_result. They open with the kingdom's quests, and each win raises a challenge one difficulty, up to mastered; the difficulty is kept in the kingdom's progress (Battles, by challenge id).
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class GameFunctions
	{
		#region Challenges

		/// <summary>
		/// The kingdom's locked challenges open at their first difficulty (once its quests are done).
		/// </summary>
		private void OpenChallenges(FunctionCall call, int kingdomId)
		{
			foreach (KingdomBattle challenge in Data.GetKingdom(kingdomId).GetChallenges())
			{
				if (ChallengeStatus(call.Record.Hero, kingdomId, challenge) == (int)ChallengeButtonInfo.ChallengeUnlockLevel.Locked)
				{
					SetChallengeStatus(call, kingdomId, challenge, (int)ChallengeButtonInfo.ChallengeUnlockLevel.Normal);
					call.Log("  challenge " + challenge.ChallengeId + " of kingdom " + kingdomId + " open");
				}
			}
		}

		/// <summary>
		/// A won challenge goes up one difficulty, up to mastered.
		/// </summary>
		private void RaiseChallenge(FunctionCall call, int kingdomId, KingdomBattle challenge)
		{
			int status = ChallengeStatus(call.Record.Hero, kingdomId, challenge);
			if (status < (int)GWProgress.BattleResults.Mastered)
				SetChallengeStatus(call, kingdomId, challenge, status + 1);
		}

		/// <summary>
		/// The challenge's difficulty (ChallengeButtonInfo.ChallengeUnlockLevel); 0 while locked.
		/// </summary>
		private static int ChallengeStatus(JObject hero, int kingdomId, KingdomBattle challenge)
		{
			JObject entry = ProgressEntry(hero, kingdomId);
			JArray battles = (entry == null) ? null : entry["Battles"] as JArray;
			return (battles == null || challenge.ChallengeId >= battles.Count) ? 0 : ((int?)battles[challenge.ChallengeId] ?? 0);
		}

		private static void SetChallengeStatus(FunctionCall call, int kingdomId, KingdomBattle challenge, int status)
		{
			JObject entry = ProgressEntry(call.Record.Hero, kingdomId);
			entry = (entry == null) ? new JObject() : (JObject)entry.DeepClone();
			JArray battles = (entry["Battles"] as JArray) ?? new JArray();
			while (battles.Count <= challenge.ChallengeId)
				battles.Add(0);
			battles[challenge.ChallengeId] = status;
			entry["Battles"] = battles;
			call.Changes.SetEntry("Progress", kingdomId.ToString(), entry);
		}

		#endregion
	}
}
