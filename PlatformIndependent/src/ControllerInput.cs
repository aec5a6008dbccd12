/*
 * Static wrapper over UnityEngine.Input that one global flag can switch off and that redirects
 * logical input names to a single controller's entries. When ControllerManager.MasterController is
 * zero or more, gamepad button and axis names become per-controller names such as "A Button 2",
 * and joystick KeyCodes are shifted into that controller's range; keyboard and mouse names pass
 * through unchanged. When the flag is off, every query returns 0 or false before Input is touched.
 */
using UnityEngine;

public class ControllerInput 
{
	
	//The class buttons and axes from /Edit/Project Setting/Input
	public static bool InputEnabled
	{
		get
		{
			return _inputEnabled;
		}
		set
		{
			_inputEnabled = value;
		}
	}

	public static string[] InputNameList
	{
		get
		{
			return _inputNames;
		}
	}
	
	static bool _inputEnabled = true;
	/// <summary>
	/// The first 18 names are gamepad inputs and match _inputIdNames by position; every name after
	/// them starts with "KB " or "Mou" and is never remapped.
	/// </summary>
	static string[] _inputNames = {
		"A Button", "B Button", "X Button", "Y Button", 
		"Left Bumper", "Right Bumper",
		"Back", "Start",
		"Left Trigger", "Right Trigger",
		"D-Pad Horizontal", "D-Pad Vertical",
		"Horizontal", "Vertical",
		"Camera Horizontal", "Camera Vertical",
		"L3 Click", "R3 Click",
		"KB Menu X","KB Menu Y",
		"KB Menu LB", "KB Menu RB", "KB Menu LT", "KB Menu RT","KB Menu A","KB Menu B",
		"KB Menu ScrollUp","KB Menu ScrollDown","KB GameInfo","KB TableStandings",
		"KB Call","KB Fold","KB Raise","KB FastForward",
		"KB Raise Increase", "KB Raise Decrease",
		"KB Behavior Aggressive","KB Behavior Timid",
		"KB Dpad Up", "KB Dpad Down","KB Dpad Left", "KB Dpad Right", "KB CameraToggle",
		"KB Menu Back", "KB Menu Pause",
		"Mouse LClick","Mouse RClick", "Mouse ScrollWheel"};
	/// <summary>
	/// Four entries per gamepad name, for controllers 0 to 3, in the same order as _inputNames, so
	/// index i * 4 + ctrlId selects controller ctrlId's entry for name i; both arrays must stay in
	/// step.
	/// </summary>
	static string[] _inputIdNames = {
		"A Button 0", "A Button 1", "A Button 2", "A Button 3", 
		"B Button 0", "B Button 1", "B Button 2", "B Button 3",  
		"X Button 0", "X Button 1", "X Button 2", "X Button 3", 
		"Y Button 0", "Y Button 1", "Y Button 2", "Y Button 3", 
		"Left Bumper 0", "Left Bumper 1", "Left Bumper 2", "Left Bumper 3",
	
		"Right Bumper 0", "Right Bumper 1", "Right Bumper 2", "Right Bumper 3",  
		"Back 0", "Back 1", "Back 2", "Back 3",  
		"Start 0", "Start 1", "Start 2", "Start 3", 
		"Left Trigger 0", "Left Trigger 1", "Left Trigger 2", "Left Trigger 3",
	
		"Right Trigger 0", "Right Trigger 1", "Right Trigger 2", "Right Trigger 3",
		"D-Pad Horizontal 0", "D-Pad Horizontal 1", "D-Pad Horizontal 2", "D-Pad Horizontal 3", 
		"D-Pad Vertical 0", "D-Pad Vertical 1", "D-Pad Vertical 2", "D-Pad Vertical 3",
	
		"Horizontal 0", "Horizontal 1", "Horizontal 2", "Horizontal 3",   
		"Vertical 0", "Vertical 1", "Vertical 2", "Vertical 3", 
		"Camera Horizontal 0", "Camera Horizontal 1", "Camera Horizontal 2", "Camera Horizontal 3", 
		"Camera Vertical 0", "Camera Vertical 1", "Camera Vertical 2", "Camera Vertical 3", 
	
		"L3 Click 0", "L3 Click 1", "L3 Click 2", "L3 Click 3", 
		"R3 Click 0", "R3 Click 1", "R3 Click 2", "R3 Click 3"};
	
	static string GetInputName(string axisName, int ctrlId)
	{
		// Keyboard and mouse names are shared by all controllers, so they are returned unchanged.
		if (axisName.Substring(0,3) == "KB " || axisName.Substring(0,3) == "Mou")
		{
			return axisName;
		}
		
		for (int i = 0; i < _inputNames.Length; i++)
		{
			if (axisName == _inputNames[i])
			{
				// Example: "B Button" is index 1, so controller 2 gives _inputIdNames[6], which is
				// "B Button 2".
				return _inputIdNames[i * 4 + ctrlId];
			}
		}
		// Names that are not in the list get the controller number appended, e.g. "Jump" with
		// controller 1 becomes "Jump 1".
		return axisName + " " + ctrlId;
	}
	
	
	public static float GetAxis(string axisName) 
	{
		if (!_inputEnabled)
		{
			return 0;
		}
		
		// When MasterController is negative, the unmapped name is queried directly.
		if (ControllerManager.MasterController >= 0)
		{
			return Input.GetAxis(GetInputName(axisName, ControllerManager.MasterController));
		}
		else
		{
			return Input.GetAxis(axisName);
		}
	}
	
	/// <summary>
	/// Same routing as GetAxis, but it returns Unity's unsmoothed value.
	/// </summary>
	public static float GetAxisRaw(string axisName) 
	{
		if (!_inputEnabled)
		{
			return 0;
		}
		if (ControllerManager.MasterController >= 0)
		{
			return Input.GetAxisRaw(GetInputName(axisName, ControllerManager.MasterController));
		}
		else
		{
			return Input.GetAxisRaw(axisName);
		}
	}
	
	public static bool GetButton(string buttonName) 
	{
		if (!_inputEnabled)
		{
			return false;
		}
		if (ControllerManager.MasterController >= 0)
		{
			return Input.GetButton(GetInputName(buttonName, ControllerManager.MasterController));
		}
		else
		{
			return Input.GetButton(buttonName);
		}
	}
	
	public static bool GetButtonDown(string buttonName) 
	{
		if (!_inputEnabled)
		{
			return false;
		}
		if (ControllerManager.MasterController >= 0)
		{
			return Input.GetButtonDown(GetInputName(buttonName, ControllerManager.MasterController));
		}
		else
		{
			return Input.GetButtonDown(buttonName);
		}
	}
	
	public static bool GetButtonUp(string buttonName) 
	{
		if (!_inputEnabled)
		{
			return false;
		}
		if (ControllerManager.MasterController >= 0)
		{
			return Input.GetButtonUp(GetInputName(buttonName, ControllerManager.MasterController));
		}
		else
		{
			return Input.GetButtonUp(buttonName);
		}
	}
	
	public static bool GetKey(KeyCode key) 
	{
		if (!_inputEnabled)
		{
			return false;
		}		
		// KeyCodes 330 to 349 are Unity's any-joystick buttons; adding 20 per controller moves
		// into that joystick's own block, e.g. JoystickButton0 (330) with controller 1 becomes
		// 350, Joystick1Button0. Other keys are passed through unchanged.
		if (ControllerManager.MasterController >= 0 && (int)key >= 330 && (int)key < 350)
		{
			KeyCode mKey = (KeyCode)((int)key+  20 * ControllerManager.MasterController);
			return Input.GetKey(mKey);
		}
		else
		{
			return Input.GetKey(key);
		}
	}
	
	public static bool GetKey(string name) 
	{
		if (!_inputEnabled)
		{
			return false;
		}
		// Enum.Parse throws for a name that is not a KeyCode member; the parsed key then goes
		// through the same joystick remapping as GetKey(KeyCode).
		return GetKey((KeyCode)System.Enum.Parse(typeof(KeyCode), name));
	}
	
	public static bool GetKeyDown(KeyCode key) 
	{
		if (!_inputEnabled)
		{
			return false;
		}
		// Same joystick-button shift as in GetKey.
		if (ControllerManager.MasterController >= 0 && (int)key >= 330 && (int)key < 350)
		{
			KeyCode mKey = (KeyCode)((int)key+  20 * ControllerManager.MasterController);
			return Input.GetKeyDown(mKey);
		}
		else
		{
			return Input.GetKeyDown(key);
		}
	}
	
	public static bool GetKeyDown(string name) 
	{
		if (!_inputEnabled)
		{
			return false;
		}
		return GetKeyDown((KeyCode)System.Enum.Parse(typeof(KeyCode), name));
	}
	
	public static bool GetKeyUp(KeyCode key) 
	{
		if (!_inputEnabled)
		{
			return false;
		}
		if (ControllerManager.MasterController >= 0 && (int)key >= 330 && (int)key < 350)
		{
			KeyCode mKey = (KeyCode)((int)key + 20 * ControllerManager.MasterController);
			return Input.GetKeyUp(mKey);
		}
		else
		{
			return Input.GetKeyUp(key);
		}
	}
	
	public static bool GetKeyUp(string name) 
	{
		if (!_inputEnabled)
		{
			return false;
		}
		return GetKeyUp((KeyCode)System.Enum.Parse(typeof(KeyCode), name));
	}
	
}
