/*
 * Puts the icon for a soulforge reward onto a UI texture. The reward type, matched without regard
 * to case, picks an IconTextureHelper routine. That routine runs as a coroutine on the given
 * parent, so the image may arrive after this call returns. Types not listed are converted through
 * RewardTypeConverters and applied directly.
 */
using UnityEngine;

public class SoulforgeTextureHelper
{
    public static void SetSoulforgeGraphic(SimpleReward resource, UITexture texture, MonoBehaviour parent, bool useLargeImageIfAvailable = false)
    {
        // A missing or destroyed texture, which Unity's overloaded bool test treats as false, ends
        // the call before anything is shown.
        if (!texture)
        {
            return;
        }
        
        // The texture is made visible before the coroutine sets its image.
        texture.gameObject.SetActive(true);
        switch (resource.Type.ToLower())
        {
            case "jewel":
                // Jewel, rune, troop, weapon, skin, summons, orb and petfood icons pass the
                // reward's Data on to choose the specific image; the other cases need only the
                // type.
                parent.StartCoroutine(IconTextureHelper.SetJewelImage(texture, resource.Data));
                
                break;
            case "shard":
                parent.StartCoroutine(IconTextureHelper.SetShardImage(texture));
                
                break;
            case "diamond":
                parent.StartCoroutine(IconTextureHelper.SetDiamondImage(texture));
                
                break;
            case "rune":
                // Rune icons are requested with their empty edges trimmed.
                parent.StartCoroutine(IconTextureHelper.SetRuneImage(texture, resource.Data, new IconTextureOptions() { TrimEmptyEdges = true }));
                
                break;
            case "troop":
                parent.StartCoroutine(IconTextureHelper.SetTroopImage(texture, resource.Data));
                break;
            case "weapon":
                parent.StartCoroutine(IconTextureHelper.SetWeaponImage(texture, resource.Data));
                
                break;
            case "skin":
                parent.StartCoroutine(IconTextureHelper.SetSkinImage(texture, resource.Data));
                
                break;
            case "summons":
                parent.StartCoroutine(IconTextureHelper.SetSummonStoneImage(texture, resource.Data));
                
                break;
            case "soul":
                // useLargeImageIfAvailable only matters here, where it chooses the image of a
                // group of souls.
                parent.StartCoroutine(IconTextureHelper.SetSoulsImage(texture, new IconTextureOptions() { Souls_UseImageOfAGroupOfSouls = useLargeImageIfAvailable }));
                
                break;
            case "gem":
                parent.StartCoroutine(IconTextureHelper.SetGemsImage(texture));
                
                break;
            case "glory":
                parent.StartCoroutine(IconTextureHelper.SetGloryImage(texture));
                
                break;
            case "gold":
                parent.StartCoroutine(IconTextureHelper.SetGoldImage(texture));
                
                break;
            case "orb":
                parent.StartCoroutine(IconTextureHelper.SetOrbsImage(texture, resource.Data));
                
                break;
            case "petfood":
                parent.StartCoroutine(IconTextureHelper.SetPetFoodImage(texture, resource.Data));
                
                break;
            default:
                // Any other type is turned into a reward type and id and applied without a
                // coroutine.
                RewardTypeConverters.RewardTypeContainer rewardTypeData = RewardTypeConverters.ConvertSimpleRewardToRewardType(resource.Type, resource.Data);
                IconTextureHelper.SetTextureFromType(rewardTypeData.RewardType, rewardTypeData.Id, texture);
                break;
        }
    }

}
