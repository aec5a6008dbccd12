/*
 * Holds one spell's cost, text and steps, and builds its player-facing description by filling two
 * numbers from the Primarypower step into the localized description template. LocalizedName looks
 * the name up once and caches it. AddAffixes makes a shallow Copy of a spell and gives the copy a
 * new step array that ends with the steps of the affix spells found through WorldData.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;

public class Spell
{
    public const int BASE_SPELL_ID = 7000; // Used to differentiate weapon spells and spells.

    [DefaultValue(-1)]
    public int OverrideAI = -1;
    public int Cost = 0;
    public string Description;
    public int Id = 0;
    public string Name;
    [DefaultValue("None")]
    public string Randomize = "None";
    public SpellStep[] SpellSteps;
    public string Target;

    [JsonIgnore]
    private string _LocalizedName = string.Empty;
    [JsonIgnore]
    public string LocalizedName
    {
        get
        {
            if (string.IsNullOrEmpty(_LocalizedName))
            {
                _LocalizedName = LocalizationMgr.GetTextNonParams(Name);
            }
            return _LocalizedName;
        }
    }

    /// <summary>
    /// MemberwiseClone is shallow, so the copy shares the SpellSteps array and its SpellStep
    /// objects; AddAffixes assigns a fresh array to the copy instead of writing into the shared
    /// one.
    /// </summary>
    public Spell Copy()
    {
        return (Spell)MemberwiseClone();
    }

    /// <summary>
    /// Computes floor(Amount + SpellPowerMultiplier * spellPower) from the first Primarypower step
    /// and derives a second number from it. Example: Amount 5, multiplier 1.5 and power 10 give 20;
    /// a RandomHighDamage step then formats 10 first and 20 second. With no such step, the result
    /// is spellPower twice.
    /// </summary>
    public string GetSpellDescription(int spellPower)
    {
        int amount = 0;
        float SpellPowerMultiplier = 1f;
        SpellStep sStep = SpellSteps != null ? System.Array.Find<SpellStep>(SpellSteps, el => el.Primarypower) : null;
        if (sStep != null)
        {
            amount = sStep.Amount;
            SpellPowerMultiplier = sStep.SpellPowerMultiplier;
        }

        float f = amount;
        f += (SpellPowerMultiplier * spellPower);

        int firstDmgNum = Mathf.FloorToInt(f);

        // Calculating dmg for the other random 
        int secondDmgNum = sStep != null ? sStep.GetSecondaryModifier(firstDmgNum) : firstDmgNum;


        Color purple = HelperFunctions.GemColorToColor(GemColor.Purple, true);

        if (sStep != null)
        {
            if (sStep.Type == "RandomHighDamage" || sStep.Type == "RandomTrueHighDamage")
            {
                return LocalizationMgr.GetText(Description, new object[]
                {
                    HelperFunctions.ColourString(purple, HelperFunctions.LocalizeInt(secondDmgNum)),
                    HelperFunctions.ColourString(purple, HelperFunctions.LocalizeInt(firstDmgNum))
                });
            }
        }

        // Contains is a case-sensitive substring test, so Summoning, SummoningNoError and
        // SummoningConditional all take this branch.
        if (sStep != null && sStep.Type.Contains("Summoning"))
        {
            //Summoned level is kept between 1 and the maximum troop level.
            int clampedDmgNum = Mathf.Clamp(firstDmgNum, 1, GWGameState.Inst.EconomyModel.TroopMaxLevel_WithAscension);
            // Only the first number is clamped, and secondDmgNum comes from the unclamped value,
            // so a computed 0 is shown as 1 and 0.
            return LocalizationMgr.GetText(Description, new object[]
                {
                    HelperFunctions.ColourString(purple, HelperFunctions.LocalizeInt(clampedDmgNum)),
                    HelperFunctions.ColourString(purple, HelperFunctions.LocalizeInt(secondDmgNum))
                });
        }

        return LocalizationMgr.GetText(Description, new object[]
            {
                HelperFunctions.ColourString(purple, HelperFunctions.LocalizeInt(firstDmgNum)),
                HelperFunctions.ColourString(purple, HelperFunctions.LocalizeInt(secondDmgNum))
            });
    }
}

public static class SpellExtensions
{
    //Combine a spell with the spell steps of its affix spells.
    public static Spell AddAffixes(this Spell spell, int[] affixes)
    {
        if (affixes == null || affixes.Length <= 0 || spell == null)
        {
            return spell;
        }

        // Affix ids are looked up in order, and an id with no spell or with a spell without steps
        // adds nothing. Example: steps [s0, s1] with affix spells holding [a0] and [b0, b1] yield
        // a copy with [s0, s1, a0, b0, b1].
        WorldData wd = GWGameState.Inst.WorldData;

        var spellSteps = new List<SpellStep>();
        for (int i = 0; i < affixes.Length; i++)
        {
            Spell affix = wd.GetSpell(affixes[i]);
            if (affix != null && affix.SpellSteps != null)
            {
                spellSteps.AddRange(affix.SpellSteps);
            }
        }

        // When no affix adds a step, the original instance is returned rather than a copy, so
        // callers cannot count on getting a separate object.
        if (spellSteps.Count > 0)
        {
            Spell returnSpell = spell.Copy();

            SpellStep[] origStep = spell.SpellSteps;
            // A spell without steps is treated as having none, so its copy ends up with only the
            // affix steps.
            if (origStep == null)
            {
                origStep = new SpellStep[0];
            }

            var newSpellSteps = new SpellStep[(origStep.Length + spellSteps.Count)];
            int j = 0;
            for (; j < origStep.Length; j++)
            {
                newSpellSteps[j] = origStep[j];
            }

            for (int i = 0; i < spellSteps.Count; i++)
            {
                newSpellSteps[j + i] = spellSteps[i];
            }
            returnSpell.SpellSteps = newSpellSteps;

            return returnSpell;
        }

        return spell;
    }
}
