using System;

namespace PlatformIndependent
{
	/// <summary>
	/// A target an achievement's value has to reach. For a Sum condition the achievement adds up the
	/// values it is given (BaseAchievement keeps the total); for Max each value is checked alone.
	/// </summary>
	public class AchievementCondition
	{
		public enum Type
		{
			Sum,
			Max,
		}

		public Type Condition;
		public int Target;

		public AchievementCondition( Type condition, int target )
		{
			Condition = condition;
			Target = target;
		}

		public static AchievementCondition Max( int target )
		{
			return new AchievementCondition( Type.Max, target );
		}

		public bool CheckCondition( int value )
		{
			return value >= Target;
		}

		/// <summary>
		/// Percent of the target reached, 0 to 100.
		/// </summary>
		public int GetCurrentProgress( int value )
		{
			if ( Target <= 0 )
			{
				return 100;
			}

			long percent = (long)value * 100 / Target;
			return (int)Math.Max( 0L, Math.Min( 100L, percent ) );
		}
	}
}
