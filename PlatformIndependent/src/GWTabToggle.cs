/*
 * Toggle that opens or closes a linked GWTabPanel when toggled, and shows a DisabledSprite while
 * disabled.
 */
using UnityEngine;

public class GWTabToggle : GWToggle {

    public GWTabPanel ActivatedPanel;
    public UISprite DisabledSprite;

    public override bool Disabled {
        get {
            return _Disabled;
        }
        set {
            // Acts only when the value changes, so repeated sets don't touch the sprite.
            if (value != _Disabled) {
                _Disabled = value;

                if (DisabledSprite != null) {
                    DisabledSprite.gameObject.SetActive(_Disabled);
                }
            }
        }
    }

    protected override void Awake() {
        base.Awake();
        // Subscribed in Awake and removed in OnDestroy, so each instance handles its toggles once.
        OnToggle += ToggleTab;
    }
    protected override void OnDestroy() {
        base.OnDestroy();
        OnToggle -= ToggleTab;
    }

    public void ToggleTabPublic(bool toggledOn) {
        ToggleTab(toggledOn);
    }

    protected virtual void ToggleTab(bool toggledOn) {
        if (ActivatedPanel == null) {
            return;
        }

        if (toggledOn) {
            ActivatedPanel.Activate();
        } else {
            // Turning off hides the panel and lets Deactivate store its selection.
            ActivatedPanel.gameObject.SetActive(false);
            ActivatedPanel.Deactivate();
        }
    }
}
