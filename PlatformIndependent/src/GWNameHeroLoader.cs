/*
 * Sends the "name_hero" request with a new hero name. On reply it stores the returned hero data,
 * reports a nameEntered event with the name and name code, and saves the local users. DoRequest
 * waits out any load in progress and stores the name in NewHeroName before Load, because
 * SetupRequestData reads that field when it builds the request.
 */
using System;
using System.Collections;
using Port;
using UnityEngine;

public class NameData
{
    public String Name;
};

public class GWNameHeroLoader : GWParseLoader<GWNameHeroLoader.Data>
{
    public static GWNameHeroLoader Inst
	{
		get
		{
			return (GWNameHeroLoader)GWLoaderMgr.Inst.Loaders.Find((GWLoader el) => el is GWNameHeroLoader);
		}
	}

	public override string FunctionName
	{
		get
		{
			return "name_hero";
		}
	}

	public static Coroutine DoRequest(string newHeroName)
	{
		GWNameHeroLoader loader = GWNameHeroLoader.Inst;
		return loader.StartCoroutine(loader.DoRequestAsync(newHeroName));
	}

	private IEnumerator DoRequestAsync(string newHeroName)
	{
		while (Loading)
		{
			yield return null;
		}
		this.NewHeroName = newHeroName;
		yield return this.Load();
		yield break;
	}

	protected override void SetupRequestData(GenericObject pData)
	{
		pData.Set("HeroData", new ParseRequestHeroData());
        NameData nameData = new NameData();
        nameData.Name = NewHeroName;
        pData.Set("NameData", nameData);
    }

	protected override IEnumerator OnLoadFinished(GWNameHeroLoader.Data loadResult)
	{
		yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);
		// Runs after SetUserData has finished, so the event reports the name and code from the new
		// hero data.
		GoWUtilities.SendEvent("nameEntered", new GenericObject(new object[]
		{
			"playerName",
			GWGameState.Inst.UserData.Name,
			"friendCode",
			GWGameState.Inst.UserData.NameCode
		}), false, true, false);
		GWLocalSave.Inst.SaveUsers();
		yield break;
	}

	public string NewHeroName;

	public class Data
	{
		public GWNameHeroLoader.Result result;
	}

	public class Result
	{
		public object NewHeroData;
	}
}
