/*
 * Binds one data-driven trait to its owning troop and carries it out when game events fire.
 * SetupPuzzleTrait stores the trait's type string, modifier and two filters, caches the owner's
 * player, and hands the trait to the troop. Callers then pass ActivateTrait a target (a PuzzleUI
 * board, a PuzzlePlayer or a PuzzleTroop) and a TraitParams bag. Unless the trait is disabled or
 * stunned, DoTrait runs at once or after a coroutine wait, and switches on the type string to
 * change stats, damage, mana, status effects, immunities, gems, summons or rewards. It often edits
 * the same TraitParams object and returns it. Private helpers choose troop indices by filter, test
 * mana matches and immunity keywords, and play the trait's effect on a troop.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


/// <summary>
/// Holds one trait's configuration and its links to the owning troop and player. Instances start
/// empty and need SetupPuzzleTrait before any activation, because DoTrait reads m_sType, m_pTroop
/// and m_pPlayer without checks. DoTrait can rewrite m_sType and m_bPvPOnly, so a trait's state can
/// change after its first run.
/// </summary>
public class PuzzleTrait
{
	/// <summary>
	/// Type string that picks the case in DoTrait's switch. Many cases also test substrings of it
	/// ("_life", "attack", "on_mana", "enemy", "limited", "_other_") to decide which stats or
	/// targets apply, so renaming a type changes behaviour as well as matching.
	/// </summary>
	private string m_sType;
	/// <summary>
	/// Not set by SetupPuzzleTrait. DoTrait sets it the first time it sees a "pvp_" prefix, so the
	/// IsPvP test keeps running after the prefix has been cut from m_sType.
	/// </summary>
	private bool m_bPvPOnly;
	/// <summary>
	/// Read in three ways depending on the case. It can be a probability compared with
	/// Random.value, a multiplier whose product is floored or rounded, or a flat amount cast to
	/// int. The int cast truncates toward zero, so 2.9 becomes 2 and -1.5 becomes -1.
	/// </summary>
	private float m_modifier;

	/// <summary>
	/// When non-null, DoTrait acts only if the target passed in is this same object. Both sides are
	/// typed object, so == compares references, not values.
	/// </summary>
	private object m_pMustBeTarget;
	/// <summary>
	/// Filter whose runtime type selects its meaning: a string is a target filter or type name, a
	/// boxed int is a gem color, mana index, kingdom or troop id, and adjust_all_masteries expects
	/// a PuzzlePlayer. Most cases test it with "is" or "as" before use. The direct unboxing casts
	/// in some cases accept only a boxed int.
	/// </summary>
	private object m_mustBeType;

	/// <summary>
	/// Owning troop. It is the default source for stat changes and for the trait effect.
	/// </summary>
	private PuzzleTroop m_pTroop;
	/// <summary>
	/// Owner's player, read from m_pTroop once during setup.
	/// </summary>
	private PuzzlePlayer m_pPlayer;
	
	/// <summary>
	/// Set only by Disable, and nothing in this class clears it. Either this flag or StunDisabled
	/// makes ActivateTrait return value untouched.
	/// </summary>
	private bool m_bDisabled;
    /// <summary>
    /// Toggled by SetStunned, so unlike m_bDisabled it can switch back on.
    /// </summary>
    private bool StunDisabled;

    /// <summary>
    /// Name passed to ShowTraitEffect when the trait's effect plays.
    /// </summary>
    private string m_sName;
    /// <summary>
    /// Seconds to wait before DoTrait runs. Above 0.01 the trait goes through a coroutine. Any
    /// value above zero also makes ShowEffect request a non-repeating effect.
    /// </summary>
    private float m_fDelay;

    /// <summary>
    /// Kept only to be exposed through Description. No trait logic reads it.
    /// </summary>
    private TraitDescription m_pDescription;

    /// <summary>
    /// Filter value that selects every living troop. DoTrait also compares m_mustBeType against it
    /// to pick a flag for AdjustHealth, and looks for it inside "cleanse_all_on_mana" and
    /// "dispel_all_on_mana".
    /// </summary>
    private const string TARGET_FILTER_ALL = "all";

    /// <summary>
    /// Leaves every field at its default. SetupPuzzleTrait must run before ActivateTrait.
    /// </summary>
    public PuzzleTrait()
    { }

    public TraitDescription Description { get { return m_pDescription; } }

    #region initialization

    /// <summary>
    /// Stores the configuration and registers the trait with pTroop. pTroop must be non-null
    /// because its PuzzlePlayer is read right away. AssignTrait is the last call, so the troop
    /// receives the trait only after every field is set. sName defaults to an empty string and
    /// fDelay to zero, which runs the trait immediately.
    /// </summary>
    public void SetupPuzzleTrait(PuzzleTroop pTroop, string sType, TraitDescription desc, float modifier = 0f, object pMustBeTarget = null, object mustBeType = null, string sName = "", float fDelay = 0f)
	{
		m_sType = sType;
		m_modifier = modifier;
		m_pMustBeTarget = pMustBeTarget;
		m_mustBeType = mustBeType;
		
		m_pTroop = pTroop;
        m_sName = sName;
		// m_pTroop is assigned on the line above, so this read already sees the new troop.
		m_pPlayer = m_pTroop.PuzzlePlayer;
        m_fDelay = fDelay;

        m_pDescription = desc;

		pTroop.AssignTrait(this);
    }
    #endregion

	#region trait creation helpers
    
	/// <summary>
	/// Returns indices into pPlayer.Troops. It first gathers the indices of non-null troops whose
	/// health is above zero, then narrows them by sTargetType. Example: troops [dead, alive, null,
	/// alive] give valid [1, 3]. "all" returns [1, 3], "first" [1], "last" [3], "random" one of
	/// them. A null or unrecognised filter matches no case and returns an empty list. When no troop
	/// is alive, every filter, "self" included, returns empty.
	/// </summary>
	public List<int> GetTargetsFromFilter(PuzzlePlayer pPlayer, string sTargetType)
	{
		List<int> targetList = new List<int>();

		List<int> validTroopIndexList = new List<int>();
		
		List<PuzzleTroop> targetTroopList = pPlayer.Troops;
		// Indices refer to positions in the full list, nulls and dead troops included, so they can
		// be passed back to player-level methods that index Troops.
		for(int i = 0; i < targetTroopList.Count; ++i)
		{
			if(targetTroopList[i] != null && targetTroopList[i].GetHealth() > 0)
			{
				validTroopIndexList.Add(i);
			}
		}

		if(validTroopIndexList.Count > 0)
		{
			switch(sTargetType)
			{
				case TARGET_FILTER_ALL:
					// Hands back the working list itself. Callers that add to the result change
					// this same object.
					targetList = validTroopIndexList;
				break;

				case "random":
					// Random.Range with int arguments excludes the upper bound, so the pick is
					// always a valid position in the list.
					targetList.Add(validTroopIndexList[Random.Range(0, validTroopIndexList.Count)]);
				break;

				case "first":
					targetList.Add(validTroopIndexList[0]);
				break;

				case "last":
					targetList.Add(validTroopIndexList[validTroopIndexList.Count-1]);
				break;
			    
				case "self":
					// Returns the owner's index even if the owner is dead, as long as some troop
					// of pPlayer is alive. pPlayer need not be the owner's player.
					targetList.Add(m_pTroop.GetTroopIndex());
				break;
			}
		}

		return targetList;
	}
    #endregion

	/// <summary>
	/// Entry point for every trait event. Returns value unchanged when the trait is disabled or
	/// stunned. Returns DoTrait's result, the same object possibly edited, when it runs at once.
	/// Returns null when the run is delayed, so callers that read the result must accept null.
	/// </summary>
	public TraitParams ActivateTrait(object pTarget, TraitParams value)
	{
		if(!m_bDisabled && !StunDisabled)
		{
            // Delays of 0.01 seconds or less run synchronously. Example: 0.005 runs at once, but
            // ShowEffect still asks for a non-repeating effect because m_fDelay is above zero.
            if (m_fDelay > .01f)
            {
                // The coroutine is hosted on the owner's PuzzleUI component. Whatever DoTrait
                // returns after the wait is dropped.
                m_pTroop.PuzzlePlayer.PuzzleUI.StartCoroutine(OnDoTrait(m_fDelay, pTarget, value));
                return null;
            }
            else
            {
                return DoTrait(pTarget, value);
            }
		}

        return value;
	}

    /// <summary>
    /// Waits, then runs DoTrait with the TraitParams object captured at call time. The disabled and
    /// stun flags are checked only when ActivateTrait is called, not again after the wait. Any
    /// edits to value land after the caller has already moved on.
    /// </summary>
    IEnumerator OnDoTrait(float delay, object pTarget, TraitParams value)
    {
        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }

        DoTrait(pTarget, value);
    }

    /// <summary>
    /// Runs one activation and returns value. The local troop serves as a scratch reference for
    /// most cases, and is passed by ref into CauseStatus and ReflectStatus, which overwrite it.
    /// Each case carries its own gates: turn checks, chance rolls, filters and mana matches.
    /// </summary>
    private TraitParams DoTrait(object pTarget, TraitParams value)
    {
        PuzzleTroop troop = null;

        // special for skill change matches
        if (m_pMustBeTarget is PuzzlePlayer && pTarget is PuzzleTroop)
        {
            // Once a troop stands in for its player, the reference test below can match a trait
            // bound to that player.
            troop = pTarget as PuzzleTroop;
            pTarget = (troop as PuzzleTroop).PuzzlePlayer;
        }

        // Stays true for non-PvP traits, so only PvP traits read IsPvP.
        bool activatedOnPVPFlag = true;
        if (m_bPvPOnly || m_sType.Contains("pvp_"))
        {
            m_bPvPOnly = true;
            // IsPvP is read from the owner's board on every call, so one trait object can fire in
            // one battle and stay silent in another.
            activatedOnPVPFlag = m_pPlayer.PuzzleUI.IsPvP;
            // The case labels below carry no "pvp_" prefix, so it is removed before matching. The
            // removal is stored back into m_sType, and m_bPvPOnly keeps the IsPvP check running
            // after the prefix is gone.
            m_sType = m_sType.Replace("pvp_", string.Empty);
        }

        // When no target is bound, any target passes this test.
        if (m_pMustBeTarget == null || m_pMustBeTarget == pTarget)
        {
            if (activatedOnPVPFlag)
            {
                switch (m_sType)
                {
                    // Scales incoming damage down by the multiplier, floors it, and keeps at least
                    // 1. Damage of 1 or less is left alone. Example: 7 × 0.5 = 3.5 gives 3, and 3
                    // × 0.2 = 0.6 gives 0, which is raised to 1.
                    case "damage_reduction":
                        {
                            int nDamageAmount = value.nDamageAmount;
                            if (nDamageAmount > 1)
                            {
                                nDamageAmount = Mathf.FloorToInt((float)nDamageAmount * m_modifier);
                                if (nDamageAmount < 1)
                                {
                                    nDamageAmount = 1;
                                }
                                value.nDamageAmount = nDamageAmount;

                                ShowEffect();
                            }
                        }
                        break;

                    // m_modifier is the chance: Random.value lies in [0, 1], so 0.25 passes about
                    // a quarter of the time. The case only sets the flag and never clears it.
                    case "true_damage":
                        {
                            if (Random.value < m_modifier)
                            {
                                value.bTrueDamage = true;

                                ShowEffect();
                            }
                        }
                        break;

                    // On a successful roll the target is the enemy's active troop, whatever
                    // pTarget was. The notification is sent before IsImmuneToLethalDamage is read,
                    // so any change it makes to the troop counts in the check. The damage is
                    // written into value, not applied here: 10 × (health + armor), so 12 health
                    // and 5 armor give 170.
                    case "lethal_damage":
                        {
                            if (Random.value < m_modifier)
                            {
                                PuzzlePlayer playerToBeDamaged = m_pPlayer.GetOtherPlayer();
                                troop = playerToBeDamaged.GetActiveTroop();
                               
                                m_pPlayer.PuzzleUI.ActivateTraits("status_effect_received", troop, new TraitParams
                                {
                                    sString = "lethaldamage"
                                });

                                if(!troop.IsImmuneToLethalDamage())
                                {
                                    value.nDamageAmount = 10 * (troop.GetHealth() + troop.GetArmor());

                                    // The stat counts only when the hit troop belongs to a
                                    // different player than the owner.
                                    if (troop != null && troop.GetPlayer() != m_pTroop.GetPlayer())
                                    {
                                        m_pTroop.TroopStats.AddToStat(PuzzleTroop.TroopStatType.EnemiesDealtLethalDamage, 1);
                                    }
                                }

                                ShowEffect();
                            }
                        }
                        break;

                    // Unlike lethal_damage, this applies the loss directly through AdjustHealth
                    // instead of through value. The loss is -4 × (health + armor): 10 health and 2
                    // armor give -48. The effect plays on a successful roll even when the enemy
                    // has no last troop.
                    case "lethal_damage_to_last":
                        {
                            if (Random.value < m_modifier)
                            {
                                PuzzlePlayer playerToBeDamaged = m_pPlayer.GetOtherPlayer();
                                troop = playerToBeDamaged.GetLastTroop();

                                if(troop != null)
                                {
                                    m_pPlayer.PuzzleUI.ActivateTraits("status_effect_received", troop, new TraitParams
                                    {
                                        sString = "lethaldamage"
                                    });

                                    if (!troop.IsImmuneToLethalDamage())
                                    {
                                        troop.AdjustHealth(-4 * (troop.GetHealth() + troop.GetArmor()), false, true, false, 0, false, m_pTroop);
                                    }
                                }

                                ShowEffect();
                            }
                        }
                        break;

                    // value.pPuzzleTroop is the troop that dealt the damage. Its player takes
                    // floor(damage × modifier), which is also added to m_nSpellDamageDone.
                    // Example: 9 × 0.5 = 4.5 gives 4, while 1 × 0.5 floors to 0 and does nothing.
                    case "reflect_damage":
                        {
                            troop = value.pPuzzleTroop;
                            int damage = Mathf.FloorToInt((float)value.nDamageAmount * m_modifier);

                            if (troop != null && !troop.IsDead && damage > 0)
                            {

                                m_pPlayer.m_nSpellDamageDone += damage;

                                // Damage goes through the player-level AdjustHealth with a null
                                // index list, not through the troop itself.
                                troop.PuzzlePlayer.AdjustHealth(-damage, null, false, false, false, 1, true, false , false , false , m_pTroop);

                                ShowEffect();
                            }
                        }
                        break;
                    // Fires only outside the owner's turn and only while the owner is its player's
                    // active troop. Each living enemy troop takes the flat (int)m_modifier. Armor
                    // absorbs first and the rest goes to health: modifier 5 against 3 armor
                    // removes 3 armor and 2 health. m_nSpellDamageDone gets the full 5 either way.
                    case "reflect_damage_aoe":
                        {
                            PuzzlePlayer otherPlayer = m_pPlayer.GetOtherPlayer();
                            if (!otherPlayer.IsDead() 
                                && m_pPlayer.GetIndex() != m_pPlayer.GetBoard().GetPlayerTurn()
                                && m_pPlayer.GetActiveTroop() == m_pTroop)
                            {
                                List<PuzzleTroop> pTroops = otherPlayer.GetTroops();
                                for (int i = 0; i < pTroops.Count; ++i)
                                {
                                    // Reset for each troop because the armor step below lowers it.
                                    int nDamage = (int)m_modifier;
                                    troop = pTroops[i];

                                    if (!troop.IsDead)
                                    {
                                        // A submerged troop takes nothing and only plays its avoid
                                        // effect at its own index.
                                        if(troop.HasSubmerged())
                                        {
                                            troop.PlaySubmergedAvoidDamageEffect(troop.PuzzlePlayer.PlayerIndex, i);
                                        }
                                        else
                                        {
                                            m_pPlayer.m_nSpellDamageDone += nDamage;

                                            bool bSetAbsorbedDamageTrue = false;
                                            if (troop.GetArmor() > 0)
                                            {
                                                int nArmorDamage = Mathf.Min(troop.GetArmor(), nDamage);
                                                // AdjustArmor's result is passed on as a flag to the
                                                // AdjustHealth call below.
                                                bSetAbsorbedDamageTrue = troop.AdjustArmor(-nArmorDamage, true, false, false, false, m_pTroop);
                                                nDamage -= nArmorDamage;
                                            }
                                            if (nDamage > 0)
                                            {
                                                troop.AdjustHealth(-nDamage, false, true, false, 0, bSetAbsorbedDamageTrue, m_pTroop);
                                            }
                                        }
                                    }
                                }

                                ShowEffect();
                            }
                        }
                        break;

                    // Raises outgoing damage when the damaged troop passes the filter. The filter
                    // passes when it is null, when it contains "wounded" and the troop's health
                    // percentage is below 100, or when the troop has that type or a matching
                    // status. The ascension variant adds the owner's ascended levels to the
                    // multiplier. Example: damage 10, modifier 1.5 and 2 ascended levels give 10 ×
                    // 3.5 = 35, while the plain variant gives 15.
                    case "bonus_damage":
                    case "bonus_damage_ascension":
                        {
                            int nDamage = value.nDamageAmount;
                            PuzzleTroop pDamageTroop = value.pPuzzleTroop;
                            // Damage of 1 or less is never scaled.
                            if (nDamage > 1)
                            {
                                troop = pDamageTroop;
                                if (troop != null)
                                {
                                    // Any non-string filter becomes null here, so it counts as no
                                    // filter.
                                    string sDamageType = m_mustBeType as string;

                                    bool bDoDamage = m_sType.Contains("ascension");

                                    if (sDamageType == null || (sDamageType.Contains("wounded") && troop.GetHealthPercentage() < 100) || (troop.ContainsType(sDamageType) || troop.HasStatusEffect(PuzzleTroop.StringContainsToStatusEffectEnum(sDamageType))))
                                    {
                                        nDamage = Mathf.FloorToInt((float)nDamage * (m_modifier + (bDoDamage ? m_pTroop.TroopProgress.AscendedLevels : 0)));
                                        if (nDamage < 1)
                                        {
                                            nDamage = 1;
                                        }
                                        value.nDamageAmount = nDamage;

                                        ShowEffect();
                                    }
                                }
                            }
                        }
                        break;

                    // Only on the owner's own turn and for a hit above 1 damage. All of the hit
                    // troop's mana moves to the owner and the troop is left at zero, unless it has
                    // none or is immune to mana drain.
                    case "steal_mana":
                        {
                            if (m_pPlayer.GetIndex() == m_pPlayer.GetBoard().GetPlayerTurn())
                            {
                                if (value.nDamageAmount > 1)
                                {
                                    troop = value.pPuzzleTroop;
                                    if (troop != null)
                                    {
                                        if (troop.GetMana() > 0 && !troop.IsImmuneToManaDrain())
                                        {
                                            m_pTroop.AdjustManaTotal(troop.GetMana());
                                            troop.SetMana(0);

                                            ShowEffect();
                                        }
                                    }
                                }
                            }
                        }
                        break;

                    // The *_on_mana cases gate on IsValidManaMatch. With no integer mana filter
                    // set, that test always passes.
                    case "add_armor_on_mana":
                        {
                            if (IsValidManaMatch(ref value) && m_pTroop != null)
                            {
                                m_pTroop.AdjustArmor((int)m_modifier, false, false, false, false, m_pTroop);

                                ShowEffect();
                            }
                        }
                        break;

                    case "add_attack_on_mana":
                        {
                            if (IsValidManaMatch(ref value) && m_pTroop != null)
                            {
                                m_pTroop.AdjustAttack((int)m_modifier, false, m_pTroop);

                                ShowEffect();
                            }
                        }
                        break;

                    case "add_attack_armor_life_on_mana":
                        {
                            if (IsValidManaMatch(ref value) && m_pTroop != null)
                            {
                                // A single truncated amount raises attack, armor and health alike.
                                // Health is adjusted without any limit flag set.
                                int nAdjAmount = (int)m_modifier;

                                m_pTroop.AdjustAttack(nAdjAmount, false, m_pTroop);
                                m_pTroop.AdjustArmor(nAdjAmount, false, false, false, false, m_pTroop);
                                m_pTroop.AdjustHealth(nAdjAmount, false, false, false, 0, false, m_pTroop);

                                ShowEffect();
                            }
                        }
                        break;

                    case "add_life_on_mana":
                        {
                            if (IsValidManaMatch(ref value) && m_pTroop != null)
                            {
                                m_pTroop.AdjustHealth((int)m_modifier, false, false, false, 0, false, m_pTroop);

                                ShowEffect();
                            }
                        }
                        break;

                    case "add_magic_on_mana":
                        {
                            if (IsValidManaMatch(ref value) && m_pTroop != null)
                            {
                                m_pTroop.AdjustSpellPower((int)m_modifier, m_pTroop);

                                ShowEffect();
                            }
                        }
                        break;

                    // The bonus comes from the armor of pTarget cast to PuzzleTroop, so this case
                    // needs a troop target. value.pPuzzleTroop only gates it. Example: target
                    // armor 6 × 0.5 gives +3, turning 4 damage into 7. A hit of 0 damage also
                    // qualifies.
                    case "add_armor_on_damage":
                        {
                            if (value.nDamageAmount >= 0)
                            {
                                troop = value.pPuzzleTroop;
                                if (troop != null)
                                {
                                    PuzzleTroop pTargetTroop = pTarget as PuzzleTroop;
                                    int armorBonus = Mathf.FloorToInt(pTargetTroop.GetArmor() * m_modifier);
                                    int damage = value.nDamageAmount + armorBonus;
                                    value.nDamageAmount = damage;

                                    ShowEffect();
                                }
                            }
                        }
                        break;

                    // m_modifier is only the chance here. The gain is always 1 spell power.
                    case "add_magic_chance":
                        {
                            if (m_pTroop != null && !m_pTroop.IsDead && Random.value < m_modifier)
                            {
                                m_pTroop.AdjustSpellPower(1, m_pTroop);

                                ShowEffect();
                            }
                        }
                        break;

                    // Each stat word in the type string adds that stat for every living ally that
                    // passes the filter. "attack_armor_life" therefore changes three stats, and
                    // "_other_" skips the owner. The "_on_4_or_5" names arrive here too and go
                    // through the same substring tests. The effect plays once per troop affected.
                    case "adjust_allies_life":
                    case "adjust_allies_attack":
                    case "adjust_allies_magic":
                    case "adjust_allies_armor":
                    case "adjust_allies_armor_life":
                    case "adjust_allies_attack_armor":
                    case "adjust_allies_attack_life":
                    case "adjust_allies_attack_magic":
                    case "adjust_allies_magic_armor":
                    case "adjust_allies_magic_life":
                    case "adjust_allies_attack_armor_life_on_4_or_5":
                    case "adjust_other_allies_life":
                    case "adjust_other_allies_attack":
                    case "adjust_other_allies_magic" :
                    case "adjust_other_allies_armor":
                    case "adjust_other_allies_attack_armor_life_on_4_or_5":
                        {
                            List<PuzzleTroop> pTroops = m_pPlayer.Troops;
                            for (int i = 0; i < m_pPlayer.Troops.Count; ++i)
                            {
                                troop = pTroops[i];
                                // Both IsDead and Health are tested, so a troop at 0 health that
                                // is not yet marked dead is skipped.
                                if (troop != null && !troop.IsDead && troop.Health > 0)
                                {
                                    if (m_sType.Contains("_other_") && troop == m_pTroop)
                                    {
                                        continue;
                                    }

                                    bool bMeetsType = false;
                                    bMeetsType = TroopMeetsFilterType(troop);

                                    if (bMeetsType)
                                    {
                                        if (m_sType.Contains("_life"))
                                        {
                                            troop.AdjustHealth((int)m_modifier, false, true, true, 0, false, m_pTroop);
                                        }
                                        if (m_sType.Contains("_attack"))
                                        {
                                            troop.AdjustAttack((int)m_modifier, false, m_pTroop); 
                                        }
                                        if (m_sType.Contains("_magic"))
                                        {
                                            troop.AdjustSpellPower((int)m_modifier, m_pTroop);
                                        }
                                        if (m_sType.Contains("_armor"))
                                        {
                                            troop.AdjustArmor((int)m_modifier, true, false, false, false, m_pTroop);
                                        }

                                        ShowEffect();
                                    }
                                }
                            }

                        }
                        break;

                    // Raises mana to floor(mana required × modifier) and never lowers it. Example:
                    // 12 required × 0.5 = 6, so mana 4 becomes 6 and mana 8 stays. The effect
                    // plays even when nothing changed.
                    case "set_mana_percentage":
                        {
                            int nManaSet = Mathf.FloorToInt((float)m_pTroop.GetManaRequired() * m_modifier);
                            if (m_pTroop.GetMana() < nManaSet)
                            {
                                m_pTroop.SetMana(nManaSet);
                            }

                            ShowEffect();
                        }
                        break;

                    // Same raise for each living ally that passes the filter. The effect plays
                    // once if any troop qualified, even when none had its mana raised.
                    case "set_allies_mana_percentage":
                        {
                            bool bDidApplyEffect = false;

                            List<PuzzleTroop> pTroops = m_pPlayer.GetTroops();
                            for (int i = 0; i < m_pPlayer.Troops.Count; ++i)
                            {
                                troop = pTroops[i];
                                if (troop != null && !troop.IsDead && TroopMeetsFilterType(troop))
                                {
                                    int nManaSet = Mathf.FloorToInt((float)troop.GetManaRequired() * m_modifier);

                                    if (troop.GetMana() < nManaSet)
                                    {
                                        troop.SetMana(nManaSet);
                                    }

                                    bDidApplyEffect = true;
                                }
                            }

                            if(bDidApplyEffect)
                            {
                                ShowEffect();
                            }
                        }
                        break;

                    // Raises max health rather than current health, together with armor, attack
                    // and spell power, on the owner only.
                    case "adjust_all_skills":
                        {
                            if (!m_pTroop.IsDead && TroopMeetsFilterType(m_pTroop))
                            {
                                m_pTroop.AdjustArmor((int)m_modifier, true, false, false, false, m_pTroop);
                                m_pTroop.AdjustMaxHealth((int)m_modifier, m_pTroop);
                                m_pTroop.AdjustAttack((int)m_modifier, false, m_pTroop);
                                m_pTroop.AdjustSpellPower((int)m_modifier, m_pTroop);

                                ShowEffect();
                            }
                        }
                        break;

                    // The per-ally adjustments name each ally as their own source, not the owner.
                    case "adjust_all_skills_allies":
                    case "adjust_all_skills_allies_on_mana":
                        {
                            // mana-based attacks require valid mana
                            if(m_sType.Contains("on_mana") && !IsValidManaMatch(ref value))
                            {
                                // This break ends the switch, so a failed mana match skips the
                                // whole case.
                                break;
                            }

                            List<PuzzleTroop> pTroops = m_pPlayer.Troops;
                            for (int i = 0; i < m_pPlayer.Troops.Count; ++i)
                            {
                                troop = pTroops[i];
                                if (troop != null && !troop.IsDead && troop.Health > 0 && !troop.IsDead && TroopMeetsFilterType(troop))
                                {
                                    troop.AdjustArmor((int)m_modifier, true, false, false, false, troop);
                                    troop.AdjustMaxHealth((int)m_modifier, troop);
                                    troop.AdjustAttack((int)m_modifier, false, troop);
                                    troop.AdjustSpellPower((int)m_modifier, troop);

                                    ShowEffect();
                                }
                            }
                        }
                        break;

                    // Random.Range(0, 4) returns 0 to 3, so exactly one of the four stats changes.
                    case "adjust_one_random_skill":
                        {
                            if (!m_pTroop.IsDead && TroopMeetsFilterType(m_pTroop))
                            {
                                int nRand = Random.Range(0, 4);
                                if (nRand == 0)
                                {
                                    m_pTroop.AdjustArmor((int)m_modifier, true, false, false, false, m_pTroop);
                                }
                                if (nRand == 1)
                                {
                                    m_pTroop.AdjustMaxHealth((int)m_modifier, m_pTroop);
                                }
                                if (nRand == 2)
                                {
                                    m_pTroop.AdjustAttack((int)m_modifier, false, m_pTroop);
                                }
                                if (nRand == 3)
                                {
                                    m_pTroop.AdjustSpellPower((int)m_modifier, m_pTroop);
                                }

                                ShowEffect();
                            }
                        }
                        break;

                    // m_mustBeType goes through ToString and int.TryParse, so a boxed int or a
                    // numeric string both work as the color. Positive amounts raise max health,
                    // while negative ones go through AdjustHealth (see the note inside).
                    case "adjust_all_skills_by_color":
                        {
                            bool bShowEffect = false;

                            List<PuzzleTroop> pTroops = m_pPlayer.GetTroops();
                            for(int i = 0; i < pTroops.Count; ++i)
                            {
                                troop = pTroops[i];
                                if(troop != null && !troop.IsDead)
                                {
                                    int color_val = 0;

                                    if(int.TryParse(m_mustBeType.ToString(), out color_val) && troop.NeedsManaOfType((GemColor)color_val))
                                    {
                                        int nVal = (int)m_modifier;

                                        troop.AdjustArmor(nVal, true, false, false, false, m_pTroop);
                                        if(m_modifier < 0)
                                        {
                                            // allow the health to go to zero
                                            troop.AdjustHealth(nVal, false, true, false, 0, false, m_pTroop);
                                        }
                                        else
                                        {
                                            troop.AdjustMaxHealth(nVal, m_pTroop);
                                        }
                                        troop.AdjustAttack(nVal, false, m_pTroop);
                                        troop.AdjustSpellPower(nVal, m_pTroop);

                                        bShowEffect = true;
                                    }
                                }
                            }

                            if(bShowEffect)
                            {
                                ShowEffect();
                            }
                        }
                        break;

                    // Targets the enemy's active troop. One random stat takes (int)m_modifier.
                    // m_nSpellDamageDone changes by the negated amount whichever stat was picked:
                    // -3 adds 3, and +3 subtracts 3.
                    case "adjust_one_random_enemy_skill":
                        {
                            if (!m_pTroop.IsDead)
                            {
                                PuzzlePlayer otherPlayer = m_pPlayer.GetOtherPlayer();
                                troop = otherPlayer.GetActiveTroop();

                                if (troop != null && !troop.IsDead)
                                {
                                    int nRand = Random.Range(0, 4);
                                    if (nRand == 0)
                                    {
                                        troop.AdjustArmor((int)m_modifier, true, false, true, false, m_pTroop);
                                    }
                                    if (nRand == 1)
                                    {
                                        troop.AdjustHealth((int)m_modifier, false, true, false, 0, false, m_pTroop);
                                    }

                                    m_pPlayer.m_nSpellDamageDone += (int)-m_modifier;

                                    if (nRand == 2)
                                    {
                                        troop.AdjustAttack((int)m_modifier, true, m_pTroop);
                                    }
                                    if (nRand == 3)
                                    {
                                        troop.AdjustSpellPower((int)m_modifier, m_pTroop);
                                    }

                                    // Ends the turn when this change left the troop dead and its
                                    // whole player dead.
                                    if (troop.IsDead && otherPlayer.IsDead())
                                    {
                                        m_pPlayer.GetBoard().EndTurn();
                                    }
                                }

                                ShowEffect();
                            }
                        }
                        break;

                    // Finds targets in two ways. When a board or player target comes with a string
                    // filter (see the note below), the enemy's filtered troops are used. Otherwise
                    // the troops are found through value.pPuzzleTroop's player. On a board target
                    // that is outside the owner's turn and not -1, bUsedFilter is still set,
                    // targetPlayer stays null, and nothing happens.
                    case "adjust_enemy_armor":
                    case "adjust_enemy_attack":
                    case "adjust_enemy_magic":
                    case "adjust_enemy_life":
                        {
                            PuzzlePlayer targetPlayer = null;
                            List<int> targetTroopIndicesOnPlayer = null;
                            bool bUsedFilter = false;

                            if (pTarget is PuzzleUI || pTarget is PuzzlePlayer)  // for start of battle traits and end turn traits
                            {
                                if (m_mustBeType is string)
                                {
                                    PuzzleUI puzzleUI = pTarget as PuzzleUI;
                                    // puzzleUI is null when pTarget is a PuzzlePlayer. The ||
                                    // short-circuit stops before GetPlayerTurn is called on it.
                                    if (pTarget is PuzzlePlayer || puzzleUI.GetPlayerTurn() == m_pTroop.GetPlayer().GetIndex() || puzzleUI.GetPlayerTurn() == -1)
                                    {
                                        targetPlayer = m_pPlayer.GetOtherPlayer();
                                        targetTroopIndicesOnPlayer = GetTargetsFromFilter(targetPlayer, m_mustBeType as string);
                                    }

                                    bUsedFilter = true;
                                }
                            }

                            if (!bUsedFilter)
                            {
                                // Regular case of the enemy being the target
                                troop = value.pPuzzleTroop;
                                if (troop != null && !troop.IsDead)
                                {
                                    targetPlayer = troop.PuzzlePlayer;
                                    targetTroopIndicesOnPlayer = GetTargetsFromFilter(targetPlayer, m_mustBeType as string);

                                    // A non-string or unmatched filter yields an empty list, so
                                    // the hit troop alone is targeted.
                                    if(targetTroopIndicesOnPlayer.Count == 0)
                                    {
                                        targetTroopIndicesOnPlayer.Add(troop.GetTroopIndex());
                                    }
                                }
                            }

                            if(targetPlayer != null && targetTroopIndicesOnPlayer != null)
                            {
                                // Example: modifier -5 against targets with 3 and 8 health adds 3
                                // + 5 = 8 to m_nSpellDamageDone before the change. Because of Abs,
                                // a positive modifier is counted the same way.
                                if (m_sType.Contains("_life"))
                                {
                                    for (int i = 0; i < targetTroopIndicesOnPlayer.Count; ++i)
                                    {
                                        // the amount of damage that gets added to the spell damage is limited by the amount of life they had left before
                                        m_pPlayer.m_nSpellDamageDone += Mathf.Min(Mathf.Abs((int)m_modifier), targetPlayer.Troops[targetTroopIndicesOnPlayer[i]].GetHealth());
                                    }
                                    // The third argument is true only when the filter is exactly
                                    // "all".
                                    targetPlayer.AdjustHealth((int)m_modifier, targetTroopIndicesOnPlayer, ((m_mustBeType as string) == TARGET_FILTER_ALL), false, false, 1, true, true, false, false, m_pTroop);
                                }
                                if (m_sType.Contains("_attack"))
                                {
                                    targetPlayer.AdjustAttack((int)m_modifier, targetTroopIndicesOnPlayer, false, m_pTroop);
                                }
                                if (m_sType.Contains("_magic"))
                                {
                                    targetPlayer.AdjustSpellPower((int)m_modifier, targetTroopIndicesOnPlayer, m_pTroop);
                                }
                                if (m_sType.Contains("_armor"))
                                {
                                    targetPlayer.AdjustArmor((int)m_modifier, targetTroopIndicesOnPlayer, false, m_pTroop);
                                }

                                ShowEffect();
                            }
                        }
                        break;

                    // Changes the owner's own stats, in the order attack, armor, life, magic.
                    // Armor runs before life so that AdjustArmor's result can be passed to
                    // AdjustHealth. The "limited" variants pass limit flags. They also suppress
                    // the effect when a positive change meets a stat already at its base or max;
                    // the change call is still made.
                    case "adjust_attack":
                    case "adjust_life":
                    case "adjust_life_limited":
                    case "adjust_armor":
                    case "adjust_armor_limited":
                    case "adjust_magic":
                    case "adjust_attack_magic":
                    case "adjust_attack_armor_life":
                        {
                            bool bIsValidTarget = TroopMeetsFilterType(m_pTroop);
                            if (bIsValidTarget && !m_pTroop.IsDead)
                            {
                                int nVal = (int)m_modifier;
                                bool bNewStunned = false;
                                bool bVal = true;

                                if (m_sType.Contains("attack"))
                                {
                                    m_pTroop.AdjustAttack(nVal, false, m_pTroop);
                                }
                                if (m_sType.Contains("armor"))
                                {
                                    if(m_sType.Contains("limited"))
                                    {
                                        // Example: armor 5 with base 5 and nVal 2 marks the effect
                                        // as suppressed.
                                        if(m_pTroop.Armor >= m_pTroop.ArmorBase && nVal > 0)
                                        {
                                            bVal = false;
                                        }
                                        bNewStunned = m_pTroop.AdjustArmor(nVal, true, true, false, false, m_pTroop);
                                    }
                                    else
                                    {
                                        bNewStunned = m_pTroop.AdjustArmor(nVal, false, false, false, false, m_pTroop);
                                    }
                                }
                                if (m_sType.Contains("life"))
                                {
                                    if(m_sType.Contains("limited"))
                                    {
                                        if(m_pTroop.Health >= m_pTroop.HealthMax && nVal > 0)
                                        {
                                            bVal = false;
                                        }
                                        m_pTroop.AdjustHealth(nVal, true, true, false , 0 , bNewStunned, m_pTroop);
                                    }
                                    else
                                    {
                                        m_pTroop.AdjustHealth(nVal, false, false, false, 0, bNewStunned, m_pTroop);
                                    }
                                }
                                if (m_sType.Contains("magic"))
                                {
                                    m_pTroop.AdjustSpellPower(nVal, m_pTroop);
                                }

                                if (bVal)
                                {
                                    ShowEffect();
                                }
                            }
                        }
                        break;

                    // Two paths. A board target with a string filter adjusts the owner's filtered
                    // troops, but only on the owner's turn or when the board turn is -1. Any other
                    // target adjusts only the owner, on its own player's turn. The match size is
                    // not examined in this case.
                    case "adjust_attack_on_4_or_5":
                    case "adjust_armor_on_4_or_5":
                    case "adjust_life_on_4_or_5":
                    case "adjust_magic_on_4_or_5":
                    case "adjust_attack_magic_on_4_or_5":
                    case "adjust_attack_armor_life_on_4_or_5":
                        {
                            int nAdjAmount = (int)m_modifier;

                            if (pTarget is PuzzleUI && m_mustBeType is string)
                            {
                                PuzzleUI puzzleUI = pTarget as PuzzleUI;
                                if (puzzleUI.GetPlayerTurn() == m_pTroop.GetPlayer().GetIndex() || puzzleUI.GetPlayerTurn() == -1)
                                {
                                    List<int> targetTroopIndices = GetTargetsFromFilter(m_pPlayer, m_mustBeType as string);

                                    if (m_sType.Contains("attack"))
                                    {
                                        m_pPlayer.AdjustAttack(nAdjAmount, targetTroopIndices, false, m_pTroop);
                                    }
                                    if (m_sType.Contains("armor"))
                                    {
                                        m_pPlayer.AdjustArmor(nAdjAmount, targetTroopIndices, false, m_pTroop);
                                    }
                                    if (m_sType.Contains("life"))
                                    {
                                        // Health for the filtered allies gets the "all" flag only
                                        // when the filter is exactly "all".
                                        m_pPlayer.AdjustHealth(nAdjAmount, targetTroopIndices, ((string)m_mustBeType == TARGET_FILTER_ALL) , false, false, 1, false, true, false, false, m_pTroop);
                                    }
                                    if (m_sType.Contains("magic"))
                                    {
                                        m_pPlayer.AdjustSpellPower(nAdjAmount, targetTroopIndices, m_pTroop);
                                    }


                                    ShowEffect();
                                }
                            }
                            else if (m_pTroop != null && !m_pTroop.IsDead && m_pPlayer.GetBoard().GetPlayerTurn() == m_pPlayer.GetIndex())
                            {
                                bool bNewStunned = false;

                                if (m_sType.Contains("attack"))
                                {
                                    m_pTroop.AdjustAttack(nAdjAmount, false, m_pTroop);
                                }
                                if (m_sType.Contains("armor"))
                                {
                                    bNewStunned = m_pTroop.AdjustArmor(nAdjAmount, false, false, false, false, m_pTroop);
                                }
                                if (m_sType.Contains("life"))
                                {
                                    m_pTroop.AdjustHealth(nAdjAmount, false, false, false, 0, bNewStunned, m_pTroop);
                                }
                                if (m_sType.Contains("magic"))
                                {
                                    m_pTroop.AdjustSpellPower(nAdjAmount, m_pTroop);
                                }

                                ShowEffect();
                            }
                        }
                        break;

                    // Counts living allies that pass the filter, the owner included. The bonus is
                    // floor(count × modifier). Example: 3 allies × 0.5 = 1.5 gives 1, while 1 ally
                    // × 0.5 gives 0 and nothing happens. The allstats variant changes all four
                    // stats.
                    case "adjust_life_per_ally":
                    case "adjust_attack_per_ally":
                    case "adjust_magic_per_ally":
                    case "adjust_armor_per_ally":
                    case "adjust_allstats_per_ally":
                    case "adjust_attack_armor_life_per_ally":
                        {
                            int nAllyCount = 0;
                            List<PuzzleTroop> pTroops = m_pPlayer.Troops;
                            for (int i = 0; i < m_pPlayer.Troops.Count; ++i)
                            {
                                troop = pTroops[i];
                                if (troop != null && !troop.IsDead && TroopMeetsFilterType(troop))
                                {
                                    nAllyCount++;
                                }
                            }

                            int nBonus = Mathf.FloorToInt(((float)nAllyCount) * m_modifier);
                            if (nBonus > 0)
                            {
                                if (nBonus < 1)
                                {
                                    nBonus = 1;
                                }

                                bool bIsAllStats = m_sType == "adjust_allstats_per_ally";

                                bool bNewStunned = false;
                                if (bIsAllStats || m_sType.Contains("armor"))
                                {
                                    m_pTroop.AdjustArmor(nBonus, true, false, false, false, m_pTroop);
                                }
                                if (bIsAllStats || m_sType.Contains("life"))
                                {
                                    m_pTroop.AdjustHealth(nBonus, false, true, true, 0, bNewStunned, m_pTroop);
                                }
                                if (bIsAllStats || m_sType.Contains("attack"))
                                {
                                    m_pTroop.AdjustAttack(nBonus, false, m_pTroop);
                                }
                                if (bIsAllStats || m_sType.Contains("magic"))
                                {
                                    m_pTroop.AdjustSpellPower(nBonus, m_pTroop);
                                }

                                ShowEffect();
                            }
                        }
                        break;

                    // The owner must currently sit in the first or last position named by the
                    // type. "stats" in the name changes all four stats.
                    case "adjust_life_if_first_position":
                    case "adjust_attack_if_first_position":
                    case "adjust_magic_if_first_position":
                    case "adjust_armor_if_first_position":
                    case "adjust_stats_if_first_position":
                    case "adjust_life_if_last_position":
                    case "adjust_attack_if_last_position":
                    case "adjust_magic_if_last_position":
                    case "adjust_armor_if_last_position":
                    case "adjust_stats_if_last_position":
                        {
                            if((m_sType.Contains("first") && m_pTroop.IsFirstTroop()) || (m_sType.Contains("last") && m_pTroop.IsLastTroop()))
                            {
                                bool addToAll = m_sType.Contains("stats");
                                if (addToAll || m_sType.Contains("attack"))
                                {
                                    m_pTroop.AdjustAttack((int)m_modifier, false, m_pTroop);
                                }
                                if (addToAll || m_sType.Contains("life"))
                                {
                                    m_pTroop.AdjustHealth((int)m_modifier, false, true, true, 0, false, m_pTroop);
                                }
                                if (addToAll || m_sType.Contains("armor"))
                                {
                                    m_pTroop.AdjustArmor((int)m_modifier, true, false, false, false, m_pTroop);
                                }
                                if (addToAll || m_sType.Contains("magic"))
                                {
                                    m_pTroop.AdjustSpellPower((int)m_modifier, m_pTroop);
                                }

                                ShowEffect();
                            }
                        }
                        break;

                    // Picks one stat once and applies it to every living troop on one side. A
                    // positive modifier targets the owner's side; zero or negative targets the
                    // enemy's. A board target gates this on the owner's turn or a turn of -1,
                    // while other targets always pass.
                    case "adjust_random_stats":
                        {
                            bool bSuccess = true;

                            if (pTarget is PuzzleUI)
                            {
                                PuzzleUI puzzleUI = pTarget as PuzzleUI;
                                bSuccess = false;
                                if (puzzleUI.GetPlayerTurn() == m_pTroop.GetPlayer().GetIndex() || puzzleUI.GetPlayerTurn() == -1)
                                {
                                    bSuccess = true;
                                }
                            }

                            if (bSuccess)
                            {
                                int stat = Random.Range(0, 4);

                                PuzzlePlayer playerTarted = m_modifier > 0 ? m_pPlayer : m_pPlayer.GetOtherPlayer();
                                List<PuzzleTroop> troop_list = playerTarted.GetTroops();
                                for (int i = 0; i < troop_list.Count; ++i)
                                {
                                    troop = troop_list[i];
                                    if (troop != null && !troop.IsDead)
                                    {
                                        if (stat == 0)
                                        {
                                            troop.AdjustHealth((int)m_modifier, false, true, false, 0, false, m_pTroop);
                                        }
                                        else if (stat == 1)
                                        {
                                            troop.AdjustAttack((int)m_modifier, true, m_pTroop);
                                        }
                                        else if (stat == 2)
                                        {
                                            troop.AdjustSpellPower((int)m_modifier, m_pTroop);
                                        }
                                        else if (stat == 3)
                                        {
                                            troop.AdjustArmor((int)m_modifier, true, false, true, false, m_pTroop);
                                        }
                                    }
                                }

                                ShowEffect();
                            }
                        }
                        break;

                    // m_mustBeType must hold the PuzzlePlayer whose masteries are scaled.
                    // Mathf.RoundToInt sends halves to the even integer, so 5 × 1.5 = 7.5 gives 8
                    // and 3 × 1.5 = 4.5 gives 4. The scaled array is written back through
                    // SetGemMasteries.
                    case "adjust_all_masteries":
                        {
                            PuzzlePlayer targetPlayer = m_mustBeType as PuzzlePlayer;
                            int[] gemMasteries = targetPlayer.GetGemMasteries();
                            for (int i = 0; i < gemMasteries.Length; ++i)
                            {
                                gemMasteries[i] = Mathf.RoundToInt(gemMasteries[i] * m_modifier);
                            }
                            targetPlayer.SetGemMasteries(gemMasteries);
                            
                            ShowEffect();
                        }
                        break;

                    // Needs a non-empty value.sString. The devour and manaburn checks run first;
                    // when either matches, it sets its own immunity and the all-negative immunity
                    // is skipped. Otherwise the statuses named in sString are scanned. The first
                    // negative one other than Cursed makes the owner immune to all negatives, and
                    // the scan stops there.
                    case "immune_all":
                        {
                            bool bMadeImmuneToAll = false;
                            if (value != null && !string.IsNullOrEmpty(value.sString) &&
                                !CheckDevourImmunity(ref value) && !CheckManaBurnImmunity(ref value))
                            {
                                PuzzleTroop.StatusEffect[] statusEffects = PuzzleTroop.StringContainsToStatusEffectEnum(value.sString);
                                for (int i = 0; i < statusEffects.Length && !bMadeImmuneToAll; ++i)
                                {
                                    if (statusEffects[i] != PuzzleTroop.StatusEffect.Cursed) // cannot be made immune to curse
                                    {
                                        bMadeImmuneToAll = PuzzleTroop.IsNegativeStatusEffect(statusEffects[i]);
                                    }
                                }
                            }

                            if (bMadeImmuneToAll)
                            {
                                m_pTroop.MakeTraitImmunedToAllNegative(true);
                                ShowEffect();
                            }
                        }
                        break;
                        
                    // The || chain stops at the first keyword that matches, so one call grants at
                    // most one of lethal damage, transform, mana drain or devour immunity, in that
                    // order. Only when none match are the negative statuses checked. That check is
                    // told not to play the effect, so the effect plays once, below.
                    case "immune_spec_epic":
                        {
                            bool bTraitApplied = CheckLethalDamageImmunity(ref value) || CheckTransformImmunity(ref value) ||
                                CheckManaDrainImmunity(ref value) || CheckDevourImmunity(ref value);

                            if(!bTraitApplied)
                            {
                                bTraitApplied = CheckAndMakeImmuneToStatus(PuzzleTroop.NegativeStatusEffects, false, ref value);
                            }

                            if(bTraitApplied)
                            {
                                ShowEffect();
                            }
                        }
                        break;

                    case "immune_manaburn":
                        {
                            if (CheckManaBurnImmunity(ref value) || CheckManaDrainImmunity(ref value))
                            {
                                ShowEffect();
                            }
                        }
                        break;

                    case "immune_devour":
                        {
                            if (CheckDevourImmunity(ref value))
                            {
                                ShowEffect();
                            }
                        }
                        break;

                    case "immune_burning":
                        {
                            // The helper plays the effect itself, which is why its result is
                            // ignored.
                            CheckAndMakeImmuneToStatus(new PuzzleTroop.StatusEffect[] { PuzzleTroop.StatusEffect.Burning, PuzzleTroop.StatusEffect.FaerieFire }, true, ref value);
                        }
                        break;

                    // Devour is checked first. Only when it does not match are the four listed
                    // statuses checked, with the effect played once, here.
                    case "immune_spec_dwarf":
                        {
                            bool bTraitApplied = CheckDevourImmunity(ref value);

                            if(!bTraitApplied)
                            {
                                PuzzleTroop.StatusEffect[] statusEffects = new PuzzleTroop.StatusEffect[] { PuzzleTroop.StatusEffect.Stun, PuzzleTroop.StatusEffect.Disease, PuzzleTroop.StatusEffect.DeathMark, PuzzleTroop.StatusEffect.Poison };
                                bTraitApplied = CheckAndMakeImmuneToStatus(statusEffects, false, ref value);
                            }

                            if(bTraitApplied)
                            {
                                ShowEffect();
                            }
                        }
                        break;

                    case "immune_spec_undying":
                        {
                            PuzzleTroop.StatusEffect[] statusEffects = new PuzzleTroop.StatusEffect[] { PuzzleTroop.StatusEffect.Disease, PuzzleTroop.StatusEffect.DeathMark, PuzzleTroop.StatusEffect.Poison };
                            // The helper plays the effect when any of the three statuses matches.
                            CheckAndMakeImmuneToStatus(statusEffects, true, ref value);
                        }
                        break;

                    // The high, dark, wood and sky cases share one shape. A mana drain match (sky
                    // also accepts manaburn) plays the effect here. Otherwise the helper checks
                    // the listed statuses and plays the effect itself.
                    case "immune_spec_high":
                        {
                            if(CheckManaDrainImmunity(ref value))
                            {
                                ShowEffect();
                            }
                            else
                            {
                                PuzzleTroop.StatusEffect[] statusEffects = new PuzzleTroop.StatusEffect[] { PuzzleTroop.StatusEffect.Silence, PuzzleTroop.StatusEffect.FaerieFire, PuzzleTroop.StatusEffect.DeathMark };
                                CheckAndMakeImmuneToStatus(statusEffects, true, ref value);
                            }
                        }
                        break;

                    case "immune_spec_dark":
                        {
                            if(CheckManaDrainImmunity(ref value))
                            {
                                ShowEffect();
                            }
                            else
                            {
                                PuzzleTroop.StatusEffect[] statusEffects = new PuzzleTroop.StatusEffect[] { PuzzleTroop.StatusEffect.Silence, PuzzleTroop.StatusEffect.FaerieFire, PuzzleTroop.StatusEffect.Web };
                                CheckAndMakeImmuneToStatus(statusEffects, true, ref value);
                            }
                        }
                        break;

                    case "immune_spec_wood":
                        {
                            if(CheckManaDrainImmunity(ref value))
                            {
                                ShowEffect();
                            }
                            else
                            {
                                PuzzleTroop.StatusEffect[] statusEffects = new PuzzleTroop.StatusEffect[] { PuzzleTroop.StatusEffect.Silence, PuzzleTroop.StatusEffect.FaerieFire, PuzzleTroop.StatusEffect.Entangle };
                                CheckAndMakeImmuneToStatus(statusEffects, true, ref value);
                            }
                        }
                        break;

                    case "immune_spec_sky":
                        {
                            if(CheckManaDrainImmunity(ref value) || CheckManaBurnImmunity(ref value))
                            {
                                ShowEffect();
                            }
                            else
                            {
                                PuzzleTroop.StatusEffect[] statusEffects = new PuzzleTroop.StatusEffect[] { PuzzleTroop.StatusEffect.Silence, PuzzleTroop.StatusEffect.FaerieFire };
                                CheckAndMakeImmuneToStatus(statusEffects, true, ref value);
                            }
                        }
                        break;

                    case "immune_transform":
                        {
                            if(CheckTransformImmunity(ref value))
                            {
                                ShowEffect();
                            }
                        }
                        break;

                    // Two separate Random.value draws are made: one for the chance and one to pick
                    // the effect. Example: with 6 negative effects, a pick draw of 0.5 gives index
                    // 3.
                    case "cause_random_status_effect":
                    case "cause_random_status_effect_on_mana":
                        {
                            if (Random.value <= m_modifier)
                            {
                                // Random.value can be exactly 1, so the index is capped at the
                                // last entry. The chance test above uses <= so a modifier of 1
                                // always fires.
                                int nRand = Mathf.Min(Mathf.FloorToInt(Random.value * PuzzleTroop.NegativeStatusEffects.Length), PuzzleTroop.NegativeStatusEffects.Length - 1);

                                // The on_mana variants target through CauseStatusOnMana. The
                                // others pass troop and pTarget by ref to CauseStatus, which may
                                // overwrite troop.
                                if (m_sType.Contains("on_mana"))
                                {
                                    CauseStatusOnMana(PuzzleTroop.NegativeStatusEffects[nRand], ref value);
                                }
                                else
                                {
                                    CauseStatus(PuzzleTroop.NegativeStatusEffects[nRand], ref troop, ref pTarget, ref value);
                                }
                            }
                        }
                        break;

                    case "cause_random_positive_status_effect":
                    case "cause_random_positive_status_effect_on_mana":
                        {
                            if (Random.value <= m_modifier)
                            {
                                int nRand = Mathf.Min(Mathf.FloorToInt(Random.value * PuzzleTroop.PositiveStatusEffects.Length), PuzzleTroop.PositiveStatusEffects.Length - 1);

                                if (m_sType.Contains("on_mana"))
                                {
                                    CauseStatusOnMana(PuzzleTroop.PositiveStatusEffects[nRand], ref value);
                                }
                                else
                                {
                                    CauseStatus(PuzzleTroop.PositiveStatusEffects[nRand], ref troop, ref pTarget, ref value);
                                }
                            }
                        }
                        break;

                    // m_mustBeType must hold a boxed int mana index, since the unboxing cast
                    // accepts nothing else. The trait acts only if that mana was collected and it
                    // is the owner's turn by value.nPlayerTurn. The "all" variants clear the whole
                    // side: dispel removes the enemy's positive effects, cleanse calls
                    // RemoveStatusEffects on the owner's player.
                    case "cleanse_on_mana":
                    case "cleanse_all_on_mana":
                    case "dispel_on_mana":
                    case "dispel_all_on_mana":
                        {
                            bool bIsDispelOpposite = m_sType.Contains("dispel");
                            int nManaType = (int)m_mustBeType;
                            if (value.nManaCollected[nManaType] > 0 && m_pPlayer.GetIndex() == value.nPlayerTurn)
                            {
                                bool bDoPlayEffect = false;
                                if (m_sType.Contains(TARGET_FILTER_ALL) && m_sType.Contains("_on_mana"))
                                {
                                    if (bIsDispelOpposite)
                                    {
                                        m_pPlayer.GetOtherPlayer().RemovePositiveStatusEffects(null);
                                    }
                                    else
                                    {
                                        m_pPlayer.RemoveStatusEffects(null);
                                    }

                                    bDoPlayEffect = true;
                                }
                                else if (m_pTroop != null)
                                {
                                    if (bIsDispelOpposite)
                                    {
                                        // The single dispel hits the troop in value. Without one,
                                        // it picks a random living enemy.
                                        if (value.pPuzzleTroop != null)
                                        {
                                            value.pPuzzleTroop.RemovePositiveStatusEffects();
                                        }
                                        else
                                        {
                                            m_pPlayer.GetOtherPlayer().RemovePositiveStatusEffects(GetTargetsFromFilter(m_pPlayer.GetOtherPlayer(), "random"));
                                        }
                                    }
                                    else
                                    {
                                        m_pTroop.RemoveStatusEffects();
                                    }

                                    bDoPlayEffect = true;
                                }

                                if (bDoPlayEffect)
                                {
                                    ShowEffect();
                                }
                            }
                        }
                        break;

                    // Three paths. A board target with a string filter acts only on the owner's
                    // turn or a turn of -1. A player target with a string filter acts at any time,
                    // starting from that player. Any other target acts on the owner alone, on its
                    // turn. Dispel switches to the opposing player and removes positive effects;
                    // cleanse stays on the chosen side.
                    case "cleanse":
                    case "dispel":
                        {
                            bool bIsDispelOpposite = m_sType.Contains("dispel");

                            if (pTarget is PuzzleUI && m_mustBeType is string)
                            { 
                                PuzzleUI puzzleUI = pTarget as PuzzleUI;
                                if (puzzleUI.GetPlayerTurn() == m_pTroop.GetPlayer().GetIndex() || puzzleUI.GetPlayerTurn() == -1)
                                {                                    
                                    PuzzlePlayer targetPlayer = bIsDispelOpposite ? m_pPlayer.GetOtherPlayer() : m_pPlayer;
                                    List<int> targetTroopIndices = GetTargetsFromFilter(targetPlayer, m_mustBeType as string);

                                    if (bIsDispelOpposite)
                                    {
                                        targetPlayer.RemovePositiveStatusEffects(targetTroopIndices);
                                    }
                                    else
                                    {
                                       targetPlayer.RemoveStatusEffects(targetTroopIndices);
                                    }

                                    ShowEffect();
                                }
                            }
                            else if (pTarget is PuzzlePlayer && m_mustBeType is string)
                            {
                                PuzzlePlayer targetPlayer = pTarget as PuzzlePlayer;
                                if (bIsDispelOpposite)
                                {
                                    targetPlayer = targetPlayer.GetOtherPlayer();
                                }

                                List<int> targetTroopIndices = GetTargetsFromFilter(targetPlayer, m_mustBeType as string);

                                if (bIsDispelOpposite)
                                {
                                    targetPlayer.RemovePositiveStatusEffects(targetTroopIndices);
                                }
                                else
                                {
                                   targetPlayer.RemoveStatusEffects(targetTroopIndices);
                                }
                                ShowEffect();
                            }
                            else if (m_pTroop != null && m_pTroop.GetHealth() > 0 && !m_pTroop.IsDead && m_pPlayer.GetBoard().GetPlayerTurn() == m_pPlayer.GetIndex())
                            {
                                // The owner-only path passes the dispel flag to the troop rather
                                // than picking a removal method here.
                                m_pTroop.RemoveStatusEffects(bIsDispelOpposite);

                                ShowEffect();
                            }
                        }
                        break;

                    // Builds a GRID_SIZE × GRID_SIZE mask, indexed [Y][X], from the gems in
                    // value.pGems. When m_mustBeType is an int, only gems of that color are
                    // marked. Nothing explodes unless at least one cell is marked. The player
                    // index passed is -1, unlike explode_gems.
                    case "explode_match_gems":
                        {
                            PuzzleUI puzzleUI = pTarget as PuzzleUI;
                            PuzzlePlayer puzzlePlayer = pTarget as PuzzlePlayer;
                            if ( (puzzleUI != null && ( puzzleUI.GetPlayerTurn() == m_pTroop.PuzzlePlayer.GetIndex() || puzzleUI.GetPlayerTurn() == -1)) || (puzzlePlayer != null))
                            {
                                List<PuzzleGem> pGemList = value.pGems;
                                bool[][] bGemArray = new bool[PuzzleUI.GRID_SIZE][];
                                // GemColor.None means no color filter in the loop below.
                                GemColor nMatchelseColor = (m_mustBeType is int) ? (GemColor)m_mustBeType : GemColor.None;
                                bool bSetArray = false;
                                for(int i = 0; i < PuzzleUI.GRID_SIZE; ++i)
                                {
                                    bGemArray[i] = new bool[PuzzleUI.GRID_SIZE];
                                }

                                for(int i = 0; i < pGemList.Count; ++i)
                                {
                                    PuzzleGem tPuzzleGem = pGemList[i];
                                    if (nMatchelseColor != GemColor.None && tPuzzleGem.GemColor != nMatchelseColor)
                                    {
                                        continue;
                                    }

                                    Point tPoint = tPuzzleGem.GetGrid();
                                    bGemArray[tPoint.Y][tPoint.X] = true;
                                    bSetArray = true;
                                }
                                
                                if(bSetArray)
                                {
                                    if((m_mustBeType is int))
                                    {
                                        m_pPlayer.PuzzleUI.ExplodeGemsOfType((int)m_modifier, bGemArray, (GemColor)m_mustBeType, GemColor.None, true, true, -1, m_pTroop);
                                    }
                                    else
                                    {
                                        m_pPlayer.PuzzleUI.ExplodeGemsOfType((int)m_modifier, bGemArray, GemColor.None, GemColor.None, true, true, -1, m_pTroop);
                                    }

                                    ShowEffect();
                                }
                            }
                        }
                        break;

                    // The mask marks every cell, so the whole board is the candidate area. With an
                    // int color and no on_mana, the explosion needs at least one gem of that
                    // color, and the effect plays only then. In the on_mana variants that int is
                    // the mana index checked by IsValidManaMatch, so the explosion uses no color
                    // filter.
                    case "explode_gems":
                    case "explode_gems_on_mana":
                        {
                            bool bIsValidForTrait = (!m_sType.Contains("on_mana") || IsValidManaMatch(ref value));

                            PuzzleUI puzzleUI = pTarget as PuzzleUI;
                            PuzzlePlayer puzzlePlayer = pTarget as PuzzlePlayer;
                            PuzzleTroop troopPlayer = pTarget as PuzzleTroop;

                            if (bIsValidForTrait) 
                            {            
                                // Turn gate: a board target needs the owner's turn or -1, a player
                                // target always passes, and a troop target needs its own player to
                                // hold the turn.
                                if ( (puzzleUI != null && (puzzleUI.GetPlayerTurn() == m_pTroop.PuzzlePlayer.GetIndex() || puzzleUI.GetPlayerTurn() == -1)) 
                                || (puzzlePlayer != null || (troopPlayer != null && troopPlayer.PuzzlePlayer.GetIndex() == m_pPlayer.GetBoard().GetPlayerTurn())) )
                                {
                                    bool[][] bGemArray = new bool[PuzzleUI.GRID_SIZE][];
                                    for(int i = 0; i < PuzzleUI.GRID_SIZE; ++i)
                                    {
                                        bGemArray[i] = new bool[PuzzleUI.GRID_SIZE];

                                        for(int a = 0; a < bGemArray[i].Length; ++a)
                                        {
                                            bGemArray[i][a] = true;
                                        }
                                    }

                                    bool bDoExplode = true;
                                    if ((m_mustBeType is int) && !m_sType.Contains("on_mana"))
                                    {
                                        if (m_pPlayer.PuzzleUI.CountGemsOfType((GemColor)m_mustBeType, bGemArray) > 0)
                                        {
                                            m_pPlayer.PuzzleUI.ExplodeGemsOfType((int)m_modifier, bGemArray, (GemColor)m_mustBeType, GemColor.None, true, true, m_pTroop.PuzzlePlayer.GetIndex(), m_pTroop);
                                        }
                                        else
                                        {
                                            bDoExplode = false;
                                        }
                                    }
                                    else
                                    {
                                        m_pPlayer.PuzzleUI.ExplodeGemsOfType((int)m_modifier, bGemArray, GemColor.None, GemColor.None, true, true, m_pTroop.PuzzlePlayer.GetIndex(), m_pTroop);
                                    }

                                    if(bDoExplode)
                                    {
                                        ShowEffect();
                                    }
                                }
                            }
                        }
                        break;

                    // m_modifier is the chance. A player target is turned into its board. The
                    // plain variant uses m_mustBeType as a fixed storm color when it is an int;
                    // the random variant, or a missing color, picks a color from the board.
                    case "create_random_storm":
                    case "create_storm":
                        {
                            if (m_modifier >= Random.value)
                            {
                                PuzzleUI targetPuzzleUI = pTarget as PuzzleUI;

                                if(targetPuzzleUI == null && pTarget is PuzzlePlayer)
                                {
                                    PuzzlePlayer owingPlayer = pTarget as PuzzlePlayer;
                                    targetPuzzleUI = owingPlayer.GetBoard();
                                }

                                if (targetPuzzleUI != null)
                                {
                                    if (!(m_sType.Contains("random")) && m_mustBeType != null && (m_mustBeType is int))
                                    {
                                        targetPuzzleUI.CausePuzzleStorm((GemColor)m_mustBeType, 0);
                                    }
                                    else
                                    {
                                        targetPuzzleUI.CausePuzzleStorm(targetPuzzleUI.PickRandomGemColor(false, true), 0);
                                    }

                                    ShowEffect();
                                }
                            }
                        }
                        break;

                    // pTarget must be the PuzzleUI board, since IsPvP is read from it. Only the
                    // player at index 0 gets the attack bonus here. defend_bonus below gives armor
                    // to index 1 instead.
                    case "invade_bonus":
                        {
                            PuzzleUI puzzleUI = pTarget as PuzzleUI;
                            if (puzzleUI.IsPvP && m_pPlayer.GetIndex() == 0)
                            {
                                List<PuzzleTroop> pTroops = m_pPlayer.Troops;
                                for (int i = 0; i < pTroops.Count; ++i)
                                {
                                    troop = pTroops[i];
                                    if (troop != null && !troop.IsDead)
                                    {
                                        troop.AdjustAttack((int)m_modifier, false, m_pTroop);
                                    }
                                }

                                ShowEffect();
                            }
                        }
                        break;

                    case "defend_bonus":
                        {
                            PuzzleUI puzzleUI = pTarget as PuzzleUI;
                            if (puzzleUI.IsPvP && m_pPlayer.GetIndex() == 1)
                            {
                                List<PuzzleTroop> pTroops = m_pPlayer.Troops;
                                for (int i = 0; i < pTroops.Count; ++i)
                                {
                                    troop = pTroops[i];
                                    if (troop != null && !troop.IsDead)
                                    {
                                        troop.AdjustArmor((int)m_modifier, true, false, false, false, m_pTroop);
                                    }
                                }

                                ShowEffect();
                            }
                        }
                        break;

                    // Also needs a board target, and acts only in PvP while the owner is alive.
                    case "bonus_allmyskills":
                        {
                            PuzzleUI puzzleUI = pTarget as PuzzleUI;
                            if (puzzleUI.IsPvP && m_pTroop != null && !m_pTroop.IsDead)
                            {
                                m_pTroop.AdjustArmor((int)m_modifier, true, false, false, false, m_pTroop);
                                m_pTroop.AdjustHealth((int)m_modifier, false, true, true, 0, false, m_pTroop);
                                m_pTroop.AdjustAttack((int)m_modifier, false, m_pTroop);
                                m_pTroop.AdjustSpellPower((int)m_modifier, m_pTroop);
                                ShowEffect();
                            }
                        }
                        break;

                    // These two run unconditionally and report the owner's troop index with the
                    // amount.
                    case "bonus_gold":
                        {
                            m_pPlayer.AddBonusGold((int)m_modifier, m_pTroop.GetTroopIndex());
                            ShowEffect();
                        }
                        break;

                    case "add_soul":
                        {
                            m_pPlayer.AddBonusSouls((int)m_modifier, m_pTroop.GetTroopIndex());
                            ShowEffect();
                        }
                        break;

                    // Adds round(souls × modifier) to the reward in value. Example: 30 souls ×
                    // 0.25 = 7.5 rounds to 8. bonus_gold_end does the same for gold.
                    case "bonus_souls_end":
                        {
                            Reward reward = value.Reward;
                            reward.AddSouls(Mathf.RoundToInt(reward.Souls * m_modifier));

                            ShowEffect();
                        }
                        break;
                    case "bonus_gold_end":
                        {
                            Reward reward = value.Reward;
                            reward.AddGold(Mathf.RoundToInt(reward.Gold * m_modifier));

                            ShowEffect();
                        }
                        break;
                    // The xp and glory variants change no value here; they only play the effect.
                    case "bonus_xp_end":
                        {
                            ShowEffect();
                        }
                        break;
                    case "bonus_glory_end":
                        {
                            ShowEffect();
                        }
                        break;

                    // m_modifier is the chance and m_mustBeType the boxed int troop id. When the
                    // player's saved progress exists for that id, the summon uses it; otherwise
                    // the troop is summoned at the owner's level. The fill variant fills the new
                    // troop's mana. If the owner died, the effect plays on the summoned troop
                    // instead.
                    case "summon":
                    case "summon_and_fill":
                        {
                            if (m_modifier >= Random.value)
                            {
                                int summonType = (int)m_mustBeType;

                                int level = m_pTroop.Level;
                                GWTroopDataProgress troopGWData = null;

                                if(m_pTroop.PuzzlePlayer.UserData != null)
                                {
                                    troopGWData = m_pTroop.PuzzlePlayer.UserData.GetTroopProgress(summonType, false, m_pTroop.PuzzlePlayer.Team.Class);
                                }

                                PuzzleTroop summonedTroop = null;
                                if(troopGWData != null && troopGWData.TroopId == summonType)
                                {
                                    summonedTroop = m_pTroop.PuzzlePlayer.Summon(troopGWData, false, false, m_pTroop);
                                }
                                else
                                {                                    
                                    summonedTroop = m_pTroop.PuzzlePlayer.Summon(summonType, level, false, false);
                                }

                                if (summonedTroop != null)
                                {
                                    if (m_sType.ContainsCaseInsenitive("fill"))
                                    {
                                        summonedTroop.FillMana();
                                    }
                                }

                                if(!m_pTroop.IsDead)
                                {
                                    ShowEffect();
                                }
                                else if (summonedTroop != null)
                                {
                                    ShowEffect(summonedTroop);
                                }
                            }
                        }
                        break;

                    // Runs with no gate and plays no effect.
                    case "stealth":
                        {
                            m_pTroop.MakeTraitStealth(true);
                        }
                        break;
                    // Targets by string filter on the owner's side or, for the enemy variant, the
                    // other side. An empty result falls back to the enemy's active troop or to the
                    // owner. If the enemy has no active troop, AdjustManaTotal receives an empty
                    // list.
                    case "adjust_mana":
                    case "adjust_enemy_mana":
                        {
                            bool bIsEnemyTarget = m_sType.Contains("enemy");
                            PuzzlePlayer targetPlayer = bIsEnemyTarget ? m_pPlayer.GetOtherPlayer() : m_pPlayer;
                            List<int> targetTroop = GetTargetsFromFilter(targetPlayer, m_mustBeType as string);
                            if (targetTroop.Count == 0)
                            {
                                if (bIsEnemyTarget)
                                {
                                    PuzzleTroop pTargetTroop = targetPlayer.GetActiveTroop();
                                    if (pTargetTroop != null)
                                    {
                                        targetTroop.Add(pTargetTroop.GetTroopIndex());
                                    }
                                }
                                else
                                {
                                    targetTroop.Add(m_pTroop.GetTroopIndex());
                                }
                            }
                            targetPlayer.AdjustManaTotal((int)m_modifier, targetTroop);

                            ShowEffect();
                        }
                        break;

                    // Edits the collected-mana array in place: mana is the same array object as
                    // value.nManaCollected. When manaType equals 7, each of the first 9 entries
                    // already above zero gets the bonus. Otherwise only entry manaType does.
                    // Example: [0, 3, …] with modifier 2 becomes [0, 5, …]. Only on the owner's
                    // turn by value.nPlayerTurn.
                    case "bonus_mana":
                        {
                            int manaType = (int)m_mustBeType;
                            int[] mana = value.nManaCollected;
                            int playerTurn = value.nPlayerTurn;
                            if (playerTurn == m_pPlayer.GetIndex())
                            {
                                if(manaType == 7)
                                {
                                    for (int i = 0; i < 9; ++i)
                                    {
                                        if (mana[i] > 0)
                                        {
                                            mana[i] += (int)m_modifier;
                                        }
                                    }

                                    ShowEffect();
                                }
                                else if (mana[manaType] > 0)
                                {
                                    value.nManaCollected[manaType] = value.nManaCollected[manaType] + (int)m_modifier;

                                    ShowEffect();
                                }
                            }
                        }
                        break;

                    // Heals only living troops below max health, with the limit flag set. The
                    // effect plays if at least one troop was healed.
                    case "heal_all":
                        {
                            List<PuzzleTroop> pTroops = m_pPlayer.GetTroops();
                            bool bApplyEffect = false;
                            for (int i = 0; i < m_pPlayer.GetTroops().Count; ++i)
                            {
                                troop = pTroops[i];
                                if (troop != null && !troop.IsDead && troop.GetHealth() < troop.GetMaxHealth())
                                {
                                    troop.AdjustHealth((int)m_modifier, true, true, false, 0, false, m_pTroop);
                                    bApplyEffect = true;
                                }
                            }

                            if (bApplyEffect)
                            {
                                ShowEffect();
                            }
                        }
                        break;

                    // m_modifier is the chance. The dodge itself is left to the player.
                    case "dodge":
                        {
                            if (m_modifier >= Random.value)
                            {
                                m_pPlayer.ActivateDodge();

                                ShowEffect();
                            }
                        }
                        break;

                    // Acts on the owner's turn after a chance roll and, for on_mana, a valid
                    // match. A string filter's result is used as is, even when empty. The enemy's
                    // active troop is used only when m_mustBeType is not a string. The damage
                    // origin is set to the owner's position before Consume runs. Afterwards the
                    // damage amount and true-damage flag in value are cleared, and the caller gets
                    // value back.
                    case "consume":
                    case "consume_on_mana":
                        {
                            bool bIsValidForTrait = (!m_sType.Contains("on_mana") || IsValidManaMatch(ref value));

                            if (bIsValidForTrait && Random.value <= m_modifier && m_pPlayer.GetIndex() == m_pPlayer.PuzzleUI.GetPlayerTurn())
                            {
                                PuzzlePlayer otherPlayer = m_pPlayer.GetOtherPlayer();

                                List<int> targets = null;
                                if(m_mustBeType is string)
                                {
                                    targets = GetTargetsFromFilter(otherPlayer, m_mustBeType as string);
                                }
                                if(targets == null)
                                {
                                    troop = otherPlayer.GetActiveTroop();
                                    targets = new List<int>() { troop.GetTroopIndex() };
                                }

                                Vector3 pos = m_pPlayer.GetTroopPos(m_pTroop.GetTroopIndex());
                                m_pPlayer.PuzzleUI.SetDamageOrigin(pos.x, pos.y);
                                m_pPlayer.Consume(m_pTroop.GetTroopIndex(), targets, otherPlayer);

                                if(value != null)
                                {
                                    value.nDamageAmount = 0;
                                    value.bTrueDamage = false;
                                }

                                ShowEffect();
                            }
                        }
                        break;

                    // The new troop id comes from GetMustBeTypeInt. The level comes from that
                    // troop's data, defaults to 1, and is capped by the economy's max level, which
                    // is the ascension max when summons carry buffs. One random living ally other
                    // than the owner is transformed. With no such ally, nothing happens.
                    case "transform_random_ally":
                        {
                            if (Random.value <= m_modifier)
                            {
                                int troopTypeId = GetMustBeTypeInt();

                                GWTroopData troopData = GWTroopDataMgr.Inst.GetTroopData(troopTypeId);
                                int nTroopLevel = 1;
                                if(troopData != null)
                                {
                                    nTroopLevel = troopData.GetLevel();
                                }

                                if(GWGameState.Inst.Features.SummonWithBuffs)
                                {
                                    nTroopLevel = Mathf.Min(nTroopLevel, GWGameState.Inst.EconomyModel.TroopMaxLevel_WithAscension);
                                }
                                else
                                {
                                    nTroopLevel = Mathf.Min(nTroopLevel, GWGameState.Inst.EconomyModel.TroopMaxLevel);
                                }

                                List<int> alliedTroops = new List<int>();

                                for (int i = 0; i < m_pPlayer.Troops.Count; ++i)
                                {
                                    PuzzleTroop pTroop = m_pPlayer.Troops[i];

                                    if (pTroop != null && !pTroop.IsDead && pTroop != m_pTroop)
                                    {
                                        alliedTroops.Add(i);
                                    }
                                }

                                if (alliedTroops.Count > 0)
                                {
                                    List<int> randomTroopSelected = new List<int>(1);
                                    randomTroopSelected.Add(alliedTroops[Random.Range(0, alliedTroops.Count)]);

                                    m_pPlayer.Transform(randomTroopSelected, troopTypeId, nTroopLevel, false, false, m_pTroop);

                                    ShowEffect();
                                }
                            }
                        }
                        break;

                    // CharmTroops is asked to act on the enemy. The effect and the cast stat count
                    // only when it returns true.
                    case "charm":
                    case "charm_on_mana":
                        {
                            bool bIsValidForTrait = (!m_sType.Contains("on_mana") || IsValidManaMatch(ref value));
                            if (bIsValidForTrait && Random.value <= m_modifier)
                            {
                                PuzzlePlayer otherPlayer = m_pPlayer.GetOtherPlayer();

                                if(otherPlayer.CharmTroops(null, false))
                                {
                                    ShowEffect();

                                    m_pTroop.TroopStats.AddToStat(PuzzleTroop.TroopStatType.SpellCharmCast, 1);
                                }
                            }
                        }
                        break;

                    // Unlisted types fall into three families by substring: "exchange" swaps
                    // skills, "steal_" moves stats from enemies to the owner, and anything else is
                    // parsed for status names.
                    default:
                        {
                            if (m_sType.Contains("exchange"))
                            {
                                PuzzlePlayer targetPlayer = m_pPlayer;
                                if (pTarget is PuzzleUI && m_mustBeType is string)
                                {
                                    PuzzleUI puzzleUI = pTarget as PuzzleUI;
                                    if (puzzleUI.GetPlayerTurn() == m_pTroop.GetPlayer().GetIndex() || puzzleUI.GetPlayerTurn() == -1)
                                    {
                                        // "enemy" or "enemies" in the name targets the other side.
                                        // A board target outside the owner's turn and not -1
                                        // leaves the switch through the break below.
                                        targetPlayer = (m_sType.Contains("enemy") || m_sType.Contains("enemies")) ? m_pPlayer.GetOtherPlayer() : m_pPlayer;
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                                else if (pTarget is PuzzlePlayer)
                                {
                                    targetPlayer = (m_sType.Contains("enemy") || m_sType.Contains("enemies")) ? m_pPlayer.GetOtherPlayer() : m_pPlayer;
                                }

                                List<int> validTroops = null;
                                // A string filter picks the troops. Otherwise "allies" in the name
                                // means every living troop and anything else means the owner
                                // alone.
                                if(m_mustBeType is string)
                                {
                                    validTroops = GetTargetsFromFilter(targetPlayer, m_mustBeType as string);
                                }
                                else if(m_sType.Contains("allies"))
                                {
                                    validTroops = GetTargetsFromFilter(targetPlayer, TARGET_FILTER_ALL);
                                }
                                else
                                {
                                    validTroops = GetTargetsFromFilter(targetPlayer, "self");
                                }

                                if (targetPlayer.ExchangeTroopSkills(validTroops, (int)m_modifier, m_sType))
                                {
                                    ShowEffect();
                                }
                            }
                            else if (m_sType.Contains("steal_"))
                            {
                                // Targets are found as in adjust_enemy_*. There is one extra
                                // fallback: with no troop in value, the enemy's filtered troops or
                                // its active troop are used. Nothing moves unless at least one
                                // index is found.
                                bool bIsValidForTrait = m_sType.Contains("_on_mana") ? IsValidManaMatch(ref value) : true;

                                if (bIsValidForTrait)
                                {
                                    PuzzlePlayer targetPlayer = null;
                                    List<int> targetTroopIndices = null;
                                    bool bUsedFilter = false;

                                    if (pTarget is PuzzleUI || pTarget is PuzzlePlayer)
                                    {
                                        if (m_mustBeType is string)
                                        {
                                            PuzzleUI puzzleUI = pTarget as PuzzleUI;
                                            if (pTarget is PuzzlePlayer || puzzleUI.GetPlayerTurn() == m_pTroop.GetPlayer().GetIndex() || puzzleUI.GetPlayerTurn() == -1)
                                            {
                                                targetPlayer = m_pPlayer.GetOtherPlayer();
                                                targetTroopIndices = GetTargetsFromFilter(targetPlayer, m_mustBeType as string);
                                            }

                                            bUsedFilter = true;
                                        }
                                    }

                                    if (!bUsedFilter)
                                    {
                                        if (value != null && value.pPuzzleTroop != null)
                                        {
                                            troop = value.pPuzzleTroop;
                                            if (!troop.IsDead)
                                            {
                                                targetPlayer = troop.PuzzlePlayer;
                                                targetTroopIndices = GetTargetsFromFilter(targetPlayer, m_mustBeType as string);
                                                if (targetTroopIndices.Count == 0)
                                                {
                                                    targetTroopIndices.Add(troop.GetTroopIndex());
                                                }
                                            }
                                        }
                                        else
                                        {
                                            targetPlayer = m_pPlayer.GetOtherPlayer();
                                            targetTroopIndices = GetTargetsFromFilter(targetPlayer, m_mustBeType as string);
                                            if (targetTroopIndices.Count == 0)
                                            {
                                                PuzzleTroop activeTroop = targetPlayer.GetActiveTroop();
                                                if (activeTroop != null)
                                                {
                                                    targetTroopIndices.Add(activeTroop.GetTroopIndex());
                                                }
                                            }
                                        }
                                    }

                                    if (targetPlayer != null && targetTroopIndices != null && targetTroopIndices.Count > 0)
                                    {
                                        int nAmount = (int)m_modifier;
                                        if (m_sType.Contains("_life"))
                                        {
                                            StealStat(nAmount, targetPlayer, targetTroopIndices, "life");
                                        }
                                        if (m_sType.Contains("_attack"))
                                        {
                                            StealStat(nAmount, targetPlayer, targetTroopIndices, "attack");
                                        }
                                        if (m_sType.Contains("_magic"))
                                        {
                                            StealStat(nAmount, targetPlayer, targetTroopIndices, "magic");
                                        }
                                        if (m_sType.Contains("_armor"))
                                        {
                                            StealStat(nAmount, targetPlayer, targetTroopIndices, "armor");
                                        }

                                        ShowEffect();
                                    }
                                }
                            }
                            else
                            {
                                // Every status named in the type string is handled in turn.
                                // "immune" sets an immunity, and "reflect" sends the status back
                                // to the troop in value. Otherwise a separate chance roll is made
                                // for each status before a cause variant runs. A None entry only
                                // logs a warning.
                                PuzzleTroop.StatusEffect[] statuses = PuzzleTroop.StringContainsToStatusEffectEnum(m_sType);
                                for(int i = 0; i < statuses.Length; ++i)
                                {
                                    PuzzleTroop.StatusEffect statusEffect = statuses[i];
                                    if (statusEffect != PuzzleTroop.StatusEffect.None)
                                    {
                                        if (m_sType.Contains("immune"))
                                        {
                                            CheckAndMakeImmuneToStatus(statusEffect, ref value);
                                        }
                                        else if (m_sType.Contains("reflect"))
                                        {
                                            ReflectStatus(statusEffect, ref troop, ref value);
                                        }
                                        else if (Random.value <= m_modifier)
                                        {
                                            if (m_sType.Contains("cause_aoe"))
                                            {
                                                CauseAoEStatus(statusEffect, ref pTarget, ref value);
                                            }
                                            else if (m_sType.Contains("cause"))
                                            {
                                                if (m_sType.Contains("on_mana"))
                                                {
                                                    CauseStatusOnMana(statusEffect, ref value);
                                                }
                                                else
                                                {
                                                    CauseStatus(statusEffect, ref troop, ref pTarget, ref value);
                                                }
                                            }
                                            else
                                            {
                                                Debug.LogWarning(m_sType + " behavior not implemented");
                                            }
                                        }
                                    }
                                    else
                                    {
                                        Debug.LogWarning(m_sType + " behavior not implemented");
                                    }
                                }
                            }
                        }
                        break;
                }
            }
        }
        return value;
    }
    

    #region status effect right now before general refactor

    /// <summary>
    /// Returns true for any target that is not the board. For the board, it returns true only when
    /// the turn belongs to the given troop's player.
    /// </summary>
    private bool IsOurTurn (ref object target, ref PuzzleTroop troop)
	{
		bool bSuccess = true;
		if (target is PuzzleUI)
		{
			PuzzleUI puzzleUI = target as PuzzleUI;
			bSuccess = false;
			if (puzzleUI.GetPlayerTurn() == troop.PuzzlePlayer.GetIndex())
			{
				bSuccess = true;
			}
		}
		return bSuccess;
	}
	
    /// <summary>
    /// A mustBe value of Int32.MaxValue means no mana filter, and the match always passes.
    /// Otherwise value and its array must exist, the index must be inside the array, that mana must
    /// be above zero, and value.nPlayerTurn must equal the owner's index. Example: filter "3",
    /// nManaCollected[3] = 4, turn 0, owner 0 gives true.
    /// </summary>
    private bool IsValidManaMatch(ref TraitParams value)
    {
        int mustBeInt = GetMustBeTypeInt();

        return (mustBeInt == System.Int32.MaxValue || (value != null && value.nManaCollected != null && mustBeInt < value.nManaCollected.Length && value.nManaCollected[mustBeInt] > 0 && m_pPlayer.GetIndex() == value.nPlayerTurn));
    }

    /// <summary>
    /// With a string filter, positive effects go to the owner's filtered troops and negative ones
    /// to the enemy's. Otherwise a single troop is chosen: the owner for positive effects, and for
    /// negative ones value.pPuzzleTroop, or the enemy's active troop when value is null. A non-null
    /// value whose troop is null therefore causes nothing. The chosen troop is written back into
    /// the caller's variable.
    /// </summary>
    private void CauseStatus(PuzzleTroop.StatusEffect statusEffect, ref PuzzleTroop pTroop, ref object pTarget, ref TraitParams value)
	{
		if(m_mustBeType is string)
		{
			PuzzlePlayer targetPlayer = PuzzleTroop.IsPositiveStatusEffect(statusEffect) ? m_pPlayer : m_pPlayer.GetOtherPlayer();
            List<int> targetTroopIndices = GetTargetsFromFilter(targetPlayer, m_mustBeType as string);

            targetPlayer.CauseStatusEffect(statusEffect, 2, targetTroopIndices, m_pTroop);

			ShowEffect();
		}
		else
		{
			pTroop = PuzzleTroop.IsPositiveStatusEffect(statusEffect) ? m_pTroop : ((value != null) ? value.pPuzzleTroop : m_pPlayer.GetOtherPlayer().GetActiveTroop());
	
			if (pTroop != null && pTroop.GetHealth() > 0 && !pTroop.IsDead)
			{
				pTroop.CauseStatusEffect(statusEffect, 2, m_pTroop);
				
				ShowEffect();
			}
		}
	}

	/// <summary>
	/// Needs a valid mana match. Positive effects go to the owner while it has health. Negative
	/// effects go to one random living enemy, or to the first one when the status is the enum's
	/// zero value and the type string lacks "random".
	/// </summary>
	private void CauseStatusOnMana(PuzzleTroop.StatusEffect statusEffect, ref TraitParams value)
	{
		if(IsValidManaMatch(ref value))
		{
			if (PuzzleTroop.IsPositiveStatusEffect(statusEffect))
			{
				if (m_pTroop != null && m_pTroop.GetHealth() > 0)
				{
					m_pTroop.CauseStatusEffect(statusEffect, 2, m_pTroop);
										
					ShowEffect();
				}
			}
			else
			{
                string sTargetType = "random";
                if(statusEffect == default(PuzzleTroop.StatusEffect) && !m_sType.Contains("random"))
                {
                    sTargetType = "first";
                }

                PuzzlePlayer targetPlayer = m_pPlayer.GetOtherPlayer();
                List<int> targetTroopIndices = GetTargetsFromFilter(targetPlayer, sTargetType);

                targetPlayer.CauseStatusEffect(statusEffect, 2, targetTroopIndices, m_pTroop);
				
				ShowEffect();
			}
		}
	}

	/// <summary>
	/// First finds a reference player. On a board target, that is the owner's player during its
	/// turn or a turn of -1. Otherwise it is value's living troop's player, then the player of a
	/// troop target, and a PuzzlePlayer target stays as given. A negative effect then switches to
	/// the other side. Example: during the owner's turn, Poison lands on every living enemy. If no
	/// reference player is found, nothing happens.
	/// </summary>
	private void CauseAoEStatus(PuzzleTroop.StatusEffect statusEffect, ref object pTarget, ref TraitParams value)
	{
		PuzzleUI pPuzzleUI = pTarget as PuzzleUI;
		PuzzlePlayer pPuzzlePlayer = pTarget as PuzzlePlayer;
		PuzzleTroop troopTarget = pTarget as PuzzleTroop;
		bool bIsOwnTurn = false;

		if(pPuzzleUI != null)
		{
			if(pPuzzleUI.GetPlayerTurn() == m_pTroop.GetPlayer().GetIndex() || pPuzzleUI.GetPlayerTurn() == -1)
			{
				pPuzzlePlayer = m_pPlayer;
				bIsOwnTurn = true;
			}
		}

		if(!bIsOwnTurn)
		{
			if(value != null && value.pPuzzleTroop != null && value.pPuzzleTroop.GetHealth() > 0 && !value.pPuzzleTroop.IsDead)
			{
				pPuzzlePlayer = value.pPuzzleTroop.PuzzlePlayer;
			}
			else if(troopTarget != null && troopTarget.PuzzlePlayer != null)
			{
				pPuzzlePlayer = troopTarget.PuzzlePlayer;
			}
		}

		if (pPuzzlePlayer != null && PuzzleTroop.IsNegativeStatusEffect(statusEffect))
		{
			pPuzzlePlayer = pPuzzlePlayer.GetOtherPlayer();
		}

        if(pPuzzlePlayer != null)
        {
        List<int> targetTroopIndices = GetTargetsFromFilter(pPuzzlePlayer, TARGET_FILTER_ALL);

            pPuzzlePlayer.CauseStatusEffect(statusEffect, 2, targetTroopIndices, m_pTroop);

        ShowEffect();

        }
	}

    /// <summary>
    /// value must be non-null. The status goes to the troop in value while it is alive, with 1
    /// passed where the cause helpers pass 2.
    /// </summary>
    private void ReflectStatus(PuzzleTroop.StatusEffect statusEffect, ref PuzzleTroop pTroop, ref TraitParams value)
	{
		pTroop = value.pPuzzleTroop;
        if (pTroop != null && pTroop.GetHealth() > 0 && !pTroop.IsDead)
        {
			pTroop.CauseStatusEffect(statusEffect, 1, m_pTroop);

			ShowEffect();
        }
    }

    /// <summary>
    /// Single-status form used by the status-name family. It always lets the helper play the
    /// effect.
    /// </summary>
    private void CheckAndMakeImmuneToStatus(PuzzleTroop.StatusEffect statusEffect, ref TraitParams value)
    {
        CheckAndMakeImmuneToStatus(new PuzzleTroop.StatusEffect[] { statusEffect }, true, ref value);
    }

    /// <summary>
    /// Checks every listed status, not just the first, and marks the owner immune to each one value
    /// names. The name is the enum member's lower-cased text, so Burning is looked up as "burning".
    /// Returns whether any immunity was set. The effect plays once, and only when doPlayEffect is
    /// set.
    /// </summary>
    private bool CheckAndMakeImmuneToStatus(PuzzleTroop.StatusEffect[] statusEffects, bool doPlayEffect, ref TraitParams value)
    {
        bool bTraitApplied = false;
        for(int i = 0; i < statusEffects.Length; ++i)
        {
            if (value.IsNullOrHasValue((statusEffects[i]).ToString().ToLower()))
            {
                m_pTroop.SetStatusEffectTraitImmunity(statusEffects[i], true);
                
                bTraitApplied = true;
            }
        }

        if(doPlayEffect && bTraitApplied)
        {
            ShowEffect();
        }

        return bTraitApplied;
    }

    /// <summary>
    /// The keyword checks below share one shape. Each sets its own immunity as a side effect when
    /// matched and reports the match. Callers chain them with ||, so a later check does not run
    /// once an earlier one matches.
    /// </summary>
    private bool CheckDevourImmunity(ref TraitParams value)
    {
        bool bResult = false;
        if(value.IsNullOrHasValue("devour"))
        {
            bResult = true;
            m_pTroop.SetDevourImmunity(true);
        }

        return bResult;
    }

    private bool CheckManaBurnImmunity(ref TraitParams value)
    {
        bool bResult = false;
        if(value.IsNullOrHasValue("manaburn"))
        {
            bResult = true;
            m_pTroop.SetManaBurnImmunity(true);
        }

        return bResult;
    }

    private bool CheckManaDrainImmunity(ref TraitParams value)
    {
        bool bResult = false;
        if(value.IsNullOrHasValue("manadrain"))
        {
            bResult = true;
            m_pTroop.SetManaDrainImmunity(true);
        }

        return bResult;
    }

    private bool CheckTransformImmunity(ref TraitParams value)
    {
        bool bResult = false;
        if(value.IsNullOrHasValue("transform"))
        {
            bResult = true;
            m_pTroop.SetTransformImmunity(true);
        }

        return bResult;
    }

    private bool CheckLethalDamageImmunity(ref TraitParams value)
    {
        bool bResult = false;
        if(value.IsNullOrHasValue("lethaldamage"))
        {
            bResult = true;
            m_pTroop.SetLethalDamageImmunity(true);
        }

        return bResult;
    }

    /// <summary>
    /// Moves up to amount of one stat from each listed living enemy to the owner. The amount is
    /// capped by the target's current value: stealing 4 attack from a troop with 2 gives +2 and -2.
    /// A barrier blocks life and armor steals completely; it is removed and that target yields
    /// nothing. Nothing happens while the owner is dead.
    /// </summary>
    private void StealStat(int amount, PuzzlePlayer pTargetPlayer, List<int> nTargetIndex, string stat)
    {
        if (!m_pTroop.IsDead)
        {
            for (int i = 0; i < nTargetIndex.Count; ++i)
            {
                PuzzleTroop pTargetTroop = pTargetPlayer.GetTroop(nTargetIndex[i]);
                if (pTargetTroop != null && !pTargetTroop.IsDead)
                {
                    if (pTargetTroop.HasBarrier())
                    {
                        if (stat == "life" || stat == "armor")
                        {
                            pTargetTroop.RemoveBarrier(true);
                            continue;
                        }
                    }

                    switch (stat)
                    {
                        case "attack":
                            {
                                int nValueAdjust = Mathf.Min(amount, pTargetTroop.GetAttack());
                                m_pTroop.AdjustAttack(nValueAdjust, false, m_pTroop);
                                pTargetTroop.AdjustAttack(-nValueAdjust, false, m_pTroop);
                            }
                            break;

                        case "life":
                            {
                                int nValueAdjust = Mathf.Min(amount, pTargetTroop.GetHealth());

                                // Life and armor steals add to m_nSpellDamageDone; attack and
                                // magic steals do not.
                                m_pPlayer.m_nSpellDamageDone += nValueAdjust;

                                // Stolen life raises the owner's max health, while the target
                                // loses current health.
                                m_pTroop.AdjustMaxHealth(nValueAdjust, m_pTroop);
                                bool bNewStunned = false;
                                pTargetTroop.AdjustHealth(-nValueAdjust, false, true, false, 0, bNewStunned, m_pTroop);

                                // Ends the turn when this steal killed the target's last troop.
                                if (pTargetTroop.IsDead && pTargetPlayer.IsDead())
                                {
                                    m_pPlayer.GetBoard().EndTurn();
                                }
                            }
                            break;

                        case "armor":
                            {
                                int nValueAdjust = Mathf.Min(amount, pTargetTroop.GetArmor());
                                m_pPlayer.m_nSpellDamageDone += nValueAdjust;
                                m_pTroop.AdjustArmor(nValueAdjust, false, false, false, false, m_pTroop);
                                pTargetTroop.AdjustArmor(-nValueAdjust, false, false, false, false, m_pTroop);
                            }
                            break;

                        case "magic":
                            {
                                int nValueAdjust = Mathf.Min(amount, pTargetTroop.GetSpellPower());
                                m_pTroop.AdjustSpellPower(nValueAdjust, m_pTroop);
                                pTargetTroop.AdjustSpellPower(-nValueAdjust, m_pTroop);
                            }
                            break;

                        default:
                            break;

                    }
                }
            }
        }
    }
    #endregion // status effect right now before general refactor

    #region disabling and enabling of traits
    /// <summary>
    /// Plays the trait's effect on another troop, which summon uses after the owner has died. The
    /// fDelay parameter is separate from m_fDelay, and calls in this class leave it at 0.
    /// </summary>
    private void ShowEffect(PuzzleTroop troopToPlayEffectOn, float fDelay = 0f)
    {
        bool bCanRepeat = true;
        // A trait with any configured delay asks for a non-repeating effect.
        if (m_fDelay > 0f)
        {
            bCanRepeat = false;
        }

        troopToPlayEffectOn.ShowTraitEffect(m_sName, fDelay, bCanRepeat);
    }
	/// <summary>
	/// Same as above, but on the owning troop.
	/// </summary>
	private void ShowEffect(float fDelay = 0f)
	{
        bool bCanRepeat = true;
		if(m_fDelay > 0f)
        {
            bCanRepeat = false;
        }

        m_pTroop.ShowTraitEffect(m_sName, fDelay, bCanRepeat);
	}

	/// <summary>
	/// Makes every later ActivateTrait call return value untouched. Nothing in this class
	/// re-enables the trait.
	/// </summary>
	public void Disable()
	{
		m_bDisabled = true;
	}

    /// <summary>
    /// Blocks or unblocks activation independently of Disable.
    /// </summary>
    public void SetStunned(bool stunned)
    {
        StunDisabled = stunned;
    }
    #endregion

    #region helpers
    /// <summary>
    /// Reads m_mustBeType as an int when possible. A numeric string is parsed and a boxed int is
    /// unboxed. Anything else, null included, returns Int32.MaxValue, which callers treat as no
    /// integer filter. Example: "12" gives 12, while "all" gives Int32.MaxValue.
    /// </summary>
    private int GetMustBeTypeInt()
    {
        int value;
        if (m_mustBeType is string && System.Int32.TryParse(m_mustBeType as string, out value)) 
        {
            return value;
        }
        else if(m_mustBeType is int)
        {
            return (int)m_mustBeType;
        }

        return System.Int32.MaxValue;
    }

    /// <summary>
    /// A null filter passes. A string filter passes when the troop has that type; if it does not, a
    /// numeric string gets a second try as an int. An int of 3000 or more is tested as a kingdom,
    /// and a smaller one as a needed mana color. Other objects, such as a PuzzlePlayer, parse to
    /// MaxValue and pass. Example: the string "3001" fails ContainsType and is then tested with
    /// IsFromKingdom(3001).
    /// </summary>
    private bool TroopMeetsFilterType(PuzzleTroop pTroop)
    {
        bool troopMeets;

        string mustBeTypeString = m_mustBeType as string;
        troopMeets = mustBeTypeString == null ? true : pTroop.ContainsType(mustBeTypeString);
        if(!troopMeets || (mustBeTypeString == null && m_mustBeType != null))
        {
            int mustBeInt = GetMustBeTypeInt();
            if(mustBeInt != System.Int32.MaxValue)
            { 
                if(mustBeInt >= 3000)
                {
                    troopMeets = pTroop.IsFromKingdom(mustBeInt);
                }
                else
                {
                    troopMeets = pTroop.NeedsManaOfType((GemColor)mustBeInt);
                }
            }
        }

        return troopMeets;
    }
    #endregion
}
