/*
 * Contributes an amount toward a guild task through contribute_guild_task. Two DoRequest overloads
 * share one path: the GemColor overload casts the color to its int value and uses it as the task
 * index. That index is sent as Type, together with the task's Id, the amount and the progress.
 * DoRequestAsync waits for any running load, fills those fields and calls Load. OnLoadFinished
 * swaps in the new guild and hero data and keeps the earlier glory value.
 */
using System;
using System.Collections;
using Dalnorex;
using UnityEngine;

public class GWGuildTaskContributeLoader : GWParseLoader<GWGuildTaskContributeLoader.Data>
{
	public override string FunctionName
	{
		get
		{
			return "contribute_guild_task";
		}
	}

	public int Amount;
	public int Type;
	public int Progress;
	public int Id;

	protected override void SetupRequestData(Port.GenericObject pData)
	{
		pData.Set("Amount", this.Amount);
		pData.Set("Type", this.Type);
		pData.Set("Progress", this.Progress);
		pData.Set("Id", this.Id);
	}

	protected override IEnumerator OnLoadFinished(Data loadResult)
	{
		// Glory is read before SetUserData and stored as OldGlory once that completes, so the
		// value from before the contribution stays available next to the new one.
		var oldGlory = GWGameState.Inst.Glory;
		GWGameState.Inst.GuildData = loadResult.result.GuildData;
		yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);
		GWGameState.Inst.UserData.OldGlory = oldGlory;
		OnError = CheckForUserNoLongerInGuildError;
	}

	public static GWGuildTaskContributeLoader Inst
	{
		get
		{
			return GWLoaderMgr.Inst.Loaders.Find(el => el is GWGuildTaskContributeLoader) as GWGuildTaskContributeLoader;
		}
	}

	public class Data
	{
		public string error;
		public Result result;
	}

	public class Result
	{
		public GuildData GuildData;
		public object NewHeroData;
		public bool Completed;
	}

	public static Coroutine DoRequest(GuildTaskData task, int amount, GemColor StatueColor, int progress)
	{
		// The enum's integer value becomes the task index, which is sent as Type.
		return DoRequest(task, amount, (int)StatueColor, progress);
	}

	public static Coroutine DoRequest(GuildTaskData task, int amount, int taskIndex, int progress)
	{
		GWGuildTaskContributeLoader inst = Inst;
		return inst.StartCoroutine(inst.DoRequestAsync(task, amount, taskIndex, progress));
	}

	private IEnumerator DoRequestAsync(GuildTaskData task, int amount, int taskIndex, int progress)
	{
		while (this.Loading)
		{
			yield return null;
		}

		Amount = amount;
		Type = taskIndex;
		// task must not be null; only its Id is sent.
		Id = task.Id;
		Progress = progress;

		yield return Load();
	}
}
