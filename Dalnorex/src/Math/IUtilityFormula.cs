using System;

namespace Dalnorex.Math
{
	/// <summary>
	/// Represents a basic function f(a) = b that maps floating point numbers [0,1] to another float [0, 1].  
	/// </summary>
	public interface IUtilityFormula
	{
		/// <summary>
		/// Input and output are both expected to lie in the range 0 to 1.
		/// </summary>
		float Map(float gravity);
	}
}
