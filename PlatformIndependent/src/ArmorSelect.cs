/*
 * Lets a controller cycle the player's body skin through the skins they own. Each pick is written
 * straight into GWGameState.Inst.UserData.Skin_Body, and the help label switches between a bonus
 * notice and the plain costume text. OnEnable must run first, because it fills the owned list and
 * the current index that the D-pad handlers step through.
 */
using System;
using UnityEngine;

public class ArmorSelect : GWButton {
	
	public UILabel BonusLabel;
	
	private int[] OwnedArmourSets;
	private int CurrentArmourIndex;
	
	protected void OnEnable() {
		this.UpdateArmorBonusHelpText( GWGameState.Inst.UserData.Skin_Body );
		this.OwnedArmourSets = GWGameState.Inst.UserData.SkinsOwned;
		// Array.IndexOf gives -1 when the worn skin is not in the owned list, and stepping right
		// from there lands on index 0.
		this.CurrentArmourIndex = Array.IndexOf( this.OwnedArmourSets, GWGameState.Inst.UserData.Skin_Body );
	}

	public override bool OnControllerEvent(ControllerEvent controllerEvent) {
		if( controllerEvent.IsPressedEvent ) {
			if(controllerEvent.Button == GameController.Buttons.DPadLeft) {
				this.SelectPreviousArmour();
			}
			else if(controllerEvent.Button == GameController.Buttons.DPadRight) {
				this.SelectNextArmour();
			}
		}
		return base.OnControllerEvent(controllerEvent);
	}
	
	public void SelectPreviousArmour() {
		// Length is added before subtracting so the left operand never goes negative and % wraps
		// around. With 4 owned skins at index 0: (4 + 0 - 1) % 4 = 3, the last skin.
		UpdateArmourSelection( ( this.OwnedArmourSets.Length + this.CurrentArmourIndex - 1 ) % this.OwnedArmourSets.Length );
	}
	
	public void SelectNextArmour() {
		UpdateArmourSelection( ( this.CurrentArmourIndex + 1 ) % this.OwnedArmourSets.Length );
	}
	
	private void UpdateArmourSelection(int newArmourIndex) {
		// Stepping with a single owned skin lands on the same index, so nothing is written or
		// relabelled.
		if( newArmourIndex != this.CurrentArmourIndex ) {
			GWGameState.Inst.UserData.Skin_Body = this.OwnedArmourSets[newArmourIndex];
			this.UpdateArmorBonusHelpText( this.OwnedArmourSets[newArmourIndex] );
			this.CurrentArmourIndex = newArmourIndex;
		}
	}
	
	private void UpdateArmorBonusHelpText( int skinId ) {
		var avatarSkin = GWGameState.Inst.WorldData.GetAvatarSkin( skinId );
		if( avatarSkin.Bonus_Gold > 0 || avatarSkin.Bonus_Souls > 0 || avatarSkin.Bonus_XP > 0 ) {
			this.BonusLabel.TextId( "[ARMOR_WILL_GIVE_BONUS]" );
		}
		else {
			this.BonusLabel.TextId( "[COSTUME_HELP]" );
		}
	}
		
}
