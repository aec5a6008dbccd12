using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TraitstoneRegionsListEntry : GWButtonDraggable 
{
	public UITexture KingdomIcon;
	public UILabel KingdomName;
	public UISprite ArrowIcon;

	private int KingdomId = 0;
	private bool KingdomAccessBlocked = false;

	/**
	 * Functions
	 */

	public void SetData( KingdomData kingdomData )
	{
		string fileBase = kingdomData.FileBase;
		KingdomIcon.SetTextureName(HelperFunctions.GetShieldTextureFilePath( false, kingdomData.MapIndex ), fileBase, false, true, default(Rect), () =>
		{
			KingdomIcon.FitInWidget(HelperFunctions.GetShieldTextureFilePath( false, kingdomData.MapIndex ), fileBase);
		});
		KingdomName.text = LocalizationMgr.GetText(kingdomData.Name);
		KingdomId = kingdomData.Id;

		// if on puzzle screen, disable navigation
		PuzzleIntroMenu puzzleMenu = GWMenuSuperSystem.Inst.PrimaryMenuSystem.FindMenuByType<PuzzleIntroMenu>();
		// Navigation is blocked while the puzzle intro screen is open anywhere in the menu stack.
		KingdomAccessBlocked = puzzleMenu != null;

		ArrowIcon.gameObject.SetActive( !KingdomAccessBlocked );

	}

	public void GoToRegion()
	{
		if ( KingdomAccessBlocked )
		{
			// don't let player leave puzzle until they're done
			return;
		}

		GWGameState.Inst.StartCoroutine( GoToRegionAsync() );
	}

	IEnumerator GoToRegionAsync()
	{
		// first disable any tutorials that would display when entering the world map
		WorldMap worldMap = (WorldMap)GWMenuSuperSystem.Inst.PrimaryMenuSystem.FindMenuByType( typeof(WorldMap) );
		if ( worldMap != null )
		{
			worldMap.DisableNextEnterTutorials = true;
		}

		// then goto the worldmap
		yield return GWGameState.Inst.StartCoroutine( GWMenuSuperSystem.Inst.ReturnToWorldMap() );
		
		// set to the kingdom found
		if ( worldMap != null )
		{
			worldMap.OnKingdomSelected(KingdomId);
		}
	}
}
