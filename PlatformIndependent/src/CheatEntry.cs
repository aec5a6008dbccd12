/*
 * Builds the rows of a debug cheat panel. Static factories on CheatEntry instantiate a prefab of
 * one subclass (button, checkbox, number, option list or task list), set its name text, default
 * value and callback, and show help text when some is given. Each subclass fires its CheatFn when
 * the South button is pressed on the controller while the entry is Selected, or through its own UI
 * handlers. If the entry was added to a CheatEntryGroup, the group's callback runs instead and
 * receives every entry in the group. List entries wrap their index around, and text typed into
 * them is matched to an option without regard to case.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// you are free to add other fields to this prefab as you wish, such as lists, FX, etc
public class CheatEntry : GWButtonDraggable
{
    // Delegates
    public delegate void DoCheatFunc();
    public delegate string GetTextFunc();
    public delegate void GroupCheatFn();

    /// <summary>
    /// Optional: if it is left null, CreateHelpLabel does nothing and any help text passed to a
    /// factory is dropped.
    /// </summary>
    public UILabel HelpLabel = null;

    /// <summary>
    /// When set, here by CheatEntryGroup.AddEntry, each subclass's submit path calls this instead
    /// of its own CheatFunction.
    /// </summary>
    public CheatEntry.GroupCheatFn GroupCheatCallback;

    /// <summary>
    /// Every factory below follows the same steps: instantiate the prefab, write NameLabel's text,
    /// store the callback, then add help text only when sHelpText is non-null.
    /// </summary>
    public static CheatEntry CreateCheatEntryButton(CheatEntryButton prefab, string sButtonText, CheatEntryButton.CheatFn cheatFn, string sHelpText = null)
    {
        CheatEntryButton button = GameObject.Instantiate(prefab) as CheatEntryButton;

        UILabel nameLabel = button.NameLabel;
        nameLabel.text = sButtonText;

        button.CheatFunction = cheatFn;

        CreateCheatEntryHelpLabel(sHelpText, button);
        return button;
    }

    /// <summary>
    /// A null help text leaves HelpLabel as the prefab has it. An empty string still activates the
    /// label.
    /// </summary>
    private static void CreateCheatEntryHelpLabel(string sHelpText, CheatEntry element)
    {
        if (sHelpText != null)
        {
            element.CreateHelpLabel(sHelpText);
        }
    }

    /// <summary>
    /// isCheckedByDefault is only stored in DefaultToggleState. This method does not change
    /// CheckBox.Toggled.
    /// </summary>
    public static CheatEntry CreateCheatEntryCheckbox(CheatEntryCheckbox prefab, string sButtonText, CheatEntryCheckbox.CheatFn cheatFn, bool isCheckedByDefault, string sHelpText = null)
    {
        CheatEntryCheckbox checkbox = GameObject.Instantiate(prefab) as CheatEntryCheckbox;

        UILabel nameLabel = checkbox.NameLabel;
        nameLabel.text = sButtonText;

        checkbox.DefaultToggleState = isCheckedByDefault;

        checkbox.CheatFunction = cheatFn;

        CreateCheatEntryHelpLabel(sHelpText, checkbox);
        return checkbox;
    }

    public static CheatEntry CreateCheatEntryNumber(CheatEntryNumber prefab, string sButtonText, CheatEntryNumber.CheatFn cheatFn, int nDefault, string sHelpText = null)
    {
        CheatEntryNumber number = GameObject.Instantiate(prefab) as CheatEntryNumber;

        UILabel nameLabel = number.NameLabel;
        nameLabel.text = sButtonText;

        // The default is stored as text in the input, and CheatEntryNumber parses it back from
        // NumberInput.value; for example, nDefault 5 becomes "5".
        number.NumberInput.value = nDefault.ToString();

        number.CheatFunction = cheatFn;

        CreateCheatEntryHelpLabel(sHelpText, number);
        return number;
    }
    public static CheatEntry CreateCheatEntryList(CheatEntryList prefab, string sButtonText, List<string> entries, int nDefaultSelected, CheatEntryList.CheatFn cheatFn, CheatEntryList.CheatFn onChangeFn, string sHelpText = null)
    {
        CheatEntryList list = GameObject.Instantiate(prefab) as CheatEntryList;

        UILabel nameLabel = list.NameLabel;
        nameLabel.text = sButtonText;

        list.CheatFunction = cheatFn;
        list.OnChangeFunction = onChangeFn;
        list.Options = entries;
        
        // Clamps the default to the range 0 to entries.Count; for example, -3 becomes 0, and 10
        // with 4 entries becomes 4.
        list.SelectionIndex = Mathf.Min(Mathf.Max(nDefaultSelected, 0), entries.Count);
        // This call gets the unclamped default and normalises it itself, overwriting
        // SelectionIndex. With 4 entries, 10 becomes 10 % 4 = 2, and any negative becomes 3.
        list.UpdateSelectedText(nDefaultSelected);

        CreateCheatEntryHelpLabel(sHelpText, list);
        return list;
    }

    public static CheatEntry CreateCheatEntryTaskList(CheatEntryTaskList prefab, string sButtonText, List<UserTask> tasks, TaskTracks track, int nDefaultSelected, CheatEntryList.CheatFn cheatFn, CheatEntryList.CheatFn onChangeFn, string sHelpText = null)
    {
        CheatEntryTaskList list = GameObject.Instantiate(prefab) as CheatEntryTaskList;

        UILabel nameLabel = list.NameLabel;
        nameLabel.text = sButtonText;

        list.CheatFunction = cheatFn;
        list.OnChangeFunction = onChangeFn;
        list.TaskOptions = tasks;
        list.Track = track;

        // Options holds the task Ids in the same order as tasks, so an index into Options points
        // at the same task in TaskOptions.
        list.Options = new List<string>();
        foreach (UserTask task in tasks)
        {
            list.Options.Add(task.Id);
        }

        list.SelectionIndex = Mathf.Min(Mathf.Max(nDefaultSelected, 0), list.Options.Count);
        // The second call, with the raw default, sets the final SelectionIndex and help text. The
        // first call has already applied the clamped value.
        list.UpdateSelectedText(list.SelectionIndex);
        list.UpdateSelectedText(nDefaultSelected);
       
        CreateCheatEntryHelpLabel(sHelpText, list);
        return list;
    }

    /// <summary>
    /// Sets the text within the help text box below the cheat
    /// </summary>
    /// <param name="helpText"></param>
    public virtual void CreateHelpLabel(string helpText)
    {
        // The label is activated before the sizer recomputes its bounds, so the new text is
        // counted in the layout. An entry without a GWSizerBox skips the relayout.
        if (HelpLabel != null)
        {
            HelpLabel.gameObject.SetActive(true);
            HelpLabel.text = helpText;

            GWSizerBox stackPanel = this.gameObject.GetComponent<GWSizerBox>();
            if (stackPanel)
            {
                stackPanel.CalculateBoundsOfAllChildObjects();
            }
        }
    }
}


/// <summary>
/// A button entry. A SubmitButton click, or South pressed while Selected, runs the group callback
/// or the argument-less CheatFunction.
/// </summary>
public class CheatEntryButton : CheatEntry 
{
    // Delegates
    public delegate void CheatFn();

    // do not rename
    public UILabel NameLabel;
    public GWButton SubmitButton;

    public CheatFn CheatFunction { get; set; }

    /// <summary>
    /// The child SubmitButton is initialised with the same parent as the entry.
    /// </summary>
    public override void Init(GWMenuElement parent)
    {
        base.Init(parent);
        SubmitButton.Init(parent);
    }

    public void OnSubmitClick()
    {
        if (GroupCheatCallback != null)
        {
            GroupCheatCallback();
        }
        else
        {
            CheatFunction();
        }
    }


    public override void OnExit()
    {
        base.OnExit();
    }

    protected override void Update()
    {
        base.Update();

        // Polling only while Selected means only the focused entry reacts to the South press each
        // frame.
        if (Selected)
        {
            GameController controller = GameInput.Inst.PrimaryController;
            if (controller.ButtonJustPressed(GameController.Buttons.South))
            {
                OnSubmitClick();
            }          
        }
    }
}

/// <summary>
/// A checkbox entry that passes the toggle's new state to CheatFunction. DefaultToggleState is only
/// kept as data here.
/// </summary>
public class CheatEntryCheckbox : CheatEntry
{
    // Delegates
    public delegate void CheatFn(bool isSet);

    // do not rename
    public UILabel NameLabel;
    public GWToggle CheckBox;

 
    public CheatFn CheatFunction { get; set; }
    public bool DefaultToggleState { get; set; }
    public bool CurrentToggleState { get; set; }

    /// <summary>
    /// While true, OnToggle records CurrentToggleState but skips both callbacks, so the toggle can
    /// change without firing the cheat.
    /// </summary>
    public bool isInit = false;

    public override void Init(GWMenuElement parent)
    {
        base.Init(parent);
        CheckBox.Init(parent);
    }

    public void OnToggle()
    {
        // The state is captured before the isInit check, so CurrentToggleState stays current even
        // when callbacks are suppressed.
        CurrentToggleState = CheckBox.Toggled;
        
        if (isInit)
        {
            return;
        }

        if (GroupCheatCallback != null)
        {
            GroupCheatCallback();
        }
        else
        {
            CheatFunction(CurrentToggleState);
        }
    }

    public override void OnExit()
    {
        base.OnExit();
    }

    protected override void Update()
    {
        base.Update();

        if (Selected)
        {
            GameController controller = GameInput.Inst.PrimaryController;
            if (controller.ButtonJustPressed(GameController.Buttons.South))
            {
                // The controller path flips CheckBox.Toggled itself and then calls OnToggle
                // directly.
                CheckBox.Toggled = !CheckBox.Toggled;
                OnToggle();
            }
        }
    }
}


/// <summary>
/// Once an entry is added, submitting any member passes the whole CheatEntries list to the
/// callback, which can read each entry's current values.
/// </summary>
public class CheatEntryGroup
{
    public delegate void CheatGroupFunction(List<CheatEntry> entries);
    private CheatGroupFunction CallbackFunction;
    public List<CheatEntry> CheatEntries = new List<CheatEntry>();
    public CheatEntryGroup(CheatGroupFunction callback)
    {
        CallbackFunction = callback;
    }

    public void AddEntry(CheatEntry entry)
    {
        // This overwrites any earlier callback, so an entry reports to the last group it joined.
        // Adding the same entry twice lists it twice.
        entry.GroupCheatCallback = SubmitCallback;
        CheatEntries.Add(entry);
    }

    public void SubmitCallback()
    {
        CallbackFunction(CheatEntries);
    }
}

/// <summary>
/// Steps through the string Options. SelectionIndex is the chosen option, TextInput shows it, and
/// CheatFunction receives it on submit.
/// </summary>
public class CheatEntryList : CheatEntry
{
    // Delegates
    public delegate void CheatFn(int selectionIndex);

    // do not rename
    public UILabel NameLabel;
    public GWButton SubmitButton;
    public GameObject SubmitLabel;
    public GameObject ControllerIcons;
    public GWButton LeftButton;
    public GWButton RightButton;
    public UIInput TextInput;

    public CheatFn OnChangeFunction { get; set; }
    public CheatFn CheatFunction { get; set; }

    public List<string> Options { get; set; }

    public int SelectionIndex;

    public override void Init(GWMenuElement parent)
    {
        base.Init(parent);
        SubmitButton.Init(parent);
        LeftButton.Init(parent);
        RightButton.Init(parent);
    }

    public void OnSubmitClick()
    {
        if (GroupCheatCallback != null)
        {
            GroupCheatCallback();
        }
        else
        {
            CheatFunction(SelectionIndex);
        }
    }

    /// <summary>
    /// Normalises the index, shows that option and notifies OnChangeFunction. This happens on every
    /// call, including calls from ValidateTypedData and the factories.
    /// </summary>
    public virtual void UpdateSelectedText(int newIndex)
    {
        // With no input field or no options, nothing changes, including SelectionIndex.
        if (!TextInput) { return; }
        if (Options == null || Options.Count == 0) { return; }

        // With 3 options, -1 becomes 2 and 4 becomes 1. Any negative value maps to the last
        // option, not only -1.
        newIndex = (newIndex < 0) ? Options.Count - 1 : newIndex;
        newIndex = newIndex % Options.Count;

        SelectionIndex = newIndex;
        TextInput.value = Options[SelectionIndex];

        if (OnChangeFunction != null)
        {
            OnChangeFunction(newIndex);
        }
    }

    public override void OnExit()
    {
        // Typed text is reconciled with Options before leaving, so the input is left showing a
        // list option.
        ValidateTypedData();
        base.OnExit();
    }


    protected override void Update()
    {
        base.Update();

        if (Selected)
        {
            GameController controller = GameInput.Inst.PrimaryController;

            // The else-if chain means only one of left, right or submit is handled per frame.
            if (controller.ButtonJustPressed(GameController.Buttons.DPadLeft))
            {
                OnLeftArrow();
            }
            else if (controller.ButtonJustPressed(GameController.Buttons.DPadRight))
            {
                OnRightArrow();
            }
            else if (controller.ButtonJustPressed(GameController.Buttons.South))
            {
                OnSubmitClick();
            }
        }
    }

    public void OnLeftArrow()
    {
        // Validating first lets a matching typed option become the starting point for the step.
        ValidateTypedData();
        int listLength = Options.Count;
        // Adding listLength keeps the value non-negative: from index 0 with 3 options, (0 - 1 + 3)
        // % 3 = 2.
        UpdateSelectedText((SelectionIndex - 1 + listLength) % listLength);
    }

    public void OnRightArrow()
    {
        ValidateTypedData();
        UpdateSelectedText((SelectionIndex + 1) % Options.Count);
    }

    public void ValidateTypedData()
    {
        if (TextInput && TextInput.label)
        {
            string enteredText = TextInput.label.text;
            // An exact match that ignores case: typing "foo" selects "Foo", but partial text
            // matches nothing.
            int bestMatch = Options.FindIndex(x => x.Equals(enteredText, StringComparison.OrdinalIgnoreCase));

            if(bestMatch != -1)
            {
                UpdateSelectedText(bestMatch);
            }
            else
            {
                // With no match, applying the current index again writes the current option back
                // into TextInput, discarding the typed text.
                UpdateSelectedText(SelectionIndex);
            }
        }
        
    }
}

/// <summary>
/// A list entry whose help label shows the short and long descriptions of the selected task.
/// </summary>
public class CheatEntryTaskList : CheatEntryList
{
    public TaskTracks Track { get; set; }
    public List<UserTask> TaskOptions { get; set; }

    public override void UpdateSelectedText(int newIndex)
    {
        base.UpdateSelectedText(newIndex);

        // The task is looked up in TaskManager by index and Track, not read from TaskOptions.
        UserTask task = TaskManager.Inst.TaskData.GetTaskByIndex(newIndex, Track);

        // The help text is two tab-indented lines, the short task string and then the long one,
        // followed by a blank line.
        string helpText = string.Format("\t{0}\n", task.GetTaskString());
        helpText += string.Format("\t{0}\n\n", task.GetLongTaskString());

        // CreateHelpLabel only runs to activate the label and relayout while it is hidden. After
        // that the text is simply replaced.
        if(!HelpLabel.isActiveAndEnabled)
        {
            CreateHelpLabel(helpText);
        }

        HelpLabel.text = helpText;
    }
}

/// <summary>
/// An integer entry edited by typing or with the d-pad. Number follows the parsed input and is
/// passed to CheatFunction on submit.
/// </summary>
public class CheatEntryNumber : CheatEntry 
{
    // Delegates
    public delegate void CheatFn(int amount);

    // do not rename
    public UILabel NameLabel;
    public UIInput NumberInput;
    public GWButton SubmitButton;
    public GameObject UglyButtonsThatAutohide;

    public CheatFn CheatFunction { get; set; }
    public int Number { get; set; }
    public int DefaultNumber { get; set; }

    public override void Init(GWMenuElement parent)
    {
        base.Init(parent);
        SubmitButton.Init(parent);
        // The auxiliary buttons start hidden. onItemSelected shows them, and d-pad up or down
        // hides them again.
        UglyButtonsThatAutohide.SetActive(false);

        // Number is read once here and again on every onChange event, so it follows both typed and
        // d-pad edits.
        Number = GetNumberValue();
        EventDelegate.Add(NumberInput.onChange, OnValueChanged);
    }

    private void OnValueChanged()
    {
        Number = GetNumberValue();
    }

    public void OnSubmitClick()
    {
        GetNumberValue();
        if (GroupCheatCallback != null)
        {
            GroupCheatCallback();
        }
        else
        {
            CheatFunction(Number);
        }
    }

    /// <summary>
    /// Text that cannot be parsed, including an empty field or a value outside int range, logs a
    /// warning and gives 0.
    /// </summary>
    private int GetNumberValue()
    {
        int result = 0;
        if (!int.TryParse(NumberInput.value, out result))
        {
            Debug.LogWarning("Fail to parse input value: " + NumberInput.value);
        }
        return result;
    }

    protected override void Update()
    {
        base.Update();

        if (Selected)
        {
            GameController controller = GameInput.Inst.PrimaryController;

            if (controller.ButtonJustPressed(GameController.Buttons.DPadRight) ||
                controller.ButtonJustPressed(GameController.Buttons.DPadLeft))
            {
                // Held modifiers multiply together: with West and North held, DPadRight adds 1 *
                // 10 * 100 = 1000, and with both triggers held it adds 10000 * 100000 =
                // 1000000000.
                int changeAmount = 0;
                if (controller.ButtonJustPressed(GameController.Buttons.DPadRight))
                {
                    changeAmount = 1;
                }
                else if (controller.ButtonJustPressed(GameController.Buttons.DPadLeft))
                {
                    changeAmount = -1;
                }

                if (changeAmount != 0)
                {
                    if (controller.IsButtonPressed(GameController.Buttons.West))
                    {
                        changeAmount *= 10;
                    }
                    if (controller.IsButtonPressed(GameController.Buttons.North))
                    {
                        changeAmount *= 100;
                    }
                    if (controller.IsButtonPressed(GameController.Buttons.LeftTrigger))
                    {
                        changeAmount *= 10000;
                    }
                    if (controller.IsButtonPressed(GameController.Buttons.RightTrigger))
                    {
                        changeAmount *= 100000;
                    }
                }

                // The step is applied to freshly parsed text, so input that is not a number counts
                // as 0; for example, "abc" with DPadLeft becomes "-1".
                NumberInput.value = (GetNumberValue() + changeAmount).ToString();
            }
            else if (controller.ButtonJustPressed(GameController.Buttons.East))
            {
                // East resets the field to "0" without submitting.
                NumberInput.value = 0.ToString();
            }
            else if (controller.ButtonJustPressed(GameController.Buttons.South))
            {
                OnSubmitClick();
            }
        }
    }

    /// <summary>
    /// Always returns false, so the event is not consumed. Its only effect is hiding the auxiliary
    /// buttons when d-pad up or down is pressed on the selected entry.
    /// </summary>
    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        if (Selected && controllerEvent.IsPressedEvent)
        {
            if (controllerEvent.IsButtonPressed(GameController.Buttons.DPadUp) ||
                controllerEvent.IsButtonPressed(GameController.Buttons.DPadDown))
            {
                UglyButtonsThatAutohide.SetActive(false); //fixes the ugly little "abc123" button bug
            }
            
        }

        return false;
    }

    public void onItemSelected()
    {
        UglyButtonsThatAutohide.SetActive(true);
    }
}
