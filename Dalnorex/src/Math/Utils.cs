/*
 * Wraps Vector2 and Vector3 values in reference types whose X, Y and Z properties read and write
 * the wrapped field. They convert to and from text as parenthesized, comma-separated,
 * culture-invariant numbers, so ToString output parses back with TryParse.
 */
using System;
using System.Globalization;

namespace Dalnorex.Math{
	public class Vector2Class{
		public Vector2 Vector;

		public float X { get { return Vector.X; } set { Vector.X = value; } }
		public float Y { get { return Vector.Y; } set { Vector.Y = value; } }

		public override string ToString(){
			return string.Format(CultureInfo.InvariantCulture, "({0},{1})", X, Y);
		}

		public static bool TryParse(string input, out Vector2Class result){
			result = new Vector2Class();
			// result is a new instance even on failure, so callers get a non-null object whose
			// Vector is left at its default value.
			if(string.IsNullOrEmpty(input))
				return false;

			// ToString wraps the output in parentheses, so they are trimmed before splitting.
			var splits = input.Trim('(', ')').Split(',');
			// Only too few parts fail; extra parts are ignored, so "(1,2,3)" parses as (1, 2).
			if(splits.Length < 2)
				return false;
			
			float x, y;
			if(
				float.TryParse(splits[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x) &&
				float.TryParse(splits[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y)){
				result.Vector = new Vector2(x, y);
				return true;
			}

			return false;
		}
	};

	public class Vector3Class{
		public Vector3 Vector;
		
		public float X { get { return Vector.X; } set { Vector.X = value; } }
		public float Y { get { return Vector.Y; } set { Vector.Y = value; } }
		public float Z { get { return Vector.Z; } set { Vector.Z = value; } }
		
		public override string ToString(){
			return string.Format(CultureInfo.InvariantCulture, "({0},{1},{2})", X, Y, Z);
		}

		public static bool TryParse(string input, out Vector3Class result){
			result = new Vector3Class();
			if(string.IsNullOrEmpty(input))
				return false;

			// Same scheme with three parts: "(1.5,-2,0)" yields (1.5, -2, 0).
			var splits = input.Trim('(', ')').Split(',');
			if(splits.Length < 3)
				return false;
			
			float x, y, z;
			if(
				float.TryParse(splits[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x) &&
				float.TryParse(splits[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y) &&
				float.TryParse(splits[2], NumberStyles.Float, CultureInfo.InvariantCulture, out z)){
				result.Vector = new Vector3(x, y, z);
				return true;
			}
			
			return false;
		}
	};

}
