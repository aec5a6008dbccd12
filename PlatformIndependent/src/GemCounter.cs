/*
 * Builds a row of gem-count widgets from parallel color and count arrays. The first InitGemCounts
 * call creates one GemCount per entry under the sizer. Every later call only re-sets the existing
 * items, and their number must match.
 */
using System.Collections.Generic;
using UnityEngine;

public class GemCount : MonoBehaviour
{
    public UISprite GemSprite;
    public UILabel GemCountLabel;

    public void Set(GemColor color, int gemCount)
    {
        // The sprite name is the prefix plus the color's numeric value, so a color whose value is
        // 3 gives "PuzzleGem3".
        this.GemSprite.spriteName = $"PuzzleGem{(int) color}";
        this.GemCountLabel.text = HelperFunctions.LocalizeInt(gemCount);
    }
}

public class GemCounter : MonoBehaviour
{
    public GameObject BottomAnchor;

    public GWSizer GemCountParent;
    public GemCount GemCountPrefab;
    public bool Initialised { get; private set; }
    List<GemCount> GemCountItems = new List<GemCount>();
    public void InitGemCounts(GemColor[] gemColors, int[] gemCounts)
    {
        if (gemColors.Length != gemCounts.Length)
        {
            Debug.LogError($"gemColors and gemCounts length do not match!");
            return;
        }

        // Once the items are built, none are added or removed here, so a later call with a
        // different length logs an error and changes nothing.
        if (Initialised)
        {
            if (GemCountItems.Count != gemColors.Length)
            {
                Debug.LogError($"GemCountItems and gemColors length do not match!");
                return;
            }
            // just update the existing.
            for (int i = 0; i < gemColors.Length; i++)
            {
                GemCountItems[i].Set(gemColors[i], gemCounts[i]);
            }
            return;
        }


        for (int i = 0; i < gemColors.Length; i++)
        {
            var newGemCount = Instantiate(GemCountPrefab, GemCountParent.transform);
            newGemCount.Set(gemColors[i], gemCounts[i]);
            // The scale is reset to one after parenting, so each item shows at its prefab size.
            newGemCount.transform.localScale = Vector3.one;
            GemCountItems.Add(newGemCount);
        }

        // Moves the anchor after the new items so it stays the last sibling when the sizer lays
        // them out again.
        BottomAnchor.transform.SetAsLastSibling();
        GemCountParent.ForceRefresh();
        Initialised = true;
    }
}
