/*
 * A menu where the player picks a hero name, prefilled from the platform user name or a random
 * name. OnClickConfirm checks length, forbidden characters and profanity on a trimmed lower-case
 * copy and shows an error dialog for the first rule that fails. If all pass, NameHeroAsync sends
 * the trimmed name in its original case, saves the hero and returns to the world map. Chat is
 * disabled from OnEnter until OnExit.
 */
using System.Collections;
using UnityEngine;

public class NameCharacterMenu : GWMenu
{
    public UILabel CharacterNameLabel;

    public bool InitialCharacterCreateMode { get; private set; }

    public string TrimmedNameInput { get { return CharacterNameLabel.GetText().Trim(); } }

    private void Start()
    {
        CharacterNameLabel.TextId(string.Empty);

        var name = PlatformIndependent.PlatformManager.Inst.UserManager.GetUserName();
        // Only an exactly empty platform name falls back to the random name. A whitespace-only
        // name is kept.
        if (name == string.Empty)
        {
            name = GWGameState.Inst.UserData.RandomName;
        }
        CharacterNameLabel.TextId(name);
    }

    public override void OnEnter()
    {
        base.OnEnter();
        GWMenuSystem.DisableChatMenu = true;
    }

    public override void OnExit()
    {
        base.OnExit();
        GWMenuSystem.DisableChatMenu = false;
    }

    public void OnClickConfirm()
    {
        var nameInput = TrimmedNameInput.ToLower();
        // Length is counted after trimming, so "  abc " counts as 3 characters and fails.
        var tooShort = nameInput.Length < 4;
        var containsInvalidChar = nameInput.Contains("_") || nameInput.Contains("[") || nameInput.Contains("]");
        var profane = ProfanityCheck.IsProfane(nameInput);

        if (tooShort)
        {
            MessageDialog.ShowMessage("[NAME_ERROR]", "[MUST_BE_4_CHARACTERS_LONG]", "[OK]");
        }
        else if (containsInvalidChar)
        {
            MessageDialog.ShowMessage("[NAME_ERROR]", "[NAME_HAS_INVALID_CHARACTERS]", "[OK]");
        }
        else if (profane)
        {
            MessageDialog.ShowMessage("[INVALID_NAME]", "[CHOSEN_NAME_IS_INVALID]", "[OK]");
        }
        else
        {
            StartCoroutine(NameHeroAsync());
        }
    }

    /// <summary>
    /// The two requests run one after another, each behind a loading screen; the save starts only
    /// after the naming request finishes.
    /// </summary>
    private IEnumerator NameHeroAsync()
    {
        yield return DoWithLoadingScreen(GWNameHeroLoader.DoRequest(TrimmedNameInput));
        yield return DoWithLoadingScreen(GWSaveHeroLoader.DoRequest());

        GWMenuSuperSystem.Inst.ReturnToWorldMap();
    }

    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        // Back is always swallowed, and all input is swallowed while any loading screen is counted
        // as active, so the menu cannot be acted on during the requests.
        if (controllerEvent.IsBackButton || GWMenuSuperSystem.Inst.LoadingScreenUsageCounter > 0)
        {
            return true;
        }
        else
        {
            return base.OnControllerEvent(controllerEvent);
        }
    }
  
    public void EnableInitialCharacterCreateMode()
    {
        InitialCharacterCreateMode = true;
    }

    public void DisableInitialCharacterCreateMode()
    {
        InitialCharacterCreateMode = false;
    }
}
