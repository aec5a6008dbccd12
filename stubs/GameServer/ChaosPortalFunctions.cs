// Stand-in for the game's server: the chaos orbs a faction's chaos portal (open_key with a FactionId) gives, revealed at once.
using System;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class GameFunctions
	{
		/// <summary>
		/// Each portal opened gives one chaos orb, whose contents are one of the orbs its chest lists (drawn): the
		/// record keeps that orb. The reward names the chaos orb with its contents as the reveal menu reads them
		/// (a "chaosOrb" reward whose Data is the orb inside; an unlock of orb 8 with its OrbChaosId).
		/// </summary>
		private static void GiveChaosOrbs(FunctionCall call, JArray orbs, int amount, JArray rewards, JArray unlocks)
		{
			for (int i = 0; i < amount; i++)
			{
				int orb = (int)orbs[Random.Shared.Next(orbs.Count)];
				call.Changes.SetEntry("Orbs", orb.ToString(), ((int?)(call.Changes.Hero["Orbs"] as JObject)?[orb.ToString()] ?? 0) + 1);
				rewards.Add(new JObject(new JProperty("Type", "chaosOrb"), new JProperty("Data", orb), new JProperty("Amount", 1)));
				unlocks.Add(new JObject(new JProperty("OrbId", (int)OrbType.Chaos), new JProperty("OrbChaosId", orb), new JProperty("OrbAmount", 1)));
			}
		}
	}
}
