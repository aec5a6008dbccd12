/*
 * Binds a toggle to the guild's InviteOnly value: it starts on when the value is positive and
 * writes back 1 or 0 on every toggle.
 */
using UnityEngine;

public class GuildJoinByInviteToggle : GWToggle 
{
	public GuildData Data { get; private set; }

	protected override void Awake()
	{
		base.Awake();

		Data = GWGameState.Inst.GuildData;
		Toggled = (Data.InviteOnly > 0);
		OnToggle += OnJoinToggle;
	}

	void OnJoinToggle(bool toggled)
	{
		Data.InviteOnly = toggled?1:0;
	}
}
