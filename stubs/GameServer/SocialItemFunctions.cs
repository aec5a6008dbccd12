// Stand-in for the game's server: chat_purchase_social_item, a chat portrait, title or emoji pack bought with gems.
using System;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class GameFunctions
	{
		/// <summary>
		/// Buys the chat item SocialId of the kind SocialType (ChatPortrait, ChatTitle or ChatEmoji) for the
		/// economy's SocialItemCosts of that kind in gems, and marks it owned in the hero's ChatPortraits,
		/// ChatTitles or ChatEmojis. An item is for sale from its kind's first id up to the economy's lowest
		/// unreleased and lowest unpurchasable ids. One not for sale, one owned already, or one the record's
		/// gems don't pay for is refused.
		/// </summary>
		private JToken ChatPurchaseSocialItem(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);
			GWEconomyModel economy = Data.Economy;
			string type = call.GetString("SocialType") ?? string.Empty;
			int id = call.GetInt("SocialId");
			string owned;
			bool forSale;
			switch (type)
			{
				case "ChatPortrait":
					owned = "ChatPortraits";
					forSale = id >= SocialMgr.PORTRAIT_START_INDEX && id < Math.Min(economy.LowestUnreleasedPortraitId, economy.LowestUnpurchasablePortraitId);
					break;
				case "ChatTitle":
					owned = "ChatTitles";
					forSale = id >= SocialMgr.TITLE_START_INDEX && id < Math.Min(economy.LowestUnreleasedTitleId, economy.LowestUnpurchasableTitleId);
					break;
				case "ChatEmoji":
					owned = "ChatEmojis";
					forSale = id >= EmojiMgr.EMOJI_PACK_START_INDEX && id < Math.Min(economy.LowestUnreleasedEmojiPackId, economy.LowestUnpurchasableEmojiPackId);
					break;
				default:
					throw FunctionError.Recoverable("No chat item of the kind " + type + " is for sale.");
			}
			int cost = economy.GetSocialItemCost(type);
			if (!forSale || cost <= 0)
				throw FunctionError.Recoverable("The chat item " + type + " " + id + " is not for sale.");
			if ((bool?)call.Record.Hero[owned]?[id.ToString()] == true)
				throw FunctionError.Recoverable("The chat item " + type + " " + id + " is owned already.");
			if ((int)call.Record.Hero["Gems"] < cost)
				throw FunctionError.Recoverable("Not enough gems.");

			call.Changes.Add("Gems", -cost);
			call.Changes.SetEntry(owned, id.ToString(), true);
			call.Log("  bought " + type + " " + id + " for " + cost + " gems");
			return new JObject(
				new JProperty("NewHeroData", call.Changes.NewHeroData(call.Now)),
				new JProperty("UnlockData", new JArray()),
				new JProperty("SimpleRewardArray", new JArray(new JObject(
					new JProperty("Type", char.ToLowerInvariant(type[0]) + type.Substring(1)),
					new JProperty("Data", id),
					new JProperty("Amount", 1),
					new JProperty("New", true)))));
		}
	}
}
