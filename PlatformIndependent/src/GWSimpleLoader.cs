/*
 * General-purpose loader with two request forms that share one instance. Load(action) calls the
 * default process_action function with an Action field, while LoadAction(name, args) calls the
 * function given by name and sends each argument as its own field. Both wait until no loader is
 * busy, reset the shared request state, load, and then run an optional callback. Returned hero
 * data replaces user data, and the whole result is kept in Results.
 */
using System;
using Dalnorex.Core;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GWSimpleLoader : GWParseLoader<GWSimpleLoader.Data>
{
	public class Data
	{
		public string error;
		public Result result;
	}

	public class Result
	{
		public object NewHeroData;
		public UnlockData[] UnlockData;
		public SimpleReward[] SimpleRewardArray;
		public MailData[] Mail;
		public MailData[] MailCollected;
		public MailTab[] MailTabArray;
		public int GemCost;
		public bool Free;
		public bool Maintenance;
	}
	
	public string Action = string.Empty;

	public string DefaultFunctionName
	{
		get
		{
			return "process_action";
		}
	}

	private string FunctionOverrideName = null;

	public override string FunctionName
	{
		get
		{
			// Example: LoadAction("x", args) sets the override to "x", so x is called; Load clears
			// the override, which gives process_action.
			return string.IsNullOrEmpty(this.FunctionOverrideName) ? this.DefaultFunctionName : this.FunctionOverrideName;
		}
	}

	private Dictionary<string, object> Arguements = null;

	public Result Results
	{
		get;
		set;
	}

	protected override void SetupRequestData(Port.GenericObject pData)
	{
		// The snapshot is attached only once user data exists, because building it reads UserData.
		if (GWGameState.Inst.UserData != null)
		{
			pData.Set("HeroData", new ParseRequestHeroData());
		}

		if (!string.IsNullOrEmpty(Action))
		{
			pData.Set("Action", Action);
		}

		if (Arguements != null)
		{
			foreach (string key in Arguements.Keys)
			{
				pData.Set(key, Arguements[key]);
			}
		}
	}

	protected override IEnumerator OnLoadFinished(Data loadResult)
	{
		// Results is replaced on every completion, even when the result is null.
		this.Results = loadResult.result;
		if (loadResult.result != null && loadResult.result.NewHeroData != null)
		{
			yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);
		}
	}
	
	/// <summary>
	/// With a null second argument, overload resolution picks the two-parameter SafeLoad because it
	/// needs no default value.
	/// </summary>
	public static Coroutine Load(string action)
	{
		GWSimpleLoader loader = GWLoaderMgr.Inst.GetLoader(typeof(GWSimpleLoader)) as GWSimpleLoader;
		return loader.StartCoroutine(loader.SafeLoad(action, null));
	}

	public static Coroutine LoadAction(string action, Dictionary<string, object> arguements = null, System.Action onComplete = null)
	{
		GWSimpleLoader loader = GWLoaderMgr.Inst.GetLoader(typeof(GWSimpleLoader)) as GWSimpleLoader;
		return loader.StartCoroutine(loader.SafeLoad(action, arguements, onComplete));
	}

	private IEnumerator SafeLoad(string action, System.Action onComplete = null)
	{
		while (GWLoader.LoaderIsBusy)
		{
			yield return HelperFunctions.waitForEndOfFrame;
		}
	
		// All three fields are reset each time because the instance is shared, so arguments from
		// an earlier LoadAction are not sent again.
		this.Action = action;
		this.FunctionOverrideName = null;
		this.Arguements = null;
		yield return this.Load();
		if (onComplete != null)
		{
			onComplete();
		}
	}

	private IEnumerator SafeLoad(string action, Dictionary<string, object> arguements, System.Action onComplete = null)
	{
		while (GWLoader.LoaderIsBusy)
		{
			yield return HelperFunctions.waitForEndOfFrame;
		}
	
		this.FunctionOverrideName = action;
		this.Arguements = arguements;
		this.Action = null;
		yield return this.Load();
		if (onComplete != null)
		{
			onComplete();
		}
	}
	
	public static GWSimpleLoader Inst
	{
		get
		{
			return GWLoaderMgr.Inst.GetLoader(typeof(GWSimpleLoader)) as GWSimpleLoader;
		}
	}
}
