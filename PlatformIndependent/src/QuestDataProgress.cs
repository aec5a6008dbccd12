/// <summary>
/// Quest progress values, as stored in GWProgressQuest.Status: 1 to 3 while the quest is under way,
/// above 3 once it is complete (GWUserData.GetKingdomQuestId and IsTutorialComplete).
/// </summary>
public static class QuestDataProgress
{
	public enum Status
	{
		Complete = 4,
	}
}
