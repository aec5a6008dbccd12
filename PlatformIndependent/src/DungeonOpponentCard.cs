/*
 * Shows one dungeon opponent as a card with its troop art, name, level, help text and possible
 * rewards, and lets the player start that fight. SetCardData fills the card from a DungeonBattle
 * and its position. It compares that position with the dungeon's current BattleIndex to show the
 * card as current, upcoming or defeated. The fight button leads through FightOpponent and
 * ShowDungeonPuzzleIntro to launching dungeon mode. The help buttons swap the rewards panel for
 * the help panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DungeonOpponentCard : GWMenu
{
    #region Prefabs
    public GameObject AvatarHolder;
    #endregion

    public GameObject Defeated;

    public GameObject CardRewards;
    public GameObject CardHelp;
    public GameObject[] RewardGroup;

    public GWButton HelpButtonController;
    public GWButton HelpButtonTouch;
    public GWButton FightButton;
    public GWButton ButtonBack;
    public UISprite FightButtonInactive;

    public ControllerIcon HelpControllerIcon;
    public UITexture PlayerImage;
    public UITexture[] RewardImage;
    public UILabel[] RewardValue;
    public UILabel BattleName;
    public UILabel BattleTroopName;
    public UILabel BattleLevel;
    public UILabel BattleDescription;

    public GameObject AvatarPrefab
    {
        get; set;
    }

    private int battleIndex;
    private bool isDefeated;
    public void InitialiseCard()
    {
        // Attaches the three buttons to this menu; SetCardData sets their click handlers later.
        HelpButtonController.Init(this);
        HelpButtonTouch.Init(this);
        FightButton.Init(this);
    }

    public void SetCardData(DungeonBattle battle, int index)
    {
        DungeonData dungeonData = GWGameState.Inst.DungeonData;
        DungeonReward[] rewards = battle.RewardArray;
        isDefeated = false;

        battleIndex = index;
        
        HelpControllerIcon.IconType = ControllerIconMapper.Icons.West;
        
        GWTroopData troopData = GWTroopDataMgr.Inst.GetTroopData(battle.DisplayTroopId);

        // The first two positions are labelled mini and the rest mega. The level comes from the
        // economy model's table at the same index.
        if (index < 2)
        {
            BattleName.TextId("[DUNGEON_MINI]");
        } 
        else
        {
            BattleName.TextId("[DUNGEON_MEGA]");
        }

        BattleTroopName.TextId(troopData.Name);
        BattleLevel.text = LocalizationMgr.GetText("[LEVEL]") + " " + GWGameState.Inst.EconomyModel.Dungeon_TroopLevels[index];
        BattleDescription.TextId("[DUNGEON_TROOP_HELP_" + battle.DisplayTroopId + "]");

        // Only the card at the current BattleIndex gets an active fight button, and its back
        // button is bound to FightOpponent too. Later cards show the inactive sprite. Earlier
        // cards show Defeated and set isDefeated, which makes FightOpponent return early.
        if (index == dungeonData.BattleIndex)
        {
            FightButton.gameObject.SetActive(true);
            FightButtonInactive.gameObject.SetActive(false);
            EventDelegate.Set(ButtonBack.OnClick, () => { FightOpponent(); });
        }
        else if (index > dungeonData.BattleIndex)
        {
            FightButton.gameObject.SetActive(false);
            FightButtonInactive.gameObject.SetActive(true);
            Defeated.SetActive(false);
        }
        else if (index < dungeonData.BattleIndex)
        {
            FightButton.gameObject.SetActive(false);
            FightButtonInactive.gameObject.SetActive(false);
            Defeated.SetActive(true);
            isDefeated = true;
        }

        if (rewards != null)
        {
            for (int i = 0; i < rewards.Length; ++i)
            {
                string textureName = string.Empty;

                DungeonReward reward = rewards[i];

                if (reward == null)
                {
                    continue;
                }

                switch(reward.Type)
                {
                    case "shard":
                        textureName = "JewelShard";
                        break;
                    case "diamond":
                        textureName = "JewelDiamond";
                        break;
                    default:
                        // Other reward types map to a numbered jewel texture, zero-padded below
                        // 10, e.g. Data 7 gives Jewel07 and 12 gives Jewel12.
                        string textureNumber = HelperFunctions.LocalizeInt(reward.Data);
                        if(reward.Data < 10)
                        {
                            textureNumber = "0" + textureNumber;
                        }
                        textureName = "Jewel" + textureNumber;
                        break;
                }

                // The rewards array must not be longer than RewardImage, RewardValue and
                // RewardGroup. Null entries are skipped and leave their slot as it was.
                UITexture texture = RewardImage[i];
                string filePath = string.Format("Graphics/{0}/Runes.png", GWAssetManager.ASSETS_QUALITY);
                texture.SetTextureName(filePath, textureName, false, true, new Rect(), () => texture.FitInWidget(filePath, textureName, GWTextureManager_UITextureExtensions.HorizontalAnchor.Center, GWTextureManager_UITextureExtensions.VerticalAnchor.Center, true));
                RewardValue[i].text = reward.Amount.ToString();

                // A reward that isn't certain gets its chance appended inside a grey colour tag,
                // e.g. amount 2 at chance 25 reads 2 (25%).
                if (reward.Chance != 100)
                {
                    RewardValue[i].text += "[AAAAAA] (" + reward.Chance.ToString() + "%)";
                }
                
                RewardGroup[i].SetActive(true);
            }
        }
        

        // new buttons
        EventDelegate.Set(HelpButtonController.OnClick, () => { ToggleHelp(); });
        // EventDelegate.Set replaces earlier handlers, so filling the card again doesn't stack
        // click handlers.
        EventDelegate.Set(HelpButtonTouch.OnClick, () => { ToggleHelp(); });
        EventDelegate.Set(FightButton.OnClick, () => { FightOpponent(); });
        GWGameState.Inst.StartCoroutine(HelperFunctions.SetCardTextureAndCalculateUVs(PlayerImage, troopData.FileBase, TroopCard.CardStyles.LargeTroop, 0f));
    }

    protected void FightOpponent()
    {
        if (isDefeated == true)
        {
            return;
        }

        GWGameState.Inst.StartCoroutine(ShowDungeonPuzzleIntro());
        
    }

    private IEnumerator ShowDungeonPuzzleIntro()
    {
        // Checks that the game state's current BattleIndex lies inside BattleArray. The launch
        // below uses the index this card was given in SetCardData.
        if (GWGameState.Inst.DungeonData == null || GWGameState.Inst.DungeonData.BattleArray == null || GWGameState.Inst.DungeonData.BattleIndex >= GWGameState.Inst.DungeonData.BattleArray.Length)
        {
            Debug.LogWarning("No battle available to fight");
            yield break;
        }

        // Battle mode is switched to Dungeon before the launch is awaited.
        GWGameState.Inst.BattleMode = GWGameState.BattleModes.Dungeon;
        yield return GWMenuSuperSystem.Inst.LaunchDungeonMode(battleIndex);
    }

    public void ToggleHelp()
    {
        // Uses activeInHierarchy, so the help panel counts as hidden whenever a parent is
        // inactive, and a click then shows it.
        if (CardHelp.activeInHierarchy == true)
        {
            CardHelp.SetActive(false);
            CardRewards.SetActive(true);
        }
        else
        {
            CardHelp.SetActive(true);
            CardRewards.SetActive(false);
        }
    }
}
