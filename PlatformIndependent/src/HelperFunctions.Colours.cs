using UnityEngine;

/// <summary>
/// Colours for gems, rarities and results, and the NGUI colour markup built from them.
/// </summary>
public static partial class HelperFunctions
{
  public static readonly Color COLOR_VICTORY = new Color32( 0, 221, 37, 255 );
  public static readonly Color COLOR_DEFEAT = new Color32( 230, 40, 40, 255 );

  // The bright tones follow the rune and gem colours of the news bonus blades; the dark tones are
  // the mastery circle tints of the mastery cards.
  private static readonly Color[] GemColorsBright =
  {
    new Color32( 0x42, 0x92, 0xF7, 0xFF ), // Blue
    new Color32( 0x98, 0xD8, 0x5B, 0xFF ), // Green
    new Color32( 0xF0, 0x3C, 0x32, 0xFF ), // Red
    new Color32( 0xF7, 0xD9, 0x41, 0xFF ), // Yellow
    new Color32( 0x9B, 0x4F, 0xD0, 0xFF ), // Purple
    new Color32( 0x7B, 0x59, 0x52, 0xFF ), // Brown
    new Color32( 0xE6, 0xE6, 0xE6, 0xFF ), // Skull
    new Color32( 0xB4, 0x2D, 0x2D, 0xFF ), // Doomskull
  };

  private static readonly Color[] GemColorsDark =
  {
    new Color( 0.07f, 0.05f, 0.48f, 1f ), // Blue
    new Color( 0.05f, 0.46f, 0.22f, 1f ), // Green
    new Color( 0.48f, 0.05f, 0.08f, 1f ), // Red
    new Color( 0.68f, 0.64f, 0.15f, 1f ), // Yellow
    new Color( 0.42f, 0.05f, 0.46f, 1f ), // Purple
    new Color( 0.42f, 0.24f, 0.11f, 1f ), // Brown
    new Color( 0.45f, 0.45f, 0.45f, 1f ), // Skull
    new Color( 0.40f, 0.05f, 0.05f, 1f ), // Doomskull
  };

  /// <summary>
  /// The colour of a gem; darkTone gives the deeper tint used behind mastery icons and in text.
  /// Colours without a tint of their own (None, blocks, loot) give white.
  /// </summary>
  public static Color GemColorToColor( this GemColor gemColor, bool darkTone = false )
  {
    int index = (int)gemColor;
    Color[] palette = darkTone ? GemColorsDark : GemColorsBright;
    if ( index < 0 || index >= palette.Length )
      return Color.white;
    return palette[index];
  }

  public static Color RarityToColor( int rarityIndex )
  {
    return GWTroopDataMgr.Inst.GetRarityColor( rarityIndex );
  }

  public static Color RarityToColor( TroopRarity rarity )
  {
    return GWTroopDataMgr.Inst.GetRarityColor( rarity );
  }

  public static string GetGemColorString( GemColor gemColor )
  {
    return gemColor.ToString();
  }

  /// <summary>
  /// The gem colour named in a spell or status string, e.g. "ExplodeRedGems" gives Red; None when
  /// no colour is named. Doomskull is checked before Skull.
  /// </summary>
  public static GemColor ContainsGemColor( string text )
  {
    if ( string.IsNullOrEmpty( text ) )
      return GemColor.None;
    GemColor[] colours =
    {
      GemColor.Doomskull, GemColor.Skull, GemColor.Blue, GemColor.Green,
      GemColor.Red, GemColor.Yellow, GemColor.Purple, GemColor.Brown
    };
    for ( int i = 0; i < colours.Length; i++ )
    {
      if ( text.Contains( colours[i].ToString() ) )
        return colours[i];
    }
    return GemColor.None;
  }

  /// <summary>
  /// "RRGGBB" in upper-case hex.
  /// </summary>
  public static string ColourToHex( Color colour )
  {
    return ColorUtility.ToHtmlStringRGB( colour );
  }

  /// <summary>
  /// Wraps the text in NGUI colour markup, optionally bold: "[FF0000]text[-]".
  /// </summary>
  public static string ColourString( Color colour, string text, bool bold = false )
  {
    string coloured = string.Format( "[{0}]{1}[-]", ColourToHex( colour ), text );
    return bold ? "[b]" + coloured + "[/b]" : coloured;
  }

  public static string ColourString( Color32 colour, string text, bool bold = false )
  {
    return ColourString( (Color)colour, text, bold );
  }

  /// <summary>
  /// Text in a gem's colour uses the dark tone, which reads on the light card and panel art.
  /// </summary>
  public static string ColourString( GemColor gemColor, string text, bool bold = false )
  {
    return ColourString( GemColorToColor( gemColor, true ), text, bold );
  }
}
