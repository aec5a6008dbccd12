/*
 * Forwards settings load and save calls on this component to GWLocalSave.Inst.
 */
using UnityEngine;

public class GWLocalSaveProxy : MonoBehaviour
{
    public void LoadSettings()
    {
        GWLocalSave.Inst.LoadSettings();
    }

    public void SaveSettings()
    {
        GWLocalSave.Inst.SaveSettings();
    }
}
