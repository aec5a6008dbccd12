/// <summary>
/// Holds a completed task's id with its unlock rewards and simple rewards.
/// </summary>
public class TaskCompleteData
{
	public string TaskId;
	public UnlockData[] TaskCompleteRewards;
	public SimpleReward[] TaskCompleteSimpleRewards;
}
