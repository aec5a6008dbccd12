/*
 * Runs the mailbox screen. On Start it fetches mail tabs from the server and falls back to an
 * inbox tab and a collected tab when none come back. It shows one tab button per tab and opens the
 * first non-collected tab that has mail. CreateMailList builds a vertical list of items for the
 * active tab. Opening one mail or claiming all returns tab data that is merged into MailTabArray,
 * after which claimed items are animated out and the list closes up. The Busy flag blocks input
 * and new requests while a load, open, removal or close runs. MailItems, the scroll list entries
 * and SelectedItemIndex stay aligned by index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

public class MailMenu : GWMenu {
	public GWButtonScrollingList ScrollList;
	public int NumVisibleItems;
	public UILabel NoMailMsg;
	public UILabel MailAmountMessage;
    public UILabel MailCollectedAmountMessage;
    public UILabel MailLimitMessage;
	public GameObject MailItemPrefab;
	public MailOpenMenu MailOpenPrefab;
    public GameObject ClaimAllButtonGroup;
    public GWFlatTabButtons TabButtonParent;
    public UISprite[] MailBadges;
    public UILabel[] MailBadgeLabels;

    /// <summary>
    /// Backing store for MailTabArray; after the first assignment, later ones merge into it by name
    /// instead of replacing it.
    /// </summary>
    private MailTab[] _MailTabArray;
    private const float REMOVE_ALL_MAIL_DELAY_TIME = 0.2f;

    int ActiveTabIndex = 0;
    /// <summary>
    /// Vertical step between mail items, measured from the first item built. CreateMailList,
    /// RemoveSelectedItem and ReformatExistingMailItems position items from it, and
    /// RemoveAllMailItems uses it as the sideways slide distance.
    /// </summary>
    float mailItemInterval;

	private List<MailItemElement> MailItems = new List<MailItemElement>();

	int SelectedItemIndex {
		get; set;
	}
	bool Busy {
		get; set;
	}
	bool SendingAcceptMail {
		get; set;
	}
    MailTab[] MailTabArray {
        get
        {
            return _MailTabArray;
        }
        set
        {
            // After the first assignment the array's length and order stay fixed. An incoming tab
            // replaces every slot with the same Name, a slot with no match loses its mail and
            // badge, and incoming names not already present are dropped. E.g. old [Inbox,
            // Collected] with new [Inbox] keeps Collected but empties it. Badges are redrawn in
            // every case.
            if (_MailTabArray == null) {
                _MailTabArray = value;
            } else {
                bool[] checkSize = new bool[_MailTabArray.Length];
                foreach (var tab in value) {
                    for (int i = 0; i < _MailTabArray.Length; i++) {
                        if (_MailTabArray[i].Name == tab.Name) {
                            _MailTabArray[i] = tab;
                            checkSize[i] = true;
                        }
                    }
                }
                for (int i = 0; i < checkSize.Length; i++ ) {
                    if (!checkSize[i]) {
                        _MailTabArray[i].Badge = false;
                        _MailTabArray[i].MailArray = new MailData[0];
                    }
                }
            }
            UpdateMailTabBadges();
        }
    }
    public bool IsShowingCollectedMail {
        // Valid only while ActiveTabIndex lies within the tab array.
        get { return MailTabArray != null && MailTabArray[ActiveTabIndex].IsCollectedMailTab(); }
    }
	public override bool InputBlocked {
		get { return base.InputBlocked || Busy; }
	}
    /// <summary>
    /// True only outside the collected tab and when at least one listed item is claimable. It
    /// decides whether the claim-all button shows, and the West button only claims while that
    /// button is showing.
    /// </summary>
    bool ShowClaimAllPrompt {
        get
        {
            if (IsShowingCollectedMail) return false;

            var numMailToClaim = 0;
            for (var i = 0; i < MailItems.Count; i++) {
                if (!MailItems[i].MailData.IsClaimable) continue;

                numMailToClaim++;
            }

            return numMailToClaim > 0;
        }
    }

    [UsedImplicitly]
	void Start() {
        // Everything stays hidden until GetMail fills in the active tab.
        SelectedItemIndex = 0;
        MailAmountMessage.gameObject.SetActive(false);
        MailLimitMessage.gameObject.SetActive(false);
        MailCollectedAmountMessage.gameObject.SetActive(false);
        NoMailMsg.gameObject.SetActive(false);
        ClaimAllButtonGroup.SetActive(false);
        foreach (var tab in TabButtonParent.Toggles) {
            tab.gameObject.SetActive(false);
        }
        StartCoroutine(GetMail());
	}

    IEnumerator GetMail() {
        Busy = true;
        yield return DoWithLoadingScreen(GWSimpleLoader.LoadAction("get_mail", null, null));
        // A null result leaves the backing field null, so the fallback below goes through the
        // setter as a first assignment.
        MailTabArray = GWSimpleLoader.Inst.Results.MailTabArray;
        if (MailTabArray == null) {
            var defaultTabs = new MailTab[2];
            defaultTabs[0] = new MailTab() {
                Name = "[INBOX]",
                MailArray = GWSimpleLoader.Inst.Results.Mail
            };
            defaultTabs[1] = new MailTab() {
                Name = "[COLLECTED]",
                MailArray = GWSimpleLoader.Inst.Results.MailCollected
            };
            MailTabArray = defaultTabs;
        }

        DebugCompareMailRewards();

        var firstTabWithMail = -1;
        // Toggles beyond the tab count are hidden. Each shown toggle gets a press handler
        // capturing its own copy of the index, since a lambda capturing the loop variable would
        // see its final value.
        for (var i = 0; i < TabButtonParent.Toggles.Count; i++) {
            var toggle = TabButtonParent.Toggles.ElementAtOrDefault(i);
            if (toggle) {
                if (i < MailTabArray.Length) {
                    var mailTab = MailTabArray[i];
                
                    toggle.gameObject.SetActive(true);
                    toggle.Label.TextId(mailTab.Name);

                    var trigger = toggle.GetComponent<UIEventTrigger>();
                    if (trigger != null) {
                        var tabIndex = i;
                        EventDelegate.Add(trigger.onPress, () => { ShowMailbox(tabIndex); });
                    }
                    if (firstTabWithMail < 0 && mailTab.MailArray != null && mailTab.MailArray.Length > 0 && !mailTab.IsCollectedMailTab()) {
                        firstTabWithMail = i;
                    }
                } else {
                    toggle.gameObject.SetActive(false);
                }
            }
        }

        // When no non-collected tab holds mail, -1 becomes 0 and the first tab is shown.
        firstTabWithMail = Mathf.Max(firstTabWithMail, 0);
        ShowMailbox(firstTabWithMail);
        TabButtonParent.Toggles[firstTabWithMail].Toggled = true;
        Busy = false;
    }

    static void DebugCompareMailRewards() {
    }

    protected void CreateMailList(MailTab mailTabData) {
        MailData[] mailData = mailTabData.MailArray;
        bool isCollectedMail = mailTabData.IsCollectedMailTab();

        if (MailItems != null) {
		    MailItems.Clear();
            ScrollList.ClearEntries();                   
        }

        if (mailTabData.MailArray != null) {
            var firstIter = true;
            var dragScrollView = ScrollList.GetComponent<UIDragScrollView>();
		    for (int i = 0; i < mailData.Length; i++) {
                var newMailItem = CreateMailItem(i);
                newMailItem.Init(this);
                newMailItem.InitMailData(mailData[i], isCollectedMail);
                newMailItem.name = "Item: " + i;
                newMailItem.ParentDragScrollView = dragScrollView;
                ScrollList.AddNewEntry(newMailItem, true, true, true);
            
                // The interval is measured once from the first item and reused for all, so items
                // are treated as equal height. E.g. an interval of 120 puts item 3 at y -360.
                mailItemInterval = firstIter ? HelperFunctions.CalculateHeightInterval(newMailItem.Background, ScrollList.ItemSizer.ItemSpacing, true) : mailItemInterval;
                firstIter = false;
				newMailItem.transform.localPosition = new Vector3(0, -(i * mailItemInterval));

				// Items are chained up and down for controller navigation, with no wrap from last
				// to first.
				if(i > 0)
				{
                    newMailItem.LinkUp = MailItems.Last();
					MailItems.Last().LinkDown = newMailItem;
				}

				MailItems.Add(newMailItem);
			}
            
            UpdateMailAmountMessage(isCollectedMail);
            if(MailItems.Count > 0) {
                SelectedElement = MailItems[0];
                ScrollList.ItemSizer.RefreshPositions();
                ScrollList.SetShownEntryIndex(0);
                ScrollList.UpdateBounds();
                ScrollList.KeepShownEntryOnscreen();
            }
            else {
                ScrollList.UpdateBounds();
            }
        }
        ClaimAllButtonGroup.SetActive(ShowClaimAllPrompt);
	}
    private int GetTotalMailCount() {
        int mailCount = 0;
        foreach (var tab in MailTabArray) {
            if (!tab.IsCollectedMailTab()) {
                // Counts mail in every non-collected tab, not only the active one.
                foreach (var mail in tab.MailArray) {
                    mailCount++;
                }
            }
        }
        return mailCount;
    }
    MailItemElement CreateMailItem(int index) {
        var newMailItem = Instantiate(MailItemPrefab) as GameObject;
        return newMailItem.GetComponent<MailItemElement>();
    }

    public override bool OnControllerEvent(ControllerEvent controllerEvent) {
        if (InputBlocked) return true;

        if (controllerEvent.IsBumperButton) {
            var direction = controllerEvent.Button == GameController.Buttons.LeftBumper ? -1 : 1;
            ChangeTab(direction);
            return true;
        } else if (controllerEvent.IsBackButton) {
            CloseMenu();
            return true;
        } else if (controllerEvent.Button == GameController.Buttons.West && ClaimAllButtonGroup.activeSelf) {
            OpenAllMail();
            return true;
        }

        return base.OnControllerEvent(controllerEvent);
    }
    private void ChangeTab(int direction) {
        // Adding Count before the modulo keeps the index non-negative when stepping left from 0.
        // E.g. with 3 toggles at index 0 and direction -1: (0 - 1 + 3) % 3 = 2. Disabled or
        // inactive toggles are skipped, and the search gives up on coming back to the current tab.
        var checkTabIdx = (ActiveTabIndex + direction + TabButtonParent.Toggles.Count)%TabButtonParent.Toggles.Count;

        while (TabButtonParent.Toggles[checkTabIdx].Disabled || !TabButtonParent.Toggles[checkTabIdx].gameObject.activeInHierarchy) {
            if (checkTabIdx == ActiveTabIndex) return;

            checkTabIdx = (checkTabIdx + direction + TabButtonParent.Toggles.Count)%TabButtonParent.Toggles.Count;
        }

        if (ActiveTabIndex == checkTabIdx) return;

        TabButtonParent.Toggles[checkTabIdx].Toggled = true;

        ActiveTabIndex = checkTabIdx;

        // Running the press handlers added in GetMail calls ShowMailbox for the new index, the
        // same as touching the tab.
        var trigger = TabButtonParent.Toggles[checkTabIdx].GetComponent<UIEventTrigger>();
        if(trigger != null) {
            foreach(var a in trigger.onPress) {
                a.Execute();
            }
        }
    }

    public override void CloseMenu() {
        StartCoroutine(CloseUI());
    }

    /// <summary>
    /// Busy is set first so no input or open request is handled while the menu closes.
    /// </summary>
    IEnumerator CloseUI() {
        Busy = true;
        OnBackButtonEvent(null);
        yield break;
    }

    public void OpenMail(MailItemElement mailToOpen) {
        if (Busy) return;

        var mailIndex = MailItems.FindIndex((MailItemElement el) => {
            return el == mailToOpen;
        });

        StartCoroutine(OpenSelectedItem(mailToOpen.MailData, mailIndex));
    }

    /// <summary>
    /// AcceptMail only raises SendingAcceptMail for one frame. The wait after the opened menu's
    /// Init keeps Busy set until that flag has cleared.
    /// </summary>
    IEnumerator OpenSelectedItem(MailData mailData, int mailIndex) {
		Busy = true;

		SelectedItemIndex = mailIndex;
        StartCoroutine(AcceptMail());
        MenuSystem.PushMenu(MailOpenPrefab);

        // The cast reads back the menu just pushed, which PushMenu leaves on top.
        var mailOpenMenu = (MailOpenMenu)MenuSystem.GetTopMenu();

        yield return StartCoroutine(mailOpenMenu.Init(mailData, mailIndex, OnMailOpenedResults, IsShowingCollectedMail));
        while (SendingAcceptMail) {
            yield return HelperFunctions.waitForEndOfFrame;
        }

		Busy = false;
	}

    public void OpenAllMail() {
        if (Busy) return;

        StartCoroutine(OpenAllMailCoroutine());
    }

    IEnumerator OpenAllMailCoroutine() {
        Busy = true;
        // Sends every claimable mail of the active tab in one accept_mail request, shows any
        // rewards or unlocks returned, merges new tab data, then animates the claimed items away.
        var mails = new List<MailData>(MailTabArray[ActiveTabIndex].MailArray);
        mails.RemoveAll(data => !data.IsClaimable);
        var mailArgs = new Dictionary<string, object> {
            { "Index", 0 },
            { "Mail", mails.ToArray() }
        };

        yield return DoWithLoadingScreen(GWSimpleLoader.LoadAction("accept_mail", mailArgs, null));
        // A reward array takes priority; unlock data on its own shows unlocks without reward
        // details.
        if (GWSimpleLoader.Inst.Results.SimpleRewardArray != null) {
            GWGameState.Inst.PushUnlockData(GWSimpleLoader.Inst.Results.UnlockData);
            GWMenuSuperSystem.Inst.ShowAllUnlocks(GWSimpleLoader.Inst.Results.SimpleRewardArray);
        }
        else if (GWSimpleLoader.Inst.Results.UnlockData != null && GWSimpleLoader.Inst.Results.UnlockData.Length > 0) {
            GWGameState.Inst.PushUnlockData(GWSimpleLoader.Inst.Results.UnlockData);
            GWMenuSuperSystem.Inst.ShowAllUnlocks();
        }

        if (GWSimpleLoader.Inst.Results.MailTabArray != null) {
            MailTabArray = GWSimpleLoader.Inst.Results.MailTabArray;
        }

        yield return StartCoroutine(RemoveAllMailItems());

        // Players at level 20 or above get the AlertOptIn callout queued after claiming all.
        if (GWGameState.Inst.UserData.Level >= 20) {
            GWGameState.Inst.CalloutTypeToShow = "AlertOptIn";
        }
        Busy = false;
    }
    
	IEnumerator AcceptMail() {
        SendingAcceptMail = true;
        yield return HelperFunctions.waitForEndOfFrame;
        SendingAcceptMail = false;
	}
	/// <summary>
	/// Callback passed to the opened mail menu. A read mail is removed at SelectedItemIndex, and
	/// any returned tabs are merged through the setter.
	/// </summary>
	void OnMailOpenedResults(bool mailRead, MailTab[] mailTabArray) {
		if (mailRead) {
			StartCoroutine(RemoveSelectedItem());
		}
        if (mailTabArray != null) {
            MailTabArray = mailTabArray;
        }
    }
    private void UpdateMailTabBadges() {
        if (MailTabArray == null) return;
        for (var i = 0; i < MailTabArray.Length; i++) {
            var tab = MailTabArray.ElementAtOrDefault(i);
            var badge = MailBadges.ElementAtOrDefault(i);
            var label = MailBadgeLabels.ElementAtOrDefault(i);

            if (badge != null) {
                // Collected tabs never show a badge.
                badge.gameObject.SetActive(tab != null && tab.Badge && !tab.IsCollectedMailTab());
            }
            if (label != null)
            {
                label.text = HelperFunctions.LocalizeInt(tab.MailArray.Length);
            }
        }
    }
    IEnumerator RemoveSelectedItem() {
        if (SelectedItemIndex < 0 || SelectedItemIndex >= MailItems.Count) yield break;

        Busy = true;
		var selectedItem = MailItems[SelectedItemIndex];

		// Neighbours are relinked around the removed item, and the scroll list entry is removed at
		// the same index so both lists stay aligned. The items below slide up one interval; e.g.
		// removing index 2 of 5 moves old indices 3 and 4 up. If the last item was removed, the
		// selection falls back to the new last item.
		if(SelectedItemIndex < MailItems.Count - 1) {
			MailItems[SelectedItemIndex + 1].LinkUp = SelectedItemIndex > 0 ? MailItems[SelectedItemIndex - 1] : null;
		}

		if(SelectedItemIndex > 0) {
			MailItems[SelectedItemIndex - 1].LinkDown = SelectedItemIndex < MailItems.Count - 1 ? MailItems[SelectedItemIndex + 1] : null;
		}

		MailItems.RemoveAt(SelectedItemIndex);
        ScrollList.RemoveEntry(SelectedItemIndex);

		//Animate all MailItems below this one up by the selected items height
		iTween.FadeTo(selectedItem.gameObject, 0, 0.25f);
		for (int i = SelectedItemIndex; i < MailItems.Count; i++) {
			iTween.MoveTo(MailItems[i].gameObject, iTween.Hash("islocal", true, "y", MailItems[i].transform.localPosition.y + mailItemInterval, "time", 0.5f, "easetype", iTween.EaseType.easeOutQuad));
		}

		if(SelectedItemIndex >= MailItems.Count)
		{
			SelectedItemIndex = MailItems.Count - 1;
		}

		if(SelectedItemIndex >= 0 && SelectedItemIndex < MailItems.Count)
		{
			SelectedElement = MailItems[SelectedItemIndex];
		}

		// The item is destroyed only after the 0.5 second slide, so its fade can finish.
		yield return new WaitForSeconds(0.5f);

        UpdateMailAmountMessage(false);
        ClaimAllButtonGroup.SetActive(ShowClaimAllPrompt);

        if (MailItems.Count > 0) {
            ScrollList.SetShownEntryIndex(SelectedItemIndex);
        }            

		Destroy(selectedItem.gameObject);
		Busy = false;
	}
    void UpdateMailAmountMessage(bool isCollectedMail) {
        // With no items, the message depends on the tab: collected, other tabs still holding mail,
        // or no mail anywhere. The total line shows on non-collected tabs, and the collected count
        // only when the collected list has items.
        var noMail = MailItems.Count == 0;
        NoMailMsg.gameObject.SetActive(noMail);
        if (noMail) // Show no mail messages
		{
            if (isCollectedMail) {
                NoMailMsg.TextId("[NO_COLLECTED_MAIL]");
            }
            else {
			    NoMailMsg.TextId(GetTotalMailCount() > 0 ? "[NO_CURRENT_MAIL_IN_TAB]" : "[NO_CURRENT_MAIL]");
            }
		}

        if (GetTotalMailCount() > 0) {
		    MailAmountMessage.TextId("[SHOWING_MAIL_AMOUNT]", GetTotalMailCount());
        }
        else {
            MailAmountMessage.TextId("[SHOWING_MAIL_AMOUNT_EMPTY]");
        }
        
        MailAmountMessage.gameObject.SetActive(!isCollectedMail);
        MailLimitMessage.gameObject.SetActive(!isCollectedMail);

        if (isCollectedMail) {
            MailCollectedAmountMessage.TextId("[SHOWING_LAST_MAIL_COLLECTED]", MailItems.Count);
        }
        MailCollectedAmountMessage.gameObject.SetActive(isCollectedMail && !noMail);
    }

    IEnumerator RemoveAllMailItems() {
        Busy = true;
        var delay = REMOVE_ALL_MAIL_DELAY_TIME;
        // The first pass staggers the fade and sideways slide of claimable items that are visible.
        // The gap shrinks by 0.05 seconds per item down to 0.1, e.g. 0.2, 0.15, 0.1, 0.1.
        // Claimable items that are not visible skip the animation but are still removed below.
        var numIterations = MailItems.Count;
        for (var i = 0; i < numIterations; i++) {
            var mailItem = MailItems[i];
            if (!mailItem.MailData.IsClaimable || !mailItem.Background.isVisible) continue;

            
            iTween.FadeTo(mailItem.gameObject, 0.0f, 0.4f);
            iTween.MoveTo(mailItem.gameObject, iTween.Hash("islocal", true, "x", mailItem.transform.localPosition.x + mailItemInterval, "time", 0.4f, "easetype", iTween.EaseType.easeOutQuad));
            yield return new WaitForSeconds(delay);

            delay = Mathf.Max(delay - 0.05f, 0.1f);
        }

        yield return new WaitForSeconds(0.4f);

        // Runs from the end so RemoveAt does not shift indices still to be visited, keeping
        // MailItems and the scroll list aligned.
        for (var i = MailItems.Count - 1; i >= 0; i--) {
            if (!MailItems[i].MailData.IsClaimable) continue;

            Destroy(MailItems[i].gameObject);
            MailItems.RemoveAt(i);
            ScrollList.RemoveEntry(i);
        }

        UpdateMailAmountMessage(false);
        ClaimAllButtonGroup.SetActive(ShowClaimAllPrompt);
        // Surviving items slide to the slots CreateMailList would give them, and the selection
        // goes back to the top item.
        ReformatExistingMailItems(0.25f);
        ReturnToTop();
    }
    void ReformatExistingMailItems(float time) {
        if (MailItems.Count > 0) {                    
            for (var i = 0; i < MailItems.Count; i++) {
                var item = MailItems[i];
                // Uses -(i * interval), the same layout as CreateMailList.
                iTween.MoveTo(item.gameObject, iTween.Hash("islocal", true, "y", -(i * mailItemInterval), "time", time, "easetype", iTween.EaseType.easeOutQuad));
            }
        }
    }
    void ReturnToTop() {
        foreach (var item in MailItems) {
            item.IsActive = false;
        }
        SelectedElement = MailItems.Count > 0 ? MailItems[0] : null;
        SelectedItemIndex = 0;
        ScrollList.SetShownEntryIndex(0);
    }

    public void ShowMailbox(int nBoxIndex) {
        // The active tab is set before rebuilding so IsShowingCollectedMail and the claim-all
        // check read the new tab.
        ActiveTabIndex = nBoxIndex;
        UpdateMailboxMail();
    }
    private void UpdateMailboxMail() {
        CreateMailList(MailTabArray[ActiveTabIndex]);
    }

	public virtual void PlayTabSound(){
		SoundManager.Inst.PlayByPath("Sounds/FX/ButtonDown.mp3");
	}
}
