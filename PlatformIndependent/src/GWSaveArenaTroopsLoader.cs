/*
 * Saves the attacking team's troops as the arena team through save_arena_troops. Building the
 * request first records the team's weapon id in the local user data, then sends hero data and the
 * troops. The returned NewHeroData replaces the game's user data.
 */
using System.Collections;
using System.Collections.Generic;

public class GWSaveArenaTroopsLoader : GWParseLoader<GWSaveArenaTroopsLoader.Data>
{

	public GWSaveArenaTroopsLoader()
	{
	}

	public override string FunctionName { get { return "save_arena_troops"; } }
	protected override void SetupRequestData(Port.GenericObject pData)
	{
		GWGameState.Inst.UserData.SaveArenaWeaponId(GWGameState.Inst.AttackingTeam.GetWeapon());
		pData.Set("HeroData", new ParseRequestHeroData());
		pData.Set("ArenaTroops", GWGameState.Inst.AttackingTeam.Troops);
	}

	protected override IEnumerator OnLoadFinished(Data loadResult)
	{
		yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);
	}

	#region Data Structures
	public class Data
	{
		public string error;
		public Result result;
	}

	public class Result
	{
		public object NewHeroData;
	}
	#endregion // Data Structures
}
