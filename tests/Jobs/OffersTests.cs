using GameServer;
using Xunit;

namespace Tests.Jobs
{
	[Collection(JobsCollection.Name)]
	public class OffersTests
	{
		private readonly JobsHost m_Host;

		public OffersTests(JobsHost host)
		{
			m_Host = host;
		}

		[Fact]
		public void TheOffersListTheStoresBundleAndTheVIPRewardIsPaidOnceADay()
		{
			m_Host.ToMap();
			m_Host.Until(() => GWShopDataMgr.IsAllShopDataReady, 30);
			m_Host.MapButton("OffersButton");
			OffersMenu offers = null;
			m_Host.Until(() => (offers = m_Host.Primary.GetTopMenu() as OffersMenu) != null && !offers.InputBlocked);
			// The bundles' tab shows the week's bundle of get_store_data.
			Assert.Equal(OffersMenu.TabTypes.BundlePacks, offers.ActiveTab);
			OfferBundleDisplay bundle = offers.ActivePanel.GetComponentInChildren<OfferBundleDisplay>();
			Assert.Equal("weekly_bundle", bundle.Data.ShopData.Code);
			m_Host.ToMap();

			// A VIP level (the debug menu's cheat), which the shop's VIP menu shows.
			UserRecord before = m_Host.Record();
			GWSubmitCheatLoader.DoRequest("viplevel_1");
			m_Host.Until(() => GWGameState.Inst.UserData.VIPLevel == 1);
			m_Host.MapButton("ShopButton");
			m_Host.Press("x", 1f);
			VIPInfoMenu vip = Assert.IsType<VIPInfoMenu>(m_Host.Primary.GetTopMenu());
			Assert.Equal("1", vip.Progress.Current.text);
			m_Host.ToMap();

			// Its daily reward, a glory key, is paid once; a second the same day is refused.
			GWSimpleLoader.LoadAction("collect_vip");
			m_Host.Until(() => m_Host.Record().LastVIPCollectTime > 0);
			UserRecord after = m_Host.Record();
			Assert.Equal((int)before.Hero["KeyTypes"][1] + 1, (int)after.Hero["KeyTypes"][1]);
			m_Host.Until(() => !GWLoader.LoaderIsBusy);
			GWSimpleLoader.LoadAction("collect_vip");
			Assert.Contains("collected already", m_Host.ErrorShown());
			Assert.Equal((int)after.Hero["KeyTypes"][1], (int)m_Host.Record().Hero["KeyTypes"][1]);
		}

		[Fact]
		public void TheShopsFlashOfferShowsOnce_AndItsButtonOpensIt_ForRealMoneyNotPaid()
		{
			m_Host.ToMap();
			// The boot's first map showed the shop's running offer (flash_offer_seen): no display of it is left.
			UserRecord before = m_Host.Record();
			Assert.Equal(0, (int)before.Hero["RunningOffers"]["Gem Pouch"]["DisplaysRemaining"]);

			// Up from the map's offers button, its button opens it; its purchase, for real money, is declined.
			m_Host.MapButton("OffersButton", "up");
			FlashOfferButton button = Assert.IsType<FlashOfferButton>(((WorldMap)m_Host.Primary.GetTopMenu()).SelectedElement);
			// Its timer counts down the offer's own 48 hours from the sign-in that handed it out.
			m_Host.Until(() => button.TimeRemaining.text != string.Empty);
			Assert.InRange(int.Parse(button.TimeRemaining.text.Split(':')[0]), 0, 47);
			m_Host.Press("confirm", 2f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is PopupOfferMenu popup && !popup.InputBlocked);
			m_Host.Press("confirm", 2f);
			m_Host.Until(() => !PlatformIndependent.IAPManager.Inst.IsPurchasing && m_Host.Primary.GetTopMenu() is WorldMap);
			UserRecord after = m_Host.Record();
			Assert.Equal((int)before.Hero["Gems"], (int)after.Hero["Gems"]);
			Assert.Equal(1, (int)after.Hero["RunningOffers"]["Gem Pouch"]["RemainingPurchases"]);
			// Down, back in the map's row of buttons.
			m_Host.Press("down", 1f);
		}
	}
}
