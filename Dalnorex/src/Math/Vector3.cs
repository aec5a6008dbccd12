/*
 * Holds a mutable three-component float vector and builds its arithmetic from a few static
 * helpers: the scalar operator and Normalized go through Multiply, and Distance goes through
 * Subtract and LengthSquared. Every helper returns a new vector and leaves its inputs unchanged.
 */
using System;

namespace Dalnorex.Math
{
    public struct Vector3
    {
        public float X;

        public float Y;

        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// Subtract two vectors.
        /// </summary>
        /// <returns>lhs - rhs</returns>
        public static Vector3 Subtract(Vector3 lhs, Vector3 rhs)
        {
            return new Vector3(lhs.X - rhs.X, lhs.Y - rhs.Y, lhs.Z - rhs.Z);
        }

        /// <summary>
        /// Add two vectors.
        /// </summary>
        /// <returns>lhs + rhs</returns>
        public static Vector3 Add(Vector3 lhs, Vector3 rhs)
        {
            return new Vector3(lhs.X + rhs.X, lhs.Y + rhs.Y, lhs.Z + rhs.Z);
        }

        public static Vector3 Multiply(Vector3 vector, float scalar)
        {
            return new Vector3(vector.X * scalar, vector.Y * scalar, vector.Z * scalar);
        }

        /// <summary>
        /// Only the scalar-on-the-left form is defined, so vector * 2f does not compile.
        /// </summary>
        public static Vector3 operator *(float scalar, Vector3 vector)
        {
            return Multiply(vector, scalar);
        }

        public float LengthSquared()
        {
            return X * X + Y * Y + Z * Z;
        }

        public float Distance(Vector3 other)
        {
            // The square root is taken in double and narrowed back to float; from the origin to
            // (4,0,0) gives 4.
            return (float)System.Math.Sqrt(Subtract(this, other).LengthSquared());
        }

        /// <summary>
        /// A zero vector stays zero rather than dividing by zero.
        /// </summary>
        public Vector3 Normalized()
        {
            float length = (float)System.Math.Sqrt(LengthSquared());
            // Example: (3,4,0) has length 5 and becomes (0.6,0.8,0).
            return length > 0 ? Multiply(this, 1 / length) : this;
        }
    }
}
