/*
 * Describes one step of a spell with string-coded type, target, colours and modifiers, plus the
 * numbers used when the spell's description is built. Three pairs of static string arrays line up
 * by index, each mapping a type, trait or target string to a help localisation key. DataInt reads
 * Data as an integer, and GetSecondaryModifier derives the second description number from the
 * first. GetAssociatedColours collects the gem colours a step refers to.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using UnityEngine;

public class SpellStep
{
    /// <summary>
    /// Parallel to StepTypeHelpLocIDs: the key for the type at index i sits at index i there, as
    /// the trailing comments in that array show. Adding, removing or reordering an entry here needs
    /// the same change there, or every later type maps to the wrong key. Several types share one
    /// key, such as Consume, ConsumeConditional and Devour all mapping to DEVOUR.
    /// </summary>
    public static string[] StepTypeStrings = {
                                                 "CauseSilence",
                                                 "CausePoison",
                                                 "CauseEntangle",
                                                 "CauseHuntersMark",
                                                 "TrueDamage",
                                                 "ExplodeGems",
                                                 "ExplodeColor",
                                                 "Cleanse",
                                                 "RemoveBlock",
                                                 "RemoveColor",
                                                 "RemoveColumns",
                                                 "RemoveGems",
                                                 "RemoveRow",
                                                 "DestroyBlock",
                                                 "DestroyColor",
                                                 "DestroyColumns",
                                                 "DestroyGems",
                                                 "DestroyRow",
                                                 "StealLife",
                                                 "Consume",
                                                 "ConsumeConditional",
                                                 "Summoning",
                                                 "SummoningNoError",
                                                 "SummoningConditional",
                                                 "CauseBurning",
                                                 "DisableMySpell",
                                                 "RandomStatusEffect",
                                                 "CauseFrozen",
                                                 "Charm",
                                                 "CauseDeathMark",
                                                 "CauseDisease",
                                                 "CauseBarrier",
                                                 "Devour",
                                                 "CauseStun",
                                                 "CauseWeb",
                                                 "Transform",
                                                 "TransformType",
                                                 "ManaBurn",
                                                 "CauseEnchanted",
                                                 "CauseEnraged",
                                                 "StormBlue",
                                                 "StormGreen",
                                                 "StormRed",
                                                 "StormYellow",
                                                 "StormPurple",
                                                 "StormBrown",
                                                 "StormSkull",
                                                 "StormDoom",
                                                 "RemoveStorm",
                                                 "StormRandom",
                                                 "Dispel",
                                                 "CauseSubmerged",
                                                 "CauseFaerieFire",
                                                 "SplashDamage",
                                                 "TrueSplashDamage",
                                                 "SplashHighDamage",
                                                 "SplashTrueHighDamage",
                                                 "ScatterDamage",
                                                 "TrueScatterDamage",
                                                 "CauseBlessed",
                                                 "CauseCursed",
                                                 "CauseBleed",
                                                 "CauseAllNegativeStatusEffects",
                                                 "CauseAllPositiveStatusEffects"
                                             };

    /// <summary>
    /// Takes string steptype and returns a localisation key
    /// </summary>
    public static string[] StepTypeHelpLocIDs =
        {
            "SILENCE", //   "CauseSilence",
            "POISON", //   "CausePoison"
            "ENTANGLE",//   "CauseEntangle",
            "HUNTERSMARK",//   "CauseHuntersMark",
            "TRUEDAMAGE", //   "TrueDamage",   
            "EXPLODE",//   "ExplodeGems",  
            "EXPLODE",//   "ExplodeColor", 
            "CLEANSE", //   "Cleanse",
            "REMOVEGEMS",//   "RemoveBlock",  
            "REMOVEGEMS",//   "RemoveColor",  
            "REMOVEGEMS",//   "RemoveColumns",
            "REMOVEGEMS",//   "RemoveGems",   
            "REMOVEGEMS",//   "RemoveRow",    
            "DESTROYGEMS",//   "DestroyBlock", 
            "DESTROYGEMS",//   "DestroyColor", 
            "DESTROYGEMS",//   "DestroyColumns",
            "DESTROYGEMS",//   "DestroyGems",  
            "DESTROYGEMS",//   "DestroyRow",   
            "STEALLIFE",//   "StealLife",    
            "DEVOUR",//   "Consume",      
            "DEVOUR",//   "ConsumeConditional",
            "SUMMON",//   "Summoning",    
            "SUMMON",//   "SummoningNoError",
            "SUMMON",//   "SummoningConditional",
            "BURNING",//   "CauseBurning", 
            "DISABLEMYSPELL",//   "DisableMySpell",
            "RANDOMSTATUS",//   "RandomStatusEffect",
            "FROZEN",//   "CauseFrozen",  
            "CHARM",//   "Charm",        
            "DEATHMARK",//   "CauseDeathMark",
            "DISEASE",//   "CauseDisease", 
            "BARRIER",//   "CauseBarrier", 
            "DEVOUR",//   "Devour",       
            "STUN",//   "CauseStun",    
            "WEB",//   "CauseWeb",     
            "TRANSFORM",//   "Transform",    
            "TRANSFORM",//   "TransformType",
            "MANABURN",//   "ManaBurn",     
            "ENCHANTED",//   "CauseEnchanted",
            "ENRAGED",//   "CauseEnraged", 
            "STORM0",//   "StormBlue",    
            "STORM1",//   "StormGreen",   
            "STORM2",//   "StormRed",     
            "STORM3",//   "StormYellow",  
            "STORM4",//   "StormPurple",  
            "STORM5",//   "StormBrown",   
            "STORM6",//   "StormSkull",   
            "STORM7",//   "StormDoom",    
            "STORM",//   "RemoveStorm",  
            "STORM",//   "StormRandom",  
            "DISPEL",//   "Dispel",       
            "SUBMERGED",//   "CauseSubmerged",
            "FAERIEFIRE",//   "CauseFaerieFire",
            "SPLASHDAMAGE",//   "SplashDamage", 
            "SPLASHDAMAGE",//   "TrueSplashDamage",
            "HIGHSPLASHDAMAGE",//   "SplashHighDamage",
            "HIGHSPLASHDAMAGE",//   "SplashTrueHighDamage",
            "SCATTERDAMAGE",//   "ScatterDamage",
            "SCATTERDAMAGE",//   "TrueScatterDamage",
            "BLESSED",//   "CauseBlessed", 
            "CURSED",//   "CauseCursed",  
            "BLEED",//   "CauseBleed",
            "ALLNEGATIVESTATUSEFFECTS",//   "CauseAllNegativeStatusEffects",
            "ALLPOSITIVESTATUSEFFECTS" //   "CauseAllPositiveStatusEffects"
        };
    /// <summary>
    /// TraitTypeStrings and TraitTypeHelpLocIDs pair up by index in the same way, with one entry
    /// each.
    /// </summary>
    public static string[] TraitTypeStrings = { "immune_spec_dwarf" };
    /// <summary>
    /// Takes string TraitType and returns a localisation key
    /// </summary>
    public static string[] TraitTypeHelpLocIDs = { "FORTITUDE" };

    /// <summary>
    /// Pairs with StepTargetHelpLocIDs by index: the four Strongest targets map to STRONGEST and
    /// the four Weakest ones to WEAKEST, so both arrays must keep the same order.
    /// </summary>
    public static string[] StepTargetStrings = {
                                                     "StrongestAlly",
                                                     "StrongestEnemy","TwoStrongestAllies","TwoStrongestEnemies","WeakestAlly",
                                                     "WeakestEnemy",
                                                     "TwoWeakestAllies",
                                                     "TwoWeakestEnemies"};
    /// <summary>
    /// Takes string StepTarget and returns a localisation key
    /// </summary>
    public static string[] StepTargetHelpLocIDs = {
                                                     "STRONGEST", 
                                                     "STRONGEST",
                                                     "STRONGEST",
                                                     "STRONGEST",
                                                     "WEAKEST", 
                                                     "WEAKEST",
                                                     "WEAKEST",
                                                     "WEAKEST"};

    /// <summary>
    /// Scales spell power in Spell.GetSpellDescription when this is the primary step; at 0, spell
    /// power adds nothing and only Amount is shown.
    /// </summary>
    [DefaultValue(0f)]
    public float SpellPowerMultiplier = 0f;
    [DefaultValue(0)]
    public int StatusAmount = 0;
    [DefaultValue(false)]
    public bool UseCounterForAmount = false;
    [DefaultValue(0f)]
    public float GemModifierMultiplier = 0f;
    [DefaultValue("None")]
    public string Target = "None";
    [DefaultValue("None")]
    public string BoardTarget = "None";
    /// <summary>
    /// StatusModifier, Color1 and Color2 default to the text None rather than null, so the Contains
    /// calls in GetAssociatedColours work on a step that never set them.
    /// </summary>
    [DefaultValue("None")]
    public string StatusModifier = "None";
    [DefaultValue("None")]
    public string Color1 = "None";
    [DefaultValue("None")]
    public string GemModifier = "None";
    [DefaultValue("None")]
    public string Color2 = "None";
    /// <summary>
    /// Base value in Spell.GetSpellDescription, added before the spell power term.
    /// </summary>
    [DefaultValue(0)]
    public int Amount = 0;
    /// <summary>
    /// Spell.GetSpellDescription uses the first step in a spell with this set; later steps with it
    /// set are ignored there.
    /// </summary>
    [DefaultValue(false)]
    public bool Primarypower = false;
    [DefaultValue(100)]
    public int PercentageChance = 100;
    /// <summary>
    /// Type has no default; GetSecondaryModifier compares it exactly, while
    /// Spell.GetSpellDescription also tests it for the substring Summoning.
    /// </summary>
    public string Type;
    [DefaultValue("")]
    public string Data = string.Empty;
    [DefaultValue(false)]
    public bool ResetTargets = false;
    [DefaultValue(-1)]
    public int Delay = -1;

    [JsonIgnore]
    public int DataInt
    {
        get
        {
            int val = 0;
            if (int.TryParse(Data, out val))
            {
                return val;
            }
            return 0;
        }
    }

    /// <summary>
    /// Halves and floors the value for the two random high damage types and returns it unchanged
    /// otherwise. Example: 17 gives 8, and -3 gives -2 because FloorToInt rounds down.
    /// </summary>
    public int GetSecondaryModifier(int primaryModifier)
    {
        if (Type == "RandomHighDamage" || Type == "RandomTrueHighDamage")
        {
            return Mathf.FloorToInt(primaryModifier / 2f);
        }

        return primaryModifier;
    }

    /// <summary>
    /// Collects the colours this step touches in a fixed order: the two step colours, then
    /// Doomskull when either is Skull, then a colour named in a For10 or ForLessThan modifier. It
    /// then adds the six mana colours plus skull types when the target involves gems or a colour
    /// comes FromTarget. Duplicates are kept, every GemColor.None entry is dropped at the end, and
    /// spellTarget must be non-null.
    /// </summary>
    public GemColor[] GetAssociatedColours(string spellTarget)
    {
        var assColours = new System.Collections.Generic.List<GemColor>();
        GemColor colour1 = GemColors.GetValue(Color1);
        GemColor colour2 = GemColors.GetValue(Color2);
        assColours.Add(colour1);
        assColours.Add(colour2);

        if (colour1 == GemColor.Skull || colour2 == GemColor.Skull)
        {
            assColours.Add(GemColor.Doomskull);
        }

        // The colour is taken from the modifier string by HelperFunctions.ContainsGemColor; if
        // that gives GemColor.None, the final loop removes it.
        if (StatusModifier.Contains("For10") || StatusModifier.Contains("ForLessThan"))
        {
            assColours.Add(HelperFunctions.ContainsGemColor(StatusModifier));
        }

        if (spellTarget.Contains("Gems") || Color1.Contains("FromTarget") || Color2.Contains("FromTarget"))
        {
            //this step relies on gems or plays off the gems in some way. For some reason we have to explicitly ask for colored highlights.
            assColours.AddRange(new GemColor[] { GemColor.Blue, GemColor.Green, GemColor.Red, GemColor.Yellow, GemColor.Purple, GemColor.Brown });

            // && binds tighter than ||, so this is true when the target names skullType without
            // Not, or when a colour is FromTarget and the target neither names skullType nor
            // contains ManaGemsOnly. Contains is case-sensitive, so a target holding Doomskull
            // does not count as naming Skull.
            Func<string, bool> containsSkullTypeFunc = (string skullType) =>
            {
                return spellTarget.Contains(skullType) && !spellTarget.Contains("Not") || ((Color1.Contains("FromTarget") || Color2.Contains("FromTarget")) && (!spellTarget.Contains(skullType) && !spellTarget.Contains("ManaGemsOnly")));
            };

            // A match on Skull adds both skull colours, and a further match on Doomskull adds
            // Doomskull again, so it can appear twice.
            if (containsSkullTypeFunc("Skull"))
            {
                assColours.Add(GemColor.Skull);
                assColours.Add(GemColor.Doomskull);
            }
            if (containsSkullTypeFunc("Doomskull"))
            {
                assColours.Add(GemColor.Doomskull);
            }
        }

        // Walks backwards so that RemoveAt does not shift entries that are still to be checked.
        for (int i = assColours.Count - 1; i >= 0; i--)
        {
            if (assColours[i] == GemColor.None)
            {
                assColours.RemoveAt(i);    
            }
        }


        return assColours.ToArray();
    }
}
