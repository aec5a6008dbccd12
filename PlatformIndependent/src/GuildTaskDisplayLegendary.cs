/*
 * Shows a guild task's percent progress, the user's four guild troop stat bonuses and two sample
 * troop cards over a background. SetTask fills the base display first, then the labels, then
 * starts the background load, which finishes later. It builds the troop cards only when
 * Troop1Anchor has no children, so repeated calls keep the first cards. InstantiateTroops draws
 * one troop from the rarity-5 list and one from the rarity-4 list of VIP-key troops, and shows
 * both at one looked-up level.
 */
using System;
using UnityEngine;
public class GuildTaskDisplayLegendary : GuildTaskDisplay
{
	public UILabel PercentComplete;
	public UILabel BonusAttack;
	public UILabel BonusHealth;
	public UILabel BonusArmor;
	public UILabel BonusMagic;
	public UITexture mainBackground;
	public UITexture statBackground;
	public UITexture backgroundRect;
	public GameObject Troop1Anchor;
	public GameObject Troop2Anchor;
	public GuildMenu guildMenu;
	/// <summary>
	/// The index is fixed at 6 and any assignment is ignored.
	/// </summary>
	protected override int TaskIndex
	{
		get
		{
			return 6;
		}
		set
		{
		}
	}
	public void SetTask(GuildTaskData taskData, int currentProgress, GWUserData userData)
	{
		SetTask(taskData, currentProgress);
		// Progress is divided in floating point before the cast truncates, so 150 of a cost of 600
		// gives 0.25 * 100 = 25, shown as "25%".
		int percent = (int)(((float)currentProgress)/(float)taskData.Cost * 100);
		PercentComplete.text = string.Format("{0}%", HelperFunctions.LocalizeInt(percent));
		SetBackgrounds();
		BonusAttack.text = string.Format("+{0}", userData.GuildTroopAttackBonus);
		BonusArmor.text = string.Format("+{0}", userData.GuildTroopArmorBonus);
		BonusHealth.text = string.Format("+{0}", userData.GuildTroopHealthBonus);
		BonusMagic.text = string.Format("+{0}", userData.GuildTroopMagicBonus);
		if (Troop1Anchor.transform.childCount == 0)
		{
			InstantiateTroops();
		}
	}
	private void InstantiateTroops()
	{
		int troop1ID;
		int troop2ID;
		troop1ID = 0;
		troop2ID = 0;
		int indexOfRandomEpicTroop = -1;
		int tries = 0;
		GWTroopData Troop1 = null;
		GWTroopData Troop2 = null;
		// The candidate pools start from every troop obtainable with VIP keys, reduced to unique
		// IDs sorted by rarity, then split into the rarity-4 and rarity-5 sets used below.
		int[] possibleTroopsForVIPKeys = GWGameState.Inst.GetPossibleTroopsForKeyType(RewardKeyType.VIPKeys, null);
		int[] possibleRaritySortedVIPKeys = GWGameState.Inst.GetUniqueRaritySortedTroopList(possibleTroopsForVIPKeys);
		int[] allNonLegendaryTroopList = GWGameState.Inst.GetUniqueTroopListInRarity(possibleRaritySortedVIPKeys, 4);
		int[] allLegendaryTroopList = GWGameState.Inst.GetUniqueTroopListInRarity(possibleRaritySortedVIPKeys, 5);
		if (Troop1 == null)
		{
			// Draws random IDs until one names a released, visible troop of rarity index 5 whose
			// ID is at least BASE_TROOP_ID, or until 20 draws are spent; the sentinel starts at -1
			// so the loop runs at least once.
			while (indexOfRandomEpicTroop < GWTroopData.BASE_TROOP_ID)
			{
				troop1ID = allLegendaryTroopList[UnityEngine.Random.Range(0, allLegendaryTroopList.Length)];
				
				Troop1 = GWGameState.Inst.WorldData.GetTroop(troop1ID);
				if (Troop1 != null && Troop1.IsReleased == true && Troop1.Invisible == false && Troop1.GetRarityIndex() == 5)
				{
					indexOfRandomEpicTroop = troop1ID;
				}
				if (++tries >= 20)
				{
					Debug.Log("Too many tries, skipping");
					break;
				}
			}
		}

		// Both the sentinel and the counter are reset so the second search gets its own 20 draws.
		indexOfRandomEpicTroop = 0;
		tries = 0;
		if (Troop2 == null)
		{
			while (indexOfRandomEpicTroop < GWTroopData.BASE_TROOP_ID)
			{

				troop2ID = allNonLegendaryTroopList[UnityEngine.Random.Range(0, allNonLegendaryTroopList.Length)];
				
				Troop2 = GWGameState.Inst.WorldData.GetTroop(troop2ID);
				if (Troop2 != null && Troop2.IsReleased == true && Troop2.Invisible == false && Troop2.GetRarityIndex() == 4)
				{
					indexOfRandomEpicTroop = troop2ID;
				}
				if (++tries >= 20)
				{
					Debug.Log("Too many tries, skipping");
					break;
				}
			}
		}

		// Each card is created under its own anchor, and that child is what the childCount check
		// in SetTask sees on later calls.
		TroopCard troop1Card = TroopCardMgr.InitTroopCard(Troop1Anchor, Troop1.Id);
		TroopCard troop2Card = TroopCardMgr.InitTroopCard(Troop2Anchor, Troop2.Id);

		// The level comes from TroopMaxLevelPerRarity at the first troop's rarity index, or 1 when
		// the table is shorter than that index, and the same level is used for both cards.
		int maxLevel =  GWGameState.Inst.EconomyModel.TroopMaxLevelPerRarity.Length > Troop1.GetRarityIndex() ? GWGameState.Inst.EconomyModel.TroopMaxLevelPerRarity[Troop1.GetRarityIndex()] : 1;
		GWTroopDataProgress troop1Progress = GWGameState.Inst.UserData.GetTroopAtLevel(Troop1.Id, maxLevel);
		GWTroopDataProgress troop2Progress = GWGameState.Inst.UserData.GetTroopAtLevel(Troop2.Id, maxLevel);
		troop1Card.Init(guildMenu, troop1Progress, TroopCard.CardStyles.LargeTroop);
		troop1Card.DisableProfileUpdates();
		troop1Card.SetUIDepth(10);
		troop1Card.SelectOnPress = false;

		troop2Card.Init(guildMenu, troop2Progress, TroopCard.CardStyles.LargeTroop);
		troop2Card.DisableProfileUpdates();
		// Depth 50 against 10 for the first card makes this card draw above it.
		troop2Card.SetUIDepth(50);
		troop2Card.SelectOnPress = false;
		}
	private void SetBackgrounds()
	{
		// The rect is centered on backgroundRect's local position: at (0, 0) with size 400 x 200
		// it starts at xMin -200, yMin -100 and is 400 wide and 200 tall.
		Rect background = new Rect(new Vector2(backgroundRect.transform.localPosition.x - backgroundRect.width / 2, backgroundRect.transform.localPosition.y - backgroundRect.height / 2), new Vector2((float)backgroundRect.width, (float)backgroundRect.height));
 		// Runs once the texture load completes; it reshapes the captured rect to the atlas entry's
 		// aspect ratio by width and applies the same cutout to both backgrounds, doing nothing if
 		// either entry is missing.
 		System.Action FinishLoadingAction = delegate()
		{
			GWTextureManager.Entry outBigEntry;
			GWTextureAtlas.Entry outSmallEntry;
			GWTextureManager.Inst.GetTextureAndAtlasEntries(HelperFunctions.GetBackgroundTextureFilePath("TreasureHunt"), "TreasureHunt", out outBigEntry, out outSmallEntry);
			if (outBigEntry != null && outSmallEntry != null)
			{
				background = GWTextureManager.FitToAtlasAspectRatio(fitToWidth: true, outSmallEntry, background.xMin, background.yMin, background.width, background.height);
				HelperFunctions.SetTextureCutout(mainBackground, HelperFunctions.GetBackgroundTextureFilePath("TreasureHunt"), "TreasureHunt", background, null, null);
				HelperFunctions.SetTextureCutout(statBackground, HelperFunctions.GetBackgroundTextureFilePath("TreasureHunt"), "TreasureHunt", background, null, null);
			}
		};
		// The load targets no texture; the callback above does the drawing.
		GWTextureManager.Inst.LoadTexture(HelperFunctions.GetBackgroundTextureFilePath("TreasureHunt"), (UITexture)null, null, false, false, default(Rect), FinishLoadingAction, false);
	}
}
