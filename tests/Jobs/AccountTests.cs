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
	/// The start screen's account link (x): a device takes over the account an e-mail is linked to, through
	/// get_other_account, the overwrite menu and override_user, and signs in to it.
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

			// The device starts over as a new user (the debug login menu's way), on the start screen.
			GWMaster.Inst.CreateNewUser();
			m_Host.Until(() => GWGameState.Inst.UserData != null && GWGameState.Inst.UserData.Id != first.Username && Top is EngagementMenu engagement && engagement.LoginGroup.activeInHierarchy && !engagement.InputBlocked);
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
			Assert.Contains("[LINK_ACCOUNT_SUCCESS]", SettingsTests.Dialog(m_Host).Message.text);
			m_Host.Press("confirm", 1f);

			// The game reloads signed in to the first account, whose hero the server kept.
			m_Host.Until(() => GWGameState.Inst.UserData != null && GWGameState.Inst.UserData.Id == first.Username && Top is EngagementMenu);
			Assert.Equal(first.Username, GWGameState.Inst.UserCredentials.username);
			Assert.Equal((string)first.Hero["NameCode"], (string)m_Host.Record().Hero["NameCode"]);
		}
	}
}
