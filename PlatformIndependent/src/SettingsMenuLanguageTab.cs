/*
 * Lets the player pick the game's language from a set of buttons. Init shows only the buttons for
 * available languages and marks the current one with its icon. Each button handler passes its
 * language to ChangeLanguage. That method asks for confirmation, then saves the choice, loads the
 * new language behind a loading screen, closes the store and reloads the main scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SettingsMenuLanguageTab : SettingsMenuTab
{
    protected LocalizationMgr.Languages LanguageOnEnter;

    /// <summary>
    /// Slot i is treated as the language whose enum value is i, for both availability and the
    /// current-language icon, so slots follow the enum order. Null slots are skipped.
    /// </summary>
    public GWButton[] LanguageButtons = new GWButton[9];

    ///////////////////
    // INITIALIZATION

    #region INITIALIZATION
    public override void Init(GWMenuElement parent)
    {
        base.Init(parent);

        int currentLang = (int)LocalizationMgr.Inst.Language;
        for (int i = 0; i < LanguageButtons.Length; i++)
        {
            GWButton button = LanguageButtons[i];
            if (button == null)
                continue;

            button.gameObject.SetActive(LocalizationMgr.IsLanguageAvailable(i));
            if( button.Icon != null)
                button.Icon.gameObject.SetActive( i == currentLang);
        }
    }

    #endregion



    ///////////////////
    // OVERRIDES

    #region OVERRIDES
    public override void Activate()
    {
        base.Activate();
    }

    public override void Deactivate()
    {
        base.Deactivate();
    }

    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        base.OnControllerEvent(controllerEvent);

        return false;
    }

    public override void RefreshData()
    {

    }

    /// <summary>
    /// A language change takes effect on confirmation, so this tab never has unsaved changes.
    /// </summary>
    public override bool SaveRequired()
    {
        return false;
    }
    #endregion


    ///////////////////
    // METHODS

    #region METHODS
    public void OnChangeLanguageUS()
    {
        ChangeLanguage(LocalizationMgr.Languages.English);
    }

    public void OnChangeLanguageFR()
    {
        ChangeLanguage(LocalizationMgr.Languages.French);
    }

    public void OnChangeLanguageIT()
    {
        ChangeLanguage(LocalizationMgr.Languages.Italian);
    }

    public void OnChangeLanguageDE()
    {
        ChangeLanguage(LocalizationMgr.Languages.German);
    }

    public void OnChangeLanguageES()
    {
        ChangeLanguage(LocalizationMgr.Languages.Spanish);
    }
    public void OnChangeLanguageRU()
    {
        ChangeLanguage(LocalizationMgr.Languages.Russian);
    }

    public void OnChangeLanguageZH()
    {
        ChangeLanguage(LocalizationMgr.Languages.Chinese);
    }
    public void OnChangeLanguageJP()
    {
        ChangeLanguage(LocalizationMgr.Languages.Japanese);
    }
    public void OnChangeLanguageKR()
    {
        ChangeLanguage(LocalizationMgr.Languages.Korean);
    }


    public void ChangeLanguage(LocalizationMgr.Languages newLanguage)
	{
        // Choosing the active language does nothing.
        if (newLanguage == LocalizationMgr.Inst.Language)
            return;

        int confirmIndex = 1;
		MessageDialog.ShowMessage("[CHANGE_LANGUAGE]", "[REALLY_CHANGE_LANGUAGE]", "[NO]", "[YES]", 
            delegate (int result)
            {
                // Result 1 is the YES button; any other result cancels.
                if (result != confirmIndex)
                    return;

                Debug.Log("Should Change Language to " + newLanguage.ToString());
                // Started on GWMaster.Inst rather than on this tab, so the coroutine is not tied
                // to this tab's GameObject.
                GWMaster.Inst.StartCoroutine(OnChangeLanguageAsync(newLanguage));
            });
    }

    private IEnumerator OnChangeLanguageAsync(LocalizationMgr.Languages newLanguage)
    {
        // The choice is stored under SetLanguage first. The coroutine then waits for the
        // localization update inside the loading screen before closing the store and reloading the
        // main scene.
        PlatformIndependent.SaveDataManager.Inst.SetInt("SetLanguage", (int)newLanguage);
        yield return GWMenuSuperSystem.Inst.DoWithLoadingScreen(LocalizationMgr.UpdateNewLanguage(newLanguage, true));
        GWShopDataMgr.CloseStore(false);
        HelperFunctions.ReloadMainSceneSafe();
    }
    #endregion
}
