/*
 * Fills one battle-log row from a BattleLogEntry. The entry's id is kept for later lookup, and the
 * name and elapsed time are written to labels. The win/loss and attack/defence flags then pick a
 * background sprite and an icon from two fixed name tables.
 */
using UnityEngine;

public class GWPvPBattleLogButton : GWButtonDraggable
{
    public UISprite ResultsBackground;
    public UISprite ResultsIcon;
    public UILabel PlayerName;
    public UILabel TimeSinceBattle;
    public UILabel PvPScoreDifference;

    /// <summary>
    /// Index 0 is used for a win and 1 for a loss.
    /// </summary>
    public readonly string[] ResultsBackgroundSprites = new string[]
    {
        "group_inner_pos",
        "group_inner_neg"
    };

    /// <summary>
    /// The order lets winIndex plus 2 for defence select the icon: attack win is 0, attack loss 1,
    /// defence win 2, defence loss 3.
    /// </summary>
    public readonly string[] ResultsType = new string[]
    {
        "icon_victory",
        "icon_defeat",
        "icon_defense_victory",
        "icon_defense_loss",
    };

    public string UserId { get; set; }

    public void SetResults(ref BattleLogEntry battleLog)
    {
        // set the userId
        UserId = battleLog.Id;

        // set the text for player name
        PlayerName.text = battleLog.Name;

        // set the time
        HelperFunctions.GetServerTimeDifference(ref TimeSinceBattle, battleLog.BattleLogDateTime);

        // set the score
        SetBattleResults(battleLog.Points, battleLog.Victory, battleLog.Defense);
    }

    protected void SetBattleResults(int score, bool didWin, bool wasDefence)
    {
        // set the player
        int winIndex = didWin ? 0 : 1;
        ResultsBackground.spriteName = ResultsBackgroundSprites[winIndex];

        // Example: a lost defence gives winIndex 1 plus 2, so index 3.
        int resultsIconArrayIndex = winIndex + (wasDefence ? 2 : 0);

        // set the players icon
        ResultsIcon.spriteName = ResultsType[resultsIconArrayIndex];

        // set the score

        PvPScoreDifference.text = HelperFunctions.GetNumberWithPrefix(score);
    }
}
