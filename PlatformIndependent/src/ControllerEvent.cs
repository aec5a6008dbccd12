using System.Collections.Generic;

/// <summary>
/// One button event that a GameController sends to the menu systems: the button it is about, whether
/// it was pressed or released, whether it is a repeat of a held button, and every button held at
/// the time.
/// </summary>
public class ControllerEvent
{
    public enum EventTypes
    {
        Pressed,
        Released,
    }

    /// <summary>
    /// Defaults to Pressed, so an event made in code for a button acts as a press of it.
    /// </summary>
    public EventTypes EventType = EventTypes.Pressed;

    /// <summary>
    /// GameController's input types under the names some callers give them: a joystick is the pad.
    /// </summary>
    public static class InputType
    {
        public const GameController.InputType Joystick = GameController.InputType.Controller;
    }

    public GameController.Buttons Button = GameController.Buttons.None;

    /// <summary>
    /// Set on the events a held d-pad, bumper or trigger sends again after the repeat delay.
    /// </summary>
    public bool IsRepeating;

    /// <summary>
    /// Every button held when the event was made; GameController fills it.
    /// </summary>
    public List<GameController.Buttons> Buttons = new List<GameController.Buttons>();

    public ControllerEvent()
    {
    }

    /// <summary>
    /// A press of the given button, which is then also the only button held.
    /// </summary>
    public ControllerEvent(GameController.Buttons button)
    {
        Button = button;
        Buttons.Add(button);
    }

    public bool IsPressedEvent
    {
        get { return EventType == EventTypes.Pressed; }
    }

    public bool IsConfirmButton
    {
        get { return Button == GameController.CONFIRM_BUTTON; }
    }

    public bool IsBackButton
    {
        get { return Button == GameController.BACK_BUTTON; }
    }

    /// <summary>
    /// The left stick sends the d-pad buttons too, so it counts here.
    /// </summary>
    public bool IsDPadButton
    {
        get { return Button >= GameController.Buttons.DPadLeft && Button <= GameController.Buttons.DPadDown; }
    }

    public bool IsBumperButton
    {
        get { return Button == GameController.Buttons.LeftBumper || Button == GameController.Buttons.RightBumper; }
    }

    public bool IsRStickButton
    {
        get { return Button >= GameController.Buttons.RStickLeft && Button <= GameController.Buttons.RStickDown; }
    }

    public bool IsTriggerButton
    {
        get { return Button == GameController.Buttons.LeftTrigger || Button == GameController.Buttons.RightTrigger; }
    }

    /// <summary>
    /// Whether the button was held when the event was made.
    /// </summary>
    public bool IsButtonPressed(GameController.Buttons button)
    {
        return Buttons.Contains(button);
    }
}
