/*
 * A debug form that sends a test alert request. The user types a message and a delay, picks a
 * users value and a tag from two drop-downs, and submits. OnPush builds both option lists, the tag
 * list from every active notification type and active subtype in the feature data, and applies the
 * defaults "current" and "any". Choosing an option stores it in users or tags, updates its label
 * and closes the open drop-down. OnSubmit sends the four strings as arguments to a "test_alert"
 * load action shown behind a loading screen.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DebugAlertsMenu : GWMenu
{
    public GWButton SubmitButton;

    public GWInputField MessageInput;
    public GWInputField DelayInput;
    public GameObject UsersGroup;
    public GWButton UsersButton;
    public GameObject TagsGroup;
    public GWButton TagsButton;

    public DropDownOptionsMenu DropDownMenuPrefab;

    public UILabel UsersDropDownLabel;
    /// <summary>
    /// Both option lists are rebuilt on every OnPush, so pushing the menu again does not add
    /// duplicate options.
    /// </summary>
    List<DropDownOptionsMenu.Option> UsersDropDownOptions;
    public UILabel TagsDropDownLabel;
    List<DropDownOptionsMenu.Option> TagsDropDownOptions;

    /// <summary>
    /// Hold the currently chosen option text, which is what OnSubmit sends.
    /// </summary>
    string users;
    string tags;

    /// <summary>
    /// Set while a drop-down push is in progress, so a second open request during that push is
    /// ignored.
    /// </summary>
    bool openingDropDown;
		
	public override void OnPush()
    {
        UsersDropDownOptions = new List<DropDownOptionsMenu.Option>();
        UsersDropDownOptions.Add(new DropDownOptionsMenu.Option("current", () => SetUsers("current")));
        UsersDropDownOptions.Add(new DropDownOptionsMenu.Option("all", () => SetUsers("all")));

        // Applying the default through SetUsers also sets the label text.
        SetUsers("current");

        TagsDropDownOptions = new List<DropDownOptionsMenu.Option>();
        TagsDropDownOptions.Add(new DropDownOptionsMenu.Option("any", () => SetTags("any")));

        List<string> allTags = new List<string>();
        for (int i = 0; i < GWGameState.Inst.Features.Notification_Types.Length; i++)
        {
            if ((GWGameState.Inst.Features.Notification_Types[i] != null) && (GWGameState.Inst.Features.Notification_Types[i].Active))
            {
                allTags.Add(GWGameState.Inst.Features.Notification_Types[i].Tag);
            }
            // Null entries in Notification_Types are skipped here as well.
            if ((GWGameState.Inst.Features.Notification_Types[i] != null) && (GWGameState.Inst.Features.Notification_Types[i].SubTypes != null))
            {
                for (int j = 0; j < GWGameState.Inst.Features.Notification_Types[i].SubTypes.Length; j++)
                {
                    if ((GWGameState.Inst.Features.Notification_Types[i].SubTypes[j] != null) && (GWGameState.Inst.Features.Notification_Types[i].SubTypes[j].Active))
                    {
                        allTags.Add(GWGameState.Inst.Features.Notification_Types[i].SubTypes[j].Tag);
                    }
                }
            }
        }

        // Tags are added in the order found, each parent before its subtypes. A tag found twice
        // gets two options.
        for (int i = 0; i < allTags.Count; i++)
        {
            AddTagsOption(allTags[i]);
        }

        SetTags("any");

        base.OnPush();
    }

    public override void OnEnter()
    {
        base.OnEnter();
    }

    void AddTagsOption(string tag)
    {
        // Each lambda captures its own tag argument, so every option sets the tag it was built
        // with.
        TagsDropDownOptions.Add(new DropDownOptionsMenu.Option(tag, () => SetTags(tag)));
    }

    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        // Confirm pressed while an input field is selected goes straight to that field, and its
        // result is returned without base handling.
        if (controllerEvent.IsConfirmButton)
        {
            if (SelectedElement == MessageInput)
            {
                return MessageInput.OnControllerEvent(controllerEvent);
            }
            else if (SelectedElement == DelayInput)
            {
                return DelayInput.OnControllerEvent(controllerEvent);
            }
        }
        return base.OnControllerEvent(controllerEvent);
    }

    public void OnSubmit()
    {
        // Both values are read as raw text; the delay is sent as typed, without parsing.
        string message = MessageInput.InputField.value;
        string delaySeconds = DelayInput.InputField.value;
        // The coroutine is started on GWGameState.Inst rather than on this menu.
        GWGameState.Inst.StartCoroutine(OnSubmitCoroutine(message, delaySeconds, users, tags));
    }

    public IEnumerator OnSubmitCoroutine(string messageText, string delayText, string users, string tags)
    {
        GWSimpleLoader copyAccountLoader = GWSimpleLoader.Inst;
        Dictionary<string, object> testArgs = new Dictionary<string, object>();
        testArgs.Add("Message", messageText);
        testArgs.Add("Delay", delayText);
        testArgs.Add("Users", users);
        testArgs.Add("Tags", tags);
        // The dictionary keys Message, Delay, Users and Tags are the argument names the load
        // action receives.
        yield return GWMenuSuperSystem.Inst.DoWithLoadingScreen(GWSimpleLoader.LoadAction("test_alert", testArgs, null));
    }

    Vector3 GetDropMenuPosition(GWButton dropMenuButton)
    {
        // Converts the button's world position into MenuSystem's local space. It then shifts x by
        // half the width relative to the pivot and moves y down by half the height. With
        // pivotOffset.x 0 and width 200, the offset is -100, so x moves right by 100; a centred
        // pivot of 0.5 gives no x shift.
        Vector3 menuPos = MenuSystem.transform.InverseTransformPoint(dropMenuButton.transform.position);
        float widthOffsetForPivotToTheLeft = (dropMenuButton.Background.pivotOffset.x - .5f) * dropMenuButton.Background.width;
        menuPos -= new Vector3(widthOffsetForPivotToTheLeft, dropMenuButton.Background.height / 2f);

        return menuPos;
    }

    public void OpenUsersDropDownOptions()
    {
        StartCoroutine(OpenUsersDropDownOptionsAsync());
    }

    public IEnumerator OpenUsersDropDownOptionsAsync()
    {
        // Either guard ends the coroutine without opening, so a second drop-down is not pushed
        // while one is open or opening.
        if (openingDropDown || GWMenuSuperSystem.Inst.PopupMenuSystem.FindMenuByType<DropDownOptionsMenu>() != null)
        {
            yield return null;
        }
        else
        {
            openingDropDown = true;

            // The list will always open with the current option in the center.
            int startingIndex = 0;
            Vector3 menuPos = GetDropMenuPosition(UsersButton);
            yield return GWMenuSuperSystem.Inst.PopupMenuSystem.PushMenu(DropDownMenuPrefab, null, false, false, new DropDownOptionsMenu.InitData(UsersDropDownOptions, menuPos, UsersButton.Background.width, startingIndex));

            // Cleared only after the PushMenu coroutine finishes, which allows opening again.
            openingDropDown = false;
        }
    }

    void SetUsers(string option)
    {
        // Closing any open DropDownOptionsMenu first means picking an option also dismisses the
        // list it came from.
        DropDownOptionsMenu currentMenu = GWMenuSuperSystem.Inst.PopupMenuSystem.FindMenuByType<DropDownOptionsMenu>();
        if (currentMenu != null)
        {
            GWMenuSuperSystem.Inst.PopupMenuSystem.RemoveMenu(currentMenu);
        }
        users = option;
        UsersDropDownLabel.TextId(users);
    }

    public void OpenTagsDropDownOptions()
    {
        StartCoroutine(OpenTagsDropDownOptionsAsync());
    }

    /// <summary>
    /// Same flow as the users drop-down, but using TagsDropDownOptions and TagsButton for position
    /// and width.
    /// </summary>
    public IEnumerator OpenTagsDropDownOptionsAsync()
    {
        if (openingDropDown || GWMenuSuperSystem.Inst.PopupMenuSystem.FindMenuByType<DropDownOptionsMenu>() != null)
        {
            yield return null;
        }
        else
        {
            openingDropDown = true;

            // The list will always open with the current option in the center.
            int startingIndex = 0;
            Vector3 menuPos = GetDropMenuPosition(TagsButton);
            yield return GWMenuSuperSystem.Inst.PopupMenuSystem.PushMenu(DropDownMenuPrefab, null, false, false, new DropDownOptionsMenu.InitData(TagsDropDownOptions, menuPos, TagsButton.Background.width, startingIndex));

            openingDropDown = false;
        }
    }

    void SetTags(string option)
    {
        DropDownOptionsMenu currentMenu = GWMenuSuperSystem.Inst.PopupMenuSystem.FindMenuByType<DropDownOptionsMenu>();
        if (currentMenu != null)
        {
            GWMenuSuperSystem.Inst.PopupMenuSystem.RemoveMenu(currentMenu);
        }
        tags = option;
        TagsDropDownLabel.TextId(tags);
    }
}
