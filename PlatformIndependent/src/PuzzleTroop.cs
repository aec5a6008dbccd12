/*
 * Models one troop card in a puzzle battle: its combat stats, mana, status effects, trait
 * immunities and per-battle statistics, and keeps the on-screen TroopCardPuzzle in step with that
 * state. Init must run first: it creates the card, loads stats from the troop's progress data,
 * clears every effect and attaches traits. After that, the Adjust methods change stats clamped to
 * 0..1000, fire trait activations through PuzzleUI and credit the troop that caused the change in
 * TroopStats. Effects live in counter arrays indexed by StatusEffect value. CauseStatusEffect sets
 * a counter and its cause, DoStatusEffects is the per-turn tick that counts down, cleanses and
 * deals damage, and the Remove methods zero counters and card flags.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Dalnorex.Utility;


[Serializable]
public class PuzzleTroop
{
	/// <summary>
	/// Values 0 to 18 are real effects and index the per-troop counter, cause and immunity arrays.
	/// Count is aliased to RandomPositive (19), so arrays sized by Count hold exactly the real
	/// effects. RandomPositive and RandomNegative are requests that CauseStatusEffect resolves to a
	/// concrete effect. TotalCount (21) sizes the lowercase name table, which also covers the two
	/// random requests. None (-1) is outside every array.
	/// </summary>
	public enum StatusEffect
	{
		None = -1,

		Entangle,
		Burning,
		Poison,
		Silence,
		HuntersMark,
		SpellDisabled,
		Barrier,
		Frozen,
		DeathMark,
		Disease,
		Stun,
		Web,

		Enchanted,
		Enraged,
		Submerged,
        FaerieFire,
        Blessed,

        Cursed,

		Bleed,

		RandomPositive,
		RandomNegative,

		TotalCount,

		/// <summary>
		/// Inserting a new real effect before RandomPositive moves Count up with it, so every
		/// Count-sized array grows automatically; positional tables such as the sound paths still
		/// need a matching entry.
		/// </summary>
		Count = RandomPositive
	}


	/// <summary>
	/// Set in Init: 1 for a hero, -1 when there is no TroopData, otherwise the data's Id. The
	/// SpellDisabled spread in OnStatusEffectApplied matches other troops of the same player by
	/// this value.
	/// </summary>
	public int Id
	{
		get;
		private set;
	}

	/// <summary>
	/// The five effects treated as beneficial. Blessed does not block them, dispel removes them,
	/// and a random positive request picks one of them. FaerieFire is not listed, so it is classed
	/// as negative.
	/// </summary>
	public static readonly StatusEffect[] PositiveStatusEffects = new StatusEffect[] { StatusEffect.Barrier, StatusEffect.Enchanted, StatusEffect.Enraged, StatusEffect.Submerged, StatusEffect.Blessed};

	/// <summary>
	/// Built lazily on first read and cached for the life of the process.
	/// </summary>
	private static StatusEffect[] _negativeStatusEffects = null;
	/// <summary>
	/// Built from every real effect (0 to Count-1) except SpellDisabled and the positive list,
	/// giving 13 entries: Entangle, Burning, Poison, Silence, HuntersMark, Frozen, DeathMark,
	/// Disease, Stun, Web, FaerieFire, Cursed and Bleed, in enum order. SpellDisabled is therefore
	/// neither positive nor negative for Blessed, immunity groups or the random pick.
	/// </summary>
	public static StatusEffect[] NegativeStatusEffects
	{
		get
		{
			if (_negativeStatusEffects == null)
			{
				var possibleNegativeEffects = new List<StatusEffect>();
				bool isNegative = true;
				for (int i = 0; i < (int)StatusEffect.Count; ++i)
				{
					// SpellDisabled is left out of the random-negative pool and of the negative
					// checks.
					if (i == (int)StatusEffect.SpellDisabled)
						continue;

					isNegative = true;
					// Linear scan of the five-entry positive list; a match marks the index as not
					// negative.
					for (int j = 0; j < PositiveStatusEffects.Length; ++j)
						if (i == (int)PositiveStatusEffects[j])
						{
							isNegative = false;
							break;
						}

					if (isNegative)
						possibleNegativeEffects.Add((StatusEffect)i);
				}
				_negativeStatusEffects = possibleNegativeEffects.ToArray();
			}

			return _negativeStatusEffects;
		}
	}

	private static string[] _lowerStatusEffectStrings = null;
	/// <summary>
	/// Lowercase enum names indexed by enum value, from Entangle (0) up to RandomNegative (20),
	/// built once. StringContainsToStatusEffectEnum matches against this table by substring and
	/// casts the matching index back to a StatusEffect.
	/// </summary>
	public static string[] LowerStatusEffectStrings
	{
		get
		{
			if (_lowerStatusEffectStrings == null)
			{
				_lowerStatusEffectStrings = new string[(int)StatusEffect.TotalCount];
				for (int i = 0; i < (int)StatusEffect.TotalCount; ++i)
				{
					if ((StatusEffect)i == StatusEffect.RandomPositive)
						_lowerStatusEffectStrings[i] = StatusEffect.RandomPositive.ToString().ToLowerInvariant();
					else
						_lowerStatusEffectStrings[i] = ((StatusEffect)i).ToString().ToLowerInvariant();
				}
			}

			return _lowerStatusEffectStrings;
		}
	}

	/// <summary>
	/// One sound resource path per real effect, indexed by enum value (Entangle at 0 through Bleed
	/// at 18). An empty entry means that effect plays no sound. The order must follow the enum
	/// exactly, because PlayStatusEffectSound reads the entry by the effect's integer value.
	/// </summary>
	public static string[] StatusEffectSoundEffectPaths =
	{
		"Sounds/FX/Entangle",			// Entangled
		"Sounds/FX/BurningEffect",			// Burning
		"Sounds/FX/PoisonEffect",			// Poison
		"",			// Silence
		"Sounds/FX/HuntersMark",			// Hunter's Mark
		"",
		"Sounds/FX/BarrierEffect",	// Barrier
		"Sounds/FX/FrozenEffect",	// Frozen
		"Sounds/FX/DeathMarkEffect",		// Death Mark
		"Sounds/FX/DiseaseEffect",	// Disease
		"Sounds/FX/Stun",	// Stun
		"Sounds/FX/Web",
		"Sounds/FX/Barrier",
		"Sounds/FX/PlaceSkull",
		"Sounds/FX/Submerged",
		"Sounds/FX/BurningEffect",
		"",
		"",
		""
	};

	/// <summary>
	/// Holds at most one pending end-of-frame sound per effect. A non-null entry means a sound is
	/// already queued for this frame.
	/// </summary>
	private static Dictionary<StatusEffect, Coroutine> StatusEffectSoundCoroutines = new Dictionary<StatusEffect, Coroutine>();

	/// <summary>
	/// Collapses repeated requests for the same effect within one frame into a single sound. If a
	/// coroutine is already pending for the effect, the call does nothing. Otherwise it queues
	/// playback at the end of the frame, and the callback clears the entry so the next frame can
	/// play again. Effects with no path, or whose value lies past the table, are skipped. The value
	/// must be a real effect at 0 or above, because it is used as an array index.
	/// </summary>
	public static void PlayStatusEffectSound(StatusEffect statusEffect)
	{
		int statusEffectIndex = (int) statusEffect;

		bool itExists = StatusEffectSoundCoroutines.ContainsKey(statusEffect);

		// A missing key and a null entry both mean no sound is queued. The entry becomes null
		// again once the end-of-frame callback has run.
		if (!itExists || StatusEffectSoundCoroutines[statusEffect] == null)
		{
			if (statusEffectIndex < StatusEffectSoundEffectPaths.Length && !string.IsNullOrEmpty(StatusEffectSoundEffectPaths[statusEffectIndex]))
			{
				Coroutine exEffect = HelperFunctions.DoActionAtEndOfFrame(() =>
				{
					SoundManager.Inst.PlayByPath(StatusEffectSoundEffectPaths[statusEffectIndex]);

					StatusEffectSoundCoroutines[statusEffect] = null;
				});

				// The key may already exist holding null from an earlier callback; it is then
				// overwritten rather than added, because Add would throw on a duplicate key.
				if (itExists)
					StatusEffectSoundCoroutines[statusEffect] = exEffect;
				else
					StatusEffectSoundCoroutines.Add(statusEffect, exEffect);
			}	
				
		}
	}

	/// <summary>
	/// Parses an underscore-separated list of exact effect names, ignoring case. For example,
	/// "burning_Stun" gives [Burning, Stun]. A part that Enum.Parse rejects is logged as a warning
	/// and skipped, so one bad name does not drop the rest. Parsed None and RandomPositive are
	/// filtered out. Duplicates are kept in input order.
	/// </summary>
	public static StatusEffect[] StringToStatusEffectEnum(string statusEffectString)
	{
		string[] statusEffectStrings = statusEffectString.Split('_');
		List<StatusEffect> effects = new List<StatusEffect>();

		for(int i = 0; i < statusEffectStrings.Length; ++i)
		{
			try
			{
				StatusEffect curEffect = (StatusEffect)Enum.Parse(typeof(StatusEffect), statusEffectStrings[i], true);
				if (curEffect != StatusEffect.None && curEffect != StatusEffect.RandomPositive) // None and RandomPositive aren't status effects. Ignore them.
					effects.Add(curEffect);
			}
			catch
			{
				Debug.LogWarning("Could not convert string '" + statusEffectStrings[i] + "' (" + statusEffectString + ") to a StatusEffect enum value.");
			}
		}

		return effects.ToArray();
	}

	/// <summary>
	/// Looser parse: the input is lowercased and split on '_', and each part yields the first
	/// effect, in enum order, whose lowercase name appears anywhere inside it. For example,
	/// "poisonous_web" gives [Poison, Web]. Parts that contain no name add nothing.
	/// </summary>
	public static StatusEffect[] StringContainsToStatusEffectEnum(string containsStatusEffect)
	{
		containsStatusEffect = containsStatusEffect.ToLowerInvariant();
		string[] statusEffectStrings = containsStatusEffect.Split('_');
		List<StatusEffect> effects = new List<StatusEffect>();

        string[] compareToArray = LowerStatusEffectStrings;
        for (int i = 0; i < statusEffectStrings.Length; ++i)
        {
            // The first part containing "any" returns a list holding everything found so far plus
            // RandomPositive, and the remaining parts are not examined.
            if (statusEffectStrings[i].Contains("any"))
            {
                // Just need one being any means any!
                effects.Add(StatusEffect.RandomPositive);
                break;
            }
            // Scanning from index 0 means a lower-numbered name wins when a part contains two
            // names. For "burning_stun" the parts are matched separately, giving Burning then
            // Stun.
            for (int j = 0; j < compareToArray.Length; ++j)
            {
                if (statusEffectStrings[i].Contains(compareToArray[j]))
                {
                    effects.Add((StatusEffect)j);
                    break;
                }
            }
        }

		return effects.ToArray();
	}

	/// <summary>
	/// Linear membership test against the five positive effects.
	/// </summary>
	public static bool IsPositiveStatusEffect(StatusEffect checkEffect)
	{
		for (int i = 0; i < PositiveStatusEffects.Length; ++i)
		{
			if (checkEffect == PositiveStatusEffects[i])
				return true;
		}

		return false;
	}

	/// <summary>
	/// Membership test against the cached negative list. It returns false for SpellDisabled, the
	/// random requests and None.
	/// </summary>
	public static bool IsNegativeStatusEffect(StatusEffect checkEffect)
	{
		for (int i = 0; i < NegativeStatusEffects.Length; ++i)
		{
			if (checkEffect == NegativeStatusEffects[i])
				return true;
		}

		return false;
	}

	/// <summary>
	/// Upper bound for every stat changed through AdjustStat or SetStat. Mana does not go through
	/// them; it is bounded by ManaRequired instead.
	/// </summary>
	public const int STAT_MAX_VALUE = 1000;

	public int Health;
	public int HealthMax;
	public int Attack;
	public int Armor;
	public int ArmorBase;
	public int SpellPower;
	public int Mana;
	public int ManaRequired;

	/// <summary>
	/// Set by AdjustMana to whether the last colour it applied was a gain. AdjustMana reads it to
	/// decide whether to play the disease effect.
	/// </summary>
	public bool ManaAdded
	{
		get; set;
	}

	public int Level;
	public int nTraitsOwned;
	/// <summary>
	/// Counts the PuzzleTrait objects attached through AssignTrait during this battle.
	/// </summary>
	public int TraitsOwned
	{
		get
		{
			return PuzzleTraits.Count;
		}
	}

	public int GetHealth()
	{
		return Health;
	}

	public int GetMaxHealth()
	{
		return HealthMax;
	}

	/// <summary>
	/// Health as a percentage of HealthMax, floored at 0. For example, 15 out of 20 gives 75.
	/// </summary>
	public float GetHealthPercentage()
	{
		return Mathf.Max((float)Health / HealthMax * 100.0f, 0.0f);
	}

	public int GetArmor()
	{
		return Armor;
	}

	public int GetArmorBase()
	{
		return ArmorBase;
	}

	/// <summary>
	/// Current armour as a percentage of ArmorBase, or 0 when the base is 0, so there is no
	/// division by zero.
	/// </summary>
	public float GetArmorPercentage()
	{
		return ArmorBase > 0 ? (float)Armor / ArmorBase * 100.0f : 0.0f;
	}

	/// <summary>
	/// Entangle makes the effective attack 0, but the stored Attack field keeps its value for when
	/// the effect ends.
	/// </summary>
	public int GetAttack()
	{
		if (HasEntangle())
			return 0;

		return Attack;
	}

	/// <summary>
	/// Web zeroes the effective spell power the same way. RemoveWeb refreshes the card so it shows
	/// the stored value again.
	/// </summary>
	public int GetSpellPower()
	{
		if (HasWeb())
			return 0;

		return SpellPower;
	}

	public int GetMana()
	{
		return Mana;
	}

	public int GetManaRequired()
	{
		return ManaRequired;
	}

	/// <summary>
	/// Applies a delta to the referenced stat, clamps the result to 0..STAT_MAX_VALUE and returns
	/// the change that actually happened, not the requested one. For example, 998 plus 5 gives 1000
	/// and returns 2, and 3 minus 5 gives 0 and returns -3. The stat recorders use this actual
	/// change.
	/// </summary>
	public int AdjustStat(ref int stat, int adjustment)
	{
		int oldValue = stat;
		stat = Mathf.Clamp(stat + adjustment, 0, STAT_MAX_VALUE);
		return stat - oldValue;
	}

	/// <summary>
	/// Clamps an absolute value into 0..STAT_MAX_VALUE. Unlike AdjustStat, it reports nothing.
	/// </summary>
	public void SetStat(ref int stat, int setValue)
	{
		stat = Mathf.Clamp(setValue, 0, STAT_MAX_VALUE);
	}

	/// <summary>
	/// Lowercases the query and asks the progress data first, falling back to the static troop
	/// data. It returns false when neither is set.
	/// </summary>
	public bool IsTroopType(string troopType)
	{
		bool isType = false;
		troopType = troopType.ToLower();

		if (TroopProgress != null)
		{
			isType = TroopProgress.IsTroopType(troopType);
		}
		else if (TroopData != null)
		{
			isType = TroopData.IsTroopType(troopType);
		}

		return isType;
	}

	/// <summary>
	/// The hero check comes first and reads TroopProgress.IsHero, so TroopProgress must be set
	/// before this is called.
	/// </summary>
	public string GetReferenceName()
	{
		if (IsHero)
			return "Hero";

		if (TroopData != null)
			return TroopData.ReferenceName;

		if (TroopProgress != null)
			return TroopProgress.Name();

		return "none";
	}

	/// <summary>
	/// Remaining turns per real effect, indexed by enum value. A value of 0 means the effect is
	/// absent. DoStatusEffects never lowers a counter below 1, so an active effect stays at 1 until
	/// it is cleansed or removed.
	/// </summary>
	private int[] StatusEffectCounters = new int[(int)StatusEffect.Count];
	/// <summary>
	/// The troop that applied each effect, passed as the adjustment cause when that effect later
	/// deals damage so the damage is credited to it. The entry is cleared whenever its counter is
	/// set to 0 through a property.
	/// </summary>
	private readonly PuzzleTroop[] StatusEffectTroopCauses = new PuzzleTroop[(int)StatusEffect.Count];
	/// <summary>
	/// Per-effect immunity flags set by traits. CauseStatusEffect clears them all before running
	/// the "status_effect_received" trait activations, so only immunities set during that
	/// activation count.
	/// </summary>
	private bool[] StatusEffectTraitImmunities = new bool[(int)StatusEffect.Count];

	/// <summary>
	/// Ticks since a negative effect was last applied. CauseStatusEffect and CauseSpellDisable
	/// reset it to 0, and DoStatusEffects multiplies it by the cleanse chance, so a freshly applied
	/// effect cannot be cleansed on the next tick.
	/// </summary>
	public int StatusEffectTurnCounter;
	/// <summary>
	/// The same tick counter for positive effects, reset when a positive effect is applied.
	/// </summary>
	public int StatusEffectPositiveTurnCounter;
	/// <summary>
	/// Each of these effect properties reads or writes one slot of the counter array. The setter
	/// also drops the stored cause when the new value is 0, which keeps the counter and cause
	/// arrays consistent. Write directly to StatusEffectCounters only if the cause should survive.
	/// </summary>
	public int StatusEffectEntangle
	{
		get
		{
			return StatusEffectCounters[(int)StatusEffect.Entangle];
		}
		set
		{
			StatusEffectCounters[(int)StatusEffect.Entangle] = value;
			UpdateStatusEffectCause(StatusEffect.Entangle);
		}
	}
	public int StatusEffectBurning
	{
		get
		{
			return StatusEffectCounters[(int)StatusEffect.Burning];
		}
		set
		{
			StatusEffectCounters[(int)StatusEffect.Burning] = value;
			UpdateStatusEffectCause(StatusEffect.Burning);
		}
	}
	public int StatusEffectPoison
	{
		get
		{
			return StatusEffectCounters[(int)StatusEffect.Poison];
		}
		set
		{
			StatusEffectCounters[(int)StatusEffect.Poison] = value;
			UpdateStatusEffectCause(StatusEffect.Poison);
		}
	}
	public int StatusEffectSilence
	{
		get
		{
			return StatusEffectCounters[(int)StatusEffect.Silence];
		}
		set
		{
			StatusEffectCounters[(int)StatusEffect.Silence] = value;
			UpdateStatusEffectCause(StatusEffect.Silence);
		}
	}
	public int StatusEffectHuntersMark
	{
		get
		{
			return StatusEffectCounters[(int)StatusEffect.HuntersMark];
		}
		set
		{
			StatusEffectCounters[(int)StatusEffect.HuntersMark] = value;
			UpdateStatusEffectCause(StatusEffect.HuntersMark);
		}
	}
	public int StatusEffectSpellDisabled
	{
		get
		{
			return StatusEffectCounters[(int)StatusEffect.SpellDisabled];
		}
		set
		{
			StatusEffectCounters[(int)StatusEffect.SpellDisabled] = value;
			UpdateStatusEffectCause(StatusEffect.SpellDisabled);
		}
	}
	public int StatusEffectBarrier
	{
		get
		{
			return StatusEffectCounters[(int)StatusEffect.Barrier];
		}
		set
		{
			StatusEffectCounters[(int)StatusEffect.Barrier] = value;
			UpdateStatusEffectCause(StatusEffect.Barrier);
		}
	}
	public int StatusEffectFrozen
	{
		get
		{
			return StatusEffectCounters[(int)StatusEffect.Frozen];
		}
		set
		{
			StatusEffectCounters[(int)StatusEffect.Frozen] = value;
			UpdateStatusEffectCause(StatusEffect.Frozen);
		}
	}
	public int StatusEffectDeathMark
	{
		get
		{
			return StatusEffectCounters[(int)StatusEffect.DeathMark];
		}
		set
		{
			StatusEffectCounters[(int)StatusEffect.DeathMark] = value;
			UpdateStatusEffectCause(StatusEffect.DeathMark);
		}
	}
	public int StatusEffectDisease
	{
		get
		{
			return StatusEffectCounters[(int)StatusEffect.Disease];
		}
		set
		{
			StatusEffectCounters[(int)StatusEffect.Disease] = value;
			UpdateStatusEffectCause(StatusEffect.Disease);
		}
	}
	public int StatusEffectStun
	{
		get
		{
			return StatusEffectCounters[(int)StatusEffect.Stun];
		}
		set
		{
			StatusEffectCounters[(int)StatusEffect.Stun] = value;
			UpdateStatusEffectCause(StatusEffect.Stun);
		}
	}
	public int StatusEffectWeb
	{
		get
		{
			return StatusEffectCounters[(int)StatusEffect.Web];
		}
		set
		{
			StatusEffectCounters[(int)StatusEffect.Web] = value;
			UpdateStatusEffectCause(StatusEffect.Web);
		}
	}
	public int StatusEffectEnchanted
	{
		get
		{
			return StatusEffectCounters[(int)StatusEffect.Enchanted];
		}
		set
		{
			StatusEffectCounters[(int)StatusEffect.Enchanted] = value;
			UpdateStatusEffectCause(StatusEffect.Enchanted);
		}
	}
	public int StatusEffectEnraged
	{
		get
		{
			return StatusEffectCounters[(int)StatusEffect.Enraged];
		}
		set
		{
			StatusEffectCounters[(int)StatusEffect.Enraged] = value;
			UpdateStatusEffectCause(StatusEffect.Enraged);
		}
	}
	public int StatusEffectSubmerged
	{
		get
		{
			return StatusEffectCounters[(int)StatusEffect.Submerged];
		}
		set
		{
			StatusEffectCounters[(int)StatusEffect.Submerged] = value;
			UpdateStatusEffectCause(StatusEffect.Submerged);
		}
	}
	public int StatusEffectFaerieFire
	{
		get
		{
			return StatusEffectCounters[(int)StatusEffect.FaerieFire];
		}
		set
		{
			StatusEffectCounters[(int)StatusEffect.FaerieFire] = value;
			UpdateStatusEffectCause(StatusEffect.FaerieFire);
		}
	}
	public int StatusEffectBlessed
	{
		get
		{
			return StatusEffectCounters[(int)StatusEffect.Blessed];
		}
		set
		{
			StatusEffectCounters[(int)StatusEffect.Blessed] = value;
			UpdateStatusEffectCause(StatusEffect.Blessed);
		}
	}

	public int StatusEffectCursed
	{
		get
		{
			return StatusEffectCounters[(int)StatusEffect.Cursed];
		}
		set
		{
			StatusEffectCounters[(int)StatusEffect.Cursed] = value;
			UpdateStatusEffectCause(StatusEffect.Cursed);
		}
	}

	public int StatusEffectBleed
	{
		get
		{
			return StatusEffectCounters[(int)StatusEffect.Bleed];
		}
		set
		{
			StatusEffectCounters[(int)StatusEffect.Bleed] = value;
			UpdateStatusEffectCause(StatusEffect.Bleed);
		}
	}

	/// <summary>
	/// Trait effect objects currently on display, keyed by trait name, so the same trait is not
	/// shown twice at once. Entries whose object has been destroyed are pruned in ShowTraitEffect.
	/// </summary>
	private Dictionary<string, GameObject> traitEffects = new Dictionary<string, GameObject>();

	/// <summary>
	/// Clears the cause slot when the effect's counter has dropped to 0. Indices outside the
	/// counter array, such as None or the random requests, are ignored.
	/// </summary>
	private void UpdateStatusEffectCause(StatusEffect effect)
	{
		int effectIndex = (int)effect;

		if (effectIndex < 0 || effectIndex >= StatusEffectCounters.Length)
			return;

		// clear out the reference
		if (StatusEffectCounters[effectIndex] == 0)
		{
			StatusEffectTroopCauses[effectIndex] = null;
		}
	}

	/// <summary>
	/// Turns a new Death Mark must wait before its lethal roll can happen. It is reset to
	/// Features.DeathMarkSafetyTurns on Init, when Death Mark is applied and when it is removed,
	/// and DoStatusEffects counts it down while the mark is active.
	/// </summary>
	public int StatusEffectDeathMarkTimer;
	public bool SpellReady;
	public bool IsDead;
	public bool RanAway;
	
	/// <summary>
	/// The on-screen card, created once by CreateTroopCard and reused if Init runs again. Most
	/// display methods dereference it, so they need Init to have run.
	/// </summary>
	private TroopCardPuzzle TroopCardPuzzle;
    public Vector3 Position
    {
        get { return TroopCardPuzzle.transform.localPosition; }
    }

    public Vector3 EffectsPosition
    {
        get { return PuzzleUI.GetObjectPosition(TroopCardPuzzle.EffectsGroup); }
    }

	public TroopCardPuzzle GetTroopCard()
	{
		return TroopCardPuzzle;
	}
	public GWTroopDataProgress TroopProgress;
	public GWTroopData	TroopData;
	/// <summary>
	/// Reads TroopProgress directly, so it requires TroopProgress to be set.
	/// </summary>
	public bool IsHero
	{
		get
		{
			return TroopProgress.IsHero;
		}
	}

    public bool IsHighlightable
    {
        get;
        set;
    }

    public bool IsTreasureGnome
    {
        get;
        protected set;
    }

    public bool IsSummoned { get; set; }

	private List<PuzzleTrait> PuzzleTraits = new List<PuzzleTrait>();

	public PuzzlePlayer PuzzlePlayer
	{
		get;
		private set;
	}

	public PuzzlePlayer GetPlayer()
	{
		return PuzzlePlayer;
	}
	/// <summary>
	/// Reached through the owning player, so it is only usable after Init has set PuzzlePlayer.
	/// </summary>
	private PuzzleUI PuzzleUI
	{
		get
		{
			return PuzzlePlayer.PuzzleUI;
		}
	}

	private int TroopIndex;

	public int GetTroopIndex()
	{
		return TroopIndex;
	}

	public int ShowingTutorial = 0;
	
	/// <summary>
	/// Real setup happens in Init, not in the constructor.
	/// </summary>
	public PuzzleTroop()
	{
	}



	private GWEconomyModel  Economy
    {
        get { return GWGameState.Inst.EconomyModel; }
    }

	private Features Features
	{
		get { return GWGameState.Inst.Features; }
	}

	/// <summary>
	/// Order matters. The card must exist before stats are pushed to it, stats must be set before
	/// TroopStats records the spawn values, and counters must be cleared before traits are added.
	/// Every stat goes through SetStat, so data values above 1000 are clamped. ArmorBase and
	/// HealthMax are taken from the clamped current values. Traits are skipped in Arena mode or
	/// when ignoreTraits is set; otherwise each active trait code except an empty one or "none"
	/// that has a description is added through PuzzleUI.
	/// </summary>
	public void Init(GWMenu parent, PuzzlePlayer player, GWTroopDataProgress troopProgress, bool isLeftSide, int troopIndex, bool isSummoned = false, bool troopImageDirty = false, bool isTreasureGnome = false, bool ignoreTraits = false)
	{
		PuzzlePlayer = player;
	    IsSummoned = isSummoned;
		TroopData = troopProgress.TroopData;
		TroopIndex = troopIndex;
		
        TroopProgress = troopProgress;
		// The PvP flag applies only to the right-side troop, and only in PvP or Arena battles.
		TroopProgress.IsPvP = !isLeftSide && (GWGameState.Inst.BattleMode == GWGameState.BattleModes.PvP || GWGameState.Inst.BattleMode == GWGameState.BattleModes.Arena);
		TroopProgress.BelongsToLocalPlayer = isLeftSide;
	    IsTreasureGnome = isTreasureGnome;
        // The hero check uses the runtime type of the progress object. The TroopData null check
        // then gives -1 for non-hero troops without static data.
        Id = (troopProgress as GWHeroDataProgress != null) ? 1 : (TroopData == null) ? -1 : TroopData.Id;

		// Creates the card only if one does not already exist, so a repeated Init reuses the same
		// card GameObject.
		CreateTroopCard();
        TroopCardPuzzle.PuzzleTroop = this;
	    if (isSummoned || troopImageDirty)
	        TroopCardPuzzle.TroopImageDirty = true;
		
		
		TroopCardPuzzle.Init(parent, troopProgress, TroopCard.CardStyles.Small, TroopIndex, GWGameState.Inst.IsArenaMode(), false);
		TroopCardPuzzle.FlipObjects(isLeftSide);

		TroopCardPuzzle.AttackEffectPosition = player.PuzzleUI.GetObjectPosition(TroopCardPuzzle.EffectsGroup);
		TroopCardPuzzle.DisableProfileUpdates();

        TroopCardPuzzle.SetVisible(true);
		ShowSpell = false;

		Level = TroopProgress.Level;
		SetStat(ref Attack, TroopProgress.Attack());
		SetStat(ref Armor, TroopProgress.Armor());
		
		SetStat(ref ArmorBase, Armor);
		SetStat(ref Health, TroopProgress.Health());
		SetStat(ref SpellPower, TroopProgress.SpellPower());

		Mana = 0;
		ManaRequired = TroopProgress.SpellCost();

		TroopCardPuzzle.UpdateAttack(Attack, true, false);
		TroopCardPuzzle.UpdateArmor(Armor, true);
		TroopCardPuzzle.UpdateHealth(Health, true);
		TroopCardPuzzle.UpdateSpellPower(SpellPower, true);
		
		SetStat(ref HealthMax, Health);

		IsDead = false;
		RanAway = false;

		UpdateManaDisplay();

		// Clears every effect and its cause directly in the arrays, bypassing the property
		// setters.
		for (int i = 0; i < StatusEffectCounters.Length; ++i)
		{
			StatusEffectCounters[i] = 0;
			StatusEffectTroopCauses[i] = null;
		}
		StatusEffectTurnCounter = 0;

		TroopCardPuzzle.SetBarrier(false);
		TroopCardPuzzle.SetBurning(false);
		TroopCardPuzzle.SetDeathMark(false);
		TroopCardPuzzle.SetDisease(false);
		TroopCardPuzzle.SetEntangled(false);
		TroopCardPuzzle.SetFrozen(false);
		TroopCardPuzzle.SetHuntersMark(false);
		TroopCardPuzzle.SetPoisoned(false);
		TroopCardPuzzle.SetSilenced(false);
		TroopCardPuzzle.SetSpellDisabled(false);
		TroopCardPuzzle.SetEnchanted(false);
		TroopCardPuzzle.SetEnraged(false);
		TroopCardPuzzle.SetSubmerged(false);
		TroopCardPuzzle.SetFaerieFire(false);
		TroopCardPuzzle.SetBlessed(false);
        TroopCardPuzzle.SetCursed(false);
		TroopCardPuzzle.SetBleed(false);

		StatusEffectDeathMarkTimer = GWGameState.Inst.Features.DeathMarkSafetyTurns;

		if (IsHero && player.UserData.AvatarData.Gender == Avatar.Genders.Female && player.UserData.AvatarData.Race == Avatar.Races.Human)
		{
			TroopCardPuzzle.Avatar.Textures[6].height = 1024; // get rid of seam going down girls hero's face
		}

		// Called with no exception type, so every trait already attached whose activation is not
		// an empty string is disabled before new traits are added.
		DisableAssociatedTraitsExceptFor();
		if (GWGameState.Inst.BattleMode != GWGameState.BattleModes.Arena && !ignoreTraits)
		{
			
			for (int i = 0; i < TroopProgress.TraitsOwnedIncludingChampionTraits; ++i)
			{
				string traitCode = TroopProgress.GetActiveTrait(i, true);
				if (!string.IsNullOrEmpty(traitCode) && traitCode != "none")
				{
					TraitDescription desc = GWGameState.Inst.TraitsMgr.GetDescription(traitCode);
					if (desc != null)
					{
						PuzzleUI.AddTrait(this, desc);
					}
					
				}
			}
		}
		
		// Destroys any trait effect objects left over from an earlier Init before the dictionary
		// is cleared; clearing alone would leave them in the scene.
		foreach(var kvp in traitEffects)
			kvp.Value.SafeDestroy();

		// Created after the stats are final, so the Spawn* values record the initial stats. A hero
		// passes its progress as GWHeroDataProgress, which the bundle uses for its name and id.
		TroopStats = new TroopStatDataBundle(troopProgress.TroopData, troopProgress.IsHero ? troopProgress as GWHeroDataProgress : null, this);
		
		traitEffects.Clear();
		m_nTraitEffectsShowing = 0;
	}

	/// <summary>
	/// Pushes the four stored stats to the card. It does nothing when the card has not been
	/// created.
	/// </summary>
	public void UpdateTroopCardStats()
	{
		if (TroopCardPuzzle != null)
		{
			TroopCardPuzzle.UpdateAttack(Attack, true, false);
			TroopCardPuzzle.UpdateArmor(Armor, true);
			TroopCardPuzzle.UpdateHealth(Health, true);
			TroopCardPuzzle.UpdateSpellPower(SpellPower, true);
		}
	}

	/// <summary>
	/// Builds the card under the player's troop group at y = TroopIndex × TroopYOffset. It names
	/// the card "index_localizedName", using the player's name when there is no TroopData. It runs
	/// only while no card exists.
	/// </summary>
	private void CreateTroopCard()
	{
		if (TroopCardPuzzle == null)
		{
			GameObject cardObject = TroopCardMgr.InitTroopCardGameObject(TroopCard.CardStyles.Small, PuzzlePlayer.TroopsGroup.transform);

			cardObject.transform.parent = PuzzlePlayer.TroopsGroup.transform;
			cardObject.transform.localPosition = new Vector3(0, TroopIndex * PuzzlePlayer.PuzzleUI.TroopYOffset);
			cardObject.transform.localScale = Vector3.one;

			cardObject.name = string.Format("{0}_{1}", TroopIndex, LocalizationMgr.Inst.GetEntry(TroopData == null ? PuzzlePlayer.UserData.Name : TroopData.Name));

			TroopCardPuzzle = cardObject.GetComponent<TroopCardPuzzle>();
		}
	}

	/// <summary>
	/// Puts the card back in its slot position, the same formula used when the card is created.
	/// </summary>
	public void ResetPosition()
	{
		TroopCardPuzzle.transform.localPosition = new Vector3(0, TroopIndex * PuzzlePlayer.PuzzleUI.TroopYOffset);
	}

	public void SetUIDepth(int depth)
	{
		TroopCardPuzzle.SetUIDepth(depth);
	}

	/// <summary>
	/// Starts from the troop data's kingdoms. A hero whose class level has reached
	/// Features.HeroClassKingdomUnlockLevel uses its hero class's kingdom instead. It returns false
	/// when no kingdom list is available, and null entries are skipped.
	/// </summary>
	public bool IsFromKingdom(int kingdomID)
	{
		KingdomData[] kingdoms = TroopData == null ? null : TroopData.GetKingdoms();

		if (IsHero)
		{
			GWHeroDataProgress hero = TroopProgress as GWHeroDataProgress;
			var userData = PuzzlePlayer.UserData;
			if (hero != null && userData.HasClass(hero.ClassCode) && userData.ClassData[hero.ClassCode].Level >= GWGameState.Inst.Features.HeroClassKingdomUnlockLevel)
			{
				HeroClassData heroClass = GWGameState.Inst.WorldData.GetHeroClass(hero.ClassCode);
				if (heroClass != null)
					kingdoms = KingdomDataMgr.Inst.GetKingdomDataAsArray(heroClass.KingdomId);
			}
		}

		if (kingdoms == null)
			return false;

		for (int i = 0; i < kingdoms.Length; ++i)
		{
			if (kingdoms[i] != null && kingdoms[i].Id == kingdomID)
				return true;
		}

		return false;
	}

	/// <summary>
	/// Animates the card off screen over 0.5 s: to x -300 for player index 0, otherwise +300, while
	/// fading it. When the move finishes, the troop is marked dead and ran away, and health and
	/// armour are zeroed directly, so no damage traits or stats fire. The card is then hidden and
	/// returned to its slot, and the player checks for the end of the game. The fade callback
	/// resets alpha to 1 so the card is visible if reused.
	/// </summary>
	public void RunAway()
	{
		Vector3 destination = new Vector3(PuzzlePlayer.PlayerIndex == 0 ? -300.0f : 300.0f, 0);

		DisableAssociatedTraitsExceptFor();
		HelperFunctions.FadeWidget(TroopCardPuzzle.ParentWidget, TroopCardPuzzle.ParentWidget.alpha, 0.0f, 0.5f, -1.0f, null, () =>
			{
				TroopCardPuzzle.ParentWidget.alpha = 1.0f;
			});
		HelperFunctions.MoveTransform(TroopCardPuzzle.transform, destination, 0.5f, -1.0f, iTween.EaseType.easeInCubic, null, null, () =>
			{
				IsDead = true;
				RanAway = true;
				Health = 0;
				Armor = 0;
				TroopCardPuzzle.SetVisible(false);
				TroopCardPuzzle.transform.localPosition = new Vector3(0, TroopIndex * PuzzlePlayer.PuzzleUI.TroopYOffset);
				PuzzlePlayer.CheckEndGame();
			});
	}

	/// <summary>
	/// Shifts HealthMax by value and, only while the troop is alive, shifts Health by the same
	/// amount, recording the actual health change. Gains play the buff effect and refresh the
	/// display; losses leave the display untouched. It always returns 0.
	/// </summary>
	public int AdjustMaxHealth(int value, PuzzleTroop pAdjustmentCause = null)
	{
		AdjustStat(ref HealthMax, value);
		var nStatNewValue = 0;

		if (Health > 0)
		{
			nStatNewValue = AdjustStat(ref Health, value);
		}

		RecordTroopStatsForHealthChanges(nStatNewValue, pAdjustmentCause, false);

		if (value > 0)
		{
			PlayEffect("HealthBuff");
			UpdateHealthDisplay();
		}

		return 0;
	}

	/// <summary>
	/// Sets health directly with clamping. No traits, no stats, and no death check; the card
	/// display is refreshed.
	/// </summary>
	public void SetHealth(int value)
	{
	    SetStat(ref Health, value);
        TroopCardPuzzle.UpdateHealth(Health, false);
    }

    public void SetHealth(int value, bool firstTime)
    {
        SetStat(ref Health, value);
        TroopCardPuzzle.UpdateHealth(Health, firstTime);
    }

	/// <summary>
	/// nAdjust: value to adjust the troops health by. 
	/// bLimitToMax: Don't allow health to go above the troops maximum.
	/// bForceDisplayUpdate: Update the display and play the health change effect even if the value is not an increase.
	/// bCantDie: If damage is going to reduce the troop to 0 health or below, set it to 1.
	/// damageAlreadyDoneThisAttack: this damage has already been considered for this attack; the damage received traits are not triggered.
	/// damageReceivedAlreadyTriggered: damage received traits have already been triggered, do not run the damage received trait when taking damage
	/// bHasNoArmor: the same hit took the troop's armour (AdjustArmor's result), whose loss ran the damage received trait
	/// </summary>
	public void AdjustHealth(int nAdjust, bool bLimitToMax = false, bool bForceDisplayUpdate = false, bool bCantDie = false,
		int damageAlreadyDoneThisAttack = 0, bool damageReceivedAlreadyTriggered = false, PuzzleTroop pAdjustmentCause = null, bool bCausedBySkullMatch = false, bool bHasNoArmor = false)
	{
		// An active Barrier absorbs the whole hit, however large, and is removed. Health, stats
		// and traits are untouched in that case.
		if (StatusEffectBarrier > 0 && nAdjust < 0)
		{
			RemoveBarrier(true);
			return;
		}

		// Dead troops, at 0 health, neither gain nor lose health here, so a heal cannot revive
		// them.
		if (Health > 0)
		{
			int nStatNewValue = AdjustStat(ref Health, nAdjust);
			RecordTroopStatsForHealthChanges(nStatNewValue, pAdjustmentCause, bCausedBySkullMatch);
		}

		// bCantDie floors the result at 1. The stats above have already recorded the full actual
		// change, including a kill if health reached 0.
		if (bCantDie && Health <= 0)
		{
			SetStat(ref Health, 1);
		}

		// With no armour, the armour's loss in the same hit already ran the damage received trait.
		damageReceivedAlreadyTriggered |= bHasNoArmor;

		// "life_damage_received" fires on any first damage of an attack. "damage_received"
		// additionally needs the flags to show it has not already been triggered for this hit.
		if (nAdjust < 0 && damageAlreadyDoneThisAttack == 0)
		{
            PuzzleUI.ActivateTraits("life_damage_received", this);
			if (!damageReceivedAlreadyTriggered)
				PuzzleUI.ActivateTraits("damage_received", this);
		}

		// Tracks whether the increase was kept; it becomes false when bLimitToMax cuts health
		// back, which suppresses the buff effect below.
		bool bIncreased = true;
		// Above the maximum, health is either capped (bLimitToMax) or the maximum is raised to
		// match. For example, Health 10, HealthMax 12 and +5 gives 12 with the cap, or 15/15
		// without it.
		if (Health > HealthMax)
		{
			if (bLimitToMax)
			{
				SetStat(ref Health, HealthMax);
				bIncreased = false;
			}
			else
			{
				SetStat(ref HealthMax, Health);
			}
		}

	    // Damage without bForceDisplayUpdate does not refresh the card or run the death check, so
	    // callers dealing plain damage must call UpdateHealthDisplay themselves, as
	    // DoStatusEffects does.
	    if (nAdjust > 0 || bForceDisplayUpdate)
		{
			UpdateHealthDisplay();
			if (bForceDisplayUpdate && bIncreased)
			{
				if (nAdjust > 0)
				{
					PlayEffect("HealthBuff");
				}
				else if (nAdjust < 0)
				{
					PlayEffect("HealthDebuff");
				}
			}
	    }
	}

	/// <summary>
	/// nAdjust is the actual change from AdjustStat. Damage from a troop on the other side is
	/// credited to that troop as skull or spell damage. A kill is credited whenever health is at or
	/// below 0 after the change and the cause is an enemy. DamageTaken counts all damage except
	/// self-inflicted damage, including damage with no cause. Healing by a troop of the same
	/// player, this troop included, credits AlliesStatLifeAdded.
	/// </summary>
	void RecordTroopStatsForHealthChanges(int nAdjust, PuzzleTroop pAdjustmentCause, bool bDamageFromSkullMatch)
	{
		if (pAdjustmentCause != null)
		{
			if (nAdjust < 0 && pAdjustmentCause.PuzzlePlayer != this.PuzzlePlayer)
			{
				if (bDamageFromSkullMatch)
				{
					pAdjustmentCause.TroopStats.AddToStat(TroopStatType.SkullDamageDealt, System.Math.Abs(nAdjust));
				}
				else
				{
					pAdjustmentCause.TroopStats.AddToStat(TroopStatType.SpellDamageDealt, System.Math.Abs(nAdjust));
				}

			}

			if (Health <= 0 && pAdjustmentCause.PuzzlePlayer != this.PuzzlePlayer)
			{
				pAdjustmentCause.TroopStats.AddToStat(TroopStatType.EnemiesKilled, 1);
			}
		}

		if (nAdjust < 0)
		{
			if (pAdjustmentCause != this)
			{
				TroopStats.AddToStat(TroopStatType.DamageTaken, System.Math.Abs(nAdjust));
			}

		}

		else if (nAdjust > 0 && pAdjustmentCause != null && pAdjustmentCause.GetPlayer() == GetPlayer())
		{
			pAdjustmentCause.TroopStats.AddToStat(TroopStatType.AlliesStatLifeAdded, System.Math.Abs(nAdjust));
		}
			
	}



    /// <summary>
    /// Refreshes health and armour on the card. At 0 health it hides the card and reports the death
    /// to the player. It always asks the player to check for the end of the game, so it can end the
    /// battle.
    /// </summary>
    public void UpdateHealthDisplay()
    {
        TroopCardPuzzle.UpdateHealth(Health, false);
        TroopCardPuzzle.UpdateArmor(Armor, false);
        if (Health <= 0)
        {
            TroopCardPuzzle.SetVisible(false);
            PuzzlePlayer.TroopDied(this);
        }
        PuzzlePlayer.CheckEndGame();
    }

	/// <summary>
	/// Sets armour directly with clamping and refreshes the card. ArmorBase is not changed.
	/// </summary>
	public void SetArmor(int value)
	{
	    SetStat(ref Armor, value);
        TroopCardPuzzle.UpdateArmor(Armor, false);
    }

	/// <summary>
	/// Returns true only when a negative adjustment hit a troop that had armour. AdjustHealth's
	/// bHasNoArmor flag relies on this, because that armour loss already fired "damage_received".
	/// Above ArmorBase, armour is either capped (bLimitedToBase) or the base is raised. The card
	/// refreshes only for spell changes or gains, so armour damage from other sources needs an
	/// UpdateHealthDisplay call afterwards.
	/// </summary>
	public bool AdjustArmor(int nAdjust, bool fromSpell = false, bool bLimitedToBase = false, bool bForcePlayEffect = false, bool bFromSkullMatch = false, PuzzleTroop pAdjustmentCause = null)
	{
		bool bHadArmor = Armor > 0;

		bool bArmorDamaged = false;

		int nStatNewValue = AdjustStat(ref Armor, nAdjust);
		
		bool bIncreased = true;
		if (Armor > ArmorBase)
		{
			if (bLimitedToBase)
			{
				SetStat(ref Armor, ArmorBase);
				bIncreased = false;
			}
			else
			{
				SetStat(ref ArmorBase, Armor);
			}
		}

		if (bIncreased)
		{
			if (nAdjust > 0)
			{
				PlayEffect("ArmorBuff");
			}
			else if (nAdjust < 0 && fromSpell)
			{
				// A spell debuff on a troop already at 0 armour shows no effect unless
				// bForcePlayEffect is set.
				if (bHadArmor || bForcePlayEffect)
				{
					PlayEffect("ArmorDebuff");
				}
			}
		}

		if (nAdjust < 0)
		{
			if (bHadArmor)
			{
                PuzzleUI.ActivateTraits("damage_received", this);
				bArmorDamaged = true;

				// The same recorder as health changes is used, so armour damage from an enemy
				// counts as skull or spell damage dealt and as DamageTaken.
				RecordTroopStatsForHealthChanges(nStatNewValue, pAdjustmentCause, bFromSkullMatch);
			}
		}

		if (pAdjustmentCause != null && pAdjustmentCause.GetPlayer() == GetPlayer())
		{
			if (nAdjust > 0)
			{
				// Credits the actual armour gained, after clamping, to a same-side cause.
				pAdjustmentCause.TroopStats.AddToStat(TroopStatType.AlliesStatArmorAdded, nStatNewValue);
			}
		}

		if (fromSpell || nAdjust > 0)
		{
			UpdateHealthDisplay();
		}

		return bArmorDamaged;
	}

	/// <summary>
	/// Sets attack directly with clamping and refreshes the card. It ignores Entangle.
	/// </summary>
	public void SetAttack(int value)
	{
	    SetStat(ref Attack, value);
        TroopCardPuzzle.UpdateAttack(Attack, true, false);
    }

    /// <summary>
    /// While Entangled, the change is discarded entirely and only the buff animation plays.
    /// Otherwise the actual change is applied, the card is refreshed, and gains from a same-side
    /// cause are credited. A loss shows the debuff effect only if attack was above 0 beforehand, or
    /// when forced.
    /// </summary>
    public void AdjustAttack(int value, bool bForcePlayEffect = false, PuzzleTroop pAdjustmentCause = null)
    {
        if (StatusEffectEntangle != 0)
        {
            PlayEffect("AttackBuff");
            return;
        }

        bool bHadAttackBonus = Attack > 0;

        var nStatNewValue = AdjustStat(ref Attack, value);

        if (value > 0)
        {
            PlayEffect("AttackBuff");
        }
        else if (value < 0)
        {
            if (bHadAttackBonus || bForcePlayEffect)
            {
                PlayEffect("AttackDebuff");
            }
        }
        TroopCardPuzzle.UpdateAttack(Attack, false, false);

        if (pAdjustmentCause != null && pAdjustmentCause.GetPlayer() == GetPlayer())
        {
            if (value > 0)
            {
                pAdjustmentCause.TroopStats.AddToStat(TroopStatType.AlliesStatAttackAdded, nStatNewValue);
            }
        }
    }

    /// <summary>
    /// Deals nAdjust plus the troop's current mana as damage through the player's AdjustHealth,
    /// targeting only this troop's index. For example, a burn of 5 on a troop holding 8 mana deals
    /// 13. The same amount is added to the opposing player's spell damage total. Mana itself is not
    /// changed here.
    /// </summary>
    public void ManaBurn(int nAdjust, PuzzleTroop pBurnCause = null)
	{
        if (TroopCardPuzzle.ManaBurnEffectPrefab)
        {
        	ParticleEffect.Create(TroopCardPuzzle.ManaBurnEffectPrefab,
                TroopCardPuzzle.HealthIcon.transform, TroopCardPuzzle.EffectGroupWidget, 150);
            
        	ParticleEffect.Create(TroopCardPuzzle.ManaBurnEffectPrefab, 
                TroopCardPuzzle.ManaIcon.transform, TroopCardPuzzle.EffectGroupWidget, 150);
        }

        int effectiveBurnDamage = nAdjust + Mana;
		PuzzlePlayer.GetOtherPlayer().m_nSpellDamageDone += effectiveBurnDamage;

		PuzzlePlayer.AdjustHealth(-effectiveBurnDamage, new List<int> { TroopIndex }, false, false, false,
            bDelay: true,bUpdateDisplay: true, pAdjustmentCause: pBurnCause);
		UpdateHealthDisplay();
	}


	/// <summary>
	/// Sets spell power directly with clamping and refreshes the card. It ignores Web.
	/// </summary>
	public void SetSpellPower(int value)
	{
	    SetStat(ref SpellPower, value);
        TroopCardPuzzle.UpdateSpellPower(SpellPower, true);
    }


	/// <summary>
	/// While Webbed, the change is discarded and only the debuff animation plays. Otherwise it
	/// mirrors AdjustAttack, except that every loss plays the debuff effect.
	/// </summary>
	public void AdjustSpellPower(int value, PuzzleTroop pAdjustmentCause = null)
	{
        if (HasWeb())
        {
            PlayEffect("MagicDebuff");
            return;
        }
        var nStatNewValue = AdjustStat(ref SpellPower, value);

        if (value > 0)
        {
            PlayEffect("MagicBuff");
        }
        if (value < 0)
        {
            PlayEffect("MagicDebuff");
        }
        TroopCardPuzzle.UpdateSpellPower(SpellPower, false);

        if (pAdjustmentCause != null && pAdjustmentCause.GetPlayer() == GetPlayer())
        {
            if (value > 0)
            {
                pAdjustmentCause.TroopStats.AddToStat(TroopStatType.AlliesStatMagicAdded, nStatNewValue);
            }
        }

    }

	/// <summary>
	/// Weights a spell's value for casting decisions. Zero stays zero. Otherwise twice ManaRequired
	/// is added, and if health is below 30% of max (truncated to int) the total grows by half with
	/// integer division. For example, value 10, ManaRequired 12, HealthMax 20 and Health 5: 10 + 24
	/// = 34, and 5 &lt; 6, so the result is 34 + 17 = 51.
	/// </summary>
	public int GetAdjustedSpellCastValue(int value)
	{
		if (value == 0)
			return 0;

		value += ManaRequired * 2;
		if (Health < (int)(HealthMax * 0.3f))
		{
			value += value / 2;
		}

		return value;
	}

	/// <summary>
	/// Affixes for the owning player's index, or -1 without a player, are applied to the spell. The
	/// progress data's spell or weapon override is preferred over the static data's spell.
	/// </summary>
	public Spell GetSpellData()
	{
		int playerIndex = PuzzlePlayer != null ? PuzzlePlayer.PlayerIndex : -1;
		int[] affixes = GWGameState.Inst.GetCurrentAffixes(playerIndex);

		if (TroopProgress != null)
		{
			return TroopProgress.GetSpellOrWeaponOverride(affixes);
		}
		else
		{
			return TroopData.Spell.AddAffixes(affixes);
		}
	}

	/// <summary>
	/// Random.Range with ints excludes the upper bound, so each of the four stats has an equal
	/// chance. For health, a loss goes through AdjustHealth with a forced display update, while a
	/// gain or zero raises the maximum through AdjustMaxHealth.
	/// </summary>
	public void AdjustRandomStat(int value, bool fromSpell = false, bool bForcePlayEffect = false, PuzzleTroop pTroopChangingStat = null)
	{
		int stat = UnityEngine.Random.Range(0, 4);

		switch (stat)
		{
			case 0:
			AdjustArmor(value, fromSpell, false, bForcePlayEffect, false, pTroopChangingStat);
			break;

			case 1:
			AdjustAttack(value, bForcePlayEffect, pTroopChangingStat);
			break;

			case 2:
			AdjustSpellPower(value, pTroopChangingStat);
			break;

			case 3:
			if (value < 0)
			{
				AdjustHealth(value, false, true, false, 0, false, pTroopChangingStat);
			}
			else

				AdjustMaxHealth(value, pTroopChangingStat);
			break;
		}
	}

	/// <summary>
	/// Picks one of the four effective stats uniformly, so Entangle or Web can make the result 0.
	/// </summary>
	public int GetRandomStat()
	{
		int stat = UnityEngine.Random.Range(0, 4);

		switch (stat)
		{
		case 0:
			return GetArmor();

		case 1:
			return GetAttack();

		case 2:
			return GetSpellPower();

		case 3:
		default:
				return GetHealth();

		}
	}

	/// <summary>
	/// Requires full mana, no Silence or SpellDisabled, and a living troop.
	/// </summary>
	public bool CanCastSpell()
	{
		return Mana >= ManaRequired && !HasSilence() && !HasSpellDisable() && !IsDead && Health > 0;
	}

	/// <summary>
	/// Checks the progress data's mana colours first, then the static data's, and returns false
	/// when neither exists.
	/// </summary>
	public bool NeedsManaOfType(GemColor color)
	{
		if (TroopProgress != null)
		{
			return TroopProgress.ManaColors().HasColor(color);
		}

		if (TroopData == null)
		{
			return false;
		}

		return TroopData.ManaColors.HasColor(color);
	}

	public void SetMana(int value)
	{
		Mana = value;
		UpdateManaDisplay();
	}

	public void DebugFillMana()
	{
		Debug.Log("DebugFillMana called - Filling Mana for Troop: " + TroopCardPuzzle.name);

		FillMana();
	}

	/// <summary>
	/// Requests the missing mana (ManaRequired minus Mana) for every colour index below 9 that the
	/// troop uses. AdjustMana then scales the combined request down to fit, so a troop with two
	/// colours still ends exactly full.
	/// </summary>
	public void FillMana()
	{
		int[] amountArray = new int[9];

		for (GemColor gemColor = GemColor.Blue; (int)gemColor < 9; ++gemColor)
        {
            if (NeedsManaOfType(gemColor))
			{
				amountArray[(int)gemColor] = ManaRequired - Mana;
			}
		}

		AdjustMana(amountArray);
	}

	public void DebugDrainMana()
	{
		Debug.Log("DebugDrainMana called - Draining Mana for Troop: " + TroopCardPuzzle.name);
		int[] amountArray = new int[9];

        for (GemColor gemColor = GemColor.Blue; (int)gemColor < 9; ++gemColor)
		{
			if (NeedsManaOfType(gemColor))
			{
				amountArray[(int)gemColor] = -Mana;
			}
		}

		AdjustMana(amountArray);
	}

	public void DebugHulkHealth()
	{
		Debug.Log("DebugHulkHealth called - Filling Health for Troop: " + TroopCardPuzzle.name);
		AdjustMaxHealth(10);
		SetHealth(GetMaxHealth());
		SetArmor(10);
	}

	public void DebugNukeHealth()
	{
		Debug.Log("DebugNukeHealth called - Lowering Health for Troop: " + TroopCardPuzzle.name);
		SetHealth(1);
		SetArmor(0);
	}

	/// <summary>
	/// Takes per-colour mana deltas indexed by GemColor and returns what was not used. A colour the
	/// troop does not need, or a gain blocked by Silence or SpellDisabled, is returned in full.
	/// Losses always apply. If the gains would overfill, each applied delta is scaled by the room
	/// left over the total requested and rounded up. For example, Mana 6, ManaRequired 10 and two
	/// colours of +4: the factor is 4/8 = 0.5, each applies 2, Mana ends at 10 and 2 is returned
	/// for each colour.
	/// </summary>
	public int[] AdjustMana(int[] nAdjust)
	{
		bool retargetingAdjustments = false;

		int manaChangeTotal = 0;
		int manaChangeCount = 0;
		float manaChangeFactor = 1.0f;
		int[] manaChange = new int[nAdjust.Length];
        
        // this gives us a copy of the values we want to modify to return it later
        int[] returnValue = new int[nAdjust.Length];
        for (int i = 0; i < nAdjust.Length; ++i)
        {
            returnValue[i] = nAdjust[i];
            if (nAdjust[i] != 0)
            {
                // The || lets negative deltas through even while spells are locked, so locked
                // troops can still be drained.
                if (NeedsManaOfType((GemColor)i) && (!HasSilence() && !HasSpellDisable() || nAdjust[i] < 0)) // If the troop needs this mana, and doesn't have spells locked
                {
                    manaChange[i] = nAdjust[i];
                    manaChangeTotal += nAdjust[i];
                    manaChangeCount++;
                }   
            }
        }

		// if we are going to go over, we need to modify the adjustments
		if (Mana + manaChangeTotal > ManaRequired)
		{
			retargetingAdjustments = true;
			manaChangeFactor = (ManaRequired - Mana) / (float)manaChangeTotal;
		}

		for (int i = 0; i < manaChange.Length; ++i)
		{
			if (manaChange[i] != 0)
			{
				int apply = Mathf.CeilToInt(manaChange[i] * manaChangeFactor);
				// Disease halves the mana actually gained, rounded up, but the full scaled amount
				// is still removed from the returned leftover. For example, Mana 0 and +5 with
				// Disease adds 3 and returns 0 for that colour.
				float disease = HasDisease() ? 0.5f : 1.0f;
				Mana += Mathf.CeilToInt(apply * disease);
                returnValue[i] -= apply; // remove the value if we were able to use it
				ManaAdded = apply > 0;
			}
		}

		// Whenever scaling was needed, mana is set to exactly ManaRequired, which also absorbs the
		// rounding-up above.
		if (retargetingAdjustments || Mana > ManaRequired)
		{
			Mana = ManaRequired;
		}

		if (Mana < 0)
		{
			Mana = 0;
		}

		UpdateManaDisplay();

		// Only gains for player index 1 outside a tutorial are reported to the UI as enemy mana
		// collection.
		if (manaChangeTotal > 0 && PuzzlePlayer.PlayerIndex == 1 && ShowingTutorial == 0)
		{
			PuzzlePlayer.PuzzleUI.EnemyCollectedMana(this);
		}

		if(ManaAdded && HasDisease())
			TroopCardPuzzle.PlayDiseaseEffect(true);

		return returnValue;
	}

	public void DebugHulkArmor()
	{
		Debug.Log("DebugHulkArmor called - Filling Armor for Troop: " + TroopCardPuzzle.name);
		AdjustArmor(10, bForcePlayEffect: true);
	}

	public void DebugHulkAttack()
	{
		Debug.Log("DebugHulkAttack called - Filling Attack for Troop: " + TroopCardPuzzle.name);
		AdjustAttack(10, true);
	}

	public void DebugHulkMagic()
	{
		Debug.Log("DebugHulkMagic called - Filling Magic for Troop: " + TroopCardPuzzle.name);
		AdjustSpellPower(10);
	}

	/// <summary>
	/// Single-amount version used by Enchanted and other totals. It follows the same rules as
	/// AdjustMana, but the amount is truncated instead of rounded up and Disease is ignored. The
	/// return value is the negative of the amount applied. For example, Mana 9, ManaRequired 10 and
	/// +2 gives a factor of 0.5, applies 1, fills to 10 and returns -1. A gain while spells are
	/// locked applies nothing and returns 0.
	/// </summary>
	public int AdjustManaTotal(int nAmount)
	{
		int amountToApply = 0;
		float retargetedAmount = 1.0f;
		bool retargeted = false;
		int returnValue = 0;

		if (!HasSilence() && !HasSpellDisable() || nAmount < 0) // If the troop needs this mana, and doesn't have spells locked
		{
			amountToApply = nAmount;
		}

		// if we are going to go over, we need to modify the adjustments
		if (Mana + amountToApply > ManaRequired)
		{
			retargeted = true;
			retargetedAmount = (ManaRequired - Mana) / (float)amountToApply;
		}

		int amountUsed = (int)(amountToApply * retargetedAmount);
		Mana += amountUsed;
		returnValue -= amountUsed;

		if (retargeted || Mana > ManaRequired)
		{
			Mana = ManaRequired;
		}

		if (Mana < 0)
		{
			Mana = 0;
		}

		UpdateManaDisplay();

		return returnValue;
	}

	public float GetManaPercentage()
	{
		return Mana / (float)ManaRequired * 100.0f;
	}

	/// <summary>
	/// The bar fraction is 0 when mana is 0 or below. The cast button is shown as soon as mana
	/// reaches ManaRequired.
	/// </summary>
	public void UpdateManaDisplay()
	{
		float amount = 0.0f;
		
		if (Mana > 0)
		{
			amount = ((float)Mana / ManaRequired);
		}

		
		TroopCardPuzzle.UpdateMana(amount, Mana, ManaRequired);
        ShowCastButton(Mana >= ManaRequired);
	}

	/// <summary>
	/// Sets every per-effect immunity plus the devour and mana-burn flags. The mana-drain,
	/// transform and lethal-damage flags are separate and untouched. CauseStatusEffect calls this
	/// with false before running traits, so immunities only last for the activation that sets them.
	/// </summary>
	public void MakeTraitImmunedToAll(bool bTraitImmuned)
	{
		for (int i = 0; i < StatusEffectTraitImmunities.Length; ++i)
		{
			StatusEffectTraitImmunities[i] = bTraitImmuned;
		}

		devourTraitImmuned = bTraitImmuned;
		manaBurnTraitImmuned = bTraitImmuned;
	}
	/// <summary>
	/// Affects only the 13 negative effects plus the devour and mana-burn flags. SpellDisabled and
	/// the positive effects are left alone.
	/// </summary>
	public void MakeTraitImmunedToAllNegative(bool bTraitImmuned)
	{
		for (int i = 0; i < StatusEffectTraitImmunities.Length; ++i)
		{
			if (IsNegativeStatusEffect((StatusEffect)i))
				StatusEffectTraitImmunities[i] = bTraitImmuned;
		}

		devourTraitImmuned = bTraitImmuned;
		manaBurnTraitImmuned = bTraitImmuned;
	}
	/// <summary>
	/// Affects only the five positive effects; the devour and mana-burn flags are not touched.
	/// </summary>
	public void MakeTraitImmunedToAllPositive(bool bTraitImmuned)
	{
		for (int i = 0; i < StatusEffectTraitImmunities.Length; ++i)
		{
			if (IsPositiveStatusEffect((StatusEffect)i))
				StatusEffectTraitImmunities[i] = bTraitImmuned;
		}
	}

	/// <summary>
	/// returns whether the trait was applied
	/// </summary>
	public bool CauseStatusEffect(StatusEffect effect, int nAmount = 2, PuzzleTroop pStatusEffectCause = null)
	{
		// Random requests are resolved first, so traits, immunity and counters all see a concrete
		// effect. For example, with 13 negative effects, Random.value 0.5 gives floor(6.5) = 6,
		// which is DeathMark.
		switch (effect)
		{
		case StatusEffect.RandomNegative:
			int rand = 0;

			// Random.value can be exactly 1, so the index is capped at the last entry.
			rand = Mathf.Min(Mathf.FloorToInt(UnityEngine.Random.value * NegativeStatusEffects.Length), NegativeStatusEffects.Length - 1);

			effect = NegativeStatusEffects[rand];
			break;

		case StatusEffect.RandomPositive:
			effect = PositiveStatusEffects[Mathf.Min(Mathf.FloorToInt(UnityEngine.Random.value * PositiveStatusEffects.Length), PositiveStatusEffects.Length - 1)];
			break;
		}

		// Immunities are cleared before the "status_effect_received" activation, so the check
		// below sees only immunities that traits grant for this specific effect. A Cursed troop
		// skips the activation, so it ends with no trait immunity.
		MakeTraitImmunedToAll(false);

		if (!HasCursed())
			PuzzleUI.ActivateTraits("status_effect_received", this, new TraitParams { sString = effect.ToString().ToLower() });
		
        // Blessed blocks every effect that is not positive, SpellDisabled included, except Cursed
        // itself.
        if (!IsTraitImmunedToStatusEffect(effect) && (!HasBlessed() || IsPositiveStatusEffect(effect) || effect == StatusEffect.Cursed))
		{
			if (HasCursed())
				TroopCardPuzzle.PlayCursedEffect();
			
			// The counter is overwritten with nAmount, not added to, so reapplying an effect
			// restarts its duration instead of extending it.
			StatusEffectCounters[(int)effect] = nAmount;
			StatusEffectTroopCauses[(int)effect] = pStatusEffectCause;
			
			if (IsPositiveStatusEffect(effect))
				StatusEffectPositiveTurnCounter = 0;
			else
				StatusEffectTurnCounter = 0;

			OnStatusEffectApplied(effect);
		}
		else if (IsNegativeStatusEffect(effect) && HasBlessed())
			TroopCardPuzzle.PlayBlessedEffect();
		
		// Reports whether the effect is active after the call, so it is also true when the effect
		// was already active and this application was blocked.
		return StatusEffectCounters[(int)effect] > 0;
	}
	
	/// <summary>
	/// Turns the effect on in the card visuals, plays its sound and resets the card's UI depth. It
	/// runs only after the counter and cause are stored, which the SpellDisabled spread below
	/// relies on.
	/// </summary>
	private void OnStatusEffectApplied(StatusEffect statusEffect)
	{
		switch (statusEffect)
		{
			case StatusEffect.Entangle:
				TroopCardPuzzle.SetEntangled(true);
				break;
			
			case StatusEffect.Burning:
				TroopCardPuzzle.SetBurning(true);
				TroopCardPuzzle.PlayBurningEffect(false);
				break;
			
			case StatusEffect.Poison:
				TroopCardPuzzle.SetPoisoned(true);
				TroopCardPuzzle.PlayPoisonEffect(false);
				break;
			
			case StatusEffect.Silence:
				TroopCardPuzzle.SetSilenced(true);
				break;
			
			case StatusEffect.HuntersMark:
				TroopCardPuzzle.SetHuntersMark(true);
				break;
			
			case StatusEffect.SpellDisabled:
				Mana = 0;
				UpdateManaDisplay();
				TroopCardPuzzle.SetSpellDisabled(true);

				// SpellDisabled spreads to the first other living troop of the same player with
				// the same Id that is not yet disabled, passing on the same cause. This troop is
				// skipped because its counter is already set. Each newly disabled troop repeats
				// the search, so the chain reaches every such troop unless an immunity or Blessed
				// stops it.
				List<PuzzleTroop> troops = PuzzlePlayer.Troops;
				for (int i = 0; i < troops.Count; ++i)
				{
					if (troops[i] != null && troops[i].Id == Id && troops[i].GetHealth() > 0 && !troops[i].HasSpellDisable())
					{
						troops[i].CauseStatusEffect(StatusEffect.SpellDisabled, 2, StatusEffectTroopCauses[(int)StatusEffect.SpellDisabled]);
						break;
					}
				}
				break;
			
			case StatusEffect.Barrier:
				TroopCardPuzzle.SetBarrier(true);
				TroopCardPuzzle.PlayBarrierEffect();
				break;
			
			case StatusEffect.Frozen:
				TroopCardPuzzle.SetFrozen(true);
				TroopCardPuzzle.PlayFrozenEffect(false);
				break;
			
			case StatusEffect.DeathMark:
				StatusEffectDeathMarkTimer = GWGameState.Inst.Features.DeathMarkSafetyTurns;
				TroopCardPuzzle.SetDeathMark(true);
				TroopCardPuzzle.PlayDeathMarkEffect(false);
				break;
			
			case StatusEffect.Disease:
				TroopCardPuzzle.SetDisease(true);
				TroopCardPuzzle.PlayDiseaseEffect(false);
				break;
			
			case StatusEffect.Stun:
				// Stun marks every attached trait as stunned; RemoveStun clears the mark.
				foreach (PuzzleTrait trait in PuzzleTraits)
					trait.SetStunned(true);
					
				TroopCardPuzzle.SetStun(true);
				break;
			
			case StatusEffect.Web:
				TroopCardPuzzle.SetWeb(true);
				TroopCardPuzzle.PlayWebEffect(false);
				break;
			
			case StatusEffect.Enchanted:
				TroopCardPuzzle.SetEnchanted(true);
				TroopCardPuzzle.PlayEnchantedEffect(false);
				break;
			
			case StatusEffect.Enraged:
				TroopCardPuzzle.SetEnraged(true);
				break;
			
			case StatusEffect.Submerged:
				TroopCardPuzzle.SetSubmerged(true);
				TroopCardPuzzle.PlaySubmergedEffect(false);
				break;
			
			case StatusEffect.FaerieFire:
				TroopCardPuzzle.SetFaerieFire(true);
				break;
			
			case StatusEffect.Blessed:
				TroopCardPuzzle.SetBlessed(true);
				break;
            
                case StatusEffect.Cursed:
                       TroopCardPuzzle.SetCursed(true);
                       break;

			case StatusEffect.Bleed:
				TroopCardPuzzle.SetBleed(true);
				break;
		}

		PlayStatusEffectSound(statusEffect);

		TroopCardPuzzle.SetUIDepth(0);
	}
	
	public bool HasBurning()
	{
		return StatusEffectBurning > 0;
	}

	/// <summary>
	/// Each Remove method zeroes the counter through its property, which also clears the stored
	/// cause, and then turns off the card's flag for that effect.
	/// </summary>
	public void RemoveBurning()
	{
		StatusEffectBurning = 0;
		TroopCardPuzzle.SetBurning(false);
	}

	public bool HasPoison()
	{
		return StatusEffectPoison > 0;
	}

	public void RemovePoison()
	{
		StatusEffectPoison = 0;
		TroopCardPuzzle.SetPoisoned(false);
	}

	public bool HasEntangle()
	{
		return StatusEffectEntangle > 0;
	}

	public void RemoveEntangle()
	{
		StatusEffectEntangle = 0;
		TroopCardPuzzle.SetEntangled(false);
	}

	public bool HasHuntersMark()
	{
		return StatusEffectHuntersMark > 0;
	}

	public void RemoveHuntersMark()
	{
		StatusEffectHuntersMark = 0;
		TroopCardPuzzle.SetHuntersMark(false);
	}

	public bool HasSilence()
	{
		return StatusEffectSilence > 0;
	}

	public void RemoveSilence()
	{
		StatusEffectSilence = 0;
		TroopCardPuzzle.SetSilenced(false);
	}

	public bool HasSpellDisable()
	{
		return StatusEffectSpellDisabled > 0;
	}

	/// <summary>
	/// Applies SpellDisabled directly, with no immunity check, Blessed check, trait activation,
	/// sound or spread to other troops. It also empties mana and restarts the negative turn
	/// counter.
	/// </summary>
	public void CauseSpellDisable(int nTurns)
	{
		Mana = 0;
		UpdateManaDisplay();
		StatusEffectSpellDisabled = nTurns;
		StatusEffectTurnCounter = 0;
		TroopCardPuzzle.SetSpellDisabled(true);
	}

	public bool HasDeathMark()
	{
		return StatusEffectDeathMark > 0;
	}

	/// <summary>
	/// Resets the safety timer as well. A mark that was actually present is counted as a survival,
	/// which includes removal by cleanse or by RemoveStatusEffects.
	/// </summary>
	public void RemoveDeathMark()
	{
		bool hadDeathMark = HasDeathMark();
		StatusEffectDeathMark = 0;
		StatusEffectDeathMarkTimer = GWGameState.Inst.Features.DeathMarkSafetyTurns;
		TroopCardPuzzle.SetDeathMark(false);

		if (hadDeathMark)
			TroopStats.AddToStat(TroopStatType.SurvivalsStatEffectDeathmark, 1);
	}

	public bool HasDisease()
	{
		return StatusEffectDisease > 0;
	}

	public void RemoveDisease()
	{
		StatusEffectDisease = 0;
		TroopCardPuzzle.SetDisease(false);
	}

	public bool HasFrozen()
	{
		return StatusEffectFrozen > 0;
	}

	public void RemoveFrozen()
	{
		StatusEffectFrozen = 0;
		TroopCardPuzzle.SetFrozen(false);
	}

	public bool HasWeb()
	{
		return StatusEffectWeb > 0;
	}

	/// <summary>
	/// While Webbed the effective spell power is 0, so the card is refreshed with the restored
	/// value.
	/// </summary>
	public void RemoveWeb()
	{
		StatusEffectWeb = 0;
		TroopCardPuzzle.SetWeb(false);
		TroopCardPuzzle.UpdateSpellPower(GetSpellPower(), false);
	}

	public bool HasStun()
	{
		return StatusEffectStun > 0;
	}

	public void RemoveStun()
	{
		foreach (PuzzleTrait trait in PuzzleTraits)
			trait.SetStunned(false);

		StatusEffectStun = 0;
		TroopCardPuzzle.SetStun(false);
	}

	public bool HasFaerieFire()
	{
		return StatusEffectFaerieFire > 0;
	}

	public void RemoveFaerieFire()
	{
		StatusEffectFaerieFire = 0;
		TroopCardPuzzle.SetFaerieFire(false);
	}

	public bool HasCursed()
	{
		return StatusEffectCursed > 0;
	}

	public void RemoveCursed()
	{
		StatusEffectCursed = 0;
		TroopCardPuzzle.SetCursed(false);
	}

	public bool HasBleed()
	{
		return StatusEffectBleed > 0;
	}

	public void RemoveBleed()
	{
		StatusEffectBleed = 0;
		TroopCardPuzzle.SetBleed(false);
	}

	// Positive statuses
	public bool HasBarrier()
	{
		return StatusEffectBarrier > 0;
	}

	/// <summary>
	/// With the effect, the card flag is turned off only after the break animation, and only if no
	/// new Barrier arrived meanwhile; otherwise the barrier visual is reactivated.
	/// </summary>
	public void RemoveBarrier(bool playEffectOnRemove = false)
	{
		StatusEffectBarrier = 0;
		
		if (playEffectOnRemove)
			TroopCardPuzzle.PlayDestroyBarrierEffect(() =>
			{
				if (StatusEffectBarrier == 0)
					TroopCardPuzzle.SetBarrier(false);
				else
					TroopCardPuzzle.ReactivateBarrierEffect();
			});
		else
			TroopCardPuzzle.SetBarrier(false);
	}

	public bool HasEnchanted()
	{
		return StatusEffectEnchanted > 0;
	}

	/// <summary>
	/// The Pop methods only play the card animation and leave the counter unchanged.
	/// </summary>
	public void PopEnchanted()
	{
		TroopCardPuzzle.PlayEnchantedEffect(true);
	}

	public void RemoveEnchanted()
	{
		StatusEffectEnchanted = 0;
		TroopCardPuzzle.SetEnchanted(false);
	}

	public bool HasEnraged()
	{
		return StatusEffectEnraged > 0;
	}

	public void PopEnraged()
	{
		TroopCardPuzzle.PlayEnragedEffect();
	}

	public void RemoveEnraged()
	{
		StatusEffectEnraged = 0;
		TroopCardPuzzle.SetEnraged(false);
	}

	public bool HasSubmerged()
	{
		return StatusEffectSubmerged > 0;
	}

	public void PopSubmerged()
	{
		TroopCardPuzzle.PlaySubmergedEffect(true);
	}

	public void RemoveSubmerged(bool playEffect = false)
	{
		StatusEffectSubmerged = 0;
		TroopCardPuzzle.SetSubmerged(false);
		if (playEffect)
			PopSubmerged();
	}

	/// <summary>
	/// Dodge animation. It moves the card to an x of -100 for player index 0 and +100 otherwise
	/// over 0.25 s, staggered 0.05 s per delayIndex, then moves it back to its starting position
	/// after 1.75 s plus the stagger. The card is raised to selection depth, and the UI is told
	/// effects are playing for the whole span plus 0.1 s. At the end, depth and position are
	/// restored explicitly.
	/// </summary>
	public void PlaySubmergedAvoidDamageEffect(int playerIndex, int delayIndex = 0)
	{
		if(TroopCardPuzzle.transform.parent != PuzzlePlayer.TroopsGroup.transform)
			TroopCardPuzzle.SetParent(PuzzlePlayer.transform);

		float moveAmount = 100.0f;
		float duration = 0.25f;
		float stagger = 0.05f;

		float delay = 1.75f + delayIndex * stagger;
		Vector3 endPosition = TroopCardPuzzle.transform.localPosition;
        PuzzlePlayer.PuzzleUI.EffectsPlaying(delay + duration + 0.1f);
        SetUIDepth(PuzzlePlayer.PuzzleUI.UIDepthForSelection);
		HelperFunctions.MoveTransform(TroopCardPuzzle.transform, new Vector3(playerIndex == 0 ? -moveAmount : moveAmount, 0), duration, delayIndex * stagger, iTween.EaseType.easeInBack);
		HelperFunctions.MoveToTransform(TroopCardPuzzle.transform, endPosition, duration, delay, iTween.EaseType.easeInBack);
		HelperFunctions.DoActionAfterDelay(
			() =>
			{
                SetUIDepth(PuzzlePlayer.PuzzleUI.UIDepthNormal);
				TroopCardPuzzle.transform.localPosition = endPosition;
			},
			delay + duration);
	}

	public bool HasBlessed()
	{
		return StatusEffectBlessed > 0;
	}

	public void RemoveBlessed()
	{
		StatusEffectBlessed = 0;
		TroopCardPuzzle.SetBlessed(false);
	}

	/// <summary>
	/// With no argument, only the 13 negative effects are checked.
	/// </summary>
	public bool HasStatusEffect()
	{
		return HasStatusEffect(NegativeStatusEffects);
	}
	
	public bool HasPositiveStatusEffect()
	{
		return HasStatusEffect(PositiveStatusEffects);
	}
	
	public bool HasStatusEffect(StatusEffect statusEffect)
	{
		return HasStatusEffect(new StatusEffect[]{statusEffect});
	}

	/// <summary>
	/// Returns true if any listed effect has a counter above 0, and false for an empty list. An
	/// entry at or beyond Count, such as RandomPositive or RandomNegative, means any effect: the
	/// result is then whether any negative or positive effect is active. SpellDisabled is in
	/// neither group.
	/// </summary>
	public bool HasStatusEffect(StatusEffect[] statusEffects)
	{
		if (statusEffects.Length == 0)
		{
			return false;
		}

		for (int i = 0; i < statusEffects.Length; ++i)
		{
			if ((int)statusEffects[i] >= (int)StatusEffect.Count)
			{
				return HasStatusEffect() || HasPositiveStatusEffect();
			}

			if (StatusEffectCounters[(int)statusEffects[i]] > 0)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Dispel removes the five positive effects; otherwise the 13 negative ones are removed.
	/// SpellDisabled is not touched by either path.
	/// </summary>
	public void RemoveStatusEffects(bool isDispel)
	{
		if (isDispel)
		{
			RemovePositiveStatusEffects();
		}
		else
		{
			RemoveStatusEffects();
		}
	}

	public void RemoveStatusEffects()
	{
		RemoveBurning();
		RemovePoison();
		RemoveEntangle();
		RemoveSilence();
		RemoveHuntersMark();
		RemoveDisease();
		RemoveDeathMark();
		RemoveFrozen();
		RemoveWeb();
		RemoveStun();
		RemoveFaerieFire();
		RemoveCursed();
		RemoveBleed();
	}

	public void RemovePositiveStatusEffects()
	{
		RemoveBarrier();
		RemoveEnchanted();
		RemoveEnraged();
		RemoveSubmerged();
		RemoveBlessed();
	}
	
	/// <summary>
	/// Negative effects that can be cleansed per tick: every negative effect except Poison.
	/// </summary>
	public static readonly int[] CleansableNegativeStatusEffects = {(int) StatusEffect.HuntersMark, (int) StatusEffect.Silence, (int) StatusEffect.Entangle, (int) StatusEffect.Burning, (int) StatusEffect.DeathMark, (int)StatusEffect.Disease, (int)StatusEffect.Frozen, (int)StatusEffect.Web, (int)StatusEffect.Stun, (int)StatusEffect.FaerieFire, (int)StatusEffect.Cursed,
		(int)StatusEffect.Bleed
	};
	
	/// <summary>
	/// Empty, so the positive cleanse roll in DoStatusEffects never runs.
	/// </summary>
	public static readonly int[] CleansablePositiveStatusEffects = {};

	/// <summary>
	/// Per-turn tick. Cleanse rolls use the turn counters from before this tick's increment.
	/// Counters above 1 then drop by one, so an effect applied with 2 becomes cleanse-eligible on
	/// the following tick. Cleansing happens before damage, so a cleansed Burning or Bleed deals
	/// nothing that tick. Poison, Burning, Death Mark, Bleed and Enchanted then act in that order,
	/// and the flags in effectsThatApplied report what happened.
	/// </summary>
	public void DoStatusEffects(AppliedEffects effectsThatApplied)
	{

		bool cleanseableStatus = false;
		bool cleanseablePositiveStatus = false;
		bool bCleanse = false;
		bool bCleansePositive = false;


		for (int i = 0; i < CleansableNegativeStatusEffects.Length; ++i)
		{
			// Eligible only when some cleansable effect has a counter of exactly 1.
			cleanseableStatus |= StatusEffectCounters[CleansableNegativeStatusEffects[i]] == 1;
		}

		for (int i = 0; i < CleansablePositiveStatusEffects.Length; ++i)
		{
			cleanseablePositiveStatus |= StatusEffectCounters[CleansablePositiveStatusEffects[i]] == 1;
		}

		if (cleanseableStatus)
		{
			// The chance grows linearly with ticks since the last negative effect was applied,
			// scaled by Features.CursedStatusCleanseModifier while Cursed. For example, a
			// cumulative chance of 0.1 after 3 ticks gives 0.3.
			if (UnityEngine.Random.value < (StatusEffectTurnCounter * (Economy.CleanseChanceCumulative * (HasCursed() ? Features.CursedStatusCleanseModifier : 1.0f))))
				bCleanse = true;
		}

		if (cleanseablePositiveStatus)
		{
			if (UnityEngine.Random.value < (StatusEffectPositiveTurnCounter * Economy.CleanseChanceCumulative))
				bCleansePositive = true;
		}

		StatusEffectTurnCounter++;
		StatusEffectPositiveTurnCounter++;
		for (int i = 0; i < StatusEffectCounters.Length; ++i)
		{
			if (StatusEffectCounters[i] > 1)
				StatusEffectCounters[i]--;
		}

		if (bCleanse)
		{
            RemoveEntangle();
            RemoveSilence();
            RemoveHuntersMark();
            RemoveBurning();
            RemoveFrozen();
            RemoveDeathMark();
            RemoveDisease();
            RemoveWeb();
            RemoveStun();
            RemoveFaerieFire();
            RemoveBleed();
            RemoveCursed();

			effectsThatApplied.Cleanse = true;
			TroopCardPuzzle.PlayCleanseEffect();
		}

		if (bCleansePositive)
		{
			TroopCardPuzzle.PlayCleanseEffect();
		}

		if (HasPoison() && GetHealth() > 0)
		{
			// Poison deals 1 damage on half the ticks, and a Barrier absorbs it instead. It
			// ignores armour, and the damage is credited to the troop that applied the poison.
			if (UnityEngine.Random.value < 0.5f)
			{
				if (HasBarrier())
				{
                    RemoveBarrier(true);
				}
				else
				{
					AdjustHealth(-1, false, false, false, 0, false, StatusEffectTroopCauses[(int)StatusEffect.Poison]);
					UpdateHealthDisplay();
					TroopCardPuzzle.PlayPoisonEffect(true);
					effectsThatApplied.Poison = true;
				}
			}
		}

		if (HasBurning())
		{
			if (HasBarrier())
			{
				RemoveBarrier(true);
			}
			else
			{
				// Burning deals 3 per tick, taken from armour first. For example, with 2 armour,
				// armour drops to 0 and health loses 1.
				int damage = 3;
				if (GetArmor() > 0)
				{
					int armor = Mathf.Min(GetArmor(), damage);
					AdjustArmor(-armor, false, false, false, false, StatusEffectTroopCauses[(int)StatusEffect.Burning]);
					damage -= armor;
				}
				if (damage > 0)
				{
					AdjustHealth(-damage, false, false, false, 0, false, StatusEffectTroopCauses[(int)StatusEffect.Burning]);
				}
				UpdateHealthDisplay();
				TroopCardPuzzle.PlayBurningEffect(true);
				effectsThatApplied.Burning = true;

			}
		}

		if (StatusEffectDeathMark > 0)
		{
			// Once the safety timer reaches 0, each tick has a 10% chance of damage equal to
			// armour plus health plus 1, stripped from armour first and then health. Until then,
			// each tick lowers the timer by one.
			if (StatusEffectDeathMarkTimer == 0)
			{
				int damage = this.GetArmor() + this.GetHealth() + 1;
				int customChance = 10;

				if (UnityEngine.Random.Range(0.0f, 1.0f) < customChance / 100.0f)
				{
					if (GetArmor() > 0)
					{
						int armor = Mathf.Min(GetArmor(), damage);
						AdjustArmor(-armor, false, false, false, false);
						damage -= armor;
					}
					if (damage > 0)
					{
						AdjustHealth(-damage, false, false, false, 0, false, StatusEffectTroopCauses[(int)StatusEffect.DeathMark]);
					}
					UpdateHealthDisplay();
					TroopCardPuzzle.PlayDeathMarkEffect(true);
					effectsThatApplied.DeathMark = true;
				}
			}
			else
			{
				StatusEffectDeathMarkTimer--;
			}
		}

		if (HasBleed() && GetHealth() > 0)
		{
			if (HasBarrier())
            {
                RemoveBarrier(true);
            }
			else
			{
				// Damage comes from the Features.BleedStackDamage table, indexed by the card's
				// current bleed stack count. It reuses the poison visual and the Poison result
				// flag.
				int damage = Features.BleedStackDamage[TroopCardPuzzle.BleedCount];
				AdjustHealth(-damage, false, false, false, 0, false, StatusEffectTroopCauses[(int)StatusEffect.Bleed]);
				UpdateHealthDisplay();
				TroopCardPuzzle.PlayPoisonEffect(true);
				effectsThatApplied.Poison = true;
			}
		}

		if (StatusEffectEnchanted > 0)
		{
			// Enchanted adds 2 mana per tick through AdjustManaTotal, which adds nothing while
			// spells are locked, so the effect only plays when they are not.
			AdjustManaTotal(2);
			if (!HasSilence() && !HasSpellDisable())
			{
				TroopCardPuzzle.PlayEnchantedEffect(true);
				effectsThatApplied.Enchanted = true;
			}
		}
	}

	public bool ShowSpellTutorial()
	{
        GWButton button = TroopCardPuzzle;
	    return GWMenuSuperSystem.Inst.LaunchInteractionTutorialMenu(TutorialMenu.TutorialStep.SpellReady, ref button, EffectsPosition.x,
	                                                                EffectsPosition.y);
	    }

	/// <summary>
	/// The AI cast only happens without Silence or SpellDisabled. Mana is emptied before the player
	/// casts the spell and the UI shows the cast.
	/// </summary>
	public void AICastSpell(AISpellMove spellMove = null)
	{
		if (StatusEffectSilence == 0 && StatusEffectSpellDisabled == 0)
		{
			Mana = 0;
			PuzzlePlayer.CastTroopSpell(this, spellMove);
			PuzzlePlayer.PuzzleUI.ShowAICastSpell(this);
		}
	}

	/// <summary>
	/// Coroutine that slides the card to the y slot for nIndex. During the move, depth is (4 −
	/// nIndex) × 40, so slot 0 draws above slot 3. Afterwards it snaps to the exact position,
	/// recomputes the attack effect anchor from the new position and resets the depth.
	/// </summary>
	public IEnumerator UpdatePosition(int nIndex, float moveDuration = 0.5f)
	{
		TroopCardPuzzle.SetUIDepth((4 - nIndex) * 40);

		if (TroopCardPuzzle.transform.parent != PuzzlePlayer.TroopsGroup.transform)
			TroopCardPuzzle.SetParent(PuzzlePlayer.transform);

		Vector3 endPosition = TroopCardPuzzle.transform.localPosition;
		endPosition.y = nIndex * PuzzleUI.TroopYOffset ;

		yield return HelperFunctions.MoveToTransform(TroopCardPuzzle.transform, endPosition, moveDuration);

		TroopCardPuzzle.transform.localPosition = endPosition;
		TroopCardPuzzle.AttackEffectPosition = PuzzleUI.GetObjectPosition(TroopCardPuzzle.EffectsGroup);
		TroopCardPuzzle.SetUIDepth(0);
	}

	/// <summary>
	/// Returns null when the index is unchanged, compared before clamping. Otherwise it clamps the
	/// index to 0..3, stores it at once so index lookups see the new slot during the move, rebinds
	/// the quick-cast button and starts the slide on the player.
	/// </summary>
	public Coroutine MoveCombatOrder(int nIndex)
	{
		if (TroopIndex == nIndex)
		{
			return null;
		}

		nIndex = Mathf.Clamp(nIndex, 0, 3);
		TroopIndex = nIndex;
		TroopCardPuzzle.InitQuickCastButton(nIndex);

		return PuzzlePlayer.StartCoroutine(UpdatePosition(nIndex, 0.5f));
	}

	/// <summary>
	/// True if a living troop sits in the slot directly in front or directly behind on the same
	/// side.
	/// </summary>
	public bool HasCharmTargets()
	{
		bool bHasTargets = false;

		// Check row in front
		if (TroopIndex > 0)
		{
			PuzzleTroop frontTroop = PuzzlePlayer.GetTroop(TroopIndex - 1);
			if (frontTroop != null && frontTroop.GetHealth() > 0)
			{
				bHasTargets = true;
			}
		}

		// Check row in back
		if (TroopIndex < 3)
		{
			PuzzleTroop backTroop = PuzzlePlayer.GetTroop(TroopIndex + 1);
			if (backTroop != null && backTroop.GetHealth() > 0)
			{
				bHasTargets = true;
			}
		}

		return bHasTargets;
	}

    public ControllerIconMapper.Icons QuickCastButton
    {
        get { return TroopCardPuzzle.QuickCastButton; }
    }

	/// <summary>
	/// Keeps ShowSpell and SpellReady in step, and shows the spell-ready image only when the spell
	/// is ready.
	/// </summary>
	public void ShowCastButton(bool spellReady)
	{
		ShowSpell = spellReady;
		SpellReady = spellReady;
        TroopCardPuzzle.UpdateImage(!SpellReady);
	}

	/// <summary>
	/// Marks the troop dead and plays a death sound: the player's hero sound file with "_Death" for
	/// a hero, or the troop data's death sound otherwise.
	/// </summary>
	public void OnDeath()
	{
		IsDead = true;

		if (IsHero)
		{
			SoundManager.Inst.PlayByPath(PuzzlePlayer.UserData.GetSoundFile() + "_Death");
		}
		else
		{
			SoundManager.Inst.PlayByPath(string.Format("Sounds/Troops/{0}", TroopData.SoundDeath));
		}
	}

	/// <summary>
	/// Anchors the effect on the stat icon chosen by the first matching substring of the name,
	/// tested in the order Armor, Attack, Magic (50 units lower), Health, or at the origin when
	/// none match. If the effect has a nested "ArmorBuff/ArmorBuff" widget and a buff prefab
	/// exists, extra particles are attached to it.
	/// </summary>
	public void PlayEffect(string effectName)
	{
		Vector3 position = Vector3.zero;

		if (effectName.Contains("Armor"))
		{
			position = PuzzleUI.GetObjectPosition(TroopCardPuzzle.ArmorIcon.gameObject);
		}
		else if (effectName.Contains("Attack"))
		{
			position = PuzzleUI.GetObjectPosition(TroopCardPuzzle.AttackIcon.gameObject);
		}
		else if (effectName.Contains("Magic"))
		{
			position = PuzzleUI.GetObjectPosition(TroopCardPuzzle.SpellPowerIcon.gameObject);
			position.y -= 50.0f;
		}
		else if (effectName.Contains("Health"))
		{
			position = PuzzleUI.GetObjectPosition(TroopCardPuzzle.HealthIcon.gameObject);
		}

		SCMLEffect effect = PuzzleUI.CreateEffect(position, PuzzleUI.transform);
		effect.Init("SkillModifier", "PuzzleEffects1", effectName, 1.0f, 1.0f, 95);

		if (PuzzleUI.EffectBuffStatsPrefab != null && effect.transform.childCount > 0)
		{
			Transform buffTransform = effect.transform.Find("ArmorBuff");
			Transform particleTransform = buffTransform != null ? buffTransform.Find("ArmorBuff") : null;
			UIWidget particleWidget = particleTransform != null ? particleTransform.gameObject.GetComponent<UIWidget>() : null;

			if (particleWidget != null)
			{
				ParticleEffect fedex = ParticleEffect.Create(PuzzleUI.EffectBuffStatsPrefab, particleWidget.transform, particleWidget, particleWidget.depth);
				fedex.transform.localPosition = new Vector3(60, 80, 0);
			}
		}
	}

	public void SetStatusEffectTraitImmunity(StatusEffect statusEffect, bool immunity)
	{
		StatusEffectTraitImmunities[(int)statusEffect] = immunity;
	}

	/// <summary>
	/// Trait immunity to an effect is ignored while the troop is Stunned or Cursed.
	/// </summary>
	public bool IsTraitImmunedToStatusEffect(StatusEffect statusEffect)
	{
		return StatusEffectTraitImmunities[(int)statusEffect] && !HasStun() && !HasCursed();
	}

    private bool devourTraitImmuned = false;

	public void SetDevourImmunity(bool immunity)
	{
		devourTraitImmuned = immunity;
	}

	/// <summary>
	/// Blessed always grants immunity and plays its visual as a side effect of the query. The trait
	/// flag counts only while not Stunned or Cursed.
	/// </summary>
	public bool IsImmuneToDevour()
	{
		if (HasBlessed())
			TroopCardPuzzle.PlayBlessedEffect();
		
		return (devourTraitImmuned && !HasStun() && !HasCursed()) || HasBlessed();
	}

    private bool manaBurnTraitImmuned = false;

	public void SetManaBurnImmunity(bool immunity)
	{
		manaBurnTraitImmuned = immunity;
	}

    /// <summary>
    /// Same rule as devour: Blessed always protects and plays its effect, and the trait flag is
    /// cancelled by Stun or Curse.
    /// </summary>
    public bool IsImmuneToManaBurn()
    {
		if (HasBlessed())
			TroopCardPuzzle.PlayBlessedEffect();
					
		return (manaBurnTraitImmuned && !HasStun() && !HasCursed()) || HasBlessed();
	}
   
    private bool ManaDrainTraitImmuned = false;

	public void SetManaDrainImmunity(bool immunity)
	{
		ManaDrainTraitImmuned = immunity;
	}

	/// <summary>
	/// Clears all per-effect, devour and mana-burn immunities, then (unless Cursed) fires the
	/// mana-burn and status-effect trait activations with "manadrain". It answers from the separate
	/// mana-drain flag, which Stun or Curse cancel and Blessed overrides, without playing the
	/// Blessed effect.
	/// </summary>
	public bool IsImmuneToManaDrain()
	{
		MakeTraitImmunedToAll(false);

		if (!HasCursed())
		{
			TraitParams traitParams = new TraitParams { sString = "manadrain" };
			PuzzleUI.ActivateTraits("received_mana_burn", this, traitParams);
			PuzzleUI.ActivateTraits("status_effect_received", this, traitParams);
		}
		
		return (ManaDrainTraitImmuned && !HasStun() && !HasCursed()) || HasBlessed();
	}

    private bool TransformTraitImmuned = false;

	public void SetTransformImmunity(bool immunity)
	{
		TransformTraitImmuned = immunity;
	}

	/// <summary>
	/// Only Stun cancels the trait flag here, not Curse; Blessed still grants immunity.
	/// </summary>
	public bool IsImmuneToTransform()
    {
        return (TransformTraitImmuned && !HasStun()) || HasBlessed();
	}

	private bool LethalDamageTraitImmuned = false;

	public void SetLethalDamageImmunity(bool immunity)
	{
		LethalDamageTraitImmuned = immunity;
	}

	/// <summary>
	/// Only the trait flag, cancelled by Stun; neither Blessed nor Curse affects it.
	/// </summary>
	public bool IsImmuneToLethalDamage()
	{
		return LethalDamageTraitImmuned && !HasStun();
	}


	public void AssignTrait(PuzzleTrait trait)
	{
		PuzzleTraits.Add(trait);
	}

	/// <summary>
	/// Disables every attached trait whose activation differs from the given type. With the default
	/// empty string, only traits with an empty activation stay enabled.
	/// </summary>
	public void DisableAssociatedTraitsExceptFor(string exceptionType = "")
	{
		foreach(PuzzleTrait trait in PuzzleTraits)
		{
			if(trait.Description.Activation != exceptionType)
				trait.Disable();
		}
	}

	/// <summary>
	/// Case-insensitive match against the progress data's troop types. A hero also matches the type
	/// of its current weapon.
	/// </summary>
	public bool ContainsType(string type)
	{
		string[] types = TroopProgress.TroopTypes;
		string lType = type.ToLowerInvariant();

		for (int i = 0; i < types.Length; ++i)
		{
			if (lType == types[i].ToLowerInvariant())
			{
				return true;
			}
		}

		if (IsHero)
		{
			GWHeroDataProgress heroProgress = TroopProgress as GWHeroDataProgress;
			if (heroProgress != null)
			{
				// get the current weapon for this draw
				Weapon weapon = heroProgress.GetWeapon(true);

				if (weapon != null && weapon.Type.ToLowerInvariant() == lType)
				{
					return true;
				}
			}
		}


		return false;
	}

	public bool IsFirstTroop()
	{
		return PuzzlePlayer.GetActiveTroop() == this;
	}

	/// <summary>
	/// Scans from the back of the player's troop list for the first troop not dead and compares
	/// that list position with this troop's index. If all troops are dead the position is -1, so
	/// the result is false.
	/// </summary>
	public bool IsLastTroop()
	{
		int index = PuzzlePlayer.Troops.Count - 1;

		for (; index >= 0; index--)
		{
			if (!PuzzlePlayer.Troops[index].IsDead)
			{
				break;
			}
		}


		return index == TroopIndex;
	}


	// Stealth
	bool m_bTraitSealth = false;

	public void MakeTraitStealth(bool bTraitStealth)
	{
		m_bTraitSealth = bTraitStealth;
	}

	/// <summary>
	/// Stealth from traits is ignored while Stunned.
	/// </summary>
	public bool IsTraitStealth()
	{
		return m_bTraitSealth && !HasStun();
	}

	int m_nTraitEffectsShowing = 0;
	/// <summary>
	/// Drops entries whose effect object has been destroyed, then does nothing if this trait is
	/// already shown. Otherwise each effect still in flight adds 0.75 s, so with two showing, a
	/// delay of 0 becomes 1.5 s. The counter goes up here and down when the coroutine finishes.
	/// </summary>
	public void ShowTraitEffect(string traitName, float delay, bool bAddEffectDelay = true)
	{
		List<string> keysToRemove = new List<string>();
        foreach (var traitEffect in traitEffects)
        {
            if (traitEffect.Value == null)
                keysToRemove.Add(traitEffect.Key);
        }
        foreach(string key in keysToRemove)
        {
            traitEffects.Remove(key);
        }

		if(traitEffects.ContainsKey(traitName))
			return;

   
		if (bAddEffectDelay)
		{
			delay += m_nTraitEffectsShowing * 0.75f;
		}


		m_nTraitEffectsShowing++;
		PuzzleUI.StartCoroutine(DoShowTraitEffect(traitName, delay));
	}

	/// <summary>
	/// Re-checks after the wait because another call may have shown the same trait meanwhile. The
	/// effect's slot in the stagger count is held for 1 s after it appears.
	/// </summary>
	IEnumerator DoShowTraitEffect(string traitName, float delay)
	{
		if (delay > 0.0f)
		{
			yield return new WaitForSeconds(delay);
		}

		if (traitEffects.ContainsKey(traitName))
		{
			m_nTraitEffectsShowing--;
			yield break;
		}

		TraitEffect effect = PuzzleUI.CreateTraitEffect(TroopCardPuzzle.EffectsGroup.transform);
		effect.Init(traitName);
		traitEffects.Add(traitName, effect.gameObject);
		SoundManager.Inst.PlayByPath("Sounds/FX/ActivateTrait");
		yield return new WaitForSeconds(1.0f);
		m_nTraitEffectsShowing--;
	}

	public void ShowStealthEffect(float delay)
	{
		ShowTraitEffect("[TRAIT_STEALTHY]", delay);
	}


    private bool _ShowSpell;

    /// <summary>
    /// Setting it also shows the mana icon only when the troop has a spell and the spell-ready
    /// state is not showing.
    /// </summary>
    public bool ShowSpell
    {
        get { return _ShowSpell; }
        set
        {
            _ShowSpell = value;
            bool showManaIcon = TroopProgress.Spell(null) != null &&
                                !_ShowSpell;
            TroopCardPuzzle.ManaIcon.gameObject.SetActive(showManaIcon);
        }
    }
    /// <summary>
    /// Created fresh by each Init, so statistics cover one battle's use of this troop.
    /// </summary>
    public TroopStatDataBundle TroopStats
    {
        get;
        private set;
    }

    /// <summary>
    /// The first group accumulates during play; the end-of-round, spawn and start-of-battle groups
    /// are snapshots. Every value is seeded to 0 in the bundle's dictionary.
    /// </summary>
    public enum TroopStatType
    {
        DamageTaken = 0,
        SpellDamageDealt,
        SkullDamageDealt,
        GemsCreated,
        GemsTransformed,
        GemsExploded,
        GemsDestroyed,
        AlliesSummoned,
        EnemiesTransformed,
        EnemiesKilled,
        EnemiesDevoured,
        EnemiesDealtLethalDamage,
        SpellCharmCast,
        SpellsCast,
        AlliesStatArmorAdded,
        AlliesStatMagicAdded,
        AlliesStatLifeAdded,
        AlliesStatAttackAdded,
        SurvivalsStatEffectDeathmark,

        // Stats recorded at end of round
        EndOfRoundArmor,
        EndOfRoundHealth,
        EndOfRoundMaxHealth,
        EndOfRoundMagic,
        EndOfRoundAttack,

        // Spawn stats
        SpawnArmor,
        SpawnHealth,
        SpawnMaxHealth,
        SpawnMagic,
        SpawnAttack,

        // Battle starting stats
        StartBattleArmor,
        StartBattleHealth,
        StartBattleMaxHealth,
        StartBattleMagic,
        StartBattleAttack
    }

    public class TroopStatDataBundle
    {
        public GWTroopData TroopData;
        public GWHeroDataProgress HeroDataProgress;
        public Dictionary<TroopStatType, int> StatsRecorded;
        public List<PvPRankMenuBadges.AwardedBadge> AwardedBadges;

        private PvPRankMenuBadges.AwardedBadge FinalAwardedBadge;

        /// <summary>
        /// Seeds every stat type with 0, then records the troop's current stats as the Spawn
        /// values. GetAttack and GetSpellPower give 0 under Entangle or Web, though Init clears
        /// effects before creating the bundle.
        /// </summary>
        public TroopStatDataBundle(GWTroopData data, GWHeroDataProgress heroData, PuzzleTroop pTroop)
        {
            TroopData = data;
            HeroDataProgress = heroData;
            StatsRecorded = new Dictionary<TroopStatType, int>();

            Array statTypes = Enum.GetValues(typeof(TroopStatType));
            foreach (TroopStatType type in statTypes)
            {
                StatsRecorded[type] = 0;
            }

            AddToStat(TroopStatType.SpawnHealth, pTroop.GetHealth());
            AddToStat(TroopStatType.SpawnMaxHealth, pTroop.GetMaxHealth());
            AddToStat(TroopStatType.SpawnMagic, pTroop.GetSpellPower());
            AddToStat(TroopStatType.SpawnArmor, pTroop.GetArmor());
            AddToStat(TroopStatType.SpawnAttack, pTroop.GetAttack());

        }

        /// <summary>
        /// Picks once and caches: a random level-3 badge if any, else a random badge that has
        /// levels, else any badge. Later additions to AwardedBadges do not change a cached pick.
        /// With no badges it returns null and caches nothing.
        /// </summary>
        public PvPRankMenuBadges.AwardedBadge GetAwardedBadge()
        {
            if (FinalAwardedBadge != null)
            {
                return FinalAwardedBadge;
            }

            if (AwardedBadges != null && AwardedBadges.Count > 0)
            {
                var level3Badges = AwardedBadges.FindAll((badge) =>
                {
                    return badge.IsLevel3Badge();
                });

                if (level3Badges == null || level3Badges.Count == 0)
                {
                    level3Badges = AwardedBadges.FindAll((badge) =>
                    {
                        return badge.HasBadgeLevels();
                    });
                }

                if (level3Badges == null || level3Badges.Count == 0)
                {
                    level3Badges = AwardedBadges;
                }

                FinalAwardedBadge = HelperFunctions.GetRandomValue(level3Badges);
            }

            return FinalAwardedBadge;
        }

        /// <summary>
        /// Returns the new total, or -1 for a stat type missing from the dictionary.
        /// </summary>
        public int AddToStat(TroopStatType stat, int amount)
        {
            if (StatsRecorded.ContainsKey(stat))
            {
                StatsRecorded[stat] += amount;
                return StatsRecorded[stat];
            }

            return -1;
        }

        public int GetStatValue(TroopStatType stat)
        {
            if (StatsRecorded.ContainsKey(stat))
            {
                return StatsRecorded[stat];
            }

            return -1;
        }

        public string GetTroopReferenceName()
        {
            if (TroopData != null)
            {
                return TroopData.ReferenceName;
            }

            if (HeroDataProgress != null)
            {
                return "Hero - " + HeroDataProgress.ClassCode;
            }

            return "Hero";
        }

        /// <summary>
        /// Falls back from the troop data's Id to the hero's weapon override value, then to 1.
        /// </summary>
        public int GetTroopId()
        {
            if (TroopData != null)
            {
                return TroopData.Id;
            }

			if (HeroDataProgress != null)
			{
				return HeroDataProgress.WeaponOverride;
			}

            return 1;
        }

        /// <summary>
        /// Passes the live StatsRecorded dictionary together with the id and reference name.
        /// </summary>
        public TroopDataStats GetEndOfGameStats()
        {
            return new TroopDataStats(GetTroopId(), GetTroopReferenceName(), StatsRecorded);
        }
    }
}
