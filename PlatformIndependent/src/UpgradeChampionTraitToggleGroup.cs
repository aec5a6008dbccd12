/*
 * Works as a radio group: buttons register once through EnsureInToggleList, and when one turns
 * true, OnSetToggleTrue switches every other registered button off and leaves the new one as it
 * is.
 */
using UnityEngine;
using System.Collections.Generic;

public class UpgradeChampionTraitToggleGroup : MonoBehaviour
{
    public List<UpgradeMenuChampionTraitButton> Toggles = new List<UpgradeMenuChampionTraitButton>();

    public void EnsureInToggleList(UpgradeMenuChampionTraitButton toggle)
    {
        if (!Toggles.Contains(toggle))
        {
            Toggles.Add(toggle);
        }
    }

    public void OnSetToggleTrue(UpgradeMenuChampionTraitButton newTrueToggle)
    {
        for (int ii = 0; ii < Toggles.Count; ++ii)
        {
            if (Toggles[ii] != newTrueToggle)
            {
                Toggles[ii].Toggled = false;
            }
        }
    }
}
