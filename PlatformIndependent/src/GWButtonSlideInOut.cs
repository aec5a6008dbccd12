/*
 * Widens a button's background towards TargetWidth and fades its label in while the button is
 * hovered, kept open or selected with a joystick, and shrinks it back otherwise. Awake records the
 * starting width and picks the widget to scale and the label to fade. Each enable resets the
 * button and starts one looping coroutine that sets the width every frame until the object is
 * disabled.
 */
using System.Collections;
using UnityEngine;

public class GWButtonSlideInOut : GWButton
{
    public UIWidget TargetScaleObject;
    public UILabel TargetLabel; //NOTE; If this is null, we will set it below to the Label
    public int TargetWidth = 300;

    public bool RemainClosedUntilSelected = true;
    public bool AnimateLabelAlpha = true;
    public bool IsDisplayed { get { return gameObject.activeInHierarchy; } }
    public bool IsInitialised { get; protected set; }

    protected bool keepButtonOpen;

    protected int startWidth;
    protected Coroutine animateButtonCoroutine;
    
    protected bool openButton;

    // Use this for initialization
    protected void Awake()
    {
        openButton = false;

        if (TargetScaleObject == null)
            TargetScaleObject = Background;

        // Without a widget to scale nothing is initialised, so IsInitialised stays false and
        // OnEnable starts no animation.
        if (TargetScaleObject == null)
            return;

        if (TargetLabel == null)
            TargetLabel = Label;

        if (TargetLabel == null)
        {
            AnimateLabelAlpha = false;
        }
        else
        {
            // The label starts hidden and only becomes visible as the button opens.
            TargetLabel.alpha = 0;
        }

        startWidth = TargetScaleObject.width;

        // Negative target widths are replaced by 2.
        if (TargetWidth < 0)
            TargetWidth = 2;

        IsInitialised = true;

        // OnEnable is called here so the animation starts once initialisation is complete;
        // ClearCycleCoroutine keeps a second call from leaving two animations running.
        OnEnable();
    }

    protected void OnEnable()
    {
        if (IsInitialised)
        {
            ClearCycleCoroutine();

            ResetButton();
            animateButtonCoroutine = StartCoroutine( AnimateButtonAsync( 0.15f ) );
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        ClearCycleCoroutine();
    }

    protected void ClearCycleCoroutine()
    {
        if (animateButtonCoroutine != null)
        {
            StopCoroutine(animateButtonCoroutine);
            animateButtonCoroutine = null;
        }
    }

    public void ResetButton()
    {
        if (TargetLabel != null)
            TargetLabel.alpha = 0f;

        TargetScaleObject.width = startWidth;

        openButton = false;
    }

    protected IEnumerator AnimateButtonAsync( float duration = 0.15f, float displayTime = 5.0f )
    {
        WaitForEndOfFrame endOfFrame = HelperFunctions.waitForEndOfFrame;

        float currentMovementTimer = duration;

        bool hasOpened = false;

        while( true )
        {
            // The button opens on hover, after EnableKeepButtonOpen(true), or while it is selected
            // with joystick input.
            if( openButton || keepButtonOpen || ( Selected && GameController.PrimaryController.CurrentInputType == ControllerEvent.InputType.Joystick ) )
            {
                if( TargetScaleObject.width < TargetWidth )
                {
                    currentMovementTimer -= Time.deltaTime;
                    // The timer counts down while opening and up while closing, and percentage
                    // maps it onto the width: 1 gives startWidth and 0 gives TargetWidth. The
                    // label alpha runs the opposite way.
                    float percentage = Mathf.SmoothStep( 0f, 1f, currentMovementTimer / duration );

                    TargetScaleObject.width = (int)Mathf.Lerp( TargetWidth, startWidth, percentage );
                    if( AnimateLabelAlpha )
                    {
                        TargetLabel.alpha = 1f - percentage;
                    }
                }
                else if( hasOpened )
                {
                    hasOpened = true;
                    TargetScaleObject.width = TargetWidth;
                }
            }
            else if( RemainClosedUntilSelected )
            {
                // Only reached when RemainClosedUntilSelected is true; otherwise the button keeps
                // its current width once the open conditions stop.
                if( TargetScaleObject.width > startWidth )
                {
                    currentMovementTimer += Time.deltaTime;
                    float percentage = Mathf.SmoothStep( 0f, 1f, currentMovementTimer / duration );

                    TargetScaleObject.width = (int)Mathf.Lerp( TargetWidth, startWidth, percentage );
                    if( AnimateLabelAlpha )
                    {
                        TargetLabel.alpha = 1f - percentage;
                    }
                }
                else if( !hasOpened )
                {
                    hasOpened = false;
                    TargetScaleObject.width = startWidth;
                }
            }

            yield return endOfFrame;
        }
    }

    public void EnableKeepButtonOpen(bool enable)
    {
        keepButtonOpen = enable;
    }
    
    protected override void OnHover(bool isOver)
    {
        base.OnHover(isOver);

        // The hover state is stored for the coroutine, which reads it on its next frame.
        openButton = isOver;
    }
}
