/*
 * Maps each abstract Icons value to a sprite name for the current platform, and converts between
 * Icons and GameController.Buttons by matching enum names.
 */
using System;

public class ControllerIconMapper
{
    /// <summary>
    /// The three tables are indexed by Icons value and hold 17 entries, one for each value before
    /// Count. On Switch, Confirm and Back use switch_a and switch_b, the East and South sprites,
    /// while the other two tables reuse South and then East.
    /// </summary>
    static string[] XBIcons = new string[] { "xb1_a", "xb1_b", "xb1_x", "xb1_y", "xb1_l1", "xb1_r1", "xb1_l2", "xb1_r2", "xb1_view", "xb1_menu", "xb1_a_small", "xb1_l1_small", "xb1_r1_small", "xb1_rstick", "xb1_lstick", "xb1_a", "xb1_b" };
    static string[] PS4Icons = new string[] { "ps4_x", "ps4_circle", "ps4_square", "ps4_triangle", "ps4_l1", "ps4_r1", "ps4_l2", "ps4_r2", "ps4_touchpad", "ps4_options", "ps4_x_small", "ps4_l1_small", "ps4_r1_small", "ps4_rstick", "ps4_lstick", "ps4_x", "ps4_circle" };
	static string[] SwitchIcons = new string[] { "switch_b", "switch_a", "switch_y", "switch_x", "switch_l1", "switch_r1", "switch_l2", "switch_r2", "switch_minus", "switch_plus", "switch_a_small", "switch_l1_small", "switch_r1_small", "switch_rstick", "switch_lstick", "switch_a", "switch_b" };

    public enum Icons
    {
        South = 0,
        East,  
        West,
        North,
        LeftBumper,
        RightBumper,
        LeftTrigger,
        RightTrigger,
        Select,
        Start,

        SouthSmall,
        LeftBumperSmall,
        RightBumperSmall,

        RightStick,
        LeftStick,
        Confirm,
        Back,

        Count
    }

    public static string GetIconName(Icons icon)
    {
        int id = (int)icon;

        // Any platform other than PS4 and Switch gets the Xbox names. Count has no entry and would
        // index past the end of the table.
        switch (GWGameState.Inst.Platform)
        {
            case GoWApplication.Platforms.PS4:
                return PS4Icons[id];
			case GoWApplication.Platforms.Switch:
				return SwitchIcons[id];
			default:
                return XBIcons[id];
        }
    }

   public static GameController.Buttons ConvertIconToGameControllerButton(Icons icon)
    {
        GameController.Buttons button = GameController.Buttons.None;

        // A name that matches no Buttons value makes Enum.Parse throw; the exception is swallowed
        // and None is returned.
        try
        {
            button = (GameController.Buttons)Enum.Parse(typeof(GameController.Buttons), icon.SafeToString());

        }
        catch (Exception)
        {
            
        }

        return button;
    }

    public static Icons ConvertGameControllerButtonToIcon(GameController.Buttons icon)
    {
        Icons button = Icons.Count;

        // The same name match in the other direction; an unmatched button gives Count.
        try
        {
            button = (Icons)Enum.Parse(typeof(Icons), icon.SafeToString());

        }
        catch (Exception)
        {
            
        }

        return button;
    }
}
