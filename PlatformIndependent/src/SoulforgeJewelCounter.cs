/*
 * Loads the diamond, jewel and shard icons for the jewel counter popup once at Start. The loading
 * coroutines run on the parent menu, and the popup is shown and hidden through ToggleVisibility.
 */
using UnityEngine;

//Jewelzies!
public class SoulforgeJewelCounter : MonoBehaviour
{
    public GWMenu ParentMenu;
    public UITexture JewelDiamondTexture;
    public UITexture[] JewelTextures;
    public UITexture JewelShardTexture;

    private void Start()
    {
        // Without a parent menu there is nothing to run the coroutines on, so no icons load.
        if (ParentMenu == null)
        {
            return;
        }

        if (JewelDiamondTexture)
        {
            ParentMenu.StartCoroutine(IconTextureHelper.SetDiamondImage(JewelDiamondTexture));
        }
        for (int i = 0; i < JewelTextures.Length; i++)
        {
            UITexture texture = JewelTextures[i];
            if (texture == null)
            {
                continue;
            }

            // The slot index i becomes the jewel Data, so the order of JewelTextures decides which
            // jewel each slot shows.
            SimpleReward reward = new SimpleReward();
            reward.Type = "jewel";
            reward.Data = i;

            ParentMenu.StartCoroutine(IconTextureHelper.SetJewelImage(texture, reward.Data));
        }
        if (JewelShardTexture)
        {
            ParentMenu.StartCoroutine(IconTextureHelper.SetShardImage(JewelShardTexture));
        }
    }

    private void Update()
    {
    }

    public void ToggleVisibility()
    {
        gameObject.SetActive(!gameObject.activeSelf);
    }

    public bool IsActive()
    {
        // Uses activeInHierarchy while ToggleVisibility flips activeSelf, so this returns false
        // whenever a parent is inactive.
        return gameObject.activeInHierarchy;
    }
}
