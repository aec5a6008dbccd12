/*
 * Holds the shared float tolerance that Quaternion uses for its comparisons.
 */
namespace Dalnorex.Math
{
	public static class Constants
	{
		public const float Epsilon = 1e-6f;
	}
}
