/*
 * Menu element around a UISlider that moves with the D-pad or mouse, scales a target transform by
 * the slider value, and can mirror a reflected value. Each Update nudges the slider while the
 * element is selected. It then either pushes the slider position out to the reflector while the
 * user is modifying it, or pulls the reflector's value back into the slider.
 */
using UnityEngine;

public class GWSlider : GWMenuChild {

    public UISlider Slider;
    public Transform SliderScaleTarget;
    public float SliderSensitivity = 1f;
    /// <summary>
    /// These are the scales at slider 0 and 1. With 1 and 2, a slider value of 0.5 gives a scale of
    /// 1.5.
    /// </summary>
    public Vector3 MinScaleTarget = Vector3.one;
    public Vector3 MaxScaleTarget = Vector3.one;

    public GWSliderReflector Reflector { get; set; }

    public bool UserModifying { get; protected set; }

    public float SliderValue {
        get { return Slider != null ? Slider.value : 0f; }
        set {
            if (Slider == null) {
                return;
            }
            Slider.value = value;
            SetSliderScaleTargetScale();
        }
    }

    protected virtual void Start() {
        // Any slider change, including drags, rescales the target.
        Slider.onChange.Add(new EventDelegate(SetSliderScaleTargetScale));
        Slider.onDragFinished += () => {
            Slider.enabled = true;
        };
    }

    protected override void Update() {
        base.Update();
        // Reset each frame and recomputed from this frame's input.
        UserModifying = false;
        var controller = GameInput.Inst.PrimaryController;
        if (Selected) {
            var toggledOn = controller.PressedButton == GameController.Buttons.DPadRight;
            var toggledOff = !toggledOn & controller.PressedButton == GameController.Buttons.DPadLeft;
            UserModifying = toggledOn | toggledOff;

            if (toggledOn) {
                // Each step is Time.deltaTime * SliderSensitivity, about 0.016 at 60 fps with
                // sensitivity 1.
                Slider.value += Time.deltaTime * SliderSensitivity;
            }
            if (toggledOff) {
                Slider.value -= Time.deltaTime * SliderSensitivity;
            }
        }
        // Holding the left mouse button anywhere also counts as modifying, so drags write through
        // to the reflector.
        UserModifying |= Input.GetMouseButton(0);

        if (Reflector != null && Selected) {
            float min = Reflector.MinValueReflector == null ? 0f : Reflector.MinValueReflector.FloatValue;
            float max = Reflector.MaxValueReflector == null ? 1f : Reflector.MaxValueReflector.FloatValue;
            if (UserModifying) {
                // Maps the 0 to 1 slider into min..max: with min 0 and max 10, a slider at 0.4
                // passes 4.
                Reflector.ValueReflector.SetFloatValuePercent(Mathf.Lerp(min, max, Slider.value));
            } else {
                // Otherwise the slider follows the reflected value, so 4 in 0..10 gives 0.4. Equal
                // min and max give 1 instead of dividing by zero.
                Slider.value = min == max ? 1f : (Reflector.ValueReflector.FloatValue - min) / (max - min);
            }
        }
    }

    public void SetSliderScaleTargetScale() {
        if (SliderScaleTarget == null) {
            return;
        }
        SliderScaleTarget.localScale = Vector3.Lerp(MinScaleTarget, MaxScaleTarget, Slider.value);
    }

    /// <summary>
    /// Disabled sliders ignore presses. A press-down selects this element in its menu when
    /// SelectOnPress is set.
    /// </summary>
    protected virtual void OnPress(bool isDown) {
        if (Disabled) {
            return;
        }

        if (isDown && SelectOnPress && Menu != null) {
            Menu.SelectedElement = this;
        }
    }
}
