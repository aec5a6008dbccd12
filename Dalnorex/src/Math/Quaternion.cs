/*
 * Stores a quaternion as four public floats with W as the scalar part, builds rotations from an
 * axis and angle or from Euler angles, and blends them with Nlerp and Slerp. Named methods and
 * operators share identical formulas. Normalized divides by the length, which is the Distance to
 * Zero, and both blends end by calling it. Tolerance tests use Constants.Epsilon.
 */
using System;
using System.Diagnostics;

namespace Dalnorex.Math
{
	public struct Quaternion
	{
		/// <summary>
		/// Normalized measures length as the distance to Zero; Identity, with W = 1, is the
		/// rotation that changes nothing.
		/// </summary>
		public static readonly Quaternion Zero = new Quaternion(0f, 0f, 0f, 0f);
		public static readonly Quaternion Identity = new Quaternion(0f, 0f, 0f, 1f);

		public float X;
		public float Y;
		public float Z;
		public float W;

		public Quaternion(float x, float y, float z, float w)
		{
			X = x;
			Y = y;
			Z = z;
			W = w;
		}

		/// <summary>
		/// q and -q are the same rotation yet compare unequal here, as every component differs in
		/// sign.
		/// </summary>
		public static bool EpsilonEqual(Quaternion left, Quaternion right)
		{
			return System.Math.Abs(left.X - right.X) <= Constants.Epsilon && System.Math.Abs(left.Y - right.Y) <= Constants.Epsilon && System.Math.Abs(left.Z - right.Z) <= Constants.Epsilon && System.Math.Abs(left.W - right.W) <= Constants.Epsilon;
		}

		public static Quaternion FromAngle(Vector3 axis, float angle)
		{
			// Checked only in debug builds.
			Debug.Assert(System.Math.Abs(1 - axis.LengthSquared()) < Constants.Epsilon, "Axis must be normalized");
			
			// The vector part is axis times sin(angle/2) and W is cos(angle/2); a turn of π about
			// Z gives (0, 0, 1, ~0).
			double theta = 0.5 * angle;
			
			float cos = (float)System.Math.Sin(theta);
			float sin = (float)System.Math.Cos(theta);

			return new Quaternion(axis.X * cos, axis.Y * cos, axis.Z * cos, sin);
		}

		public static Quaternion FromEuler(Vector3 angles){
			Vector3 delta = 0.5f * angles;

			float sP = (float)System.Math.Sin(delta.X);
			float cP = (float)System.Math.Cos(delta.X);
			float sY = (float)System.Math.Sin(delta.Y);
			float cY = (float)System.Math.Cos(delta.Y);
			float sR = (float)System.Math.Sin(delta.Z);
			float cR = (float)System.Math.Cos(delta.Z);

			// Half-angle terms of X, Y and Z; with X = π/2 alone, sP = cP ≈ 0.7071 and the rest
			// are 0 or 1, giving (0.7071, 0, 0, 0.7071), a quarter turn about X.
			return new Quaternion(sP * cY * cR + cP * sY * sR,
			                      cP * sY * cR - sP * cY * sR,
			                      cP * cY * sR + sP * sY * cR,
			                      cP * cY * cR - sP * sY * sR);
		}
		
		public static Quaternion FromEuler(float pitch, float yaw, float roll)
		{
			return FromEuler(new Vector3(pitch, yaw, roll));
		}

		public static Quaternion Add(Quaternion left, Quaternion right)
		{
			return new Quaternion(left.X + right.X, left.Y + right.Y, left.Z + right.Z, left.W + right.W);
		}

		public static Quaternion Subtract(Quaternion left, Quaternion right)
		{
			return new Quaternion(left.X - right.X, left.Y - right.Y, left.Z - right.Z, left.W - right.W);
		}

		public static Quaternion Multiply(Quaternion left, Quaternion right)
		{
			// Hamilton product: the vector part gains the cross product left × right, which flips
			// sign if the operands swap, so order matters; operator * uses the same formula.
			return new Quaternion(left.X * right.W + right.X * left.W + (left.Y * right.Z - left.Z * right.Y),
			                      left.Y * right.W + right.Y * left.W + (left.Z * right.X - left.X * right.Z),
			                      left.Z * right.W + right.Z * left.W + (left.X * right.Y - left.Y * right.X),
			                      left.W * right.W - (left.X * right.X + left.Y * right.Y + left.Z * right.Z));
		}

		#region Operators

		public static Quaternion operator +(Quaternion left, Quaternion right)
		{
			return new Quaternion(left.X + right.X, left.Y + right.Y, left.Z + right.Z, left.W + right.W);
		}

		public static Quaternion operator -(Quaternion left, Quaternion right)
		{
			return new Quaternion(left.X - right.X, left.Y - right.Y, left.Z - right.Z, left.W - right.W);
		}

		public static Quaternion operator -(Quaternion value)
		{
			return new Quaternion(-value.X, -value.Y, -value.Z, -value.W);
		}

		public static Quaternion operator *(Quaternion left, Quaternion right)
		{
			return new Quaternion(left.X * right.W + right.X * left.W + (left.Y * right.Z - left.Z * right.Y),
			                      left.Y * right.W + right.Y * left.W + (left.Z * right.X - left.X * right.Z),
			                      left.Z * right.W + right.Z * left.W + (left.X * right.Y - left.Y * right.X),
			                      left.W * right.W - (left.X * right.X + left.Y * right.Y + left.Z * right.Z));
		}

		public static Quaternion operator *(float scalar, Quaternion value)
		{
			return new Quaternion(value.X * scalar, value.Y * scalar, value.Z * scalar, value.W * scalar);
		}

		public static Quaternion operator *(Quaternion value, float scalar)
		{
			return new Quaternion(value.X * scalar, value.Y * scalar, value.Z * scalar, value.W * scalar);
		}

		#endregion Operators

		/// <summary>
		/// Four-component dot; for unit quaternions it is the cosine of the angle between them,
		/// which Nlerp and Slerp test.
		/// </summary>
		public static float Dot(Quaternion left, Quaternion right)
		{
			return left.X * right.X + left.Y * right.Y + left.Z * right.Z + left.W * right.W;
		}

		/// <summary>
		/// Converts this Quaternion to its conjugate (makes it point in the opposite direction)
		/// </summary>
		/// <returns>The conjugate Quaternion</returns>
		public Quaternion Conjugated()
		{
			// Negates only the vector part; for a unit quaternion this is also its inverse.
			return new Quaternion(-X, -Y, -Z, W);
		}

		/// <summary>
		/// Normalizes this Quaternion ( length = 1; can be used with Vector3 Euler angle rotations inside a transformation matrix)  
		/// </summary>
		/// <returns>The normalized Quaternion</returns>
		public Quaternion Normalized()
		{
			// With Zero as input, norm is infinite and every component becomes NaN.
			float norm = 1.0f / Distance(Zero);
			return new Quaternion(X * norm, Y * norm, Z * norm, W * norm);
		}

		public static Quaternion Nlerp(Quaternion q0, Quaternion q1, float t)
		{
			float sign = 1;
			// q1 and -q1 rotate alike; flipping q1 when the dot is negative blends along the
			// shorter arc.
			if (Dot(q0, q1) < 0)
			{
				sign = -1f;
			}
			var ts = 1f - t;
			return new Quaternion(ts * q0.X + sign * (t * q1.X), ts * q0.Y + sign * (t * q1.Y), ts * q0.Z + sign * (t * q1.Z), ts * q0.W + sign * (t * q1.W)).Normalized();
		}

		/// <summary>
		/// Performs a spherical linear quaternion interpolation. 
		/// <remarks>Use this method to create a Quaternion J that smoothly interpolates between quaternion q0 and quaternion q1 as t changes from 0 to 1.</remarks>
		/// </summary>
		/// <param name="q0">The first Quaternion.</param>
		/// <param name="q1">The second Quaternion.</param>
		/// <param name="t">The interpolation factor.</param>
		/// <returns>The result Quaternion.</returns>

		public static Quaternion Slerp(Quaternion q0, Quaternion q1, float t)
		{
			// theta holds the cosine of the angle between the inputs.
			var theta = Dot(q0, q1);

			// When sin of the angle is near zero, a normalized linear blend avoids dividing by it;
			// the sign of theta flips q1 as in Nlerp.
			if (1 - System.Math.Abs(theta) < Constants.Epsilon)
			{
				var ts = 1f - t;
				var sign = t * System.Math.Sign(theta);
				return new Quaternion(ts * q0.X + sign * q1.X,
				                      ts * q0.Y + sign * q1.Y,
				                      ts * q0.Z + sign * q1.Z,
				                      ts * q0.W + sign * q1.W).Normalized();
			}
			// cosValue holds the angle itself, taken from |theta|, so the shorter arc is used.
			var cosValue = (float)System.Math.Acos(System.Math.Abs(theta));
			var invSinTheta = (float)(1 / System.Math.Sin(cosValue));
			var E0 = (float)System.Math.Sin((1 - t) * cosValue) * invSinTheta;
			// Example: Identity to (0, 0, 0.7071, 0.7071) at t = 0.5 gives angle π/4, E0 = E1 ≈
			// 0.5412 and result (0, 0, 0.3827, 0.9239), half the quarter turn about Z.
			var E1 = (float)System.Math.Sin(t * cosValue) * invSinTheta * System.Math.Sign(theta);

			return new Quaternion(E0 * q0.X + E1 * q1.X,
			                      E0 * q0.Y + E1 * q1.Y,
			                      E0 * q0.Z + E1 * q1.Z,
			                      E0 * q0.W + E1 * q1.W).Normalized();
		}


		/// <summary>
		/// Returns the distance between this Quaternion and another Quaternion.
		/// </summary>
		/// <param name="other"></param>
		/// <returns>The distance</returns>
		public float Distance(Quaternion other)
		{
			float distanceSquared = DistanceSquared(other);
			return (float)System.Math.Sqrt(distanceSquared);
		}

		/// <summary>
		/// Returns the distance squared between this Quaternion and another Quaternion.
		/// </summary>
		/// <param name="other"></param>
		/// <returns></returns>
		public float DistanceSquared(Quaternion other)
		{
			// Four-component Euclidean distance, so q and -q count as far apart.
			return
				(other.X - X) * (other.X - X) +
					(other.Y - Y) * (other.Y - Y) +
						(other.Z - Z) * (other.Z - Z) +
							(other.W - W) * (other.W - W);
		}
	}
}
