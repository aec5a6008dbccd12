/*
 * Looks up entries in the public QuestData array, either by id or as all quests of one kingdom. A
 * string id is parsed and passed to the integer lookup. Kingdom results come back sorted by
 * QuestData's own ordering.
 */
using UnityEngine;
using System.Collections.Generic;

public class QuestDataMgr : MonoBehaviour
{
    public QuestData[] QuestData;

    /// <summary>
    /// Returns quest info for the given Id
    /// </summary>
    /// <param name="id">quest id as a string</param>
    public QuestData GetQuestData(string id)
    {
        int result;
        // A non-numeric, null or empty id fails TryParse and gives null rather than an exception.
        if (int.TryParse(id, out result))
        {
            return GetQuestData(result);
        }
        return null;
    }

    public QuestData GetQuestData(int id)
    {
        // This is a linear scan where the first match wins, so a duplicate id returns the earliest
        // entry.
        foreach (QuestData qd in QuestData)
        {
            if (qd.Id == id)
            {
                return qd;
            }
        }

        return null;
    }

    public List<QuestData> GetKingdomQuests(int kingdomId)
    {
        List<QuestData> qd = new List<QuestData> ();
        foreach (QuestData q in QuestData)
        {
            if (q.KingdomId == kingdomId)
            {
                qd.Add(q);
            }
        }
        // Sort with no comparer uses QuestData's default comparison to order the results.
        qd.Sort();
        return qd;
    }
}
