using System.Collections;
using System.Linq;
using Xunit;

namespace Tests.Jobs
{
	/// <summary>A guild member's next sign-in: the login brings the hero's guild, before any guild menu loads it.</summary>
	[Collection(JobsCollection.Name)]
	public class GuildMemberStartTests
	{
		private readonly JobsHost m_Host;

		public GuildMemberStartTests(JobsHost host)
		{
			m_Host = host;
		}

		/// <summary>The map signs in again through the game's login loader (login_user).</summary>
		public static void SignInAgain(JobsHost host)
		{
			bool signedIn = false;
			IEnumerator SignIn()
			{
				yield return ((WorldMap)host.Primary.GetTopMenu()).ReloadLoginData(true);
				signedIn = true;
			}
			GWGameState.Inst.StartCoroutine(SignIn());
			host.Until(() => signedIn);
		}

		[Fact]
		public void AGuildMembersNextSignInOpensTheKeysMenuWithItsGuildChestsLevel()
		{
			m_Host.ToMap();
			// Alone, the hero founds a guild first, as the create guild menu does (and disbands it at the end).
			bool founded = !GWGameState.Inst.UserData.IsInGuild;
			if (founded)
			{
				GWCreateGuildLoader.DoRequest("Keys Keep");
				m_Host.Until(() => GWGameState.Inst.UserData.IsInGuild);
			}

			// The map signs in again through the game's login loader (login_user), as it does an hour on and as a new
			// start does: the game's guild is the login's.
			string session = m_Host.Record().SessionToken;
			SignInAgain(m_Host);
			Assert.NotEqual(session, m_Host.Record().SessionToken);

			// The keys menu's guild chest shows the guild's chest level (its record's, one up: level 0 shows as 1; a guild
			// founded before, by another test, may have claimed seals since).
			m_Host.MapButton("ChestButton");
			KeysMenu keys = Assert.IsType<KeysMenu>(m_Host.Primary.GetTopMenu());
			m_Host.Until(() => keys.SelectedElement is ChestButton);
			ChestButton guildChest = keys.GetComponentsInChildren<ChestButton>().Single(b => b.Title.text == LocalizationMgr.GetText("[KEYTYPE_5_TITLE]"));
			string guild = System.IO.File.ReadAllText(System.IO.Path.Combine(m_Host.Dir, "server", "guilds", m_Host.Record().Hero["GuildId"] + ".json"));
			Assert.Equal("Guild chest level " + (((int?)Newtonsoft.Json.Linq.JObject.Parse(guild)["ChestLevel"] ?? 0) + 1), guildChest.Subtitle.text);

			m_Host.ToMap();
			if (founded)
			{
				GWDisbandGuildLoader.DoRequest();
				m_Host.Until(() => !GWGameState.Inst.UserData.IsInGuild);
			}
		}
	}
}
