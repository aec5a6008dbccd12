/*
 * Fills one row of a guild league table from its entry data. The first call takes a shield from
 * the pool, and each call draws it from the entry. The row shows the rank as "3.", the members as
 * the current count over the maximum for the guild's level, such as "12/30", and the localised
 * trophy count. The own-guild marker appears when the entry's name equals the player's guild name.
 * The data is kept so LaunchGuildProfileMenu can open that guild's profile by Id.
 */
using UnityEngine;

public class GuildLeagueEntry : GWButtonDraggable
{
    public UISprite BkgSprite;
    public UILabel RankLabel;
    public UILabel GuildNameLabel;
    public UILabel MembersLabel;
    public UILabel TrophyCountLabel;
    public GameObject ThisGuild;

	public GuildLeagueEntryData Data { get; private set; }

	private const string RANK_FRAME_SPRITE_NAME_ME = "rank_frame_me";
	private const string RANK_FRAME_SPRITE_NAME = "rank_frame";
	public Transform GuildShieldHolder;
	protected Shield GuildShield;

	public void InitFromGuildData(GuildLeagueEntryData guildData)
	{
		if (GuildShield == null)
		{
			GuildShield = GuildShieldMgr.Inst.GetGuildShieldFromStack(GuildShieldHolder);
		}

		GuildShield.Init(guildData);
		RankLabel.TextId(string.Format("{0}.", guildData.Rank));
		GuildNameLabel.TextId(guildData.Name);
		MembersLabel.TextId(string.Format("{0}/{1}", guildData.TotalMembers, GuildData.GetMaxMembers(guildData.Level)));
		TrophyCountLabel.TextId(LocalizationMgr.Inst.LocalizeInt(guildData.Trophies));
		if (GWGameState.Inst.GuildData != null && guildData.Name == GWGameState.Inst.GuildData.Name)
		{
			ThisGuild.SetActive(true);
		}
		else
		{
			ThisGuild.SetActive(false);
		}

		Data = guildData;

		// A hidden row is switched on once it has been filled.
		if (!this.gameObject.activeSelf)
		{
			this.gameObject.SetActive(true);
		}
	}
	
	/// <summary>
	/// Returns the shield to the pool. The field is cleared, so a later InitFromGuildData
	/// takes a fresh shield from the pool.
	/// </summary>
	public void OnCloseMenu()
	{
		GuildShieldMgr.ReturnShieldToPool(GuildShield);
		GuildShield = null;
	}

	public void LaunchGuildProfileMenu()
	{
		GWMenuSuperSystem.Inst.LaunchGuildProfileMenu(Data.Id);
	}
}
