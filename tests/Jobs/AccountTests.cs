using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Tests.Battle;
using Xunit;

namespace Tests.Jobs
{
	/// <summary>A device that takes over another account signs the game in to it, so it has a game of its own.</summary>
	[CollectionDefinition(Name)]
	public sealed class AccountCollection : ICollectionFixture<BattleHost>
	{
		public const string Name = "Account";
	}

	/// <summary>
	/// The start screen's account copy (y, copy_account), and its account link (x): a device takes over the
	/// account an e-mail is linked to, through get_other_account, the overwrite menu and override_user, and signs in to it.
	/// </summary>
	[Collection(AccountCollection.Name)]
	public class AccountTests
	{
		private readonly BattleHost m_Host;

		public AccountTests(BattleHost host)
		{
			m_Host = host;
		}

		private static GWMenu Top => GWMenuSuperSystem.Inst.PrimaryMenuSystem.GetTopMenu();

		[Fact]
		public void ANewDeviceTakesOverTheAccountItsEmailIsLinkedToAndKeepsItsHero()
		{
			// The first player's account is linked to an e-mail, as the settings' register menu links it.
			GameServer.UserRecord first = m_Host.Record();
			GWRegisterAccountLoader.Inst.DoRequest("first@example.com", "first@example.com");
			m_Host.Until(() => (string)m_Host.Record().Hero["Email"] == "first@example.com");

			// Its device alerts turned on (update_settings), which a new hero has off.
			GWGameState.Inst.UserData.NotificationsEnabled[0] = 1;
			GWLoaderMgr.Inst.GetLoader(typeof(GWUpdateSettingsLoader)).Load();
			m_Host.Until(() => (int)m_Host.Record().Hero["NotificationsEnabled"][0] == 1);

			// The device starts over as a new user (the debug login menu's way), on the start screen; the run's
			// server has a master password, so the start screen offers the copy.
			m_Host.Server.MasterPassword = "master of this run";
			GWMaster.Inst.CreateNewUser();
			bool OnStartScreen() => GWGameState.Inst.UserData != null && GWGameState.Inst.UserData.Id != first.Username && Top is EngagementMenu engagement && engagement.LoginGroup.activeInHierarchy && !engagement.InputBlocked;
			m_Host.Until(OnStartScreen);
			string device = GWGameState.Inst.UserData.Id;

			// y copies the first account, by its name code and password, into the device's (copy_account).
			m_Host.Press("y", 1f);
			m_Host.Until(() => Top is CopyAccountMenu copy && !copy.InputBlocked);
			foreach (string text in new[] { (string)first.Hero["NameCode"], first.Password, "master of this run" })
			{
				SettingsTests.Type(m_Host, text);
				m_Host.Press("down", 0.5f);
			}
			m_Host.Press("down", 0.5f);
			m_Host.Press("confirm", 1f);
			Assert.Contains(LocalizationMgr.GetText("[LINK_ACCOUNT_SUCCESS]"), SettingsTests.Dialog(m_Host).Message.text);
			m_Host.Press("confirm", 1f);
			m_Host.Until(OnStartScreen);
			Assert.Equal(device, GWGameState.Inst.UserData.Id);
			Assert.Equal(1, GWGameState.Inst.UserData.NotificationsEnabled[0]);

			// A wrong master password, or an environment this server holds no accounts of, copies nothing.
			using (HttpClient http = new HttpClient())
				foreach ((string master, string environment) in new[] { ("not the master", "Production"), ("master of this run", "Staging") })
				{
					JObject copy = new JObject(new JProperty("functionName", "copy_account"), new JProperty("username", first.Username), new JProperty("password", first.Password),
						new JProperty("NameCode", GWGameState.Inst.UserData.NameCode), new JProperty("OtherPassword", GWGameState.Inst.UserCredentials.password), new JProperty("MasterPassword", master), new JProperty("Environment", environment));
					JObject reply = JObject.Parse(http.PostAsync(m_Host.Server.Url + "call_function", new StringContent(copy.ToString(), Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result);
					Assert.Null(reply["result"]);
					Assert.NotNull(reply["error"]);
				}
			m_Host.Press("x", 1f);
			m_Host.Until(() => Top is LinkAccountMenu link && !link.InputBlocked);
			SettingsTests.Type(m_Host, "first@example.com");
			m_Host.Press("down", 0.5f);
			SettingsTests.Type(m_Host, first.Password);
			m_Host.Press("down", 0.5f);
			m_Host.Press("confirm", 1f);

			// The overwrite menu: the button right of Submit keeps the linked account's own save; yes.
			m_Host.Until(() => Top is OverwriteAccountMenu && !GWMenuSuperSystem.Inst.PrimaryMenuSystem.Transitioning);
			m_Host.Press("right", 0.5f);
			m_Host.Press("confirm", 0.5f);
			SettingsTests.Dialog(m_Host);
			m_Host.Press("right", 0.5f);
			m_Host.Press("confirm", 1f);
			Assert.Contains(LocalizationMgr.GetText("[LINK_ACCOUNT_SUCCESS]"), SettingsTests.Dialog(m_Host).Message.text);
			m_Host.Press("confirm", 1f);

			// The game reloads signed in to the first account, whose hero the server kept.
			m_Host.Until(() => GWGameState.Inst.UserData != null && GWGameState.Inst.UserData.Id == first.Username && Top is EngagementMenu);
			Assert.Equal(first.Username, GWGameState.Inst.UserCredentials.username);
			Assert.Equal((string)first.Hero["NameCode"], (string)m_Host.Record().Hero["NameCode"]);
		}
	}
}
