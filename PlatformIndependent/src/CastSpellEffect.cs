/*
 * Plays the banner animation shown when a troop or hero casts a spell, for one side of the puzzle
 * board. Init(player, troop, soundPath) loads the spell name, the portrait or hero avatar, the
 * cast sound and the panel and troop id, and sets StartEffect. Update, or a direct call when the
 * object is inactive, turns that flag into Init(), which works out slide positions, mirrors for
 * the right side and restarts the PlayEffect coroutine. PlayEffect spawns a particle effect,
 * slides and fades the name and portrait, then deactivates the object and clears EffectPlaying.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
public class CastSpellEffect : MonoBehaviour {
    public enum Directions
    {
        Left = 0,
        Right = 1
    }

    public UIWidget TroopGroup;
    public UITexture TroopImage;
    public Avatar AvatarPrefab;

    public float ImageWidth;
    public float ImageStartPosition;
    public float ImageEndPosition;

    public UISprite FadeLinesGroup;

    public UILabel SpellName;
    public float SpellStartPosition;
    public float SpellEndPosition;

    public Directions Direction;
	/// <summary>
	/// Request flag polled by Update; setting it to true makes the next Update call Init() and
	/// start the animation.
	/// </summary>
	public bool StartEffect;

    public ParticleEffect EffectPlayerSpellPrefab;
    public Vector3 PlayerSpellEffectPosition;
    public ParticleEffect EffectAISpellPrefab;
    public Vector3 AISpellEffectPosition;
    public ParticleEffect[] CenterCastSpellPrefabs;
    public Vector3 CenterSpellEffectPosition;

    public const float EffectLifeTime = 1.48f;
    const float timeBeforeFade = 1.1f;
    const float effectFadeDuration = 0.13f;
    const float portraitEnterDuration = 0.2f;
    const float portraitStillDuration = 0.3f;
    const float AVATAR_X_POS = 340;
    const float AVATAR_Y_POS = 0;
    /// <summary>
    /// Defaults to portraitStillDuration (0.3 s).
    /// </summary>
    public float FadeLinesDuration = portraitStillDuration;
    /// <summary>
    /// Delay before the particle Animator gets its "Stop" flag; defaults to timeBeforeFade (1.1 s).
    /// </summary>
    public float ParticleFadeTimeSecs = timeBeforeFade;

    /// <summary>
    /// Handle of the running PlayEffect, kept so that a new Init() can stop it before starting
    /// again.
    /// </summary>
    Coroutine isPlayingCoroutine;
    /// <summary>
    /// +1 for Left and -1 for Right. X positions are set for the left side and multiplied by this
    /// to mirror them for the right.
    /// </summary>
    float DirectionMult = 1f;
    UIPanel panel;
    public bool EffectPlaying { get; protected set; }
    int troopId;
    bool CastFromCenter;
    /// <summary>
    /// Troop ids whose spells play from the centre, read from the game state features. A troop's
    /// position in this array also picks its centre particle prefab.
    /// </summary>
    int[] CastFromCenterTroopIds;
    public Avatar Avatar { get; set; }

    /// <summary>
    /// Starts hidden. The effect only becomes visible when Init() activates it.
    /// </summary>
    void Awake() {
        gameObject.SetActive(false);
        EffectPlaying = false;
    }

    /// <summary>
    /// Second stage of setup, reached through Update once StartEffect is set. Stops any animation
    /// still running so that two PlayEffect coroutines never move the same widgets.
    /// </summary>
    public void Init() {
        if(panel != null) {
            // compute starting and ending positions from the panel widths 
            Vector2 panelDims = panel.GetWindowSize();
            float scale = panel.transform.localScale.x;
            // A zero scale is treated as 1 to avoid dividing by zero.
            scale = scale == 0f ? 1f : scale;
            // Half the panel width in local units. For example, a 1136-wide panel at scale 1 with
            // ImageWidth 200 gives halfWidth 568, ImageStartPosition -768 (fully off-screen left)
            // and ImageEndPosition -468 (half the image inside the edge).
            float halfWidth = panelDims.x * 0.5f / scale;
            ImageStartPosition = -(halfWidth + ImageWidth);
            ImageEndPosition = -(halfWidth - (ImageWidth * 0.5f));
        }
        gameObject.SetActive(true);
        DirectionMult = Direction == Directions.Left ? 1f : -1f;
        Vector3 newScale = TroopImage.transform.localScale;
        // Flips the portrait horizontally for the right-hand player so it faces the board.
        newScale.x = Direction == Directions.Left ? 1 : -1;
        TroopImage.transform.localScale = newScale;
        if(isPlayingCoroutine != null) {
            iTween.Stop(gameObject, true);
            StopCoroutine(isPlayingCoroutine);
            isPlayingCoroutine = null;
        }
        isPlayingCoroutine = StartCoroutine(PlayEffect());
    }

    /// <summary>
    /// Player index 0 casts from the left, any other index from the right. The spell name comes
    /// from the hero's tempered weapon name when one exists, otherwise from the troop's spell data.
    /// </summary>
    public void Init(PuzzlePlayer player, PuzzleTroop troop, string overridePlaySoundPath = null) {
        StartEffect = true;
        Direction = (player.PlayerIndex == 0 ? Directions.Left : Directions.Right);

        SpellName.text = string.Empty; 
        if(troop.IsHero && troop.TroopProgress is GWHeroDataProgress && troop.TroopProgress.UserData != null) {
            Weapon weapon = (troop.TroopProgress as GWHeroDataProgress).GetWeapon();
            if(weapon != null) {
                SpellName.TextId(weapon.GetTemperedName(troop.TroopProgress.UserData));
            }
        }
        // Covers both a non-hero troop and a hero whose weapon gave no name.
        if(string.IsNullOrEmpty(SpellName.text)) {
            SpellName.TextId(troop.GetSpellData().Name);
        }

        panel = player.PuzzleUI != null ? player.PuzzleUI.Panel : null;
        troopId = troop.Id;
        CastFromCenterTroopIds = GWGameState.Inst.Features.SpellCastEffectFromCentreTroopIds;
        // Without a configured id list this block does not touch CastFromCenter.
        if(CastFromCenterTroopIds != null && CastFromCenterTroopIds.Length > 0) {
            CastFromCenter = Array.FindIndex(GWGameState.Inst.Features.SpellCastEffectFromCentreTroopIds, el => {
                return el == troop.Id;
            }) != -1;
        } 
 
        // Heroes show the player's avatar, created once from AvatarPrefab and reused on later
        // casts, instead of the troop texture.
        if (troop.IsHero) {
            if ( this.Avatar == null ) {
                GameObject newAvatarObj = Instantiate( AvatarPrefab.gameObject );
                this.Avatar = newAvatarObj.GetComponent<Avatar>();
                this.Avatar.SetDepth(50);
            }
            this.Avatar.gameObject.SetActive( true );
            float avatarXPos = CastFromCenter ? 0 : AVATAR_X_POS;
            // For centre casts the avatar sits below by one image height and at x 0. Side casts
            // place it at ±340 with the sign chosen by Direction.
            float avatarYPos = CastFromCenter ? -this.TroopImage.height : AVATAR_Y_POS;
            this.Avatar.Init( player.UserData, TroopGroup.transform, (Direction==Directions.Left)?-avatarXPos:avatarXPos, avatarYPos, 2f );
            this.Avatar.Alpha = 1f;
            // Mirrors the avatar on the right side by negating its x scale.
            this.Avatar.transform.localScale = (Direction==Directions.Left)? this.Avatar.transform.localScale : 
                 new Vector3( -this.Avatar.transform.localScale.x, this.Avatar.transform.localScale.y);
            this.TroopImage.gameObject.SetActive( false );
            // The default hero sound appends "_Spell" and a random suffix from 0 to 3 (the integer
            // Random.Range excludes its upper bound) to the player's sound file.
            SoundManager.Inst.PlayByPath( string.IsNullOrEmpty(overridePlaySoundPath) ? player.UserData.GetSoundFile(-1,-1) + "_Spell" + UnityEngine.Random.Range(0, 4) : overridePlaySoundPath);
        }
        else {
            if ( this.Avatar != null ) {
                this.Avatar.gameObject.SetActive(false);
            }
            this.TroopImage.gameObject.SetActive( true );
            string fileBase = troop.TroopProgress.TroopData.FileBase;
            // The texture is fitted into the widget, anchored bottom-left, in the callback once
            // the texture is set.
            this.TroopImage.SetTextureName( HelperFunctions.GetTroopTextureFilePath( fileBase ), fileBase, false, false, new Rect(), () => {
                this.TroopImage.FitInWidget(HelperFunctions.GetTroopTextureFilePath(fileBase), fileBase, GWTextureManager_UITextureExtensions.HorizontalAnchor.Left, GWTextureManager_UITextureExtensions.VerticalAnchor.Bottom);
                }, false );
            SoundManager.Inst.PlayByPath( string.IsNullOrEmpty(overridePlaySoundPath) ? string.Format("Sounds/Troops/{0}", troop.TroopProgress.TroopData.SoundCastSpell) : overridePlaySoundPath);
            if(CastFromCenter) {
                // Uses half the panel height as an extra offset when a panel from PuzzleUI is present.
                TroopGroup.transform.localPosition = new Vector3(0f, -this.TroopImage.height - (panel != null ? panel.height * 0.5f : 0f));
            } 
        }

        // An inactive object gets no Update calls, so Update is run here to consume StartEffect,
        // which then activates the object through Init().
        if(!this.gameObject.activeSelf){
            Update();
        }
    }

    /// <summary>
    /// Waits waitTime seconds, then sets the Animator's "Stop" parameter, if the Animator still
    /// exists, so its exit animation plays.
    /// </summary>
    public System.Collections.IEnumerator EndParticleEffect(Animator animator,float waitTime) {

        yield return new WaitForSeconds(waitTime);

        if(animator)
        animator.SetBool("Stop",true);
        
    }
    
    IEnumerator PlayEffect()
    {
        ParticleEffect particle = null;
        // Centre prefab is chosen by the troop's index in the id list, wrapped by the prefab
        // count. For example, index 4 with 3 prefabs uses prefab 1.
        if(CastFromCenter) {
            int index = Array.FindIndex(CastFromCenterTroopIds, el => {
                return el == troopId;
            });
            if(index > -1) {
                index %= CenterCastSpellPrefabs.Length;
                particle = ParticleEffect.Create(CenterCastSpellPrefabs[index], FadeLinesGroup.transform, FadeLinesGroup, FadeLinesGroup.depth);
                particle.transform.localPosition = CenterSpellEffectPosition;
            }
        }
        // Falls back to the side prefab when there is no centre cast or the troop id was not
        // found.
        if(particle == null) {
            if(Direction == Directions.Left && EffectPlayerSpellPrefab)
            {
                particle = ParticleEffect.Create(EffectPlayerSpellPrefab, FadeLinesGroup.transform, FadeLinesGroup, FadeLinesGroup.depth);
                particle.transform.localPosition = PlayerSpellEffectPosition;
            }
            else if(Direction == Directions.Right && EffectAISpellPrefab)
            {
                particle = ParticleEffect.Create(EffectAISpellPrefab, FadeLinesGroup.transform, FadeLinesGroup, FadeLinesGroup.depth);
                particle.transform.localPosition = AISpellEffectPosition;
            }
        }
        if(particle)
        {
            Animator animator = particle.GetComponent<Animator>();
            if(animator)
            {
                animator.SetBool("Stop", false);
                StartCoroutine(EndParticleEffect(animator, ParticleFadeTimeSecs));
            }
        }

        SpellName.alpha = 1;
        SpellName.transform.localPosition = new Vector3(SpellStartPosition * DirectionMult, SpellName.transform.localPosition.y);
        List<Coroutine> runningCoroutines = new List<Coroutine>();
        // The name slides in over 0.2 s. Its fade waits timeBeforeFade (1.1 s) and then lasts
        // effectFadeDuration (0.13 s). Both run alongside the portrait motion below.
        runningCoroutines.Add(HelperFunctions.MoveToTransform(SpellName.transform, new Vector3(SpellEndPosition * DirectionMult, SpellName.transform.localPosition.y), portraitEnterDuration));
        runningCoroutines.Add(HelperFunctions.FadeWidget(SpellName, SpellName.alpha, 0, effectFadeDuration, timeBeforeFade));

        // The point 70% of the way from start to end. With start -768 and end -468 this gives
        // -558, negated on the right side.
        float midX = (ImageStartPosition + ((ImageEndPosition - ImageStartPosition) * 0.7f)) * DirectionMult;
        TroopImage.alpha = 1;

        float fadeDelay = 0f;
        if(CastFromCenter) {
            TroopGroup.transform.localPosition = new Vector3( 0, -this.TroopImage.height );
            
            // Centre casts rise from one image height below to one image height above over 0.5 s.
            // The fade then waits 0.9 s (0.6 plus portraitStillDuration).
            yield return HelperFunctions.MoveTransform(TroopGroup.transform, new Vector3(0, this.TroopImage.height), 0.5f, -1f, iTween.EaseType.easeInOutSine);

            fadeDelay = 0.6f + portraitStillDuration;
        }else {
            TroopGroup.transform.localPosition = new Vector3(ImageStartPosition * DirectionMult, -40);

            // Side casts dash to the 70% point in 0.2 s, then ease the remaining distance over 0.6
            // s before fading.
            yield return HelperFunctions.MoveToTransform(TroopGroup.transform, new Vector3(midX, TroopGroup.transform.localPosition.y), portraitEnterDuration);
            yield return HelperFunctions.MoveToTransform(TroopGroup.transform, new Vector3(ImageEndPosition * DirectionMult, TroopGroup.transform.localPosition.y), 0.6f);

            fadeDelay = 0.6f;
        }

        if ( this.Avatar != null ) {
            iTween.FadeTo (this.Avatar.gameObject, iTween.Hash ("alpha", 0f, "time", effectFadeDuration, "delay", fadeDelay ) );
        }
        runningCoroutines.Add(HelperFunctions.FadeWidget(TroopImage, TroopImage.alpha, 0, effectFadeDuration, fadeDelay));

        // Waits for the name and portrait coroutines to finish, plus a quarter second, before
        // hiding the object and clearing the handle.
        for (int i = 0; i < runningCoroutines.Count; i++)
        {
            yield return runningCoroutines[i];
        }
        yield return HelperFunctions.WaitQuarterSecond;

        EffectPlaying = false;
        this.gameObject.SetActive(false);
        isPlayingCoroutine = null;
    }
    void Update()
    {
        if (StartEffect)
        {
            StartEffect = false;
            EffectPlaying = true;
            Init();
        }
    }
}
