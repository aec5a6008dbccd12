/*
 * Wraps a UIInput as a menu child that handles controller input. The confirm button toggles the
 * field's selection, and selecting it also starts the virtual keyboard coroutine. While the field
 * is selected it swallows every other event, so the parent menu does not react. SetText pushes one
 * string into the label, the saved value, the value and the title together.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

public class GWInputField : GWMenuChild {
	public UISprite Background;
	public UIInput InputField;

	public string TitleText;

	public bool CensorInput = true;

	public delegate void OnKeyboardClosedDelegate(GWInputField inputField);
	public OnKeyboardClosedDelegate OnKeyboardClosed {get;set;}

	public bool VirtualKeyboardDisplayed {get; private set;}
	public string VirtualKeyboardText {get; private set;}

	void Awake() {
		VirtualKeyboardText = string.Empty;
	}

	#region Button Controls
	public override bool OnControllerEvent(ControllerEvent controllerEvent) {
		// While the keyboard is up, every controller event is consumed here and reaches neither
		// the field nor the parent.
		if(VirtualKeyboardDisplayed){
			return true;
		}

		// Without a field, this behaves like a plain menu child.
		if(InputField == null) {
			return base.OnControllerEvent(controllerEvent);
		}

		if(controllerEvent.IsConfirmButton) {
			if(InputField.isSelected) {
				InputField.isSelected = false;
			} else {
				InputField.isSelected = true;

				DisplayVirtualKeyboard();
			}
			return true;
		}

		if(InputField.isSelected) {
			//selected but no confirm button, don't pass it up to the parent menu
			return true;
		}

		return base.OnControllerEvent(controllerEvent);	
	}
	#endregion

	#region StartInput
	public Coroutine DisplayVirtualKeyboard() {
		return StartCoroutine(DisplayVirtualKeyboardAsync());
	}

	private IEnumerator DisplayVirtualKeyboardAsync() {
		VirtualKeyboardDisplayed = false;
		yield break;

	}
	#endregion

	#region SetText
	public void SetText(string text) {
		VirtualKeyboardText = text;

		InputField.label.text = text;
		InputField.savedAs = text;

		InputField.value = text;

		TitleText = text;
	}

	public void ClearText() {
		SetText(string.Empty);
	}

	/// <summary>
	/// Reads as empty and ignores writes when no field is assigned; SetText has no such check and
	/// needs InputField to be set.
	/// </summary>
	public string Value 	{
		get	{
			return InputField == null ? string.Empty : InputField.value;
		}
		set	{
			if(InputField != null) {
				InputField.value = value;
			}
		}
	}

	public void SetDefaultText(string defaultText) {
		if(InputField != null) {
			InputField.SetDefaultText(defaultText);
		}
	}
	#endregion

	protected override void OnClick() {
		//nothing to do here; overriding keeps the base click handling from acting on the input field.
	}
}
