/*
 * Base for every live event tab. Each tab finds its parent LiveEventsMenu, pulls the current event
 * data from it and refreshes whenever user data changes while the tab is active. The
 * SetBackgrounds overloads all end in one asynchronous texture load, after which matching textures
 * are cut out over an area.
 */
using UnityEngine;

public class LiveEventsMenuTab : GWTabPanel
{
    public LiveEventsMenu.LiveEventTabs TabType;

    protected LiveEventsMenu ParentLiveEventsMenu;
    protected LiveEventsData liveEventsData;

    protected override int TabIndex
    {
        get
        {
            // The tab's position comes straight from its enum value.
            return (int)TabType;
        }
    }

    public override void Init(GWMenuElement parent)
    {
        base.Init(parent);

        // If the parent is not a LiveEventsMenu, this is null and liveEventsData is not set here.
        ParentLiveEventsMenu = parent as LiveEventsMenu;
        GetLatestEventData();
    }

    public override void Activate()
    {
        base.Activate();
        RefreshData();
        // Activate and Deactivate must come in pairs. Each Activate adds RefreshData as a handler
        // again, and only Deactivate removes it.
        GWGameState.Inst.OnUserDataChanged += RefreshData;
    }

    public override void Deactivate()
    {
        base.Deactivate();
        GWGameState.Inst.OnUserDataChanged -= RefreshData;
    }

    public virtual void RefreshData()
    {
        GetLatestEventData();
    }

    public virtual void OnPop()
    {
        
    }

    protected void GetLatestEventData()
    {
        if (ParentLiveEventsMenu != null)
        {
            liveEventsData = ParentLiveEventsMenu.GetUpdatedLiveEventData();
        }
    }

    protected virtual void SetBackgrounds(UITexture background, UIWidget area, string fileBase, string fileName)
    {
        // A single texture is wrapped in an array, and the call passes fileBase and fileName
        // through unchanged.
        SetBackgrounds(new UITexture[] { background }, area, fileBase, fileName);
    }

    protected virtual void SetBackgrounds(UITexture background, UIWidget area, string fileBase)
    {
        SetBackgrounds(new UITexture[] { background }, area, fileBase);
    }

    protected virtual void SetBackgrounds(UITexture[] background, UIWidget area, string fileBase)
    {
        // The path is built from fileBase, so the kingdom file base picks both the file and the
        // entry inside it.
        string filePath = HelperFunctions.GetBackgroundTextureFilePath(fileBase);
        SetBackgrounds(background, area, fileBase, filePath);
    }

    protected virtual void SetBackgrounds(UITexture[] backgrounds, UIWidget area, string fileBase, string filePath)
    {
        GWTextureManager.Inst.LoadTexture(filePath, OnComplete: () =>
        {
            GWTextureManager.Entry kingdomBackgroundEntry;
            GWTextureAtlas.Entry atlasEntry;
            // The cutout is skipped unless the loaded file has both a texture entry and an atlas
            // entry for fileBase.
            if (!GWTextureManager.Inst.GetTextureAndAtlasEntries(filePath, fileBase, out kingdomBackgroundEntry, out atlasEntry))
            {
                return;
            }

            HelperFunctions.SetTextureCutout(backgrounds, area, filePath, fileBase, false);
        });
    }
}
