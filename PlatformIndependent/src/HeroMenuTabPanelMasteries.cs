using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tab showing one mastery display per gem color, from 0 to MASTERY_COUNT - 1, with controller
/// scrolling.
/// </summary>
public class HeroMenuTabPanelMasteries : GWHeroMenuTabPanel
{
    /// <summary>
    /// The number of gem masteries shown.
    /// </summary>
    public const int MASTERY_COUNT = 6;

    #region Member Variables: User Defined Values
    /// <summary>
    /// The list that's used when displaying the gem masteries.
    /// </summary>
    public GWScrollingList MasteryScrollingList;

    /// <summary>
    /// The prefab that's used to represent gem masteries.
    /// </summary>
    public GemMasteryDisplay MasteryDisplayPrefab;

    /// <summary>
    /// The amount of speed given when scrolling with a controller.
    /// </summary>
    public float MasteryListScrollSpeed = 10;
    #endregion

    #region Member Variables: Runtime
    private List<GemMasteryDisplay> MasteryDisplays;
    #endregion

    #region Init
    /// <summary>
    /// Initializes the menu.
    /// </summary>
    /// <param name="parent">The parent handler for any menu events in the menu.</param>
    public override void Init(GWMenuElement parent)
    {
        base.Init(parent);

        CreateMasteries();
    }

    public override void Activate()
    {
        base.Activate();

        // Deferred to the end of the frame so that the values are set after activation layout has
        // finished.
        HelperFunctions.DoActionAtEndOfFrame(UpdateMasteries);
    }
    #endregion

    #region Refresh

    /// <summary>
    /// This does not call base.RefreshData().
    /// </summary>
    protected override void RefreshData()
    {
        // Update the values being displayed to the player.
        UpdateMasteries();
    }
    #endregion

    #region List Display/Navigation
    private void Update()
    {
        // Only call this if we're actually on this tab and using a controller.
        UpdateControllerScrolling();
    }

    /// <summary>
    /// Updates all the already instantiated/existing mastery entries.
    /// </summary>
    private void UpdateMasteries()
    {
        // Rebuilds the displays if the list is missing or short, so the indexing below stays
        // within range.
        if (MasteryDisplays == null ||
            MasteryDisplays.Count < MASTERY_COUNT)
        {
            CreateMasteries();
        }

        for (int i = 0; i < MASTERY_COUNT; ++i)
        {
            var display = MasteryDisplays[i];
            if (display == null)
            {
                Debug.LogError("Failed to find mastery display for color: " + (GemColor) i);
                continue;
            }

            display.SetValueFromManaColor((GemColor) i);
        }
    }

    /// <summary>
    /// Creates all the displays and hooks their values up.
    /// </summary>
    private void CreateMasteries()
    {
        if (MasteryDisplays == null)
        {
            MasteryDisplays = new List<GemMasteryDisplay>();
        }

        // Existing displays are reused and only missing ones are created, so calling this again
        // neither duplicates children nor reorders them.
        for (int i = 0; i < MASTERY_COUNT; ++i)
        {
            GemMasteryDisplay display = null;
            if (i < MasteryDisplays.Count)
            {
                display = MasteryDisplays[i];
            }
            else
            {
                display = NGUITools.AddChild(MasteryScrollingList.EntryParent, MasteryDisplayPrefab.gameObject)
                        .GetComponent<GemMasteryDisplay>();
                MasteryDisplays.Add(display);
            }

            if (display == null)
            {
                Debug.LogError("Failed to create/find gem mastery display component for: " + (GemColor) i);
                continue;
            }

            display.Init((GemColor) i);
        }
        
        // Forces a layout refresh so newly added children are positioned at once.
        MasteryScrollingList.ItemSizer.ForceRefresh();
    }

    /// <summary>
    /// Updates the controller scrolling for the player, so that they can navigate with the secondary stick.
    /// </summary>
    private void UpdateControllerScrolling()
    {
        // Scrolling happens only when chat is closed, this tab's menu is on top, and the active
        // input is a controller.
        if (GWMenuSuperSystem.Inst.IsChatMenuActive ||
                GWMenuSuperSystem.Inst.PrimaryMenuSystem.GetTopMenu() != ParentTabPanelMenu ||
                GameController.PrimaryController.CurrentInputType != GameController.InputType.Controller)
        {
            return;
        }

        MasteryScrollingList.UpdateControllerScrolling(MasteryListScrollSpeed);
    }
    #endregion
}
