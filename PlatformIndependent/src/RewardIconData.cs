/// <summary>
/// Plain data for one reward icon: its reward type, amount and id.
/// </summary>
public class RewardIconData
{
    public RewardType type;
    public int amount;
    public int id;
}
