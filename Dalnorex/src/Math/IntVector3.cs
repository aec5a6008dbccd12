using System;

namespace Dalnorex.Math
{
    public struct IntVector3
    {
        public static readonly IntVector3 Zero = new IntVector3(0);
        public static readonly IntVector3 Max = new IntVector3(Int32.MaxValue);
        public static readonly IntVector3 Min = new IntVector3(Int32.MinValue);

        
        public int X;
        
        public int Y;
        
        public int Z;
        
        public IntVector3(int x, int y, int z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public IntVector3(int scalar)
        {
            X = Y = Z = scalar;
        }

        /// <summary>
        /// Both bounds are inclusive on every axis.
        /// </summary>
        public bool InBounds(IntVector3 inbound, IntVector3 outbound)
        {
            return
                inbound.X <= X && X <= outbound.X &&
                inbound.Y <= Y && Y <= outbound.Y &&
                inbound.Z <= Z && Z <= outbound.Z;
        }

        /// <summary>
        /// Subtract two vectors.
        /// </summary>
        /// <param name="lhs">Left hand side vector</param>
        /// <param name="rhs">Right hand side vector</param>
        /// <returns>lhs - rhs</returns>
        public static IntVector3 Subtract(IntVector3 lhs, IntVector3 rhs)
        {
            return new IntVector3(lhs.X - rhs.X, lhs.Y - rhs.Y, lhs.Z - rhs.Z);
        }
        
        /// <summary>
        /// Add two vectors.
        /// </summary>
        /// <param name="lhs">Left hand side vector</param>
        /// <param name="rhs">Right hand side vector</param>
        /// <returns>lhs + rhs</returns>
        public static IntVector3 Add(IntVector3 lhs, IntVector3 rhs)
        {
            return new IntVector3(lhs.X + rhs.X, lhs.Y + rhs.Y, lhs.Z + rhs.Z);
        }
        
        /// <summary>
        /// Scale a vector by a scalar.
        /// </summary>
        /// <param name="pt">vector</param>
        /// <param name="scalar">scale factor</param>
        /// <returns>pt * scalar</returns>
        public static IntVector3 Scale(IntVector3 pt, int scalar)
        {
            // Integer products wrap silently on overflow in the default unchecked context.
            return new IntVector3(pt.X * scalar, pt.Y * scalar, pt.Z * scalar);
        }
        
        /// <summary>
        /// Modulate two vectors together.
        /// </summary>
        /// <param name="lhs">Left hand side vector</param>
        /// <param name="rhs">Right hand side vector</param>
        /// <returns>lhs * rhs per component</returns>
        public static IntVector3 Modulate(IntVector3 lhs, IntVector3 rhs)
        {
            return new IntVector3(lhs.X * rhs.X, lhs.Y * rhs.Y, lhs.Z * rhs.Z);
        }
        
        /// <summary>
        /// Return a vector as absolute value.
        /// </summary>
        /// <param name="pt">vector</param>
        /// <returns>absolute vector</returns>
        public static IntVector3 Abs(IntVector3 pt)
        {
            // Math.Abs throws OverflowException for Int32.MinValue, so Abs(Min) throws.
            return new IntVector3(System.Math.Abs(pt.X), System.Math.Abs(pt.Y), System.Math.Abs(pt.Z));
        }
        
        public static IntVector3 Sign(IntVector3 pt)
        {
            return new IntVector3(System.Math.Sign(pt.X), System.Math.Sign(pt.Y), System.Math.Sign(pt.Z));
        }
        
        /// <summary>
        /// Compare if two vectors are equal.
        /// </summary>
        /// <param name="left">Left hand side vector</param>
        /// <param name="right">Right hand side vector</param>
        /// <returns>(lhs X == rhs X && lhs Y == rhs Y && lhs Z == rhs Z)</returns>
        public static bool Equal(IntVector3 left, IntVector3 right)
        {
            return left.X == right.X && left.Y == right.Y && left.Z == right.Z;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is IntVector3))
                return false;
            
            IntVector3 right = (IntVector3)obj;
            return Equal(this, right);
        }
        
        public override int GetHashCode()
        {
            // Uses the default struct hash over X, Y and Z, consistent with Equal.
            return base.GetHashCode();
        }

        public static bool operator ==(IntVector3 left, IntVector3 right)
        {
            return left.Equals(right);
        }
        
        public static bool operator !=(IntVector3 left, IntVector3 right)
        {
            return !(left == right);
        }

        public override string ToString()
        {
            // Output has brackets and spaces; TryParse trims the brackets, so it can be fed back.
            return string.Format("({0}, {1}, {2})", X, Y, Z);
        }

        public static bool TryParse(string input, out IntVector3 result)
        {
            // result is zeroed first; on failure, components parsed before the failure stay set.
            result = new IntVector3();
            if (string.IsNullOrEmpty(input))
                return false;
            string[] values = input.Trim('(', ')').Split(',');
            // Values beyond the third are ignored.
            if (values.Length < 3)
                return false;
            if (!int.TryParse(values[0], out result.X))
                return false;
            if (!int.TryParse(values[1], out result.Y))
                return false;
            if (!int.TryParse(values[2], out result.Z))
                return false;
            return true;
        }

    }
}
