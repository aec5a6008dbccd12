/*
 * Builds a layered 2D character from per-part UITexture slots indexed by PartIndex, plus an
 * optional pet image, all driven by AvatarData. SetData copies the appearance fields and reruns
 * Init when any of them changed. While LinkedToHero is set, Start and every Update re-read
 * GWGameState.Inst.UserData, so the avatar follows the player's edits. Init places and scales the
 * transform, starts one load coroutine per visible part and one for the pet, then reveals the
 * textures once PartsLoadingCount is zero and the pet is done. FixupTexture sizes and offsets each
 * part from its atlas entry, and the clip methods later trim parts by a fraction.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Avatar : MonoBehaviour {

	/// <summary>
	/// Indexed by (int)Races, so each array needs an entry per race. FixupTexture subtracts the X
	/// value from a male helmet's X offset and adds the Y value to its scaled Y offset.
	/// </summary>
	public float[] MaleHelmXOffsets = new float[] { 40f, 105f, 40f, 40f, 40f, 40f, 95f, 40f };
	public float[] MaleHelmYOffsets = new float[] { 0f, 60f, 0f, 0f, 20f, 0f, 60f, 0f };
	
	/// <summary>
	/// Used only for male armour, where FixupTexture takes the race's value directly as the part's
	/// offset.
	/// </summary>
	public float[] MaleArmourXOffsets = new float[] {40f, 40f, 40f, 40f, 40f, 40f, 40f, 40f};
	public float[] MaleArmourYOffsets = new float[] {-20f, -20f, -20f, -20f, -20f, -20f, -20f, -20f};

    /// <summary>
    /// Local Y of the pet texture, indexed by (int)Gender: 870 for Male, 800 for Female.
    /// </summary>
    protected float[] PetOffsets = new float[] { 870f, 800f };
	
	/// <summary>
	/// Raised at the start of each LoadPartTexture run and lowered at its end. Zero means no part
	/// is mid-load, which the reveal and clip coroutines wait for.
	/// </summary>
	public int PartsLoadingCount = 0;
	
	public enum Genders
	{
		Male = 0,
		Female = 1,
		Count = 2
	};
	public enum Races
	{
		Elf = 0,
		Gurakk = 1,
		Human = 2,
		Naga = 3,
		Raksha = 4,
		Wargare = 5,
		Dwarf = 6,
		Lapina = 7,
		Count = 8
	};
	/// <summary>
	/// Index into Textures, TexturesShouldBeVisible and PartIndexRotated, in the order LoadSkins
	/// walks them, so Textures needs a slot for every member below Count.
	/// </summary>
	public enum PartIndex {
		HairBehindBase = 0,
		FacialBack = 1,
		Base = 2,
		Armour = 3,
		HairBack = 4,
		Head = 5,
		HairFront = 6,
		HeadGear = 7,
		FacialFront = 8,
		EarsFront = 9,
		Count = 10
	};

	
	public static string GetGenderChar( Genders gender ) {
		return (gender == Genders.Male ? "M" : "F");
	}
	
	/// <summary>
	/// Gender letter plus the one-based race number, with "_n" appended only for a positive
	/// raceAlt. For example, Male Naga with raceAlt 2 gives "M4_2", and with raceAlt 0 gives "M4".
	/// </summary>
	public static string GetGenderRaceId( Genders gender, Races race, int raceAlt = 0 ) {
		return string.Format( "{0}{1}", GetGenderChar( gender ), (int)race + 1) + (raceAlt > 0 ? string.Format( "_{0}", raceAlt ) : string.Empty);
	}
	
	/// <summary>
	/// Formats the enum name rather than the letter, so Female with armour 3 gives "Female3".
	/// </summary>
	public static string GetGenderArmour( Genders gender, int armour ) {
		return string.Format( "{0}{1}", gender, armour);
	}
	
	public static string GetGenderArmorId( Genders gender, string fileBase ) {
		return string.Format( "{0}{1}", GetGenderChar( gender ), fileBase);
	}
	
	private string GenderChar { get { return GetGenderChar( this.Gender ); } }
	private string GenderRaceId { get { return GetGenderRaceId( this.Gender, this.Race, this.RaceAlt ); } }
	private string GenderArmor { get { return GetGenderArmour( this.Gender, this.Armor ); } }
	private string GenderArmorId { get { return GetGenderArmorId( this.Gender, this.CurrentSkin.FileBase ); } }
	/// <summary>
	/// Falls back to the body armour's id when no helmet skin has been resolved.
	/// </summary>
	private string GenderHelmetId { get { return ( this.CurrentHelmetSkin != null ? GetGenderArmorId( this.Gender, this.CurrentHelmetSkin.FileBase ) : this.GenderArmorId ); } }
	
    /// <summary>
    /// Depends only on the helmet id: -1 means no helmet. Any other value shows HeadGear and hides
    /// the hair parts and EarsFront.
    /// </summary>
    public bool ShowHelmet {
        get { return ( this.CostumeHelmet != -1 ); }
    }

	private int _Helmet = -1;
	/// <summary>
	/// An id of 1 is stored as 0. For any id other than -1 the matching AvatarSkin is looked up;
	/// Array.Find yields null when none matches, and LoadPartTexture then loads nothing for
	/// HeadGear.
	/// </summary>
	public int CostumeHelmet {
		get { return this._Helmet; }
		set {
			if( value == 1 )
				value = 0;
			
			if( this._Helmet != value ) {
				this._Helmet = value;
				if( this._Helmet != -1 ) {
					this.CurrentHelmetSkin = System.Array.Find( GWGameState.Inst.WorldData.AvatarSkins, el => el.Id == value );
				}
			}
		}
	}
	
	private int _Armor = -1; //DEFAULT ARMOR ID
	/// <summary>
	/// An id of 1 is folded into 0. The id is kept only if an AvatarSkin with it exists.
	/// CurrentSkin takes the lookup result either way, so a missing id leaves it null while _Armor
	/// keeps the old id.
	/// </summary>
	public int Armor {
		get { return this._Armor; }
		set {
			if( value == 1 )
				value = 0;
			
			if( this._Armor != value ) {
				this.CurrentSkin = System.Array.Find( GWGameState.Inst.WorldData.AvatarSkins, el => el.Id == value );
				if( this.CurrentSkin != null ) {
					this._Armor = value;
				}
			}
		}	
	}
	
	public int PetId = -1;
		
	public Dictionary<string, List<PartInfo>> PartsDict = new Dictionary<string, List<PartInfo>>();
	
	public float AvatarHelmYMult = 1.75f;

	/// <summary>
	/// Compares each incoming field with the current one and sets invalidateSkins on any
	/// difference. Init runs only when something changed and calledFromInit is false, because the
	/// Init overloads call this themselves before loading and would otherwise re-enter Init.
	/// </summary>
	public void SetData( AvatarData data, bool calledFromInit = false ) {
		bool invalidateSkins = false;
		
		var gender = data.Gender;
		// Dwarves are forced to Male and Lapina to Female before comparing, so such data never
		// registers as a gender change on its own.
		if( data.Race == Races.Dwarf && gender == Genders.Female ) {
			gender = Genders.Male;
		}
		else if( data.Race == Races.Lapina && gender == Genders.Male ) {
			gender = Genders.Female;
		}
		if( gender != this.Gender ) {
			this.Gender = gender;
			invalidateSkins = true;
		}
		if( data.Race != this.Race ) {
			this.Race = data.Race;
			if( this.Race == Races.Dwarf && this.Gender == Genders.Female ) {
				this.Gender = Genders.Male;
			}
			else if( this.Race == Races.Lapina && this.Gender == Genders.Male ) {
				this.Gender = Genders.Female;
			}
			invalidateSkins = true;
		}
		var armor = ( data.CostumeArmor == 1 ? 0 : data.CostumeArmor );
		if( armor != this.Armor ) {
			this.Armor = armor;
			// The setter can reject an id with no matching skin, so a redraw is requested only
			// when Armor actually took the new value.
			invalidateSkins |= ( this.Armor == armor );
		}
		// The incoming value is compared after folding 1 into 0, matching what the setter stores,
		// so a repeated 1 is not seen as a change.
		if( ( data.CostumeHelmet == 1 ? 0 : data.CostumeHelmet ) != this.CostumeHelmet ) {
			this.CostumeHelmet = data.CostumeHelmet;
			invalidateSkins = true;
		}
		if( data.FaceFeature != this.FaceFeature ) {
			this.FaceFeature = data.FaceFeature;
			invalidateSkins = true;
		}
		if( data.FaceFeatureColor != this.FaceFeatureColor ) {
			this.FaceFeatureColor = data.FaceFeatureColor;
			invalidateSkins = true;
		}
		if( data.Hair != this.Hair ) {
			this.Hair = data.Hair;
			invalidateSkins = true;
		}
		if( data.HairColor != this.HairColor ) {
			this.HairColor = data.HairColor;
			invalidateSkins = true;
		}
		if( data.RaceAlt != this.RaceAlt ) {
			this.RaceAlt = data.RaceAlt;
			invalidateSkins = true;
		}
		if( data.PetId != this.PetId ) {
			this.PetId = data.PetId;
			invalidateSkins = true;
		}
		if( invalidateSkins && !calledFromInit ) {
			this.Init();
		}
	}
	
	public void SetToUserData( GWUserData userData, bool calledFromInit ) {
		this.LinkedUserData = userData;
		
		// The linked user data is recorded even when it or its AvatarData is null; in that case
		// the avatar keeps its current look.
		if( userData == null || userData.AvatarData == null )
			return;
		this.SetData( userData.AvatarData, calledFromInit );
	}
		
	public Genders Gender = Genders.Male;
	public Races Race = Races.Naga;
	public int FaceFeature = 0;
	public int FaceFeatureColor = 0;
	public int Hair = 0;
	public int HairColor = 0;
	public int RaceAlt = 0;

	/// <summary>
	/// Captured from the first Init's scale argument. Later parameterless Init calls reuse it,
	/// because the transform's scale already includes GlobalAvatarScaleMultiplier and would shrink
	/// again on each call.
	/// </summary>
	public float? InitialScale;
	
	public UITexture[] Textures;
	private bool[] TexturesShouldBeVisible;
	public UITexture PetTexture;
	protected bool PetShouldBeVisible = false;
	protected bool PetLoaded = false;
	
	/// <summary>
	/// Per-part flag copied from the atlas entry, telling the clip methods to trim along width
	/// instead of height.
	/// </summary>
	public bool[] PartIndexRotated;
	
	public AvatarSkin CurrentSkin {get; private set;}
	public AvatarSkin CurrentHelmetSkin {get; private set;}
	
	public bool LinkedToHero = true;
	public GWUserData LinkedUserData { get; private set; }
	
	private void Awake() {
		this.PartIndexRotated = new bool[(int)PartIndex.Count];
	}
	
	private void Start() {
		if( this.LinkedToHero ) {
			this.SetToUserData( GWGameState.Inst.UserData, false);
		}
	}
	
	/// <summary>
	/// Polls the hero's data every frame; SetData reruns Init only when a field differs.
	/// </summary>
	private void Update() {
		if (this.LinkedToHero) {
			this.SetToUserData( GWGameState.Inst.UserData, false);
		}
	}

	private bool Inited {
		get; set;
	}
	
	public void Init() {
		this.Init( this.transform.parent, this.transform.localPosition.x, this.transform.localPosition.y, this.InitialScale.HasValue ? this.InitialScale.Value : this.transform.localScale.x );
	}
	
	public void Init( AvatarData avatarData ) {
		this.LinkedToHero = false;
		this.SetData( avatarData, true );
		this.Init( this.transform.parent, this.transform.localPosition.x, this.transform.localPosition.y, this.InitialScale.HasValue ? this.InitialScale.Value : this.transform.localScale.x );
	}
	
	public void Init( AvatarData avatarData, Transform parent, float xPosition, float yPosition, float scale ) {
		this.LinkedToHero = false;
		this.SetData( avatarData, true );
		this.Init( parent, xPosition, yPosition, scale );
	}
	
	public void Init( GWUserData userData, Transform parent, float xPosition, float yPosition, float scale = 1f ) {
		this.LinkedToHero = false;
		this.SetToUserData( userData, true );
		this.Init( parent, xPosition, yPosition, scale );
	}
	
	public void Init( Transform parent, float xPosition, float yPosition, float scale ) {

		if( !this.InitialScale.HasValue ) {
			this.InitialScale = scale;	
		}

		// Allocated once, sized to Textures, and reused on later reloads.
		if( this.TexturesShouldBeVisible == null ) {
			this.TexturesShouldBeVisible = new bool[this.Textures.Length];	
		}

		// Passing true lets SetData update the fields without calling back into Init.
		if( this.LinkedToHero ) {
			this.SetToUserData( GWGameState.Inst.UserData, true );
		}
		this.transform.parent = parent;
		this.transform.position = Vector3.zero;
		this.transform.localPosition = new Vector3( xPosition, yPosition );
		this.transform.localScale = new Vector3( scale, scale, scale ) * GlobalAvatarScaleMultiplier;
		this.transform.localRotation = Quaternion.identity;

		// With no resolved body skin no parts load, and the wait below ends as soon as the pet is
		// done.
		if( this.CurrentSkin != null ) {
			this.LoadSkins();
		}
		this.LoadPetImage();
		// The coroutines started above run synchronously up to their first yield.
		// PartsLoadingCount is therefore already raised and PetLoaded already cleared before this
		// wait first checks them.
		GWGameState.Inst.StartCoroutine(this.ShowSkinsOnLoadComplete());
	}
	
	private IEnumerator ShowSkinsOnLoadComplete() {
		while( !this.DoneLoadingParts() || !this.PetLoaded ) {
			yield return null;
		}
		ShowSkinTextures();
		yield break;
	}
	
	/// <summary>
	/// Each part's active state follows its TexturesShouldBeVisible flag. The pet widget is
	/// activated whenever it exists.
	/// </summary>
	private void ShowSkinTextures() {
		for( var i = 0; i < this.Textures.Length; i++ ) {
			if( this.Textures[i] != null ) {
				this.Textures[i].gameObject.SetActive( this.TexturesShouldBeVisible[i] );
			}
		}

		if( this.PetTexture != null ) {
			this.PetTexture.gameObject.SetActive( true );
		}
	}
	
	private void HideSkinTextures() {
		for( var i = 0; i < this.Textures.Length; i++ ) {
			if( this.Textures[i] != null) {
				this.Textures[i].gameObject.SetActive( false );
			}
		}
	}
	
	public void LoadSkins() {
		for( var i = PartIndex.HairBehindBase; i < PartIndex.Count; i++ ) {
			this.InitPart( i );
		}
	}
	
	/// <summary>
	/// Hair parts need no helmet and Hair other than -1. EarsFront needs no helmet, HeadGear needs
	/// one, and the facial parts need FaceFeature other than -1. All other parts always show.
	/// </summary>
	private void InitPart( PartIndex part ) {
		var shouldShow = true;	
	    var index = (int)part;
		if( part == PartIndex.HairBack || part == PartIndex.HairFront || part == PartIndex.HairBehindBase ) {
			shouldShow = !this.ShowHelmet && this.Hair != -1;
		}
		else if( part == PartIndex.EarsFront ) {
			shouldShow = !this.ShowHelmet;
		}
		else if (part == PartIndex.HeadGear ) {
			shouldShow = this.ShowHelmet;
		}
		else if( part == PartIndex.FacialBack || part == PartIndex.FacialFront ) {
			shouldShow = this.FaceFeature != -1;
		}

		// Set before loading so that ShowSkinTextures keeps skipped parts hidden; load or fixup
		// failures clear it later.
		this.TexturesShouldBeVisible[index] = shouldShow;
		
		if( shouldShow ) {
			GWMaster.Inst.StartCoroutine( this.LoadPartTexture( part ) );
		}		
	}
	
	private IEnumerator LoadPartTexture( PartIndex part ) {
		this.PartsLoadingCount++;
		int partIndex = (int)part;
		
		var isArmor = ( part == PartIndex.Armour || part == PartIndex.HeadGear );
		var isHelmet = ( part == PartIndex.HeadGear );
		
		// The counter was already raised above, so it must drop again before leaving.
		if( isHelmet && this.CurrentHelmetSkin == null ) {
			this.PartsLoadingCount--;
			yield break;
		}
		
		// The slot stays inactive while loading and is reactivated by ShowSkinTextures.
		this.Textures[(int)partIndex].gameObject.SetActive(false);
		
		var directory = ( part == Avatar.PartIndex.Armour ? "Armour" : ( part == PartIndex.HeadGear ? "HeadGear" : "Base" ) );
		// Every non-armour part reads the same race file, for example ".../Avatar/Base/M4.png" for
		// a male Naga. The part is picked inside that file by a style name such as "HairFront_3"
		// for Hair 3.
		string partName = ( isArmor ? ( isHelmet ? this.GenderHelmetId : this.GenderArmorId ) : this.GenderRaceId );
		var textureName = string.Format("Graphics/{0}/Avatar/{1}/{2}.png",GWAssetManager.ASSETS_QUALITY,directory,partName);
		var partStyle = GetPartStyleName( part );

		// The tint is set before the texture loads; only hair and facial parts are tinted.
		SetPartColor( part );
		yield return Textures[(int)partIndex].SetTextureName(textureName, partStyle, false, true);
		
		// FixupTexture returns false when no atlas or entry matches, and the part is then hidden.
		if(!this.FixupTexture( part ) ) {
			this.TexturesShouldBeVisible[partIndex] = false;
			if( this.Textures[partIndex] != null ) {
				this.Textures[partIndex].gameObject.SetActive(false);
			}
		}
		
		yield return null;
		this.PartsLoadingCount--;
	}
	 
	protected Coroutine LoadPetImage() {
		return GWGameState.Inst.StartCoroutine(LoadPetImageAsync());
	}
	
	protected IEnumerator LoadPetImageAsync() {
		
		this.PetLoaded = false;
		this.PetShouldBeVisible = false;
		
		this.PetTexture.gameObject.SetActive(false);
		// Ids below PetData.START_PET_ID_INDEX, including the default -1, mean no pet. The texture
		// is cleared and PetLoaded is set so the reveal wait does not stall.
		var petData = this.PetId >= PetData.START_PET_ID_INDEX ? PetDataMgr.Inst.GetPetData( this.PetId ) : null;
		if( petData == null ) {
            this.PetTexture.mainTexture = null;
			this.PetLoaded = true;
			yield break;
		}

		var petFileBase = petData.FileBase;
		var filePath = HelperFunctions.GetPetTextureFilePath( petFileBase );
			
		yield return this.PetTexture.SetTextureName(
			filePath,
			petFileBase,
			false,
			true,
			default(Rect),
			()=>{
				this.PetTexture.FitInWidget(
					filePath,
					petFileBase,
					GWTextureManager_UITextureExtensions.HorizontalAnchor.Center,
					GWTextureManager_UITextureExtensions.VerticalAnchor.Bottom,
					true);
				});

        // Only Y is overridden, from PetOffsets by gender; X and Z keep their values.
        var pos = this.PetTexture.transform.localPosition;
        pos.y = PetOffsets[(int)this.Gender];
        this.PetTexture.transform.localPosition = pos;
        

		// Stays false if loading produced no texture.
		this.PetShouldBeVisible = this.PetTexture.mainTexture != null;
		this.PetLoaded = true;
	}

	/// <summary>
	/// Builds the atlas entry name. Facial and hair parts append their index (FaceFeature 2 gives
	/// "FacialFront_2"), and a Lapina head under a helmet uses "Head_1". Every other part uses the
	/// bare enum name, such as "Base".
	/// </summary>
	private string GetPartStyleName(PartIndex part) {
		var name = string.Empty;
		
		if(part == PartIndex.FacialBack || part == PartIndex.FacialFront ) {
			name = string.Format( "{0}_{1}", part.ToString(), this.FaceFeature );
		}
		else if(part == PartIndex.Head) {
			if(this.Race == Races.Lapina && this.ShowHelmet) {
				name = string.Format( "{0}_1", part.ToString() );
			} 
			else {
				name = part.ToString();
			}
		}
		else if( part == PartIndex.HairBehindBase || part == PartIndex.HairBack || part == PartIndex.HairFront ) {
			name = string.Format( "{0}_{1}", part.ToString(), this.Hair );
		}
		else {
			name = part.ToString();
		}
		return name;
	}

	private void SetPartColor( PartIndex part ) {
		switch( part ) {
			case PartIndex.HairBehindBase:
			case PartIndex.HairBack:
			case PartIndex.HairFront:
				// AVATAR_COLORS is indexed directly by the colour value, so the value must be
				// within the array.
				this.Textures[ (int)part ].color = AvatarData.AVATAR_COLORS[ this.HairColor ];
				break;
			case PartIndex.FacialBack:
			case PartIndex.FacialFront:
				this.Textures[ (int)part ].color = AvatarData.AVATAR_COLORS[ this.FaceFeatureColor ];
				break;
		}
	}

	public bool DoneLoadingParts() {
		return (this.PartsLoadingCount == 0);
	}
	
	/// <summary>
	/// Looks up the loaded texture's atlas and the entry named by GetPartStyleName, then sizes the
	/// widget to the entry and positions it. It returns false with no atlas, and when the entry is
	/// missing it also hides the part.
	/// </summary>
	private bool FixupTexture( PartIndex part ) {
		var success = false;
		var texture = this.Textures[(int)part];
		var atlas = GWTextureManager.Inst.FindTextureAtlas(texture.mainTexture);
		if( atlas != null ) {
			var partStyleName = GetPartStyleName( part );
			var entry =  atlas.Entries.Find( e => e.Name == partStyleName );
			if( entry != null ) {
				
				var scale = 1.0f;
				if( part == Avatar.PartIndex.HeadGear && this.CurrentHelmetSkin != null) {
					// Helmet id 11 on a male Gurakk is drawn at 0.75 of the entry's size.
					if( this.CurrentHelmetSkin.Id == 11 && this.Race == Avatar.Races.Gurakk && this.Gender == Avatar.Genders.Male) {
						scale = 0.75f;
					}
				}
				
				texture.SetDimensions((int)(entry.ScaledWidth * scale), (int)(entry.ScaledHeight * scale));

				var xOffset = 0.0f;
				var yOffset = 0.0f;

				if( part == Avatar.PartIndex.HeadGear && this.CurrentHelmetSkin != null ) {
					if( this.Gender == Avatar.Genders.Male ) {
						var raceXOffset = this.MaleHelmXOffsets[(int)this.Race];
						var raceYOffset = this.MaleHelmYOffsets[(int)this.Race];

						if( this.CurrentHelmetSkin.Id == 13 ) {
							switch( this.Race ) {
								case Races.Raksha:
									raceXOffset -= 10;
									raceYOffset -= 65;
								break;
								case Races.Gurakk:
									raceYOffset -= 30;
								break;
							}
						}
						else if( this.CurrentHelmetSkin.Id == 8 ) {
							switch( this.Race ) {
								case Races.Raksha:
									raceYOffset -= 30;	
									break;
							}
						}
						else if( this.CurrentHelmetSkin.Id == 11 ) {
							switch( this.Race ) {
								case Races.Gurakk:
									raceXOffset -= 170;
									raceYOffset += 40;
								break;
							}
						}

						// Example: for a male Naga the race offsets are 40 and 0. A helmet with
						// HelmXOffset_Male 100 and HelmYOffset_Male 20 gives xOffset 100 - 40 = 60
						// and yOffset 20 * 1.75 + 0 = 35.
						xOffset = ( this.CurrentHelmetSkin.HelmXOffset_Male - raceXOffset );
						yOffset = ( this.CurrentHelmetSkin.HelmYOffset_Male * this.AvatarHelmYMult + raceYOffset );
					}
					else {
						// Female helmets start from zero race offsets. Elf, Human and Gurakk shift
						// X by -10 before the helmet's own female offsets are added.
						var raceXOffset = 0.0f;
						var raceYOffset = 0.0f;

						switch( this.Race ) {
							case Races.Elf:
							case Races.Human:
							case Races.Gurakk:
								raceXOffset -= 10;
								break;
						}

						xOffset = ( this.CurrentHelmetSkin.HelmXOffset_Female + raceXOffset );
						yOffset = ( this.CurrentHelmetSkin.HelmYOffset_Female + raceYOffset );
					}
				}
				else if( part == Avatar.PartIndex.Armour && this.Gender == Avatar.Genders.Male ) {
					// Male armour is narrowed by 20 pixels after SetDimensions, then offset from
					// the per-race armour tables.
					texture.width -= 20;
					xOffset = this.MaleArmourXOffsets[(int)this.Race];
					yOffset = this.MaleArmourYOffsets[(int)this.Race];
				}

				this.PartIndexRotated[(int)part] = entry.Rotated;
				// A rotated entry is lowered by its scaled width; ClipTorsoPctAsync adds that
				// amount back when comparing parts.
				if (entry.Rotated) {
					yOffset += entry.ScaledWidth;	
				}
				
				if (texture != null) {
					// Example: FrameX 20, FrameY 10, FrameHeight 90, Scale 2, xOffset 40, yOffset
					// -20 gives x = -10 + 40 = 30 and y = 100 / 2 + 20 = 70.
					texture.transform.localPosition = new Vector3(-(entry.FrameX / entry.Scale) + xOffset, ((entry.FrameY + entry.FrameHeight) / entry.Scale) - yOffset, 0f);
				}
				
				success = true;
			}
			else {
				this.TexturesShouldBeVisible[(int)part] = false;
				this.Textures[(int)part].gameObject.SetActive(false);
			}
		}
		return success;
	}
	
	/// <summary>
	/// Same lookup as FixupTexture; returns null when no atlas or entry matches.
	/// </summary>
	private GWTextureAtlas.Entry GetTextureAtlasEntry( PartIndex part ) {
		GWTextureAtlas.Entry entry = null;
		var texture = this.Textures[(int)part];
		var atlas = GWTextureManager.Inst.FindTextureAtlas(texture.mainTexture);
		if( atlas != null ) {
			var partStyleName = GetPartStyleName( part );
			entry =  atlas.Entries.Find( e => e.Name == partStyleName );
		}
		return entry;
	}
	
	public void ClipPartPct(PartIndex part, float percent, bool trimFromRightSide = false) {
		GWGameState.Inst.StartCoroutine( ClipPartPctAsync( part, percent, trimFromRightSide ) );
	}
	
	/// <summary>
	/// Waits for all part loads so the clip applies to the final uvRect and size.
	/// </summary>
	private IEnumerator ClipPartPctAsync( PartIndex part, float percent, bool trimFromRightSide ) {
		while( !this.DoneLoadingParts() ) {
			yield return null;
		}
		
		var partTexture = this.Textures[(int)part];
		var partRotated = this.PartIndexRotated[(int)part];
		
		this.ClipTexturePct( partTexture, percent, partRotated, trimFromRightSide );
	}
	
	public void ClipTorsoPct(float percent) {
		GWGameState.Inst.StartCoroutine( this.ClipTorsoPctAsync( percent ) );
	}

	/// <summary>
	/// Clips Base by percent and Armour by a scaled percent, so both cut off at the same height
	/// even though Armour starts lower and is shorter.
	/// </summary>
	private IEnumerator ClipTorsoPctAsync( float percent ) {
		while( !this.DoneLoadingParts() ) {
			yield return null;
		}

		var baseTexture = this.Textures[(int)PartIndex.Base];
		var armorTexture = this.Textures[(int)PartIndex.Armour];
		
		var baseTextureRotated = this.PartIndexRotated[(int)PartIndex.Base];
		var armorTextureRotated = this.PartIndexRotated[(int)PartIndex.Armour];

		var baseEntry = this.GetTextureAtlasEntry( PartIndex.Base );
		var armourEntry = this.GetTextureAtlasEntry( PartIndex.Armour );

		// Adds back the ScaledWidth that FixupTexture subtracted for rotated parts, so both parts
		// are compared by their unshifted local Y.
		var baseLocalY = baseTexture.transform.localPosition.y + ( ( baseEntry != null && baseTextureRotated ) ? ( baseEntry.ScaledWidth ) : 0 );
		var armourLocalY = armorTexture.transform.localPosition.y + ( ( armourEntry != null && armorTextureRotated ) ? ( armourEntry.ScaledWidth ) : 0 );

		var baseTextureSizeHeight = ( baseTextureRotated ? baseTexture.localSize.x : baseTexture.localSize.y );
		var armorTextureSizeHeight = (armorTextureRotated ? armorTexture.localSize.x : armorTexture.localSize.y );

		var heightDifference = baseLocalY - armourLocalY;
		// Example: base Y 0, armour Y -20, base height 200, armour height 90 gives
		// heightDifference 20 and ratio 90 / 180 = 0.5. A percent of 0.6 then clips armour to 0.3.
		var sizeRatio = armorTextureSizeHeight / ( baseTextureSizeHeight - heightDifference );

		this.ClipTexturePct( baseTexture, percent, baseTextureRotated );
		this.ClipTexturePct( armorTexture, percent * sizeRatio, armorTextureRotated );
	}
	
	/// <summary>
	/// Keeps the given fraction of the texture by shrinking both its uvRect and its pixel size.
	/// Rotated parts trim the width axis and the others trim the height axis.
	/// </summary>
	private void ClipTexturePct(UITexture texture, float percent, bool textureRotated = false, bool trimFromRightSide = false) {
		
		var baseRect = texture.uvRect;
		if( textureRotated ) {
			var baseWidth = baseRect.width;
			baseRect.width *= percent;
			
			var remainder = baseWidth * ( 1.0f - percent );
			baseRect.x += trimFromRightSide ? 0 : remainder;
			texture.uvRect = baseRect;
			
			var width = (int)(texture.width * percent);
			var position = texture.cachedTransform.localPosition;
			var remainderTrim = ( texture.width - width );
			position.y += trimFromRightSide ? 0 : remainderTrim;
            texture.transform.localPosition = position;
			texture.width = width;	
		}
		else {
			var baseHeight = baseRect.height;
			baseRect.height *= percent;
			
			var remainder = baseHeight * ( 1.0f - percent );
			// By default the UV origin moves up by the removed share, dropping the image's bottom
			// rows. With trimFromRightSide the origin stays put and the widget is moved down by
			// the removed pixels instead. Example: height 200 at 0.75 gives height 150 and a
			// 50-pixel move.
			baseRect.y += trimFromRightSide ? 0 : remainder;
			texture.uvRect = baseRect;
			
			var height = (int)(texture.height * percent);
			var position = texture.cachedTransform.localPosition;
			var remainderTrim =  ( texture.height - height );
			position.y -= trimFromRightSide ? remainderTrim : 0;
			texture.cachedTransform.localPosition = position;
			texture.height = height;	
		}
	}
	
	private void ClipTexturePixels(UITexture texture, float pixels) {
	}
	
	/// <summary>
	/// Adds to each depth rather than setting it, so repeated calls keep raising the avatar.
	/// </summary>
	public void SetDepth(int baseDepth) {
		foreach ( var texture in this.Textures ) {
			texture.depth += baseDepth;
		}
		this.PetTexture.depth += baseDepth;
	}
	
	/// <summary>
	/// Sets only the part textures; PetTexture keeps its own alpha.
	/// </summary>
	public float Alpha {
		set {
			foreach ( var texture in this.Textures ) {
				texture.alpha = value;
			}
		}	
	}
	
	public class PartInfo
	{
		public PartIndex Part;
		public float X;
		public float Y;
	}
	
	/// <summary>
	/// Multiplies the scale passed to Init, so a scale of 2 gives a localScale of 0.5.
	/// </summary>
	public const float GlobalAvatarScaleMultiplier = 0.25f;
}
