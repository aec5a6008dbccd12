using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A menu that allows the player to browse guild result. Will show details of the guild rankings and allow the player to join or request join.
/// </summary>
public class GuildJoinMenu : GWMenu
{
    /// <summary>
    /// Label at the top of the result with instructions
    /// </summary>
    public UILabel HintLabel;

    /// <summary>
    /// Scroll List control used to display and navigate between the guild results
    /// </summary>
    public GWScrollingList GuildJoinEntryScrollList;

    /// <summary>
    /// Prefab to use for the guilds in the result
    /// </summary>
    public GuildJoinEntry GuildJoinEntryPrefab;

    /// <summary>
    /// Menu to use when the player wants to refine their search
    /// </summary>
    public RefineGuildSearchMenu RefineGuildSearchMenuPrefab;

    /// <summary>
    /// Gameobject to activate when there is no results.
    /// </summary>
    public GameObject NoResults;

    /// <summary>
    /// Spacing between each guild entry
    /// </summary>
    public float GuildEntrySpacing = 800f;

    /// <summary>
    /// List of guilds that were found from the request
    /// </summary>
    public List<GuildData> FoundGuilds { get; private set; }

    /// <summary>
    /// List of entries used for the display
    /// </summary>
    public List<GuildJoinEntry> GuildJoinEntries { get; private set; }

    /// <summary>
    /// Minimum guild level to search for in the request
    /// </summary>
    public int MinGuildLevel { get; set; }

    /// <summary>
    /// The style of guild shield to generate 
    /// </summary>
    public int GuildStyle { get; set; }

    /// <summary>
    /// The name to filter for in the guild results
    /// </summary>
    public string FilterName { get; set; }

    #region Menu Control

    /// <summary>
    /// Initial awake event for the menu
    /// </summary>
    void Awake()
    {
        FoundGuilds = new List<GuildData>();
        GuildJoinEntries = new List<GuildJoinEntry>();

        GuildJoinEntryPrefab.gameObject.SetActive(false);
    }

    void Start()
    {
        // Picks one of four shield styles at random; Random.Range with int arguments excludes the
        // upper bound, so the value is 0 to 3.
        GuildStyle = UnityEngine.Random.Range(0, 4);
        // The first search always starts from level 1, and StartAsync sets the loader to 1
        // directly rather than reading this property.
        MinGuildLevel = 1;

        StartCoroutine(StartAsync());
    }

    IEnumerator StartAsync()
    {
        var guildLoader = GWSearchGuildsLoader.Inst;
        // Resets the shared loader so leftover filters from an earlier search do not narrow the
        // first results.
        guildLoader.UseFilters = false;
        guildLoader.FilterName = string.Empty;
        guildLoader.GuildStyle = (int)GuildStyle;
        guildLoader.MinGuildLevel = 1;

        // Loading keeps running after the loading screen's coroutine returns, so the loop below
        // waits until the loader reports it is done.
        yield return DoWithLoadingScreen(guildLoader.Load());

        //wait until the loader has finished
        while (guildLoader.Loading || !guildLoader.Loaded)
            yield return null;

        //create the entries and populate them with found guilds
        RefreshGuildsFromLoadResult();
    }

    /// <summary>
    /// Performs the request again for the refreshed search settings and then refreshes the entries
    /// </summary>
    /// <returns></returns>
    public Coroutine RefreshGuilds()
    {
        return StartCoroutine(RefreshGuildsAsync());
    }

    IEnumerator RefreshGuildsAsync()
    {
        // The refine path builds a request from the current style, level and name, unlike
        // StartAsync, which clears the filters.
        yield return DoWithLoadingScreen(GWSearchGuildsLoader.DoRequest(GuildStyle, MinGuildLevel, FilterName, true));

        //create the entries and populate them with found guilds
        RefreshGuildsFromLoadResult();
    }

    #endregion

    #region Guild Join

    /// <summary>
    /// Clears the current scroll-list entries
    /// </summary>
    private void ClearEntries()
    {
        //return the actual shields to circulation
        ReturnGuildShieldsToPool();

        //clear the current entries in the list
        GuildJoinEntryScrollList.ClearEntries();

        //clear the sizing list of the scroll-list
        GuildJoinEntryScrollList.ItemSizer.ClearSizingList();

        //clear the reference to the entries
        GuildJoinEntries.Clear();
    }

    /// <summary>
    /// Refreshes the guild entries into the scroll-list from the static loader result
    /// </summary>
    public void RefreshGuildsFromLoadResult()
    {
        //clear the current entries
        ClearEntries();

        //get the guilds from the loader
        FoundGuilds = GWSearchGuildsLoader.Inst.GetResultsWithoutDuplicates(true);
        
        // With no guilds, the old selection is left as it was and only the no-results object is
        // shown.
        if (FoundGuilds.Count > 0)
        {
            //create the drag scroll view to inject into each entry
            UIDragScrollView parentDragScrollView = GuildJoinEntryScrollList.GetComponent<UIDragScrollView>();
            
            //create an entry for each found guild
            for (int i = 0; i < FoundGuilds.Count; ++i)
            {
                // The entry's name starts with its index, so two guilds with the same name still
                // get distinct object names.
                GuildData guild = FoundGuilds[i];

                //create a new clone of the prefab
                var entry = GuildJoinEntryScrollList.CreateNewEntry() as GuildJoinEntry;

                //initialize the entry so the button controls work
                entry.Init(this);

                //set the shared drag scroll view reference
                entry.ParentDragScrollView = parentDragScrollView;

                // The prefab is deactivated in Awake, so each clone has to be activated here
                // before it is displayed.
                entry.gameObject.SetActive(true);

                //initially name the entry
                entry.gameObject.name = string.Format("{0}_{1}", i, guild.Name);

                //update its display for the guild
                entry.Init(this, guild);

                //position the entry along the bottom of the scroll-list container
                entry.transform.localPosition = new Vector3(i * GuildEntrySpacing, 0, 0);

                //track our guild join entries
                GuildJoinEntries.Add(entry);
            }

            //set the initial selected element to the first entry
            InitialSelectedElement = GuildJoinEntryScrollList.GetEntry(0);
            // The first entry is selected so controller input has a target as soon as the list is
            // filled.
            SelectedElement = InitialSelectedElement;

            //show the first entry
            GuildJoinEntryScrollList.ShowEntry(0);

            // Entries are placed along x at i times the spacing; with the default 800, the third
            // entry sits at 1600.
            NoResults.SetActive(false);
        }
        else
        {
            NoResults.SetActive(true);
        }

    }

    #endregion

    #region Controller events

    /// <summary>
    /// Handler for processing controller events
    /// </summary>
    /// <param name="controllerEvent"></param>
    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        // A blocked menu still reports the event as handled so nothing beneath it reacts.
        if (InputBlocked) return true;

        if (controllerEvent.IsPressedEvent && controllerEvent.Button == GameController.Buttons.West)
        {
            //show the refine search
            OpenRefineSearchMenu();
            return true;
        }

        return base.OnControllerEvent(controllerEvent);

    }

    /// <summary>
    /// Creates and opens the refine search menu
    /// </summary>
    public void OpenRefineSearchMenu()
    {
        //create a clone of the prefab and initialize it
        MenuSystem.PushMenu(RefineGuildSearchMenuPrefab);
        // PushMenu clones the prefab, so the new instance is read back from the top of the stack
        // to be initialised.
        var menu = MenuSystem.GetTopMenu() as RefineGuildSearchMenu;
        menu.Init(this);
    }

    public override void OnPop()
    {
        base.OnPop();

        // Shields are borrowed from a pool, so they go back when the menu closes as well as each
        // time the list is rebuilt.
        ReturnGuildShieldsToPool();
    }

    /// <summary>
    /// Returns the guild shields back to the pool
    /// </summary>
    protected void ReturnGuildShieldsToPool()
    {
        // Null checks cover a pop before Awake has run and entries whose objects were already
        // destroyed.
        if (GuildJoinEntries != null)
        {
            for (int i = 0; i < GuildJoinEntries.Count; ++i)
            {
                if (GuildJoinEntries[i] != null)
                {
                    GuildJoinEntries[i].OnCloseMenu();
                }
            }
        }
    }

    #endregion
}
