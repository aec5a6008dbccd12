/*
 * Populates an opponent card in a PvP match list. Labels show the player's name, guild, defense
 * score, level and rewards, and a kingdom shield texture is loaded and fitted. InitialiseCard
 * hides the score widgets for casual cards, while SetCardData fills ranked score labels only when
 * ranked. The portrait is a troop card chosen from the defense team, steering away from troops
 * already used through a caller-supplied list that this method appends to. If no troop data is
 * found, an avatar is built and shown over a hero backdrop.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GWPvPCardButton : GWButton
{
    public GameObject AvatarPrefab { get; set; }

    public GameObject AvatarHolder;
    public GameObject PvPScoreGroup;
    public UITexture PlayerImage;
    public UITexture PlayerKingdom;
    public UILabel PlayerName;
    public UILabel PlayerGuild;
    public UILabel PlayerTeamScore;
    public UILabel PlayerLevel;
    public UILabel RewardGold;
    public UILabel RewardGlory;
    public UILabel RewardTrophy;
    public UILabel RewardPvPScore;
    public UILabel LossPvPScore;
    public GameObject RevengeNotificationObject;
    public GameObject RivalNotificationObject;

    Avatar avatar;
    /// <summary>
    /// Fraction passed to the avatar's torso clipping whenever the avatar is shown.
    /// </summary>
    private float AvatarClipTorsoPct = 0.8f;
    private Vector3 AvatarScale = new Vector3(0.30f, 0.30f, 0.30f);

    public void InitialiseCard(bool isRanked)
    {
        InitCasualCard(isRanked);
    }

    public void SetCardData(ref GWUserData userData, bool isRanked, List<int> previousUsedTroops)
    {
        PlayerName.text = userData.Name;
        PlayerGuild.text = HelperFunctions.FormatGuildName(userData.GuildName);
        PlayerTeamScore.text = HelperFunctions.LocalizeInt(userData.TeamScoreDefense);
        PlayerLevel.text = HelperFunctions.LocalizeInt(userData.Level);
        RewardGold.text = HelperFunctions.GetNumberWithPrefix(userData.GoldToWin.Value);
        RewardGlory.text = HelperFunctions.GetNumberWithPrefix(userData.GloryToWin.Value);
        // The trophy reward shows 0 unless the local user, not the card's player, is in a guild.
        RewardTrophy.text = HelperFunctions.GetNumberWithPrefix(GWGameState.Inst.UserData.IsInGuild ? userData.TrophiesToWin.Value : 0);
        // Score labels are written only for ranked cards, and the null checks allow prefabs that
        // lack them.
        if (isRanked)
        {
            if (RewardPvPScore != null)
            {
                RewardPvPScore.text = HelperFunctions.GetNumberWithPrefix(userData.PointsToWin.Value);
            }

            if (LossPvPScore != null)
            {
                LossPvPScore.text = HelperFunctions.GetNumberWithPrefix(userData.PointsToLose.Value);
            }
        }

        SetRevengeRival(userData.Revenge, userData.Rival);

        KingdomData kingdomData = KingdomDataMgr.Inst.GetKingdomData(userData.HomeKingdomId);
        // Without kingdom data, the "K00" texture base and map index 0 are used.
        string kingdomTexture = kingdomData != null ? kingdomData.FileBase : "K00";
        int mapIndex = kingdomData != null ? kingdomData.MapIndex : 0;
        // The callback fits the shield texture into the widget once setting it completes.
        PlayerKingdom.SetTextureName(HelperFunctions.GetShieldTextureFilePath(false, mapIndex), kingdomTexture, false, true, new Rect(), () =>
        {
            PlayerKingdom.FitInWidget(
                HelperFunctions.GetShieldTextureFilePath(false, mapIndex),
                kingdomTexture,
                GWTextureManager_UITextureExtensions.HorizontalAnchor.Center,
                GWTextureManager_UITextureExtensions.VerticalAnchor.Center,
                false
            );
        });


        // check if there is a troop to display as the image
        int?[] defenseTroops = userData.GetDefenseTeam().Troops;
        int troopId = HeroUtilities.GetSuggestedTroop(userData, defenseTroops, defenseTroops, false);

        // A replacement is searched for among the defense troops only when the suggested troop is
        // already in the used list.
        if (previousUsedTroops.Contains(troopId) && defenseTroops != null && defenseTroops.Length > 0)
        {
            int defTroopLength = defenseTroops.Length;

            // Starting at a random offset and wrapping with modulo visits each slot once. With 4
            // troops and start 2, the order is 2, 3, 0, 1.
            int randomStartIndex = UnityEngine.Random.Range(0, defTroopLength);

            int highestRarity = int.MinValue;
            for (int i = 0; i < defTroopLength; i++)
            {
                int newIndex = (i + randomStartIndex) % defTroopLength;
                int walkthroughTroopId = defenseTroops[newIndex].GetValueOrDefault();

                // Empty slots read as 0. Ids below BASE_TROOP_ID are skipped, and an already used
                // troop is skipped on a coin flip, so repeats remain possible.
                if (walkthroughTroopId < GWTroopData.BASE_TROOP_ID || (previousUsedTroops.Contains(walkthroughTroopId) && UnityEngine.Random.value > 0.50f))
                {
                    continue;
                }

                GWTroopData troopData = GWTroopDataMgr.Inst.GetTroopData(walkthroughTroopId);

                if (troopData == null)
                {
                    continue;
                }

                int rarityIndex = troopData.GetRarityIndex();

                // Keeps the highest rarity seen, and a tie replaces the current pick on a coin
                // flip. If nothing qualifies, troopId keeps the suggested value.
                if (highestRarity < rarityIndex
                    || (highestRarity == rarityIndex
                        && UnityEngine.Random.value > 0.50f))
                {
                    troopId = walkthroughTroopId;
                    highestRarity = rarityIndex;
                }
            }
        }

        GWTroopData troop = GWTroopDataMgr.Inst.GetTroopData(troopId);
        if (troop != null)
        {
            // Recording the id lets later cards sharing this list steer away from it.
            previousUsedTroops.Add(troopId);
            GWGameState.Inst.StartCoroutine(HelperFunctions.SetCardTextureAndCalculateUVs(PlayerImage, troop.FileBase, TroopCard.CardStyles.LargeTroop));
        }
        else
        {
            // When no troop data exists, the portrait becomes an avatar built from the user data
            // over a generic backdrop.
            CreateAvatar(userData);
            GWGameState.Inst.StartCoroutine(HelperFunctions.SetCardTextureAndCalculateUVs(PlayerImage, "HeroBackdrop", TroopCard.CardStyles.LargeTroop));
        }
    }

    #region Rival Revenge
    public void SetRevengeRival(bool isRevenge = false, bool isRival = false)
    {
        if (RevengeNotificationObject != null)
        {
            RevengeNotificationObject.SetActive(isRevenge);
        }

        if (RivalNotificationObject != null)
        {
            RivalNotificationObject.SetActive(isRival);
        }
    }
    #endregion //Rival Revenge

    #region CasualFriendly

    /// <summary>
    /// Ranked cards keep their score widgets. Casual cards hide the score group and both score
    /// labels, each only if assigned.
    /// </summary>
    void InitCasualCard(bool isRanked)
    {
        if (isRanked)
        {
            return;
        }

        if (PvPScoreGroup != null)
        {
            PvPScoreGroup.SetActive(false);
        }

        if (RewardPvPScore != null)
        {
            RewardPvPScore.gameObject.SetActive(false);
        }

        if (LossPvPScore != null)
        {
            LossPvPScore.gameObject.SetActive(false);
        }
    }

    public void CleanUpAvatar()
    {
        if (avatar != null)
        {
            Destroy(avatar.gameObject);
            avatar = null;
        }
    }

    /// <summary>
    /// The avatar is created once under AvatarHolder from AvatarPrefab and reused on later calls.
    /// Each call resets its data, scale and torso clipping.
    /// </summary>
    private void CreateAvatar(GWUserData userData)
    {
        if (avatar == null)
        {
            GameObject avatarObj = AvatarHolder.InstantiateChildGameObject(AvatarPrefab);

            avatar = avatarObj.GetComponent<Avatar>();
        }

        avatar.LinkedToHero = false;

        AvatarData data = new AvatarData(userData);

        avatar.SetData(data);

        avatar.transform.localScale = AvatarScale;

        avatar.ClipTorsoPct(AvatarClipTorsoPct);
    }

    #endregion //CasualFriendly
}
