using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Asset paths and asset look-ups. Textures live under GWAssetManager.ASSET_GRAPHICS_QUALITY_PATH
/// ("Graphics/{quality}/"), one atlas per file: "{folder}/{name}.png", with entries named by file
/// base. The quality can change at start-up, so every path is built when it is asked for.
/// </summary>
public static partial class HelperFunctions
{
  private static string GraphicsPath( string relativePath )
  {
    return GWAssetManager.ASSET_GRAPHICS_QUALITY_PATH + relativePath;
  }

  #region Troops, spells and pets

  public static string GetTroopTextureFilePath( string fileBase )
  {
    return GraphicsPath( "Troops/" + fileBase + ".png" );
  }

  /// <summary>
  /// Cards show a crop of the same art (see CalculateTroopImageUV); hero backdrops live beside the
  /// troops under their "HeroBackdrop_" file bases.
  /// </summary>
  public static string GetTroopCardTextureFilePath( string fileBase )
  {
    return GetTroopTextureFilePath( fileBase );
  }

  public static string GetHeroBackdropTextureName( string kingdomFileBase )
  {
    return "HeroBackdrop_" + kingdomFileBase;
  }

  public static string GetSpellCardTextureFilePath( string spellFileBase )
  {
    return GraphicsPath( "Spells/Cards/" + spellFileBase + ".png" );
  }

  public static string GetPetTextureFilePath( string fileBase )
  {
    return GraphicsPath( "Pets/" + fileBase + ".png" );
  }

  public static string GetPetCardTextureFilePath( string fileBase )
  {
    return GetPetTextureFilePath( fileBase );
  }

  /// <summary>
  /// The pet icon atlas (food, rescue and lock icons), or with backgrounds the atlas of pet card
  /// backgrounds.
  /// </summary>
  public static string GetPetFilePath( bool backgrounds = false )
  {
    return GraphicsPath( backgrounds ? "PetIcons/Backgrounds.png" : "PetIcons/Icons.png" );
  }

  /// <summary>
  /// Offer art replaces a troop's art in offers when the asset listing has it.
  /// </summary>
  public static string GetOfferTroopFilePath( string troopFileBase )
  {
    return GraphicsPath( "Offers/" + GetOfferTroopFileBase( troopFileBase ) + ".png" );
  }

  public static string GetOfferTroopFileBase( string troopFileBase )
  {
    return troopFileBase + "_Offer";
  }

  public static string GetRoomCardTextureFilePath( string fileBase )
  {
    return GraphicsPath( "Rooms/" + fileBase + ".png" );
  }

  #endregion

  #region Kingdoms and shields

  public static string GetBackgroundTextureFilePath( string fileBase )
  {
    return GraphicsPath( "Background/" + fileBase + ".png" );
  }

  /// <summary>
  /// Event and game-mode shields share one atlas; kingdom shields have one atlas per map.
  /// </summary>
  public static string GetShieldTextureFilePath( bool minigameShield, int mapIndex = 0 )
  {
    if ( minigameShield )
      return GraphicsPath( "MinigameShields.png" );
    return GraphicsPath( string.Format( "KingdomShields{0}.png", mapIndex ) );
  }

  public static string GetKingdomShieldTextureFilePath( KingdomData kingdomData )
  {
    return GetShieldTextureFilePath( false, kingdomData != null ? kingdomData.MapIndex : 0 );
  }

  public static string GetKingdomShieldTextureFilePath( int kingdomId )
  {
    return GetKingdomShieldTextureFilePath( KingdomDataMgr.Inst.GetKingdomData( kingdomId ) );
  }

  public static string GetClassShieldFilePath()
  {
    return GraphicsPath( "Classes.png" );
  }

  public static string GetRuneTextureFilePath()
  {
    return GraphicsPath( "Runes.png" );
  }

  public static string GetRuneTextureFileBase( int runeId )
  {
    return string.Format( "Rune{0:D2}", runeId );
  }

  /// <summary>
  /// The kingdom that stands for a mana colour, the same one the mastery choice cards show.
  /// </summary>
  public static string GetKingdomFileBaseForManaColour( GemColor colour )
  {
    return MasteryCard.GetMasteryChoiceBackground( colour ).Substring( GetHeroBackdropTextureName( string.Empty ).Length );
  }

  /// <summary>
  /// The first used kingdom whose troop type is the given one, or the Broken Spire when none is.
  /// </summary>
  public static string GetKingdomFileBaseForTroopType( string troopType )
  {
    KingdomData[] kingdoms = KingdomDataMgr.Inst.KingdomData;
    if ( kingdoms != null )
    {
      for ( int i = 0; i < kingdoms.Length; i++ )
      {
        KingdomData kingdom = kingdoms[i];
        if ( kingdom != null && kingdom.Used && string.Equals( kingdom.KingdomTroopType, troopType, StringComparison.OrdinalIgnoreCase ) )
          return kingdom.FileBase;
      }
    }
    KingdomData fallback = KingdomDataMgr.Inst.GetKingdomData( KingdomIds.BrokenSpire );
    return fallback != null ? fallback.FileBase : string.Empty;
  }

  /// <summary>
  /// The ids of the kingdoms whose after-battle rune table gives this traitstone.
  /// </summary>
  public static int[] GetKingdomListForTraitstone( int traitstoneId )
  {
    List<int> kingdomIds = new List<int>();
    Dictionary<string, int[]> runeTable = GWGameState.Inst.EconomyModel.Rune_AfterBattleKingdomData;
    if ( runeTable != null )
    {
      foreach ( KeyValuePair<string, int[]> entry in runeTable )
      {
        int kingdomId;
        if ( entry.Value != null && Array.IndexOf( entry.Value, traitstoneId ) >= 0 && int.TryParse( entry.Key, out kingdomId ) )
          kingdomIds.Add( kingdomId );
      }
    }
    kingdomIds.Sort();
    return kingdomIds.ToArray();
  }

  /// <summary>
  /// A kingdom with a music state of its own ("EVENT_" and its upper-cased file base) plays that;
  /// every other kingdom plays the normal battle music.
  /// </summary>
  public static GWMusicStateManager.eState GetKingdomMusicState( string kingdomFileBase )
  {
    GWMusicStateManager.eState state;
    if ( !string.IsNullOrEmpty( kingdomFileBase )
      && Enum.TryParse( "EVENT_" + kingdomFileBase.ToUpperInvariant(), out state ) )
      return state;
    return GWMusicStateManager.eState.EVENT_GAME;
  }

  #endregion

  #region Menus, shop and events

  public static string GetCommonRewardsFilePath()
  {
    return GraphicsPath( "CommonRewards.png" );
  }

  public static string MENU_ICONS_FILE_PATH
  {
    get { return GraphicsPath( "MenuIcons/MenuIcons.png" ); }
  }

  public static string GetShopIconTextureFilePath()
  {
    return GraphicsPath( "Shop/Shop_Icons.png" );
  }

  public static string GetShopBackgroundTextureFilePath()
  {
    return GraphicsPath( "Shop/Shop_Backgrounds.png" );
  }

  public static string GetIngotsFilePath()
  {
    return GraphicsPath( "Ingots/Ingots.png" );
  }

  /// <summary>
  /// The live event atlas (icons and event art), or otherwise the atlas of leaderboard and reward
  /// backgrounds.
  /// </summary>
  public static string GetLiveEventsFilePath( bool eventArt )
  {
    return GraphicsPath( eventArt ? "LiveEvents/LiveEvents.png" : "LiveEvents/LiveEventsBackgrounds.png" );
  }

  public static string GetDelveChoiceFilePath()
  {
    return GraphicsPath( "Delve/Choices/DelveChoices.png" );
  }

  #endregion

  #region Guilds

  public static string GetGuildRankPath()
  {
    return GraphicsPath( "GuildUI/GuildRanks.png" );
  }

  public static string GetGuildRankFileBase( int rank )
  {
    return string.Format( "guild_rank_{0}", rank );
  }

  public static string GetGuildStatuePath()
  {
    return GraphicsPath( "GuildUI/GuildStatues.png" );
  }

  /// <summary>
  /// With no index, the common start of every shield base atlas path (for counting them).
  /// </summary>
  public static string GetGuildShieldBasePath( string shieldIndex = null )
  {
    string prefix = GraphicsPath( "GuildShields/Shield_" );
    return shieldIndex == null ? prefix : prefix + shieldIndex + ".png";
  }

  public static string GetGuildShieldMaskPath( string maskIndex = null )
  {
    string prefix = GraphicsPath( "GuildShields/Mask_" );
    return maskIndex == null ? prefix : prefix + maskIndex + ".png";
  }

  public static string GetGuildShieldEmblemPath()
  {
    return GraphicsPath( "GuildShields/Emblems.png" );
  }

  /// <summary>
  /// Each shield base has its own frame atlas.
  /// </summary>
  public static string GetGuildShieldFramePath( string shieldIndex )
  {
    return GraphicsPath( "GuildShields/Frames_" + shieldIndex + ".png" );
  }

  public static string GetGuildShieldFramePath( int shieldIndex )
  {
    return GetGuildShieldFramePath( shieldIndex.ToString( "000" ) );
  }

  #endregion

  #region Asset listings and versions

  /// <summary>
  /// How many texture atlases the loaded asset listings hold whose path starts with the prefix.
  /// </summary>
  public static int GetNumAtlasesFromAssetBundles( string pathPrefix )
  {
    GWTextureManager textureManager = GWTextureManager.Inst;
    if ( textureManager == null || textureManager.Entries == null || string.IsNullOrEmpty( pathPrefix ) )
      return 0;
    int count = 0;
    foreach ( string filePath in textureManager.Entries.Keys )
    {
      if ( filePath.StartsWith( pathPrefix, StringComparison.Ordinal ) )
        count++;
    }
    return count;
  }

  /// <summary>
  /// How many consecutively numbered entries ("000", "001", ...) put into entryNameFormat the
  /// loaded atlas holds; 0 when the atlas is not loaded.
  /// </summary>
  public static int GetNumSpritesInsideAtlas( string atlasFilePath, string entryNameFormat )
  {
    GWTextureManager.Entry entry = GWTextureManager.Inst != null ? GWTextureManager.Inst.FindEntry( atlasFilePath ) : null;
    if ( entry == null || entry.Atlas == null || entry.Atlas.Entries == null )
      return 0;
    int count = 0;
    while ( entry.Atlas.FindEntry( string.Format( entryNameFormat, count.ToString( "000" ) ) ) != null )
      count++;
    return count;
  }

  public static AssetVersionsEntry GetAssetVersionEntry( AssetsList assetsList, string assetName )
  {
    if ( assetsList == null || assetsList.AssetVersionEntries == null || assetName == null )
      return null;
    AssetVersionsEntry entry;
    return assetsList.AssetVersionEntries.TryGetValue( assetName, out entry ) ? entry : null;
  }

  /// <summary>
  /// The art quality folder, 1 to GWAssetManager.QUALITY_LEVELS, from the longer screen side:
  /// up to 1024 pixels gives 1, up to 1600 gives 2, larger screens the highest.
  /// </summary>
  public static int DetermineAssetsQualityLevel()
  {
    int longSide = Mathf.Max( Screen.width, Screen.height );
    int level = GWAssetManager.QUALITY_LEVELS;
    if ( longSide <= 1024 )
      level = 1;
    else if ( longSide <= 1600 )
      level = 2;
    return Mathf.Clamp( level, 1, GWAssetManager.QUALITY_LEVELS );
  }

  /// <summary>
  /// PC and consoles keep whole bundles loaded; phones and the Switch load assets as needed.
  /// </summary>
  public static bool ShouldLoadAssetsOnStart()
  {
    switch ( GoWApplication.PLATFORM )
    {
      case GoWApplication.Platforms.Steam:
      case GoWApplication.Platforms.PS4:
      case GoWApplication.Platforms.XboxOne:
        return true;
      default:
        return false;
    }
  }

  #endregion
}
