using System;
using System.Collections.Generic;

namespace Dalnorex.Utility.Achievements
{
	/// <summary>
	/// A registry of all achievements our game can give.
	/// PLUGINS:
	///     Custom achievement registries should be created to give completely different sets of achievements.
	///     The clear, unlock and increment callbacks are virtual to make them easy to override, if needed, otherwise this implementation is just a pass-through for the most common callbacks.
	/// </summary>
	public class Achievements
	{
		/// <summary>
		/// The _achievements.
		/// </summary>
		protected Dictionary<string, AchievementDefinition> AchievementDictionary = new Dictionary<string, AchievementDefinition>();

		/// <summary>
		/// Initializes a new instance of the <see cref="Dalnorex.Utility.Achievements.Achievements"/> class.
		/// </summary>
		public Achievements()
		{
		}

		/// <summary>
		/// Does the work of registering an achievement definition
		/// </summary>
		/// <returns><c>true</c>, if achievement was registered, <c>false</c> otherwise.</returns>
		/// <param name="def">The achievement definition to register.</param>
		public bool RegisterAchievement(AchievementDefinition def)
		{
			// Ids are unique within the registry; a second definition with the same Id is refused
			// and the first one stays in place.
			if (AchievementDictionary.ContainsKey(def.Id))
			{
				MelravikDebug.Warning("Achievement '{0}' already registered", def.Id);
				return false;
			}

			AchievementDictionary[def.Id] = def;
			return true;
		}

		/// <summary>
		/// Does the work of retrieving the specified achievement definition for the given Id
		/// </summary>
		/// <returns>The achievement.</returns>
		/// <param name="id">The achievement Id to to get.</param>
		public AchievementDefinition GetAchievement(string id)
		{
			// An unknown Id yields null rather than throwing, so callers must check the result.
			if (!AchievementDictionary.ContainsKey(id))
				return null;
			return AchievementDictionary[id];
		}

		/// <summary>
		/// Does the work of resetting the achievement.
		/// PLUGINS:
		///     If achievement progress needs to be stored somewhere, this is a good place to do that.
		/// </summary>
		/// <param name="id">The achievement Id to clear</param>
		public virtual void Clear(string id)
		{
			// Clearing an unknown Id does nothing, and clearing resets only the completed flag,
			// not CurrentValue.
			if (!AchievementDictionary.ContainsKey(id))
				return;
			AchievementDictionary[id].Clear();
		}

		/// <summary>
		/// Does the work of manually unlocking an achievement
		/// PLUGINS:
		///     Add aditional achievement processing as necessary
		/// </summary>
		/// <param name="id">The achievement Id to to unlock</param>
		/// <param name="force">If set to true, forces the achievement to unlock (works even if the achievement has incompleted progress - use with caution)</param>
		public virtual bool Unlock(string id, bool force)
		{
			// An unknown Id returns false, the same result as an achievement whose criteria are
			// not met.
			if (!AchievementDictionary.ContainsKey(id))
				return false;
			return AchievementDictionary[id].Unlock(force);
		}

		/// <summary>
		/// Does the work of incrementing the achievement progress for the given Id
		/// PLUGINS:
		///     If achievement progress needs to be stored in redundant locations, this is a good place to do that.
		/// </summary>
		/// <param name="id">The achievement Id requiring progress updates</param>
		/// <param name="value">The amount to increment the achievement progress by</param>
		public virtual bool Increment(string id, int value)
		{
			// An unknown Id returns false, and no progress is recorded anywhere.
			if (!AchievementDictionary.ContainsKey(id))
				return false;
			return AchievementDictionary[id].Increment(value);
		}
	}

	/// <summary>
	/// A connector class between our game code and the achievement system
	/// </summary>
	public class AchievementDefinition
	{
		/// <summary>
		/// The achievement's unique Id.
		/// </summary>
		public string Id { get; protected set; }

		/// <summary>
		/// The achievement's display name
		/// </summary>
		public string Name { get; protected set; }
		/// <summary>
		/// The achievement description.
		/// </summary>
		public string Description { get; protected set; }

		/// <summary>
		/// The target required to register this achievement as complete
		/// </summary>
		public int TargetValue { get; protected set; }

		/// <summary>
		/// The current value of the achievement
		/// </summary>
		public int CurrentValue { get; protected set; }

		/// <summary>
		/// Has this achievement been completed by the player?
		/// </summary>
		public bool HasCompleted { get; protected set; }


		/// <summary>
		/// A delegate to call that determines whether all the requirements for this achievement have been met
		/// </summary>
		public Func<bool> CanUnlock { get; protected set; }


		/// <summary>
		/// Initializes a new instance of the <see cref="AchievementDefinition"/> class.
		/// </summary>
		protected AchievementDefinition()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AchievementDefinition"/> class.
		/// </summary>
		/// <param name="id">The unique ID of the achievement.</param>
		/// <param name="name">The display name of the achievement.</param>
		/// <param name="description">A description of what the achievement rewards players for.</param>
		/// <param name="targetValue">The target value of the achievement.</param>
		/// <param name="currentValue">The current value of the achievement.</param>
		/// <param name="canUnlock">A callback to determine whether a player should be awarded this achievement.</param>
		public AchievementDefinition(string id, string name, string description, int targetValue, int currentValue, Func<bool> canUnlock)
		{
			Id = id;
			Name = name;
			Description = description;
			TargetValue = targetValue;
			CurrentValue = currentValue;
			CanUnlock = canUnlock;
			HasCompleted = false;
		}

		/// <summary>
		/// Does the work of marking the achievement as complete
		/// </summary>
		public void Completed()
		{
			HasCompleted = true;
		}

		/// <summary>
		/// Does the work of resetting the achievement's complete flag
		/// </summary>
		public void Clear()
		{
			HasCompleted = false;
		}

		/// <summary>
		/// Do the work of unlocking an achievement.
		/// </summary>
		/// <param name="force">If set to <c>true</c>, forces the achievement to unlock, even if internal criteria is not currently met.</param>
		public bool Unlock(bool force)
		{
			// A forced unlock sets HasCompleted and skips the CanUnlock callback entirely.
			if (force)
			{
				HasCompleted = true;
				return true;
			}
			// The unforced path only reports CanUnlock; it never sets HasCompleted, so a caller
			// that wants completion recorded must call Completed. CanUnlock must not be null here
			// or the call throws.
			return CanUnlock();
		}

		/// <summary>
		/// Does the work of updating achievement progress.
		/// </summary>
		/// <param name="value">The amount to increase achievement progress by.</param>
		public bool Increment(int value)
		{
			// Progress is added without a clamp to TargetValue, and a negative value lowers it.
			// For example, 3 + 5 = 8 even when the target is 5.
			CurrentValue += value;
			return Unlock(false);
		}
	}
}
