using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Tests.Battle;
using Xunit;

namespace Tests.Jobs
{
	/// <summary>
	/// The settings menu from the map (start): the alert tab's setting kept by update_settings, the
	/// account tab's e-mail menus (link_email, recover_account), and the language tab.
	/// </summary>
	[Collection(JobsCollection.Name)]
	public class SettingsTests
	{
		private readonly JobsHost m_Host;

		public SettingsTests(JobsHost host)
		{
			m_Host = host;
		}

		/// <summary>Opens the settings on the given tab: start, then the right bumper from the general tab.</summary>
		private SettingsMenu OpenSettings(SettingsMenu.TabType tab)
		{
			m_Host.ToMap();
			m_Host.Press("start", 1f);
			SettingsMenu settings = Assert.IsType<SettingsMenu>(m_Host.Primary.GetTopMenu());
			while (settings.ActiveTab != tab)
				m_Host.Press("rb", 0.5f);
			return settings;
		}

		/// <summary>The message or error dialog, once it shows.</summary>
		internal static MessageDialog Dialog(BattleHost host)
		{
			GWMenuSystem[] systems = { GWMenuSuperSystem.Inst.PopupMenuSystem, GWMenuSuperSystem.Inst.ErrorMenuSystem };
			host.Until(() => systems.Any(s => s.GetTopMenu() is MessageDialog && !s.Transitioning));
			return systems.Select(s => s.GetTopMenu()).OfType<MessageDialog>().First();
		}

		internal static void Type(BattleHost host, string text)
		{
			host.Press("confirm", 0.5f);
			host.Press("type " + text, 0.5f);
			host.Press("confirm", 0.5f);
		}

		[Fact]
		public void DeviceAlertsTurnedOnAreKeptInTheRecordAndHandedOutAtTheNextSignIn()
		{
			OpenSettings(SettingsMenu.TabType.Alert);
			Assert.Equal(new[] { 0, 0 }, m_Host.Record().Hero["NotificationsEnabled"].ToObject<int[]>());
			m_Host.Press("confirm", 1f);
			m_Host.Until(() => (int)m_Host.Record().Hero["NotificationsEnabled"][0] == 1);

			// A second start signs in with the same credentials and is handed the setting.
			GameServer.UserRecord record = m_Host.Record();
			JObject login = new JObject(new JProperty("functionName", "login_user"), new JProperty("username", record.Username), new JProperty("password", record.Password));
			using HttpClient http = new HttpClient();
			JObject reply = JObject.Parse(http.PostAsync(m_Host.Server.Url + "call_function", new StringContent(login.ToString(), Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result);
			Assert.Equal(1, (int)reply["result"]["pUser"]["NotificationsEnabled"][0]);
			Assert.All(reply["result"]["pNotificationData"], type => Assert.True((bool)type["Device"]));
		}

		[Fact]
		public void TheGraphicsTabsAnimationSpeedIsKeptOnTheDeviceAndItsSafeFrameOpens()
		{
			// The animation speed, the tab's third row: the next speed, applied with y, and back again.
			OpenSettings(SettingsMenu.TabType.Graphics);
			float speed = GWLocalSave.AnimationSpeed;
			foreach (string line in new[] { "down", "down", "right", "y" })
				m_Host.Press(line, 0.5f);
			Assert.NotEqual(speed, GWLocalSave.AnimationSpeed);
			m_Host.Press("left", 0.5f);
			m_Host.Press("y", 0.5f);
			Assert.Equal(speed, GWLocalSave.AnimationSpeed);

			// The aspect ratio button, below the toggles, opens the safe frame; confirm keeps it and goes back.
			for (int presses = 0; m_Host.Primary.GetTopMenu().SelectedElement.name != "AspectRatioButton"; presses++)
			{
				Assert.True(presses < 10);
				m_Host.Press("down", 0.5f);
			}
			m_Host.Press("confirm", 1f);
			Assert.IsType<SafeframeMenu>(m_Host.Primary.GetTopMenu());
			m_Host.Press("confirm", 1f);
			Assert.IsType<SettingsMenu>(m_Host.Primary.GetTopMenu());

			// The settings opened again set up their own toggles only: the closed menu's stay as they were.
			System.Collections.Generic.List<string> errors = new System.Collections.Generic.List<string>();
			UnityEngine.Application.LogCallback onLog = (condition, stackTrace, type) => { if (type == UnityEngine.LogType.Error) errors.Add(condition); };
			UnityEngine.Application.logMessageReceived += onLog;
			OpenSettings(SettingsMenu.TabType.General);
			UnityEngine.Application.logMessageReceived -= onLog;
			Assert.Empty(errors);
			m_Host.ToMap();
		}

		[Fact]
		public void AnEmailIsLinkedToTheAccountAndARecoveryForAnUnknownOneIsRefused()
		{
			OpenSettings(SettingsMenu.TabType.Account);
			// Register the device: the e-mail twice, submit, and yes.
			m_Host.Press("confirm", 1f);
			Assert.IsType<RegisterDeviceMenu>(m_Host.Primary.GetTopMenu());
			Type(m_Host, "hero@example.com");
			m_Host.Press("down", 0.5f);
			Type(m_Host, "hero@example.com");
			m_Host.Press("down", 0.5f);
			m_Host.Press("confirm", 0.5f);
			Dialog(m_Host);
			m_Host.Press("right", 0.5f);
			m_Host.Press("confirm", 1f);
			Assert.Contains("Your e-mail address is linked to your account.", Dialog(m_Host).Message.text);
			Assert.Equal("hero@example.com", (string)m_Host.Record().Hero["Email"]);
			Assert.True((bool)m_Host.Record().Hero["EmailLinked"]);
			m_Host.Press("confirm", 1f);

			// Show the password, two rows down: the e-mail and the password the record holds.
			m_Host.Press("down", 0.5f);
			m_Host.Press("down", 0.5f);
			m_Host.Press("confirm", 1f);
			ShowPasswordMenu shown = Assert.IsType<ShowPasswordMenu>(m_Host.Primary.GetTopMenu());
			Assert.Equal("hero@example.com", shown.EmailDisplay.InputField.value);
			Assert.Equal(m_Host.Record().Password, shown.PasswordDisplay.InputField.value);
			m_Host.Press("back", 1f);

			// The Google Play sign-in, below: the stand-in never signs in, so the game tells of the timeout.
			m_Host.Press("down", 0.5f);
			m_Host.Press("confirm", 1f);
			Assert.Contains("Google Play", Dialog(m_Host).Title.text);
			// OK closes it once the loading screen the sign-in showed is gone.
			for (int presses = 0; GWMenuSuperSystem.Inst.ErrorMenuSystem.GetTopMenu() != null; presses++)
			{
				Assert.True(presses < 5);
				m_Host.Press("confirm", 1f);
			}

			// The tab, shown again, selects its first row. Link an account, the second, then its recovery button,
			// right of Submit, with an e-mail no account has.
			Assert.Equal("RegisterButton", m_Host.Primary.GetTopMenu().SelectedElement.name);
			m_Host.Press("down", 0.5f);
			m_Host.Press("confirm", 1f);
			Assert.IsType<LinkAccountMenu>(m_Host.Primary.GetTopMenu());
			foreach (string line in new[] { "down", "down", "right", "confirm" })
				m_Host.Press(line, 0.5f);
			Assert.IsType<RecoverAccountMenu>(m_Host.Primary.GetTopMenu());
			Type(m_Host, "nobody@example.com");
			m_Host.Press("down", 0.5f);
			m_Host.Press("confirm", 1f);
			Assert.Contains("No account is linked to nobody@example.com.", Dialog(m_Host).Message.text);
			m_Host.Press("confirm", 1f);
			Assert.IsType<RecoverAccountMenu>(m_Host.Primary.GetTopMenu());
		}

		[Fact]
		public void TheLanguageTabSwitchesToTheServersFrenchFileAndBack()
		{
			// The tab selects English first; French is below it. The game reloads in the new language,
			// back to the map, whose mode label (in buttons mode it names the map mode) shows the language's text.
			foreach ((string move, LocalizationMgr.Languages language, string label) in new[] { ("down", LocalizationMgr.Languages.French, "Carte"), ("wait 0", LocalizationMgr.Languages.English, "Map") })
			{
				OpenSettings(SettingsMenu.TabType.Language);
				m_Host.Press(move, 0.5f);
				m_Host.Press("confirm", 1f);
				Dialog(m_Host);
				m_Host.Press("right", 0.5f);
				m_Host.Press("confirm", 1f);
				m_Host.Until(() => LocalizationMgr.Inst.Language == language && m_Host.Primary.GetTopMenu() is WorldMap, 120);
				m_Host.ToMap();
				Assert.Equal(label, ((WorldMap)m_Host.Primary.GetTopMenu()).NavigationButton.text);
			}
		}
	}
}
