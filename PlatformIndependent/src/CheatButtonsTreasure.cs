/*
 * Reports which treasure cheat mode is selected by finding the first toggled GWToggle among this
 * object's grandchildren, rows then buttons, and mapping its name to CheatState. The result is
 * Normal when cheats are off or no name matches.
 */
using UnityEngine;

public class CheatButtonsTreasure : MonoBehaviour
{
    public enum CheatState
    {
        Normal,
        ChangeGemMode,
        ManyTraitstones,
        ManyEventPoints,
    }

    public CheatState State
    {
        get
        {
            if (!GoWApplication.CHEATS)
            {
                return CheatState.Normal;
            }

            foreach (Transform row in transform.GetChildren())
            {
                foreach (Transform child in row.GetChildren())
                {
                    GWToggle toggle = child.GetComponent<GWToggle>();
                    if (toggle && toggle.Toggled)
                    {
                        switch (toggle.name)
                        {
                            case "Normal":
                                return CheatState.Normal;
                            case "ChangeGem":
                                return CheatState.ChangeGemMode;
                            case "ManyTraitstones":
                                return CheatState.ManyTraitstones;
                            case "ManyEventPoints":
                                return CheatState.ManyEventPoints;
                        }
                    }
                }
            }
            return CheatState.Normal;
        }
        // The setter is private and empty, so State changes only through the toggles themselves.
        private set
        { }
    }

    private void Start()
    {
        // Switches on the first direct child that has a GWToggle; children without one are
        // skipped.
        foreach (Transform row in transform)
        {
            GWToggle toggle = row.GetComponent<GWToggle>();
            if (toggle)
            {
                toggle.Toggled = true;
                break;
            }
        }
    }
}
