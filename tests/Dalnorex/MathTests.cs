/*
 * Checks the math helpers with fixed inputs whose results can be worked by hand. It covers vector
 * stepping, bit rotation, lerp, box containment, quaternion construction and interpolation, vector
 * parsing, magnitude clamping and piecewise curves. Each fact stands alone with no shared state.
 * Quaternion is aliased to the library's own type so the name resolves to it.
 */
using System;
using Dalnorex.Math;
using Xunit;
using Quaternion = Dalnorex.Math.Quaternion;

namespace Tests.Dalnorex
{
    public class MathTests
    {
        [Fact]
        public void IterateMoveToStepsTowardsAndSnapsOntoTheDestination()
        {
            // Stepping from the origin towards (10, 0, 0) by at most 3 moves X to 3, compared to
            // four decimal places.
            Assert.Equal(3, Functions.IterateMoveTo(new Vector3(0, 0, 0), new Vector3(10, 0, 0), 3).X, 4);
            // When the destination (2, 0, 0) is nearer than the step of 3, the result lands
            // exactly on it instead of overshooting.
            Assert.Equal(2, Functions.IterateMoveTo(new Vector3(0, 0, 0), new Vector3(2, 0, 0), 3).X);
            var same = Functions.IterateMoveTo(new Vector3(1, 2, 3), new Vector3(1, 2, 3), 3);
            Assert.Equal(new Vector3(1, 2, 3), same);
        }

        [Fact]
        public void ScalarHelpersAndBitfieldRotation()
        {
            // In a 4-bit field, rotating 1001 left by one moves the top bit round to bit 0, giving
            // 0011; rotating right undoes it.
            Assert.Equal(0b0011, Functions.RotateBitfieldLeft(0b1001, 4, 1));
            Assert.Equal(0b1001, Functions.RotateBitfieldRight(0b0011, 4, 1));
            // Every 4-bit value must survive a left rotation followed by a right rotation
            // unchanged.
            for (int v = 0; v < 16; v++)
                Assert.Equal(v, Functions.RotateBitfieldRight(Functions.RotateBitfieldLeft(v, 4, 1), 4, 1));
            // 2 + 0.25 × (6 − 2) = 3.
            Assert.Equal(3, Functions.Lerp(2, 6, 0.25f));
            Assert.Equal(1, Functions.Clamp(0, 1, 1.5f));
            // A point with x = 1 and z = 1 sits on the box's maximum faces and still counts as
            // inside, so the bounds are inclusive. A point with y = 2 lies past the maximum and is
            // outside.
            Assert.True(Functions.PointInAABB(new Vector3(0, 0, 0), new Vector3(1, 1, 1), new Vector3(1, 0, 1)));
            Assert.False(Functions.PointInAABB(new Vector3(0, 0, 0), new Vector3(1, 1, 1), new Vector3(1, 2, 1)));
        }

        [Fact]
        public void QuaternionsRotateAndInterpolateOnTheShortArc()
        {
            // A half turn of π about Z gives (0, 0, sin(π/2), cos(π/2)) = (0, 0, 1, 0).
            var half = Quaternion.FromAngle(new Vector3(0, 0, 1), (float)System.Math.PI);
            Assert.Equal(1, half.Z, 4);
            Assert.Equal(0, half.W, 4);
            var euler = Quaternion.FromEuler(0.3f, 0.5f, 0.7f);
            // FromEuler(0.3, 0.5, 0.7) is checked against the product of rotations about X, then
            // Y, then Z by those angles, multiplied in that order.
            var composed = Quaternion.FromAngle(new Vector3(1, 0, 0), 0.3f) * Quaternion.FromAngle(new Vector3(0, 1, 0), 0.5f) * Quaternion.FromAngle(new Vector3(0, 0, 1), 0.7f);
            Assert.Equal(composed.X, euler.X, 4);
            Assert.Equal(0.8873f, euler.W, 3);
            var quarter = Quaternion.FromAngle(new Vector3(0, 0, 1), (float)System.Math.PI / 2);
            // Halfway from identity to a quarter turn about Z is an eighth turn. Its half angle is
            // 22.5°, so Z = sin 22.5° ≈ 0.3827 and W = cos 22.5° ≈ 0.9239.
            var mid = Quaternion.Slerp(Quaternion.Identity, quarter, 0.5f);
            Assert.Equal(0.3827f, mid.Z, 3);
            Assert.Equal(0.9239f, mid.W, 3);
            // -quarter is the same rotation as quarter, so slerp must take the short arc either
            // way. The result may come back with the opposite sign, so both signs are accepted.
            var viaNegated = Quaternion.Slerp(Quaternion.Identity, -quarter, 0.5f);
            Assert.True(Quaternion.EpsilonEqual(mid, viaNegated) || Quaternion.EpsilonEqual(mid, -viaNegated));
        }

        [Fact]
        public void IntegerVectorsAndTextParsing()
        {
            IntVector2 parsed;
            // Parsing accepts a comma followed by a space, and ToString output must parse back to
            // the same values.
            Assert.True(IntVector2.TryParse("3, 4", out parsed));
            Assert.Equal(3, parsed.X);
            Assert.Equal(4, parsed.Y);
            Assert.True(IntVector2.TryParse(parsed.ToString(), out parsed));
            Assert.Equal(3, parsed.X);
            IntVector3 parsed3;
            Assert.True(IntVector3.TryParse(new IntVector3(1, 2, 3).ToString(), out parsed3));
            Assert.Equal(1, parsed3.X);
            // IntVector3(1) sets all three components to 1, so (0, 1, 2) + (1, 1, 1) = (1, 2, 3).
            Assert.True(new IntVector3(1, 2, 3) == IntVector3.Add(new IntVector3(0, 1, 2), new IntVector3(1)));
            // (2, 2, 2) counts as in bounds against a maximum of (2, 2, 2), so the upper bound is
            // inclusive.
            Assert.True(new IntVector3(2, 2, 2).InBounds(IntVector3.Zero, new IntVector3(2)));
            Vector3Class box;
            Assert.True(Vector3Class.TryParse("1,2,3", out box));
            Assert.Equal(3, box.Z);
            Assert.True(Vector3Class.TryParse(box.ToString(), out box));
            Assert.Equal(3, box.Z);
            Vector2Class box2;
            Assert.True(Vector2Class.TryParse(new Vector2Class { X = 1.5f, Y = -2 }.ToString(), out box2));
            Assert.Equal(-2, box2.Y);
            // A single number is not a valid two-component vector, yet the out value is still a
            // non-null instance.
            Assert.False(Vector2Class.TryParse("1", out box2));
            Assert.NotNull(box2);
        }

        [Fact]
        public void ClampingAGameVectorKeepsItsDepth()
        {
            // (0, 3, 4) has length 5. Clamping it to 1 scales it to (0, 0.6, 0.8), so z keeps its
            // share as 0.8.
            UnityEngine.Vector3 clamped = new UnityEngine.Vector3(0, 3, 4).ClampedToMagnitude(1);
            Assert.Equal(0.8f, clamped.z, 4);
        }

        [Fact]
        public void CurvesMapByRegion()
        {
            // Each region's Range is its upper end. The boundary is inclusive, so 0.5 falls in the
            // first region (value 1), while 0.7 falls in the second.
            var constant = new PiecewiseConstant { Regions = new[] { new PiecewiseConstant.Region { Range = 0.5f, Value = 1 }, new PiecewiseConstant.Region { Range = 1, Value = 2 } } };
            Assert.Equal(1, constant.Map(0.5f));
            Assert.Equal(2, constant.Map(0.7f));
            // Linear regions interpolate between their end values. An input of 1 in 0..2 gives 0 +
            // ½ × 10 = 5, and 4 in 2..6 gives 10 + ((4 − 2) / 4) × 10 = 15.
            var linear = new PiecewiseLinear { Regions = new[] { new PiecewiseLinear.Region { Range = 2, LeftMost = 0, RightMost = 10 }, new PiecewiseLinear.Region { Range = 6, LeftMost = 10, RightMost = 20 } } };
            Assert.Equal(5, linear.Map(1));
            Assert.Equal(15, linear.Map(4));
        }
    }
}
