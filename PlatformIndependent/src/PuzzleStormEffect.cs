/*
 * Shows a storm banner with a turns-left counter, lightning on each tick, animated entry and exit,
 * and toggleable help text. StartStormEffect sets the counter and runs the entry coroutine, and
 * the storm index it records picks the sprites, color and help strings. TickDownStorm is called
 * once per turn: it decrements the counter, then plays lightning or, at zero, the exit animation.
 * Awake records the resting heights of the gem and starblade; both entry and exit compute the
 * offscreen positions from them.
 */
using System.Collections;
using UnityEngine;

public class PuzzleStormEffect : MonoBehaviour
{
    private const string STORM_BACKGROUND_SPRITE_NAME_FORMAT = "storm{0}_bg";
    private const string GEM_SPRITE_NAME_FORMAT = "storm{0}_ball";
    private const string STARBURST_SPRITE_NAME_FORMAT = "storm{0}_starburst";
    private const string LIGHTNING_SPRITE_NAME_FORMAT = "lightning{0}";
    private const int NUM_LIGHTNING_FRAMES = 8;
    public const int DEFAULT_STORM_DURATION = 8;

    public UILabel TurnsRemainingLabel;
    public UISprite StormBackgroundSprite;
    public UISprite GemBackgroundSprite;
    public UISprite LightningSprite;
    public StarBlade GemStarblade;
    public GameObject HelpParent;
    public UILabel HelpTitle;
    public UILabel HelpMsg;
    public UIWidget StormParent;

    public bool HelpActive { get; private set; }

    private float GemBackgroundLocalHeight;
    private float StarburstLocalHeight;

    private int _stormTicksRemaining = 0;
    /// <summary>
    /// Every write refreshes the on-screen counter, so the label stays in step with the value.
    /// </summary>
    private int StormTicksRemaining
    {
        get
        {
            return _stormTicksRemaining;
        }
        set
        {
            _stormTicksRemaining = value;
            TurnsRemainingLabel.text = _stormTicksRemaining.LocalizeInt();
        }
    }
    private int StormIndex;

    public float LightningEffectDuration = 1f;
    public float LightningStartScale = 0.9f;
    public float StormBackgroundFadeInTime = 0.15f;
    public float StarburstMoveInTime = 0.5f;
    public float GemMoveInTime = 0.3f;
    /// <summary>
    /// The total entry animation time; with the defaults it is 0.15 + 0.5 + 0.3 = 0.95 s.
    /// </summary>
    public float Duration { get { return StormBackgroundFadeInTime + StarburstMoveInTime + GemMoveInTime; } }

    protected void Awake()
    {
        SetComponentsEnabled(false);
        LightningSprite.enabled = false;

        // Record starting locations for animation
        StarburstLocalHeight = GemStarblade.transform.localPosition.y;
        // These resting heights must be read before any animation moves the objects, because entry
        // and exit both offset from them.
        GemBackgroundLocalHeight = GemBackgroundSprite.transform.localPosition.y;

        HideStormHelp();
    }

    private void SetComponentsEnabled(bool enabled)
    {
        // Zero alpha on the parent hides the whole banner, while the starblade object is
        // deactivated separately.
        StormParent.alpha = enabled ? 1f : 0f;
        GemStarblade.gameObject.SetActive(enabled);
    }

    /// <summary>
    /// Returns true when the storm is over. A count already at 0 returns true without starting the
    /// exit again; from 2 it drops to 1, plays lightning and returns false, and from 1 it drops to
    /// 0, plays the exit and returns true.
    /// </summary>
    public bool TickDownStorm()
    {
        if (StormTicksRemaining <= 0)
        {
            return true;
        }

        StormTicksRemaining--;

        bool isRemoved = StormTicksRemaining <= 0;

        if (isRemoved)
        {
            RemoveStormEffect();
        }
        else
        {
            StartCoroutine(TickdownLightningEffect());
        }

        return isRemoved;
    }

    private IEnumerator TickdownLightningEffect()
    {
        // With the defaults each of the 8 frames lasts 1/8 = 0.125 s; each frame resets the scale
        // to 0.9 and grows it back to 1.
        float frameDelay = LightningEffectDuration / NUM_LIGHTNING_FRAMES;
        Vector3 startScale = new Vector3(LightningStartScale, LightningStartScale);

        LightningSprite.enabled = true;
        SoundManager.Inst.PlayByPath("Sounds/FX/ManaBurn.mp3");
        for (int i = 0; i < NUM_LIGHTNING_FRAMES; i++)
        {
            LightningSprite.spriteName = string.Format(LIGHTNING_SPRITE_NAME_FORMAT, i);
            LightningSprite.transform.localScale = startScale;
            yield return HelperFunctions.ScaleTransform(LightningSprite.cachedTransform, Vector3.one, frameDelay, -1f, iTween.EaseType.linear);
        }
        LightningSprite.enabled = false;
    }

    public Coroutine StartStormEffect(int stormColorIndex, int stormDuration)
    {
        // The counter is set before the coroutines stop; StopAllCoroutines ends this behaviour's
        // running entry, exit or lightning coroutines.
        StormTicksRemaining = stormDuration;
        StopAllCoroutines(); // In case another storm effect is being displayed
        return StartCoroutine(StartStormEffectAsync(stormColorIndex));
    }

    private IEnumerator StartStormEffectAsync(int stormColorIndex)
    {
        StormIndex = stormColorIndex;

        SetComponentsEnabled(false);
        LightningSprite.enabled = false;
        // Waits one frame with everything hidden before the sprites are swapped.
        yield return null;

        GemBackgroundSprite.spriteName = string.Format(GEM_SPRITE_NAME_FORMAT, StormIndex);
        StormBackgroundSprite.spriteName = string.Format(STORM_BACKGROUND_SPRITE_NAME_FORMAT, StormIndex);
        // The storm index is cast directly to GemColor, so it must be a valid GemColor value.
        GemStarblade.SetBackgroundSpriteColor(HelperFunctions.GemColorToColor((GemColor)StormIndex));

        StormBackgroundSprite.alpha = 0f;
        // Starts the gem one sprite height below its resting height, and the starblade twice its
        // base sprite height below, so both can slide up into place.
        GemBackgroundSprite.transform.localPosition = new Vector3(0f, GemBackgroundLocalHeight - GemBackgroundSprite.height);
        GemStarblade.transform.localPosition = new Vector3(0f, StarburstLocalHeight - GemStarblade.BaseSprite.height * 2);

        SetComponentsEnabled(true);

        // Each step is yielded, so the fade, starblade slide-in and bouncing gem drop-in play one
        // after another.
        yield return HelperFunctions.FadeWidget(StormBackgroundSprite, StormBackgroundSprite.alpha, 1f, StormBackgroundFadeInTime, -1f);
        SoundManager.Inst.PlayByPath("Sounds/FX/RevealCommon.mp3");

        Transform gemStarbladeTransform = GemStarblade.transform;
        yield return HelperFunctions.MoveToTransform(gemStarbladeTransform, new Vector3(gemStarbladeTransform.localPosition.x, StarburstLocalHeight), StarburstMoveInTime);
        yield return HelperFunctions.MoveToTransform(GemBackgroundSprite.cachedTransform, new Vector3(GemBackgroundSprite.cachedTransform.localPosition.x, GemBackgroundLocalHeight), GemMoveInTime, -1f, iTween.EaseType.easeInBounce);
    }

    public Coroutine RemoveStormEffect()
    {
        return StartCoroutine(RemoveStormEffectAsync());
    }

    private IEnumerator RemoveStormEffectAsync()
    {
        float gemOffscreenHeight = GemBackgroundLocalHeight - GemBackgroundSprite.height;
        float starburstOffscreenHeight = StarburstLocalHeight - GemStarblade.BaseSprite.height * 2;
        float starburstMoveDelay = GemMoveInTime / 2;

        // This move is not yielded, so the gem slides out at the same time as the starblade.
        HelperFunctions.MoveToTransform(GemBackgroundSprite.cachedTransform, new Vector3(GemBackgroundSprite.cachedTransform.localPosition.x, gemOffscreenHeight), GemMoveInTime, -1f, iTween.EaseType.easeOutCubic);
        Transform gemStarbladeTransform = GemStarblade.transform;
        yield return HelperFunctions.MoveToTransform(gemStarbladeTransform, new Vector3(gemStarbladeTransform.localPosition.x, starburstOffscreenHeight), StarburstMoveInTime, StarburstMoveInTime, iTween.EaseType.easeOutCubic);

        // Waits a further StarburstMoveInTime plus half of GemMoveInTime (0.5 + 0.15 = 0.65 s with
        // the defaults) before fading out the background.
        yield return new WaitForSeconds(StarburstMoveInTime + starburstMoveDelay);
        yield return HelperFunctions.FadeWidget(StormBackgroundSprite, StormBackgroundSprite.alpha, 0f, StormBackgroundFadeInTime, -1f);
    }

    /// <summary>
    /// Works as a toggle: calling it while help is shown hides it instead. The strings are looked
    /// up by "STORM" plus the storm index, for example "STORM3".
    /// </summary>
    public void ShowStormHelp()
    {
        if (HelpActive)
        {
            HideStormHelp();
            return;
        }
        HelpActive = true;
        HelpParent.SetActive(true);
        string title;
        string message;
        HelperFunctions.GetSpellHelpLocalizationStrings("STORM" + StormIndex, out title, out message);
        HelpTitle.TextId(title);
        HelpMsg.TextId(message);
    }

    public void HideStormHelp()
    {
        HelpParent.SetActive(false);
        HelpActive = false;
    }
}
