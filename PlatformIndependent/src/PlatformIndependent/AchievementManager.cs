using System;
using System.Collections;
using UnityEngine;

namespace PlatformIndependent
{
	/// <summary>
	/// Platform achievements. The game reports a value under an achievement's in-game id; every
	/// achievement with that id whose conditions the value fulfils is awarded, the others get the
	/// value as progress.
	/// </summary>
	public abstract class AchievementManager
	{
		public static AchievementManager Inst
		{
			get
			{
				return ( PlatformManager.Inst == null ) ? null : PlatformManager.Inst.AchievementManager;
			}
		}

		public bool IsInitialised { get; protected set; }

		protected BaseAchievement[] CurrentAchievements { get; set; }

		/// <summary>
		/// Called once the platform has confirmed an award.
		/// </summary>
		protected Action<BaseAchievement> AchievementCompleteCallback { get; set; }

		public static void UpdateAchievementStatic( int inGameId, int value = 1 )
		{
			AchievementManager manager = Inst;
			if ( manager != null )
			{
				manager.UpdateAchievement( inGameId, value );
			}
		}

		public static void UpdateAchievementStatic( GWAchievements.AchievementID inGameId, int value = 1 )
		{
			UpdateAchievementStatic( (int)inGameId, value );
		}

		public virtual Coroutine Init( BaseAchievement[] achievements )
		{
			return PlatformManager.Inst.StartCoroutine( InitCoroutine( achievements ) );
		}

		protected virtual IEnumerator InitCoroutine( BaseAchievement[] achievements )
		{
			CurrentAchievements = achievements;

			IsInitialised = true;
			yield break;
		}

		public void UpdateAchievement( AchievementType achievementType, int value )
		{
			UpdateAchievement( (int)achievementType, value );
		}

		public void UpdateAchievement( int inGameId, int value )
		{
			if ( !IsInitialised || CurrentAchievements == null )
			{
				return;
			}

			for ( int i = 0; i < CurrentAchievements.Length; i++ )
			{
				BaseAchievement achievement = CurrentAchievements[i];
				if ( achievement == null || !achievement.Valid || achievement.InGameId != inGameId )
				{
					continue;
				}

				if ( achievement.ShouldAwardAchievement( value ) )
				{
					AwardAchievement( achievement, value );
				}
				else
				{
					UpdateAssociatedStat( achievement, value );
				}
			}
		}

		/// <summary>
		/// Clears the local award flags and running totals; awards already on the platform stay.
		/// </summary>
		public void ResetAllAchievements()
		{
			if ( CurrentAchievements == null )
			{
				return;
			}

			for ( int i = 0; i < CurrentAchievements.Length; i++ )
			{
				BaseAchievement achievement = CurrentAchievements[i];
				if ( achievement == null )
				{
					continue;
				}

				achievement.Achieved = false;
				if ( achievement.isSumValue )
				{
					achievement.SaveStoredValue( 0 );
				}
			}
		}

		/// <summary>
		/// Opens the platform's own achievement screen; false where there is none.
		/// </summary>
		public virtual bool ShowAchievementMenu()
		{
			return false;
		}

		protected BaseAchievement GetAchievementByName( string achievementId )
		{
			if ( CurrentAchievements == null )
			{
				return null;
			}

			return Array.Find( CurrentAchievements, el => el != null && el.AchievementId == achievementId );
		}

		protected abstract void AwardAchievement( BaseAchievement achievement, int checkValue );

		protected abstract void UpdateAssociatedStat( BaseAchievement achievement, int checkValue );
	}
}
