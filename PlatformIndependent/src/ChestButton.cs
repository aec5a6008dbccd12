using UnityEngine;
using System;

public class ChestButton : GWButtonDraggable
{
	
	public UITexture KeyIcon;
	public UITexture BackgroundTexture;
	
	public UILabel KeyCountLabel;
	public UILabel Title;
	public UILabel Subtitle;
	
	public GameObject KeyDisplayParent;
	
	private RewardKeyType KeyType;
	
	// For kingdom event keys setup
	private int KingdomId = -1;
	
	public void SetData(RewardKeyType keyType, string backgroundTexturePath, string backgroundTextureBase, Rect fullImageRect, GWTextureManager.Entry bgTextureEntry, GWTextureAtlas.Entry bgAtlasEntry)
	{
		SetData(keyType);
		SetData(backgroundTexturePath, backgroundTextureBase, fullImageRect, bgTextureEntry, bgAtlasEntry);
	}
	
	public void SetData(string backgroundTexturePath, string backgroundTextureBase, Rect fullImageRect, GWTextureManager.Entry bgTextureEntry, GWTextureAtlas.Entry bgAtlasEntry)
	{
		// The background cutout is loaded only once, and later calls keep the existing texture.
		if(BackgroundTexture.mainTexture == null)
		{
			HelperFunctions.SetTextureCutout(BackgroundTexture, backgroundTexturePath, backgroundTextureBase, fullImageRect, bgTextureEntry, bgAtlasEntry);
		}
	}
	
	public void SetData(RewardKeyType keyType)
	{
		KeyType				= keyType;
		
		UpdateKeyCount(KeyType);
		
		// Set title and key amount
		Title.TextId(string.Format("[KEYTYPE_{0}_TITLE]", (int)KeyType));
		
		if(KeyType == RewardKeyType.GuildKeys)
		{
			// Check to see if the user is in a guild
			if(GWGameState.Inst.UserData.IsInGuild)
			{
				// The shown level is the guild chest level plus one.
				Subtitle.TextId(string.Format("[KEYTYPE_{0}_SHORT_DESCRIPTION]", (int)KeyType), GWGameState.Inst.GuildData.ChestLevel + 1);
			}
			else
			{
				Subtitle.TextId("[JOIN_A_GUILD]");
				
				// Leave the button as is
				EventDelegate.Set(OnClick, delegate() {
					// Launch the guild join menu
					GWMenuSuperSystem.Inst.LaunchGuildJoinMenu();
				});
			}
		}
		else
		{
			Subtitle.TextId(string.Format("[KEYTYPE_{0}_SHORT_DESCRIPTION]", (int)KeyType));
		}
		
		// Launch a kingdom event key menu
		if(KeyType == RewardKeyType.EventKeys)
		{
			// Any failure looking up the event chest or kingdom is logged, and the plain subtitle
			// and click stay in place.
			try
			{
				KingdomId	= GWGameState.Inst.Chests[(int)KeyType].KingdomId;
				
				KingdomData	kingdomData	= KingdomDataMgr.Inst.GetKingdomData(KingdomId);
				
				if(kingdomData != null)
				{
					Subtitle.TextId("[KINGDOM_NAME_TROOPS]", kingdomData.LocalizedName);
			
					EventDelegate.Set(OnClick, delegate() {
						// Launch the chest menu with the interested kingdom id
						LaunchChestMenuWithKingdomId(KingdomId);
					});
				}			
			}
			catch(Exception exception)
			{
				Debug.LogException(exception);
			}
		}
	}
	
	public void UpdateKeyCount(RewardKeyType keyType)
	{
		// Hide the key display if we dont have any
		int keyCount	= GWGameState.Inst.UserData.KeyTypes[(int)keyType];
		
		// With zero keys the whole count display is hidden.
		KeyDisplayParent.SetActive(keyCount > 0);
		KeyCountLabel.text = HelperFunctions.LocalizeInt(keyCount);
		
		// Load the key icon
		if(KeyIcon.mainTexture == null)
		{
			IconTextureHelper.SetTextureFromType(RewardType.Keys, (int)keyType, KeyIcon, null);
		}
	}
	
	// Called by our EventDelegate
	public void LaunchChestMenu()
	{
		GWMenuSuperSystem.Inst.LaunchChestMenu(KeyType);
	}
	
	// Called into from our controller
	public void LaunchChestMenuWithKingdomId(int kingdomId)
	{
		GWMenuSuperSystem.Inst.LaunchChestMenu(KeyType, kingdomId);
	}
}
