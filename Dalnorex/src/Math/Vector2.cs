/*
 * Holds a mutable pair of single-precision coordinates with no operations.
 */
using System;

namespace Dalnorex.Math
{
    public struct Vector2
    {
        public float X;

        public float Y;

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }
    }
}
