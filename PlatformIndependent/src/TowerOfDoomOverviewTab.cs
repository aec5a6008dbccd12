using System;
using UnityEngine;

//
// This class is the tab manager for the tab menu used in TowerOfDoom.
//
public class TowerOfDoomOverviewTab : LiveEventsOverviewTab
{	
	// Prefabs
	public UILabel CurrentPointsLabel = null;
	public UITexture TroopImage;
	
	// Scene variables
	public UITexture[] ButtonBackgrounds = null;
	public SetKingdomBackdrop KingdomBackdropSetter;
	public UILabel TowerName;
	public UILabel TowerDesc;
	public UITexture DoomedWeaponImage;
	public UILabel DoomedWeaponText;
	
	
	/// <summary>
	/// Initialises the info.
	/// </summary>
	protected override void InitInfo()
	{			
		// Without event data there is nothing to show, so the base initialisation is skipped as
		// well.
		if(liveEventsData == null)
		   return;
		
		base.InitInfo();

		// Retrieve kingdom
		KingdomData kingdom = KingdomDataMgr.Inst.GetKingdomData(liveEventsData.Kingdom);
		// Falls back to the first kingdom's file base when the event's kingdom is not found, so
		// the backgrounds still get a valid prefix.
		string kingdomPrefix = "K01";
		if(kingdom != null)
		   kingdomPrefix = kingdom.FileBase;
		
		// Set kingdom background and boss image
		SetBackgrounds(ButtonBackgrounds, BackgroundArea, kingdomPrefix);
		// Stores the event kingdom as the user's current kingdom as a side effect of showing this
		// tab.
		GWGameState.Inst.UserData.CurrentKingdomId = liveEventsData.Kingdom;
		
		// Work out the colour and get associated troop data for the `soldier` part
		GWTroopData soldierData = GWTroopDataMgr.Inst.GetTroopData(6667 + liveEventsData.Color);
		if(soldierData != null)
		{
			// Set Troop name and description
			this.TowerName.TextId(soldierData.GetTroopName());
			// The gem name key is built from the GemColor enum name in upper case, so renaming an
			// enum value changes the key looked up.
			this.TowerDesc.TextId("[TOWEROFDOOM_DESC]", LocalizationMgr.GetText("[GEM_" + ((GemColor)liveEventsData.Color).ToString().ToUpper() + "]"), soldierData.GetTroopLocalizedName());
			
			// Set image
			TroopImage.SetTextureName(HelperFunctions.GetTroopTextureFilePath(soldierData.FileBase),
			                          false,
			                          true,
			                          default(Rect),
			                          () => { TroopImage.FitInWidget(HelperFunctions.GetTroopTextureFilePath(soldierData.FileBase), soldierData.FileBase, GWTextureManager_UITextureExtensions.HorizontalAnchor.Center, GWTextureManager_UITextureExtensions.VerticalAnchor.Bottom); });
		}
		else
			this.TowerName.TextId("[TOWEROFDOOM]");
		
		// Set Weapon image and description
		Weapon doomedWeapon = GWGameState.Inst.WorldData.GetWeapon(this.liveEventsData.EventWeaponId);
		// The weapon's spell id doubles as the texture file base for its spell card image.
		string weaponFileBase = doomedWeapon.SpellId.ToString();
		DoomedWeaponImage.SetTextureName(HelperFunctions.GetSpellCardTextureFilePath(weaponFileBase),
		                                 weaponFileBase,
		                                 false,
		                                 false,
		                                 default(Rect),
		                                 () => { DoomedWeaponImage.FitInWidget(HelperFunctions.GetSpellCardTextureFilePath(weaponFileBase), weaponFileBase); });
		
		// Grey-out descriptions
		HelperFunctions.DoActionAtEndOfFrame(()=>
		{
			// Deferred to the end of the frame so the colour wraps the text already set on this
			// label, rather than being overwritten by a later assignment in the same frame.
			DoomedWeaponText.text = HelperFunctions.ColourString(new Color32(150, 150, 150, 255), DoomedWeaponText.text);
		});
	}
	
	
	/// <summary>
	/// Sets the text and progress bar for the stage progress.
	/// </summary>
	protected override void SetProgressData()
	{
		if(liveEventsData == null)
			   return;
		
		// Floorplan Progress
		int battleIndex = liveEventsData.CurrentBattleIndex;
		// Floors are shown from one while the battle index is zero based, so index 0 reads as
		// floor 1.
		string floor = LocalizationMgr.GetText("[FLOOR_N]", battleIndex + 1);
		DelveRoomData[] floors = liveEventsData.DelveDataProgress.Rooms;
		int roomsCleared = 0;
		
		// Counts only rooms marked Complete; rooms in any other state are not counted as cleared.
		for(int i = 0; i < floors.Length; i++)
			if(floors[i].Status == DelveRoomData.RoomStatus.Complete)
				roomsCleared++;
		
		// Clamped to the final floor so the counter and bar never go past full, for example index
		// 12 with a final floor of 10 shows "10 / 10" and a full bar.
		int clampedBattleIndex = Mathf.Min(liveEventsData.CurrentBattleIndex, GWGameState.Inst.Features.TowerOfDoomUltimateDoomFloor);
		StageName.TextId(floor + " - " + roomsCleared + "/" + floors.Length + ' ' + LocalizationMgr.GetText("[ROOMS]"));
		StageProgress.text = clampedBattleIndex + " / " + GWGameState.Inst.Features.TowerOfDoomUltimateDoomFloor;
		StageBar.value = (float)clampedBattleIndex / (float)GWGameState.Inst.Features.TowerOfDoomUltimateDoomFloor;
		
		// Points
		int points = liveEventsData.GetProgress(LiveEventsData.ScoreType.IndividualScore);
		int victories = liveEventsData.GetProgress(LiveEventsData.ScoreType.IndividualBattlesWon);
		
		// Picks the singular key only for exactly one; zero and larger counts use the plural form.
		this.CurrentPointsLabel.TextId((points == 1) ? "[N_DOOM_DEFEATED]" : "[N_DOOMS_DEFEATED]",
		                               HelperFunctions.LocalizeInt(points));
		
		// Victories are shown in the damage label, which is why SetDamageDone does nothing on this
		// tab.
		this.DamageDone.TextId((victories == 1) ? "[VICTORY]" : "[N_VICTORIES]", HelperFunctions.LocalizeInt(victories));
	}
	
	/// <summary>
	/// Can be overriden if the specific tab doesn't have a damage done element.
	/// </summary>
	protected override void SetDamageDone()
	{
		// Not needed
	}
	
	/// <summary>
	/// Sets the battles remaining text.
	/// </summary>
	protected override void SetBattlesRemaining()
	{
		this.BattlesRemaining.TextId((liveEventsData.Energy == 1) ? "[BATTLE_REMAINING]" : "[N_BATTLES_REMAINING]", liveEventsData.Energy);
	}
	
	/// <summary>
	/// Starts the energy label update coroutine.
	/// </summary>
	protected override void StartEnergyLabelUpdateCoroutine()
	{
		// Only runs once the tab is active, initialised and has event data; otherwise the
		// coroutine could not run or would have nothing to count down.
		if (this.gameObject.activeInHierarchy && this.liveEventsData != null && isInited)
		{
			// EndDate is held in seconds and multiplied by 1000 before conversion.
			DateTime endDate = TimeUtil.EpochToDateTime(this.liveEventsData.EndDate * 1000, true);
			// Stops any running countdown first so two coroutines never write to the same label.
			StopEnergyLabelUpdateCoroutine();
			this.UpdateEnergyLabelCoroutine = this.StartCoroutine(HelperFunctions.LiveEventsEnergyInLabel(this.NextEnergyTime, endDate, liveEventsData.EnergyPerDay, "[MORE_BATTLES_TIMER]"));
		}
	}
	
	/// <summary>
	/// Handles controller events.
	/// </summary>
	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		// The West button opens the weapon preview and consumes the event, so the base class never
		// sees it.
		if (controllerEvent.Button == GameController.Buttons.West)
		{
			// Preview doomed weapon
			this.OpenDoomedWeaponInfo();
			return true;
		}
		
		return base.OnControllerEvent(controllerEvent);
	}
	
	/// <summary>
	/// Opens the doomed weapon info.
	/// </summary>
	public void OpenDoomedWeaponInfo()
	{
		Weapon weaponToPreview = GWGameState.Inst.WorldData.GetWeapon(this.liveEventsData.EventWeaponId);
		// Does nothing when the event weapon cannot be found.
		if (weaponToPreview != null)
			GWMenuSuperSystem.Inst.LaunchTroopInfoMenu(weaponToPreview.Id, TroopInfoMenu.ButtonFlags.Inspecting, -1, false, TroopInfoMenu.CardStates.Spell);
	}
}
