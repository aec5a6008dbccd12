/*
 * Starts an arena run through start_arena with a hero snapshot. On success it replaces user data,
 * zeroes every slot of UserData.ArenaTroops, and keeps the server's TroopData in ArenaTroops.
 */
using Dalnorex.Core;
using UnityEngine;
using System.Collections;

public class GWStartArenaLoader : GWParseLoader<GWStartArenaLoader.Data>
{
	public class Data
	{
		public string error;
		public Result result;
	}

	public class Result
	{
		public object NewHeroData;
		
		public int[][] TroopData;
	}
		
	public override string FunctionName { get { return "start_arena"; } }
	
	public int[][] ArenaTroops;
	
	protected override void SetupRequestData(Port.GenericObject pData)
	{
		pData.Set("HeroData", new ParseRequestHeroData());
	}

	protected override IEnumerator OnLoadFinished(Data loadResult)
	{
		if (!string.IsNullOrEmpty(loadResult.error))
		{
			Debug.LogError(loadResult.error);
		}
		else
		{
			yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);
			
			// Zeroing runs after SetUserData, so it clears whatever arena troops the new hero data
			// carried.
			if (GWGameState.Inst.UserData.ArenaTroops != null)
			{
				for (int i = 0; i < GWGameState.Inst.UserData.ArenaTroops.Length; i++)
				{
					GWGameState.Inst.UserData.ArenaTroops[i] = 0;
				}
			}
			
			ArenaTroops = loadResult.result.TroopData;
		}
	}
}
