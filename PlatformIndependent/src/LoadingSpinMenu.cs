/*
 * Spinner loading screen that cycles eight sprite frames on a fixed wait, and fades and scales its
 * clock sprite in and out. AnimateIn and AnimateOut run on GWMenuSuperSystem's coroutine runner,
 * and each one stops the other's running coroutine. Skip raises a flag for the rest of the frame,
 * and the fade and scale helpers read that flag.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Loading Spin menu
/// This is primarily meant to demonstrate utilizing the actions/yields
/// for animations
/// </summary>
public class LoadingSpinMenu : LoadingMenu
{
    public UISprite ClockSprite;
    private const int NUM_FRAMES = 8;
    private int CurFrame;
    /// <summary>
    /// Guards Animate so that a second call exits at once instead of starting a second frame loop.
    /// </summary>
    private bool Animating = false;
    private bool skip = false;
    private Coroutine AnimateInCoroutine;
    private Coroutine AnimateOutCoroutine;
    private string[] spriteNames;

    protected override void Start()
    {
        this.StartCoroutine(Animate());
    }

    public IEnumerator Animate()
    {
        if (Animating)
            yield break;
        Animating = true;
        // The fade-in runs only if the object is already active in the hierarchy.
        if (this.gameObject.activeInHierarchy)
            AnimateIn();

        // The frame names spinner0 to spinner7 are built once and then reused.
        if(this.spriteNames == null)
        {
            this.spriteNames = new string[NUM_FRAMES];
            for (int i = 0; i < NUM_FRAMES; i++)
            {
                this.spriteNames[i] = string.Format("spinner{0}", i);
            }
        }

        while (true)
        {
            this.ClockSprite.spriteName = this.spriteNames[this.CurFrame];
            yield return HelperFunctions.WaitZeroPointThreeFiveSeconds;
            // Wraps after the last frame, so 7 goes back to 0.
            CurFrame = (CurFrame + 1) % NUM_FRAMES;
        }
    }
    public Coroutine AnimateIn(float duration = 0.15f)
    {
        // Started on GWMenuSuperSystem rather than on this object, so the coroutine can run while
        // this object is inactive and can activate it.
        this.AnimateInCoroutine = GWMenuSuperSystem.Inst.StartCoroutine(this.AnimateInAsync(duration));
        return AnimateInCoroutine;
    }
    public IEnumerator AnimateInAsync(float duration = 0.3f)
    {
        // Stops any running fade-out and waits on one Skip, whose flag stays raised until the end
        // of that frame.
        if(this.AnimateOutCoroutine != null)
        {
                    GWMenuSuperSystem.Inst.StopCoroutine(this.AnimateOutCoroutine);
                    yield return this.Skip();
        }
        this.AnimateOutCoroutine = null;

        float startScale = 0.3f;
        // Starts at 0.3 scale and at most 0.2 alpha, then fades to 1 and scales to 1 with an
        // easeOutBack ease.
        float startAlpha = Mathf.Min(this.ClockSprite.alpha, 0.2f);
        this.ClockSprite.transform.localScale = new Vector3( startScale, startScale, startScale);
        this.ClockSprite.alpha = startAlpha;

        this.gameObject.SetActive(true);
        HelperFunctions.FadeWidget( this.ClockSprite, startAlpha, 1f, duration, -1f, ()=> this.skip );
        HelperFunctions.ScaleTransform( this.ClockSprite.transform, 1f, duration, -1f, iTween.EaseType.easeOutBack, null, ()=>this.skip );
        this.AnimateInCoroutine = null;
    }
    public Coroutine AnimateOut(float duration = 0.15f)
    {
        this.AnimateOutCoroutine = GWMenuSuperSystem.Inst.StartCoroutine(this.AnimateOutAsync(duration));
        return AnimateOutCoroutine;
    }
    public IEnumerator AnimateOutAsync(float duration = 0.15f)
    {
        if(this.AnimateInCoroutine != null)
        {
                    GWMenuSuperSystem.Inst.StopCoroutine(this.AnimateInCoroutine);
                    yield return this.Skip();
        }
        this.AnimateInCoroutine = null;
        HelperFunctions.FadeWidget( this.ClockSprite, this.ClockSprite.alpha, 0f, duration, -1f, ()=> this.skip );
        yield return HelperFunctions.ScaleTransform( this.ClockSprite.transform, 1f, duration, -1f, iTween.EaseType.easeInCubic, null, ()=>this.skip );
        // The object is deactivated only after the scale tween it waited on has finished.
        this.gameObject.SetActive(false);
        this.AnimateOutCoroutine = null;
    }
    public Coroutine Skip()
    {
        this.skip = true;
        // The flag is cleared at the end of the current frame.
        return HelperFunctions.DoActionAtEndOfFrame(() => this.skip = false);
    }

    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        // Returns whether this object is active and never calls the base handler.
        return this.gameObject.activeSelf;
    }
}//LoadingSpinMenu
