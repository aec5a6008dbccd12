/*
 * Shows one gem colour's goal row: a heading and a background chosen by the colour index, and a
 * group of toggles whose index is the priority. Init records the colour, the inactive colour and
 * the priority, then runs InitAsync, which sets up the toggles and starts loading the background.
 * Clicking a toggle updates CurrentPriority and recolours the row at the end of the frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GuildTaskGoalDisplay : GWToggleGroup
{
	public UILabel Heading;
	public UITexture BackgroundTexture;
	protected Color InactiveColor;

	public GemColor ButtonColor
	{
		get;
		protected set;
	}

	public int CurrentPriority
	{
		get;
		protected set;
	}

	public Coroutine Init(GWMenu parent, int colorInt, int currentPriority)
	{
		return Init(parent, (GemColor)colorInt, currentPriority);
	}

	public Coroutine Init(GWMenu parent, GemColor color, int currentPriority)
	{
		ButtonColor = color;
		// Taken from the first toggle before any recolouring, so it is the prefab's unselected
		// colour.
		InactiveColor = Toggles[0].Background.color;
		CurrentPriority = currentPriority;
		return GWGameState.Inst.StartCoroutine(InitAsync(parent));
	}

	protected IEnumerator InitAsync(GWMenu parent)
	{
		var runningCoroutines = new List<Coroutine>();

		int colorIndex = (int)ButtonColor;
		Heading.TextId(string.Format("[TASKS_{0}]", colorIndex));

		// The colour index is clamped into the file base table, so an index past its end uses the
		// last entry.
		string backgroundFileBase = GuildTaskDisplayStatue.KingdomFilebases[Mathf.Clamp(colorIndex, 0, GuildTaskDisplayStatue.KingdomFilebases.Length - 1)];
		string backgroundFileName = HelperFunctions.GetBackgroundTextureFilePath(backgroundFileBase);
		runningCoroutines.Add(HelperFunctions.SetTextureAndOffset(BackgroundTexture, backgroundFileName, backgroundFileBase, 0.0f, 0.0f, true, HelperFunctions.ImageRatio.Automatic, 1.0f, false));

		for (int i = 0; i < Toggles.Count; i++)
		{
			Toggles[i].Init(parent);
			// A priority outside 0 to Toggles.Count - 1 leaves every toggle off.
			if (i == CurrentPriority)
			{
				Toggles[i].Toggled = true;
			}
			int idx = i;
			EventDelegate.Add(Toggles[i].OnClick, delegate()
			{
				if (Toggles[idx].Toggled)
				{
					CurrentPriority = idx;
					HelperFunctions.DoActionAtEndOfFrame(ColorToggles);
				}
			});
		}
		ColorToggles();

		for (int i = 0; i < runningCoroutines.Count; i++)
		{
			yield return runningCoroutines[i];
		}
		yield break;
	}

	protected void ColorToggles()
	{
		Color toggleColor = HelperFunctions.GemColorToColor(ButtonColor, true);
		bool done = false;

		// Walks from the last toggle down. Toggles after the selected one get InactiveColor, the
		// selected one's sprite gets the gem colour, and each earlier one is darker by a factor of
		// 0.75 in value. For example, with index 2 of five selected, toggles 4 and 3 are inactive,
		// toggle 1 gets 0.75 of the value and toggle 0 gets 0.5625. With none toggled, all are
		// inactive.
		for (int i = Toggles.Count - 1; i >= 0; i--)
		{
			UISprite toggleBackground = Toggles[i].Background;
			if (Toggles[i].Toggled)
			{
				done = true;
			}
			if (!done)
			{
				toggleBackground.color = InactiveColor;
			}
			else if (Toggles[i].Toggled)
			{
				Toggles[i].ToggledSprite.color = toggleColor;
			}
			else if (done)
			{
				// color current button darker
				float h, s, v;
				Color.RGBToHSV(toggleColor, out h, out s, out v);
				toggleColor = Color.HSVToRGB(h, s, v * 0.75f);
				toggleBackground.color = toggleColor;
			}
		}
	}
}
