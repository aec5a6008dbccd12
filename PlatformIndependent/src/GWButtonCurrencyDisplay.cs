/*
 * One cost row: a label and icon kept in step for depth, font size, alpha and fades, with the
 * sizer refreshed after any layout change.
 */
using UnityEngine;


public class GWButtonCurrencyDisplay : MonoBehaviour
{
	public UILabel Label;
	public UITexture Icon;
	public GWSizer Sizer;

	public void SetUIDepth(int newDepth)
	{
		if (Label != null)
		{
			// The label sits one depth above the icon so the text draws over it.
			Label.depth = newDepth + 1;
		}

		if (Icon != null)
		{
			Icon.depth = newDepth;
		}
	}

	public void SetSizerGrowDirection(GWSizer.GrowDirections growDirection, bool growCentered = false)
	{
		if (Sizer != null)
		{
			Sizer.GrowDirection = growDirection;
			Sizer.GrowCentered = growCentered;

			Sizer.ForceRefresh();
		}
	}

	public void SetLabelFontSize(int fontSize)
	{
		if (Label != null)
		{
			Label.fontSize = fontSize;
		}

		if (Sizer != null)
		{
			// Refreshing the sizer lets the row resize to fit the new font size.
			Sizer.ForceRefresh();
		}
	}

	public void SetAlpha(float alpha)
	{
		Label.alpha = alpha;
		Icon.alpha = alpha;
	}

	public void FadeWidget(float alpha, float duration, float delay = -1)
	{
		HelperFunctions.FadeWidget(Label, Label.alpha, alpha, duration, delay);
		HelperFunctions.FadeWidget(Icon, Label.alpha, alpha, duration, delay);
	}
}
