using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ValvaLor;

/// <summary>
/// This class is used to mediate access to game pads throughout the game
///
/// It also allows the worthless unity system to be disabled
/// </summary>
public class ControllerManager : MonoBehaviour
{
    /// <summary>
    /// Singleton instance
    /// </summary>
    private static ControllerManager _inst = null;

    /// <summary>
    /// The maximum number of controllers the game supports
    /// </summary>
    public const int MaxControllers = 4;
    /// <summary>
    /// One watcher per name in ControllerInput.InputNameList, filled in the constructor, so
    /// subscribing to any other axis name throws KeyNotFoundException.
    /// </summary>
    private Dictionary<string, AxisWatcher> AxisWatchers;

    public ControllerManager()
    {
        this.AxisWatchers = new Dictionary<string, AxisWatcher>();

        foreach (string name in ControllerInput.InputNameList)
        {
            AxisWatchers.Add(name, new AxisWatcher(name));
        }
    }

    /// <summary>
    /// Gets the instance of the ControllerManager
    /// </summary>
    public static ControllerManager Inst
    {
        get
        {
            // The first access creates the manager on a new GameObject that survives scene loads,
            // so every caller shares one set of player mappings.
            if (_inst == null)
            {
                GameObject go = new GameObject("ControllerManager");
                _inst = go.AddComponent<ControllerManager>();
                DontDestroyOnLoad(go);
            }

            return _inst;
        }
    }

    /// <summary>
    /// Does the input support vibration
    /// </summary>
    public bool InputHasVibration = true;

    /// <summary>
    /// Should this controller be vibrated
    /// </summary>
    public bool EnableVibration = true;

    /// <summary>
    /// A mapping of players to controllers
    /// </summary>
    private int[] playerToController = new int[] { -1, -1, -1, -1 };

    /// <summary>
    /// Triggered whenever a controller gets mapped to the master player
    /// </summary>
    public event System.Action<int> MasterControllerIndexChanged = delegate { };

    /// <summary>
    /// Gets the controller index of the master controller
    /// </summary>
    public static int MasterController { get { return ControllerManager.Inst.playerToController[0]; } }

    /// <summary>
    /// Is the master controller mapped
    /// </summary>
    public static bool IsMasterControllerMapped { get { return ControllerManager.Inst.playerToController[0] != -1; } }

    /// <summary>
    /// Resets the mappings of all players to controllers
    /// </summary>
    public void ResetMappings()
    {
        for (int i = 0; i < this.playerToController.Length; i++)
        {
            this.playerToController[i] = -1;
        }
    }

    /// <summary>
    /// Gets whether or not player should be considered to be a participant in this game
    /// </summary>
    /// <param name="player">Player.</param>
    public bool IsPlayerMapped(int player)
    {
        // No range check: a player outside 0..3 throws IndexOutOfRangeException.
        return playerToController[player] != -1;
    }

    /// <summary>
    /// Gets which controller index is being used by a particular player
    /// </summary>
    /// <returns>The mapped to player.</returns>
    /// <param name="player">Player.</param>
    public int ControllerMappedToPlayer(int player)
    {
        return playerToController[player];
    }

    /// <summary>
    /// Maps a particular controller to a player
    /// </summary>
    /// <param name="controller"></param>
    public bool MapController(int controller)
    {
        // Fills the lowest free player slot. Mapping the same controller twice gives it two player
        // slots, because nothing checks for duplicates.
        for (int i = 0; i < MaxControllers; i++)
        {
            if (!IsPlayerMapped(i))
            {
                this.playerToController[i] = controller;
                Debug.Log("Mapped controller " + controller + " to player " + i);
                // The event fires only when slot 0 gets filled, so a master already mapped before
                // a later reset fires it again on the next map.
                if (i == 0)
                {
                    this.MasterControllerIndexChanged(controller);
                }
                return true;
            }
        }

        // All four slots are taken, so the controller is left unmapped.
        return false;
    }

    /// <summary>
    /// Stops the vibrations
    /// </summary>
    public void StopVibrations(int player)
    {
        this.VibratePlayerController(player, 0, 0);
    }

    /// <summary>
    /// Vibrates the player's controller
    /// </summary>
    /// <param name="player">Player.</param>
    /// <param name="time">Time in seconds</param>
    /// <param name="strengthL">Strength of l controller strength.</param>
    /// <param name="strengthR">Stregth of right controller strength.</param>
    public void VibratePlayerController(int player, float time, float strengthL, float strengthR = -1)
    {
        if (!this.InputHasVibration || !this.EnableVibration)
        {
            return;
        }

        int controllerIdx = this.ControllerMappedToPlayer(player);

        // A left strength outside 0..1 or a right strength above 1 is ignored, not clamped. A
        // negative right strength is allowed and means "same as left".
        if (controllerIdx < 0 || !this.EnableVibration || strengthL < 0 || 1 < strengthL || 1 < strengthR)
        {
            return;
        }

        if (strengthR < 0)
        {
            ValvaLor.Platform.Inst.SetControllerVibration((uint)controllerIdx, strengthL, strengthL);
        }
        else
        {
            ValvaLor.Platform.Inst.SetControllerVibration((uint)controllerIdx, strengthL, strengthR);
        }

        // Zero strength or zero time has no timer, so a vibration started with time 0 runs until
        // stopped. StopVibrations uses this to switch it off at once.
        if (strengthL > 0 && time > 0)
        {
            // Each call starts its own timer and earlier timers are not cancelled, so an older,
            // shorter timer can stop a newer vibration early.
            this.StartCoroutine(VibrationTimer(controllerIdx, time));
        }
    }

    /// <summary>
    /// Vibrations the timer.
    /// </summary>
    /// <returns>The timer.</returns>
    /// <param name="index">Index.</param>
    /// <param name="time">Time.</param>
    private IEnumerator VibrationTimer(int index, float time)
    {
        yield return new WaitForSeconds(time);
        ValvaLor.Platform.Inst.SetControllerVibration((uint)index, 0, 0);
    }

    /// <summary>
    /// Constructs the joy button name.
    /// </summary>
    /// <returns>The button name.</returns>
    /// <param name="button">Button.</param>
    public static string JoyButtonName(int button, int index)
    {
        // Index 0 uses Unity's "any joystick" button name; other indices name a specific joystick,
        // e.g. (3, 2) gives "joystick 2 button 3".
        if (index == 0)
        {
            return string.Format("joystick button {0}", button);
        }
        else
        {
            return string.Format("joystick {0} button {1}", index, button);
        }
    }

    /// <summary>
    /// Determines the index the button is listening to
    /// </summary>
    /// <returns>The index.</returns>
    /// <param name="button">Button.</param>
    public static int ControllerIndex(string button)
    {
        // Master
        if (button.StartsWith("joystick button") || button.Length < 9)
        {
            // Any name too short to hold a digit at position 9 also counts as the master.
            return 0;
        }
        // player 2-4 configured
        else
        {
            try
            {
                // Reads the single digit after "joystick ", e.g. "joystick 3 button 1" gives 3;
                // only indices 0 to 9 can be read this way.
                char digit = button[9];
                return int.Parse(digit.ToString());
            }
            catch (System.FormatException)
            {
                return 0;
            }
        }

    }

    void Update()
    {
        foreach (AxisWatcher watcher in AxisWatchers.Values)
        {
            // While input is off, watchers are marked so the first poll after it returns sets a
            // new baseline and fires no events for changes that happened while disabled.
            if (ControllerInput.InputEnabled)
            {
                watcher.Poll();
            }
            else
            {
                watcher.WasDisabled = true;
            }
        }
    }

    [System.Flags]
    public enum AxisEventTypes
    {
        Press = 1 << 0,
        Release = 1 << 1,
        Axis = 1 << 2,
        All = Press|Release|Axis,
    }
    public delegate void InputAxisEvent(string axis, float value);

    /// <summary>
    /// Turns polled axis values into events. Axis fires on any change. Release fires only on
    /// exactly 0 and Press only on exactly 1, so analog values in between raise only Axis.
    /// </summary>
    class AxisWatcher
    {
        string Axis;
        /// <summary>
        /// Events start with an empty delegate, so they can be invoked without a null check even
        /// when nobody has subscribed.
        /// </summary>
        public event InputAxisEvent PressEvent = delegate { };
        public event InputAxisEvent ReleaseEvent = delegate { };
        public event InputAxisEvent AxisEvent = delegate { };
        float PrevValue;

        public bool WasDisabled;

        public AxisWatcher(string axis)
        {
            this.Axis = axis;
        }

        public void AddEvents(AxisEventTypes events, InputAxisEvent callback)
        {
            if ((events & AxisEventTypes.Press) != 0)
            {
                this.PressEvent += callback;
            }

            if ((events & AxisEventTypes.Release) != 0)
            {
                this.ReleaseEvent += callback;
            }

            if ((events & AxisEventTypes.Axis) != 0)
            {
                this.AxisEvent += callback;
            }
        }

        public void RemoveEvents(AxisEventTypes events, InputAxisEvent callback)
        {
            if ((events & AxisEventTypes.Press) != 0)
            {
                this.PressEvent -= callback;
            }

            if ((events & AxisEventTypes.Release) != 0)
            {
                this.ReleaseEvent -= callback;
            }

            if ((events & AxisEventTypes.Axis) != 0)
            {
                this.AxisEvent -= callback;
            }
        }

        public void Poll()
        {
            float curr = ControllerInput.GetAxis(Axis);
            if (WasDisabled)
            {
                PrevValue = curr;
                WasDisabled = false;
                return;
            }

            if (curr != PrevValue)
            {
                this.AxisEvent(this.Axis, curr);

                if (curr == 0)
                {
                    this.ReleaseEvent(this.Axis, curr);
                }
                else if (curr == 1)
                {
                    this.PressEvent(this.Axis, curr);
                }

                PrevValue = curr;
            }
        }
    }

    public void SubscribeAxisEvents(string axis, AxisEventTypes events, InputAxisEvent callback)
    {
        this.AxisWatchers[axis].AddEvents(events, callback);
    }

    public void SubscribeAxisEvents(string[] axes, AxisEventTypes events, InputAxisEvent callback)
    {
        foreach (string axis in axes)
        {
    SubscribeAxisEvents(axis, events, callback);
            }
            }

    public void UnsubscribeAxisEvents(string axis, AxisEventTypes events, InputAxisEvent callback)
    {
        this.AxisWatchers[axis].RemoveEvents(events, callback);
    }

    public void UnsubscribeAxisEvents(string[] axes, AxisEventTypes events, InputAxisEvent callback)
    {
        foreach (string axis in axes)
        {
            UnsubscribeAxisEvents(axis, events, callback);
            }
        }
}
