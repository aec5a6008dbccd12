/*
 * Draws one Guild Wars battle button in one of three states, chosen by which InitialiseBattleData
 * overload is called: unknown opponent, finished battle with win and loss icons, or known opponent
 * with a kingdom backdrop and a spawned avatar. The first two overloads destroy any avatar left
 * from the third, and the first and third destroy result icons left from the second. Result icons
 * are cloned from ResultsIconSprite into ResultSprites, reused when the next result has the same
 * total count, and scaled down together to fit the button width.
 */
using System;
using UnityEngine;
public class GuildWarsAttackBattle : GWButton
{
	public UILabel PointsLabel;
	public UILabel NameLabel;
	public UILabel RankLabel;
	public UITexture HeroBackgroundTexture;
	public UISprite ResultsIconSprite;
	public GWSizer ResultsIconsSizerParent;
	public UISprite RankSprite;
	public UISprite HeroFadeSprite;
	public Transform AvatarParent;
	public Avatar AvatarPrefab;
	public UIPanel ButtonPanel;

	public float AvatarMaleXOffset;
	public float AvatarFemaleXOffset;
	public float AvatarYOffset;
	private UISprite[] ResultSprites;
	private Avatar AvatarObject;
	public const string RANK_SPRITE_NAME_FORMAT = "icon_guildwars_rank{0}";
	public const int NUM_RANKS = 5;
	public float ClipAvatarTorsoPercetage = 0.5f;
	public float AvatarScale = 1;
	protected void Awake()
	{
		GuildWarsMenu menu = GWMenuSuperSystem.Inst.PrimaryMenuSystem.FindMenuByType(typeof(GuildWarsMenu)) as GuildWarsMenu;
		if (menu != null && menu.GetComponent<UIPanel>() != null)
		{
			// One above the Guild Wars menu panel's depth, so the button draws on top of that
			// menu.
			ButtonPanel.depth = menu.GetComponent<UIPanel>().depth + 1;
		}
	}
	public void InitialiseBattleData(int rank, bool showBattleCompleteBanner = false)
	{
		SetRankSpriteAndPoints(rank);
		HeroBackgroundTexture.enabled = false;
		HeroFadeSprite.gameObject.SetActive(false);
		NameLabel.text = "???";
		ResultsIconSprite.gameObject.SetActive(false);
		DestroyResultIcons();
		if (AvatarObject != null)
		{
			UnityEngine.Object.Destroy(AvatarObject.gameObject);
		}
	}
	/// <summary>
	/// UV crop of the backdrop texture: starting 35% up, 90% wide and 60% tall.
	/// </summary>
	static Rect HeroBackgroundUVRect = new Rect(new Vector2(0f, 0.35f), new Vector2(0.9f, 0.6f));
	public void InitialiseBattleData(int rank, GuildWarsBattleResultData battleResults)
	{
		HeroBackgroundTexture.enabled = false;
		HeroFadeSprite.gameObject.SetActive(false);
		if (AvatarObject != null)
		{
			UnityEngine.Object.Destroy(AvatarObject.gameObject);
		}
		SetRankSpriteAndPoints(rank);
		int numLosses = 0;
		// Without results both counts end at 0, so no icons are made.
		int numWins = ((battleResults != null) ? 1 : 0);
		if (battleResults != null)
		{
			NameLabel.text = battleResults.N;
			numLosses = battleResults.L;
			numWins = battleResults.W;
		}
		else
		{
			NameLabel.text = "???";
		}

		ShowBattleResults(numWins, numLosses);
	}
	public void InitialiseBattleData(int rank, GWUserData opponentData)
	{
		if (opponentData == null) { return; }
		DestroyResultIcons();
		SetRankSpriteAndPoints(rank);
		NameLabel.gameObject.SetActive(true);
		NameLabel.text = opponentData.Name;
		string bkgFilebase = "HeroBackdrop";
		KingdomData kingdomData = KingdomDataMgr.Inst.GetKingdomData(opponentData.HomeKingdomId);
		
		if (kingdomData != null)
		{
			// A kingdom with FileBase "K06" gives "HeroBackdrop_K06"; without kingdom data the
			// plain "HeroBackdrop" file is used.
			bkgFilebase = string.Format("{0}_{1}", bkgFilebase, kingdomData.FileBase);
		}
		
		HeroBackgroundTexture.enabled = true;
		HeroBackgroundTexture.SetTextureName(HelperFunctions.GetTroopCardTextureFilePath(bkgFilebase), false, false, HeroBackgroundUVRect);
		if (AvatarObject != null)
		{
			UnityEngine.Object.Destroy(AvatarObject.gameObject);
		}
		AvatarObject = null;
		AvatarObject = CreateAvatarObject(opponentData);
	}
	private void SetRankSpriteAndPoints(int rank)
	{
		// rank is zero-based: rank 2 uses sprite "icon_guildwars_rank2", text [GUILDWARS_RANK_3]
		// and GuildWarsBattlePoints[2], so it must be a valid index into that table.
		RankSprite.spriteName = string.Format(RANK_SPRITE_NAME_FORMAT, rank);
		RankLabel.TextId("[GUILDWARS_RANK_"+(rank+1).ToString()+"]");
		PointsLabel.text = LocalizationMgr.GetText("[%_POINTS_EARNED]", GWGameState.Inst.EconomyModel.GuildWarsBattlePoints[rank]);
	}
	public void ShowBattleResults(int numWins, int numLosses)
	{
		// When the total matches, the existing sprites are recolored in place; otherwise they are
		// destroyed and a new empty array of the new size is made.
		if (ResultSprites == null || ResultSprites.Length != numLosses + numWins)
		{
			DestroyResultIcons();
			ResultSprites = new UISprite[numLosses + numWins];
		}
		int spriteCount = 0;
		int iconWidth = ResultsIconSprite.width;
		// Losses fill the first slots and wins continue after them, because spriteCount is shared
		// through ref.
		CreateResultIcons(numLosses, "icon_defeat", HelperFunctions.COLOR_DEFEAT, ref spriteCount);
		CreateResultIcons(numWins, "icon_victory", HelperFunctions.COLOR_VICTORY, ref spriteCount);
		// Max with 1 keeps the divisor nonzero when there are no icons. Three 40-wide icons in a
		// 100-wide background give 120 and a scale of about 0.83; the scale is capped at 1, so
		// icons never grow.
		int totalWidth = Mathf.Max(spriteCount, 1) * iconWidth;
		float scalar = Mathf.Min((float)Background.width / (float)totalWidth, 1f);
		ResultsIconsSizerParent.transform.localScale = new Vector3(scalar, scalar);
		ResultsIconsSizerParent.ForceRefresh();
	}
	private void CreateResultIcons(int numToCreate, string spriteName, Color spriteColor, ref int spriteCount)
	{
		for (int i = 0; i < numToCreate; i++)
		{
			// Empty slots get a clone of the ResultsIconSprite template; filled ones are reused.
			UISprite spriteToInit = (ResultSprites[spriteCount] != null) ? ResultSprites[spriteCount] : UnityEngine.Object.Instantiate(ResultsIconSprite);
			spriteToInit.spriteName = spriteName;
			spriteToInit.color = spriteColor;
			spriteToInit.transform.parent = ResultsIconsSizerParent.transform;
			spriteToInit.transform.localScale = Vector3.one;
			spriteToInit.gameObject.SetActive(true);
			ResultSprites[spriteCount] = spriteToInit;
			spriteCount = spriteCount + 1;
		}
	}
	private void DestroyResultIcons()
	{
		if (ResultSprites == null)
		{
			return;
		}

		for (int i = 0; i < ResultSprites.Length; i++)
		{
			UnityEngine.Object.Destroy(ResultSprites[i].gameObject);
		}
		// Clearing the sizer list and nulling the array makes the next ShowBattleResults allocate
		// afresh.
		ResultsIconsSizerParent.ClearSizingList();
		ResultSprites = null;
	}
	private Avatar CreateAvatarObject(GWUserData userData)
	{
		
		
	
		Avatar avatarObject = UnityEngine.Object.Instantiate(AvatarPrefab) as Avatar;
		avatarObject.SetDepth(10);
		// Avatar data is refreshed before Init reads it.
		userData.RefreshAvatarData();
		avatarObject.gameObject.SetActive(true);
		// Gender 0 picks the male X offset, and any other value the female one.
		avatarObject.Init(userData, AvatarParent, (userData.Gender == 0) ? AvatarMaleXOffset : AvatarFemaleXOffset, AvatarYOffset, AvatarScale);
		avatarObject.Alpha = 1;
		avatarObject.gameObject.SetActive(true);
		// The fade sprite appears with every avatar; the other two overloads hide it.
		HeroFadeSprite.gameObject.SetActive(true);

		// If the player is not wearing a helmet, clip the avatar head for some races
		if(userData.AvatarData.CostumeHelmet == -1)
		{
			float headClipPercentage = 0.87f;
			if(userData.AvatarData.Race == Avatar.Races.Lapina)
			{
				avatarObject.ClipPartPct(Avatar.PartIndex.Head, headClipPercentage); 
			}
			else if(userData.AvatarData.Race == Avatar.Races.Gurakk && userData.AvatarData.Gender == Avatar.Genders.Female)
			{
				avatarObject.ClipPartPct(Avatar.PartIndex.HairFront, headClipPercentage);
			}
		}

		return avatarObject;
	}
}
