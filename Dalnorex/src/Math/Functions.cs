/*
 * Static math helpers for box containment with inclusive bounds, stepping toward a point, rotating
 * a bit block within a fixed-width field, and linear interpolation and clamping.
 */
using System;

namespace Dalnorex.Math
{
    public static class Functions
    {
        public static bool PointInAABB(Vector3 box_min, Vector3 box_max, Vector3 point)
        {
            return
                box_min.X <= point.X && point.X <= box_max.X &&
                box_min.Y <= point.Y && point.Y <= box_max.Y &&
                box_min.Z <= point.Z && point.Z <= box_max.Z;
        }

        public static Vector3 IterateMoveTo(Vector3 position, Vector3 destination, float speed)
        {
            var delta = Vector3.Subtract(destination, position);
            var distance = position.Distance(destination);

            var unit = delta.Normalized();

            // Snaps to the destination when it is within one step, for example 3 units away at
            // speed 5. Otherwise the point moves exactly speed units along the unit direction.
            if (distance <= speed)
            {
                return destination;
            }
            else
            {
                return Vector3.Add(position, Vector3.Multiply(unit, speed));
            }
        }

        public static int RotateBitfieldLeft(int bitfield, int bitfieldSize, int blockLength)
        {
            int shift = bitfieldSize - blockLength;
            int wrapped = bitfield >> shift;
            bitfield = bitfield << blockLength;
            bitfield |= wrapped;
            // Example with size 8 and block 2: 193 (11000001) moves its top two bits to the bottom
            // and is masked to 8 bits, giving 7 (00000111).
            bitfield &= (1 << bitfieldSize) - 1;
            return bitfield;
        }

        public static int RotateBitfieldRight(int bitfield, int bitfieldSize, int blockLength)
        {
            int filter = (1 << blockLength) - 1;
            int shift = bitfieldSize - blockLength;
            int wrapped = (bitfield & filter) << shift;
            bitfield = bitfield >> blockLength;
            bitfield &= (1 << (shift + 1)) - 1;
            // Rotating 7 right with the same size and block gives back 193, undoing the left
            // rotation.
            bitfield |= wrapped;
            return bitfield;
        }

        //
        // lerp() - converted to be consistent w/NVidia Cg documentation
        //

        public static float Lerp(float f0, float f1, float t)
        {
            return f0 + t * (f1 - f0);
        }

        public static float Clamp(float min, float max, float t)
        {
            // Argument order is bounds first, value last; Lerp above does not clamp t, so t
            // outside 0..1 extrapolates.
            return (t > max) ? max : (t < min) ? min : t;
        }
    }
}
