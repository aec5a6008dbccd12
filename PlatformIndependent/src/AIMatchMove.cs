/*
 * Board-match AI move wrapping a SingleMoveMatchData. On request it hands back one of its matches
 * at random, or null when there is nothing to play. ToString adds the match count, every match
 * colour, and the first match's grid position and direction.
 */
using System;
using UnityEngine;
public class AIMatchMove : AIBaseMove
{
	public PuzzleUI.SingleMoveMatchData MatchData;

	public AIMatchMove(int weighting, PuzzleUI.SingleMoveMatchData matchData) : base(weighting)
	{
		Type = MoveType.BoardMatch;
		MatchData = matchData;
	}
	
	public PuzzleUI.MatchData GetMatchData()
    {
		// The empty check matters because Range(0, 0) returns 0, and indexing an empty list would
		// throw.
		if (MatchData == null || MatchData.AllMatches == null || MatchData.AllMatches.Count == 0)
        {
			return null;
        }

		// Randomize which of the multiple matches to play
		return MatchData.AllMatches[UnityEngine.Random.Range(0, MatchData.AllMatches.Count)];
    }
	
	public override string ToString()
    {
		string temp = base.ToString();

		temp += ", Num Matches: " + MatchData.NumberOfMatches;

		temp += ", Match Color: ";
		for (int i = 0; i < MatchData.AllMatches.Count; ++i)
		{
			temp += MatchData.AllMatches[i].MatchColor.ToString() + ",";
		}

		temp += ", Grid Position: " + MatchData.AllMatches[0].GridLoc.ToString();
		temp += ", Move Direction: " + MatchData.AllMatches[0].MoveDirection.ToString();

		return temp;
    }
}
