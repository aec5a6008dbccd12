/*
 * Base for components that react to the quality level. Awake subscribes to
 * HelperFunctions.OnQualityChanged and applies the current percent at once, and OnDestroy
 * unsubscribes. Each change clamps the percent to 0–1 and tells DoAction whether it reaches
 * ThreasholdPercent.
 */
using UnityEngine;

public abstract class QualityModifierBase : MonoBehaviour {
    public float ThreasholdPercent = -1f;
    protected float currentPercent;

    protected virtual void Awake() {
        HelperFunctions.OnQualityChanged += OnQualityChanged;
        OnQualityChanged(HelperFunctions.GetCurrentQualityPercent());
    }

    protected void OnDestroy() {
        HelperFunctions.OnQualityChanged -= OnQualityChanged;
    }

    protected void OnQualityChanged(float percent) {
        currentPercent = Mathf.Clamp01(percent);

        bool threasholdReached = ThreasholdReached(currentPercent);
        DoAction(threasholdReached);
    }

    protected bool ThreasholdReached(float percent) {
        // With the default threshold of -1, every clamped percent passes, so DoAction always
        // receives true.
        return percent >= ThreasholdPercent;
    }

    protected virtual void DoAction(bool threasholdReached) {

    }
}
