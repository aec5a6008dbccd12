// Stand-in for the game's server: the hero's mail (get_mail, accept_mail), kept in the record; the server files it (a new hero's welcome from Mail.json).
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class GameFunctions
	{
		/// <summary>
		/// Files a mail (MailData's format) into the record's inbox: it gets an id, its sending time
		/// and, from DaysToExpire, its end time; the hero is told there is new mail.
		/// </summary>
		private static void FileMail(UserRecord record, JObject mail, long now)
		{
			JObject filed = (JObject)mail.DeepClone();
			int days = (int?)filed["DaysToExpire"] ?? 0;
			filed.Remove("DaysToExpire");
			filed["Id"] = NewToken();
			filed["Time"] = now;
			filed["EndTime"] = days > 0 ? now + days * DayMilliseconds : 0;
			record.Mail.Add(filed);
			record.Hero["HasNewMail"] = true;
		}

		/// <summary>
		/// The mailbox's tabs: the inbox (without expired mail) and the collected mail.
		/// </summary>
		private static JArray MailTabs(UserRecord record, long now)
		{
			for (int i = record.Mail.Count - 1; i >= 0; i--)
			{
				long end = (long?)record.Mail[i]["EndTime"] ?? 0;
				if (end > 0 && end < now)
					record.Mail.RemoveAt(i);
			}
			return new JArray(
				new JObject(new JProperty("Name", "[INBOX]"), new JProperty("Badge", record.Mail.Count > 0), new JProperty("MailArray", record.Mail.DeepClone())),
				new JObject(new JProperty("Name", "[COLLECTED]"), new JProperty("Badge", false), new JProperty("MailArray", record.MailCollected.DeepClone())));
		}

		/// <summary>
		/// The hero's mailbox; once listed, the mail is no longer new.
		/// </summary>
		private JToken GetMail(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);
			call.Changes.Set("HasNewMail", false);
			return new JObject(
				new JProperty("NewHeroData", call.Changes.NewHeroData(call.Now)),
				new JProperty("MailTabArray", MailTabs(call.Record, call.Now)));
		}

		/// <summary>
		/// Accepts the mail sent (Mail, by their ids): each pays its rewards and moves to the collected
		/// mail, which keeps the features' CollectedMailLimit of the latest. Mail that is not in the
		/// inbox (collected already, expired, or never filed) is refused, and nothing is paid.
		/// </summary>
		private JToken AcceptMail(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);
			MailTabs(call.Record, call.Now);
			JArray sent = call.Request["Mail"] as JArray;
			List<JObject> accepted = new List<JObject>();
			foreach (JToken mail in sent ?? new JArray())
			{
				JObject filed = null;
				foreach (JObject inbox in call.Record.Mail)
				{
					if ((string)inbox["Id"] == (string)mail["Id"] && !accepted.Contains(inbox))
						filed = inbox;
				}
				if (filed == null)
					throw FunctionError.Recoverable("[MAIL_NOT_FOUND]");
				accepted.Add(filed);
			}
			if (accepted.Count == 0)
				throw FunctionError.Recoverable("[MAIL_NOT_FOUND]");

			JArray rewards = new JArray();
			foreach (JObject mail in accepted)
			{
				foreach (JObject reward in (mail["SimpleRewardArray"] as JArray ?? new JArray()))
				{
					GiveReward(call.Changes, reward);
					rewards.Add(reward.DeepClone());
				}
				call.Record.Mail.Remove(mail);
				mail["CollectedTime"] = call.Now;
				call.Record.MailCollected.Insert(0, mail);
			}
			call.Record.GuildInviteAccepted = accepted.Select(m => (string)m["GuildInviteGuildId"]).FirstOrDefault(id => id != null);
			int limit = (int?)Data.FeaturesJson["CollectedMailLimit"] ?? 0;
			while (call.Record.MailCollected.Count > limit)
				call.Record.MailCollected.RemoveAt(call.Record.MailCollected.Count - 1);
			call.Log("  accepted " + accepted.Count + " mail: " + rewards.ToString(Newtonsoft.Json.Formatting.None));

			return new JObject(
				new JProperty("NewHeroData", call.Changes.NewHeroData(call.Now)),
				new JProperty("SimpleRewardArray", rewards),
				new JProperty("UnlockData", new JArray()),
				new JProperty("MailTabArray", MailTabs(call.Record, call.Now)));
		}
	}
}
