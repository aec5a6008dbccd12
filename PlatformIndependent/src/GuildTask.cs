/*
 * Plain data holders for a guild task and its rewards, with public fields only and no behaviour;
 * each GuildTask carries its rewards in a GuildTaskRewards instance.
 */
using System.Xml;
using System.Xml.Serialization;

public class GuildTask
{
    // Parameters.
    public GuildTaskRewards Rewards;
    public string Name;
    public int GoldContributed;
    public int GoldRequired;
    public int GuildLevel;
    public int MaxGuildLevel;
    public string Text;
    public int Type;
    public int Id;
    public int UniqueId;
}

public class GuildTaskRewards
{
    public int Tokens;
    public int RewardOtherAmount;
    public string RewardOtherType;
}
