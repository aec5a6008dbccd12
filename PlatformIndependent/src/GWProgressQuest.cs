/// <summary>
/// Data for a quest in a particular kingdom, unpacked from user data
/// </summary>
public class GWProgressQuest
{
    public enum QuestProgress
    {
        NotStarted = 0,
        Started = 1,
        Complete = 2,
    }

    /// <summary>
    /// Matches QuestProgress values.
    /// </summary>
    public int Status;              // 0 = not started, 1 = in progress, 2 = completed
    public int[] Progress;
    public KingdomData KingdomData;
    public QuestData QuestData;
}
