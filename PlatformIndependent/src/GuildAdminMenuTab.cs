/*
 * Base class for the guild admin tabs. It caches the parent admin menu and the game state's
 * current GuildData, and refreshes that reference on activation and on each user-data change while
 * the tab is active. It also offers helpers that load a background texture and fit it to an area.
 */
using UnityEngine;
using System.Collections.Generic;

public class GuildAdminMenuTab : GWTabPanel
{
	public GuildAdminMenu.GuildAdminTabs TabType;
	
	protected GuildAdminMenu ParentGuildAdminMenu;
	protected GuildData GuildData;

	public virtual bool InputBlocked { get { return false;} }

    /// <summary>
    /// The tab index comes from TabType, so it matches the GuildAdminTabs value.
    /// </summary>
    protected override int TabIndex { get { return (int)TabType; } }

    public override void Init(GWMenuElement parent)
	{
		base.Init(parent);
		// Null when the parent is not a GuildAdminMenu.
		ParentGuildAdminMenu = parent as GuildAdminMenu;
	
		GetLatestEventData();
	}

	public override void Activate()
	{
		base.Activate();
		RefreshData();
		// Subscribed here and removed in Deactivate; the two calls must stay balanced, or
		// RefreshData runs once more for each extra subscription.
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

	public virtual bool SaveRequired()
	{
		return false;
	}

	protected void GetLatestEventData()
	{
		GuildData = GWGameState.Inst.GuildData;
	}

	protected virtual void SetBackgrounds(UITexture background, UIWidget area, string fileBase, string fileName)
	{
		SetBackgrounds(new UITexture[] { background }, area, fileBase, fileName);
	}

	protected virtual void SetBackgrounds(UITexture background, UIWidget area, string fileBase)
	{
		SetBackgrounds(new UITexture[] { background }, area, fileBase);
	}

	protected virtual void SetBackgrounds(UITexture[] background, UIWidget area, string fileBase)
	{
		var backgroundEntryName = HelperFunctions.GetBackgroundTextureFilePath(fileBase);
		SetBackgrounds(background, area, fileBase, backgroundEntryName);
	}

	protected virtual void SetBackgrounds(UITexture[] backgrounds, UIWidget area, string fileBase, string filePath)
	{
		// Remembers each texture's original parent; Dictionary.Add throws if the same texture
		// appears twice in the array.
		Dictionary<UITexture, Transform> ParentTransform = new Dictionary<UITexture, Transform>(backgrounds.Length);

		for (int i = 0; i < backgrounds.Length; i++)
		{
			ParentTransform.Add(backgrounds[i], backgrounds[i].cachedTransform.parent);
			// While loading, each texture sits under the area's parent; the load callback restores
			// the saved parents after the cutout is applied.
			backgrounds[i].cachedTransform.parent = area.cachedTransform.parent;
		}

		var assetName = filePath;

		GWTextureManager.Entry kingdomBackgroundEntry;
		GWTextureAtlas.Entry atlasEntry;
		GWTextureManager.Inst.LoadTexture(assetName, null, null, false, false, default(Rect),
			() =>
			{
				// If the texture or atlas entry cannot be found, the callback returns early and
				// the textures stay under the area's parent.
				if (GWTextureManager.Inst.GetTextureAndAtlasEntries(assetName, fileBase, out kingdomBackgroundEntry, out atlasEntry) == false)
					return;

				HelperFunctions.SetTextureCutout(backgrounds, area, assetName, fileBase, false);

				foreach (var keyValue in ParentTransform)
				{
					var tex = keyValue.Key;
					tex.cachedTransform.parent = keyValue.Value;
				}
			});
	}

}
