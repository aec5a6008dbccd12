using Dalnorex.Core;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GWSearchGuildsLoader : GWParseLoader<GWSearchGuildsLoader.Data>
{
	public class Data
	{
		public string error;
		public Result result;
	}

	public class Result
	{
		public GuildData[] GuildData;
	}
	
	public override string FunctionName { get { return "search_guilds"; } }
	
	public bool UseFilters;
	public int GuildStyle;
	public int MinGuildLevel;
	public string FilterName = string.Empty;
	private int TieOrderSeed;

	protected override void SetupRequestData(Port.GenericObject pData)
	{
		pData.Set("UseFilters", UseFilters);
		pData.Set("GuildStyle", GuildStyle);
		pData.Set("MinGuildLevel", MinGuildLevel);
		pData.Set("Name", FilterName);
	}

	protected override IEnumerator OnLoadFinished(Data loadResult)
	{
		yield break;
	}
	
	public static GWSearchGuildsLoader Inst{get {return (GWSearchGuildsLoader)GWLoaderMgr.Inst.Loaders.Find((GWLoader el) => el is GWSearchGuildsLoader);}}
	
	public static Coroutine DoRequest(int guildStyle, int minGuildLevel, string name, bool useFilters = true)
	{
		return Inst.StartCoroutine(Inst.DoRequestAsync(guildStyle, minGuildLevel, name, useFilters));
	}
	
	private IEnumerator DoRequestAsync(int guildStyle, int minGuildLevel, string name, bool useFilters)
	{
		// Waits for any earlier request on this loader to finish, so its filter fields are not
		// overwritten mid-request.
		while(Loading)
		{
			yield return null;
		}

		UseFilters = true;
		{
			UseFilters = useFilters;
			GuildStyle = guildStyle;
			MinGuildLevel = minGuildLevel;
			FilterName = name;
		}
	
		yield return Load();
	}

	/// <summary>
	/// The server doesn't have the ability to check for duplicates and sort the guilds by relevancy
	/// For example: if we are a style 1 guild and I try to suggest guilds we will get a list that
	/// contains week guilds that were recently modified and won't contain high level style 1 guilds.
	/// By removing duplicates from 2 lists we increase the relevancy.
	/// </summary>
	/// <returns>The results without duplicates.</returns>
	public List<GuildData> GetResultsWithoutDuplicates(bool sort = true)
	{
		var loadResult = LoadResult;
		var ret = new List<GuildData>(loadResult.result.GuildData);
		while (true)
		{
			// Removes one copy per pass until no two entries share an Id, keeping the last copy of
			// each Id. The scan is quadratic per pass, so cost grows quickly with list size.
			var dup = ret.Find(guild => ret.Find(el=>el != guild && el.Id == guild.Id) != null);
			if (dup == null)
			{
				break;
			}
			ret.Remove(dup);
		}

		// Sorting only applies when filters were used, since GuildStyle is otherwise not a
		// meaningful reference point.
		if (sort && UseFilters)
		{
			TieOrderSeed = Random.Range(int.MinValue, int.MaxValue);
			ret.Sort(GuildJoinSortComparer);
		}
		return ret;
	}

	/// <summary>
	/// Orders guilds by how far their style is from the requested GuildStyle. For example, with
	/// GuildStyle 2, a style 2 guild (distance 0) sorts before a style 5 guild (distance 3).
	/// </summary>
	public int GuildJoinSortComparer(GuildData a, GuildData b)
	{
		var distA = Mathf.Abs(GuildStyle - a.GuildStyle);
		var distB = Mathf.Abs(GuildStyle - b.GuildStyle);
		var ret = distA.CompareTo(distB);
		// Equal distances get a random order, so tied guilds are shuffled on each sort. The order
		// comes from the sort's seed, so it stays the same for every comparison within one sort.
		if (ret == 0)
		{
			ret = (a.GetHashCode() ^ TieOrderSeed).CompareTo(b.GetHashCode() ^ TieOrderSeed);
		}
		return ret;
	}
}
