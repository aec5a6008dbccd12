/*
 * One row of the recipe list. PopulateInfo stores the recipe and writes its name, forge-limit pip,
 * multiplier and icon. Start shows a countdown subtitle for a recipe that is live for a limited
 * time. onSelected raises RecipeSelectedListeners with the stored recipe, whose signature matches
 * the crafting panel's OnRecipeSelected. Start reads Recipe, so PopulateInfo must run before Unity
 * calls Start.
 */
using UnityEngine;
using System;

public class SoulforgeRecipeEntry : GWButtonDraggable
{
    public UILabel RecipeLabel;
    public UILabel RecipeSubtitle;

    public UILabel ForgeLimitLabel;
    public UILabel MultiplierLabel;

    public GWSizer LabelSizer;

    public UITexture IconTexture;
    public UISprite PipBackground;

    public Color ActiveTextColor;
    public Color InactiveTextColor;

    public delegate void RecipeSelectedHandler(SoulforgeRecipe recipe);
    /// <summary>
    /// Raised from onSelected with this row's recipe. The check before raising it skips the call
    /// when no handler is attached.
    /// </summary>
    public event RecipeSelectedHandler RecipeSelectedListeners;

    public SoulforgeRecipe Recipe
    {
        get;
        private set;
    }

    public int IndexInList
    {
        get;
        private set;
    }
  

	public void Start()
	{
		if(RecipeSubtitle != null)
		{
			if(Recipe.EndDate>0) //means recipe is temporary
			{
				long CurrentServerTimeAsEpoch = GWGameState.Inst.CurrentServerTime;

                // The countdown shows only while the server time, in milliseconds, lies strictly
                // between the start and end dates; otherwise the subtitle is hidden.
                if (Recipe.StartDateMilliseconds < CurrentServerTimeAsEpoch && Recipe.EndDateMilliseconds > CurrentServerTimeAsEpoch)
                {
					long endTimeEpoch = Recipe.EndDateMilliseconds;

					DateTime endTimeDateTime = TimeUtil.EpochToDateTime(endTimeEpoch, isInMilliseconds: true);

					RecipeSubtitle.text = string.Empty;
					// The text is cleared first, then the coroutine fills in the time left until
					// the end date using the days and hours keys.
					StartCoroutine(HelperFunctions.SetStartsInLabel(RecipeSubtitle, endTimeDateTime, "[DAYS_REMAINING]", "[HOURS_REMAINING]"));
                    RecipeSubtitle.gameObject.SetActive(true);
				}
				else
				{
                    RecipeSubtitle.gameObject.SetActive(false);
				}
			}
			else
			{
                RecipeSubtitle.gameObject.SetActive(false);
			}
		}

		if(LabelSizer != null)
		{
			LabelSizer.ForceRefresh();
		}
	}

    //Bundle the new data we've received
    public void PopulateInfo(SoulforgeRecipe recipe, int index, GWMenu parentMenu)
    {
        Recipe = recipe;
        IndexInList = index;
        
        
        // Uses the same craftability rule as the crafting panel, so the row dims exactly when
        // crafting is unavailable.
        bool isRecipeCraftable = !Recipe.SoldOut && Recipe.ForgeLimit > 0;

        if (Recipe.Name != null && RecipeLabel != null)
        {
            RecipeLabel.text = LocalizationMgr.Inst.GetEntry(Recipe.Name);
            RecipeLabel.color = isRecipeCraftable ? ActiveTextColor: InactiveTextColor;
        }

        if (ForgeLimitLabel)
        {
            // The pip and its number appear only while at least one forge remains.
            ForgeLimitLabel.gameObject.SetActive( Recipe.ForgeLimit > 0);
            if(Recipe.ForgeLimit < 100)
            {
                ForgeLimitLabel.text = HelperFunctions.LocalizeInt( Recipe.ForgeLimit );
            }
            else
            {
                // The server may send very large numbers for items with no known limit.
                ForgeLimitLabel.text = "99+";
            }
        }
        if (PipBackground)
        {
            PipBackground.gameObject.SetActive( Recipe.ForgeLimit > 0);
        }

        if (MultiplierLabel)
        {
            // A multiplier appears only when one craft yields more than one unit, such as "x5".
            if (Recipe.Target.Amount > 1)
            {
                MultiplierLabel.text = "x" + HelperFunctions.LocalizeInt(Recipe.Target.Amount);
            }
            else
            {
                MultiplierLabel.text = string.Empty;
            }
        }

        if (recipe.Target != null)
        {
            SoulforgeTextureHelper.SetSoulforgeGraphic(recipe.Target, IconTexture, parentMenu);
        }
    }

    public void onSelected()
    {
        SelectOnHover(true);
        if (RecipeSelectedListeners != null)
        {
            RecipeSelectedListeners(Recipe);
        }
    }
}
