using UnityEngine;

/// <summary>
/// This class should be used to drive a slider using GWObjectPropertyReflectors,
/// which hook the slider to specific game data. One of the reflectors should define
/// the value, and the other two should define the min and max values - this allows
/// us to drive the slider using seperate min and max values such as might come from
/// an XML file.
/// </summary>
public class GWSliderReflector : MonoBehaviour
{
    /// <summary>
    /// The reflector for the slider's current value.
    /// </summary>
    public GWObjectPropertyReflector ValueReflector;

    /// <summary>
    /// The reflector for the lower limit for slider value.
	/// A missing reflector defaults it to 0.
    /// </summary>
    public GWObjectPropertyReflector MinValueReflector;

	/// <summary>
	/// The reflector for the upper limit for slider value.
    /// A missing reflector defaults it to 1.
	/// </summary>
    public GWObjectPropertyReflector MaxValueReflector;

    public GWSlider GWSlider;
    public UISlider Slider;
    
    /// <summary>
    /// Applies the values as soon as the slider is enabled, without waiting one frame for Update.
    /// </summary>
    public void OnEnable()
    {
        Update();
    }
    
    void Update()
    {
        if (GWSlider != null)
        {
            // Registers this reflector with the GWSlider on every frame.
            GWSlider.Reflector = this;
            if (GWSlider.UserModifying)
            {
                // the user is updating the knob
                // we don't want to try to update it
                // also we don't want to use or overwrite the bookkeeeping variables in GWSlider
                return;
            }
            
            // While a GWSlider is set, its own slider replaces the Slider field.
            Slider = GWSlider.Slider;
        }

        if (Slider == null)
        {
            return;
        }
        
        float min = (MinValueReflector == null) ? 0 : MinValueReflector.FloatValue;
        float max = (MaxValueReflector == null) ? 1 : MaxValueReflector.FloatValue;

        if (min == max)
        {
            // min == max would divide by zero, so just fill the slider
            Slider.value = 1;
            return;
        }

        // With no value reflector the slider sits at 0.5.
        float val = (ValueReflector == null) ? 0.5f : ValueReflector.FloatValue;
        val = Mathf.Clamp(val, min, max);
        // The value is mapped into 0..1. For example, min 10, max 30 and val 25 give 0.75.
        val = (val - min) / (max - min);
        
        Slider.value = val;
    }

}
