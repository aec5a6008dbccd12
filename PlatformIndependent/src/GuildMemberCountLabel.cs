/*
 * Shows the guild's member count as current/max from the game state, rewritten every frame.
 */
using UnityEngine;

public class GuildMemberCountLabel : MonoBehaviour 
{
	public UILabel Label;

	void Update()
	{
		Refresh();
	}

	public void Refresh()
	{
		var memberCount = GWGameState.Inst.GuildMemberCount;
		var maxMemebrCount = GWGameState.Inst.GuildMaxMemberCount;
		Label.TextId(string.Format("{0}/{1}", memberCount, maxMemebrCount));
	}
}
