/*
 * Reads and drives a grid of named GWToggle buttons that select puzzle cheat modes: this object's
 * children are rows, and each row's children carry toggles whose GameObject names map to
 * CheatState values. State reads the first toggled button with a known name, and its setter
 * switches on the button for a given state; both do something only when GoWApplication.CHEATS is
 * set. The StatusEffectTroop button also keeps a PuzzleTroop.StatusEffect name in its label, which
 * the increment and decrement handlers cycle and SelectedStatusEffect parses back.
 */
using UnityEngine;

public class CheatButtonsPuzzle : MonoBehaviour
{
    public enum CheatState
    {
        Normal,
        ChangeGemMode,
        AddHealthMode,
        RemoveHealthMode,
        ChargeManaMode,
        ChargeManaAndCastMode,
        KillTroopMode,
        StatusEffectMode,
        DrainMode,
        AddAttackMode,
        AddArmorMode,
        AddMagicMode,
        ManyKeys,
        ManyMaps,
        TransformMode
    };

    /// <summary>
    /// Scans rows in order and the children within each row, and the first toggled toggle whose
    /// name is in the switch decides the result. A toggled button with an unlisted name is skipped;
    /// if none match, or cheats are off, the result is Normal.
    /// </summary>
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
                    // The toggle test uses UnityEngine.Object's bool conversion, so a missing
                    // component counts as false.
                    if (toggle && toggle.Toggled)
                    {
                        switch (toggle.name)
                        {
                            case "Normal":
                                return CheatState.Normal;
                            case "ChangeGem":
                                return CheatState.ChangeGemMode;
                            case "ChargeMana":
                                return CheatState.ChargeManaMode;
                            case "ChargeAndCast":
                                return CheatState.ChargeManaAndCastMode;
                            case "Health+":
                                return CheatState.AddHealthMode;
                            case "Health-":
                                return CheatState.RemoveHealthMode;
                            case "KillTroop":
                                return CheatState.KillTroopMode;
                            case "StatusEffectTroop":
                                return CheatState.StatusEffectMode;
                            case "DrainMana":
                                return CheatState.DrainMode;
                            case "Attack+":
                                return CheatState.AddAttackMode;
                            case "Armor+":
                                return CheatState.AddArmorMode;
                            case "Magic+":
                                return CheatState.AddMagicMode;
                            case "ManyKeys":
                                return CheatState.ManyKeys;
                            case "ManyMaps":
                                return CheatState.ManyMaps;
                            case "Transform":
                                return CheatState.TransformMode;
                        }
                    }
                }
            }
            return CheatState.Normal;
        }
        set
        {
            if (!GoWApplication.CHEATS)
            {
                return;
            }

            // Sets Toggled to true on each toggle named for the given state and touches no other
            // toggle; whether the rest switch off is up to GWToggle. With cheats off the
            // assignment does nothing.
            foreach (Transform row in transform.GetChildren())
            {
                foreach (Transform child in row.GetChildren())
                {
                    GWToggle toggle = child.GetComponent<GWToggle>();
                    if (toggle)
                    {
                        // The switch runs once for each toggle found, and each case acts only on
                        // the toggle whose name matches the requested state.
                        switch (value)
                        {
                            case CheatState.Normal:
                                if (toggle && toggle.name == "Normal")
                                    toggle.Toggled = true;
                                break;
                            case CheatState.ChangeGemMode:
                                if (toggle && toggle.name == "ChangeGem")
                                    toggle.Toggled = true;
                                break;
                            case CheatState.AddHealthMode:
                                if (toggle && toggle.name == "Health+")
                                    toggle.Toggled = true;
                                break;
                            case CheatState.RemoveHealthMode:
                                if (toggle && toggle.name == "Health-")
                                    toggle.Toggled = true;
                                break;
                            case CheatState.ChargeManaMode:
                                if (toggle && toggle.name == "ChargeMana")
                                    toggle.Toggled = true;
                                break;
                            case CheatState.ChargeManaAndCastMode:
                                if (toggle && toggle.name == "ChargeAndCast")
                                    toggle.Toggled = true;
                                break;
                            case CheatState.KillTroopMode:
                                if (toggle && toggle.name == "KillTroop")
                                    toggle.Toggled = true;
                                break;
                            case CheatState.StatusEffectMode:
                                if (toggle && toggle.name == "StatusEffectTroop")
                                    toggle.Toggled = true;
                                break;
                            case CheatState.DrainMode:
                                if (toggle && toggle.name == "DrainMana")
                                    toggle.Toggled = true;
                                break;
                            case CheatState.AddAttackMode:
                                if (toggle && toggle.name == "Attack+")
                                    toggle.Toggled = true;
                                break;
                            case CheatState.AddArmorMode:
                                if (toggle && toggle.name == "Armor+")
                                    toggle.Toggled = true;
                                break;
                            case CheatState.AddMagicMode:
                                if (toggle && toggle.name == "Magic+")
                                    toggle.Toggled = true;
                                break;
                            case CheatState.ManyKeys:
                                if (toggle && toggle.name == "ManyKeys")
                                    toggle.Toggled = true;
                                break;
                            case CheatState.ManyMaps:
                                if (toggle && toggle.name == "ManyMaps")
                                    toggle.Toggled = true;
                                break;
                            case CheatState.TransformMode:
                                if (toggle && toggle.name == "Transform")
                                    toggle.Toggled = true;
                                break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Switches the button on first, because ChangeStatsEffectButtonString does nothing for an
    /// untoggled button, then steps the label back one status effect.
    /// </summary>
    public void DecrementStatsEffectButtonString(GWToggle button)
    {
        button.Toggled = true;
        ChangeStatsEffectButtonString(button, -1);
    }

    /// <summary>
    /// Works like the decrement handler but steps one effect forward.
    /// </summary>
    public void IncrementStatusEffectButtonString(GWToggle button)
    {
        button.Toggled = true;
        ChangeStatsEffectButtonString(button, 1);
    }

    /// <summary>
    /// Treats the label text as a StatusEffect name, adds change to its integer value and writes
    /// the resulting name back. A missing button or label, or an untoggled button, leaves the label
    /// as it is; an empty label counts as None.
    /// </summary>
    public void ChangeStatsEffectButtonString(GWToggle button, int change)
    {

        if (!button || !button.ToggleLabel)
        {
            return;
        }

		if(!button.Toggled)
		{
			return;
		}

		string value = button.ToggleLabel.text;
		if(string.IsNullOrEmpty(value))
		{
			value = PuzzleTroop.StatusEffect.None.ToString();
		}

		// The label must hold a StatusEffect name or number, or Enum.Parse throws.
		PuzzleTroop.StatusEffect enumValue = (PuzzleTroop.StatusEffect)System.Enum.Parse(typeof(PuzzleTroop.StatusEffect), value);
		int newValue = (int)enumValue + change;
		// Wraps within -1 to 18: stepping up from 18 gives 19, which becomes -1, and stepping down
		// from -1 gives -2, which becomes 18.
		if(newValue >= 19)
		{
			newValue = -1;
		}
		else if(newValue < -1)
		{
			newValue = 18;
		}

		// An integer with no StatusEffect name is written as its digits, which Enum.Parse still
		// accepts on the next step.
		value = ((PuzzleTroop.StatusEffect)newValue).ToString();
        button.ToggleLabel.text = value;
    }

    /// <summary>
    /// Returns the effect named on the first row that has a direct child called StatusEffectTroop
    /// with a labelled toggle; None when cheats are off or no row has one.
    /// </summary>
    public PuzzleTroop.StatusEffect SelectedStatusEffect
    {
        get
        {
            if (!GoWApplication.CHEATS)
            {
                return PuzzleTroop.StatusEffect.None;
            }

            foreach(Transform row in transform.GetChildren())
            {
                Transform child = row.Find("StatusEffectTroop");
                GWToggle toggle = child ? child.GetComponent<GWToggle>() : null;
                if (toggle && toggle.ToggleLabel)
                {
                    string value = toggle.ToggleLabel.text;
                    PuzzleTroop.StatusEffect enumValue = (PuzzleTroop.StatusEffect)System.Enum.Parse(typeof(PuzzleTroop.StatusEffect), value);
                    return enumValue;
                }
            }

            return PuzzleTroop.StatusEffect.None;
        }
    }

    /// <summary>
    /// Unlike the other lookups, this checks the direct children themselves for a GWToggle and
    /// switches on only the first one found.
    /// </summary>
    private void Start()
    {
        foreach(Transform row in transform)
        {
            GWToggle toggle = row.GetComponent<GWToggle>();
            if (toggle)
            {
                toggle.Toggled = true;
                break;
            }
        }
    }

    /// <summary>
    /// Returns the first toggle, searching rows and then their children, whose GameObject name
    /// equals name, or null if none does; this ignores the CHEATS flag.
    /// </summary>
    public GWToggle GetCheatButton(string name)
    {
        foreach (Transform row in transform.GetChildren())
        {
            foreach (Transform child in row.GetChildren())
            {
                GWToggle toggle = child.GetComponent<GWToggle>();
                if (toggle && toggle.name == name)
                {
                    return toggle;
                }
            }
        }
        return null;
    }
}
