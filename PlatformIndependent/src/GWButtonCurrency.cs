/*
 * Shows one or more costs on a button as icon-and-amount rows made from CurrencyPrefab under
 * CurrencyParent. It can also disable the button when the user can't pay. SetCurrencies compares
 * the new costs with the last ones and rebuilds only when the count or content changed. A rebuild
 * destroys every row, creates fresh ones with icons and localized amounts, and refreshes the
 * sizers. SetRealMoneyCost clears the rows and shows a price string on the base Label instead. The
 * other setters restyle existing rows, and CanUserAfford checks a cost against balances in
 * GWGameState.Inst.UserData.
 */
using System.Collections.Generic;
using UnityEngine;
public class GWButtonCurrency : GWButtonDraggable
{
	/// <summary>
	/// RewardId picks an entry within a reward type, such as a jewel or key index or a rune id. The
	/// two-argument constructor leaves it at 0.
	/// </summary>
	public struct RewardCost
	{
		public RewardType RewardType;
		public int RewardId;
		public int RewardCostAmount;
		public RewardCost(RewardType type, int amount)
		{
			RewardType = type;
			RewardCostAmount = amount;
			RewardId = 0;
		}

		public RewardCost(RewardType type, int id, int amount)
		{
			RewardType = type;
			RewardId = id;
			RewardCostAmount = amount;
		}
		/// <summary>
		/// Equal only when type, id and amount all match. Equals and GetHashCode keep the default
		/// value-type behaviour, and SetCurrencies uses only the operators.
		/// </summary>
		public static bool operator ==(RewardCost a, RewardCost b)
		{
			return a.RewardType == b.RewardType && a.RewardId == b.RewardId && a.RewardCostAmount == b.RewardCostAmount;
		}

		public static bool operator !=(RewardCost a, RewardCost b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	};

	public GWButtonCurrencyDisplay CurrencyPrefab;
	public GWSizer CurrencyParent;

	/// <summary>
	/// Holds the caller's array itself. Editing that array in place and passing it again therefore
	/// compares equal and skips the rebuild.
	/// </summary>
	private RewardCost[] CurrentCosts = null;

	private List<GWButtonCurrencyDisplay> CurrencyObjects = new List<GWButtonCurrencyDisplay>();
	public void SetCurrency(RewardCost cost, bool disableOnInsufficientCurrencies = false)
	{
		SetCurrencies(new RewardCost[] { cost }, disableOnInsufficientCurrencies);
	}

	public void SetCurrencies(RewardCost[] costs, bool disableOnInsufficientCurrencies = false)
	{
		int currentObjectCount = CurrencyObjects.Count;
		if (costs == null)
		{
			Debug.LogWarning("cost arrays are invalid!");
			return;
		}
		// Compares the new count with the number of rows. For example, 2 rows and 3 costs always
		// rebuild, and equal counts fall through to a per-entry comparison.
		bool isDirty = costs.Length != currentObjectCount;
		if (!isDirty && CurrentCosts != null)
		{
			for (int i = 0; i < costs.Length; i++)
			{
				if (i < CurrentCosts.Length && costs[i] != CurrentCosts[i])
				{
					isDirty = true;
					break;
				}
			}
			if (!isDirty)
			{
				// Nothing changed, so Disabled keeps its old value even if the user's balances
				// have since changed.
				return;
			}
		}
		// Clearing empties CurrencyObjects, so the reuse branch below finds nothing and each row
		// is instantiated fresh.
		ClearCostObjects();
		GWButtonCurrencyDisplay newDisplay = null;
		int index = 0;
		bool isMissingAnyCurrency = false;
		for (int i = 0; i < costs.Length; i++)
		{
			if (CurrencyObjects.Count > index && CurrencyObjects[index] != null)
			{
				newDisplay = CurrencyObjects[index];
			}
			else
			{
				newDisplay = CurrencyParent.gameObject.InstantiateChild(CurrencyPrefab);
			}
			IconTextureHelper.SetTextureFromType(costs[i].RewardType, costs[i].RewardId, newDisplay.Icon, new IconTextureOptions { Souls_UseImageOfAGroupOfSouls = false });
			newDisplay.Label.text = HelperFunctions.LocalizeInt(costs[i].RewardCostAmount);
			newDisplay.Sizer.ForceRefresh();
			if (CurrencyObjects.Count <= index)
			{
				CurrencyObjects.Add(newDisplay);
			}
			// Affordability is checked only when asked. Otherwise Disabled ends false, which
			// re-enables a button that was disabled.
			if (disableOnInsufficientCurrencies && !CanUserAfford(costs[i]))
			{
				isMissingAnyCurrency = true;
			}
			index++;
		}

		CurrencyParent.ForceRefresh();
		Disabled = isMissingAnyCurrency;
		CurrentCosts = costs;
	}

	public void SetRealMoneyCost(string realMoneyCostString)
	{
		// A real-money price always leaves the button enabled.
		Disabled = false;
		ClearCostObjects();

		if (Label != null)
		{
			Label.text = realMoneyCostString;
		}
		else
		{
			Debug.LogWarning("Cannot set a real money cost on a currency button without a base label!");
		}
	}

	public void ClearCostObjects()
	{
		// Removes from the end with DestroyImmediate, so the rows are gone before the sizing list
		// is cleared in the same frame.
		for (int i = CurrencyObjects.Count - 1; i >= 0; i--)
		{
			DestroyImmediate(CurrencyObjects[i].gameObject);
			CurrencyObjects.RemoveAt(i);
		}

		if (CurrencyParent)
		{
			CurrencyParent.ClearSizingList();
		}
		CurrencyObjects.Clear();
	}

	/// <summary>
	/// This and the next two setters affect only rows that already exist. A later rebuild creates
	/// rows with the prefab's defaults, so call them after SetCurrencies.
	/// </summary>
	public void SetCurrencyDisplayItemUIDepths(int newDepth)
	{
		if (CurrencyObjects == null)
		{
			return;
		}
		for (int i = CurrencyObjects.Count - 1; i >= 0; i--)
		{
			if (CurrencyObjects[i] == null)
			{
				continue;
			}

			CurrencyObjects[i].SetUIDepth(newDepth);
		}
	}

	public void SetGrowDirection(GWSizer.GrowDirections growDirection, bool growCentered = false)
	{
		if (CurrencyObjects == null)
		{
			return;
		}
		for (int i = CurrencyObjects.Count - 1; i >= 0; i--)
		{
			if (CurrencyObjects[i] == null)
			{
				continue;
			}

			CurrencyObjects[i].SetSizerGrowDirection(growDirection, growCentered);
		}
	}

	public void SetCurrencyDisplayItemFontSize(int fontSize)
	{
		if (CurrencyObjects == null)
		{
			return;
		}
		for (int i = CurrencyObjects.Count - 1; i >= 0; i--)
		{
			if (CurrencyObjects[i] == null)
			{
				continue;
			}

			CurrencyObjects[i].SetLabelFontSize(fontSize);
		}
	}

	private bool CanUserAfford(RewardCost cost)
	{
		return CanUserAfford(cost.RewardType, cost.RewardCostAmount, cost.RewardId);
	}

	private bool CanUserAfford(RewardType currencyType, int cost, int id)
	{
		// Each case compares a stored balance with the cost. Types not listed return false and so
		// count as unaffordable.
		switch (currencyType)
		{
			case RewardType.Gems:
				return (GWGameState.Inst.UserData.Gems >= cost);
			case RewardType.Glory:
				// A missing WeeklyTokens counts as a balance of 0.
				return ((GWGameState.Inst.UserData.WeeklyTokens != null ? GWGameState.Inst.UserData.WeeklyTokens.Amount : 0) >= cost);
			case RewardType.Gold:
				return (GWGameState.Inst.UserData.Gold >= cost);
			case RewardType.Souls:
				return (GWGameState.Inst.UserData.Souls >= cost);
			case RewardType.TreasureMaps:
				return (GWGameState.Inst.UserData.TreasureMaps >= cost);
			case RewardType.Jewel:
				// The id is capped at the last index. For example, id 9 with 4 jewel entries
				// checks entry 3. Keys are capped the same way below.
				return (GWGameState.Inst.UserData.Jewels[Mathf.Min(id, GWGameState.Inst.UserData.Jewels.Length - 1)] >= cost);
			case RewardType.JewelDiamond:
				return (GWGameState.Inst.UserData.Diamonds >= cost);
			case RewardType.JewelShard:
				return (GWGameState.Inst.UserData.JewelShards >= cost);
			case RewardType.Keys:
				return (GWGameState.Inst.UserData.KeyTypes[Mathf.Min(id, GWGameState.Inst.UserData.KeyTypes.Length - 1)] >= cost);
			case RewardType.Rune:
				// A rune the user doesn't have counts as 0.
				return ((GWGameState.Inst.UserData.Runes.ContainsKey(id) ? GWGameState.Inst.UserData.Runes[id] : 0) >= cost);
			case RewardType.VaultKeys:
				return (GWGameState.Inst.UserData.VaultKeys >= cost);
		}

		return false;
	}
}
