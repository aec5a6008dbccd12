/*
 * A draggable button that shows one collected item. InitData fills the icon, the quantity (with an
 * optional "x" in front) and the name from a CollectionEntryData, and wires the click action.
 * ObjectHasNewParent and ObjectParentRestored are a pair that switch the surrounding scroll view
 * and sizer off, then back on.
 */
using UnityEngine;

public class CollectionMenuEntry : GWButtonDraggable {
	public UITexture IconTexture;
	public UISprite IconSprite;
	public UILabel QuantityLabel;
	public UILabel NameLabel;
	

	public class CollectionEntryData {
		public int Quantity;
		public string Name;
		public bool PrependXToQuantity;
		public RewardType CollectionType;
		public int Id;
		
		/// <summary>
		/// Id defaults to -1 when the caller gives none; it is passed unchanged to the icon lookup
		/// and to the click handlers.
		/// </summary>
		public CollectionEntryData(RewardType collectionType, int quantity, string name, bool prependX, int id = -1) {
			CollectionType = collectionType;
			Quantity = quantity;
			Name = name;
			PrependXToQuantity = prependX;
			Id = id;
		}
	}
	
	public void InitData(CollectionEntryData entryData) {
		IconTextureHelper.SetTextureFromType (entryData.CollectionType, entryData.Id, IconTexture);
		string quantityStr = (entryData.PrependXToQuantity ? "x" : string.Empty) + HelperFunctions.LocalizeInt (entryData.Quantity);
		QuantityLabel.TextId (quantityStr);

		NameLabel.TextId(entryData.Name, string.Empty);

		// Runes open the traitstone regions menu. EventDelegate.Add appends this callback to
		// OnClick, while the other branch uses Set, which replaces whatever callbacks OnClick
		// already holds.
		if (entryData.CollectionType == RewardType.Rune) {
			EventDelegate.Add (OnClick, new EventDelegate.Callback( () => {
				GWMenuSuperSystem.Inst.LaunchTraitstoneRegionsMenu(entryData.Id);
			}));
		}
		else {
			
			// set deligate
			EventDelegate.Set (OnClick, new EventDelegate.Callback( () => { 
				GWMenuSuperSystem.Inst.ToggleRewardHelpPopup (entryData.CollectionType, entryData.Id, gameObject, RewardHelpPopup.PopupOrientation.Vertical);
				
			}));		
		}
	}
	
	[SerializeField]
	public GWSizer ParentSizer;
	
	/// <summary>
	/// Each component is switched only if it is assigned.
	/// </summary>
	public void ObjectHasNewParent() {
		if (ParentDragScrollView) {
			ParentDragScrollView.enabled = false;
		}
		if (ParentSizer) {
			ParentSizer.enabled = false;
		}
	}

	public void ObjectParentRestored() {
		if (ParentDragScrollView) {
			ParentDragScrollView.enabled = true;
		}
		if (ParentSizer) {
			ParentSizer.enabled = true;
		}
	}
}
