/*
 * Describes how each gem colour behaves on the board: which colours it matches, which count as
 * mana or damage, which explode, swap, can be selected or move on a board reset, and how a colour
 * maps to a localization key. Most answers come from direct enum comparisons; matching instead
 * looks up the MatchableList table by the colour's integer value. All members are static, and most
 * are extension methods on GemColor.
 */
using System;
using UnityEngine;


public static class GemColorFunctions
{

    public const int NumManaGemTypes = 6; // this is the number of mana gems the game uses in practice, there could be more defined but they aren't used                
    public const int NumGemTypesWithoutBlocks = 8;
    public const int LootGemTypes = 9; // there's some duplication due to Grim Fest
    /// <summary>
    /// TotalTypes equals the number of rows in MatchableList, and NumGemTypesWithoutBlocks equals
    /// the length of the array GetGemColorsThatAreNotBlocks returns.
    /// </summary>
    public const int TotalTypes = 18; // update this if needed, this is pretty much just a sanity check
    /// <summary>
    /// Row n lists the colours that colour n matches. Row 0 is a one-element array holding the
    /// enum's zero value, so colour 0 matches only itself; rows 6 and 7 both match Skull and
    /// Doomskull, and the empty rows match nothing.
    /// </summary>
    public static GemColor[][] MatchableList = new GemColor[][] {  new GemColor[1],
                                                                    new GemColor[] { GemColor.Green },
                                                                    new GemColor[] { GemColor.Red },
                                                                    new GemColor[] { GemColor.Yellow },
                                                                    new GemColor[] { GemColor.Purple },
                                                                    new GemColor[] { GemColor.Brown },
                                                                    new GemColor[] { GemColor.Skull, GemColor.Doomskull },
                                                                    new GemColor[] { GemColor.Skull, GemColor.Doomskull },
                                                                    new GemColor[] { },
                                                                    new GemColor[] { },
                                                                    new GemColor[] { GemColor.LootBronze},      // Bronze Chest (Loot)
                                                                    new GemColor[] { GemColor.LootSilver},      // Silver Chest (Loot)
                                                                    new GemColor[] { GemColor.LootGold},        // Gold Chest (Loot)
                                                                    new GemColor[] { GemColor.LootBag},          // Bags (Loot)
                                                                    new GemColor[] { GemColor.LootChest0},
                                                                    new GemColor[] { GemColor.LootChest1},
                                                                    new GemColor[] { GemColor.LootChest2},
                                                                    new GemColor[] { }
    };

    public static bool IsDamageGemType(this GemColor color)
    {
        return (color == GemColor.Skull) || (color == GemColor.Doomskull);
    }

    public static bool IsManaGemType(this GemColor color)
    {
        // Relies on the mana colours occupying the contiguous integer values from 0 up to Brown.
        return ((int)color >= 0) && ((int)color <= (int)GemColor.Brown);
    }

    /// <summary>
    /// Check the ExplodesOnMatch bit
    /// </summary>
    public static bool ExplodesOnMatch(this GemColor color)
    {
        return color == GemColor.Doomskull;
    }

    public static bool MatchesColor(this GemColor color, GemColor otherColor)
    {
        int colorInt = (int)color;
        // Colours outside the table's range, such as negative values, match nothing instead of
        // throwing.
        if (colorInt < 0 || colorInt >= MatchableList.Length)
        {
            return false;
        }
        GemColor[] matchablesForColor = MatchableList[colorInt];
        // Linear scan of the colour's row; no row has more than two entries.
        for (int i = 0; i < matchablesForColor.Length; i++)
        {
            if (otherColor == matchablesForColor[i])
            {
                return true;
            }
        }
        return false;
    }

    public static bool IsSubtypeGemOf(this GemColor thisColor, GemColor otherColor)
    {
        // Doomskull under Skull is the only subtype relation; GetSubtypeParent mirrors it and
        // gives None for every other colour.
        return ((thisColor == GemColor.Doomskull) && (otherColor == GemColor.Skull));
    }

    public static GemColor GetSubtypeParent(this GemColor thisColor)
    {
        if(thisColor == GemColor.Doomskull)
        {
            return GemColor.Skull;
        }

        return GemColor.None;
    }


    /// <summary>
    /// Upper-cases the colour's string form and wraps it, so a colour whose string is Red gives the
    /// key [GEM_RED].
    /// </summary>
    public static string GetColorLocalization(this GemColor color)
    {
        // for now, these keys have a 1-1 with our string enum. This could change in the future
        var colorString = string.Format("[GEM_{0}]", color.SafeToString().ToUpperInvariant());
        return colorString;
    }

    /// <summary>
    /// II. Check the IsSwappable bit
    /// </summary>
    public static bool IsSwappable(this GemColor thisColor)
    {
        // Block and LootSafe gems can't be swapped; IsSelectable uses the same two exclusions.
        if(thisColor == GemColor.Block || thisColor == GemColor.LootSafe)
        {
            return false;
        }

        return true;
    }

    public static GemColor[] GetGemColorsThatAreNotBlocks()
    {
        // A new array is built on every call, so callers can modify it without affecting others.
        return new GemColor[]
        {
            GemColor.Blue, GemColor.Green, GemColor.Red, GemColor.Yellow,
            GemColor.Purple, GemColor.Brown, GemColor.Skull, GemColor.Doomskull
        };
    }

    /// <summary>
    /// III. Check the IsSelectable
    /// </summary>
    public static bool IsSelectable(this GemColor thisColor)
    {
        if (thisColor == GemColor.Block || thisColor == GemColor.LootSafe)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// IV. Check MovesInBoardReset
    /// </summary>
    public static bool MovesInBoardReset(this GemColor thisColor)
    {
        // Unlike swapping and selection, only Block is held in place; LootSafe moves on a reset.
        if(thisColor == GemColor.Block)
        {
            return false;
        }

        return true;
    }

}
