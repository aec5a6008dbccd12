/*
 * Debug screen for GWLoaderMgr's loaders. OnGUI draws one button per loader with its state, and
 * Update moves the selection with the controller's D-pad. Clicking an unselected button only
 * selects it; clicking the selected one, or pressing South, starts that loader alone through
 * GWLoaderMgr.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LoadersTest : MonoBehaviour
{
	// Selection (active?) state
	public int SelectedLoader = 0;
	/// <summary>
	/// -1 matches no index, so the first Update reports the starting selection through
	/// OnSelectLoader.
	/// </summary>
	private int PrevSelectedLoader = -1;

	// UI Parameters
	private float ButtonHeight = 30.0f;
	private float ButtonWidth = 300.0f;

	private void OnGUI()
	{
		Rect button = new Rect(Screen.width * 0.1f, Screen.height * 0.1f, ButtonWidth, ButtonHeight);
		List<GWLoader> loaders = GWLoaderMgr.Inst.Loaders;
		for ( int i = 0; i < loaders.Count; ++i )
		{
			GWLoader loader = loaders[i];

			string buttonLabel = (SelectedLoader == i ? "* " : String.Empty) + loader.name;
			if ( loader.Loading )
			{
				buttonLabel += " (LOADING...)";
			}
			else if ( loader.Loaded )
			{
				buttonLabel += " (LOADED)";
			}

			bool buttonPressed = GUI.Button(button, buttonLabel);
			if ( buttonPressed )
			{
				if ( SelectedLoader != i )
				{
					SelectedLoader = i;
				}
				else
				{
					this.OnConfirmLoader(loader);
				}
			}

			// Each button sits 4 pixels below the one before it.
			button.y += (ButtonHeight + 4);
		}
	}

	private void Update()
	{
		// Controller Input
		bool dpadUp = GameInput.Inst.PrimaryController.ButtonPressed(GameController.Buttons.DPadUp);
		bool dpadDown = GameInput.Inst.PrimaryController.ButtonPressed(GameController.Buttons.DPadDown);
		bool pressed = GameInput.Inst.PrimaryController.ButtonPressed(GameController.Buttons.South);

		List<GWLoader> loaders = GWLoaderMgr.Inst.Loaders;

		// Selection handling
		if ( dpadUp )
		{
			// Adds Count - 1 before the modulo so moving up wraps: with 3 loaders, index 0 becomes
			// (0 + 2) % 3 = 2. The list needs at least one loader.
			SelectedLoader = (SelectedLoader + loaders.Count - 1) % loaders.Count;
		}
		if ( dpadDown )
		{
			SelectedLoader = (SelectedLoader + 1) % loaders.Count;
		}

		if ( SelectedLoader != PrevSelectedLoader )
		{
			PrevSelectedLoader = SelectedLoader;
			OnSelectLoader(loaders[SelectedLoader]);
		}
		if ( pressed )
		{
			OnConfirmLoader(loaders[SelectedLoader]);
		}
	}

	public void OnSelectLoader(GWLoader loader)
	{
		Debug.Log("OnSelect " + loader.name);
	}

	public void OnConfirmLoader(GWLoader loader)
	{
		Debug.Log("OnConfirm " + loader.name);
		StartCoroutine(LoadLoader(loader));
	}
	private IEnumerator LoadLoader(GWLoader loader)
	{
		List<GWLoader> loaders = new List<GWLoader>();
		loaders.Add(loader);

		// Load takes a list, so the single loader is wrapped in one; the coroutine ends right
		// after the call.
		GWLoaderMgr.Inst.Load(loaders);

		yield break;
	}
}
