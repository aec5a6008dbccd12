// Stand-in for the game's server: surveys (submit_survey) and web alerts, kept in the record.
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class GameFunctions
	{
		/// <summary>
		/// Puts the server's surveys (Surveys.json) that the hero has not before it into the hero's Surveys.
		/// </summary>
		private void FileSurveys(HeroChanges changes)
		{
			JArray pending = (changes.Hero["Surveys"] as JArray ?? new JArray()).DeepClone() as JArray;
			foreach (JObject survey in (JArray)Data.SurveysJson["Surveys"])
			{
				if (!pending.Any(s => (int)s["Id"] == (int)survey["Id"]))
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
	}
}
