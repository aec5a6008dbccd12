using System.Collections.Generic;
using System.Linq;
using GameServer;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Jobs
{
	[Collection(JobsCollection.Name)]
	public class MailTests
	{
		private readonly JobsHost m_Host;

		public MailTests(JobsHost host)
		{
			m_Host = host;
		}

		[Fact]
		public void TheWelcomeMailIsOpenedFromTheMapAndPaysItsRewardOnce()
		{
			m_Host.ToMap();
			UserRecord before = m_Host.Record();
			// The server filed a new hero's welcome mail in the record.
			JObject welcome = (JObject)Assert.Single(before.Mail);

			m_Host.MapButton("MailButton");
			MailMenu mail = Assert.IsType<MailMenu>(m_Host.Primary.GetTopMenu());
			m_Host.Until(() => mail.SelectedElement is MailItemElement);
			Assert.Equal("Welcome, hero", ((MailItemElement)mail.SelectedElement).Title.text);
			m_Host.Press("confirm", 1f);
			MailOpenMenu open = Assert.IsType<MailOpenMenu>(m_Host.Primary.GetTopMenu());
			Assert.Equal("The Royal Court", open.Sender.text);

			// Claimed: the rewards are paid and the mail moves to the collected mail.
			m_Host.Press("confirm", 1f);
			m_Host.Until(() => m_Host.Record().Mail.Count == 0 && m_Host.Primary.GetTopMenu() is UnlocksListMenu);
			UserRecord after = m_Host.Record();
			Assert.Equal((int)before.Hero["Gems"] + 20, (int)after.Hero["Gems"]);
			Assert.Equal((int)before.Hero["Gold"] + 500, (int)after.Hero["Gold"]);
			Assert.Equal((string)welcome["Id"], (string)Assert.Single(after.MailCollected)["Id"]);

			// The same mail sent again is refused and pays nothing.
			GWSimpleLoader.LoadAction("accept_mail", new Dictionary<string, object> { { "Index", 0 }, { "Mail", new[] { open.MailData } } });
			Assert.Contains("no longer in your inbox", m_Host.ErrorShown());
			Assert.Equal((int)after.Hero["Gems"], (int)m_Host.Record().Hero["Gems"]);
			m_Host.ToMap();
		}

		[Fact]
		public void AMailThatNeverExpiresShowsNoExpiry()
		{
			m_Host.ToMap();
			m_Host.MapButton("MailButton");
			MailMenu mail = Assert.IsType<MailMenu>(m_Host.Primary.GetTopMenu());
			// A row as the mail menu makes it, for a mail with no end time (EndTime 0).
			MailItemElement row = UnityEngine.Object.Instantiate(mail.MailItemPrefab).GetComponent<MailItemElement>();
			row.Init(mail);
			row.InitMailData(new MailData { Title = "[WELCOME_MAIL_TITLE]", EndTime = 0 }, false);
			Assert.Equal(string.Empty, row.Expires.text);
			// Opened, it shows no expiry either.
			mail.OpenMail(row);
			MailOpenMenu open = null;
			m_Host.Until(() => (open = m_Host.Primary.GetTopMenu() as MailOpenMenu) != null && !m_Host.Primary.Transitioning);
			Assert.Equal(string.Empty, open.ExpireTime.text);
			UnityEngine.Object.Destroy(row.gameObject);
			m_Host.ToMap();
		}
	

		[Fact]
		public void TheRatingRewardIsPaidOnce()
		{
			m_Host.ToMap();
			int gems = (int)m_Host.Record().Hero["Gems"];
			// The rate menu's and the rate callout's claim.
			GWClaimRateRewardLoader.DoRequest(0);
			m_Host.Until(() => (int)m_Host.Record().Hero["Gems"] == gems + 25);
			GWClaimRateRewardLoader.DoRequest(0);
			Assert.Contains("claimed already", m_Host.ErrorShown());
			Assert.Equal(gems + 25, (int)m_Host.Record().Hero["Gems"]);
		}

		/// <summary>Confirms the general debug tab's button of the given name, walked to with the pad.</summary>
		internal static void DebugButton(JobsHost host, string name)
		{
			DebugTabMenu debug = DebugTests.OpenDebugMenu(host, DebugTabMenu.TabType.General);
			GWScrollingList list = ((DebugTabMenuTab)debug.TabButtons[(int)DebugTabMenu.TabType.General].ActivatedPanel).ScrollInfo.ButtonScrollingList;
			GWMenuChild entry = list.ListEntries.First(e => e is CheatEntryButton b && b.NameLabel.text == name);
			for (int i = 0; i < list.ListEntries.Count && debug.SelectedElement != entry; i++)
				host.Press("down", 0.2f);
			Assert.Same(entry, debug.SelectedElement);
			host.Press("confirm", 0.5f);
		}

		[Fact]
		public void ASurveyIsAnsweredWithThePadAndPaysItsRewardOnce()
		{
			m_Host.ToMap();
			int gems = (int)m_Host.Record().Hero["Gems"];
			GoWApplication.CHEATS = true;
			try
			{
				// The debug menu's survey test has the server put its survey to the hero, and shows it.
				DebugButton(m_Host, "Test Survey Popup");
				m_Host.Until(() => m_Host.Primary.GetTopMenu() is SurveyMenu && !m_Host.Primary.Transitioning);
			}
			finally
			{
				GoWApplication.CHEATS = false;
			}
			SurveyMenu survey = (SurveyMenu)m_Host.Primary.GetTopMenu();
			Assert.Equal("How much do you enjoy the battles?", survey.Question.text);

			// The first answer button to each question (stored as 5); the last sends the answers.
			m_Host.Press("confirm", 0.5f);
			Assert.Equal("How much do you enjoy the quests?", survey.Question.text);
			m_Host.Press("confirm", 0.5f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is WorldMap && (int)m_Host.Record().Hero["Gems"] == gems + 10);
			UserRecord after = m_Host.Record();
			Assert.Empty((JArray)after.Hero["Surveys"]);
			Assert.Equal(new[] { 5, 5 }, after.SurveysAnswered.Last["Answers"].ToObject<int[]>());

			// Put to the hero again, the answered survey stays answered; sent again, it is refused and pays nothing.
			GoWApplication.CHEATS = true;
			try
			{
				DebugButton(m_Host, "Test Survey Popup");
				m_Host.Until(() => GWMenuSuperSystem.Inst.DebugMenuSystem.GetTopMenu() == null);
				m_Host.Press("wait", 1f);
			}
			finally
			{
				GoWApplication.CHEATS = false;
			}
			Assert.Empty((JArray)m_Host.Record().Hero["Surveys"]);
			GWSimpleLoader.LoadAction("submit_survey", new Dictionary<string, object> { { "id", 1 }, { "answers", new[] { 5, 5 } }, { "skipped", false } });
			Assert.Contains("answered already", m_Host.ErrorShown());
			Assert.Equal(gems + 10, (int)m_Host.Record().Hero["Gems"]);
			m_Host.ToMap();
		}

		[Fact]
		public void ATestAlertFromTheDebugMenuIsKeptInTheHerosRecord_AndOneWithoutADelayIsRefused()
		{
			m_Host.ToMap();
			int alerts = m_Host.Record().Alerts.Count;
			long now = System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
			GWMenuSystem popups = GWMenuSuperSystem.Inst.PopupMenuSystem;
			GoWApplication.CHEATS = true;
			try
			{
				DebugButton(m_Host, "Test Sending Alerts");
				m_Host.Until(() => popups.GetTopMenu() is DebugAlertsMenu && !popups.Transitioning);
			}
			finally
			{
				GoWApplication.CHEATS = false;
			}
			// The message, its delay in seconds, Submit: to the hero (current), of any tag.
			SettingsTests.Type(m_Host, "Your energy is full");
			m_Host.Press("down", 0.5f);
			SettingsTests.Type(m_Host, "30");
			m_Host.Press("down", 0.5f);
			m_Host.Press("confirm", 0.5f);
			m_Host.Until(() => m_Host.Record().Alerts.Count == alerts + 1);
			JToken alert = m_Host.Record().Alerts.Last;
			Assert.Equal("Your energy is full", (string)alert["Message"]);
			Assert.Equal("any", (string)alert["Tag"]);
			Assert.True((long)alert["Time"] >= now + 30000);
			// Right of Submit, past the users' and tags' choices, its close button.
			for (int i = 0; i < 3; i++)
				m_Host.Press("right", 0.5f);
			m_Host.Press("confirm", 0.5f);
			m_Host.Until(() => popups.GetTopMenu() == null);

			GWSimpleLoader.LoadAction("test_alert", new Dictionary<string, object> { { "Message", "Soon" }, { "Delay", "" }, { "Users", "current" }, { "Tags", "any" } });
			Assert.Contains("needs a message", m_Host.ErrorShown());
			Assert.Equal(alerts + 1, m_Host.Record().Alerts.Count);
			m_Host.ToMap();
		}
	}
}
