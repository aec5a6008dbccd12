/*
 * A tab panel that shows or hides the parent menu's list entries and content items whose menu type
 * matches its TabType, cast to the tab enum by number. Activate also makes that tab the parent's
 * active tab and moves the selection to the first matching entry.
 */
using UnityEngine;

public class EventsMenuPanel : GWTabPanel {
	public EventsMenu.TabTypes TabType;
	public EventsMenu CollectionMenuParent;

	protected override int TabIndex { get { return (int) TabType; } }

	public override void Activate() {
		CollectionMenuParent.ActiveTabIndex = TabIndex;
		if (CollectionMenuParent.eventListEntries != null) {
			bool first = false;
			EventListItem firstEntry = null;
			foreach (EventListItem listItem in CollectionMenuParent.eventListEntries) {
				if (TabType == (EventsMenu.TabTypes) listItem.GetMenuType()) {
					listItem.gameObject.SetActive(true);
					if (first == false && TabType == (EventsMenu.TabTypes) listItem.GetMenuType()) {
						first = true;
						firstEntry = listItem;
					}
				}
			}
			// If no entry matches, firstEntry stays null, the lookup gives -1, and the parent
			// ignores it.
			this.CollectionMenuParent.GoToTabIndex(firstEntry);
		}
		if (CollectionMenuParent.CommunityItems != null) {
			foreach (BaseCommunityItemElement communityItem in CollectionMenuParent.CommunityItems) {
				if (TabType == (EventsMenu.TabTypes) communityItem.GetMenuType()) {
					communityItem.gameObject.SetActive(true);
				}
				//fade in event if they have available rewards
				EventItemElement item = communityItem as EventItemElement;
				if (item != null && item.CanCollectRewards)
					item.OnItemEnter();
			}
		}
	}

	public override void Deactivate() {
		if (CollectionMenuParent.eventListEntries != null) {
			foreach (EventListItem listItem in CollectionMenuParent.eventListEntries) {
				if (TabType == (EventsMenu.TabTypes) listItem.GetMenuType()) {
					listItem.gameObject.SetActive(false);
				}
			}
		}
		if (CollectionMenuParent.CommunityItems != null) {
			foreach (BaseCommunityItemElement communityItem in CollectionMenuParent.CommunityItems) {
				if (TabType == (EventsMenu.TabTypes) communityItem.GetMenuType()) {
					communityItem.gameObject.SetActive(false);
				}
			}
		}
	}
}
