/*
 * Holds the pet catalogue array and answers lookups by id and by effect filter. InitData needs the
 * Pets array and the economy model in place; it marks pets whose release date is still pending as
 * unreleased and localizes the names. CountReleasedPets caches a nonzero result, and only it
 * writes the cache, so calling it before InitData keeps counting pets that InitData later marks
 * unreleased.
 */
using UnityEngine;
using System.Collections.Generic;

public class PetDataMgr : MonoBehaviour
{
	private PetData[] _PetData;
	/// <summary>
	/// -1 means "not yet counted"; any value at or below zero triggers a recount.
	/// </summary>
	private int _TotalReleasedPets = -1;

	public static PetDataMgr Inst { get { return GWGameState.Inst.PetDataMgr; } }
	public PetData[] Pets { get { return _PetData; } set { _PetData = value; } }

	public PetData GetPetData(int petId)
	{
		if (_PetData == null)
		{
			return null;
		}

		// The fast path assumes pets are stored in id order starting at 13000, so id 13005 sits at
		// index 5. Ids below 13000 return null without a search.
		int index = petId - PetData.START_PET_ID_INDEX;
		if (index < 0)
		{
			return null;
		}

		if (index < Pets.Length && Pets[index].Id == petId)
		{
			return Pets[index];
		}

		// Search through the list
		for (int i = 0; i < _PetData.Length; i++)
		{
			// Reached when the slot for the id holds a different pet, for instance when the array
			// has gaps or another order.
			if (_PetData[i].Id == petId)
			{
				return _PetData[i];
			}
		}

		return null;
	}

	public int[] GetFilteredPetIds(PetData.EffectType effect, string effectTroopTypeFilterData)
	{
		List<int> petIds = new List<int>();
		foreach (var petData in Pets)
		{
			// The string overloads use a case-insensitive substring test, so a filter of "dragon"
			// matches a troop type "Dragon". The int overloads need an exact EffectData match.
			if (petData.Effect == effect && petData.EffectTroopType.ContainsCaseInsenitive(effectTroopTypeFilterData, System.StringComparison.CurrentCultureIgnoreCase))
			{
				petIds.Add(petData.Id);
			}
		}

		return petIds.ToArray();
	}

	public int[] GetFilteredPetIds(PetData.EffectType effect, int effectDataFilterData)
	{
		List<int> petIds = new List<int>();
		foreach (var petData in Pets)
		{
			if (petData.Effect == effect && petData.EffectData == effectDataFilterData)
			{
				petIds.Add(petData.Id);
			}
		}

		return petIds.ToArray();
	}

	public PetData[] GetFilteredPetData(PetData.EffectType effect, string effectTroopTypeFilterData)
	{
		List<PetData> petCollection = new List<PetData>();
		foreach (var petData in Pets)
		{
			if (petData.Effect == effect && petData.EffectTroopType.ContainsCaseInsenitive(effectTroopTypeFilterData, System.StringComparison.CurrentCultureIgnoreCase))
			{
				petCollection.Add(petData);
			}
		}

		return petCollection.ToArray();
	}

	public PetData[] GetFilteredPetData(PetData.EffectType effect, int effectDataFilterData)
	{
		List<PetData> petCollection = new List<PetData>();
		foreach (var petData in Pets)
		{
			if (petData.Effect == effect && petData.EffectData == effectDataFilterData)
			{
				petCollection.Add(petData);
			}
		}

		return petCollection.ToArray();
	}

	public void InitData()
	{
		GWEconomyModel.PetReleaseDate[] releaseDates = GWGameState.Inst.EconomyModel.PetReleaseDates;
		if (releaseDates == null)
		{
			// With no release dates the method returns before the localizing loop, leaving
			// LocalizedName unset.
			return;
		}

		for (int i = 0; i < releaseDates.Length; i++)
		{
			GWEconomyModel.PetReleaseDate releaseDate = releaseDates[i];
			// Only entries flagged as unreleased change anything. Pets missing from the list keep
			// IsReleased true.
			if (!releaseDate.IsReleased)
			{
				PetData petData = GetPetData(releaseDate.PetId);
				if (petData != null)
				{
					petData.ReleaseDate = releaseDate.Date;
					petData.IsReleased = false;
				}
			}
		}

		// Localize all the pet's name
		foreach (var pet in Pets)
		{
			pet.UpdateLocalizedName();
		}
	}

	public int CountReleasedPets()
	{
		// A zero count is not cached, so with no released pets the loop reruns on every call.
		if (_TotalReleasedPets <= 0)
		{
			int totalCount = 0;
			foreach (PetData petData in Pets)
			{
				if (petData == null)
				{
					continue;
				}

				if (petData.IsReleased)
				{
					totalCount++;
				}
			}

			_TotalReleasedPets = totalCount;
		}

		return _TotalReleasedPets;
	}
}
