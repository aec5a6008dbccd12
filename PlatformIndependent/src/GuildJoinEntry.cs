/*
 * One row in a guild join list. Init fills its labels, a pooled shield, a style slider and a
 * kingdom backdrop from a GuildData. JoinGuild opens that guild's profile menu by Id, and
 * OnCloseMenu gives the shield back to its pool. Init must run before either of the other two,
 * since they read Data and GuildShield.
 */
using UnityEngine;

public class GuildJoinEntry : GWButtonDraggable 
{
	public GWMenu GuildHubPrefab;
	public UILabel GuildNameLabel;
	public UILabel MembersLabel;
	public UILabel DescriptionLabel;
	public Transform ShieldHolder;
	public GWSlider GuildStyleSlider;
	public UILabel GuildStyleName;
	public UITexture KingdomBackground;

	protected Shield GuildShield;

	public GuildData Data { get; private set; }

	public void Init(GWMenu menu, GuildData guildData)
	{
		Init(menu);
		Data = guildData;

		GuildNameLabel.TextId(guildData.Name);
		GuildShield = GuildShieldMgr.Inst.GetGuildShieldFromStack(ShieldHolder);
		GuildShield.Init(guildData);

		MembersLabel.TextId(string.Format("{0}/{1}", guildData.TotalMembers, guildData.GetMaxMembers()));
		DescriptionLabel.TextId(guildData.GetRecruitmentMessage());
		// Dividing by 4 maps style 0 to an empty slider and style 4 to a full one; style 2 sets it
		// to 0.5.
		GuildStyleSlider.SliderValue = guildData.GuildStyle / 4.0f;
		GuildStyleName.TextId(guildData.GetGuildStyleName());

		var kingdomBackground = guildData.BackdropNameSafe;
		var kingdomBackgroundPath = HelperFunctions.GetBackgroundTextureFilePath(kingdomBackground);
		HelperFunctions.SetTextureAndOffset(KingdomBackground, kingdomBackgroundPath, kingdomBackground);
	}

	public void JoinGuild()
	{
		GWMenuSuperSystem.Inst.LaunchGuildProfileMenu(Data.Id);
	}

	public void OnCloseMenu()
	{
		GuildShieldMgr.ReturnShieldToPool(GuildShield);
	}
}
