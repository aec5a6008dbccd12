/*
 * Drives the on-screen card for one troop in a puzzle battle. It shows the attack, armour, health,
 * spell power and mana values, pulses each icon when its value changes, and shows status effects
 * through overlay objects and particle effects. Status particle effects are kept in
 * RunningEffects, keyed by status, so each status has at most one tracked effect. That effect is
 * created on first use, re-triggered through its Animator when the status is applied again, and
 * destroyed when the status ends, when the card is disabled, or when round results open. InitCard
 * must run before the status setters are relied on, because it creates that dictionary and then
 * resets the card through InitCommon and CommonCardInit. Clicks either select the troop or, when
 * cheats are on, apply the chosen debug action.
 */
using System.Collections;
using System.Collections.Generic;


using UnityEngine;


/// <summary>
/// Adds puzzle-battle stat updates, status-effect visuals, quick-cast icons and click handling to
/// TroopCard, overriding its init hooks and using its stat labels and icons.
/// </summary>
public class TroopCardPuzzle : TroopCard
{
    #region Inspector properties

    //Status Effects

    //Entangled
    public GameObject EffectsGroup;
    /// <summary>
    /// Parent and base depth for tracked status particle effects. StartParticleEffect draws each
    /// new effect at this widget's depth plus the number of effects already running.
    /// </summary>
    public UISprite EffectGroupWidget;
    /// <summary>
    /// Shown while entangled. Both SetEntangled and PlayEntangleAnimation toggle it.
    /// </summary>
    public GameObject EntangledGroup;
    public ParticleEffect EntangleEffectPrefab;

    //HuntersMark
    public GameObject HuntersMarkGroup;
    public ParticleEffect HuntersMarkEffectPrefab;

    //Burning
    public UISprite BurningArmour;
    /// <summary>
    /// Flame overlays on the health and armour icons. UpdateArmor enables the health one only when
    /// armour is 0 and the armour one otherwise, and DoBurningEffectAnimation cycles their frames.
    /// </summary>
    public UISprite BurningHealth;
    public ParticleEffect BurningEffectPrefab;

    //Barrier
    public GameObject BarrierGroup;
    public ParticleEffect BarrierEffectPrefab;

    //Enchanted
    public GameObject EnchantedGroup;
    public ParticleEffect EnchantedEffectPrefab;

    //Enraged
    public GameObject EnragedGroup;
    public ParticleEffect EnragedEffectPrefab;

    //Submerged
    public GameObject SubmergedGroup;
    public GameObject SubmergedEffect;
    public ParticleEffect SubmergedEffectPrefab;

    //DeathMark
    public GameObject DeathMarkGroup;
    public ParticleEffect DeathMarkEffectPrefab;

    //Disease
    public GameObject DiseaseGroup;
    public ParticleEffect DiseaseEffectPrefab;

    //Frozen
    public GameObject FrozenGroup;
    public ParticleEffect FrozenEffectPrefab;

    //Web
    public GameObject WebGroup;
    public ParticleEffect WebEffectPrefab;

    //Stun
    public GameObject StunGroup;
    public ParticleEffect StunEffectPrefab;

    //FaerieFire
    public UISprite FaerieFireHealth;
    /// <summary>
    /// Shows the bleed stack one-based while bleeding. SetBleed uses it without a null check, so it
    /// must be assigned.
    /// </summary>
    public UILabel BleedCountLabel;
    public ParticleEffect FaerieFireEffectPrefab;

    //Blessed
    public ParticleEffect BlessedEffectPrefab;

    //Cursed
    public ParticleEffect CursedEffectPrefab;

    //Bleed
    public ParticleEffect BleedEffectPrefab;

    //Silence
    public UISprite ManaSilenceOverlay;
    public ParticleEffect SilenceEffectPrefab;

    //DisableSpell
    public UISprite ManaDisableOverlay;

    //ManaCover
    public UISprite ManaCover;

    /// <summary>
    /// InitCommon shows this only when the troop belongs to player index 1 and the game state
    /// reports that killing this troop gives an event point.
    /// </summary>
    public UISprite EventPointIcon;

    public ParticleEffect PoisonEffectPrefab;
    public ParticleEffect CleanseEffectPrefab;
    public ParticleEffect SummonEffectPrefab;
    public ParticleEffect ManaBurnEffectPrefab;
    /// <summary>
    /// SetGnomeLootIcon toggles this from PuzzleTroop.IsTreasureGnome during InitCommon.
    /// </summary>
    public UISprite GnomeLootIcon;

    public UIWidget ParentWidget;

    //Running particle effects per status effect
    public Dictionary<PuzzleTroop.StatusEffect, ParticleEffect> RunningEffects = null;

    //End Status Effects

    public ControllerIcon QuickCastIcon;

    /// <summary>
    /// Objects mirrored by FlipObjects. Each entry's FlipType selects position, scale direction or
    /// both.
    /// </summary>
    public Flippable[] Flippables;

    /// <summary>
    /// InitCommon hides this, and UpdateImage shows it whenever the spell image is displayed
    /// instead of the troop image.
    /// </summary>
    public ButtonHighlight SpellReadyEffect;

    #endregion

    #region Non-Serialized properties

    /// <summary>
    /// Controller icon derived from the card's slot in InitQuickCastButton.
    /// </summary>
    public ControllerIconMapper.Icons QuickCastButton { get; private set; }

    /// <summary>
    /// Current flame frame, 0 to 15, advanced by DoBurningEffectAnimation.
    /// </summary>
    private int BurningFrame { get; set; }

    /// <summary>
    /// Set while the flame loop runs, so a second SetBurning or SetFaerieFire does not start
    /// another loop. RemoveAllParticleEffects clears it.
    /// </summary>
    private bool BurningAnimationCreated { get; set; }

    /// <summary>
    /// Each flag holds the last value passed to its status setter. Entangled, Blessed and Cursed
    /// also steer other methods.
    /// </summary>
    private bool Poisoned = false;
    private bool Entangled = false;
    private bool Silenced = false;
    private bool SpellDisabled = false;
    private bool HuntersMark = false;
    private bool Barrier = false;
    private bool Frozen = false;
    private bool DeathMark = false;
    private bool Disease = false;
    private bool Web = false;
    private bool Stun = false;
    private bool Enchanted = false;
    private bool Enraged = false;
    private bool Submerged = false;
    private bool FaerieFire = false;
    private bool Blessed = false;
    private bool Cursed = false;
    private bool Bleed = false;
    /// <summary>
    /// Makes FlipObjects a one-time operation, since a second call would mirror everything back.
    /// </summary>
    private bool hasFlippedCard = false;
    private bool m_bShowingCard = false;
    #endregion

    #region Properties

    public bool IsShowing
    {
        get
        {
            return m_bShowingCard;
        }
    }

    /// <summary>
    /// Zero-based bleed stack index, clamped to the last index of BleedStackDamage. It is set to -1
    /// when bleed ends, so the next stack starts at 0.
    /// </summary>
    public int BleedCount { get; private set; }
    #endregion

    #region Common functions

    public override Rect TroopImageUV
    {
        get { return new Rect(0, 0.6591797f, 0.8964844f, 0.3431125f); }
    }

    public override Vector3 AvatarScale
    {
        get { return new Vector3(0.205f, 0.205f, 0.205f); }
    }

    public override float AvatarXOffset
    {
        get { return -130; }
    }

    public override float AvatarYOffset
    {
        get { return -198; }
    }

    // Amount of image that should be clipped prior to displaying the avatar due to larger heads than torso
    public override float AvatarClipTorsoPct
    {
        get { return 0.59f; }
    }

    // Amount of image that should be clipped prior to displaying the avatar due to blank space on top of torso
    public override float AvatarClipBlankPct
    {
        get { return 0.7f; }
    }

    /// <summary>
    /// Prepares the card for a troop. It makes RunningEffects ready, hooks round-results cleanup,
    /// then runs the shared init, borders and traits, and finally the hero init for hero cards. On
    /// a repeat call the dictionary already exists, so effects left from before are destroyed
    /// rather than kept.
    /// </summary>
    protected override void InitCard()
    {
        base.InitCard();

        if (RunningEffects == null)
        {
            //Initialize all the particle effects
            RunningEffects = new Dictionary<PuzzleTroop.StatusEffect, ParticleEffect>();
        }
        else
        {
            RemoveAllParticleEffects();
        }

        // When the round results screen opens, OnRoundResultsOpened destroys all tracked effects
        // on this card.
        PuzzleUI PUI = this.PuzzleTroop.PuzzlePlayer.PuzzleUI;
        PUI.OnRoundResultsOpened += OnRoundResultsOpened;

        // InitCommon also resets the status visuals through CommonCardInit before borders and
        // traits are applied.
        InitCommon();
        SetCardBorders(RarityIndex);
        UpdateTraits();
        if (IsHero)
        {
            InitHero();
            return;
        }
        
    }

    /// <summary>
    /// Destroys tracked effects whenever the card is disabled. This also clears
    /// BurningAnimationCreated, so the flame loop can start again later.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();
        RemoveAllParticleEffects();
    }

    /// <summary>
    /// Shows a new attack value. firstTime records the base Attack and the permanent value without
    /// a pulse. temporaryModification changes only what is displayed and keeps
    /// AttackPermanentlyModified for restoring. Example: with base 5 and permanent 7, entangling
    /// calls UpdateAttack(0, false, true); the label shows 0 and pulses while the permanent value
    /// stays 7, and un-entangling calls UpdateAttack(7).
    /// </summary>
    public void UpdateAttack(int value, bool firstTime = false, bool temporaryModification = false)
    {
        if (firstTime)
        {
            this.Attack = value;
            this.AttackPermanentlyModified = value;
        }

        // Pulse only on a real change after setup. This is computed before AttackCurrent is
        // overwritten.
        bool wasPulsing = AttackCurrent != value && !firstTime;

        if (!temporaryModification)
        {
            this.AttackPermanentlyModified = value;
        }
        AttackCurrent = value;
        AttackValue.TextId(AttackCurrent.ToString());
        // The colour compares the current value against the base value recorded on the firstTime
        // call.
        AttackValue.color = GetTextColor(AttackCurrent, Attack);

        if (wasPulsing && null != AttackIcon)
        {
            // Pulse coroutines run on GWGameState.Inst rather than on this card.
            GWGameState.Inst.StartCoroutine(PulseIcon(AttackIcon));
        }
    }

    /// <summary>
    /// Follows the UpdateAttack pattern without a temporary mode. It also swaps the armour icon to
    /// the broken sprite at 0 and moves the flame overlay from armour to health.
    /// </summary>
    public void UpdateArmor(int value, bool firstTime = false)
    {
        if (firstTime) Armor = value;

        bool wasPulsing = ArmorCurrent != value && !firstTime;
        ArmorCurrent = value;
        ArmorValue.TextId(ArmorCurrent.ToString());
        ArmorValue.color = GetTextColor(ArmorCurrent, Armor);
        ArmorIcon.spriteName = ArmorCurrent == 0 ? "icon_skill_armor_broken" : "icon_skill_armor";

        if (null != BurningHealth)
        {
            // With armour at 0 the flames show on health, otherwise on armour. Only the enabled
            // state changes here; SetBurning decides whether either overlay is active at all.
            BurningHealth.enabled = (ArmorCurrent == 0);
        }

        if (null != BurningArmour)
        {
            BurningArmour.enabled = (ArmorCurrent != 0);
        }

        // At 0 or below the number is hidden, leaving only the broken armour icon.
        ArmorValue.gameObject.SetActive(value > 0);

        if (wasPulsing && null != ArmorIcon)
        {
            GWGameState.Inst.StartCoroutine(PulseIcon(ArmorIcon));
        }
    }

    public void UpdateHealth(int value, bool firstTime = false)
    {
        if (firstTime) Health = value;
        bool wasPulsing = HealthCurrent != value && !firstTime;
        HealthCurrent = value;
        HealthValue.TextId(HealthCurrent.ToString());

        HealthValue.color = GetTextColor(HealthCurrent, Health);

        // Unlike the other stats, the health pulse is also skipped while the card's GameObject is
        // inactive.
        if (gameObject.activeSelf && wasPulsing && null != HealthIcon)
        {
            GWGameState.Inst.StartCoroutine(PulseIcon(HealthIcon));
        }
    }

    /// <summary>
    /// Writes spell power to the troop label and the hero label, whichever exist. On a real change
    /// it pulses each icon that exists.
    /// </summary>
    public void UpdateSpellPower(int value, bool firstTime = false)
    {
        if (firstTime) SpellPower = value;
        bool wasPulsing = SpellPowerCurrent != value && !firstTime;
        SpellPowerCurrent = value;

        if (SpellPowerValue != null)
        {
            SpellPowerValue.TextId(SpellPowerCurrent.ToString());
            SpellPowerValue.color = GetTextColor(SpellPowerCurrent, SpellPower);
        }

        if (HeroSpellPowerValue != null)
        {
            HeroSpellPowerValue.TextId(SpellPowerCurrent.ToString());
        }

        if (wasPulsing && null != SpellPowerIcon)
        {
            GWGameState.Inst.StartCoroutine(PulseIcon(SpellPowerIcon));
        }

        if (wasPulsing && null != HeroSpellPowerIcon)
        {
            GWGameState.Inst.StartCoroutine(PulseIcon(HeroSpellPowerIcon));
        }
    }

    /// <summary>
    /// ManaCover covers the part not yet charged: at 0.25 the cover fill is 0.75, and at 1 it is
    /// empty.
    /// </summary>
    public override void UpdateMana(float percentage, int mana = -1, int manaRequired = -1)
    {
        base.UpdateMana(percentage, mana, manaRequired);

        if (null != ManaCover)
        {
            ManaCover.fillAmount = (1.0f - percentage);
        }
    }

    #endregion

    #region Status Effects

	/// <summary>
	/// Swaps the heart sprite and starts or ends the poison effect. The health icon pulses on every
	/// call, even when the value is unchanged.
	/// </summary>
	public void SetPoisoned(bool value)
    {
        Poisoned = value;
        HealthIcon.spriteName = Poisoned? "Heart_poisoned" : "icon_skill_life";
        if (Poisoned)
        {
            StartParticleEffect(PuzzleTroop.StatusEffect.Poison, PoisonEffectPrefab);
        }
        else
        {
            EndParticleEffect(PuzzleTroop.StatusEffect.Poison);
        }
        GWGameState.Inst.StartCoroutine(PulseIcon(HealthIcon));
    }

    /// <summary>
    /// Burning keeps no flag of its own. It shows or hides both flame overlays, starts the shared
    /// flame loop when turned on, and starts or ends the particle effect.
    /// </summary>
    public void SetBurning(bool value)
    {
        if (BurningHealth)
        {
            BurningHealth.gameObject.SetActive(value);
        }

        if (BurningArmour)
        {
            BurningArmour.gameObject.SetActive(value);
        }

        if (value)
        {
            // DoBurningEffectAnimation returns at once if the loop is already running.
            StartCoroutine(DoBurningEffectAnimation());
        }

        if (value)
        {
            StartParticleEffect(PuzzleTroop.StatusEffect.Burning, BurningEffectPrefab);
        }
        else
        {
            EndParticleEffect(PuzzleTroop.StatusEffect.Burning);
        }
    }

    /// <summary>
    /// Passing updateAttack as false leaves the attack display untouched, both when the status is
    /// applied and when it is removed.
    /// </summary>
    public void SetEntangled(bool value, bool updateAttack = true)
    {
        Entangled = value;
        if (EntangledGroup != null)
        {
            EntangledGroup.gameObject.SetActive(value);
        }

        //Do particle effect if it's activated
        if (Entangled)
        {
            if (updateAttack)
            {
                // Temporary change: the label shows 0, but AttackPermanentlyModified is kept for
                // the restore below.
                UpdateAttack(0, false, true);
            }
            StartCoroutine(PlayEntangleAnimation());

            StartParticleEffect(PuzzleTroop.StatusEffect.Entangle, EntangleEffectPrefab);
        }
        else
        {
            if (updateAttack)
            {
                //Just deactivated, so update it to the permanently modified value
                UpdateAttack(this.AttackPermanentlyModified);
            }

            //No longer entangled, end the particle effect
            EndParticleEffect(PuzzleTroop.StatusEffect.Entangle);
        }
    }

    /// <summary>
    /// Returns the tracked effect for a status, creating it on first use or re-triggering the
    /// existing one. It returns null before InitCard, for a missing prefab, and for None or
    /// RandomPositive. Depths stack: with the group widget at depth 10 and two effects already
    /// running, the third effect is created at depth 12.
    /// </summary>
    public ParticleEffect StartParticleEffect(PuzzleTroop.StatusEffect statEffect, ParticleEffect effectPrefab)
    {
        if (RunningEffects == null)
        {
            return null;
        }

        if (effectPrefab == null)
        {
            return null;
        }

        if (statEffect == PuzzleTroop.StatusEffect.None ||
            statEffect == PuzzleTroop.StatusEffect.RandomPositive)
        {
            return null;
        }

        // A status that is already showing is pulsed instead of duplicated, keeping one entry per
        // status.
        ParticleEffect effect = GetRunningParticleEffectForStatEffect(statEffect);
        if (effect != null)
        {
            RefireParticleEffect(effect);
        }
        else
        {
            effect = ParticleEffect.Create(effectPrefab, this.EffectGroupWidget.transform, this.EffectGroupWidget, EffectGroupWidget.depth + RunningEffects.Count);
            RunningEffects[statEffect] = effect;
        }

        return effect;
    }

    /// <summary>
    /// Re-triggers the tracked effect for a status if one is alive, and otherwise does nothing.
    /// RunningEffects must already exist.
    /// </summary>
    void RefireParticleEffect(PuzzleTroop.StatusEffect statEffect)
    {
        ParticleEffect particle = GetRunningParticleEffectForStatEffect(statEffect);
        if (particle != null)
        {
            RefireParticleEffect(particle);
        }
    }

    /// <summary>
    /// Looks up a live effect, treating entries whose Unity object has been destroyed as absent. It
    /// reads RunningEffects directly, so InitCard must have run first.
    /// </summary>
    public ParticleEffect GetRunningParticleEffectForStatEffect(PuzzleTroop.StatusEffect statEffect)
    {
        if (RunningEffects.ContainsKey(statEffect))
        {
            ParticleEffect particle = RunningEffects[statEffect];
            if (particle != null && !particle.Equals(null))	// Unity Object's overloaded == operator; see https://docs.unity3d.com/ScriptReference/Object-operator_eq_eq.html
            {
                return particle;
            }
        }
        return null;
    }

    /// <summary>
    /// Fires the PulseTrigger parameter on the effect's Animator; an effect without an Animator is
    /// left as it is.
    /// </summary>
    void RefireParticleEffect(ParticleEffect particle, System.Action onCompleteAction = null)
    {
        Animator animator = particle.GetComponent<Animator>();
        if (animator)
        {
            animator.SetTrigger("PulseTrigger");
        }
    }

    /// <summary>
    /// Destroys the tracked effect for a status and removes its entry. It does nothing for a status
    /// with no live effect, for None or RandomPositive, and before InitCard.
    /// </summary>
    public void EndParticleEffect(PuzzleTroop.StatusEffect statEffect)
    {
        if (RunningEffects == null)
        {
            return;
        }

        //Invalid Stat Effect
        if (statEffect == PuzzleTroop.StatusEffect.None ||
            statEffect == PuzzleTroop.StatusEffect.RandomPositive)
        {
            return;
        }

        ParticleEffect effect = GetRunningParticleEffectForStatEffect(statEffect);
        if (effect != null)
        {
            ParticleEffect.Destroy(effect);
            RunningEffects.Remove(statEffect);
        }
    }

    /// <summary>
    /// Shows a status effect for one play-through and then removes it; the Blessed and Cursed
    /// cancellation uses this. It runs on GWGameState.Inst, so the wait and cleanup carry on even
    /// if this card is disabled first.
    /// </summary>
    public Coroutine FireParticleEffectOnce(PuzzleTroop.StatusEffect statusEffect, ParticleEffect effectPrefab)
    {
        return GWGameState.Inst.StartCoroutine(FireParticleEffectOnceAsync(statusEffect, effectPrefab));
    }

    IEnumerator FireParticleEffectOnceAsync(PuzzleTroop.StatusEffect statusEffect, ParticleEffect effectPrefab)
    {
        //Start the Effect
        ParticleEffect effect = StartParticleEffect(statusEffect, effectPrefab);
        // No effect could be started, or it has no particle systems to time.
        if (effect == null || effect.ParticleSystems == null)
        {
            yield break;
        }

        // Waits for the longest of the effect's LifeTime and every system's duration. For example,
        // LifeTime 1.5 with durations 2 and 0.5 waits 2 seconds.
        float waitTime = effect.LifeTime;
        for (int i = 0; i < effect.ParticleSystems.Length; ++i)
        {
            waitTime = Mathf.Max(waitTime, effect.ParticleSystems[i].main.duration);
        }

        yield return new WaitForSeconds(waitTime);

        //End the Effect
        EndParticleEffect(statusEffect);
    }

    private void OnRoundResultsOpened()
    {
        RemoveAllParticleEffects();
    }

    /// <summary>
    /// Destroys every live tracked effect, clears the dictionary and resets
    /// BurningAnimationCreated, so a later SetBurning or SetFaerieFire can start a new flame loop.
    /// Effects created directly by PlayCleanseEffect and PlaySummoningEffect are not in the
    /// dictionary, so this does not touch them.
    /// </summary>
    private void RemoveAllParticleEffects()
    {
        if (RunningEffects != null &&    
            !RunningEffects.Equals(null))
        {
            foreach (var running in RunningEffects)
            {
                if (running.Value != null &&        
                    !running.Value.Equals(null))    // Unity Object's overloaded == operator; see https://docs.unity3d.com/ScriptReference/Object-operator_eq_eq.html
                {
                    ParticleEffect.Destroy(running.Value);
                }
            }
            BurningAnimationCreated = false;
            //Clear the Dictionary
            RunningEffects.Clear();
        }
    }

    /// <summary>
    /// Shows the silence overlay on the mana area and swaps the spell power icon sprite while
    /// silenced.
    /// </summary>
    public void SetSilenced(bool value)
    {
        Silenced = value;
        if (ManaSilenceOverlay != null)
        {
            ManaSilenceOverlay.gameObject.SetActive(Silenced);
        }
        if (SpellPowerIcon != null)
        {
            SpellPowerIcon.spriteName = (value ? "silence_overlay" : "icon_skill_magic");
        }

        if (Silenced)
        {
            StartParticleEffect(PuzzleTroop.StatusEffect.Silence, SilenceEffectPrefab);
        }
        else 
        {
            EndParticleEffect(PuzzleTroop.StatusEffect.Silence);
        }
    }

    public void SetHuntersMark(bool value)
    {
        HuntersMark = value;
        if (HuntersMark)
        {
            StartParticleEffect(PuzzleTroop.StatusEffect.HuntersMark, HuntersMarkEffectPrefab);
        }
        else
        {
            EndParticleEffect(PuzzleTroop.StatusEffect.HuntersMark);
        }
    }

    /// <summary>
    /// Only toggles the disable overlay; this state has no particle effect.
    /// </summary>
    public void SetSpellDisabled(bool value)
    {
        SpellDisabled = value;
        //Disable Spell Overlay
        if (ManaDisableOverlay != null)
        {
            ManaDisableOverlay.gameObject.SetActive(SpellDisabled);
        }
    }

    public void SetDeathMark(bool value)
    {
        DeathMark = value;
        if (DeathMarkGroup != null)
        {
            DeathMarkGroup.gameObject.SetActive(value);
        }

        if (DeathMark)
        {
            StartParticleEffect(PuzzleTroop.StatusEffect.DeathMark, DeathMarkEffectPrefab);
        }
        else
        {
            EndParticleEffect(PuzzleTroop.StatusEffect.DeathMark);
        }
    }
 
    public void SetDisease(bool value)
    {
        Disease = value;

        if (Disease)
        {
            StartParticleEffect(PuzzleTroop.StatusEffect.Disease, DiseaseEffectPrefab);
        }
        else
        {
            EndParticleEffect(PuzzleTroop.StatusEffect.Disease);
        }
    }

    public void SetFrozen(bool value)
    {
        Frozen = value;

        if (FrozenGroup != null)
        {
            FrozenGroup.gameObject.SetActive(value);
        }

        if (Frozen)
        {
            StartParticleEffect(PuzzleTroop.StatusEffect.Frozen, FrozenEffectPrefab);
        }
        else
        {
            EndParticleEffect(PuzzleTroop.StatusEffect.Frozen);
        }
    }

    /// <summary>
    /// Web shows spell power as 0, and on removal restores the base SpellPower recorded by the
    /// firstTime call. Passing updateSpellPower as false skips both updates.
    /// </summary>
    public void SetWeb(bool value, bool updateSpellPower = true)
    {
        Web = value;

        if (WebGroup != null)
        {
            WebGroup.gameObject.SetActive(value);
        }

        if (Web)
        {
            if (updateSpellPower)
            {
                // This is not a firstTime call, so a change from a nonzero value pulses the icon.
                UpdateSpellPower(0);
            }
            StartParticleEffect(PuzzleTroop.StatusEffect.Web, WebEffectPrefab);
        }
        else
        {
            if (updateSpellPower)
            {
                UpdateSpellPower(SpellPower);
            }
            EndParticleEffect(PuzzleTroop.StatusEffect.Web);
        }
    }

    public void SetStun(bool value)
    {
        Stun = value;

        if (StunGroup != null)
        {
            StunGroup.gameObject.SetActive(value);
        }

        if (Stun)
        {
            StartParticleEffect(PuzzleTroop.StatusEffect.Stun, StunEffectPrefab);
        }
        else
        {
            EndParticleEffect(PuzzleTroop.StatusEffect.Stun);
        }
    }

    /// <summary>
    /// Shares the flame loop with burning, which draws FaerieFireHealth at an offset from the
    /// burning overlays.
    /// </summary>
    public void SetFaerieFire(bool value)
    {
        FaerieFire = value;
        if (FaerieFireHealth != null)
        {
            FaerieFireHealth.gameObject.SetActive(value);
        }

        if (FaerieFire)
        {
            StartCoroutine(DoBurningEffectAnimation());

            StartParticleEffect(PuzzleTroop.StatusEffect.FaerieFire, FaerieFireEffectPrefab);
        }
        else
        {
            EndParticleEffect(PuzzleTroop.StatusEffect.FaerieFire);
        }
    }

    /// <summary>
    /// Curse and blessing cancel each other. Cursing a blessed card removes both through
    /// PuzzleTroop, or clears Blessed locally when there is no troop, and plays the curse effect
    /// once without setting Cursed. Otherwise a new curse also strips positive statuses through
    /// PuzzleTroop and plays the cleanse effect.
    /// </summary>
    public void SetCursed(bool value)
    {
        if (value == true && Blessed == true)
        {
            //If we're taking away Blessed and adding Cursed, remove both
            if (this.PuzzleTroop != null)
            {
                this.PuzzleTroop.RemoveBlessed();
                this.PuzzleTroop.RemoveCursed();
            }
            else
            {
                // Local fallback. SetBlessed(false) does not call back into SetCursed, so there is
                // no loop.
                SetBlessed(false);
            }

            // Visual only: the effect is started, then ended after its duration by
            // FireParticleEffectOnce.
            FireParticleEffectOnce(PuzzleTroop.StatusEffect.Cursed, CursedEffectPrefab);
            return;
        }

        Cursed = value;
        if (Cursed)
        {
            StartParticleEffect(PuzzleTroop.StatusEffect.Cursed, CursedEffectPrefab);
            if (this.PuzzleTroop != null)
            {
                this.PuzzleTroop.RemovePositiveStatusEffects();
                PlayCleanseEffect();
            }
        }
        else
        {
            EndParticleEffect(PuzzleTroop.StatusEffect.Cursed);
        }
    }

    /// <summary>
    /// Each true call adds a stack, capped at the last index of BleedStackDamage, and the label
    /// shows the count one-based. Example: after a reset to -1, three calls give 0, 1 and 2 with
    /// labels 1, 2 and 3; with five entries the count stops at 4.
    /// </summary>
    public void SetBleed(bool value)
    {
        Bleed = value;
        BleedCountLabel.gameObject.SetActive(value);
        if (Bleed)
        {
            ++BleedCount;
            BleedCount = Mathf.Min(BleedCount, GWGameState.Inst.Features.BleedStackDamage.Length - 1); //Clamp to max
            StartParticleEffect(PuzzleTroop.StatusEffect.Bleed, BleedEffectPrefab);
            BleedCountLabel.text = HelperFunctions.LocalizeInt(BleedCount + 1);
            GWGameState.Inst.StartCoroutine(PulseIcon(BleedCountLabel));
        }
        else
        {
            BleedCount = -1;
            EndParticleEffect(PuzzleTroop.StatusEffect.Bleed);
        }
    }

    public void SetBarrier(bool value)
    {
        Barrier = value;
        if (BarrierGroup != null)
        {
            BarrierGroup.gameObject.SetActive(value);
        }

        if (Barrier)
        {
            StartParticleEffect(PuzzleTroop.StatusEffect.Barrier, BarrierEffectPrefab);
        }
        else
        {
            EndParticleEffect(PuzzleTroop.StatusEffect.Barrier);
        }
    }

    public void SetEnchanted(bool value)
    {
        Enchanted = value;
        if (EnchantedGroup != null)
        {
            EnchantedGroup.gameObject.SetActive(value);
        }

        if (Enchanted)
        {
            StartParticleEffect(PuzzleTroop.StatusEffect.Enchanted, EnchantedEffectPrefab);
        }
        else
        {
            EndParticleEffect(PuzzleTroop.StatusEffect.Enchanted);
        }
    }

    /// <summary>
    /// Tints the attack icon red while enraged and white otherwise. AttackIcon is used without a
    /// null check.
    /// </summary>
    public void SetEnraged(bool value)
    {
        Enraged = value;
        if (EnragedGroup != null)
        {
            EnragedGroup.gameObject.SetActive(value);
        }

        AttackIcon.color = value ? Color.red : Color.white;

        if (Enraged)
        {
            StartParticleEffect(PuzzleTroop.StatusEffect.Enraged, EnragedEffectPrefab);
        }
        else
        {
            EndParticleEffect(PuzzleTroop.StatusEffect.Enraged);
        }
    }

    public void SetSubmerged(bool value)
    {
        Submerged = value;
        if (SubmergedGroup != null)
        {
            SubmergedGroup.gameObject.SetActive(value);
        }

        if (Submerged)
        {
            StartParticleEffect(PuzzleTroop.StatusEffect.Submerged, SubmergedEffectPrefab);
        }
        else
        {
            EndParticleEffect(PuzzleTroop.StatusEffect.Submerged);
        }
    }

    /// <summary>
    /// Mirror of SetCursed. Blessing a cursed card cancels both and plays the blessing once.
    /// Otherwise a new blessing clears statuses through PuzzleTroop.RemoveStatusEffects and plays
    /// the cleanse effect.
    /// </summary>
    public void SetBlessed(bool value)
    {
        if (value == true && Cursed == true)
        {
            //If we're taking away Cursed and adding Blessed, remove both
            if (this.PuzzleTroop != null)
            {
                this.PuzzleTroop.RemoveCursed();
                this.PuzzleTroop.RemoveBlessed();
            }
            else
            {
                SetCursed(false);
            }

            FireParticleEffectOnce(PuzzleTroop.StatusEffect.Blessed, BlessedEffectPrefab);
            return;
        }

        Blessed = value;
        if (Blessed)
        {
            StartParticleEffect(PuzzleTroop.StatusEffect.Blessed, BlessedEffectPrefab);
            if (this.PuzzleTroop != null)
            {
                this.PuzzleTroop.RemoveStatusEffects();
                PlayCleanseEffect();
            }
        }
        else
        {
            EndParticleEffect(PuzzleTroop.StatusEffect.Blessed);
        }
    }
    #endregion

    #region QuickCast
    // --------------------------------
	// QUICKCAST Button State Functions
	// --------------------------------

	public void InitQuickCastButton(int slotIndex)
    {
        // Stores the slot and derives the controller icon as 3 minus SlotIndex, so slot 0 gets
        // icon value 3 and slot 3 gets value 0. The icon starts hidden.
        this._SlotIndex = slotIndex;
        this.QuickCastButton = (ControllerIconMapper.Icons)(3 - SlotIndex);

        this.QuickCastIcon.SetIcon(this.QuickCastButton);
        ShowQuickCastButton(false);
    }

    #endregion

    #region Init

    /// <summary>
    /// Runs the base init, hides the spell-ready effect, sets up the quick-cast icon for the
    /// current slot, decides whether to show the event point icon, resets status visuals and sets
    /// the gnome loot icon.
    /// </summary>
    protected override void InitCommon()
    {
        base.InitCommon();

        if (this.SpellReadyEffect != null)
        {
            this.SpellReadyEffect.gameObject.SetActive(false);
        }

        if (this.QuickCastIcon != null)
        {
            this.InitQuickCastButton(this.SlotIndex);
        }

        if (EventPointIcon != null)
        {
            // Requires a PuzzleTroop; cards without one hide the icon.
            EventPointIcon.gameObject.SetActive(this.PuzzleTroop != null && this.PuzzleTroop.PuzzlePlayer.PlayerIndex == 1 &&
                GWGameState.Inst.DoesKillingTroopGiveEventPoint(TroopProgress));
        }

        CommonCardInit();
        SetGnomeLootIcon(PuzzleTroop != null ? PuzzleTroop.IsTreasureGnome : false);
    }

    protected override void InitHero()
    {
        base.InitHero();
    }

    /// <summary>
    /// Creates the avatar child on first use, before the base hero init runs. It clips the head and
    /// hair parts only when avatar data exists for the owning player, then resets status visuals.
    /// </summary>
    protected override void InitHeroCommon()
    {
        if (this.Avatar == null)
        {
            // On later calls the existing avatar is reused instead of instantiating another.
            this.Avatar = gameObject.InstantiateChildGameObject(AvatarPrefab).GetComponent<Avatar>();
        }

        base.InitHeroCommon();

        if (this.PuzzleTroop != null &&
            this.PuzzleTroop.PuzzlePlayer != null &&
            this.PuzzleTroop.PuzzlePlayer.UserData != null &&
            this.PuzzleTroop.PuzzlePlayer.UserData.AvatarData != null)
        {
            ClipAvatarPartAbove(Avatar.PartIndex.Head);
            ClipAvatarPartAbove(Avatar.PartIndex.HeadGear);
            ClipAvatarPartAbove(Avatar.PartIndex.HairFront);
            ClipAvatarPartAbove(Avatar.PartIndex.HairBehindBase);
            ClipAvatarPartAbove(Avatar.PartIndex.HairBack);
        }

        CommonCardInit();
    }

    protected void SetGnomeLootIcon(bool isGnome)
    {
        if (GnomeLootIcon)
        {
            GnomeLootIcon.gameObject.SetActive(isGnome);
        }
    }

    /// <summary>
    /// Hides both mana overlays and turns off a fixed set of statuses. SetEntangled(false) and
    /// SetWeb(false) write the stored attack and spell power back to the labels, so those values
    /// should already be recorded with firstTime for the intended numbers to show.
    /// </summary>
    protected void CommonCardInit()
    {
        if (this.ManaSilenceOverlay != null)
        {
            this.ManaSilenceOverlay.gameObject.SetActive(false);
        }

        if (this.ManaDisableOverlay != null)
        {
            this.ManaDisableOverlay.gameObject.SetActive(false);
        }

        SetEntangled(false);
        SetHuntersMark(false);
        SetBurning(false);
        SetDisease(false);
        SetBarrier(false);
        SetDeathMark(false);
        SetFrozen(false);
        SetWeb(false);
        SetStun(false);
        SetEnchanted(false);
        SetFaerieFire(false);
    }

    #endregion

    #region Methods

    public void ShowQuickCastButton(bool show)
    {
        if (this.QuickCastIcon != null)
        {
            this.QuickCastIcon.gameObject.SetActive(show);
        }
    }

    public override void UpdateImage(bool showTroopImage)
    {
        base.UpdateImage(showTroopImage);

        if (this.SpellReadyEffect != null)
        {
            // 'ready' effect is visible if we are showing the spell image
            this.SpellReadyEffect.gameObject.SetActive(!showTroopImage);
        }
    }

    /// <summary>
    /// Mirrors a right-side card once. Position entries get x negated and left or right label
    /// alignment swapped, Direction entries get their x scale negated, Both gets both changes, and
    /// the avatar is mirrored in position and scale. Left-side cards and cards already flipped are
    /// left alone.
    /// </summary>
    public void FlipObjects(bool isLeftSide)
    {
        if (isLeftSide || hasFlippedCard)
        {
            return;
        }

        foreach (Flippable flip in Flippables)
        {
            if (flip.FlipType == Flippable.FlipTypes.Position || flip.FlipType == Flippable.FlipTypes.Both)
            {
                // The two-argument Vector3 constructor sets z to 0.
                flip.Target.transform.localPosition = new Vector3(-1 * flip.Target.transform.localPosition.x, flip.Target.transform.localPosition.y);

                UILabel label = flip.Target.GetComponent<UILabel>();
                if (label != null)
                {
                    // Labels with any other alignment, such as centred, keep it.
                    if (label.alignment == NGUIText.Alignment.Left || label.alignment == NGUIText.Alignment.Right)
                    {
                        if (label.alignment == NGUIText.Alignment.Right)
                        {
                            label.alignment = NGUIText.Alignment.Left;
                        }
                        else if (label.alignment == NGUIText.Alignment.Left)
                        {
                            label.alignment = NGUIText.Alignment.Right;
                        }
                    }
                }
            }

            if (flip.FlipType == Flippable.FlipTypes.Direction || flip.FlipType == Flippable.FlipTypes.Both)
            {
                flip.Target.transform.localScale = new Vector3(-1 * flip.Target.transform.localScale.x, flip.Target.transform.localScale.y);
            }
        }

        if (this.Avatar != null)
        {
            this.Avatar.transform.localScale = new Vector3(-1 * this.Avatar.transform.localScale.x, this.Avatar.transform.localScale.y);
            this.Avatar.transform.localPosition = new Vector3(-1 * this.Avatar.transform.localPosition.x, this.Avatar.transform.localPosition.y);
        }

        hasFlippedCard = true;
    }

    /// <summary>
    /// Scales the icon to 1.5 and back to 1, each step taking duration seconds, so a default pulse
    /// lasts 0.2 seconds.
    /// </summary>
    IEnumerator PulseIcon(UIWidget icon, float duration = .1f)
    {
        yield return HelperFunctions.ScaleTransform(icon.cachedTransform, 1.5f, duration, -1f, iTween.EaseType.linear);
        yield return HelperFunctions.ScaleTransform(icon.cachedTransform, 1f, duration, -1f, iTween.EaseType.linear);
    }

    /// <summary>
    /// Completes immediately; it only syncs EntangledGroup with the Entangled flag.
    /// </summary>
    IEnumerator PlayEntangleAnimation()
    {
        if (EntangledGroup != null)
        {
            if (Entangled == true)
            {
                EntangledGroup.gameObject.SetActive(true);
            }
            else
            {
                EntangledGroup.gameObject.SetActive(false);
            }
        }
        yield break;
    }

    /// <summary>
    /// Re-triggers the existing poison effect without creating one, and plays the poison sound
    /// through PuzzleTroop unless playSound is false.
    /// </summary>
    public void PlayPoisonEffect(bool playSound = true)
    {
        RefireParticleEffect(PuzzleTroop.StatusEffect.Poison);
        if (playSound)
        {
            PuzzleTroop.PlayStatusEffectSound(PuzzleTroop.StatusEffect.Poison);
        }
    }

    /// <summary>
    /// A one-off effect at fixed depth 150 under EffectsGroup, outside RunningEffects. The sound
    /// plays even without a prefab.
    /// </summary>
    public void PlayCleanseEffect()
    {
        if (CleanseEffectPrefab)
        {
            ParticleEffect.Create(CleanseEffectPrefab, EffectsGroup.transform, EffectGroupWidget, 150);
        }
        SoundManager.Inst.PlayByPath("Sounds/FX/Cleanse");
    }

    public void PlayBurningEffect(bool playSound = true)
    {
        RefireParticleEffect(PuzzleTroop.StatusEffect.Burning);
        if (playSound)
        {
            PuzzleTroop.PlayStatusEffectSound(PuzzleTroop.StatusEffect.Burning);
        }
    }

    /// <summary>
    /// Endless flame loop. One WaitForSeconds of 0.0625 seconds is reused, giving 16 frames per
    /// second of scaled time. It stops only when Unity stops this component's coroutines, for
    /// example when its GameObject is deactivated.
    /// </summary>
    IEnumerator DoBurningEffectAnimation()
    {
        // All three sprites must exist, because every frame writes to each of them.
        if (BurningHealth == null || BurningArmour == null || BurningAnimationCreated || FaerieFireHealth == null)
        {
            //Fire sprites aren't available yet or the animation is already running
            yield break;
        }

        BurningAnimationCreated = true;

        WaitForSeconds waitYield = new WaitForSeconds(.0625f);
        // Random start frame from 0 to 14, since the integer Range excludes its upper bound.
        BurningFrame = UnityEngine.Random.Range(0, 15);
        int faerieFireFlame = UnityEngine.Random.Range(0, 15);

        while (true)
        {
            string spriteName = "Burning" + BurningFrame.ToString("0000");

            BurningHealth.spriteName = spriteName;
            BurningArmour.spriteName = spriteName;

            BurningFrame = ((BurningFrame + 1) % 16);

            // Faerie fire uses the frame five after the new burning frame. For example, when
            // burning draws frame 12, BurningFrame becomes 13 and faerie fire draws frame 2.
            faerieFireFlame = ((BurningFrame + 5) % 16);

            FaerieFireHealth.spriteName = "Burning" + faerieFireFlame.ToString("0000");

            yield return waitYield;
        }
    }

    public void PlayDeathMarkEffect(bool playSound = true)
    {
        RefireParticleEffect(PuzzleTroop.StatusEffect.DeathMark);
        if (playSound)
        {
            PuzzleTroop.PlayStatusEffectSound(PuzzleTroop.StatusEffect.DeathMark);
        }
    }

    public void PlayDiseaseEffect(bool playSound = true)
    {
        RefireParticleEffect(PuzzleTroop.StatusEffect.Disease);
        if (playSound)
        {
            PuzzleTroop.PlayStatusEffectSound(PuzzleTroop.StatusEffect.Disease);
        }
    }

    /// <summary>
    /// Plays its sound by path rather than through PuzzleTroop.
    /// </summary>
    public void PlayFrozenEffect(bool playSound = true)
    {
        RefireParticleEffect(PuzzleTroop.StatusEffect.Frozen);
        if (playSound)
        {
            SoundManager.Inst.PlayByPath("Sounds/FX/Frozen");
        }
    }

    public void PlayWebEffect(bool playSound = true)
    {
        RefireParticleEffect(PuzzleTroop.StatusEffect.Web);
        if (playSound)
        {
            PuzzleTroop.PlayStatusEffectSound(PuzzleTroop.StatusEffect.Web);
        }
    }

    /// <summary>
    /// Stun only plays a sound here; no effect is re-triggered.
    /// </summary>
    public void PlayStunEffect()
    {
        PuzzleTroop.PlayStatusEffectSound(PuzzleTroop.StatusEffect.Stun);
    }

    /// <summary>
    /// Creates an SCML effect under the PuzzleUI at the troop's effects position and plays the
    /// consume sound. It needs a PuzzleTroop with a player and UI.
    /// </summary>
    public void PlayConsumeEffect()
    {
        SCMLEffect effect = SCMLEffect.CreateEffect(this.PuzzleTroop.PuzzlePlayer.PuzzleUI.transform, this.PuzzleTroop.EffectsPosition);
        effect.Init("ConsumeEffect", "PuzzleEffects1", 1f, 1f, 95);
        SoundManager.Inst.PlayByPath("Sounds/FX/Consume");
    }

    /// <summary>
    /// Like PlayCleanseEffect, this creates an untracked effect at depth 150 and plays its sound
    /// even without a prefab.
    /// </summary>
    public void PlaySummoningEffect()
    {
        if (SummonEffectPrefab)
        {
            ParticleEffect.Create(SummonEffectPrefab, EffectsGroup.transform, EffectGroupWidget, 150);
        }
        SoundManager.Inst.PlayByPath("Sounds/FX/Summoning");
    }

    /// <summary>
    /// Tints the systems named effect orange at half alpha and fires the Destroy trigger. It hands
    /// onDestroyAnimFinishedAction to the AnimatorNotifyOnStart behaviour, so the caller is told
    /// when that state starts. It does nothing when no barrier effect is live, and the effect stays
    /// tracked afterwards.
    /// </summary>
    public void PlayDestroyBarrierEffect(System.Action onDestroyAnimFinishedAction = null)
    {
        PuzzleTroop.StatusEffect statEffect = PuzzleTroop.StatusEffect.Barrier;
        ParticleEffect particle = GetRunningParticleEffectForStatEffect(statEffect);
        if (particle != null)
        {
            foreach (ParticleSystem system in particle.ParticleSystems)
            {
                if (system != null &&
                    system.name == "effect")
                {
                    var main = system.main;
                    main.startColor = new Color(1f, 0.6f, 0f, 0.5f);
                }
            }

            Animator animator = particle.GetComponent<Animator>();
            if (animator)
            {
                animator.SetTrigger("Destroy");
            }

            AnimatorNotifyOnStart destroyAnimFinishedNotifier = animator.GetBehaviour<AnimatorNotifyOnStart>();
            if (destroyAnimFinishedNotifier != null)
            {
                // Assigning replaces any earlier listener, including with null.
                destroyAnimFinishedNotifier.OnStartListener = onDestroyAnimFinishedAction;
            }
        }
    }

    /// <summary>
    /// Fires the Reactivate trigger on the live barrier effect's Animator, if both exist.
    /// </summary>
    public void ReactivateBarrierEffect()
    {
        PuzzleTroop.StatusEffect statEffect = PuzzleTroop.StatusEffect.Barrier;
        ParticleEffect particle = GetRunningParticleEffectForStatEffect(statEffect);
        if (particle != null)
        {
            Animator animator = particle.GetComponent<Animator>();
            if (animator)
            {
                animator.SetTrigger("Reactivate");
            }
        }
    }

    public void PlayBarrierEffect()
    {
        RefireParticleEffect(PuzzleTroop.StatusEffect.Barrier);
    }

    public void PlayEnchantedEffect(bool playSound = true)
    {
        RefireParticleEffect(PuzzleTroop.StatusEffect.Enchanted);
        if (playSound)
        {
            PuzzleTroop.PlayStatusEffectSound(PuzzleTroop.StatusEffect.Enchanted);
        }
    }

    /// <summary>
    /// Enraged only plays a sound here; its visuals come from SetEnraged.
    /// </summary>
    public void PlayEnragedEffect()
    {
        PuzzleTroop.PlayStatusEffectSound(PuzzleTroop.StatusEffect.Enraged);
    }

    public void PlaySubmergedEffect(bool playSound = true)
    {
        RefireParticleEffect(PuzzleTroop.StatusEffect.Submerged);
        if (playSound)
        {
            PuzzleTroop.PlayStatusEffectSound(PuzzleTroop.StatusEffect.Submerged);
        }
    }

    public void PlayFaerieFireEffect()
    {
        PuzzleTroop.PlayStatusEffectSound(PuzzleTroop.StatusEffect.FaerieFire);
    }

    public void PlayBlessedEffect()
    {
        RefireParticleEffect(PuzzleTroop.StatusEffect.Blessed);
    }

    public void PlayCursedEffect()
    {
        RefireParticleEffect(PuzzleTroop.StatusEffect.Cursed);
    }

    public void PlayBleedEffect()
    {
        RefireParticleEffect(PuzzleTroop.StatusEffect.Bleed);
    }

    #endregion

    #region Online/Offline Handling
    
    /// <summary>
    /// Ignored under the controller scheme or while menu input is blocked. With cheats enabled and
    /// a cheat panel present, the panel's state picks a debug action; otherwise the troop is
    /// selected through PuzzleUI.
    /// </summary>
    public override void OnClicked()
    {
        if (UICamera.currentScheme == UICamera.ControlScheme.Controller || Menu.InputBlocked)
        {
            return;
        }

        PuzzleUI pUI = this.PuzzleTroop.PuzzlePlayer.PuzzleUI;
        if (pUI.CheatButtonsPuzzle != null && GoWApplication.CHEATS)
        {
            //Do Cheat Button stuff
            switch(pUI.CheatButtonsPuzzle.State)
            {
                // Unknown states fall back to normal selection.
                default:
                case CheatButtonsPuzzle.CheatState.Normal:
                    pUI.OnTroopSelected(this);
                    break;
                case CheatButtonsPuzzle.CheatState.ChargeManaMode:
                    this.PuzzleTroop.DebugFillMana();
                    break;
                case CheatButtonsPuzzle.CheatState.ChargeManaAndCastMode:
                    this.PuzzleTroop.DebugFillMana();
                    pUI.OnCastButtonPressed(this.PuzzleTroop);
                    // One-shot: the panel returns to Normal after a single charge-and-cast.
                    pUI.CheatButtonsPuzzle.State = CheatButtonsPuzzle.CheatState.Normal;
                    break;
                case CheatButtonsPuzzle.CheatState.AddHealthMode:
                    this.PuzzleTroop.DebugHulkHealth();
                    break;
                case CheatButtonsPuzzle.CheatState.RemoveHealthMode:
                    this.PuzzleTroop.DebugNukeHealth();
                    break;
                case CheatButtonsPuzzle.CheatState.AddArmorMode:
                    this.PuzzleTroop.DebugHulkArmor();
                    break;
                case CheatButtonsPuzzle.CheatState.AddMagicMode:
                    this.PuzzleTroop.DebugHulkMagic();
                    break;
                case CheatButtonsPuzzle.CheatState.AddAttackMode:
                    this.PuzzleTroop.DebugHulkAttack();
                    break;
                case CheatButtonsPuzzle.CheatState.KillTroopMode:
                    DebugKill();
                    break;
                case CheatButtonsPuzzle.CheatState.StatusEffectMode:
                    PuzzleTroop.StatusEffect effect = pUI.CheatButtonsPuzzle.SelectedStatusEffect;
                    // None clears both status groups.
                    if (effect == PuzzleTroop.StatusEffect.None)
                    {
                        this.PuzzleTroop.RemoveStatusEffects();
                        this.PuzzleTroop.RemovePositiveStatusEffects();
                    }
                    else if (effect == PuzzleTroop.StatusEffect.RandomPositive)
                    {
                        //Don't do Random Positive Status Effect
                    }
                    else
                    {
                        this.PuzzleTroop.CauseStatusEffect(effect, 2);
                    }
                    break;
                case CheatButtonsPuzzle.CheatState.DrainMode:
                    this.PuzzleTroop.DebugDrainMana();
                    break;
                case CheatButtonsPuzzle.CheatState.TransformMode:
                    this.PuzzleTroop.GetPlayer().Transform(new List<int> { this.PuzzleTroop.GetTroopIndex() }, 6382, 20, true, GWGameState.Inst.IsArenaMode());
                    break;
            }
        }
        else
        {
            pUI.OnTroopSelected(this);
        }
    }

    /// <summary>
    /// Applies a flat 1000 damage through AdjustHealth, refreshes the health display and lets the
    /// UI check whether the game has ended.
    /// </summary>
    public void DebugKill()
    {
        this.PuzzleTroop.AdjustHealth(-1000, false, false);
        this.PuzzleTroop.UpdateHealthDisplay();
        this.PuzzleTroop.PuzzlePlayer.PuzzleUI.DebugCheckGameEnd();
    }

    #endregion

}
