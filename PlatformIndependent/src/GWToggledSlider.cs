/*
 * A slider that runs its base per-frame behaviour only while Activated, and swaps between two
 * highlight sets according to that flag. Awake stores the inherited Highlight and ButtonHighlight
 * as the active pair, then deactivates, which installs the Inactive pair. Each frame,
 * CheckSelected shows or hides the current pair when selection changes. Releasing a press disables
 * the inner Slider component.
 */
using UnityEngine;

public class GWToggledSlider : GWSlider
{
    private bool _activated;
    public bool Activated
    {
        get { return _activated; }
        set { SetActivated(value); }
    }

    public UISprite InactiveHightlight;
    public ButtonHighlight InactiveButtonHighlight;

    private UISprite ActiveHightlight;
    private ButtonHighlight ActiveButtonHightlight;
    private bool previousWasSelected;

    private void Awake()
    {
        ActiveButtonHightlight = ButtonHighlight;
        ActiveHightlight = Highlight;
        previousWasSelected = false;
        SetActivated(false);
    }

    protected override void Update()
    {
        CheckSelected();

        if (!Activated)
            return;

        base.Update();
    }

    private void CheckSelected()
    {
        // True only on frames where Selected differs from the previous frame, so the highlights
        // are touched only when selection changes.
        if ((Selected && !previousWasSelected) || (!Selected && previousWasSelected))
        {
            if (Highlight != null)
                Highlight.gameObject.SetActive(Selected);
            if (ButtonHighlight != null)
                ButtonHighlight.Active = Selected;
        }

        previousWasSelected = Selected;
    }

    private void SetActivated(bool value)
    {
        _activated = value;

        // Hides the outgoing highlight pair before the swap so it does not stay visible after
        // being replaced.
        if (Highlight != null)
            Highlight.gameObject.SetActive(false);
        if (ButtonHighlight != null)
            ButtonHighlight.Active = false;

        Highlight = _activated ? ActiveHightlight : InactiveHightlight;
        ButtonHighlight = _activated ? ActiveButtonHightlight : InactiveButtonHighlight;

        if (Highlight != null)
            Highlight.gameObject.SetActive(Selected);
        if (ButtonHighlight != null)
            ButtonHighlight.Active = Selected;
    }

    protected override void OnClick()
    {
        // don't allow change of prev/next menus
    }

    protected override void OnPress(bool isDown)
    {
        // pass the press control onto the sub-slider if we press the activation button
        base.OnPress(isDown);

        // this will be the second call when the button is released after being pressed
        if (!isDown)
        {
            // Runs on release, after the base press handling. The press itself reaches the base
            // class unchanged.
            Slider.enabled = false;
        }
    }
}
