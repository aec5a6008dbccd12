/*
 * Base class for the platform user layer: it holds the user's stats, tracks login and initialised
 * state, and routes stat lookups and saves to subclass implementations. Init runs InitCoroutine on
 * PlatformManager.Inst, and that coroutine must set CurrentStats before any lookup, because the
 * search loops read it without a null check. A save passes from a SaveStat overload to
 * UserStat.UpdateValue, which rounds integer stats and calls back into the current UserManager's
 * abstract SaveStat(UserStat).
 */
using System.Collections;
using UnityEngine;

namespace PlatformIndependent
{
	public abstract class UserManager
	{
		public static UserManager Inst
		{
			get
			{
				// Returns null when no PlatformManager exists, so callers can test for it before
				// use.
				return ( PlatformManager.Inst == null ) ? null : PlatformManager.Inst.UserManager;
			}
		}
		public bool IsInitialised { get; protected set; }
		public UserStat[] CurrentStats { get; protected set; }

		private bool _loggedIn;
		public virtual bool LoggedIn
		{
			get { return _loggedIn; }
			protected set { _loggedIn = value; }
		}

		public virtual Coroutine Init( UserStat[] stats )
		{
			return PlatformManager.Inst.StartCoroutine( InitCoroutine( stats ) );
		}

		/// <summary>
		/// No yield comes before these assignments, so StartCoroutine runs them before Init returns
		/// and the state is set immediately.
		/// </summary>
		protected virtual IEnumerator InitCoroutine( UserStat[] stats )
		{
			CurrentStats = stats;
			LoggedIn = true;

			IsInitialised = true;
			yield break;
		}

		public abstract string GetUserName();
		public abstract string GetUniqueUserID();
		public abstract string GetGameLanguage();

		/// <summary>
		/// Finds the stat through GetStat(int), which passes it through the abstract
		/// GetStat(UserStat); the string overload below uses GetStatById directly instead.
		/// </summary>
		public virtual bool SaveStat( int inGameId, float newValue )
		{
			UserStat stat = GetStat( inGameId );
			return SaveStat( stat, newValue );
		}

		public virtual bool SaveStat( string id, float newValue )
		{
			UserStat stat = GetStatById( id );
			return SaveStat( stat, newValue );
		}

		public virtual bool SaveStat( UserStat stat, float newValue )
		{
			// An unknown id arrives here as null, and the save reports false.
			if ( stat == null )
			{
				return false;
			}

			return stat.UpdateValue( newValue );
		}

		public abstract UserStat GetStat( UserStat stat );

		public virtual UserStat GetStat( int inGameId )
		{
			UserStat stat = GetStatByInGameId( inGameId );
			return GetStat( stat );
		}

		public virtual UserStat GetStat( string statId )
		{
			UserStat stat = GetStatById( statId );
			return GetStat( stat );
		}

		public virtual UserStat GetStatById( string statId )
		{
			// Linear search that returns the first match, so any later entry with a duplicate id
			// is never found.
			for ( int i = 0; i < CurrentStats.Length; i++ )
			{
				if ( CurrentStats[i].Id == statId )
				{
					return CurrentStats[i];
				}
			}

			return null;
		}

		public virtual UserStat GetStatByInGameId( int inGameId )
		{
			for ( int i = 0; i < CurrentStats.Length; i++ )
			{
				if ( CurrentStats[i].InGameId == inGameId )
				{
					return CurrentStats[i];
				}
			}

			return null;
		}

		public abstract bool SaveStat( UserStat stat );

		public virtual Coroutine OnLogIn( bool silently = false )
		{
			// Runs Init again with the stats already held. When already logged in, nothing is
			// started and null is returned.
			if ( !LoggedIn )
			{
				return Init( CurrentStats );
			}

			return null;
		}

		public virtual void OnLogOut()
		{
		}
	}

	public class UserStat
	{
		public int InGameId;
		public string Id;
		public float Data;
		public bool IsInt { get; protected set; }

		public UserStat( int inGameId, string id, bool isInt )
		{
			InGameId = inGameId;
			Id = id;
			IsInt = isInt;
		}

		public UserStat( int inGameId, string id, float data, bool isInt )
		{
			InGameId = inGameId;
			Id = id;
			Data = data;
			IsInt = isInt;
		}

		public UserStat( UserStat otherStat )
		{
			InGameId = otherStat.InGameId;
			Id = otherStat.Id;
			Data = otherStat.Data;
			IsInt = otherStat.IsInt;
		}

		public int GetDataAsInt()
		{
			return Mathf.RoundToInt( Data );
		}

		public bool UpdateValue( float value )
		{
			// Integer stats are stored rounded, e.g. 3.6 becomes 4.0. The save is then handed to
			// the UserManager held by PlatformManager.
			if ( IsInt )
			{
				Data = Mathf.Round( value );
			}
			else
			{
				Data = value;
			}

			return PlatformManager.Inst.UserManager.SaveStat( this );
		}
	}

}
