/*
 * Fetches a PvP opponent from get_invade_player_v2 and makes it the defending side of the next
 * battle. Load raises the static IsActive flag and clears ErrorCode before calling the base load.
 * OnLoadFinished first applies the returned hero data. It then stores the opponent in GWGameState
 * as PvP data, builds the defending team, and only at the end clears IsActive.
 */
using System.Collections;
using Dalnorex;
using UnityEngine;

public class GWGetInvadePlayerLoader : GWParseLoader<GWGetInvadePlayerLoader.Data>
{
	public override string FunctionName
	{
		get
		{
			return "get_invade_player_v2";
		}
	}

	/// <summary>
	/// Static, so any code can check whether an invade request is in progress; it is reset only on
	/// the last line of OnLoadFinished.
	/// </summary>
	public static bool IsActive = false;

	public string PreviousOpponent;
	public bool Arena;
	public int ErrorCode;
	
	protected override void SetupRequestData(Port.GenericObject pData)
	{
		pData.Set("HeroData", new ParseRequestHeroData());
		pData.Set("PreviousOpponent", this.PreviousOpponent);
		pData.Set("Arena", this.Arena);
	}

	public override Coroutine Load()
	{
		IsActive = true;
		ErrorCode = 0;
		return base.Load();
	}

	protected override IEnumerator OnLoadFinished(Data loadResult)
	{
		yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);
		
		GWGameState.Inst.PvPUserData = loadResult.result.InvadePlayer;
		GWGameState.Inst.PvPUserData.IsPvPData = true;
		
		if (GWGameState.Inst.BattleMode == GWGameState.BattleModes.Arena)
		{
			// Arena defenders are a new team with banner 3000. When ArenaTroops holds exactly four
			// entries, they fill slots 0 to 3 in order. A null array or any other length falls
			// back to troop 1000 alone in slot 0.
			Team arenaTeam = new Team();
			arenaTeam.Banner = 3000;
			if (GWGameState.Inst.PvPUserData.ArenaTroops != null && GWGameState.Inst.PvPUserData.ArenaTroops.Length == 4)
			{
				arenaTeam.RecruitTroop(0, GWGameState.Inst.PvPUserData.ArenaTroops[0]);
				arenaTeam.RecruitTroop(1, GWGameState.Inst.PvPUserData.ArenaTroops[1]);
				arenaTeam.RecruitTroop(2, GWGameState.Inst.PvPUserData.ArenaTroops[2]);
				arenaTeam.RecruitTroop(3, GWGameState.Inst.PvPUserData.ArenaTroops[3]);
			}
			else
			{
				arenaTeam.RecruitTroop(0, 1000);
			}

			GWGameState.Inst.SetDefendingTeam(arenaTeam);
		}
		else
		{
			// Outside the arena, the opponent's own defense team is used.
			GWGameState.Inst.SetDefendingTeam(GWGameState.Inst.PvPUserData.GetDefenseTeam());
		}

		IsActive = false;
	}
	
	public class Data
	{
		public string error;
		public Result result;
	}
	
	public class Result
	{
		public object NewHeroData;
		public GWUserData InvadePlayer;
	}
}
