using System;

namespace Dalnorex.Math
{
    public struct IntVector2
    {
        public static readonly IntVector2 Zero = new IntVector2(0);
        /// <summary>
        /// Max and Min are sentinel extents, handy as starting bounds when growing a box.
        /// </summary>
        public static readonly IntVector2 Max = new IntVector2(Int32.MaxValue);
        public static readonly IntVector2 Min = new IntVector2(Int32.MinValue);
        
        public int X;
        
        public int Y;
        
        public IntVector2(int x, int y)
        {
            X = x;
            Y = y;
        }
        
        public IntVector2(int scalar)
        {
            X = Y = scalar;
        }

        /// <summary>
        /// Both bounds are inclusive: a point exactly on inbound or outbound counts as inside.
        /// </summary>
        public bool InBounds(IntVector2 inbound, IntVector2 outbound)
        {
            return
                inbound.X <= X && X <= outbound.X &&
                inbound.Y <= Y && Y <= outbound.Y;
        }

        /// <summary>
        /// Subtract two vectors.
        /// </summary>
        /// <param name="lhs">Left hand side vector</param>
        /// <param name="rhs">Right hand side vector</param>
        /// <returns>lhs - rhs</returns>
        public static IntVector2 Subtract(IntVector2 lhs, IntVector2 rhs)
        {
            return new IntVector2(lhs.X - rhs.X, lhs.Y - rhs.Y);
        }
        
        /// <summary>
        /// Add two vectors.
        /// </summary>
        /// <param name="lhs">Left hand side vector</param>
        /// <param name="rhs">Right hand side vector</param>
        /// <returns>lhs + rhs</returns>
        public static IntVector2 Add(IntVector2 lhs, IntVector2 rhs)
        {
            return new IntVector2(lhs.X + rhs.X, lhs.Y + rhs.Y);
        }
        
        /// <summary>
        /// Scale a vector by a scalar.
        /// </summary>
        /// <param name="pt">vector</param>
        /// <param name="scalar">scale factor</param>
        /// <returns>pt * scalar</returns>
        public static IntVector2 Scale(IntVector2 pt, int scalar)
        {
            // Integer products wrap silently on overflow in the default unchecked context.
            return new IntVector2(pt.X * scalar, pt.Y * scalar);
        }
        
        /// <summary>
        /// Modulate two vectors together.
        /// </summary>
        /// <param name="lhs">Left hand side vector</param>
        /// <param name="rhs">Right hand side vector</param>
        /// <returns>lhs * rhs per component</returns>
        public static IntVector2 Modulate(IntVector2 lhs, IntVector2 rhs)
        {
            return new IntVector2(lhs.X * rhs.X, lhs.Y * rhs.Y);
        }
        
        /// <summary>
        /// Return a vector as absolute value.
        /// </summary>
        /// <param name="pt">vector</param>
        /// <returns>absolute vector</returns>
        public static IntVector2 Abs(IntVector2 pt)
        {
            // Math.Abs throws OverflowException for Int32.MinValue, so Abs(Min) throws.
            return new IntVector2(System.Math.Abs(pt.X), System.Math.Abs(pt.Y));
        }
        
        public static IntVector2 Sign(IntVector2 pt)
        {
            return new IntVector2(System.Math.Sign(pt.X), System.Math.Sign(pt.Y));
        }
        
        /// <summary>
        /// Compare if two vectors are equal.
        /// </summary>
        /// <param name="left">Left hand side vector</param>
        /// <param name="right">Right hand side vector</param>
        /// <returns>(lhs X == rhs X && lhs Y == rhs Y)</returns>
        public static bool Equal(IntVector2 left, IntVector2 right)
        {
            // IntVector2 does not override Equals, == or GetHashCode; compare with this method
            // instead.
            return left.X == right.X && left.Y == right.Y;
        }

        public override string ToString()
        {
            // The output has no space after the comma; TryParse trims the brackets, so it round-trips.
            return string.Format("({0},{1})", X, Y);
        }

        public static bool TryParse(string input, out IntVector2 result)
        {
            // result is zeroed first, so on failure it can still hold a partially parsed X.
            result = new IntVector2();
            if (string.IsNullOrEmpty(input))
                return false;
            string[] values = input.Trim('(', ')').Split(',');
            // Extra comma-separated values beyond the first two are ignored.
            if (values.Length < 2)
                return false;
            // int.TryParse accepts surrounding whitespace, so "3, 4" parses.
            if (!int.TryParse(values[0], out result.X))
                return false;

            if (!int.TryParse(values[1], out result.Y))
                return false;

            return true;
        }
    }
}
