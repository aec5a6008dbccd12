/*
 * Fills one quest objective row. Init stores a status and sets the icon for it, and SetCountText
 * and SetDescription then prefix their text with the colour tag for that stored status, so Init
 * must run before either of them.
 */
using UnityEngine;

public class QuestObjectiveEntry : MonoBehaviour
{
	public UILabel CountText;
	public UILabel DescriptionText;
	public UISprite Icon;

	public static readonly string[] ObjectiveColours = { "[999999]", "[FFFFFF]", "[10B2FF]" };

	public enum ObjectiveStatuses
	{
		Locked,
		Current,
		Complete,
		Count
	}

	private ObjectiveStatuses objectiveStatus;

	public void Init(ObjectiveStatuses status)
	{
		objectiveStatus = status;
		SetIconSprite(status);
	}

	public void SetCountText(int current, int max)
	{
		CountText.TextId(ObjectiveColours[(int)objectiveStatus] + current + "/" + max);
	}

	public void SetDescription(string locID)
	{
		// Locked rows (status 0) show the locked text key in place of the given one.
		locID = objectiveStatus == 0 ? "[QUEST_ITEM_LOCKED]" : locID;
		DescriptionText.TextId(ObjectiveColours[(int)objectiveStatus] + LocalizationMgr.Inst.GetEntry(locID));
	}

	public void SetIconSprite(ObjectiveStatuses status)
	{
		string iconName = "icon_quest";
		Color color;
		// Drops the closing bracket and swaps the opening one for a hash, so "[10B2FF]" becomes
		// "#10B2FF" for ColorUtility.
		string colour = ObjectiveColours[(int)status].Remove(ObjectiveColours[(int)status].Length - 1);
        colour = colour.Replace('[', '#');
		ColorUtility.TryParseHtmlString(colour, out color);

		switch (status)
		{
			case ObjectiveStatuses.Current:
				iconName = "icon_book";
				break;
			
			case ObjectiveStatuses.Locked:
				iconName = "icon_padlock";
				break;
		}

		Icon.spriteName = iconName;
		Icon.color = color;
	}
}
