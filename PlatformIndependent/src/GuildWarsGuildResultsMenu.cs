/*
 * Builds a scrolling list of Guild Wars member results grouped by rank, each group headed by a
 * divider. InitialiseMenuData stores the jagged array and options from an InitData. OnPush then
 * destroys the previous rows and lays out new ones from top to bottom, chaining the member rows
 * for controller navigation. With no data it shows a no-results label instead, or the Guild Wars
 * menu's not-involved message when that menu was given and the filler is off. Controller input
 * other than D-pad and confirm can be routed to a delegate supplied by the owner.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
	
public class GuildWarsGuildResultsMenu : GWMenu
{
	public delegate bool OnControllerEventDelegate(ControllerEvent controllerEvent);
	
	/// <summary>
	/// Applied as the list background height only when the background filler is shown.
	/// </summary>
	public int OwnMenuListHeight = 830;
	
	public GWListDivider ResultsDividerPrefab;
	public GuildWarsResultsEntry ResultsMemberEntryPrefab;
	public GWButtonScrollingList ScrollListParent;
	public UIDragScrollView UIDragScrollParent;
	public GameObject BackgroundFiller;
	public GameObject ResultsParent;
	public UILabel NoResultsLastWeekLabel;
	public UISprite ListBackground;
	public float HeaderEntrySpacing;
	public float NewRankSpacing;
	public float MemberEntrySpacing;
	private List<GWMenuChild> ListEntries = new List<GWMenuChild>();
	/// <summary>
	/// Outer index is the rank group, inner index the member within it.
	/// </summary>
	private GuildWarsUserResultData[][] GuildWarsMemberData;
	private bool ShowBackgroundFiller = true;
	private OnControllerEventDelegate ControllerEventDelegate;
	private GuildWarsMenu MenuGuildWars;
	
	public class InitData : GWMenuData
	{
		public GuildWarsUserResultData[][] MembersGuildWarsData;
		public bool ShowBackgroundFiller = true;
		public OnControllerEventDelegate ControllerEventDelegate;
		public GuildWarsMenu MenuGuildWars;
		
		public InitData(GuildWarsUserResultData[][] membersGuildWarsData, bool showBackgroundFiller, GuildWarsGuildResultsMenu.OnControllerEventDelegate controllerEventDelegate = null, GuildWarsMenu guildWarsMenu = null)
		{
			MembersGuildWarsData = membersGuildWarsData;
			ShowBackgroundFiller = showBackgroundFiller;
			ControllerEventDelegate = controllerEventDelegate;
			MenuGuildWars = guildWarsMenu;
		}
	}
	
	public override void InitialiseMenuData(GWMenuData menuData)
	{
		var initData = menuData as InitData;

		if (initData != null)
		{
			// Menu data of any other type leaves the previous values unchanged.
			GuildWarsMemberData = initData.MembersGuildWarsData;
			ControllerEventDelegate = initData.ControllerEventDelegate;
			ShowBackgroundFiller = initData.ShowBackgroundFiller;
			MenuGuildWars = initData.MenuGuildWars;
			if (ShowBackgroundFiller)
			{
				ListBackground.height = OwnMenuListHeight;
			}
		}
	}
	
	public override void OnPush()
	{
		// Clearing first keeps a repeated push from stacking a second copy of the rows.
		DestroyEntries();

		BackgroundFiller.SetActive(ShowBackgroundFiller);


		NoResultsLastWeekLabel.gameObject.SetActive(false);
		if (GuildWarsMemberData == null)
		{
			ResultsParent.gameObject.SetActive(false);
			// if we are in the middle of a war then display that you are not involved in this War otherwise just display generic message
			if(ShowBackgroundFiller || MenuGuildWars == null)
			{
				NoResultsLastWeekLabel.gameObject.SetActive(true);
			}
			else
			{
				//enable NotInvolvedInCurrentWarMessage
				MenuGuildWars.NotInvolvedInCurrentWarMessage.SetActive(true);
			}
		}
		else
		{
			GuildWarsResultsEntry previousMemberEntry = null;
			GuildWarsResultsEntry newMemberEntry = null;
			GWListDivider newDivider = null;
			float currentLocalY = 0f;
			// Row heights come from the tallest sprite in each prefab, inactive children included.
			float dividerEntryHeight = GetTallestSprite(ResultsDividerPrefab.GetComponentsInChildren<UISprite>(true));
			float memberEntryHeight = GetTallestSprite(ResultsMemberEntryPrefab.GetComponentsInChildren<UISprite>(true));
			// Rows stack downwards: with a divider 40 tall, HeaderEntrySpacing 10, member rows 60
			// tall, MemberEntrySpacing 5 and NewRankSpacing 20, a rank of two members puts the
			// divider at 0, the members at -50 and -115, and the next divider at -200.
			for (int rankIndex = 0; rankIndex < GuildWarsMemberData.Length; rankIndex++)
			{
				newDivider = UnityEngine.Object.Instantiate(ResultsDividerPrefab) as GWListDivider;
				if (newDivider)
				{
					newDivider.Init(this);
					ScrollListParent.AddNewEntry(newDivider);
					newDivider.transform.localScale = Vector3.one;
					newDivider.transform.localPosition = new Vector3(0f, currentLocalY, 0f);
					SetDividerData(newDivider, rankIndex);
					ListEntries.Add(newDivider);
					currentLocalY -= dividerEntryHeight;
				}
				currentLocalY -= HeaderEntrySpacing;
				
				for (int memberIndex = 0; memberIndex < GuildWarsMemberData[rankIndex].Length; memberIndex++)
				{
					newMemberEntry = UnityEngine.Object.Instantiate(ResultsMemberEntryPrefab) as GuildWarsResultsEntry;
					if (newMemberEntry)
					{
						newMemberEntry.Init(this);
						ScrollListParent.AddNewEntry(newMemberEntry);
						newMemberEntry.transform.localScale = Vector3.one;
						newMemberEntry.transform.localPosition = new Vector3(0f, currentLocalY, 0f);
						newMemberEntry.ParentDragScrollView = UIDragScrollParent;
						newMemberEntry.SetEntryData(GuildWarsMemberData[rankIndex][memberIndex]);
						// Member rows are linked across rank boundaries and dividers are skipped,
						// so moving down from a rank's last member reaches the next rank's first.
						newMemberEntry.LinkUp = previousMemberEntry;
						ListEntries.Add(newMemberEntry);
						if (previousMemberEntry != null)
						{
							previousMemberEntry.LinkDown = newMemberEntry;
						}
						
						previousMemberEntry = newMemberEntry;
						currentLocalY -= memberEntryHeight;
					}
					currentLocalY -= MemberEntrySpacing;
				}
				
				currentLocalY -= NewRankSpacing;
			}
			
			
			// The first member row in the list is selected, skipping dividers and empty ranks;
			// nothing is selected when no rank has members.
			GuildWarsResultsEntry defaultElement = ListEntries.Find(entry => entry is GuildWarsResultsEntry) as GuildWarsResultsEntry;
			if (defaultElement != null)
			{
				SelectedElement = defaultElement;
				InitialSelectedElement = defaultElement;
				// Joining the last member back to the first makes navigation wrap at both ends.
				if(previousMemberEntry != null)
				{
					previousMemberEntry.LinkDown = defaultElement;
					defaultElement.LinkUp = previousMemberEntry;
				}
			}
		}
	}
	
	// when you press a button
	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		// Only events that are neither D-pad nor confirm go to the delegate, and its result is
		// returned without base handling.
		if (ControllerEventDelegate != null && !controllerEvent.IsDPadButton && !controllerEvent.IsConfirmButton)
		{
			return ControllerEventDelegate.Invoke(controllerEvent);
		}
		base.OnControllerEvent(controllerEvent);
		
		// Index 1 is the first member row when the list starts with a divider followed by a
		// member.
		if (ListEntries != null && ListEntries.Count >= 2 && SelectedElement == ListEntries[1])
		{
			// reset this because it was set when the button was pressed, so if you move up a list, it will scroll down to that first position, which we don't want
			ScrollListParent.SetShownEntryIndex(0);
		}
		return true;
	}
	
	private void DestroyEntries()
	{
		if (ListEntries.Count <= 0)
		{
			return;
		}
		for (int i = 0; i < ListEntries.Count; i++)
		{
			if (ListEntries[i] != null)
			{
				UnityEngine.Object.Destroy(ListEntries[i].gameObject);
			}
		}
		ListEntries.Clear();
	}
	
	private float GetTallestSprite(UISprite[] sprites)
	{
		float tallestSprite = 0f;
		if (sprites != null)
		{
			for (int i = 0; i < sprites.Length; i++)
			{
				tallestSprite = Mathf.Max(tallestSprite, sprites[i].height);
			}
		}
		return tallestSprite;
	}
	
	public void SetDividerData(GWListDivider divider, int guildWarsRankIndex)
	{
		// Rank groups run in reverse: index 0 shows [GUILDWARS_RANK_5] with sprite
		// "icon_guildwars_rank4", and index 4 shows [GUILDWARS_RANK_1] with
		// "icon_guildwars_rank0", the same sprite r with text r+1 pairing that battle buttons use.
		string dividerText = LocalizationMgr.GetText(string.Format("[GUILDWARS_RANK_{0}]", 5 - guildWarsRankIndex), new object[0]);
		string spriteName = string.Format("icon_guildwars_rank{0}", 5 - guildWarsRankIndex - 1);
		divider.SetDividerData(spriteName, dividerText);
	}
}
