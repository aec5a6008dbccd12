using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Jobs
{
	[Collection(JobsCollection.Name)]
	public class GuildTests
	{
		private readonly JobsHost m_Host;

		public GuildTests(JobsHost host)
		{
			m_Host = host;
		}

		[Fact]
		public void AGuildIsCreatedFromTheMapsGuildButtonForItsGold()
		{
			m_Host.ToMap();
			int gold = (int)m_Host.Record().Hero["Gold"];

			// A player in no guild is offered to join one or, on the right, to create one for its gold.
			m_Host.MapButton("GuildButton");
			Assert.Equal(BaseChoiceMenu.MenuType.GuildNone, Assert.IsType<BaseChoiceMenu>(m_Host.Primary.GetTopMenu()).Type);
			m_Host.Press("right", 1f);
			m_Host.Press("confirm", 2f);
			CreateGuildMenu create = Assert.IsType<CreateGuildMenu>(m_Host.Primary.GetTopMenu());

			// The name typed is checked against the guilds' names (download_guild_names) before it is sent.
			foreach (string line in new[] { "confirm", "type Dragons Den", "confirm", "down" })
				m_Host.Press(line, 1f);
			m_Host.Until(() => create.NameIsGood);
			m_Host.Press("confirm", 2f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is GuildPopup && !m_Host.Primary.Transitioning);
			Assert.Equal("Dragons Den", ((GuildPopup)m_Host.Primary.GetTopMenu()).Title.text);

			// The founder leads the guild, which has its record on the server; the gold is paid.
			JObject hero = m_Host.Record().Hero;
			Assert.Equal(gold - 500, (int)hero["Gold"]);
			Assert.Equal(1, (int)hero["GuildRank"]);
			Assert.Equal("Dragons Den", (string)hero["GuildName"]);
			Assert.True(File.Exists(Path.Combine(m_Host.Dir, "server", "guilds", hero["GuildId"] + ".json")));
			m_Host.ToMap();
		}
	}
}
