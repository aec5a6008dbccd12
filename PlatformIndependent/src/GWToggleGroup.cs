/*
 * Keeps a list of toggles with at most one true at a time: each toggle adds itself once, and any
 * toggle turning true sets every other member false.
 */
using System.Collections.Generic;
using UnityEngine;

public class GWToggleGroup : MonoBehaviour
{
    public List<GWToggle> Toggles = new List<GWToggle>();

    public void EnsureInToggleList(GWToggle toggle)
    {
        if (!Toggles.Contains(toggle))
            Toggles.Add(toggle);
    }

    public void OnSetToggleTrue(GWToggle newTrueToggle)
    {
        for (int i = 0; i < Toggles.Count; i++)
        {
            if (Toggles[i] != newTrueToggle)
                Toggles[i].Toggled = false;
        }
    }
}
