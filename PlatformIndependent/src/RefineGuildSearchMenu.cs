/*
 * Edits the guild search filters of a GuildJoinMenu: Init copies its name, minimum level and style
 * into the controls, and OnClickSearch writes them back, refreshes the guild list and pops this
 * menu. Init must run first, because the drop-down uses the options it builds, and without a
 * CallingMenu OnClickSearch only closes. The minimum level is picked from a pushed
 * DropDownOptionsMenu whose options set MinGuildLevelSelected. Guild style is held on the slider
 * as style divided by 4, so each style step is 0.25.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RefineGuildSearchMenu : GWMenu
{
    public GWButton MinimumLevelRequirementDropDown;
    public GWSlider GuildStyleSlider;
    public GWInputField NameField;
    public DropDownOptionsMenu DropDownMenuPrefab;
    public GWSizer OrSizer;

    protected int[] LevelRequirements;
    protected List<DropDownOptionsMenu.Option> LevelRequirementOptions;

    protected int MinGuildLevelSelected = 1;

    // Should be called after loading
    public GuildJoinMenu CallingMenu { get; private set; }

    public void Init(GuildJoinMenu callingMenu)
    {
        CallingMenu = callingMenu;

        if (NameField.InputField != null)
        {
            NameField.InputField.label.text = this.CallingMenu.FilterName;
            NameField.InputField.value = (!string.IsNullOrEmpty(CallingMenu.FilterName)) ? CallingMenu.FilterName : string.Empty;
            // The default text is cleared at the end of the frame, after the field has taken the
            // values set above.
            HelperFunctions.DoActionAtEndOfFrame(() => NameField.InputField.SetDefaultText(string.Empty));
        }

        int playerLevel = GWGameState.Inst.UserData.Level;

        // Restrictions on how high or low the user can set the minimum guild level
        if (LevelRequirements == null || LevelRequirements.Length <= 0)
        {
            LevelRequirements = GWGameState.Inst.Features.GetGuildLevelRequirement();
        }

        int minAllowedRequirement = Mathf.Min(LevelRequirements); // Min value in array is the lowest limit, also used when the Guild Level is 1.

        // Example: if the lowest requirement is 5 and the stored minimum is 1, the result is 5; a
        // stored 20 stays 20.
        MinGuildLevelSelected = Mathf.Max(minAllowedRequirement, CallingMenu.MinGuildLevel);

        // Populate the drop down with the restricted values based on the player's level
        LevelRequirementOptions = new List<DropDownOptionsMenu.Option>(LevelRequirements.Length);
        // Stops at the first requirement above the player's level, so only a leading run is
        // listed. Example: [1, 10, 20, 30] at player level 15 lists 1 and 10. Each lambda captures
        // its own per-iteration copy, so picking an option sets that option's level and pops the
        // drop-down if it is on top.
        for (int i = 0; i < LevelRequirements.Length; i++)
        {
            int levelRequirement = LevelRequirements[i];

            if (playerLevel < levelRequirement) // Do not display levels for a higher level guild.
            break;

            LevelRequirementOptions.Add(new DropDownOptionsMenu.Option(HelperFunctions.LocalizeInt(levelRequirement), () =>
                {
                    MinGuildLevelSelected = levelRequirement;
                    MinimumLevelRequirementDropDown.Label.text = HelperFunctions.LocalizeInt(levelRequirement);
                    if (GWMenuSuperSystem.Inst.PrimaryMenuSystem.GetTopMenu() as DropDownOptionsMenu != null)
                    {
                        GWMenuSuperSystem.Inst.PrimaryMenuSystem.PopActiveMenu(true);
                    }
                }));
        }

        // Configure the drop down menu button
        MinimumLevelRequirementDropDown.Init(this);
        MinimumLevelRequirementDropDown.Label.text = HelperFunctions.LocalizeInt(MinGuildLevelSelected);

        // Example: style 2 sets the slider to 0.5, and OnClickSearch rounds 0.5 * 4 back to 2.
        GuildStyleSlider.SliderValue = CallingMenu.GuildStyle / 4.0f; // 0 is avg

        // Fix the alignment between the AND and the OR sections
        if (OrSizer != null)
        {
            OrSizer.ForceRefresh();
        }
    }

    public void OnLevelRequirementsButtonPressed()
    {
        // The drop-down opens with the requirement closest to the current selection highlighted.
        int selectedLevelIdx = HelperFunctions.ClosestIndex(ref LevelRequirements, MinGuildLevelSelected);
        Vector3 dropDownPos = GetDropMenuPosition(MinimumLevelRequirementDropDown);
        GWMenuSuperSystem.Inst.PrimaryMenuSystem.PushMenu(DropDownMenuPrefab, null, false, false, new DropDownOptionsMenu.InitData(LevelRequirementOptions, dropDownPos, MinimumLevelRequirementDropDown.Background.width, selectedLevelIdx));
    }

    public void OnClickSearch()
    {
        if (CallingMenu == null)
        {
            this.CloseMenu();
            return;
        }

        CallingMenu.MinGuildLevel = MinGuildLevelSelected;
        CallingMenu.GuildStyle = Mathf.RoundToInt(GuildStyleSlider.SliderValue * 4.0f);
        // The filter name is read from the label text, the same field Init wrote it into.
        CallingMenu.FilterName = NameField.InputField.label.text;

        StartCoroutine(SearchAsync());
    }

    private IEnumerator SearchAsync()
    {
        // The list refresh finishes before this menu is popped.
        yield return CallingMenu.RefreshGuilds();
        yield return MenuSystem.PopActiveMenu(true);
    }

    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        if ((GuildStyleSlider.Selected))
        {

            if (controllerEvent.Button == GameController.Buttons.DPadLeft ||
                controllerEvent.Button == GameController.Buttons.DPadRight)
            {
                // One D-pad press moves the slider by 0.25, exactly one style step; the event
                // still goes on to the base class.
                int direction = (controllerEvent.Button == GameController.Buttons.DPadLeft) ? -1 : 1;
                float sliderAdjustment = 0.25f * direction;
                GuildStyleSlider.SliderValue += sliderAdjustment;
            }
        }
        return base.OnControllerEvent(controllerEvent);
    }

    private Vector3 GetDropMenuPosition(GWButton dropMenuButton)
    {
        // Converts the button's world position into the menu system's local space, then moves it
        // to the horizontal centre of the background and lowers it by half the background height.
        // Example: width 200 with pivot x 0 gives an offset of -100, so the point moves 100 to the
        // right.
        Vector3 pos = this.MenuSystem.transform.InverseTransformPoint(dropMenuButton.transform.position);
        float offset = (dropMenuButton.Background.pivotOffset.x - 0.5f) * dropMenuButton.Background.width;
        pos -= new Vector3(offset, dropMenuButton.Background.height / 2.0f);

        return pos;
    }
}
