/*
 * Fills one leaderboard row from a LeaderboardEntry, marking the current player's row with a
 * different background. Ranks 1 to 6 get a coloured banner, and the entry's UserId is kept in a
 * property that only this class sets.
 */
using UnityEngine;

public class PvPLeaderboardButton : GWButtonDraggable
{
	public string UserId { get; private set; }
	
	public UISprite LeaderBackground;
	
	public UILabel PlayerName;
	public UILabel GuildName;
	public UILabel PlayerLevel;

	public UISprite EventRankBanner;
	public UILabel EventRank;
	public UILabel EventPvPScore;
	public UILabel EventPvPAttackWins;
	public UILabel EventPvPAttackLosses;
	public UILabel EventPvPDefenceWins;
	public UILabel EventPvPDefenceLosses;
	
	public readonly string[] BannerSpriteNames = { "rank_banner_1", "rank_banner_2", "rank_banner_3" };

	public void SetLeaderboardButtonData(ref LeaderboardEntry leaderboardEntry, bool isCurrentPlayer = false)
	{
		// The background sprite is only changed for the current player; other rows keep whatever
		// sprite they already have.
		if (isCurrentPlayer) { LeaderBackground.spriteName = "group_inner_pos"; }
		
		PlayerName.text = leaderboardEntry.Name;
		GuildName.text = leaderboardEntry.GuildName;
		PlayerLevel.text = leaderboardEntry.Level.ToString("N0");

		SetRank(leaderboardEntry.GetRank);
		
		EventPvPScore.text = leaderboardEntry.Score.ToString("N0");

		UserId = leaderboardEntry.UserId;

		// Entries without stats show zero for all four weekly counts.
		if (leaderboardEntry.Stats != null)
		{
			EventPvPAttackWins.text = leaderboardEntry.Stats.InvadesWonWeekly.ToString("N0");
			EventPvPAttackLosses.text = leaderboardEntry.Stats.InvadesLostWeekly.ToString("N0");
			EventPvPDefenceWins.text = leaderboardEntry.Stats.DefendsWonWeekly.ToString("N0");
			EventPvPDefenceLosses.text = leaderboardEntry.Stats.DefendsLostWeekly.ToString("N0");
		}
		else
		{
			EventPvPAttackWins.text = "0";
			EventPvPAttackLosses.text = "0";
			EventPvPDefenceWins.text = "0";
			EventPvPDefenceLosses.text = "0";
		}
	}

	public void SetRank(int currentRank)
	{
		EventRank.text = currentRank.ToString("N0");
		
		// Without a banner widget, only the rank text is set.
		if (EventRankBanner == null) { return; }

		//Update the banner to match rank colour (or disable for low ranking players)
		int spriteIndex = -1;

		// Rank 1 uses the first banner, ranks 2 to 3 the second and ranks 4 to 6 the third. Any
		// other rank, including zero or negative, leaves the index at -1, which hides the banner.
		if (currentRank == 1) { spriteIndex = 0; }
		else if (currentRank >= 2 && currentRank <= 3) { spriteIndex = 1; }
		else if (currentRank >= 4 && currentRank <= 6) { spriteIndex = 2; }

		if (spriteIndex >= 0 && spriteIndex < BannerSpriteNames.Length) {
			EventRankBanner.spriteName = BannerSpriteNames[spriteIndex];
		}
		else {
			EventRankBanner.gameObject.SetActive(false);
		}
	}
}
