/*
 * Saves the hero through save_hero. Every public field of a new ParseRequestHeroData is copied
 * into the request as a top-level key, followed by optional extras. The static DoRequest waits
 * while a load is running, and after the reply's hero data is applied, DefenseTeamPreferences is
 * cleared so it is sent once per setting.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class GWSaveHeroLoader : GWParseLoader<GWSaveHeroLoader.Data>
{
	public GWSaveHeroLoader()
	{
	}

	public override string FunctionName { get { return "save_hero"; } }
	protected override void SetupRequestData(Port.GenericObject pData)
	{
		var copy = new ParseRequestHeroData();
		// Only public fields are copied; properties are not included.
		var fields = copy.GetType().GetFields();
		foreach (var entry in fields) {
			pData.Set(entry.Name, entry.GetValue(copy));
		}
        
		// GuildWarsTeams and DefenseTeamPreferences are sent only when they are non-null and
		// non-empty.
		if (GWGameState.Inst.UserData.GuildWarsTeams != null
		    && GWGameState.Inst.UserData.GuildWarsTeams.Length > 0) {
			pData.Set("GuildWarsTeams", GWGameState.Inst.UserData.GuildWarsTeams);
		}

		if (DefenseTeamPreferences != null && DefenseTeamPreferences.Length > 0) {
			pData.Set("DefenseTeamPreferences", DefenseTeamPreferences);
		}

		// Any other value, including the default 0, leaves the key out of the request.
		if (HasLinkedAccount == 2) {
			pData.Set("HasLinkedAccount", HasLinkedAccount);
		}
	}
    
	public int[] DefenseTeamPreferences;
	public int HasLinkedAccount;

	protected override IEnumerator OnLoadFinished(Data loadResult)
	{
		yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);

		DefenseTeamPreferences = null;
	}

	#region Instance and automated request

	public static GWSaveHeroLoader Inst
	{
		get
		{
			return GWLoaderMgr.Inst.Loaders.Find(el => el is GWSaveHeroLoader) as GWSaveHeroLoader;
		}
	}

	public static UnityEngine.Coroutine DoRequest()
	{
		GWSaveHeroLoader inst = GWSaveHeroLoader.Inst;
		return inst.StartCoroutine(inst.DoRequestAsync());
	}

	private IEnumerator DoRequestAsync()
	{
		while (Loading) {
			yield return null;
		}

		yield return Load();
	}

	#endregion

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
