/*
 * A message dialog with a text input field and an optional drop-down of options, all configured
 * from LayoutData in Init. A controller confirm while the input field is selected is forwarded to
 * that field. Otherwise, confirm or back closes the dialog through
 * CallResultsDelegateAfterPopping. That method takes the dialog out of the menu system first and
 * only then calls ResultsDelegate with the result, and InputResultsDelegate with the result and
 * the label text. The drop-down opens as a separate popup menu, with a guard so only one opening
 * runs at a time, and it is positioned from DropDownButton in MenuSystem-local coordinates.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class MessageDialogInput : MessageDialog
{
    public UILabel InputText;
    public GWInputField InputField;
    public UIInput uiInput;

    [Header("Drop Down")]
    public GameObject DropDownGroup;
    public GWButton DropDownButton;
    public UILabel DropDownLabel;
    public DropDownOptionsMenu DropDownMenuPrefab;
    /// <summary>
    /// Filled from LayoutData. Null hides the whole drop-down group.
    /// </summary>
    private List<DropDownOptionsMenu.Option> DropDownOptions;
    /// <summary>
    /// Set while a drop-down push is in progress, so repeated clicks cannot push a second menu.
    /// </summary>
    private bool openingDropDown;
    protected LayoutData.HelpButtonDelegate DropDownHelpButtonDelegate;

    /// <summary>
    /// Pops the dialog when it is the top menu and otherwise removes it from the stack. The
    /// delegates run only after that finishes.
    /// </summary>
    protected override IEnumerator CallResultsDelegateAfterPopping(int result)
    {
        if (MenuSystem.GetTopMenu() == this)
        {
            yield return MenuSystem.PopActiveMenu(true);
        }
        else
        {
            yield return MenuSystem.RemoveMenu(this);
        }

        if (ResultsDelegate != null)
        {
            ResultsDelegate(result);
        }

        if (InputResultsDelegate != null)
        {
            // The reported text is read from the InputText label, not from InputField or uiInput.
            InputResultsDelegate(result, InputText.text);
        }
    }

    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        // While Button0 is hidden or input is not allowed, every controller event is consumed and
        // ignored.
        if (!Button0.gameObject.activeSelf || !AllowInput)
            return true;

        // Confirm reports 0 when Button0 is selected and 1 for any other element except the input
        // field. Back reports -1 only when the input field is not selected; while it is selected,
        // back is swallowed with no effect.
        if (controllerEvent.IsConfirmButton)
        {
            //if the selected element is the input field move confirm action to it
            if (SelectedElement == InputField) return InputField.OnControllerEvent(controllerEvent);

            //otherwise pop this menu
            GWMaster.Inst.StartCoroutine(CallResultsDelegateAfterPopping(SelectedElement == Button0 ? 0 : 1));
        }
        else if (controllerEvent.IsBackButton)
        {
            if (SelectedElement != InputField)
            {
                GWMaster.Inst.StartCoroutine(CallResultsDelegateAfterPopping(-1));
            }
        }
        else return base.OnControllerEvent(controllerEvent); 

        // Confirm and back always report the event as handled.
        return true;
    }

    protected override void Init(string title, string message, string button0Text, string button1Text, Delegate resultsDelegate, LayoutData layoutData, InputDelegate inputResultsDelegate)
    {
        base.Init(title, message, button0Text, button1Text, resultsDelegate, layoutData, inputResultsDelegate);

        if (layoutData != null)
        {
            uiInput.validation = layoutData.InputValidationType;
            uiInput.characterLimit = layoutData.InputFieldCharacterLimit;

            // The width goes to Background when one is set, else to the field's own UIWidget. The
            // collider is resized after fadeDelay rather than at once.
            UIWidget widget = InputField.Background != null ? InputField.Background : InputField.GetComponent<UIWidget>();
            widget.width = layoutData.InputFieldLength;
            HelperFunctions.DoActionAfterDelay(widget.ResizeCollider, fadeDelay);

            InputField.SetText(layoutData.DefaultInputText);

            DropDownOptions = layoutData.DropDownOptions;
            DropDownHelpButtonDelegate = layoutData.DropDownHelpButtonDelegate;
            DropDownGroup.SetActive(DropDownOptions != null);
            // When options exist, both buttons move down 12 units and the input field moves up 30.
            // The shifts are relative to the current positions, so they add up again each time
            // Init runs with options.
            if (DropDownOptions != null)
            {
                Button0.transform.localPosition = new Vector3(Button0.transform.localPosition.x, Button0.transform.localPosition.y - 12, Button0.transform.localPosition.z);
                Button1.transform.localPosition = new Vector3(Button1.transform.localPosition.x, Button1.transform.localPosition.y - 12, Button1.transform.localPosition.z);
                InputField.transform.localPosition = new Vector3(InputField.transform.localPosition.x, InputField.transform.localPosition.y + 30, InputField.transform.localPosition.z);
            }
        }
    }

    public void OpenDropDownOptions()
    {
        StartCoroutine(OpenDropDownOptionsAsync());     
    }

    public IEnumerator OpenDropDownOptionsAsync()
    {

        // If an opening is already under way or a DropDownOptionsMenu is already in the popup
        // system, this yields once and does nothing.
        if (openingDropDown || GWMenuSuperSystem.Inst.PopupMenuSystem.FindMenuByType<DropDownOptionsMenu>() != null)
        {
            yield return null;
        }
        else
        {
            openingDropDown = true;

            int startingIndex = 0;

            Vector3 menuPos = GetDropMenuPosition(DropDownButton);
            yield return GWMenuSuperSystem.Inst.PopupMenuSystem.PushMenu<DropDownOptionsMenu, DropDownOptionsMenu.InitData>(DropDownMenuPrefab, null, false, false,new DropDownOptionsMenu.InitData(DropDownOptions, menuPos, DropDownButton.Background.width, startingIndex, 46, 172));
            // Cleared only after the push has finished, so clicks during the push are ignored.
            openingDropDown = false;
        }
    }

    private Vector3 GetDropMenuPosition(GWButton dropMenuButton)
    {
        Vector3 offset = new Vector3(0, dropMenuButton.Background.height / 2f);
        // Moves x from the pivot to the horizontal centre of the background. With pivotOffset.x 0
        // and width 200, widthOffset is -100, so the returned point lies 100 units to the right.
        // The returned y is half the background height below the button's position.
        float widthOffset = (dropMenuButton.Background.pivotOffset.x - 0.5f) * dropMenuButton.Background.width;
        offset.x += widthOffset;
        return MenuSystem.transform.InverseTransformPoint(dropMenuButton.transform.position) - offset;
    }

    public void CallDropDownHelpButtonDelegate()
    {
        // Does nothing when LayoutData supplied no help delegate.
        if (DropDownHelpButtonDelegate != null)
        {
            DropDownHelpButtonDelegate();
        }
    }
}
