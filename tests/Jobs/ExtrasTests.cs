using Xunit;

namespace Tests.Jobs
{
	/// <summary>Photo mode and the credits, from the pad.</summary>
	[Collection(JobsCollection.Name)]
	public class ExtrasTests
	{
		private readonly JobsHost m_Host;

		public ExtrasTests(JobsHost host)
		{
			m_Host = host;
		}

		[Fact]
		public void TheDebugTroopsTabOpensPhotoModeOnATroop()
		{
			m_Host.ToMap();
			GoWApplication.CHEATS = true;
			try
			{
				DebugTests.OpenDebugMenu(m_Host, DebugTabMenu.TabType.Troops);
				// Open Photo Mode is the list's last entry (up from the first); right picks its troops mode.
				m_Host.Press("up", 0.5f);
				m_Host.Press("right", 0.5f);
				m_Host.Press("confirm", 2f);
				m_Host.Until(() => m_Host.Primary.GetTopMenu() is PhotoModeMenu && !m_Host.Primary.Transitioning);
				// It shows its troop: the name and the stats.
				PhotoModeMenu photo = (PhotoModeMenu)m_Host.Primary.GetTopMenu();
				GWTroopData troop = GWGameState.Inst.TroopDataMgr.GetTroopData(photo.CurrentItemId);
				Assert.Equal(troop.LocalizedName, photo.Name.text);
				Assert.True(photo.StatsDisplay.HolderObject.gameObject.activeSelf);
				Assert.Null(GWMenuSuperSystem.Inst.DebugMenuSystem.GetTopMenu());
				// Its debug pickers are hidden with their area, so right moves none of them.
				System.Collections.Generic.List<string> exceptions = new System.Collections.Generic.List<string>();
				UnityEngine.Application.LogCallback onLog = (condition, stackTrace, type) => { if (type == UnityEngine.LogType.Exception) exceptions.Add(condition); };
				UnityEngine.Application.logMessageReceived += onLog;
				m_Host.Press("right", 0.5f);
				UnityEngine.Application.logMessageReceived -= onLog;
				Assert.Empty(exceptions);
				m_Host.Press("back", 2f);
				Assert.Null(m_Host.Primary.FindMenuByType(typeof(PhotoModeMenu)));
			}
			finally
			{
				GoWApplication.CHEATS = false;
			}
		}

		[Fact]
		public void TheKeysMenusHelpOpensItsPageInTheWebViewUntilBack()
		{
			m_Host.ToMap();
			m_Host.MapButton("ChestButton");
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is KeysMenu && !m_Host.Primary.Transitioning);
			// l3 asks for the help page the status file names (the server's /help/chests); the view opens once it has loaded.
			GWMenuSystem webView = GWMenuSuperSystem.Inst.WebViewMenuSystem;
			m_Host.Press("l3", 1f);
			m_Host.Until(() => webView.GetTopMenu() is WebViewMenu && !webView.Transitioning && GWMenuSuperSystem.Inst.LoadingMenuSystem.GetTopMenu() == null);
			Assert.IsType<KeysMenu>(m_Host.Primary.GetTopMenu());
			m_Host.Press("back", 2f);
			m_Host.Until(() => webView.GetTopMenu() == null && !webView.Transitioning);
			Assert.IsType<KeysMenu>(m_Host.Primary.GetTopMenu());
		}

		[Fact]
		public void TheSettingsLinksTabsCreditsScrollUntilBack()
		{
			m_Host.ToMap();
			m_Host.Press("start", 1f);
			SettingsMenu settings = Assert.IsType<SettingsMenu>(m_Host.Primary.GetTopMenu());
			while (settings.ActiveTab != SettingsMenu.TabType.Links)
				m_Host.Press("rb", 0.5f);
			m_Host.Press("confirm", 2f);
			CreditsMenu credits = Assert.IsType<CreditsMenu>(m_Host.Primary.GetTopMenu());
			Assert.Contains(credits.EntryGroup.GetComponentsInChildren<UILabel>(false), label => label.text == "The game's client code");
			float y = credits.EntryGroup.transform.localPosition.y;
			m_Host.Press("wait", 2f);
			Assert.True(credits.EntryGroup.transform.localPosition.y > y);
			m_Host.Press("back", 2f);
			Assert.IsType<SettingsMenu>(m_Host.Primary.GetTopMenu());
		}
	}
}
