/*
 * Drives one slot in a team list, which can hold a whole team, a single troop, a weapon, a
 * suggest-a-troop placeholder or nothing. An Init overload must run first: it stores the owning
 * TeamList, which the setup steps and LayoutData read, sets TeamData or TroopData/WeaponData, and
 * then calls the matching Setup method. Troop and weapon portraits load asynchronously in a
 * coroutine on the global game state. The requested path is kept in fields so the load callback
 * can find the atlas entry and crop the image's UV rectangle. Clicks are forwarded as a controller
 * South button event.
 */
using System.Collections;
using UnityEngine;

public class TeamListItem : GWButtonDraggable
{
	public UITexture Image; 
	public UITexture Banner; 
	public UILabel Name; 
	public UISprite Blocker;
	protected TeamList TeamList;
	/// <summary>
	/// Path and file base of the latest portrait request; OnTextureLoaded reads whichever values
	/// were stored last when it runs.
	/// </summary>
	private string PortraitFilePath = string.Empty;
	private string PortraitFileBase = string.Empty;
	private bool _Visible = true;
	private bool _Blocked = false;

	public bool IsTeam
	{
		get
		{
			return TeamData != null;
		}
	}
	
	public bool IsTroop
	{
		get
		{
			return TroopData != null;
		}
	}
	
	public bool IsWeapon
	{
		get
		{
			return WeaponData != null;
		}
	}

	/// <summary>
	/// Set to true only by SetupSuggestTroop; every Init overload resets it to false.
	/// </summary>
	public bool IsSuggestTroop
	{
		get;
		set;
	} = false;

	/// <summary>
	/// The getter reads only Background, so Background must exist; the setter pushes the value to
	/// each optional widget that is present and skips null ones.
	/// </summary>
	public float Alpha
	{
		get
		{			
			return Background.alpha;
		}
		set
		{
			Background.alpha = (value);
			
			if (Image != null) 
			{ 
				Image.alpha = (value);
			}
			
			if (Icon != null) 
			{ 
				Icon.alpha = (value);
			}
			
			if (Banner != null) 
			{ 
				Banner.alpha = (value);
			}

			if (Name != null) 
			{
				Name.alpha = (value);
			}
			
			if (Blocker != null) 
			{ 
				Blocker.alpha = (value);
			}
		
			if (ButtonHighlight != null)
			{
				ButtonHighlight.Alpha = (value);
			}
		}
	}
	/// <summary>
	/// A troop Init with a null id, or an id below Weapon_ID_Min, leaves all three null and so
	/// yields an empty slot.
	/// </summary>
	public bool IsEmpty
	{
		get
		{
			return (TeamData == null && TroopData == null && WeaponData == null);
		}
	}
	public Team TeamData
	{
		get;
		protected set;
	}
	public int TeamIndex
	{
		get;
		protected set;
	}

	public GWTroopData TroopData
	{
		get;
		protected set;
	}

	public Weapon WeaponData
	{
		get;
		protected set;
	}

	TeamListLayoutData LayoutData
	{
		get
		{
			return TeamList.LayoutData;
		}
	}

	public bool ReadOnly
	{
		get;
		protected set;
	}

	/// <summary>
	/// Toggles only the Background game object; whatever is parented under it follows, and the flag
	/// is stored either way.
	/// </summary>
	public bool Visible
	{
		get
		{
			return _Visible;
		}
		set
		{
			_Visible = value;

			Background.gameObject.SetActive(_Visible);
		}
	}

	/// <summary>
	/// The flag is stored even when there is no Blocker widget to show it.
	/// </summary>
	public bool Blocked
	{
		get
		{
			return _Blocked;
		}
		set
		{
			_Blocked = value;

			if (Blocker != null)
			{
				Blocker.gameObject.SetActive(_Blocked);
			}
		}
	}

	/// <summary>
	/// In Arena battle mode the banner stays hidden even when hide is false.
	/// </summary>
	public void HideTitleAndBanner( bool hide )
	{
		if ( Banner != null )
		{
			Banner.gameObject.SetActive( !hide && GWGameState.Inst.BattleMode != GWGameState.BattleModes.Arena);
		}

		if ( Name != null )
		{
			Name.gameObject.SetActive( !hide );
		}
	}

	bool IsTroopId( int id )
	{
		return id >= GWTroopData.BASE_TROOP_ID;
	}

	public virtual void Init( TeamList teamList, Team team, int teamIndex )
	{
		TeamList = teamList;
		TeamIndex = teamIndex;
		TeamData = team;

		SetupTeam();

		Blocked = false;
		Disabled = false;
		IsSuggestTroop = false;
	}

	/// <summary>
	/// Classifies the id by range. Null becomes 0. Ids at or above BASE_TROOP_ID load a troop. Ids
	/// from Weapon_ID_Min up to, but not including, BASE_TROOP_ID load a weapon. Anything else
	/// leaves both null. The slot starts Disabled and each Setup method re-enables it, so an empty
	/// slot stays disabled unless the suggest placeholder enables it.
	/// </summary>
	public virtual void Init( TeamList teamList, int? troopId, int depth = -1, bool showSuggestedTroop = false, int teamIndex = 0)
	{
		TeamList = teamList;
		TeamIndex = teamIndex;
		int id = troopId ?? 0;
		TroopData = ( id >= GWTroopData.BASE_TROOP_ID ) ? GWGameState.Inst.WorldData.GetTroop(id) : null;
		WeaponData = (id >= GWDataConstants.Weapon_ID_Min && id < GWTroopData.BASE_TROOP_ID) ? GWGameState.Inst.WorldData.GetWeapon(id) : null;
		IsSuggestTroop = false;
	    
		SetupComponents(TroopData != null || WeaponData != null);

		Blocked = false;
		Disabled = true;

		if ( TroopData != null )
		{
			SetupTroop();
		}
		if ( WeaponData != null)
		{
			SetupWeapon();
		}

		if (showSuggestedTroop && TroopData == null && WeaponData == null)
		{
			SetupSuggestTroop();
		}

		// Adds the offset to every child widget, including inactive ones. The offset is
		// cumulative, so a widget at depth 3 with depth 10 becomes 13, and a second Init with the
		// same depth would add 10 again.
		if ( depth != -1 )
		{
			UIWidget[] uiwidgets = GetComponentsInChildren<UIWidget>(true);
			foreach ( var widget in uiwidgets )
			{
				widget.depth += depth;
			}
		}
	}

	/// <summary>
	/// Troop slot form for a copy made outside the list's slots: the image starts at
	/// initialImageAlpha percent, and resetTransform puts the item at its parent's origin,
	/// unrotated and unscaled; without it the item stays where the caller placed it.
	/// </summary>
	public void Init( TeamList teamList, int? troopId, float initialImageAlpha, bool resetTransform, int teamIndex )
	{
		Init(teamList, troopId, -1, false, teamIndex);
		// For example, 50 becomes an alpha of 0.5.
		Image.alpha = initialImageAlpha / 100f;
		if ( resetTransform )
		{
			transform.localPosition = Vector3.zero;
			transform.localRotation = Quaternion.identity;
			transform.localScale = Vector3.one;
		}
	}

	/// <summary>
	/// Unlike the Alpha setter, this does not check for null, so Image, Icon and Name must all be
	/// assigned.
	/// </summary>
	private void SetupComponents( bool notEmpty )
	{
		Image.gameObject.SetActive( notEmpty );
		Icon.gameObject.SetActive( notEmpty );
		Name.gameObject.SetActive( notEmpty );
	}

	private void SetupTeam()
	{
		// An unnamed team shows a numbered title that counts from one, so TeamIndex 2 displays
		// team 3. An index of -1 skips this and passes the empty name through as-is.
		if ( TeamIndex != -1 && string.IsNullOrEmpty(TeamData.Name) )
		{
			Name.TextId( "[TEAM_N]", TeamIndex + 1 );
		}
		else
		{
			Name.TextId( TeamData.Name );
		}
		// Hides the label when the localized text comes out empty.
		Name.gameObject.SetActive( !string.IsNullOrEmpty( Name.text ) );

		if ( Icon != null )
		{
			Icon.gameObject.SetActive(false);
		}

		// banner
		KingdomData kingdom = GWGameState.Inst.WorldData.GetKingdom(TeamData.Banner);
		if ( kingdom == null )
		{
			// Falls back to the kingdom with id 3000 when the team's banner id matches no kingdom,
			// so kingdom is assumed non-null below.
			kingdom = GWGameState.Inst.WorldData.GetKingdom(3000);
		}

		// load kingdom background texture
		string textureFilePath = HelperFunctions.GetBackgroundTextureFilePath(kingdom.FileBase);
		HelperFunctions.SetTextureAndCalculateUVs(Image, textureFilePath, kingdom.FileBase);

		// The kingdom's FileBase selects both the background texture above and the banner entry in
		// the quality-specific banner sheet.
		Banner.SetTextureName(string.Format("Graphics/{0}/Banners/Banners.png", GWAssetManager.ASSETS_QUALITY), kingdom.FileBase );
		Disabled = false;
	}

	protected virtual void SetupTroop()
	{
		Name.TextId( TroopData.Name );
		// The lowercase name is the Unity object name, so the game object is renamed to the
		// displayed troop name.
		name = Name.GetText();

		// The mana colour string doubles as the icon's sprite name.
		Icon.spriteName = (TroopData.ManaColors.GetColorsString(false));
		Icon.enabled = true;

		Name.enabled = true;

		if ( Banner != null )
		{
			Banner.gameObject.SetActive(false);
		}

		Vector2 portraitOffset = new Vector2( TroopData.PortraitOffsetX, TroopData.PortraitOffsetY );
		string textureFilePath = HelperFunctions.GetTroopCardTextureFilePath(TroopData.FileBase);
		SetPortrait( textureFilePath, TroopData.FileBase, portraitOffset );
			
		Disabled = false;
	}

	protected virtual void SetupWeapon()
	{
		Spell weaponSpell = GWGameState.Inst.WorldData.GetSpell( WeaponData.SpellId );

		// Outside arena mode, when the list has user data, the label shows the weapon's tempered
		// name for that user; otherwise it shows the weapon spell's name.
		if(WeaponData != null && TeamList.UserData != null && TeamList.UserData != null && !GWGameState.Inst.IsArenaMode())
		{
			Name.TextId(WeaponData.GetTemperedName(TeamList.UserData));
		}
		else
		{
			Name.TextId(weaponSpell.Name);
		}

		name = Name.GetText();

		Icon.spriteName = (WeaponData.ManaColors.GetColorsString(false));
		Icon.enabled = true;

		Name.enabled = true;

		if ( Banner != null )
		{
			Banner.gameObject.SetActive(false);
		}

		// Weapon card art is keyed by spell id, and the same id as a string serves as the file
		// base for the atlas lookup.
		string textureFilePath = string.Format("Graphics/{0}/Spells/Cards/{1}.png", GWAssetManager.ASSETS_QUALITY, WeaponData.SpellId);
		SetPortrait( textureFilePath, WeaponData.SpellId.ToString(), Vector2.zero );
			
		Disabled = false;
	}

	private void SetupSuggestTroop()
	{
		IsSuggestTroop = true;
		Name.TextId( "[SUGGEST_TROOP]" );
		name = Name.GetText();

		Icon.spriteName = ("SuggestATroop");
		Icon.gameObject.SetActive(true);

		Name.gameObject.SetActive(true);
		Image.gameObject.SetActive(false);

		// The placeholder is always shown, but its icon, label and interaction depend on whether
		// the list allows suggesting a troop.
		Icon.enabled = TeamList.SuggestATroopAllowed;
		Name.enabled = TeamList.SuggestATroopAllowed;
		Disabled = !TeamList.SuggestATroopAllowed;
	}

	/// <summary>
	/// The coroutine runs on the game state object rather than this component, so in Unity it keeps
	/// running if this item is deactivated.
	/// </summary>
	Coroutine SetPortrait( string fullName, string fileBase, Vector2 portraitOffset )
	{
		return GWGameState.Inst.StartCoroutine(GetLoadedTexture(fullName, fileBase, portraitOffset));
	}

	IEnumerator GetLoadedTexture( string fullName, string fileBase, Vector2 portraitOffset )
	{
		// store path used to load texture so we can compare it when texture load is complete
		PortraitFilePath = fullName;
		PortraitFileBase = fileBase;
		
		// load the portrait
		yield return Image.SetTextureName( fullName, false, false, default(Rect), OnTextureLoaded);
	}

	/// <summary>
	/// Does nothing when no atlas entry is found. The width is the atlas entry's share of the
	/// texture, and the height is chosen to match the widget's aspect ratio. For a 1024x1024
	/// texture, a 512-wide entry and a 200x100 widget, the width is 0.5, the height is (512/2)/1024
	/// = 0.25 and y = 1 - 0.5 = 0.5.
	/// </summary>
	void OnTextureLoaded()
	{
		GWTextureManager.Entry textureEntry;
		GWTextureAtlas.Entry atlasEntry;

		// get locked in texture name
		GWTextureManager.Inst.GetTextureAndAtlasEntries(PortraitFilePath, PortraitFileBase, out textureEntry, out atlasEntry);
		if (atlasEntry != null)
		{	
			if (IsWeapon)
			{ 
				// if were a weapon then just adjust to it's custom coordinates
				Rect uvRect = new Rect();

				// convert uv's to 0 to 1
				float tWidth = Image.mainTexture.width;
				float tHeight = Image.mainTexture.height;
				float atlasWidth = atlasEntry.Width;
				float textureAspectRatio = (float)Image.width / (float)Image.height;
				uvRect.x = 0.0f;
				uvRect.width = atlasWidth / tWidth;
				uvRect.height = (atlasWidth / textureAspectRatio) / tHeight;
				uvRect.y = (1.0f - (uvRect.height * 2));
				Image.uvRect = uvRect;
			}
			else
			{ 
				Rect uvRect = new Rect();

				// convert pixel coordinates to UV's
				float tWidth = Image.mainTexture.width;
				float tHeight = Image.mainTexture.height;
				float atlasWidth = atlasEntry.Width;
				float textureAspectRatio = (float)Image.width / (float)Image.height;
				uvRect.x = 0.0f;
				uvRect.width = atlasWidth / tWidth;
				uvRect.height = (atlasWidth / textureAspectRatio) / tHeight;
				// Troops also shift y down by their portrait Y offset, scaled by the atlas scale
				// (or 1 without an atlas) and divided by the texture height. For example, an
				// offset of 20 on a 1024-high texture lowers y by about 0.0195.
				uvRect.y = (1.0f - (uvRect.height * 2)) - ((TroopData.PortraitOffsetY * (textureEntry.Atlas != null ? textureEntry.Atlas.Scale : 1)) / (float)tHeight);
				Image.uvRect = uvRect;
			}
		}
	}

	/// <summary>
	/// Reruns the whole team setup, including the name, so TeamData must be set.
	/// </summary>
	public void UpdateBanner()
	{
		SetupTeam();
	}

	/// <summary>
	/// Mouse clicks in controller scheme and right- or middle-button presses are ignored; every
	/// other click acts like pressing the South button.
	/// </summary>
	protected void OnClick()
	{
		// Ignore OnClick messages that are the result of trackpad & mouse clicking in UI Controls mode.
		if (UICamera.currentScheme == UICamera.ControlScheme.Controller || UICamera.currentTouchID == -2 || UICamera.currentTouchID == -3) // -2 is rightMouseButton, -3 is middleMouseButton
		{
			return;
		}
		OnControllerEvent(new ControllerEvent(GameController.Buttons.South));
	}
}
