using System;
using System.Linq;

namespace Dalnorex.Interactions
{
    // For marking a class as a timeline node prototype
    public class TimelineAttribute : Attribute
    {
        public TimelineAttribute() { }
    }

    // For hiding properties of a timeline node prototype
    public class HiddenAttribute : Attribute
    {
        public HiddenAttribute()
        { }
    }

    // For telling the UI what limits to put on a parameter
    public class ClampAttribute : Attribute
    {
        public int MinValueInt
        {
            get
            {
                // The int bound wins when set; otherwise a float bound is truncated toward zero,
                // so 2.9 gives 2.
                if (_MinInt != Int32.MinValue) return _MinInt;
                else if (_MinFloat != Single.MinValue) return (int)_MinFloat;
                // With neither bound set, returns the Int32 extreme, meaning no limit.
                return _MinInt;
            }
        }

        public int MaxValueInt
        {
            get
            {
                if (_MaxInt != Int32.MaxValue) return _MaxInt;
                else if (_MaxFloat != Single.MaxValue) return (int)_MaxFloat;
                return _MaxInt;
            }
        }

        public float MinValueFloat
        {
            get
            {
                // The float bound wins when set; otherwise an int bound is converted.
                if (_MinFloat != Single.MinValue) return _MinFloat;
                else if (_MinInt != Int32.MinValue) return _MinInt;
                return _MinFloat;
            }
        }

        public float MaxValueFloat
        {
            get
            {
                if (_MaxFloat != Single.MaxValue) return _MaxFloat;
                else if (_MaxInt != Int32.MaxValue) return _MaxInt;
                return _MaxFloat;
            }
        }

        int _MinInt = Int32.MinValue;
        int _MaxInt = Int32.MaxValue;

        float _MinFloat = Single.MinValue;
        float _MaxFloat = Single.MaxValue;

        public ClampAttribute(int minValue, int maxValue)
        {
            // Swap to make minValue <= maxValue
            _MinInt = System.Math.Min(minValue, maxValue);
            _MaxInt = System.Math.Max(minValue, maxValue);
        }

        // Try to clamp using floating point values
        public ClampAttribute(float minValue, float maxValue)
        {
            // Swap to make minValue <= maxValue
            _MinFloat = System.Math.Min(minValue, maxValue);
            _MaxFloat = System.Math.Max(minValue, maxValue);
        }

        public ClampAttribute(double minValue, double maxValue)
        {
            // Doubles are narrowed to float, and this shares the float path, so int getters
            // truncate these too.
            _MinFloat = (float)System.Math.Min(minValue, maxValue);
            _MaxFloat = (float)System.Math.Max(minValue, maxValue);
        }
    }

    // For describing a parameter
    public class ParameterAttribute : Attribute
    {
        // Description that gets displayed in the tool-tip for the property
        public string Description { get; set; }
        public ParameterAttribute()
        {
            Description = "";
        }
        public ParameterAttribute(string description)
        {
            Description = description;
        }
    }

    // For forcing a node parameter to have a linked dynamic parameter
    public class ForcedParameter : Attribute
    {
        public ForcedParameter() { }
    }

    // For keeping a parameter from having a link
    public class ProhibitedParameter : Attribute
    {
        public ProhibitedParameter() { }
    }

    // For requiring the value to come from a certain list
    public class ListAttribute : Attribute
    {
        public string KeyName { get; set; }
        public ListAttribute(string keyName) { KeyName = keyName; }
    }
}
