/*
 * Groups serialized references to the treasure screen's labels and event-points objects.
 */
using System;
using UnityEngine;

[Serializable]
public class TreasureObjects
{
    public UILabel TurnCounter;
    public UILabel GainMessage;

    //Stats Screen
    public UILabel NumTurnValue;
    public UILabel ScoreValue;
    public UILabel[] RewardValues;

    public GameObject EventPointsGroup;
    public UILabel EventPointsTitle;
    public UILabel EventPointsAmount;

    /// <summary>
    /// Hides the stats values by zeroing their scale and the event-points text by zeroing alpha;
    /// any unassigned reference throws.
    /// </summary>
    private void InitialiseTextFields()
    {
        NumTurnValue.transform.localScale = Vector3.zero;
        ScoreValue.transform.localScale = Vector3.zero;

        EventPointsTitle.alpha = 0;
        EventPointsAmount.alpha = 0;

        // An empty RewardValues array skips this loop.
        for (int i = 0; i < RewardValues.Length; i++)
        {
            RewardValues[i].transform.localScale = Vector3.zero;
        }
    }
}
