/*
 * Shows a level-up choice: a title holding the level number, a subtitle, and one cost entry for
 * each pet-food colour and amount the level needs. SetData stores the cost list and rebuilds the
 * cost row. Cost entries are pooled in DisplayCurrencies and reused or hidden on later calls
 * rather than destroyed. The button disables itself when the player's stock of any listed food
 * falls short.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PetUpgradeLevelUpButton : GWButton
{
    #region Inspector Variables
    public GWButtonCurrencyDisplay CurrencyPrefab;
    public GWSizer CostSizer;

    public UILabel Title;
    public UILabel Subtitle;
    #endregion

    #region Member Variables
    /// <summary>
    /// Pool of cost entries created under CostSizer; it only grows, and entries past the current
    /// cost count are hidden.
    /// </summary>
    protected List<GWButtonCurrencyDisplay> DisplayCurrencies;
    #endregion

    #region Properties
    /// <summary>
    /// The food-type and amount pairs last passed to SetData, kept for whoever handles the click.
    /// </summary>
    public List<KeyValuePair<PetData.FoodType, int>> ButtonFoodTypes { get; protected set; }

    #endregion

    #region Public and Protected Functions
    public void SetData(List<KeyValuePair<PetData.FoodType, int>> foodTypes, int level, string subtitle, string title = "[LEVEL_NUMBER]")
    {
        ButtonFoodTypes = foodTypes;
        Title.TextId(title, level);
        Subtitle.TextId(subtitle);
        SetCurrencyDisplays(foodTypes);
    }

    protected void SetCurrencyDisplays(List<KeyValuePair<PetData.FoodType, int>> foodTypes)
    {
        if (DisplayCurrencies == null)
        {
            DisplayCurrencies = new List<GWButtonCurrencyDisplay>();
        }

        GameObject costParent = CostSizer.gameObject;

        // A null cost list means the level is free: the cost row is hidden and the button is
        // enabled.
        if (foodTypes == null)
        {
            Disabled = false;
            costParent.SetActive(false);
            return;
        }

        int i = 0;
        costParent.SetActive(true);

        GWUserData userData = GWGameState.Inst.UserData;

        bool hasEnough = true;
        // Add the displays for each food type this ability takes
        foreach (var kvp in foodTypes)
        {
            // Grows the pool only when there are more costs than entries created so far; existing
            // entries are reused in order.
            if (DisplayCurrencies.Count <= i)
            {
                GWButtonCurrencyDisplay display = costParent.InstantiateChild<GWButtonCurrencyDisplay>(CurrencyPrefab);
                DisplayCurrencies.Add(display);
            }

            GWButtonCurrencyDisplay currencyDisplay = DisplayCurrencies[i];
            currencyDisplay.gameObject.SetActive(true);

            IconTextureHelper.SetTextureFromType(RewardType.PetFood, (int)kvp.Key, currencyDisplay.Icon, new IconTextureOptions()
            {
                FitInWidget = true,
                TrimEmptyEdges = true
            });
            currencyDisplay.Label.text = HelperFunctions.LocalizeInt(kvp.Value);
            if (currencyDisplay.Sizer != null)
            {
                currencyDisplay.Sizer.ForceRefresh();
            }

            // Each pair is checked on its own against the full stock, and an exact match counts as
            // enough. Example: costs of 5 red and 3 blue against a stock of 5 red and 2 blue
            // disable the button.
            if (userData.GetPetFoodColorAmount(kvp.Key) < kvp.Value)
            {
                hasEnough = false;
            }

            ++i;
        }

        //get rid of extras
        for (int j = i; j < DisplayCurrencies.Count; ++j)
        {
            DisplayCurrencies[j].gameObject.SetActive(false);
        }

        // The cost row is re-laid out only after all entries have been shown or hidden, so its
        // size covers just the active ones.
        CostSizer.ForceRefresh();
        Disabled = !hasEnough;
    }

    #endregion
}
