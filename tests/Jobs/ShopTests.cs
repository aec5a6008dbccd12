using GameServer;
using Xunit;

namespace Tests.Jobs
{
	[Collection(JobsCollection.Name)]
	public class ShopTests
	{
		private readonly JobsHost m_Host;

		public ShopTests(JobsHost host)
		{
			m_Host = host;
		}

		[Fact]
		public void AnItemForGemsIsDeliveredAndAnItemForRealMoneyIsNotPaid()
		{
			m_Host.ToMap();
			// The map asks for the shop's items while it has none.
			m_Host.Until(() => GWShopDataMgr.Inst.ShopDatas != null, 30);
			UserRecord before = m_Host.Record();
			m_Host.MapButton("ShopButton");
			ShopMenu shop = Assert.IsType<ShopMenu>(m_Host.Primary.GetTopMenu());

			// Its VIP button shows the record's VIP level.
			m_Host.Press("x", 1f);
			VIPInfoMenu vip = Assert.IsType<VIPInfoMenu>(m_Host.Primary.GetTopMenu());
			Assert.Equal(((int)before.Hero["VIPLevel"]).ToString(), vip.Progress.Current.text);
			m_Host.Press("back", 1f);

			// The gems tab's gem pouch is sold for real money: the store declines, the popup closes
			// and nothing comes.
			Assert.Equal(GWShopData.Tabs.Gems, shop.ActiveTab);
			m_Host.Press("confirm", 1f);
			Assert.IsType<PurchasePopupMenu>(m_Host.Primary.GetTopMenu());
			m_Host.Press("confirm", 2f);
			m_Host.Until(() => !PlatformIndependent.IAPManager.Inst.IsPurchasing && m_Host.Primary.GetTopMenu() == shop);
			Assert.Equal((int)before.Hero["Gems"], (int)m_Host.Record().Hero["Gems"]);

			// The gold tab's first item, a sack of 1,000 gold for 10 gems.
			m_Host.Press("rb", 1f);
			Assert.Equal(GWShopData.Tabs.Gold, shop.ActiveTab);
			m_Host.Press("confirm", 1f);
			m_Host.Press("confirm", 2f);
			m_Host.Until(() => m_Host.Primary.GetTopMenu() is UnlocksListMenu);
			UserRecord after = m_Host.Record();
			Assert.Equal((int)before.Hero["Gems"] - 10, (int)after.Hero["Gems"]);
			Assert.Equal((int)before.Hero["Gold"] + 1000, (int)after.Hero["Gold"]);
		}

		[Fact]
		public void ItemsTheGemsDoNotPayForAreRefused()
		{
			m_Host.ToMap();
			m_Host.Until(() => GWShopDataMgr.Inst.ShopDatas != null, 30);
			UserRecord before = m_Host.Record();
			// Ten soul jars cost 200 gems.
			GWDoItemPurchaseLoader.Inst.DoRequestLocal(GWShopDataMgr.Inst.GetShopData("Soul Jar"), null, 10);
			Assert.Contains("Not enough gems", m_Host.ErrorShown());
			UserRecord after = m_Host.Record();
			Assert.Equal((int)before.Hero["Gems"], (int)after.Hero["Gems"]);
			Assert.Equal((int)before.Hero["Souls"], (int)after.Hero["Souls"]);
		}
	}
}
