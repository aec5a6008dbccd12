/*
 * Maps a float input to a value through sorted regions, each ending at its Range.
 * PiecewiseConstant returns the covering region's Value, and PiecewiseLinear interpolates across
 * that region.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Dalnorex.Math
{
    public struct PiecewiseConstant : IUtilityFormula
    {
        public struct Region
        {
            public float Range;
            public float Value;
        }
        
        private Region[] _regions;

        [DataMember]
        public Region[] Regions
        {
            get { return _regions; }
            set { _regions = value; }
        }

        public float Map(float gravity)
        {
            // Assumes regions are sorted from low to high and have no range overlap
            Debug.Assert(Regions != null && Regions.Length != 0);
            int ai = 0;
            // Advances to the first region whose Range is at least the input, so a value equal to
            // a Range belongs to that region. The last Range must be at least every input.
            while (gravity > Regions[ai].Range)
                ai++;
            return Regions[ai].Value;
        }
    }
    
    public struct PiecewiseLinear : IUtilityFormula
    {
        public struct Region
        {
            public float Range;
            public float LeftMost;
            public float RightMost;
        }
        
        private Region[] _regions;

        [DataMember]
        public Region[] Regions
        {
            get { return _regions; }
            set { _regions = value; }
        }

        public float Map(float gravity)
        {
            // Assumes regions are sorted from low to high and have no range overlap
            Debug.Assert(Regions != null && Regions.Length != 0);
            int ai;
            float low = 0.0f;
            for (ai = 0; gravity > Regions[ai].Range; ++ai)
                low = Regions[ai].Range;
            Region reg = Regions[ai];
            // The first region starts at 0. Example: with regions ending at 10 and 20 and input
            // 15, low is 10 and t is 0.5, which yields the midpoint of the second region's
            // LeftMost and RightMost.
            float t = (gravity - low) / (reg.Range - low);
            return Functions.Lerp(reg.LeftMost, reg.RightMost, t);
        }
    }
}
