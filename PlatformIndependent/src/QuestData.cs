/*
 * Serializable quest definitions: QuestCondition pairs a type name with an integer, and QuestData
 * holds a quest's text, conversations, conditions, objectives and loot table, with an ordering by
 * kingdom, then priority, then id.
 */
using UnityEngine;

[System.Serializable]
public class QuestCondition
{
    [System.ComponentModel.DefaultValue(0)]
    public int Data;
    [System.ComponentModel.DefaultValue("None")]
    public string Type = "None";
}

[System.Serializable]
public class QuestData : System.IComparable
{
    public const int TUTORIAL_QUEST_ID = 9012;
    public const int UNDERWORLD_ENTRY_QUEST_ID = 9434;

    public QuestCondition[] Conditions;
    public string Description;
    public QuestConversation EndConversation;
    public string GiverFileBase;
    public int Id;
    public int KingdomId;
    public int LootTableId;
    public string Name;
    public QuestObjective[] Objectives;
    public int Priority;
    public string RewardDescription;
    public QuestConversation StartConversation;

    public int CompareTo(object obj)
    {
        // A null argument sorts before any quest.
        if (obj == null)
        {
            return 1;
        }

        QuestData other = obj as QuestData;
        // Kingdom decides first, in ascending order, so a kingdom 1 quest sorts before any kingdom
        // 2 quest whatever their priorities.
        int kingdomResult = KingdomId.CompareTo(other.KingdomId);
        if (kingdomResult != 0)
        {
            return kingdomResult;
        }

        int priorityResult = Priority.CompareTo(other.Priority);
        if (priorityResult != 0)
        {
            return priorityResult;
        }

        // Id breaks the final tie, so two quests compare equal only when kingdom, priority and id
        // all match.
        int idResult = Id.CompareTo(other.Id);
        return idResult;
    }
}
