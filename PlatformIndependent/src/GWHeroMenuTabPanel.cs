/*
 * Tab panel of the hero menu. Its index is its TabType enum value. It re-runs RefreshData whenever
 * the game state raises OnUserDataChanged.
 */
using UnityEngine;

public class GWHeroMenuTabPanel : GWTabPanel
{
	public HeroMenu.HeroTabs TabType;

	protected HeroMenu ParentHeroMenu;

	#region properties

	protected override int TabIndex
	{
		get
		{
			return (int)TabType;
		}
	}

	#endregion

	public override void Init(GWMenuElement parent)
	{
		base.Init(parent);

		// Null when the parent is not a HeroMenu.
		ParentHeroMenu = parent as HeroMenu;
	}

	protected virtual void RefreshData()
	{

	}

	#region callbacks
	protected virtual void Start()
	{
		GWGameState.Inst.OnUserDataChanged += RefreshData;
	}

	protected virtual void OnDestroy()
	{
		if (GWGameState.Inst != null)
		{
			GWGameState.Inst.OnUserDataChanged -= RefreshData;
		}
	}
	#endregion
}
