/*
 * Lets the player adjust the screen aspect ratio with the left stick, previewing each change, and
 * saves it only on confirm. UIRatio holds the preview value, while CurrentRatio holds the saved
 * value, read lazily from GWGameState and written back together with a settings save. The settings
 * menu stays disabled from Start until confirm or back. SetSafeframe applies the saved ratio once
 * the menu system's UIRoot exists.
 */
using System.Collections;
using UnityEngine;

public class SafeframeMenu : GWMenu
{
	// Position values for the pairs line - both X & Y should be between -1 & 1
	public Edge[] Edges;

	public GameObject TextGroup;

	public UILabel Title;

	// This is how quickly the size can change in ratio per second
	public float ChangeAmountPerSecond = 50f;
	
	/// <summary>
	/// NaN marks the value as not yet loaded; the first CurrentRatio read replaces it with
	/// GWGameState.Inst.AspectRatio.
	/// </summary>
	private float _CurrentRatio = float.NaN;

	[System.Serializable]
	public class Edge
	{
		public Vector2 PosValues;
		public GameObject Origin;
		public GameObject Horizonal;
		public GameObject Vertical;

		private UIRoot UIRoot { get { return GWMenuSuperSystem.Inst.UIRoot; } }

		public void Shift(float value)
		{
			// Moves the origin along its PosValues direction, e.g. value 10 with PosValues (1,-1)
			// gives (10,-10).
			Origin.transform.localPosition = new Vector3(value * PosValues.x, value * PosValues.y);
		}

		public void UpdateEdges()
		{
			Origin.transform.localPosition = Vector3.zero;
			// Places the lines at the UIRoot's half-size scaled by PosValues, e.g. (1,-1) with a
			// 1920x1080 manual size gives (960,-540).
			var position = new Vector3(PosValues.x*(UIRoot.manualWidth*0.5f), PosValues.y*(UIRoot.manualHeight*0.5f));
			Horizonal.transform.localPosition = position;
			Vertical.transform.localPosition = position;
		}
	}

	private UIRoot UIRoot {
		get { return GWMenuSuperSystem.Inst.UIRoot; }
	}

	private float UIRootWidth {
		get { return UIRoot.manualWidth; }
	}

	private float UIRatio { get; set; }

	public float CurrentRatio {
		get {
			if (float.IsNaN(_CurrentRatio)) {
				_CurrentRatio = GWGameState.Inst.AspectRatio;
			}
			return _CurrentRatio;
		}
		set {
			_CurrentRatio = value;
			GWGameState.Inst.AspectRatio = _CurrentRatio;
			GWLocalSave.Inst.SaveSettings();
		}
	}

	// Use this for initialization
	private void Start () {
		UIRatio = CurrentRatio;
		GWMenuSystem.DisableSettingsMenu = true;
	}
	
	// Update is called once per frame
	private void Update () {
		GameController Controller = GameInput.Inst.PrimaryController;

		// Either stick axis past 0.05 counts as input, but only the vertical axis changes the
		// ratio: with y 0.5, a 0.02 s frame and the default rate of 50, the change is 0.5, and a
		// ratio of 0.9 clamps to 1.
		if (Mathf.Abs(Controller.LeftStick.x) > 0.05f || Mathf.Abs(Controller.LeftStick.y) > 0.05f) {
			float dt = Time.deltaTime;
			float change = Controller.LeftStick.y * dt * ChangeAmountPerSecond;

			UIRatio = Mathf.Clamp(UIRatio + change, 0.7f, 1f);
			HelperFunctions.SetAspectRatio(UIRatio);
		}
	}

	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		if (controllerEvent.IsConfirmButton) {
			GWMenuSystem.DisableSettingsMenu = false;
			// Confirm saves the previewed ratio, while back re-applies the saved ratio and
			// discards the preview; every event is consumed either way.
			CurrentRatio = UIRatio;
			OnBackButtonEvent(controllerEvent);
		} else if (controllerEvent.IsBackButton) {
			GWMenuSystem.DisableSettingsMenu = false;
			HelperFunctions.SetAspectRatio(CurrentRatio);
			OnBackButtonEvent (controllerEvent);
		}
		return true;
	}

	public static IEnumerator SetSafeframe() {
		// Wait for the super system and UIRoot to be ready
		while(GWMenuSuperSystem.Inst == null || GWMenuSuperSystem.Inst.UIRoot == null) {
			yield return HelperFunctions.waitForEndOfFrame;
		}  
		HelperFunctions.SetAspectRatio(GWGameState.Inst.AspectRatio);
	}
}
