/// <summary>
/// One ranking row showing rank with a trailing period, guild name, localized points and an
/// own-guild marker. Its data overload stores the guild id, which OpenGuildProfile uses to open
/// that guild's profile.
/// </summary>
public class GuildWarsRankingEntry : GWButtonDraggable
{
	public UILabel Rank;
	public UILabel Name;
	public UILabel Points;
	public UISprite MyEntryIndicator;

	private string guildId;

	public void SetLabel(GuildWarsRankingEntryData data)
	{
		guildId = data.Id;
		// A null UserGuild is treated as not the user's guild.
		SetLabel(data.Rank, data.Name, data.GuildWarsScoreTotal, data.UserGuild ?? false);
	}

	public void SetLabel(int rank, string guildName, int points, bool isMine)
	{
		Rank.text = HelperFunctions.LocalizeInt(rank) + ".";
		Name.text = guildName;
		Points.text = LocalizationMgr.GetText("[%_POINTS_EARNED]", HelperFunctions.LocalizeInt(points));
		MyEntryIndicator.enabled = isMine;
	}

	public void OpenGuildProfile()
	{
		GWMenuSuperSystem.Inst.LaunchGuildProfileMenu(guildId, null);
	}
}
