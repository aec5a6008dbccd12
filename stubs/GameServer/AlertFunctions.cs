// Stand-in for the game's server: surveys (submit_survey) and alerts (open_web_alert and its web page, send_web_alert_email, test_alert), kept in the records.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class GameFunctions
	{
		/// <summary>
		/// Puts the server's surveys (Surveys.json) that the hero has neither before it nor answered into the hero's Surveys.
		/// </summary>
		private void FileSurveys(HeroChanges changes, JArray answered)
		{
			JArray pending = (changes.Hero["Surveys"] as JArray ?? new JArray()).DeepClone() as JArray;
			foreach (JObject survey in (JArray)Data.SurveysJson["Surveys"])
			{
				if (!pending.Concat(answered).Any(s => (int)s["Id"] == (int)survey["Id"]))
					pending.Add(survey.DeepClone());
			}
			changes.Set("Surveys", pending);
		}

		/// <summary>
		/// The answers to the hero's survey id: one a question, 1 to 5, or (skipped) -1 for those not given.
		/// The survey leaves the hero's Surveys and its answers are kept; answered (not skipped), it pays its
		/// reward. A survey the hero does not have before it (answered already), or answers that don't fit
		/// its questions, are refused.
		/// </summary>
		private JToken SubmitSurvey(FunctionCall call)
		{
			Authenticate(call);
			KeepHeroData(call.Record.Hero, call.Request["HeroData"] as JObject);
			int id = call.GetInt("id");
			JArray pending = (call.Record.Hero["Surveys"] as JArray ?? new JArray()).DeepClone() as JArray;
			JObject survey = pending.OfType<JObject>().FirstOrDefault(s => (int)s["Id"] == id);
			if (survey == null)
				throw FunctionError.Recoverable("The survey " + id + " is answered already.");
			bool skipped = call.GetBool("skipped");
			JArray answers = call.Request["answers"] as JArray;
			if (answers == null || answers.Count != ((JArray)survey["QuestionsArray"]).Count
				|| answers.Any(a => a.Type != JTokenType.Integer || !((int)a >= 1 && (int)a <= 5 || skipped && (int)a == -1)))
				throw FunctionError.Recoverable("The answers don't fit the survey " + id + ".");

			pending.Remove(survey);
			call.Changes.Set("Surveys", pending);
			if (!skipped)
			{
				foreach (JObject reward in (survey["reward"] as JArray ?? new JArray()))
					GiveReward(call.Changes, reward);
			}
			call.Record.SurveysAnswered.Add(new JObject(
				new JProperty("Id", id),
				new JProperty("Answers", answers.DeepClone()),
				new JProperty("Skipped", skipped),
				new JProperty("Fast", call.GetBool("fast")),
				new JProperty("Time", call.Now)));
			call.Log("  survey " + id + (skipped ? " skipped" : " answered") + ": " + answers.ToString(Newtonsoft.Json.Formatting.None));
			return new JObject(new JProperty("NewHeroData", call.Changes.NewHeroData(call.Now)));
		}

		/// <summary>
		/// The server's own address, where its web pages are (the web alerts' opt-in).
		/// </summary>
		public string WebUrl;

		/// <summary>
		/// A new link to the web alerts page, for the hero's browser to opt in to its alerts with
		/// (OptInBrowser); the link's token is kept in the record until it is used.
		/// </summary>
		private string WebAlertLink(UserRecord record)
		{
			string token = NewToken();
			record.WebAlertTokens.Add(token);
			return WebUrl + "web_alerts/" + Uri.EscapeDataString(record.Username) + "/" + token;
		}

		/// <summary>
		/// open_web_alert: the link the game opens in the player's browser (Link).
		/// </summary>
		private JToken OpenWebAlert(FunctionCall call)
		{
			Authenticate(call);
			return new JObject(new JProperty("Link", WebAlertLink(call.Record)));
		}

		/// <summary>
		/// send_web_alert_email: the link is mailed to the address (email) instead; the address is kept
		/// in the record with the link. An address that is not well formed is refused.
		/// </summary>
		private JToken SendWebAlertEmail(FunctionCall call)
		{
			Authenticate(call);
			string email = (call.GetString("email") ?? string.Empty).Trim();
			if (!EmailAddress.IsMatch(email))
				throw FunctionError.Recoverable("[INVALID_EMAIL_ERROR]");
			call.Record.WebAlertMails.Add(new JObject(new JProperty("Email", email), new JProperty("Link", WebAlertLink(call.Record)), new JProperty("Time", call.Now)));
			call.Log("  web alerts link mailed to " + email);
			return new JObject();
		}

		/// <summary>
		/// The web alerts page, opened at a link handed out: the browser becomes one of the hero's web alert
		/// channels (WebAlertChannelIds, which the game counts at its next refresh). A link used already, or
		/// never handed out, opts nothing in.
		/// </summary>
		public bool OptInBrowser(string username, string token)
		{
			UserRecord record = Users.Find(username);
			JToken link = record?.WebAlertTokens.FirstOrDefault(t => (string)t == token);
			if (link == null)
				return false;
			link.Remove();
			JArray channels = record.Hero["WebAlertChannelIds"] as JArray ?? new JArray();
			channels.Add(token);
			record.Hero["WebAlertChannelIds"] = channels;
			Users.Save(record);
			return true;
		}

		/// <summary>
		/// test_alert (the debug menu's): an alert with the Message, due after Delay seconds, sent to the
		/// hero (Users "current") or to every player ("all"), tagged with Tags ("any", or the tag of one of
		/// the features' alert types); kept in each one's record. An empty message, a delay that is not a
		/// whole number of seconds, or other users or tags are refused.
		/// </summary>
		private JToken TestAlert(FunctionCall call)
		{
			Authenticate(call);
			string message = call.GetString("Message") ?? string.Empty;
			string users = call.GetString("Users");
			string tag = call.GetString("Tags");
			JArray types = Data.FeaturesJson["Notification_Types"] as JArray ?? new JArray();
			bool known = tag == "any" || types.Concat(types.SelectMany(t => t["SubTypes"] as JArray ?? new JArray())).Any(t => (string)t["Tag"] == tag);
			if (message.Trim().Length == 0 || !int.TryParse(call.GetString("Delay"), out int delay) || delay < 0 || !known || (users != "current" && users != "all"))
				throw FunctionError.Recoverable("A test alert needs a message, a delay in seconds, current or all users and a known tag.");

			JObject alert = new JObject(new JProperty("Message", message), new JProperty("Tag", tag), new JProperty("Time", call.Now + delay * 1000L));
			call.Record.Alerts.Add(alert);
			int sent = 1;
			if (users == "all")
			{
				foreach (UserRecord other in Users.Heroes(r => r.Username != call.Record.Username))
				{
					other.Alerts.Add(alert.DeepClone());
					Users.Save(other);
					sent++;
				}
			}
			call.Log("  test alert to " + sent + " players: " + message);
			return new JObject();
		}
	}
}
