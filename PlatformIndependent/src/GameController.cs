using System.Collections;
using UnityEngine;

/// <summary>
/// Maintains game controller state and sends events
/// </summary>
/// <remarks>
/// Using GameController.PrimaryController to set the OnControlMethodChanged event for the primary GameController.
/// Local controllers should do their own GameController.OnControlMethodChanged event registration
/// </remarks>
public class GameController : MonoBehaviour
{
    #region Constants
    /// <summary>
    /// Confirm and back are fixed to the south and east face buttons; menus that compare against
    /// these constants follow any change here.
    /// </summary>
    public const GameController.Buttons CONFIRM_BUTTON = GameController.Buttons.South;
    public const GameController.Buttons BACK_BUTTON = GameController.Buttons.East;
    #endregion

    #region Public Vars
    
    /// <summary>
    /// Invoked only when CurrentInputType actually changes value, never on every frame.
    /// </summary>
    public OnControlMethodChangedDelegate OnControlMethodChanged;
    
    public ControllerType _ControllerType;
    /// <summary>
    /// Should the Controller send the button released event?
    /// </summary>
    public bool SendButtonReleaseEvents;

    /// <summary>
    /// The button that is currently being pressed
    /// </summary>
    public GameController.Buttons PressedButton;

    /// <summary>
    /// The button that was pressed on the last frame
    /// </summary>
    private GameController.Buttons LastPressedButton;

    /// <summary>
    /// The raw states of all of the buttons
    /// </summary>
    public bool[] ButtonStates;

    /// <summary>
    /// The states of all of the buttons on the last frame
    /// </summary>
    public bool[] PrevButtonStates;

    /// <summary>
    /// The current values of the DPad axes
    /// </summary>
    public Vector2 DPadValues;

    /// <summary>
    /// The current values of the left stick
    /// </summary>
    public Vector2 LeftStick;

    /// <summary>
    /// The current values of the right stick
    /// </summary>
    public Vector2 RightStick;

    /// <summary>
    /// The current values of the Trigger Buttons
    /// </summary>
    public Vector2 Triggers;

    /// <summary>
    /// Is the left trigger currently pressed
    /// </summary>
    public bool LeftTriggerPressed;

    /// <summary>
    /// Is the right trigger currently pressed
    /// </summary>
    public bool RightTriggerPressed;

    /// <summary>
    /// Is the player using a keyboard to navigate?
    /// </summary>
    public bool IsKeyboardAction;

    /// <summary>
    /// Keeps time since the last time a button was pressed.  Used for determining if a button press is repeating
    /// </summary>
    public float DPadPressedDelay;
    #endregion

    #region Private Vars
    /// <summary>
    /// Has the game established that a controller is connected yet?
    /// </summary>
    private bool HasInitialConnection = false;

    /// <summary>
    /// Set while ShowMissingController runs so a second coroutine is not started on each frame the
    /// controller stays missing.
    /// </summary>
    private bool ErrorShown = false;

    /// <summary>
    /// Cached names of the joystick buttons
    /// </summary>
    protected string[] joyStickButtonNames;

    /// <summary>
    /// Index of the first keyboard button
    /// </summary>
    private const int KeyboardButtonStartIndex = 20;

    /// <summary>
    /// Index after the last keyboard button
    /// </summary>
    private const int KeyboardButtonEndIndex = 107;
    #endregion

    /// <summary>
    /// The threshold that the left stick's must meet to be considered "pressed" for emulating the dpad
    /// </summary>
    public float LeftStickDPadTolerance = 0.1f;

    /// <summary>
    /// The time that needs to pass after pressing the d-pad or a shoulder button to be considered
    /// a repeated button action
    /// </summary>
    public float DPadRepeatDelay = 0.5f;

    /// <summary>
    /// The time that needs to pass in between repeated button events
    /// </summary>
    public float DPadRepeatingDelay = 0.25f;

    /// <summary>
    /// Starts in touch mode, so the first controller button seen announces a switch to Controller.
    /// </summary>
    private InputType _currentInputType = InputType.Touch;

    private Vector3 LastMousePos = Vector3.zero;

    /// <summary>
    /// Buttons that can be pressed
    /// </summary>
    public enum Buttons
    {
        /// <summary>
        /// None is -1 so it falls outside every array index; the range checks in ButtonJustPressed
        /// and IsButtonPressed return false for it.
        /// </summary>
        None = -1,

        // Generic Button IDs
        South = 0,
        /// <summary>
        /// The confirm button (CONFIRM_BUTTON) under its own name.
        /// </summary>
        ConfirmButton = South,
        A = South,
        East = 1,
        West = 2,
        North = 3,
        LeftBumper = 4,
        RightBumper = 5,

        // PC Specific Names
        Select = 6,
        Start = 7,

        LeftStickClick = 8,
        RightStickClick = 9,
        DPadLeft = 10,
        DPadRight = 11,
        DPadUp = 12,
        DPadDown = 13,
        RStickLeft = 14,
        RStickRight = 15,
        RStickUp = 16,
        RStickDown = 17,
        LeftTrigger = 18,
        RightTrigger = 19,

        // Must be the last controller button
        NumControllerButtons = 19,

        /// <summary>
        /// Keyboard buttons start at 20 and run in the same order as KeyMappings, so KeyboardQ is
        /// 21 and maps to KeyMappings[1]. Reordering either list breaks the mapping.
        /// </summary>
        KeyboardEscape = 20,
        KeyboardQ,
        KeyboardW,
        KeyboardE,
        KeyboardR,
        KeyboardT,
        KeyboardY,
        KeyboardU,
        KeyboardI,
        KeyboardO,
        KeyboardP,
        KeyboardLeftBracket,
        KeyboardRightBracket,
        KeyboardBackslash,
        KeyboardA,
        KeyboardS,
        KeyboardD,
        KeyboardF,
        KeyboardG,
        KeyboardH,
        KeyboardJ,
        KeyboardK,
        KeyboardL,
        KeyboardSemiColon,
        KeyboardQuote,
        KeyboardZ,
        KeyboardX,
        KeyboardC,
        KeyboardV,
        KeyboardB,
        KeyboardN,
        KeyboardM,
        KeyboardComma,
        KeyboardPeriod,
        KeyboardSlash,
        KeyboardBackQuote,
        KeyboardAlpha1,
        KeyboardAlpha2,
        KeyboardAlpha3,
        KeyboardAlpha4,
        KeyboardAlpha5,
        KeyboardAlpha6,
        KeyboardAlpha7,
        KeyboardAlpha8,
        KeyboardAlpha9,
        KeyboardAlpha0,
        KeyboardMinus,
        KeyboardEquals,
        KeyboardF1,
        KeyboardF2,
        KeyboardF3,
        KeyboardF4,
        KeyboardF5,
        KeyboardF6,
        KeyboardF7,
        KeyboardF8,
        KeyboardF9,
        KeyboardF10,
        KeyboardF11,
        KeyboardF12,
        KeyboardKeypad0,
        KeyboardKeypad1,
        KeyboardKeypad2,
        KeyboardKeypad3,
        KeyboardKeypad4,
        KeyboardKeypad5,
        KeyboardKeypad6,
        KeyboardKeypad7,
        KeyboardKeypad8,
        KeyboardKeypad9,
        KeyboardKeypadPeriod,
        KeyboardKeypadDivide,
        KeyboardKeypadMultiply,
        KeyboardKeypadMinus,
        KeyboardKeypadPlus,
        KeyboardKeypadEnter,
        KeyboardUpArrow,
        KeyboardDownArrow,
        KeyboardRightArrow,
        KeyboardLeftArrow,
        KeyboardInsert,
        KeyboardHome,
        KeyboardEnd,
        KeyboardPageUp,
        KeyboardPageDown,
        KeyboardReturn,
        KeyboardSpace,

        // Number of buttons for an array
        NumButtons,
    }

    /// <summary>
    /// Type of controller
    /// </summary>
    public enum ControllerType
    {
        PS4,
        XBox,
        Other,
        Switch,
    }

    /// <summary>
    /// Type of input the player is currently using
    /// </summary>
    public enum InputType
    {
        Controller,
        gamepad_xbox = Controller,
        Touch,
        Keyboard,
        MouseAndKeyboard,
        Mouse,
    }

    /// <summary>
    /// Mapping of our indexed buttons to Unity's KeyCode enum
    /// </summary>
    [System.NonSerialized]
    public KeyCode[] KeyMappings = new KeyCode[]
    {
        KeyCode.Escape,
        KeyCode.Q,
        KeyCode.W,
        KeyCode.E,
        KeyCode.R,
        KeyCode.T,
        KeyCode.Y,
        KeyCode.U,
        KeyCode.I,
        KeyCode.O,
        KeyCode.P,
        KeyCode.LeftBracket,
        KeyCode.RightBracket,
        KeyCode.Backslash,
        KeyCode.A,
        KeyCode.S,
        KeyCode.D,
        KeyCode.F,
        KeyCode.G,
        KeyCode.H,
        KeyCode.J,
        KeyCode.K,
        KeyCode.L,
        KeyCode.Semicolon,
        KeyCode.Quote,
        KeyCode.Z,
        KeyCode.X,
        KeyCode.C,
        KeyCode.V,
        KeyCode.B,
        KeyCode.N,
        KeyCode.M,
        KeyCode.Comma,
        KeyCode.Period,
        KeyCode.Slash,
        KeyCode.BackQuote,
        KeyCode.Alpha1,
        KeyCode.Alpha2,
        KeyCode.Alpha3,
        KeyCode.Alpha4,
        KeyCode.Alpha5,
        KeyCode.Alpha6,
        KeyCode.Alpha7,
        KeyCode.Alpha8,
        KeyCode.Alpha9,
        KeyCode.Alpha0,
        KeyCode.Minus,
        KeyCode.Equals,
        KeyCode.F1,
        KeyCode.F2,
        KeyCode.F3,
        KeyCode.F4,
        KeyCode.F5,
        KeyCode.F6,
        KeyCode.F7,
        KeyCode.F8,
        KeyCode.F9,
        KeyCode.F10,
        KeyCode.F11,
        KeyCode.F12,
        KeyCode.Keypad0,
        KeyCode.Keypad1,
        KeyCode.Keypad2,
        KeyCode.Keypad3,
        KeyCode.Keypad4,
        KeyCode.Keypad5,
        KeyCode.Keypad6,
        KeyCode.Keypad7,
        KeyCode.Keypad8,
        KeyCode.Keypad9,
        KeyCode.KeypadPeriod,
        KeyCode.KeypadDivide,
        KeyCode.KeypadMultiply,
        KeyCode.KeypadMinus,
        KeyCode.KeypadPlus,
        KeyCode.KeypadEnter,
        KeyCode.UpArrow,
        KeyCode.DownArrow,
        KeyCode.RightArrow,
        KeyCode.LeftArrow,
        KeyCode.Insert,
        KeyCode.Home,
        KeyCode.End,
        KeyCode.PageUp,
        KeyCode.PageDown,
        KeyCode.Return,
        KeyCode.Space,
    };

    /// <summary>
    /// The controller owned by the game input
    /// </summary>
    public static GameController PrimaryController
    {
        // Null while the GameInput instance does not exist, so callers must handle a missing
        // primary controller.
        get { return GameInput.Inst != null ? GameInput.Inst.PrimaryController : null; }
    }

    /// <summary>
    /// The OnControlMethodChanged event of the primary controller
    /// </summary>
    public static OnControlMethodChangedDelegate OnPrimaryControlMethodChanged
    {
        get { return PrimaryController != null ? PrimaryController.OnControlMethodChanged : null; }
        // Assignments made before the primary controller exists are dropped.
        set
        {
            if (PrimaryController != null)
                PrimaryController.OnControlMethodChanged = value;
        }
    }

    /// <summary>
    /// Current type of input used
    /// </summary>
    public InputType CurrentInputType
    {
        get { return _currentInputType; }
        set
        {
            // Setting the same value again raises no event.
            if (value != _currentInputType)
            {
                _currentInputType = value;
                if (OnControlMethodChanged != null)
                    OnControlMethodChanged(value);
            }
        }
    }

    /// <summary>
    /// Is the button at the specified index pressed
    /// </summary>
    /// <param name="button">Button to check (cast a GameController.Buttons to int)</param>
    /// <returns></returns>
    public bool ButtonPressed(GameController.Buttons button)
    {
        return PressedButton == button;
    }

    /// <summary>
    /// Was the specified button just pressed this frame
    /// </summary>
    /// <param name="button"></param>
    /// <returns></returns>
    public bool ButtonJustPressed(GameController.Buttons button)
    {
        int buttonIndex = (int)button;
        if (buttonIndex < 0 || buttonIndex >= ButtonStates.Length)
            return false;

        return ButtonStates[buttonIndex] && !PrevButtonStates[buttonIndex];
    }

    /// <summary>
    /// Is the button at the specified index pressed this frame
    /// </summary>
    /// <param name="button">Button to check (cast a GameController.Buttons to int)</param>
    /// <returns></returns>
    public bool IsButtonPressed(GameController.Buttons button)
    {
        int buttonIndex = (int)button;
        if (buttonIndex < 0 || buttonIndex >= ButtonStates.Length)
            return false;

        return ButtonStates[buttonIndex];
    }

    /// <summary>
    /// Has the delay since a button was last pressed exceeded repeat delay to trigger
    /// repeated button press events
    /// </summary>
    public bool IsRepeating { get; set; }

    private bool LeftTriggerEventSent { get; set; }

    private bool RightTriggerEventSent { get; set; }

    private bool IsRepeatableButton(Buttons button)
    {
        // Relies on DPadLeft..DPadDown being consecutive values 10 to 13.
        if (button >= Buttons.DPadLeft && button <= Buttons.DPadDown)
            return true;

        if (button == Buttons.LeftBumper || button == Buttons.RightBumper)
            return true;

        if (button == Buttons.LeftTrigger || button == Buttons.RightTrigger)
            return true;

        return false;
    }
    #region MonoBehavior
    public void Awake()
    {
        // Arrays hold 107 entries: 20 controller slots (0 to 19) and 87 keyboard slots (20 to
        // 106), matching KeyMappings.Length.
        ButtonStates = new bool[KeyboardButtonEndIndex];
        PrevButtonStates = new bool[KeyboardButtonEndIndex];
        PressedButton = Buttons.None;

        // Clear out all of the button states
        for (int i = 0; i < ButtonStates.Length; i++)
        {
            ButtonStates[i] = false;
        }

        // Store off our joystick button names so we don't have to construct them every time
        joyStickButtonNames = new string[10];
        for (int i = 0; i < joyStickButtonNames.Length; i++)
        {
            joyStickButtonNames[i] = string.Format("joystick 1 button {0}", i);
        }

        // Menus start with controller input disabled.
        ControllerInput.InputEnabled = false;
        // Seeds the last mouse position so the first frame does not count as mouse movement and
        // force touch mode.
        LastMousePos = Input.mousePosition;
    }

    public void Update()
    {
        // Button state, press tracking, release and keyboard handling run in this order; each step
        // reads what the previous step wrote this frame.
        if (CheckControllerStatus())
        {
            UpdateButtonStates();
            UpdatePressedButton();
            UpdatePressedButtonReleased();
            HandleKeyboardInput();
            // Recorded after keyboard handling so the next frame can tell that a keyboard press
            // has just ended.
            LastPressedButton = PressedButton;
        }

        // Runs even while input is blocked by a missing controller, so mouse or touch can still
        // switch modes.
        UpdateControlMethodUsed();
    }

    #endregion

    #region Controller Methods

    /// <summary>
    /// Determines current control type and invokes any delegates added to OnControlMethodChanged
    /// </summary>
    private void UpdateControlMethodUsed()
    {
        switch (CurrentInputType)
        {
            case InputType.Controller:
                // Any touch, a held left mouse button or any mouse movement switches to touch
                // mode.
                if (Input.touchCount > 0 || Input.GetMouseButton(0) || LastMousePos != Input.mousePosition)
                    CurrentInputType = InputType.Touch;
                break;
            case InputType.Touch:
                bool controllerButtonPressed = false;
                // Only controller slots 0 to 19 count here; keyboard keys never switch to
                // controller mode.
                for (int i = 0; i <= (int)Buttons.NumControllerButtons; i++)
                {
                    if (ButtonStates[i])
                    {
                        controllerButtonPressed = true;
                        break;
                    }
                }

                if (controllerButtonPressed)
                    CurrentInputType = InputType.Controller;
                break;
        }

        LastMousePos = Input.mousePosition;
    }

    /// <summary>
    /// Checks whether the controller is still connected and shows the missing controller error if not
    /// </summary>
    /// <returns>True if input should be processed</returns>
    private bool CheckControllerStatus()
    {
        // Until the first UpdateButtonStates call, input is always processed with no connection
        // check.
        if (!HasInitialConnection)
            return true;

        bool connected = IsControllerConnected();
        // The missing controller error is only raised while in controller mode, and only once
        // until it clears.
        if (!connected && !ErrorShown && CurrentInputType == InputType.Controller)
            StartCoroutine(ShowMissingController());

        return connected;
    }


    private bool IsControllerConnected()
    {
        return true;
    }

    /// <summary>
    /// Display the mssing controller error overlay
    /// </summary>
    /// <returns></returns>
    private IEnumerator ShowMissingController()
    {
        ErrorShown = true;

        // On Switch nothing is shown; the coroutine waits two seconds and then until the
        // controller returns.
        if (Application.platform == RuntimePlatform.Switch)
        {
            yield return HelperFunctions.WaitOneSecond;
            yield return HelperFunctions.WaitOneSecond;

            if (!IsControllerConnected())
            {
                while (!IsControllerConnected())
                {
                    yield return HelperFunctions.waitForEndOfFrame;
                }

                yield return null;
            }
        }
        else if(Application.platform != RuntimePlatform.PS4)
        {
            string title = "[MISSING_CONTROLLER]";

            // Any platform other than Switch and PS4 shows a dialog, which is popped from the
            // error menu system once the controller is back.
            MessageDialog.ShowError(title, "[RECONNECT_CONTROLLER]", null, null, null, null, null, null);

            while (!IsControllerConnected())
            {
                yield return HelperFunctions.waitForEndOfFrame;
            }

            // Waits one more frame before closing the dialog.
            yield return null;
            GWMenuSuperSystem.Inst.ErrorMenuSystem.PopActiveMenu(true);
        }
        else
        {
            // Hard loop
            while (!IsControllerConnected())
            {
                yield return HelperFunctions.waitForEndOfFrame;            
            }

        }
        // Cleared only after the controller is back, so the error can be raised again on a later
        // disconnect.
        ErrorShown = false;

        yield break;
    }

    #region Button Handling

    /// <summary>
    /// Updates the states of all buttons and ensures only 1 PressedButton is active
    /// </summary>
    private void UpdateButtonStates()
    {
        // Track that we've connected before
        HasInitialConnection = true;

        // Copy State
        for (int i = 0; i < ButtonStates.Length; i++)
        {
            // Previous states are copied before any slot is overwritten; ButtonJustPressed
            // compares the two arrays.
            PrevButtonStates[i] = ButtonStates[i];
        }

        // Update the raw states of all the controller buttons first since they're more reliable
        for (int i = 0; i < joyStickButtonNames.Length; i++)
        {
            ButtonStates[i] = Input.GetKey(joyStickButtonNames[i]);
        }

        // Check DPad and Joystick button states
        DPadValues.x = Input.GetAxis("DPad-X");
        DPadValues.y = Input.GetAxis("DPad-Y");

        // Store our values for stick input
        LeftStick.x = Input.GetAxis("LeftStick-X");
        LeftStick.y = Input.GetAxis("LeftStick-Y");
        RightStick.x = Input.GetAxis("RightStick-X");
        RightStick.y = Input.GetAxis("RightStick-Y");

        // Store our values for trigger input
        Triggers.x = Input.GetAxis("LeftTrigger");
        Triggers.y = Input.GetAxis("RightTrigger");

        // Map the DPad axes to buttons
        ButtonStates[(int)Buttons.DPadLeft] = DPadValues.x < 0;
        ButtonStates[(int)Buttons.DPadRight] = DPadValues.x > 0;
        ButtonStates[(int)Buttons.DPadDown] = DPadValues.y < 0;
        ButtonStates[(int)Buttons.DPadUp] = DPadValues.y > 0;

        //Check triggers
        {
            // Triggers use the stick tolerance as their press threshold; with 0.1 an axis value of
            // 0.15 counts as pressed.
            bool OldMethod = Triggers.x > LeftStickDPadTolerance;

            if (OldMethod && !LeftTriggerPressed)
                LeftTriggerPressed = true;


            else if (!OldMethod && LeftTriggerPressed)
            {
                LeftTriggerPressed = false;
                // Clearing the sent flag on release lets the next trigger pull send one press
                // event again.
                LeftTriggerEventSent = false;
            }

            ButtonStates[(int)Buttons.LeftTrigger] = LeftTriggerPressed;


            OldMethod = Triggers.y > LeftStickDPadTolerance;

            if (OldMethod && !RightTriggerPressed)
                RightTriggerPressed = true;
            else if (!OldMethod && RightTriggerPressed)
            {
                RightTriggerPressed = false;
                RightTriggerEventSent = false;
            }

            ButtonStates[(int)Buttons.RightTrigger] = RightTriggerPressed;
        }

        // Handle left stick only activating on the axis selected on the dpad
        if (DPadValues.x == 0)
        {
            if (LeftStick.x < -LeftStickDPadTolerance)
                ButtonStates[(int)Buttons.DPadLeft] = true;
            else if (LeftStick.x > LeftStickDPadTolerance)
                ButtonStates[(int)Buttons.DPadRight] = true;
        }

        if (DPadValues.y == 0)
        {
            if (LeftStick.y > LeftStickDPadTolerance)
                ButtonStates[(int)Buttons.DPadUp] = true;
            else if (LeftStick.y < -LeftStickDPadTolerance)
                ButtonStates[(int)Buttons.DPadDown] = true;
        }

        ButtonStates[(int)Buttons.RStickRight] = RightStick.x > LeftStickDPadTolerance;
        ButtonStates[(int)Buttons.RStickLeft] = RightStick.x < -LeftStickDPadTolerance;
        ButtonStates[(int)Buttons.RStickUp] = RightStick.y > LeftStickDPadTolerance;
        ButtonStates[(int)Buttons.RStickDown] = RightStick.y < -LeftStickDPadTolerance;

        // Update the keyboard button states, starting after Escape
        for (int i = 1; i < KeyMappings.Length; i++)
        {
            // Starts at 1, so Escape (slot 20) is never set here. These slots use GetKeyDown, so
            // each is true for the single frame a key goes down.
            ButtonStates[KeyboardButtonStartIndex + i] = Input.GetKeyDown(KeyMappings[i]);
        }
    }

    /// <summary>
    /// Checks to see if a button has been pressed
    /// </summary>
    /// <returns></returns>
    private bool UpdatePressedButton()
    {
        // If we're already tracking a press
        if (PressedButton != Buttons.None || IsKeyboardAction)
        {
            if (DPadRepeatDelay > 0.0f)
            {
                // The first repeat waits DPadRepeatDelay (0.5s), later repeats DPadRepeatingDelay
                // (0.25s).
                float delay = IsRepeating ? DPadRepeatingDelay : DPadRepeatDelay;

                if (IsRepeatableButton(PressedButton))
                {
                    DPadPressedDelay += Time.deltaTime;

                    if (DPadPressedDelay >= delay)
                    {
                        IsRepeating = true;
                        DPadPressedDelay = 0.0f;

                        // Send repeat event directly into our navigation handler
                        SendEvent(ControllerEvent.EventTypes.Pressed, Buttons.None, true);
                    }
                }
                else
                {
                    DPadPressedDelay = 0.0f;
                    IsRepeating = false;
                }
            }

            return false;
        }

        DPadPressedDelay = 0.0f;
        IsRepeating = false;
        // If we're not already tracking a press see if one has occurred this frame
        // Check normal buttons first since they're more reliable
        for (int i = 0; i < KeyboardButtonStartIndex; i++)
        {
            if (ButtonStates[i])
            {
                Buttons button = (Buttons)i;

                // Buttons below LeftTrigger become the tracked press right away; triggers are only
                // tracked once per pull below.
                if (button < Buttons.LeftTrigger)
                    PressedButton = button;

                // The triggers don't need their event to be continually sent, so make sure the event is only sent the the first
                // time they are pressed
                if (button == Buttons.LeftTrigger)
                {
                    // If the event was already sent, skip to the next button in the list
                    if (LeftTriggerEventSent)
                        continue;

                    PressedButton = Buttons.LeftTrigger;
                    LeftTriggerEventSent = true;
                }
                else if (button == Buttons.RightTrigger)
                {
                    // If the event was already sent, skip to the next button in the list
                    if (RightTriggerEventSent)
                        continue;

                    PressedButton = Buttons.RightTrigger;
                    RightTriggerEventSent = true;
                }

                SendEvent(ControllerEvent.EventTypes.Pressed, button);
                break;
            }
        }

    DPadPressedDelay = 0.0f;

        return true;
    }

    /// <summary>
    /// Check if the currently pressed button was released this frame
    /// </summary>
    /// <returns></returns>
    private bool UpdatePressedButtonReleased()
    {
        // Check if the pressed button was released this frame
        if (PressedButton != Buttons.None)
        {
            // Check if the current button was released
            if (!ButtonStates[(int) PressedButton])
            {
                // Only send the button released event if the controller is supposed to
                if (SendButtonReleaseEvents)
                {
                    SendEvent(ControllerEvent.EventTypes.Released);
                }
                PressedButton = Buttons.None;
                return true;
            }
        }

        return false;
    }

    #endregion

    /// <summary>
    /// Packages up an event to send
    /// </summary>
    /// <param name="eventType"></param>
    private void SendEvent(ControllerEvent.EventTypes eventType, Buttons button = Buttons.None, bool isRepeating = false)
    {
        // Create and send the event here
        ControllerEvent ctrlEvent = new ControllerEvent();
        ctrlEvent.EventType = eventType;
        // None means "use the tracked button", so repeat and release events carry PressedButton.
        ctrlEvent.Button = button == Buttons.None ? PressedButton : button;
        ctrlEvent.IsRepeating = isRepeating;

        // Add all of our currently pressed buttons
        for (int i = 0; i < ButtonStates.Length; i++)
        {
            if (ButtonStates[i])
            {
                ctrlEvent.Buttons.Add((Buttons)i);
            }
        }

        // Send the event to the navigation hook
        if (GWMenuSuperSystem.Inst != null)
            GWMenuSuperSystem.Inst.OnControllerEvent(ctrlEvent);
    }
    #endregion

    #region Keyboard Methods
    /// <summary>
    /// Handle mapping keyboard keys to button presses
    /// </summary>
    private void HandleKeyboardInput()
    {
        // Keyboard presses are only started when no controller button is tracked.
        if (PressedButton == Buttons.None) // If controller button has not been pressed
        {
            // If there is a button being pressed the last frame and there is still a key being pressed
            if (LastPressedButton != PressedButton)
            {
                // Get the key index and if it's exceeded, reset the state of everything
                int keyboardKeyIndex = (int)LastPressedButton - KeyboardButtonStartIndex;
                if (keyboardKeyIndex >= 0 && keyboardKeyIndex < KeyMappings.Length)
                {
                    // Get the actual key the user just released
                    KeyCode key = KeyMappings[keyboardKeyIndex];
                    // Release is confirmed by GetKey, since the ButtonStates keyboard slots only
                    // stay true for one frame.
                    if (!Input.GetKey(key)) // Key has been released at this point
                    {
                        // Key was released, send release event and stop tracking this button (fall through)
                        SendEvent(ControllerEvent.EventTypes.Released);
                        IsKeyboardAction = false;
                    }
                }
            }
            else if (IsKeyboardAction)
            {
                IsKeyboardAction = false;
            }

            // Now loop through and try to find a new button that is pressed
            for (int i = 0; i < KeyMappings.Length; i++)
            {
                KeyCode key = KeyMappings[i];
                if (Input.GetKeyDown(key))
                {
                    IsKeyboardAction = true;
                    PressedButton = (Buttons)(KeyboardButtonStartIndex + i);

                    // Send event to nav system
                    ControllerEvent CtrlEvent = new ControllerEvent();
                    CtrlEvent.EventType = ControllerEvent.EventTypes.Pressed;
                    CtrlEvent.Button = PressedButton;

                    // Add all of our currently pressed buttons
                    for (int j = KeyboardButtonStartIndex; j < KeyboardButtonEndIndex; j++)
                    {
                        if (Input.GetKey(KeyMappings[j - KeyboardButtonStartIndex]))
                        {
                            CtrlEvent.Buttons.Add((Buttons)j);
                        }
                    }

                    // Send the event to the navigation hook
                    if (GWMenuSuperSystem.Inst != null)
                        GWMenuSuperSystem.Inst.OnControllerEvent(CtrlEvent);

                    // Only the first key that went down this frame, in KeyMappings order, is
                    // reported.
                    return;
                }
            }
        }
        else if (IsKeyboardAction)
        {
            // Check to see if the current key is still pressed
            KeyCode key = KeyMappings[(int)PressedButton - KeyboardButtonStartIndex];
            if (!Input.GetKey(key))
            {                    
                // Key was released, send release event and stop tracking this button
                SendEvent(ControllerEvent.EventTypes.Released);
                PressedButton = Buttons.None;
                IsKeyboardAction = false;
            }
        }
    }
    #endregion
    
    public delegate void OnControlMethodChangedDelegate(InputType newInputType);
}

public static class GameControllerButtonsExtensions
{
    /// <summary>
    /// Whether the button went down on the primary controller this frame.
    /// </summary>
    public static bool GetButtonDown(this GameController.Buttons button)
    {
        return GameController.PrimaryController.ButtonJustPressed(button);
    }
}
