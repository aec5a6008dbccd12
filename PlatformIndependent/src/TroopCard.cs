/*
 * A clickable card widget that shows a troop, hero, guild member, weapon or spell. Each public
 * Init overload wraps its input in a TroopShim and funnels into the shim overload, which syncs the
 * weapon override, copies stats and ends in the virtual InitCard hook; subclasses are expected to
 * call InitCommon from there. InitCommon picks a hero, guild-user or plain troop path, fills the
 * stat labels and rarity borders, and starts coroutines on GWMaster.Inst that load the troop, hero
 * backdrop or spell art. Those loaders share SetImageTextureCoroutine and TroopImageDirty.
 * WidgetDepths records authored widget depths so SetUIDepth can restack the card, and RefreshData
 * re-runs Init whenever the user profile changes.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using UnityEngine;


public class TroopCard : GWButton 
{
	/// <summary>
	/// Border sprites tinted with the rarity color by SetCardBorders; each one is null-checked, so
	/// any may be left unassigned.
	/// </summary>
	public UISprite CardTop;
	public UISprite CardBottom;
	public UISprite[] CardDividers;
	/// <summary>
	/// UpdateHighlight points the inherited ButtonHighlight at one of these two, depending on which
	/// face of a large card is showing.
	/// </summary>
	public ButtonHighlight TroopHighlight;
	public ButtonHighlight SpellHighlight;
	
	public UITexture TroopImage;
	public UITexture SpellImage;
	public GameObject AvatarPrefab;
	
	[System.Serializable]
	public class TraitUI {
		public UISprite Banner;
		public UITexture Icon;
	}
	public TraitUI[] Traits;
	
	[System.Serializable]
	public class TraitItem {
		
		public static Color UnownedTraitColor =  new Color(0.4f,0.4f,0.4f);
		private static Color UnownedTraitDescriptionColor =  new Color(0.3f,0.3f,0.3f);
		
		public UITexture Icon;
		public UISprite ProgressIcon;
		public UILabel Title;
		public UILabel Description;
		
		/// <summary>
		/// The coroutine runs on GWGameState.Inst rather than on the card, so its lifetime follows
		/// that object. Callers can yield on the returned Coroutine to wait until the icon has
		/// loaded.
		/// </summary>
		public Coroutine Init(string trait, bool hasTrait, int index) {
			return GWGameState.Inst.StartCoroutine( InitCoroutine( trait, hasTrait, index ) );
		}
		
		public IEnumerator InitCoroutine(string trait, bool hasTrait, int index) {
			var traitImageName = GWGameState.Inst.WorldData.GetTraitImageFromCode( trait );
			ProgressIcon.spriteName = hasTrait ? "traitunlockedicon" :  "traitpadlock";
			// Localization keys come from the uppercased trait code: a code "fly" gives
			// "[TRAIT_FLY]" and "[TRAIT_FLY_DESC]".
			Title.TextId( string.Format( "[TRAIT_{0}]", trait.ToUpper() ) );
			Description.TextId( string.Format( "[TRAIT_{0}_DESC]", trait.ToUpper() ) );
			
			// Owned traits take a rarity color offset by 3 from their slot, so index 0 uses
			// RarityToColor(3) and index 2 uses RarityToColor(5). Unowned traits are gray, and
			// their padlock stays white instead of taking that gray.
			Color traitColor = hasTrait ? HelperFunctions.RarityToColor(3 + index) : UnownedTraitColor;
			Title.color = traitColor;
			ProgressIcon.color = hasTrait ? traitColor : Color.white;
			Icon.color = traitColor;
			if (!hasTrait) {
				Description.color = UnownedTraitDescriptionColor;
			}
			else {
				Description.color = Color.black;
			}
		
			// Every trait icon comes from one shared atlas file per asset quality, so the sprite
			// is chosen by name inside it.
			string fileName = string.Format("Graphics/{0}/Traits.png", GWAssetManager.ASSETS_QUALITY);
			// Waiting for the load here means the atlas lookup below sees the loaded texture
			// entry.
			yield return Icon.SetTextureName( fileName, traitImageName, overrideAssetQuality: true );
			
			GWTextureManager.Entry textureEntry = GWTextureManager.Inst.FindEntry(fileName);
			GWTextureAtlas atlas = (textureEntry != null) ? textureEntry.Atlas : null;
			
			// The icon is hidden with alpha 0 only when the atlas loaded but has no sprite for
			// this trait. If no atlas was found, the earlier color stays.
			if ( atlas != null ) {
				GWTextureAtlas.Entry atlasEntry = atlas.FindEntry(traitImageName);
				if ( atlasEntry == null ) {
					Icon.color = new Color(.75f,.75f,.75f,0f);
				}
			}
		}
	}
	
	[System.Serializable]
	public class Flippable {
		public GameObject Target;
		public FlipTypes FlipType;
		
		public enum FlipTypes {
			Position,
			Direction,
			Both
		}
	}
	
	
	public const string ASCENSION_PIP_NAME = "hr_decoration_bottom";
	public const string BASE_ASCENSION_PIP_NAME = "rarity_spikey";
	public static Color INACTIVE_ASCENSION_PIP_COLOR = (Color)new Color32(175, 175, 175, 255);			// Color asigned to the unreached ascensions stars on the asception panel
	public static Color StatColorNormal = (Color)new Color32(255, 255, 255, 255);
	public static Color StatColorGreen = (Color)new Color32(0, 221, 37, 255);
	public static Color StatColorRed = (Color)new Color32(255, 180, 0, 255);

	public UILabel HeroSpellPowerValue;
	public UISprite HeroSpellPowerIcon;
	public UILabel WeaponManaValue;
	
	public GameObject ImageGroup;
	public UILabel ManaValue;
	public UISprite ManaIcon;
	public UILabel AttackValue;
	public UISprite AttackIcon;
	public UILabel ArmorValue;
	public UISprite ArmorIcon;
	public UILabel HealthValue;
	public UISprite HealthIcon;
	public UISprite SpellPowerIcon;
	public UILabel SpellPowerValue;

	/// <summary>
	/// The alias members share values: Weapon and ArenaCardSmall equal LargeSpell, and
	/// ArenaCardLarge equals LargeTroop. Every comparison against LargeSpell or LargeTroop
	/// therefore also matches its aliases.
	/// </summary>
	public enum CardStyles {
		Small,
		LargeTroop,
		LargeSpell,
		LargeTrait,
		Weapon = LargeSpell,
		ArenaCardSmall = LargeSpell,
		ArenaCardLarge = LargeTroop
	}
	public CardStyles CardStyle;
		
	public Vector3 AttackEffectPosition { get; set; }
		
	/// <summary>
	/// Replaced on every Init, and read by nearly every member. TroopProgress and several other
	/// members dereference it without a check, so it must be set before they are used.
	/// </summary>
	public TroopShim TroopData;
	public Avatar Avatar { get; set; }
	
    public UISprite EventBonusIcon;
	public Transform EventBonusIconHolder;
	
	/// <summary>
	/// A pool of clones of EventBonusIcon, reused by InitBonusIcon across calls. It grows to the
	/// largest bonus count seen and only drops entries whose objects were destroyed.
	/// </summary>
	List<UISprite> ExtraEventBonusIcons = new List<UISprite>();
	
	/// <summary>
	/// When true, OnClicked returns immediately, before the inspect and select paths.
	/// </summary>
	public bool BlockOnClick = false;

	/// <summary>
	/// A click opens the troop's info to inspect (set by Init with inspectEnabled).
	/// </summary>
	private bool InspectEnabled = false;
	
	/// <summary>
	/// Each child widget's authored depth, captured once, so SetUIDepth can offset from the
	/// originals instead of adding up shifts. Avatar widgets and bonus-icon clones are added later
	/// as they appear.
	/// </summary>
	private Dictionary<UIWidget, int> WidgetDepths = null;
	
	/// <summary>
	/// Tri-state subscription flag for OnUserDataChanged: null means never subscribed, true means
	/// subscribed, and false means unsubscribed. SetProfileUpdates checks it so RefreshData is
	/// never added twice.
	/// </summary>
	public bool? UpdateWithProfile = null;
	/// <summary>
	/// Set by DisableProfileUpdates. While it is set, SetProfileUpdates(true), including the call
	/// from Start, does not subscribe; EnableProfileUpdates clears it.
	/// </summary>
	private bool DisableUpdateWithProfile = false;
    
	/// <summary>
	/// When set and a weapon override exists, RarityIndex uses the weapon's rarity before any troop
	/// or hero rule.
	/// </summary>
	public bool UseWeaponRarity = false;
    
	//cache the spellImage's uvRect, for performance reasons
	public static Rect SpellImageUV { get; set; }

	public void SetVisible(bool value)
	{
	    this.gameObject.SetActive(value);
	}

	/// <summary>
	/// Init also calls GetWidgetDepths, so whichever of the two runs first captures the authored
	/// depths.
	/// </summary>
	void Start()
	{
		SetProfileUpdates( true );
		
		GetWidgetDepths();
	}
	
	/// <summary>
	/// On pointer entry every highlight is switched off: Highlight's alpha goes to 0 and all three
	/// ButtonHighlight references become inactive.
	/// </summary>
	public override void OnEnter()
	{
		if (Highlight != null)
		{
			Highlight.alpha = 0;
		}
		
		if (ButtonHighlight != null)
		{
			ButtonHighlight.Active = false;
		}
		
		if ( TroopHighlight != null )
		{
			TroopHighlight.Active = false;
		}
		
		if ( SpellHighlight != null )
		{
			SpellHighlight.Active = false;
		}
	}
	
	/// <summary>
	/// The handle is cleared so a later SetTroopImage starts a fresh load instead of handing back
	/// this one.
	/// </summary>
	protected override void OnDisable()
	{
		base.OnDisable();
		if( SetImageTextureCoroutine != null )
			StopCoroutine( SetImageTextureCoroutine );
		SetImageTextureCoroutine = null;
	}

	/// <summary>
	/// Unsubscribing keeps GWGameState's OnUserDataChanged from calling RefreshData on a destroyed
	/// card.
	/// </summary>
	void OnDestroy()
	{
		SetProfileUpdates( false );
	}

    /// <summary>
    /// Text changes only when both counts are given, e.g. (0.5f, 3, 8) shows "3/8". The percentage
    /// is not used here, and InitCommon's UpdateMana(0f) call leaves the label as it is.
    /// </summary>
    public virtual void UpdateMana(float percentage, int mana = -1, int manaRequired = -1)
    {
		if (mana != -1 && manaRequired != -1)
		{
			ManaValue.TextId(string.Format("{0}/{1}", mana, manaRequired));
		}
    }

    //Function to fill up the WidgetDepths dictionary if it's empty
    void GetWidgetDepths()
    {
    	if( WidgetDepths == null ) {
    		WidgetDepths = new Dictionary<UIWidget, int>();
    		// Passing true includes inactive children, so widgets hidden at capture time still get
    		// their authored depth recorded.
    		UIWidget[] widgets = gameObject.GetComponentsInChildren<UIWidget> (true);
    		foreach( UIWidget w in widgets ) {
    			WidgetDepths.Add( w, w.depth );
    		}
    	}
    }
    
    /// <summary>
    /// Rebuilds the card from a troop id. If the troop has no progress, a level-5 progress is made
    /// up for it. PuzzleTroop must already be assigned, because its TroopData is written here.
    /// </summary>
    public void EditorRecreate(int troopId)
    {
		TroopId = troopId;
		TroopData.UpdateTroopData(GWGameState.Inst.WorldData.GetTroop(TroopId));
		if( TroopData.Progress == null ) {
			var prog = new GWTroopDataProgress();
			prog.Level = 5;
			prog.TroopData = TroopData.Troop;
			TroopData.UpdateTroopProgress( prog );
		}

		PuzzleTroop.TroopData = TroopData.Troop;

		UpdateInitialStats();
		Init(Menu);
    }

	/// <summary>
	/// Base stats come from TroopData, and the later progress checks overwrite only the Current
	/// values and SpellPower. Because they run in order, a TroopBonusProgress or HeroBonusProgress
	/// result replaces the PuzzleTroop-based values.
	/// </summary>
	private void UpdateInitialStats()
	{
		if ( TroopData != null )
		{
			Level = TroopData.Level;
			// All three attack fields start at the same base, so GetTextColor shows the normal
			// color until a progress branch changes AttackCurrent.
			Attack = AttackCurrent =  AttackPermanentlyModified =TroopData.Attack;
			Armor = ArmorCurrent = TroopData.Armor;
			Health = HealthCurrent = TroopData.Health;
			SpellPower = SpellPowerCurrent = TroopData.SpellPower;
			ManaColors = TroopData.ManaColors;
		}

		if ( TroopData.PuzzleTroop != null )
		{
			AttackCurrent = TroopData.Progress.Attack();
			ArmorCurrent = TroopData.Progress.Armor();
			HealthCurrent = TroopData.Progress.Health();
			SpellPower = TroopData.Progress.SpellPower();

		}

		if ( TroopData.Progress is TroopBonusProgress )
		{
			TroopBonusProgress troopBonus = TroopData.Progress as TroopBonusProgress;
			AttackCurrent = troopBonus.Attack(false);
			ArmorCurrent = troopBonus.Armor(false);
			HealthCurrent = troopBonus.Health(false);
			SpellPower = troopBonus.SpellPower(false);
		}

		if ( TroopData.Progress is HeroBonusProgress )
		{
			HeroBonusProgress heroBonus = TroopData.Progress as HeroBonusProgress;
			AttackCurrent = heroBonus.Attack(false);
			ArmorCurrent = heroBonus.Armor(false);
			HealthCurrent = heroBonus.Health(false);
			SpellPower = heroBonus.SpellPower(false);
		}
		
		
        // Init assigns UseBaseRarity before calling this method, so in Arena mode base rarity wins
        // over whatever useBaseRarity the caller passed.
        if (GWGameState.Inst.BattleMode == GWGameState.BattleModes.Arena)
        {
            UseBaseRarity = true;
        }
	}

	public bool UseBaseRarity = false;

	//call this to insert an instance of this prefab into another
	// troopID >= 6000 clears the weapon override
	public void Init(GWMenu parentMenu, int troopID, CardStyles cardStyle, int slotIndex = 0, bool showQuantity = false, bool useBaseRarity = false, bool inspectEnabled = false)
	{
		if (troopID >= GWTroopData.BASE_TROOP_ID)
		{
			_WeaponIdOverride = -1;
			_WeaponOverride = null;
		}
		
		// InspectEnabled is set after the shim Init because that overload resets it to false.
		Init(parentMenu, new TroopShim(troopID), cardStyle, slotIndex, showQuantity, useBaseRarity);
		InspectEnabled = inspectEnabled;
	}

	public void Init(GWMenu parentMenu, GWTroopDataProgress troopProgress, CardStyles cardStyle, int slotIndex = 0, bool showQuantity = false, bool useBaseRarity = false)
	{
		// Only ids at or above BASE_TROOP_ID drop the weapon override; lower ids keep it, and the
		// shim Init then copies it onto the new data.
		if (troopProgress.TroopId >= GWTroopData.BASE_TROOP_ID)
		{
			_WeaponIdOverride = -1;
			_WeaponOverride = null;
		}
		
		Init(parentMenu, new TroopShim(troopProgress), cardStyle, slotIndex, showQuantity, useBaseRarity);
	}

	public virtual void InitHeroWeapon(GWMenu parentMenu, int weaponId)
	{
		// Setting the id first also looks up the Weapon. The shim Init then copies it into
		// TroopData.WeaponOverride and GetSpell picks the weapon's spell.
		WeaponIdOverride = weaponId;
		Init(parentMenu, GWHeroDataProgress.HeroProgress, CardStyles.LargeSpell, 0, false, false);
	}

	public void Init(GWMenu parentMenu, GWTroopData troopData, CardStyles cardStyle, int slotIndex = 0, bool useBaseRarity = false)
	{
		// This overload always drops any weapon override, whatever the troop id.
		_WeaponIdOverride = -1;
		_WeaponOverride = null;

		Init(parentMenu, new TroopShim(troopData), cardStyle, slotIndex, false, useBaseRarity);
	}
	
	/// <summary>
	/// Central setup that every public Init overload ends in. It records the new shim, style, slot
	/// and flags, syncs the weapon override, reloads stats and runs the shared Init.
	/// </summary>
	public void Init(GWMenu parentMenu, TroopShim shim, CardStyles cardStyle, int slotIndex = 0, bool showQuantity = false, bool useBaseRarity = false)
	{
		// Compares the old TroopId with the new one before TroopId is replaced. Re-initializing
		// with the same id leaves the flag false, so SetTroopImageAsync skips the reload.
		TroopImageDirty = TroopId != shim.Id;
		InspectEnabled = false;
		
		CardStyle = cardStyle;
		_SlotIndex = slotIndex;
		
		TroopId = shim.Id;
		TroopData = shim;
		
		ShowQuantity = showQuantity;
		UseBaseRarity = useBaseRarity;
		
		
		// Two-way sync of the weapon override. The card's override fills the shim if the shim has
		// none, otherwise the shim's own override fills the card when the card has none (-1).
		if ( WeaponIdOverride > 0 && TroopData.WeaponOverride <= 0)
		{
			TroopData.WeaponOverride = WeaponIdOverride;
		}
		
		if ( TroopData.WeaponOverride > 0 && WeaponIdOverride < 0 )
		{
			WeaponIdOverride = TroopData.WeaponOverride;
		}
		
		// Reset to 1, then replaced by UpdateInitialStats whenever TroopData is set.
		Level = 1;

		UpdateInitialStats();
				
        Init(parentMenu);
    }

    void Init(GWMenu parentMenu)
    {
		// The order is base GWButton init, depth capture, highlights off, and finally the subclass
		// InitCard hook.
		base.Init(parentMenu);

		GetWidgetDepths(); //In case this hasnt been done yet

		if (Highlight != null)
		{
			Highlight.alpha = 0;
		}
		
		if (ButtonHighlight != null)
		{
			ButtonHighlight.Active = false;
		}
		
		if ( TroopHighlight != null )
		{
			TroopHighlight.Active = false;
		}
		
		if ( SpellHighlight != null )
		{
			SpellHighlight.Active = false;
		}

		InitCard();
    }

    /// <summary>
    /// Empty hook for subclasses to lay out their card; InitCommon's comment expects it to run
    /// after TroopData is set.
    /// </summary>
    protected virtual void InitCard() {}

	public bool IsNull
	{
		get 
		{
			return (TroopData == null || TroopData.IsNull);
		}
	}

	public PuzzleTroop PuzzleTroop { get; set; }
	
	public int TroopId { get; protected set; }
	/// <summary>
	/// LargeTrait and Small are not large, but the Weapon and Arena aliases are, through their
	/// shared values.
	/// </summary>
	bool IsLargeCard { get { return CardStyle == CardStyles.LargeSpell || CardStyle == CardStyles.LargeTroop; } }
	
	public bool IsHero
	{
		get 
		{
			if (TroopProgress == null) return false;
			return TroopProgress.IsHero;
		}
	}
	
	/// <summary>
	/// Requires TroopData to be set, since Progress is read without a check.
	/// </summary>
	public GWTroopDataProgress TroopProgress { get { return TroopData.Progress; } }
	
	public string GetTroopName() 
	{
		// Heroes always report the literal name "Hero", ahead of the TroopData check.
		if (IsHero) return "Hero";
		if (TroopData == null) return null;
		return TroopData.Name;
	}

	/// <summary>
	/// An explicit override wins over the weapon the troop data reports.
	/// </summary>
	public Weapon GetWeapon()
	{
		if ( WeaponOverride != null ) 
			return WeaponOverride;
		return TroopData.GetWeapon();
	}

	protected int _SlotIndex;
	public int SlotIndex { get { return _SlotIndex; } } 

	protected int _WeaponIdOverride = -1;
	/// <summary>
	/// The id and object setters keep each other in step: setting an id looks up its Weapon, and
	/// setting a Weapon stores its Id, or -1 for null. Equal values are ignored, so there is no
	/// repeated lookup.
	/// </summary>
	public int WeaponIdOverride 
	{
		get { return _WeaponIdOverride; }
		set
		{
			if ( _WeaponIdOverride != value )
			{
				_WeaponIdOverride = value;
				_WeaponOverride = GWGameState.Inst.WorldData.GetWeapon(value);
			}
		}
	}

	private Weapon _WeaponOverride;
	public Weapon WeaponOverride
	{
		get { return _WeaponOverride; }
		set
		{
			if ( _WeaponOverride != value )
			{
				_WeaponOverride = value;
				_WeaponIdOverride = (value == null) ? -1 : value.Id;
			}
		}
	}
	
	/// <summary>
	/// Call sites pass (displayed value, current value), e.g. Attack 5 against AttackCurrent 3
	/// gives green, 2 against 3 gives StatColorRed, and equal values give white.
	/// </summary>
	public UnityEngine.Color GetTextColor(int curValue, int baseValue) {
		if (curValue > baseValue) return StatColorGreen;
		if (curValue < baseValue) return StatColorRed;
		return StatColorNormal;
	}
	
	/// <summary>
	/// The order of precedence is weapon rarity when UseWeaponRarity is set, then for heroes the
	/// user's rarity, the weapon's, or 0. Other troops use current progress rarity unless
	/// UseBaseRarity is set, then the troop's base rarity, and 0 when nothing is known.
	/// </summary>
	public virtual int RarityIndex {
		get {
			if ( UseWeaponRarity && WeaponOverride != null)
			{
				return WeaponOverride.GetRarityIndex();
			}
			
			if( TroopProgress != null ) {
				if( TroopProgress.IsHero )
				{
					if ( TroopProgress.UserData != null)
					{
						return TroopProgress.UserData.GetRarityIndex();
					}
				
					Weapon weapon = GetWeapon();
					if ( weapon != null )
					{
						return weapon.GetRarityIndex();
					}
					
					return 0; //Default to white when a hero
				}
				
				if( !UseBaseRarity ) {
					return TroopProgress.CurrentRarity;
				}
				if( TroopData != null ) {
					return TroopData.GetRarityIndex();
				}
			}
			else if( TroopData != null ) {
				return TroopData.GetRarityIndex();
			}
			return 0;
		}
	}
	public virtual TroopRarity Rarity { get { return (TroopRarity)RarityIndex; } }
	
	public int Level = 0;
	public int Attack = 0;
	public int AttackCurrent = 0;
	public int AttackPermanentlyModified = 0;
	public int Armor = 0;
	public int ArmorCurrent = 0;
	public int Health = 0;
	public int HealthCurrent = 0;
	public int SpellPower = 0;
	public int SpellPowerCurrent = 0;
	public ManaColors ManaColors;
	public bool ShowQuantity = false;
	
	/// <summary>
	/// Requires TroopData; it reads the shim's Amount directly.
	/// </summary>
	public virtual int Quantity { get { return TroopData.Amount; } }

	public int GetTroopID() {
		return TroopData.Id;
	}

	/// <summary>
	/// Returns the first kingdom's id, or -1 when no troop data is set.
	/// </summary>
	public int GetKingdomID() {
		if (TroopData == null) {
			return -1;
		}
		return TroopData.GetKingdom(0).Id;
	}

	
	/// <summary>
	/// Shows the spell cost only when the global ShowManaValues setting is on; otherwise the label
	/// is blanked.
	/// </summary>
	public void UpdateManaValueVisibilty()
	{
		if (ManaValue != null) 
		{
			ManaValue.TextId( GWGameState.Inst.ShowManaValues ? TroopData.Spell.Cost.ToString() : string.Empty );
		}	
	}

	/// <summary>
	/// Picks the locked sprite and the active ButtonHighlight for the face being shown. An
	/// unassigned Troop or SpellHighlight leaves ButtonHighlight as it was.
	/// </summary>
	protected void UpdateHighlight( bool troopsShowing )
	{
		if ( Highlight != null )
        {
			if ( troopsShowing )
			{
				Highlight.spriteName = "locked";
			}
			else
			{
				Highlight.spriteName = "locked_spell";
			}
		}
		
		if ( troopsShowing )
		{
			if ( TroopHighlight != null )
				ButtonHighlight = TroopHighlight;
		}
		else
		{
			if ( SpellHighlight != null )
				ButtonHighlight = SpellHighlight;
		}
	}

	protected void UpdateTraits() {
		if( Traits != null && Traits.Length >= 3 ) {
			var wd = GWGameState.Inst.WorldData;

			// Slot i shows only when i is below TraitsOwned: with TraitsOwned 2, slots 0 and 1
			// load icons and slot 2 is hidden. TraitNames needs an entry for every owned slot.
			for( int i = 0; i < 3; ++i ) {
				var active = i < TroopData.TraitsOwned;
				Traits[i].Banner.gameObject.SetActive( active );
				Traits[i].Icon.gameObject.SetActive( active );
				
				if( active )
					Traits[i].Icon.SetTextureName(
					    string.Format("Graphics/{0}/Traits.png", GWAssetManager.ASSETS_QUALITY),
					    wd.GetTraitImageFromCode( TroopData.TraitNames[i] ),
					    overrideAssetQuality: true);
			}
		}
	}
	
	/// <summary>
	/// True when TroopImage must be reloaded. Init sets it from the id comparison, and the troop
	/// and backdrop loaders clear it after loading.
	/// </summary>
	public bool TroopImageDirty = true;
	
	/// <summary>
	/// Handle of the latest image load (troop art, hero backdrop or spell art), started on
	/// GWMaster.Inst. All three loaders share it, so starting one overwrites the others' handle,
	/// and each loader nulls it when it completes.
	/// </summary>
	private Coroutine SetImageTextureCoroutine = null;
	
	/// <summary>
	/// Unowned cards get rarity-0 borders; owned cards show their RarityIndex color.
	/// </summary>
	public virtual void SetUnownedOverlayActive( bool active ) {
		if( active ) {
			SetCardBorders( 0 );
		} else {
			SetCardBorders( RarityIndex );
		}
	}

	protected virtual void SetCardBorders( int rarity ) {
		if( CardTop != null ) {
			CardTop.color = HelperFunctions.RarityToColor( rarity );
		}
		if( CardBottom != null ) {
			CardBottom.color = HelperFunctions.RarityToColor( rarity );
		}
		if( CardDividers != null ) {
			for( var i = 0; i < CardDividers.Length; ++i ) {
				CardDividers[i].color = HelperFunctions.RarityToColor( rarity );
			}
		}
	}

	// call this after whatever needs to have set troopdata (which is usually within this class)
	protected virtual void InitCommon()
	{
		// Borders are reset to the owned look first, so a card earlier shown as unowned does not
		// keep gray borders.
		SetUnownedOverlayActive( false );
		
		InitBonusIcon();
		// Heroes and guild users take their own paths and return early. Only plain troops reach
		// the mana, stat, and art code below.
		if (TroopProgress != null && TroopProgress.IsHero)
		{
			InitHeroCommon();
			return;
		}
		
		// LargeSpell guild cards fall through to the troop path, so they show the spell face
		// rather than an avatar.
		if ( TroopData.GuildTroop != null && CardStyle != CardStyles.LargeSpell)
		{
			InitGuildUserCommon();
			return;
		}
		
		if (ManaIcon != null)
		{
			ManaIcon.spriteName = ManaColors.GetColorsString(false);
			ManaIcon.gameObject.SetActive(true);
		}

		if (ManaValue != null)
		{
			ManaValue.TextId( GWGameState.Inst.ShowManaValues ? TroopData.Spell.Cost.ToString() : string.Empty );
			UpdateMana(0f);
		}

		// Each stat icon's scale is restored to one in case it was changed earlier.
		if (AttackIcon != null)
			AttackIcon.transform.localScale = Vector3.one;
		if (AttackValue != null)
		{
			AttackValue.TextId( HelperFunctions.LocalizeInt(Attack) );
			AttackValue.color = GetTextColor(Attack, AttackCurrent);
		}

		if (ArmorIcon != null)
			ArmorIcon.transform.localScale = Vector3.one;
		if (ArmorValue != null)
		{
			ArmorValue.TextId( HelperFunctions.LocalizeInt(Armor) );
			ArmorValue.color = GetTextColor(Armor, ArmorCurrent);
		}

		if (HealthIcon != null)
			HealthIcon.transform.localScale = Vector3.one;
		if (HealthValue != null)
		{
			HealthValue.TextId( HelperFunctions.LocalizeInt(Health) );
			HealthValue.color = GetTextColor(Health, HealthCurrent);
		}
		if ( Avatar != null)
		{
			Avatar.gameObject.SetActive(false);
		}
		// LargeSpell shows the spell art, other styles load the troop art, and LargeTrait loads
		// neither.
		if ( CardStyle == CardStyles.LargeSpell)
		{
			InitLargeSpellCard();
		}
		else if ( CardStyle != CardStyles.LargeTrait )
		{
			SetTroopImage();
		}
	}
	
	/// <summary>
	/// All three stat labels must be assigned; none is null-checked here.
	/// </summary>
	public void GreenifyStats()
	{
		AttackValue.color = StatColorGreen;
		ArmorValue.color = StatColorGreen;
		HealthValue.color = StatColorGreen;				
	}
	
	/// <summary>
	/// If a load is already running and the troop is unchanged, its handle is returned instead of
	/// starting a second one. The field is cleared when the coroutine ends and in OnDisable.
	/// </summary>
	public UnityEngine.Coroutine SetTroopImage()
	{
		if (SetImageTextureCoroutine != null && !TroopImageDirty)
			return SetImageTextureCoroutine;
		return SetImageTextureCoroutine = GWMaster.Inst.StartCoroutine( SetTroopImageAsync() );
	}
	
	/// <summary>
	/// The image is made visible even when no reload is needed. After a load the callback crops the
	/// art, and it warns only for released, visible troops whose texture is missing.
	/// </summary>
	public IEnumerator SetTroopImageAsync() 
	{
		TroopImage.gameObject.SetActive(true);
		
		if (!TroopImageDirty)
			yield break;
		
		TroopImageDirty = false;

		string fileName = HelperFunctions.GetTroopCardTextureFilePath(TroopData.FileBase);
		
		yield return TroopImage.SetTextureName(
				fileName,
				false,
				false,
				TroopImageUV,
				()=>
				{
					Rect newTroopUV;
					// The UV is recomputed once the texture is loaded, because the crop depends on
					// the real texture and this card's size and style.
					if ( CalculateTroopImageUV(fileName, TroopData.FileBase, out newTroopUV ) )
						TroopImage.uvRect = newTroopUV;
						
					if( TroopImage.mainTexture == null && TroopData.Troop.IsReleased && !TroopData.Troop.Invisible ) {
                        Debug.LogWarning(String.Format("Failed to find Troop Image: {0}", TroopData.FileBase));
					}
				});


		SetImageTextureCoroutine = null;
	}
	
	/// <summary>
	/// A zero rect by default; subclasses can override it to pass a starting UV to the troop and
	/// backdrop loads.
	/// </summary>
	public virtual Rect TroopImageUV { 
		get { 
			return new Rect(0f, 0f, 0f, 0f);
		} 
	}

	/// <summary>
	/// The UV rect that crops the loaded art of fileName to this card's image and style; false when
	/// the art or its atlas entry is not known.
	/// </summary>
	protected bool CalculateTroopImageUV(string fileName, string fileBase, out Rect uvRect)
	{
		GWTextureManager.Entry textureEntry = GWTextureManager.Inst.FindEntry(fileName);
		// Prefers the texture manager's main texture for the file and falls back to whatever the
		// image already shows.
		Texture mainTexture = (textureEntry != null && textureEntry.MainTexture != null) ? textureEntry.MainTexture : TroopImage.mainTexture;
		return HelperFunctions.CalculateTroopImageUV(mainTexture, fileBase, new Point(TroopImage.width, TroopImage.height), CardStyle, out uvRect);
	}
	

	
	protected virtual void InitHero() {
	}
	
	/// <summary>
	/// Avatar placement values for hero and guild cards; subclasses override them to fit their own
	/// layout.
	/// </summary>
	public virtual Vector3 AvatarScale
	{
		get { return new Vector3(0.4f, 0.4f, 0.4f); }
	}
	
	public virtual float AvatarXOffset
	{
		get { return -230; }
	}
	public virtual float AvatarYOffset
	{
		get { return -345; }
	}
	
	public virtual float AvatarClipTorsoPct
	{
		get { return 0.59f; }
	}
	
	public virtual float AvatarClipBlankPct
	{
		get { return 0.7f; }
	}
	
	/// <summary>
	/// The spell comes from the battle puzzle troop when there is one, else from progress, else
	/// from the troop data. A weapon override replaces whichever was found.
	/// </summary>
	protected Spell GetSpell()
	{
		PuzzleTroop pPuzTroop = GetPuzzleTroop();
		Spell TheSpell = pPuzTroop != null ? pPuzTroop.GetSpellData() : null;
		if (TheSpell == null)
		{
			TheSpell = TroopProgress != null ? TroopProgress.Spell(null) : TroopData.Spell;
		}

		if( WeaponOverride != null ) {
			TheSpell = GWGameState.Inst.WorldData.GetSpell( WeaponOverride.SpellId );
		}
		
		return TheSpell;
	}

    /// <summary>
    /// Prefers the PuzzleTroop assigned on the card and falls back to the shim's one.
    /// </summary>
    public PuzzleTroop GetPuzzleTroop()
    {
        PuzzleTroop pPuzTroop = PuzzleTroop;
        if (pPuzTroop == null && TroopData != null)
        {
            pPuzTroop = TroopData.PuzzleTroop;
        }
        return pPuzTroop;
    }
	
	/// <summary>
	/// Reuses the hero setup, then swaps the avatar to the guild member's look and unlinks it from
	/// the local hero. Avatar must be assigned, since it is used here without a check.
	/// </summary>
	private void InitGuildUserCommon()
	{
		//Guild User
		InitHeroCommon();
		Avatar.LinkedToHero = false;
		
		AvatarData data = new AvatarData(TroopData.GuildTroop);
		Avatar.SetData(data);
		
		Avatar.transform.localScale = AvatarScale;
		ClipAvatarTorso();
	}
	
	private void ClipAvatarTorso()
	{
		Avatar.ClipTorsoPct(AvatarClipTorsoPct);
		// For the Lapina race the head is also clipped at the card's top edge, once the avatar
		// parts finish loading.
		if ( Avatar.Race == global::Avatar.Races.Lapina)
			ClipAvatarPartAbove(global::Avatar.PartIndex.Head);
	}
	
	/// <summary>
	/// Shared setup for hero cards and guild users. It sets up the avatar, the weapon's mana cost,
	/// and the stat labels, then loads the kingdom backdrop behind the avatar.
	/// </summary>
	protected virtual void InitHeroCommon()
	{
		
		if (ManaIcon != null)
		{
			ManaIcon.gameObject.SetActive(false);
		}

		if ( CardStyle == CardStyles.LargeSpell)
		{
			InitLargeSpellCard();
		}
		
		if ( Avatar != null)
		{
			PuzzleTroop puzTroop = null;
			// LargeTroop cards read the shim's puzzle troop, and other styles read the card's
			// PuzzleTroop property.
			if (CardStyle == CardStyles.LargeTroop)
			{
				puzTroop = TroopData.PuzzleTroop;
			}
			else
			{
				puzTroop = PuzzleTroop;	
			}

			// The avatar comes from the battle player when one is known, else from the PvP
			// opponent for PvP data, else from the local user.
			if (puzTroop != null && puzTroop.PuzzlePlayer != null)
			{
				Avatar.Init(puzTroop.PuzzlePlayer.UserData, ImageGroup.transform, AvatarXOffset, AvatarYOffset, 1f);
			}
			else if ( TroopData != null && TroopData.IsPvP && GWGameState.Inst.PvPUserData != null)
			{
				Avatar.Init(GWGameState.Inst.PvPUserData, ImageGroup.transform, AvatarXOffset, AvatarYOffset, 1f);
			}
			else
			{
				Avatar.Init(GWGameState.Inst.UserData, ImageGroup.transform, AvatarXOffset, AvatarYOffset, 1f);
			}
			
			Avatar.transform.localScale = AvatarScale;
			
			ClipAvatarTorso();

			if ( puzTroop != null && 
				puzTroop.PuzzlePlayer != null &&
				puzTroop.PuzzlePlayer.UserData.AvatarData.Gender == Avatar.Genders.Female &&
				puzTroop.PuzzlePlayer.UserData.AvatarData.Race == Avatar.Races.Human)
			{
				Avatar.Textures[(int)global::Avatar.PartIndex.Head].height = 1024;
			}

			// Avatar widgets are added to the depth map so SetUIDepth moves them with the card;
			// widgets already known keep their recorded depth.
			if( WidgetDepths != null ) {
				UIWidget[] widgets = Avatar.gameObject.GetComponentsInChildren<UIWidget>(true);
				foreach( UIWidget w in widgets ) {
					if( !WidgetDepths.ContainsKey( w ) ) {
						WidgetDepths.Add( w, w.depth );
					}
				}
			}
		}
		
		// Hero mana follows the equipped or overriding weapon. With no weapon, the text is cleared
		// and the icon hidden.
		if (ManaValue != null)
		{
			Weapon weapon = WeaponOverride;
			if ( weapon == null ) weapon = TroopData.GetWeapon();
			
			if ( weapon != null )
			{	
				Spell heroSpell = GetSpell();
				ManaValue.TextId( GWGameState.Inst.ShowManaValues ? heroSpell.Cost.ToString() : string.Empty );
				if ( ManaIcon != null )
				{
					ManaIcon.gameObject.SetActive(true);
					ManaIcon.spriteName = weapon.ManaColors.GetColorsString(false);
				}
			}
			else
			{
				ManaValue.TextId( string.Empty );
				
				if ( ManaIcon != null )
				{
					ManaIcon.gameObject.SetActive(false);
				}
			}
			UpdateMana(0f);
		}

		if (AttackValue != null)
		{
			AttackValue.TextId( HelperFunctions.LocalizeInt(Attack) );
			AttackValue.color = GetTextColor(Attack, AttackCurrent);
		}

		if (ArmorValue != null)
		{
			ArmorValue.TextId( HelperFunctions.LocalizeInt(Armor) );
			ArmorValue.color = GetTextColor(Armor, ArmorCurrent);
		}

		if (HealthValue != null)
		{
			HealthValue.TextId( HelperFunctions.LocalizeInt(Health) );
			HealthValue.color = GetTextColor(Health, HealthCurrent);
		}

		if ( Avatar != null)
		{
			Avatar.gameObject.SetActive(true);
		}
		
		// Only troop-face styles load a backdrop; spell and trait cards have no troop image to
		// fill.
		if ( CardStyle != CardStyles.LargeSpell && CardStyle != CardStyles.LargeTrait ) 
        {
			SetImageTextureCoroutine = GWMaster.Inst.StartCoroutine( LoadHeroBackdrop() );
		}
	}
	
	/// <summary>
	/// Uses the generic "HeroBackdrop" unless the hero's home kingdom has data, which switches it
	/// to that kingdom's backdrop. TroopProgress.UserData must be set.
	/// </summary>
	private IEnumerator LoadHeroBackdrop()
	{
		TroopImage.gameObject.SetActive(true);
		
		if (TroopImageDirty)
		{
			string heroBackgroundImageName = "HeroBackdrop";
			KingdomData heroHomeKingdomData = KingdomDataMgr.Inst.GetKingdomData(TroopProgress.UserData.HomeKingdomId);
			if ( heroHomeKingdomData != null)
			{
				heroBackgroundImageName = HelperFunctions.GetHeroBackdropTextureName(heroHomeKingdomData.FileBase);
			}
			
			string heroBackgroundFileName = HelperFunctions.GetTroopCardTextureFilePath(heroBackgroundImageName);
			
			yield return TroopImage.SetTextureName( 
				heroBackgroundFileName,
				false,
				false,
				TroopImageUV);
			
			Rect troopUV;
			if ( CalculateTroopImageUV(heroBackgroundFileName, heroBackgroundImageName, out troopUV) )
			{
				TroopImage.uvRect = troopUV;
			}
			
			TroopImageDirty = false;
		}
		
		SetImageTextureCoroutine = null;
	}
	
	/// <summary>
	/// Hides the troop art, and also the spell art when no spell can be found, so the card never
	/// shows a stale spell.
	/// </summary>
	void InitLargeSpellCard()
	{
		if (TroopImage != null)
			TroopImage.gameObject.SetActive(false);
		
		if (SpellImage != null)
		{
			Spell spell = GetSpell();
			
			if ( spell == null )
			{
				SpellImage.gameObject.SetActive(false);
				return;
			}
			
			SetImageTextureCoroutine = GWMaster.Inst.StartCoroutine( SetSpellImage() );
		}
	}

	/// <summary>
	/// Each widget gets its authored depth plus baseDepth: a widget captured at 3 with baseDepth
	/// 100 becomes 103, and calling again with 100 stays 103. Destroyed widgets are skipped.
	/// WidgetDepths must already have been filled by Start or Init.
	/// </summary>
	public void SetUIDepth(int baseDepth)
	{
		foreach( UIWidget w in WidgetDepths.Keys ) {
			if( w == null ) {
				continue;
			}
			w.depth = WidgetDepths[w] + baseDepth;
		}
	}
	
	/// <summary>
	/// Flips a card between its troop face and its spell face, starting the right loader and
	/// showing or hiding the avatar. Large cards also switch highlight sprites.
	/// </summary>
	public virtual void UpdateImage(bool showTroopImage)
	{
		if ( showTroopImage )
		{
			if ( SpellImage != null)
				SpellImage.gameObject.SetActive(false);

			if (TroopProgress != null && TroopProgress.IsHero)
			{
				SetImageTextureCoroutine = GWMaster.Inst.StartCoroutine( LoadHeroBackdrop() );
				if ( Avatar != null )
					Avatar.gameObject.SetActive(true);
			}
			else
				SetImageTextureCoroutine = GWMaster.Inst.StartCoroutine( SetTroopImageAsync() );
		}
		else
		{
			if ( TroopImage != null)
				TroopImage.gameObject.SetActive(false);
			
			SetImageTextureCoroutine = GWMaster.Inst.StartCoroutine( SetSpellImage() );
			if ( Avatar != null )
				Avatar.gameObject.SetActive(false);	
		}
		
		if ( IsLargeCard )
			UpdateHighlight(showTroopImage);
	}

    private IEnumerator SetSpellImage()
    {
        Spell spell = GetSpell();
        if (SpellImage != null)
        {
			SpellImage.color = Color.white;
			SpellImage.gameObject.SetActive(true);
			// The first load, while the shared UV is unset, captures the resulting UV and restores
			// the widget size, which the load may change. Later cards reuse that UV.
			if ( SpellImageUV.width == 0 )
			{
				Vector2 spellImageBefore = new Vector2(SpellImage.width, SpellImage.height);
				yield return SpellImage.SetTextureName(
					HelperFunctions.GetSpellCardTextureFilePath( spell.Id.ToString() ), 
					true,
					false,
					new Rect(),
					()=>
					{
						SpellImageUV = SpellImage.uvRect;
						SpellImage.SetDimensions((int)spellImageBefore.x, (int)spellImageBefore.y);
					});
			}
			else
			{
            	yield return SpellImage.SetTextureName( 
					HelperFunctions.GetSpellCardTextureFilePath( spell.Id.ToString() ), 
					false,
					false,
					SpellImageUV);
            }
			
			SpellImage.color = Color.white;
			// A missing spell texture is tinted black after the warning, so the empty widget does
			// not show as plain white.
			if ( SpellImage.mainTexture == null ) {
				Debug.LogWarning(String.Format("Failed to find Spell Image: {0}", spell.Id));
				SpellImage.color = Color.black;
			}
        }
		SetImageTextureCoroutine = null;
    }
	
	// returns the local position of the mana icon
	public Vector3 GetManaIconPosition() {
		// The z component is dropped, so the result always has z equal to 0.
		return new Vector3( ManaIcon.transform.localPosition.x, ManaIcon.transform.localPosition.y );
	}
	
	/// <summary>
	/// Re-runs Init with the current settings when the profile changes. Taking the larger of the
	/// two override ids handles either one being set; with no override, max(0, -1) = 0 and the
	/// troop path runs. That path goes through the id overload, which drops the override for ids at
	/// or above BASE_TROOP_ID.
	/// </summary>
	public virtual void RefreshData()
	{
		if ( TroopData == null ) return;
		
		int weaponId = System.Math.Max( (WeaponOverride != null) ? WeaponOverride.Id : 0, WeaponIdOverride );
		if( weaponId > 0 && CardStyle == CardStyles.LargeSpell ) {
			//Hero user cards hack
			InitHeroWeapon(  Menu, weaponId );
		} else {
			//Troop card
			Init( Menu, TroopData.Id, CardStyle, SlotIndex, ShowQuantity, UseBaseRarity );
		}
	}
	
	/// <summary>
	/// Subscribes or unsubscribes RefreshData. Each state change happens at most once per
	/// direction, so repeated calls do not add duplicate handlers.
	/// </summary>
	public void SetProfileUpdates( bool updates )
	{
		if ( updates == true )
		{			
			if ( DisableUpdateWithProfile) return;
			
			if ( UpdateWithProfile == null || UpdateWithProfile == false )
			{
				UpdateWithProfile = true;
				if ( GWGameState.Inst != null)
					GWGameState.Inst.OnUserDataChanged += RefreshData;
			}
		}
		else
		{
			if ( UpdateWithProfile != null && UpdateWithProfile == true )
			{
				UpdateWithProfile = false;
				if ( GWGameState.Inst != null)
					GWGameState.Inst.OnUserDataChanged -= RefreshData;
			}	
		}
	}
	
	/// <summary>
	/// All pooled icons are hidden and destroyed ones dropped, then one clone per event bonus is
	/// stacked upward in steps of half the template height: the third icon (i=2) sits at y =
	/// height. New clones join WidgetDepths, which must already exist.
	/// </summary>
	protected void InitBonusIcon()
	{
		if ( EventBonusIcon == null ) return;
		for ( int i = ExtraEventBonusIcons.Count - 1; i >= 0; i-- )
        {
        	if( ExtraEventBonusIcons[i] == null ) 
				ExtraEventBonusIcons.RemoveAt( i );
			else
				ExtraEventBonusIcons[i].gameObject.SetActive( false );
        }
		
		bool progressBonuses = TroopProgress != null && TroopProgress.HasEventBonuses();
		EventBonusIcon.gameObject.SetActive( false );

		//only show the icon when the data's been loaded to further populate it with info
		if (progressBonuses)
		{
			for (int i = 0; i < TroopProgress.EventBonuses.Count; ++i)
			{
				if ( ExtraEventBonusIcons.Count <= i )
				{
					ExtraEventBonusIcons.Add ( EventBonusIconHolder.gameObject.InstantiateChild<UISprite>( EventBonusIcon, EventBonusIcon.name + "_" + i ) );
				}
				
				// The pool has grown to at least i+1 by this point, so the Min always yields i.
				UISprite bonusIcon = ExtraEventBonusIcons[ Mathf.Min(i, ExtraEventBonusIcons.Count - 1) ];
				bonusIcon.transform.localPosition = new Vector3(0, ((EventBonusIcon.height * .5f) * i) );
				
				if( !WidgetDepths.ContainsKey( bonusIcon ) ) {
					WidgetDepths.Add( bonusIcon, bonusIcon.depth );
				}
				
				bonusIcon.gameObject.SetActive(true);
			}
		}
	}
	
	public void DisableProfileUpdates()
	{
		DisableUpdateWithProfile = true;
		SetProfileUpdates(false);
	}
	
	public void EnableProfileUpdates()
	{
		DisableUpdateWithProfile = false;
		SetProfileUpdates(true);
	}
	
	protected void ClipAvatarPartAbove(global::Avatar.PartIndex partIndex)
	{
		GWGameState.Inst.StartCoroutine( ClipAvatarPartAboveAsync(partIndex) );
			
	}
	
	/// <summary>
	/// Waits a frame at a time until the avatar parts finish loading, and stops if the avatar is
	/// removed meanwhile.
	/// </summary>
	protected IEnumerator ClipAvatarPartAboveAsync(Avatar.PartIndex partIndex)
	{
		while ( Avatar != null && !Avatar.DoneLoadingParts() )
			yield return null;
		
		if ( Avatar == null )
			yield break;
			
		UITexture partTexture = Avatar.Textures[(int)partIndex];
		bool partRotated = Avatar.PartIndexRotated[(int)partIndex];
		
		// The top limit in TroopImage's local space is half the image height plus half the CardTop
		// height.
		float maxY = TroopImage.height / 2f + CardTop.height / 2f;
		
		Vector3 textureLocalPoint = TroopImage.transform.InverseTransformPoint( partTexture.transform.position );
		
		float partHeight = 0f;
		float maxPartHeight = maxY;
		// A rotated part's height is its texture width scaled by the avatar, limited by the room
		// left above its position. Otherwise its local y serves as the height against the full
		// limit. For example, a limit of 300 and height 400 clips to 0.75.
		if ( partRotated )
		{
			partHeight = partTexture.width;
			partHeight *= Avatar.transform.localScale.y;
			
			maxPartHeight = maxY - textureLocalPoint.y;
		}
		else
		{
			partHeight = textureLocalPoint.y;
		}
		
		if (partHeight > maxPartHeight)
		{
			Avatar.ClipPartPct(partIndex, maxPartHeight / partHeight, true);
		}
	}
	
	/// <summary>
	/// Order of checks: a blocked click does nothing, inspect mode opens the troop info, and
	/// otherwise the card becomes the menu's selection and a South button event is sent as if
	/// pressed.
	/// </summary>
	public virtual void OnClicked()
	{
		if( BlockOnClick )
			return;
		if (InspectEnabled)
		{
			GWMenuSuperSystem.Inst.LaunchTroopInfoMenu(TroopId);
			return;
		}
		
		Menu.SelectedElement = this;
		Menu.OnControllerEvent(new ControllerEvent(GameController.Buttons.South));
	}

	/// <summary>
	/// Left empty, so the base GWButton press handling does not run; clicks are handled only
	/// through OnClicked.
	/// </summary>
	protected override void OnPress(bool isDown)
	{
	}
}
