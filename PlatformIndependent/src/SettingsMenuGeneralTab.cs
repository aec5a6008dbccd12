/*
 * Runs the general settings page. Init records the volume, hint, mana-value, vibration and
 * controller-highlight values present on entry, and SaveRequired compares the current values
 * against those snapshots. SaveRequired returns whether anything changed, sends an options
 * analytics event for each toggle that changed or each volume that crossed zero, and writes the
 * slider value back to the highlight sensitivity. The page also offers retreat from battle,
 * downloading all assets, quitting, and showing the player's invite code.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

public class SettingsMenuGeneralTab : SettingsMenuTab
{
    public GWButton RetreatButton;

    public GWButton DownloadAllButton;

    public GWSizer CheckboxButtonSizer;

    public GWSizer InviteGroupSizer;

    public UILabel InviteCode;

    public GWSlider ControllerHighlightSpeedSlider;

    protected float MusicVolumeOnEnter;

    protected float SoundVolumeOnEnter;

    protected float ControllerMapHighlightSensitivityOnEnter;

    protected bool HintsOnEnter;

    protected bool ManaValuesOnEnter;

    protected bool VibrationOnEnter;

    public SettingsMenuGeneralTab() : base()
    {
    }

    public override void Activate()
    {
        base.Activate();
        this.UpdateUsername();
        this.CheckboxButtonSizer.ForceRefresh();
    }

    public override void Deactivate()
    {
        base.Deactivate();
    }

    /// <summary>
    /// Closes the settings menu before starting a full asset download, with the download option set
    /// to All.
    /// </summary>
    public void DownloadAllAssets()
    {
        this.SettingsMenu.CloseMenu();
        GWAssetManager.Inst.DownloadAllOption = GWAssetManager.DownloadAllType.All;
        Port.GoWUtilities.SendOptionsEvent("assetDownload", "Full");
        GWAssetManager.Inst.InitAllAssets(true);
    }

    public override void Init(GWMenuElement parent)
    {
        base.Init(parent);
        this.MusicVolumeOnEnter = MusicManager.Inst.MaxVolume;
        this.SoundVolumeOnEnter = SoundManager.Inst.MaxVolume;
        // Maps a sensitivity in the range 0.15 to 1 onto a slider value from 0 to 1. For example,
        // a sensitivity of 0.575 gives (0.575 - 0.15) / 0.85 = 0.5. SaveRequired applies the
        // inverse mapping.
        this.ControllerHighlightSpeedSlider.SliderValue = this.ControllerMapHighlightSensitivityOnEnter = Mathf.Clamp01((GWGameState.ControllerMapHighlightSensitivity - 0.15f) / 0.85f);
        this.HintsOnEnter = GWGameState.Inst.PuzzleHints;
        this.ManaValuesOnEnter = GWGameState.Inst.ShowManaValues;
        this.VibrationOnEnter = GWGameState.Inst.UseVibration;
        // Retreat is offered only during a battle. Download-all is offered only outside battle and
        // only when the menu is not showing limited options.
        this.RetreatButton.gameObject.SetActive(GWGameState.Inst.InBattle);
        bool showDownloadAll = false;
        if (!GWGameState.Inst.InBattle && !this.SettingsMenu.ShowLimitedOptions)
        {
            showDownloadAll = true;
        }
        this.DownloadAllButton.gameObject.SetActive(showDownloadAll);
    }

    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        base.OnControllerEvent(controllerEvent);
        return false;
    }

    public void QuitApplication()
    {
        GWMaster.QuitApplication();
    }

    public override void RefreshData()
    {
    }

    /// <summary>
    /// Retreat is refused in the tutorial kingdom. Otherwise result 1 is the second button,
    /// "[YES]", which closes the settings menu and then calls OnRetreat on the puzzle UI found in
    /// the menu system. The delve mode picks which confirmation text is shown.
    /// </summary>
    public void RetreatFromBattle()
    {
        if (GWGameState.Inst.UserData.CurrentKingdomId == KingdomIds.BrokenSpireTutorial)
        {
            MessageDialog.ShowMessage("[RETREAT_FROM_BATTLE]", "[CANNOT_RETREAT_FROM_THIS_BATTLE]", "[OK]", null, null, null, null, null);
            return;
        }
        MessageDialog.ShowMessage("[RETREAT_FROM_BATTLE]", (GWGameState.Inst.IsDelveMode() ? "[REALLY_RETREAT_FROM_DELVE]" : "[REALLY_RETREAT_FROM_BATTLE]"), "[NO]", "[YES]", (int results) => {
            if (results == 1)
            {
                this.SettingsMenu.MenuSystem.PopActiveMenu(true);
                PuzzleUI puzzleUI = GWMenuSuperSystem.Inst.PrimaryMenuSystem.FindMenuByType(typeof(PuzzleUI)) as PuzzleUI;
                puzzleUI.OnRetreat();
            }
        }, null, null, null);
    }

    /// <summary>
    /// Any difference from the entry snapshots counts as a change. Volume events fire only when a
    /// volume crosses zero. For example, music going from 0.6 to 0 sends "Off", while 0.6 to 0.3
    /// sends nothing but still counts as a change.
    /// </summary>
    public override bool SaveRequired()
    {
        bool changed = false;
        if (this.MusicVolumeOnEnter != MusicManager.Inst.MaxVolume)
        {
            changed = true;
            if (this.MusicVolumeOnEnter > 0f && MusicManager.Inst.MaxVolume == 0f)
            {
                Port.GoWUtilities.SendOptionsEvent("Music", "Off");
            }
            else if (this.MusicVolumeOnEnter == 0f && MusicManager.Inst.MaxVolume > 0f)
            {
                Port.GoWUtilities.SendOptionsEvent("Music", "On");
            }
        }
        if (this.SoundVolumeOnEnter != SoundManager.Inst.MaxVolume)
        {
            changed = true;
            if (this.SoundVolumeOnEnter > 0f && SoundManager.Inst.MaxVolume == 0f)
            {
                Port.GoWUtilities.SendOptionsEvent("Sound", "Off");
            }
            else if (this.SoundVolumeOnEnter == 0f && SoundManager.Inst.MaxVolume > 0f)
            {
                Port.GoWUtilities.SendOptionsEvent("Sound", "On");
            }
        }
        if (this.ControllerMapHighlightSensitivityOnEnter != this.ControllerHighlightSpeedSlider.SliderValue)
        {
            changed = true;
            // Inverse of the mapping in Init: a slider value of 0.5 gives 0.85 × 0.5 + 0.15 =
            // 0.575, clamped to the range 0.15 to 1. This write happens as a side effect of
            // checking whether a save is required.
            GWGameState.ControllerMapHighlightSensitivity = Mathf.Clamp(0.85f * this.ControllerHighlightSpeedSlider.SliderValue + 0.15f, 0.15f, 1f);
        }
        if (this.HintsOnEnter != GWGameState.Inst.PuzzleHints)
        {
            changed = true;
            if (GWGameState.Inst.PuzzleHints)
            {
                Port.GoWUtilities.SendOptionsEvent("Hint", "On");
            }
            else
            {
                Port.GoWUtilities.SendOptionsEvent("Hint", "Off");
            }
        }
        if (this.ManaValuesOnEnter != GWGameState.Inst.ShowManaValues)
        {
            changed = true;
            if (GWGameState.Inst.ShowManaValues)
            {
                Port.GoWUtilities.SendOptionsEvent("ShowMana", "On");
            }
            else
            {
                Port.GoWUtilities.SendOptionsEvent("ShowMana", "Off");
            }
        }
        // The entry snapshot comes from GWGameState.Inst.UseVibration, but the current value is
        // read from ControllerManager.Inst.EnableVibration.
        if (this.VibrationOnEnter != ControllerManager.Inst.EnableVibration)
        {
            changed = true;
            if (ControllerManager.Inst.EnableVibration)
            {
                Port.GoWUtilities.SendOptionsEvent("Vibration", "On");
            }
            else
            {
                Port.GoWUtilities.SendOptionsEvent("Vibration", "Off");
            }
        }
        return changed;
    }

    public void ShowSwitchControllerApplet()
    {
    }

    /// <summary>
    /// Shows the player's NameCode in the invite label, then resizes its group so the layout fits
    /// the new text.
    /// </summary>
    public void UpdateUsername()
    {
        UILabelExtensionEx.TextId(this.InviteCode, GWGameState.Inst.UserData.NameCode);
        this.InviteGroupSizer.ForceRefresh();
    }
}
