/*
 * Builds the sentinel bonus breakdown: one GuildWarsSentinelBonusesRow per sentinel type, showing
 * what each war slot's guildmate adds, the player's own sentinel bonus and the total.
 * InitialiseMenuData fills gaps in the guildmate level table, multiplies each level by that
 * sentinel's HigherBonus for the slot, and hands each row its products with the player's rank.
 */
using UnityEngine;

public class GuildWarsSentinelBonusesBreakdownMenu : GWMenu
{
	/// <summary>
	/// Same order as SentinelType, so row i pairs this icon with sentinel i; every name starts with
	/// the 11 characters "icon_skill_".
	/// </summary>
	private static string[] ICON_SPRITE_NAMES = new string[]
	{
		"icon_skill_attack",
		"icon_skill_life",
		"icon_skill_armor",
		"icon_skill_magic",
	};
	
	public class InitData : GWMenuData
	{
		public int MyGuildWarRank = 0;
		public int[] MyTotalBonus = null;
		public int[] MySentinelOnlyBonus = null;
		public int[][] GuildmateSentinelLevels = null;
		
		public InitData(int guildWarRank, int[] totalBonus, int[] sentinelBonus, int[][] guildmateSentinelLevels)
		{
			MyGuildWarRank = guildWarRank;
			MyTotalBonus = totalBonus;
			MySentinelOnlyBonus = sentinelBonus;
			GuildmateSentinelLevels = guildmateSentinelLevels;
		}
	}
	
	public GWSizer BonusRowsSizerParent;
	public GuildWarsSentinelBonusesRow BonusesRowPrefab;
	
	private GuildWarsSentinelBonusesRow[] BonusRows;
	
	public GuildWarsSentinelBonusesBreakdownMenu(){}
	
	public override void InitialiseMenuData(GWMenuData menuData)
	{
		InitData data = menuData as InitData;
		if(data == null)
		{
			Debug.LogError("error with menu data passing into GuildWarsSentinelBonusesBreakdownMenu");
			return;
		}
		
		// This table is indexed [war slot][sentinel type]; a null table or null row becomes zeros,
		// so that slot counts as level 0.
		int[][] guildmateSentinalLevels = data.GuildmateSentinelLevels;
		if(guildmateSentinalLevels == null)
		{
			guildmateSentinalLevels = new int[GuildWarsDataClass.MAX_GUILD_WAR_SLOTS][];
			for(int slotIndex = 0; slotIndex < guildmateSentinalLevels.Length; ++slotIndex) // 5 rows, 1 for each war slot
			{
				guildmateSentinalLevels[slotIndex] = new int[(int)GuildWarsSentinelDisplay.SentinelType.Count]; //4 columns per row, 1 for each type of sentinel
			}
		}
		else
		{
			for(int slotIndex = 0; slotIndex < guildmateSentinalLevels.Length; ++slotIndex) // 5 rows, 1 for each war slot
			{
				if(guildmateSentinalLevels[slotIndex] == null)
				{
					guildmateSentinalLevels[slotIndex] = new int[(int)GuildWarsSentinelDisplay.SentinelType.Count]; //4 columns per row, 1 for each type of sentinel
				}
			}
		}
		
		GWEconomyModel em = GWGameState.Inst.EconomyModel;
		// Indexed the other way, [sentinel type][war slot], so each row gets one array. A
		// guildmate in slot 2 with attack level 3 and an attack HigherBonus[2] of 0.5 gives cell
		// [0][2] = 1.5.
		float[][] higherRankedSentinels = new float[(int)GuildWarsSentinelDisplay.SentinelType.Count][];
		
		GuildWarsSentinelData sentinelData = null;
		
		float sentinelLevel = 0f;
		
		for(int sentinelRowIndex = 0; sentinelRowIndex < higherRankedSentinels.Length; ++sentinelRowIndex) //For each sentinel
		{
			higherRankedSentinels[sentinelRowIndex] = new float[GuildWarsDataClass.MAX_GUILD_WAR_SLOTS]; // 5 entries, 1 for each war slot
			// The slot index also stops at the number of sentinels in the economy model; a slot
			// past the guildmate table reads level 0.
			for(int sentinelRankCellIndex = 0; sentinelRankCellIndex < higherRankedSentinels[sentinelRowIndex].Length && sentinelRankCellIndex < em.GuildWarsSentinels.Length; 
				++sentinelRankCellIndex) //And each Rank row
			{
				sentinelLevel = sentinelRankCellIndex < guildmateSentinalLevels.Length && sentinelRowIndex < guildmateSentinalLevels[sentinelRankCellIndex].Length ? guildmateSentinalLevels[sentinelRankCellIndex][sentinelRowIndex] : 0;
				sentinelData = em.GuildWarsSentinels[sentinelRowIndex];
				// The guard compares the rank index against HigherBonus length, and the array is
				// read with the rank index.
				if(sentinelRankCellIndex < sentinelData.HigherBonus.Length)
				{
					higherRankedSentinels[sentinelRowIndex][sentinelRankCellIndex] += sentinelLevel * sentinelData.HigherBonus[sentinelRankCellIndex];
				}
			}
		}
		
		// Copied element by element into fresh arrays before they reach the rows.
		float[][] higherRankedSentinelsUnaltered = new float[higherRankedSentinels.Length][];
		for(int sentinelRowIndex = 0; sentinelRowIndex < higherRankedSentinels.Length; ++sentinelRowIndex) //For each sentinel
		{
			higherRankedSentinelsUnaltered[sentinelRowIndex] = new float[higherRankedSentinels[sentinelRowIndex].Length];
			for(int sentinelRankCellIndex = 0; sentinelRankCellIndex < higherRankedSentinels[sentinelRowIndex].Length; 
				++sentinelRankCellIndex)
			{
				higherRankedSentinelsUnaltered[sentinelRowIndex][sentinelRankCellIndex] = higherRankedSentinels[sentinelRowIndex][sentinelRankCellIndex];
			}
		}
		
		// The row count follows MyTotalBonus, and i also indexes ICON_SPRITE_NAMES, the products
		// and MySentinelOnlyBonus, so MyTotalBonus must be no longer than any of them.
		BonusRows = new GuildWarsSentinelBonusesRow[data.MyTotalBonus.Length];
		for(int i = 0; i < BonusRows.Length; ++i)
		{
			// Removing the first 11 characters keeps the type word: "icon_skill_attack" gives
			// "attack Row".
			BonusRows[i] = BonusRowsSizerParent.gameObject.InstantiateChild(BonusesRowPrefab, string.Format("{0} Row", ICON_SPRITE_NAMES[i].Remove(0, 11)));
				
			BonusRows[i].SetData(ICON_SPRITE_NAMES[i], data.MyGuildWarRank, higherRankedSentinelsUnaltered[i], data.MySentinelOnlyBonus[i], data.MyTotalBonus[i]);
		}
		
		// Refreshed after every row is added so the sizer lays them out together.
		BonusRowsSizerParent.ForceRefresh();
	}
}
