/*
 * Shows one sentinel card: title, Roman-numeral level badge, the player's bonus and the
 * higher-ranked guildmates' bonus, a kingdom background loaded by coroutine, and either an upgrade
 * button or a max-level label. The 4-argument SetSentinelData does the display work and the other
 * overloads then switch the upgrade controls. OpenUpgradeSentinelMenu passes the stored type,
 * which is Attack until SetSentinelData runs.
 */
using System;
using System.Collections;
using UnityEngine;

public class GuildWarsSentinelDisplay : GWMenuChild
{ 
	/// <summary>
	/// Count equals the number of real types (4) and sizes per-type arrays in the breakdown menu;
	/// it is not a sentinel itself.
	/// </summary>
	public enum SentinelType
	{
		Attack = 0,
		Life,
		Armor,
		Magic,
		
		Count,
	}
	
	/// <summary>
	/// Indexed by SentinelType, giving each sentinel the kingdom whose background it shows.
	/// </summary>
	private static int[] SENTINEL_KINGDOM_IDS = new int[]
	{
		3021, // aleria
		3015, // (windrip) souleater 
		3036, // gads golem
		3030 // bastille
	};
	
	public UILabel TitleLabel;
	public UILabel LevelLabel;
	public UILabel MyBonusLabel;
	public UILabel GuildmateBonusLabel;
	public UILabel SentinelAtMaxLevelLabel;
	public UISprite LevelBackgroundSprite;
	public UITexture KingdomBackgroundTexture;
	
	public GWButton Button;
	public GuildWarsUpgradeSentinelsMenu UpgradeMenuPrefab;
	
	private SentinelType Sentinel;
	private int SentinelKingdomId = -1;
	
	public override void Init(GWMenuElement parent)
	{
		base.Init(parent);
		
		if(Button != null)
		{
			Button.Init(parent);
		}
	}
	
	public void SetSentinelData(SentinelType type, int sentinelLevel, int bonus, float guildMateBonus, bool moreLevelAvailable)
	{
		SetSentinelData(type, sentinelLevel, bonus, guildMateBonus);
		SetUpgradesAvailable(moreLevelAvailable);
	}
	
	public void SetSentinelData(SentinelType type, int sentinelLevel, int bonus, float guildMateBonus, int cost, string currencySpriteName)
	{
		// Passes true for more levels, so the upgrade button shows and the max-level label hides.
		SetSentinelData(type, sentinelLevel, bonus, guildMateBonus, true);
	}
	
	public void SetSentinelData(SentinelType type, int sentinelLevel, int bonus, float guildMateBonus)
	{
		// Level 0 counts as locked: the badge sprite is hidden, the level text is empty and both
		// bonus labels are deactivated.
		bool sentinelUnlocked = sentinelLevel > 0;
		
		Sentinel = type;
		
		if(KingdomBackgroundTexture != null)
		{
			StartCoroutine(SetKingdomImage(SENTINEL_KINGDOM_IDS[(int)Sentinel]));
		}
		
		// The key is the upper-case type name, e.g. Armor gives "[ARMOR]"; the sprite uses the
		// lower-case name, "sentinel_icon_armor".
		TitleLabel.text = LocalizationMgr.GetText(string.Format("[{0}]", type.ToString().ToUpper()));
		
		LevelBackgroundSprite.spriteName = string.Format("sentinel_icon_{0}", type.ToString().ToLower());
		LevelBackgroundSprite.enabled = sentinelUnlocked;
		
		LevelLabel.text = !sentinelUnlocked ? string.Empty : HelperFunctions.ToRoman(sentinelLevel);
		
		MyBonusLabel.gameObject.SetActive(sentinelUnlocked);
		MyBonusLabel.text = string.Format("+{0} {1}", bonus, LocalizationMgr.GetText(string.Format("[{0}]", type.ToString().ToUpper())));
		
		if(GuildmateBonusLabel != null)
		{
			GuildmateBonusLabel.gameObject.SetActive(sentinelUnlocked);
			// Two decimals, so a guildmate bonus of 1.5 shows as "+1.50".
			GuildmateBonusLabel.text = string.Format("+{0} {1}", guildMateBonus.ToString("0.00"), LocalizationMgr.GetText(string.Format("[FOR_HIGHER_RANKED_GUILDMATES]", type.ToString().ToUpper())));
		}
		
		if(base.gameObject != null)this.gameObject.name += "_"+type.ToString();
	}
	
	public void OpenUpgradeSentinelMenu()
	{
		//show menu
		GWMenuSystem menu = GWMenuSuperSystem.Inst.PrimaryMenuSystem;
		GuildWarsUpgradeSentinelsMenu prefab = UpgradeMenuPrefab;
		GuildWarsUpgradeSentinelsMenu.InitData data = new GuildWarsUpgradeSentinelsMenu.InitData(this.Sentinel);
		menu.PushMenu(prefab , null, false, false, data);
	}
	
	
	//////KINGDOM BACKGROUND STUFFS/////////
	public IEnumerator SetKingdomImage(int kingdomId)
	{
		// Returns early when this kingdom is already shown; the id is recorded only after its
		// kingdom data is found.
		if(KingdomBackgroundTexture == null || SentinelKingdomId == kingdomId)
		{
			yield break;
		}
		
		KingdomData kingdomData = KingdomDataMgr.Inst.GetKingdomData(kingdomId);
		
		if(kingdomData == null)
		{
			yield break;
		}
		
		SentinelKingdomId = kingdomId;
		string fileBase = kingdomData.FileBase;
		string fileName = HelperFunctions.GetBackgroundTextureFilePath(fileBase);
		
		yield return KingdomBackgroundTexture.SetTextureName(fileName, fileBase,false,false,new Rect(),
		() => {
			GWTextureManager.Entry textureEntry;
			GWTextureAtlas.Entry atlasEntry;
			if(!GWTextureManager.Inst.GetTextureAndAtlasEntries(fileName, fileBase, out textureEntry, out atlasEntry))
			{
				return;
			}
			
			// For atlas entries the UV rect is fitted to the widget's aspect ratio: with a 200 x
			// 100 widget and UV height 0.5, width becomes 1.0, x 0.5 and y 0.5.
			if(atlasEntry != null)
			{
				Rect uvRect = new Rect(KingdomBackgroundTexture.uvRect);
				float aspectRatio = (float)KingdomBackgroundTexture.width / (float)KingdomBackgroundTexture.height;
				uvRect.width = (uvRect.height * aspectRatio);
				uvRect.x = (uvRect.width / 2);
				uvRect.y = 1- uvRect.height;
				KingdomBackgroundTexture.uvRect = uvRect;
			}
		});
	}
	
	private void SetUpgradesAvailable(bool moreAvailable)
	{
		// When both exist, exactly one of the max-level label and the upgrade button is active.
		if(SentinelAtMaxLevelLabel != null)
		{
			SentinelAtMaxLevelLabel.gameObject.SetActive(!moreAvailable);
		}
		
		if(Button != null)
		{
			Button.gameObject.SetActive(moreAvailable);
		}
	}
}
