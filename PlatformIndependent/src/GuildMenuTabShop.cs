/*
 * Builds the guild shop tab from the guild shop data and keeps the store open only while the tab
 * is active. Awake starts loading, which waits for all shop data, fills the entries and sets
 * isInited. OpenStoreIfReady then opens the store once the tab is both loaded and active,
 * whichever of load completion or Activate comes last, and Deactivate closes it. The shopOpen flag
 * pairs each open with a single close.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GuildMenuTabShop : ShopBaseTabMenu
{
  public UILabel failedText;
  public GuildMenu.GuildTabs GuildTabType = GuildMenu.GuildTabs.Shop;
  protected override int TabIndex {
    get {
      return (int)GuildTabType;
    }
  }
  protected bool isInited = false;
  protected  bool shopOpen = false;

  public override void OnEnter()
  {
    base.OnEnter();
    RefreshData();
  }

  void Awake()
  {    
    // The coroutine is run by GWGameState.Inst rather than by this tab.
    GWGameState.Inst.StartCoroutine(InitStoreData());
  }

  public IEnumerator InitStoreData()
  {  
    isInited = false;
    while (!GWShopDataMgr.IsAllShopDataReady)
      yield return null;

    GWShopData[] data = GWShopDataMgr.Inst.GetShopDataForTab(GWShopData.Tabs.Guild);
    // With no guild data, failedText stays visible, yet isInited is still set afterwards.
    if (data == null || data.Length == 0)
    {
      yield return null;
    }
    else
    {
      failedText.gameObject.SetActive(false);
      yield return InitStoreData(data as GWShopData[]);
    }
    for (int i = 0; i < shopListEntries.Count; i++)
      shopListEntries[i].Init(Menu);
    isInited = true;
    OpenStoreIfReady();
  }

  protected void OpenStoreIfReady()
  {

    if (!isInited || shopOpen || !gameObject.activeInHierarchy)
      return;

    GWShopDataMgr.OpenStore();
    shopOpen = true;
    Sizer.ForceRefresh();
    ScrollingList.ScrollView.UpdatePosition();
    ScrollingList.GetComponentInChildren<UIScrollView>().UpdateScrollbars();
  }
  protected void CloseStore()
  {    
    if (!shopOpen)
      return;
    
		GWShopDataMgr.CloseStore(true);
    shopOpen = false;
  }
  public override void Activate()
  {
    base.Activate();
    ScrollingList.ScrollView.GetComponent<UIPanel>().depth = ParentTabPanelMenu.GetComponent<UIPanel>().depth + 1;
    OpenStoreIfReady();
  }
  public override void Deactivate()
  {
    base.Deactivate();

    CloseStore();
  }
}
