using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// UI helpers: textures cropped from atlas entries, widget anchors and sizes, controller links
/// between menu elements, and a few launchers shared by menus.
/// Atlas entries are measured in pixels from the top-left of their texture; UVs run from the
/// bottom-left, so every conversion flips the y axis.
/// </summary>
public static partial class HelperFunctions
{
  /// <summary>
  /// Which side of the image spans the widget in SetTextureAndOffset: Automatic picks the side
  /// that lets the image cover the whole widget.
  /// </summary>
  public enum ImageRatio
  {
    Automatic,
    Width,
    Height
  }

  #region Texture crops

  /// <summary>
  /// Loads the texture and shows a window of the atlas entry with the widget's aspect ratio.
  /// xOffset and yOffset (0 to 1) place the window in the entry from left to right and top to
  /// bottom; 0.5 centres it. A scale above 1 zooms in. fixPixelSize then sizes the widget to the
  /// pixels shown.
  /// </summary>
  public static Coroutine SetTextureAndOffset( this UITexture texture, string filePath, string fileBase,
    float xOffset = 0.5f, float yOffset = 0.5f, bool fixPixelSize = false, ImageRatio ratio = ImageRatio.Automatic,
    float scale = 1f, bool showDownloadNotification = false )
  {
    return SetTextureWithWindow( texture, filePath, fileBase, xOffset, yOffset, fixPixelSize, ratio, scale,
      showDownloadNotification, null );
  }

  /// <summary>
  /// Loads the texture and shows the centre of the atlas entry, cropped to the widget's shape.
  /// </summary>
  public static Coroutine SetTextureAndCalculateUVs( this UITexture texture, string filePath, string fileBase,
    bool showDownloadNotification = false, Action onComplete = null )
  {
    return SetTextureWithWindow( texture, filePath, fileBase, 0.5f, 0.5f, false, ImageRatio.Automatic, 1f,
      showDownloadNotification, onComplete );
  }

  private static Coroutine SetTextureWithWindow( UITexture texture, string filePath, string fileBase, float xOffset,
    float yOffset, bool fixPixelSize, ImageRatio ratio, float scale, bool showDownloadNotification, Action onComplete )
  {
    if ( texture == null )
      return null;
    return texture.SetTextureName( filePath, fileBase, false, false, default( Rect ), delegate
    {
      GWTextureManager.Entry textureEntry;
      GWTextureAtlas.Entry atlasEntry;
      GWTextureManager.Inst.GetTextureAndAtlasEntries( filePath, fileBase, out textureEntry, out atlasEntry );
      Rect pixels = GetEntryPixelRect( texture.mainTexture, atlasEntry );
      if ( pixels.width > 0f && pixels.height > 0f && texture.width > 0 && texture.height > 0 )
      {
        float widgetAspect = (float)texture.width / texture.height;
        float zoom = scale > 0f ? scale : 1f;
        if ( ratio == ImageRatio.Automatic )
          ratio = pixels.width / pixels.height > widgetAspect ? ImageRatio.Height : ImageRatio.Width;

        float windowWidth;
        float windowHeight;
        if ( ratio == ImageRatio.Width )
        {
          windowWidth = pixels.width / zoom;
          windowHeight = windowWidth / widgetAspect;
        }
        else
        {
          windowHeight = pixels.height / zoom;
          windowWidth = windowHeight * widgetAspect;
        }
        windowWidth = Mathf.Min( windowWidth, pixels.width );
        windowHeight = Mathf.Min( windowHeight, pixels.height );

        Rect window = new Rect( pixels.x + ( pixels.width - windowWidth ) * Mathf.Clamp01( xOffset ),
          pixels.y + ( pixels.height - windowHeight ) * Mathf.Clamp01( yOffset ), windowWidth, windowHeight );
        texture.uvRect = PixelRectToUV( texture.mainTexture, window );
        if ( fixPixelSize )
        {
          texture.width = Mathf.RoundToInt( window.width );
          texture.height = Mathf.RoundToInt( window.height );
        }
      }
      if ( onComplete != null )
        onComplete();
    }, showDownloadNotification );
  }

  /// <summary>
  /// Loads a troop's (or hero backdrop's) card art and crops it for the card style.
  /// </summary>
  public static IEnumerator SetCardTextureAndCalculateUVs( UITexture texture, string fileBase, TroopCard.CardStyles style,
    float fadeInDuration = 0.2f )
  {
    if ( texture == null )
      yield break;
    if ( fadeInDuration > 0f )
      texture.alpha = 0f;

    yield return texture.SetTextureName( GetTroopCardTextureFilePath( fileBase ), fileBase, false, false, default( Rect ), null, false );
    if ( texture == null )
      yield break;

    Rect uv;
    if ( CalculateTroopImageUV( texture.mainTexture, fileBase, new Point( texture.width, texture.height ), style, out uv ) )
      texture.uvRect = uv;
    if ( fadeInDuration > 0f )
      yield return FadeWidget( texture, 0f, 1f, fadeInDuration );
  }

  /// <summary>
  /// The UV rect that shows a troop's atlas entry on a card of the given size: the full width of
  /// the art with the card's shape, from the top for troop cards (where the faces are) and from
  /// the middle for spell and trait cards. False when the texture or entry is unknown.
  /// </summary>
  public static bool CalculateTroopImageUV( Texture mainTexture, string fileBase, Point widgetSize, TroopCard.CardStyles style, out Rect uv )
  {
    uv = new Rect( 0f, 0f, 1f, 1f );
    if ( mainTexture == null || widgetSize == null || widgetSize.X <= 0 || widgetSize.Y <= 0 || GWTextureManager.Inst == null )
      return false;
    GWTextureAtlas atlas = GWTextureManager.Inst.FindTextureAtlas( mainTexture );
    GWTextureAtlas.Entry atlasEntry = atlas != null ? atlas.FindEntry( fileBase ) : null;
    if ( atlasEntry == null )
      return false;

    Rect pixels = GetEntryPixelRect( mainTexture, atlasEntry );
    float widgetAspect = (float)widgetSize.X / widgetSize.Y;
    float windowWidth = pixels.width;
    float windowHeight = windowWidth / widgetAspect;
    if ( windowHeight > pixels.height )
    {
      windowHeight = pixels.height;
      windowWidth = windowHeight * widgetAspect;
    }

    bool fromTop = style == TroopCard.CardStyles.Small || style == TroopCard.CardStyles.LargeTroop;
    float y = fromTop ? pixels.y : pixels.y + ( pixels.height - windowHeight ) * 0.5f;
    float x = pixels.x + ( pixels.width - windowWidth ) * 0.5f;
    uv = PixelRectToUV( mainTexture, new Rect( x, y, windowWidth, windowHeight ) );
    return true;
  }

  /// <summary>
  /// The UV rect of a troop portrait: a window portraitSize pixels wide (the whole entry width when
  /// 0), divided by scale, with the texture widget's shape. It starts at the top of the art moved by
  /// the troop's portrait offset (in atlas pixels, scaled with the atlas) and by xOffset and yOffset
  /// (fractions of the entry). Unknown art keeps the texture's current UV rect.
  /// </summary>
  public static Rect GetTroopOffsetPosition( ref GWTroopData troopData, ref UITexture texture, int portraitSize = 0,
    float scale = 1f, float xOffset = 0f, float yOffset = 0f )
  {
    if ( troopData == null || texture == null || texture.mainTexture == null || texture.width <= 0 || texture.height <= 0 )
      return texture != null ? texture.uvRect : new Rect( 0f, 0f, 1f, 1f );

    GWTextureManager.Entry textureEntry;
    GWTextureAtlas.Entry atlasEntry;
    if ( !GWTextureManager.Inst.GetTextureAndAtlasEntries( GetTroopCardTextureFilePath( troopData.FileBase ), troopData.FileBase,
      out textureEntry, out atlasEntry ) )
      return texture.uvRect;

    float atlasScale = textureEntry.Atlas != null ? textureEntry.Atlas.Scale : 1f;
    Rect pixels = GetEntryPixelRect( texture.mainTexture, atlasEntry );
    float zoom = scale > 0f ? scale : 1f;
    float windowWidth = Mathf.Min( ( portraitSize > 0 ? portraitSize * atlasScale : pixels.width ) / zoom, pixels.width );
    float windowHeight = Mathf.Min( windowWidth * texture.height / texture.width, pixels.height );

    float x = pixels.x + ( pixels.width - windowWidth ) * 0.5f + troopData.PortraitOffsetX * atlasScale + xOffset * pixels.width;
    float y = pixels.y + troopData.PortraitOffsetY * atlasScale + yOffset * pixels.height;
    x = Mathf.Clamp( x, pixels.x, pixels.x + pixels.width - windowWidth );
    y = Mathf.Clamp( y, pixels.y, pixels.y + pixels.height - windowHeight );
    return PixelRectToUV( texture.mainTexture, new Rect( x, y, windowWidth, windowHeight ) );
  }

  /// <summary>
  /// The entry's rect in texture pixels measured from the top-left; the whole texture without an
  /// entry.
  /// </summary>
  private static Rect GetEntryPixelRect( Texture mainTexture, GWTextureAtlas.Entry atlasEntry )
  {
    if ( atlasEntry != null )
      return new Rect( atlasEntry.X, atlasEntry.Y, atlasEntry.Width, atlasEntry.Height );
    if ( mainTexture != null )
      return new Rect( 0f, 0f, mainTexture.width, mainTexture.height );
    return new Rect( 0f, 0f, 0f, 0f );
  }

  private static Rect PixelRectToUV( Texture mainTexture, Rect pixels )
  {
    if ( mainTexture == null || mainTexture.width <= 0 || mainTexture.height <= 0 )
      return new Rect( 0f, 0f, 1f, 1f );
    float textureWidth = mainTexture.width;
    float textureHeight = mainTexture.height;
    return new Rect( pixels.x / textureWidth, 1f - ( pixels.y + pixels.height ) / textureHeight,
      pixels.width / textureWidth, pixels.height / textureHeight );
  }

  #endregion

  #region Texture cutouts

  /// <summary>
  /// Shows the part of one background image that lies under the texture, where imageRect is where
  /// the whole image sits in the texture's parent space. Missing entries are looked up once the
  /// texture has loaded.
  /// </summary>
  public static void SetTextureCutout( UITexture texture, string filePath, string fileBase, Rect imageRect,
    GWTextureManager.Entry textureEntry, GWTextureAtlas.Entry atlasEntry, Action onComplete = null )
  {
    if ( texture == null )
      return;
    texture.SetTextureName( filePath, fileBase, false, false, default( Rect ), delegate
    {
      GWTextureAtlas.Entry entry = atlasEntry;
      if ( entry == null )
        GWTextureManager.Inst.GetTextureAndAtlasEntries( filePath, fileBase, out textureEntry, out entry );
      ApplyCutout( texture, GetRectInParentSpace( texture ), imageRect, entry );
      if ( onComplete != null )
        onComplete();
    }, false );
  }

  /// <summary>
  /// Lays one background image over the area widget, covering it and centred, and shows on each
  /// texture the part of the image under it, so the textures look cut out of one picture.
  /// setPivot first gives every texture the area's pivot.
  /// </summary>
  public static void SetTextureCutout( UITexture[] textures, UIWidget area, string filePath, string fileBase,
    bool setPivot = false, Action onComplete = null )
  {
    if ( textures == null || area == null )
      return;

    Coroutine[] loads = LoadCutoutTextures( textures, filePath, fileBase, setPivot, area.pivot );
    Runner.StartCoroutine( ApplyCutoutsWhenLoaded( loads, delegate
    {
      GWTextureManager.Entry textureEntry;
      GWTextureAtlas.Entry atlasEntry;
      GWTextureManager.Inst.GetTextureAndAtlasEntries( filePath, fileBase, out textureEntry, out atlasEntry );
      Rect areaRect = GetRectInSpace( area, area.cachedTransform );
      Rect imageRect = CoverRect( areaRect, GetImageAspect( textures, atlasEntry ) );
      for ( int i = 0; i < textures.Length; i++ )
      {
        if ( textures[i] != null )
          ApplyCutout( textures[i], GetRectInSpace( textures[i], area.cachedTransform ), imageRect, atlasEntry );
      }
    }, onComplete ) );
  }

  /// <summary>
  /// The same for textures on list entries: the image covers a width by height area centred on the
  /// list's origin, and areaOffset is how far the list's entry parent has been moved. Each texture
  /// sits in the list at its own local position plus that of its entry.
  /// </summary>
  public static void SetTextureCutout( UITexture[] textures, Vector3 areaOffset, int width, int height, string filePath,
    string fileBase, bool setPivot = false )
  {
    if ( textures == null )
      return;

    Coroutine[] loads = LoadCutoutTextures( textures, filePath, fileBase, setPivot, UIWidget.Pivot.Center );
    Runner.StartCoroutine( ApplyCutoutsWhenLoaded( loads, delegate
    {
      GWTextureManager.Entry textureEntry;
      GWTextureAtlas.Entry atlasEntry;
      GWTextureManager.Inst.GetTextureAndAtlasEntries( filePath, fileBase, out textureEntry, out atlasEntry );
      Rect areaRect = new Rect( -width * 0.5f, -height * 0.5f, width, height );
      Rect imageRect = CoverRect( areaRect, GetImageAspect( textures, atlasEntry ) );
      for ( int i = 0; i < textures.Length; i++ )
      {
        UITexture texture = textures[i];
        if ( texture == null )
          continue;
        Rect rect = GetRectInParentSpace( texture );
        Transform entry = texture.cachedTransform.parent;
        Vector3 entryPosition = entry != null ? entry.localPosition : Vector3.zero;
        rect.x += areaOffset.x + entryPosition.x;
        rect.y += areaOffset.y + entryPosition.y;
        ApplyCutout( texture, rect, imageRect, atlasEntry );
      }
    }, null ) );
  }

  /// <summary>
  /// Starts loading the texture on every widget, first giving it the pivot when setPivot is set.
  /// </summary>
  private static Coroutine[] LoadCutoutTextures( UITexture[] textures, string filePath, string fileBase, bool setPivot,
    UIWidget.Pivot pivot )
  {
    Coroutine[] loads = new Coroutine[textures.Length];
    for ( int i = 0; i < textures.Length; i++ )
    {
      if ( textures[i] == null )
        continue;
      if ( setPivot )
        textures[i].pivot = pivot;
      loads[i] = textures[i].SetTextureName( filePath, fileBase, false, false, default( Rect ), null, false );
    }
    return loads;
  }

  private static IEnumerator ApplyCutoutsWhenLoaded( Coroutine[] loads, Action apply, Action onComplete )
  {
    for ( int i = 0; i < loads.Length; i++ )
    {
      if ( loads[i] != null )
        yield return loads[i];
    }
    apply();
    if ( onComplete != null )
      onComplete();
  }

  private static float GetImageAspect( UITexture[] textures, GWTextureAtlas.Entry atlasEntry )
  {
    if ( atlasEntry != null && atlasEntry.Height > 0f )
      return atlasEntry.Width / atlasEntry.Height;
    for ( int i = 0; i < textures.Length; i++ )
    {
      if ( textures[i] != null && textures[i].mainTexture != null && textures[i].mainTexture.height > 0 )
        return (float)textures[i].mainTexture.width / textures[i].mainTexture.height;
    }
    return 1f;
  }

  /// <summary>
  /// The smallest rect of the given aspect that covers the area, centred on it.
  /// </summary>
  private static Rect CoverRect( Rect area, float aspect )
  {
    if ( aspect <= 0f || area.height <= 0f )
      return area;
    float width = area.width;
    float height = width / aspect;
    if ( height < area.height )
    {
      height = area.height;
      width = height * aspect;
    }
    return new Rect( area.x + ( area.width - width ) * 0.5f, area.y + ( area.height - height ) * 0.5f, width, height );
  }

  private static void ApplyCutout( UITexture texture, Rect textureRect, Rect imageRect, GWTextureAtlas.Entry atlasEntry )
  {
    if ( texture == null || texture.mainTexture == null || imageRect.width <= 0f || imageRect.height <= 0f )
      return;
    Rect entryUV = PixelRectToUV( texture.mainTexture, GetEntryPixelRect( texture.mainTexture, atlasEntry ) );
    float u = ( textureRect.x - imageRect.x ) / imageRect.width;
    float v = ( textureRect.y - imageRect.y ) / imageRect.height;
    float w = textureRect.width / imageRect.width;
    float h = textureRect.height / imageRect.height;
    texture.uvRect = new Rect( entryUV.x + u * entryUV.width, entryUV.y + v * entryUV.height, w * entryUV.width, h * entryUV.height );
  }

  /// <summary>
  /// The widget's rect in its parent's space, from its local position, size and pivot.
  /// </summary>
  private static Rect GetRectInParentSpace( UIWidget widget )
  {
    Vector3 position = widget.cachedTransform.localPosition;
    Vector2 pivot = widget.pivotOffset;
    return new Rect( position.x - pivot.x * widget.width, position.y - pivot.y * widget.height, widget.width, widget.height );
  }

  /// <summary>
  /// The widget's rect in the local space of another transform, from its world corners.
  /// </summary>
  private static Rect GetRectInSpace( UIWidget widget, Transform space )
  {
    Vector3[] corners = widget.worldCorners;
    Vector3 bottomLeft = space.InverseTransformPoint( corners[0] );
    Vector3 topRight = space.InverseTransformPoint( corners[2] );
    float left = Mathf.Min( bottomLeft.x, topRight.x );
    float bottom = Mathf.Min( bottomLeft.y, topRight.y );
    return new Rect( left, bottom, Mathf.Abs( topRight.x - bottomLeft.x ), Mathf.Abs( topRight.y - bottomLeft.y ) );
  }

  #endregion

  #region Widgets

  /// <summary>
  /// Detaches every side from its anchor target, so code can place and size the widget itself.
  /// </summary>
  public static void ClearAnchors( this UIRect rect )
  {
    if ( rect == null )
      return;
    rect.leftAnchor.target = null;
    rect.rightAnchor.target = null;
    rect.bottomAnchor.target = null;
    rect.topAnchor.target = null;
    rect.ResetAndUpdateAnchors();
  }

  /// <summary>
  /// The distance from one list row to the next: the row height plus the spacing, scaled by the
  /// row's local scale when asked.
  /// </summary>
  public static float CalculateHeightInterval( this UIWidget widget, float spacing, bool applyLocalScale = false )
  {
    if ( widget == null )
      return spacing;
    float height = widget.height;
    if ( applyLocalScale )
      height *= widget.cachedTransform.localScale.y;
    return height + spacing;
  }

  /// <summary>
  /// The highest depth minus the lowest depth among the widgets; 0 when there are none.
  /// </summary>
  public static int GetDepthDifferenceFromWidgets( ref UIWidget[] widgets )
  {
    if ( widgets == null || widgets.Length == 0 )
      return 0;
    int lowest = int.MaxValue;
    int highest = int.MinValue;
    for ( int i = 0; i < widgets.Length; i++ )
    {
      if ( widgets[i] == null )
        continue;
      lowest = Mathf.Min( lowest, widgets[i].depth );
      highest = Mathf.Max( highest, widgets[i].depth );
    }
    return highest >= lowest ? highest - lowest : 0;
  }

  /// <summary>
  /// Every component of the type below the object at any depth, inactive ones included.
  /// </summary>
  public static T[] GetComponentsInDescendants<T>( this Component component ) where T : Component
  {
    return component != null ? component.GetComponentsInChildren<T>( true ) : new T[0];
  }

  /// <summary>
  /// Takes a copy of the prefab from the object pool and places it at the origin of the parent
  /// with unit scale.
  /// </summary>
  public static GameObject CreatePoolableGameObject( GameObject prefab, Transform parent )
  {
    GameObject go = ObjectPoolController.Instantiate( prefab );
    if ( go == null )
      return null;
    Transform t = go.transform;
    t.parent = parent;
    t.localPosition = Vector3.zero;
    t.localRotation = Quaternion.identity;
    t.localScale = Vector3.one;
    go.layer = parent != null ? parent.gameObject.layer : go.layer;
    return go;
  }

  /// <summary>
  /// Where a drop-down menu opens under a button, in the menu system's space: the bottom centre of
  /// the button's background. Without the width offset the x of the button's transform is kept.
  /// </summary>
  public static Vector3 GetDropMenuPosition( GWButton button, GWMenuSystem menuSystem, bool useWidthOffset = true )
  {
    Vector3 position = menuSystem.transform.InverseTransformPoint( button.transform.position );
    UIWidget background = button.Background;
    if ( background == null )
      return position;
    float widthOffset = useWidthOffset ? ( background.pivotOffset.x - 0.5f ) * background.width : 0f;
    return position - new Vector3( widthOffset, background.height * 0.5f );
  }

  /// <summary>
  /// Where a popup opens beside a widget, in the menu system's space: above the widget's top edge
  /// when popupUp, otherwise below its bottom edge, horizontally centred on it.
  /// </summary>
  public static Vector3 GetDropMenuPosition( UIWidget widget, GWMenuSystem menuSystem, bool popupUp = false )
  {
    Vector3 position = menuSystem.transform.InverseTransformPoint( widget.cachedTransform.position );
    Vector2 pivot = widget.pivotOffset;
    position.x -= ( pivot.x - 0.5f ) * widget.width;
    if ( popupUp )
      position.y += ( 1f - pivot.y ) * widget.height;
    else
      position.y -= pivot.y * widget.height;
    return position;
  }

  #endregion

  #region Controller links

  public static GameController.Buttons GetOppositeControllerDirection( GameController.Buttons direction )
  {
    switch ( direction )
    {
      case GameController.Buttons.DPadUp: return GameController.Buttons.DPadDown;
      case GameController.Buttons.DPadDown: return GameController.Buttons.DPadUp;
      case GameController.Buttons.DPadLeft: return GameController.Buttons.DPadRight;
      case GameController.Buttons.DPadRight: return GameController.Buttons.DPadLeft;
      case GameController.Buttons.RStickUp: return GameController.Buttons.RStickDown;
      case GameController.Buttons.RStickDown: return GameController.Buttons.RStickUp;
      case GameController.Buttons.RStickLeft: return GameController.Buttons.RStickRight;
      case GameController.Buttons.RStickRight: return GameController.Buttons.RStickLeft;
      default: return direction;
    }
  }

  /// <summary>
  /// The element linked from this one in a d-pad (or right stick) direction; null otherwise.
  /// </summary>
  public static GWMenuElement GetLinkedMenuElement( GWMenuElement element, GameController.Buttons direction )
  {
    if ( element == null )
      return null;
    switch ( direction )
    {
      case GameController.Buttons.DPadUp:
      case GameController.Buttons.RStickUp:
        return element.LinkUp;
      case GameController.Buttons.DPadDown:
      case GameController.Buttons.RStickDown:
        return element.LinkDown;
      case GameController.Buttons.DPadLeft:
      case GameController.Buttons.RStickLeft:
        return element.LinkLeft;
      case GameController.Buttons.DPadRight:
      case GameController.Buttons.RStickRight:
        return element.LinkRight;
      default:
        return null;
    }
  }

  private static void SetLink( GWMenuElement element, GameController.Buttons direction, GWMenuElement target )
  {
    switch ( direction )
    {
      case GameController.Buttons.DPadUp:
      case GameController.Buttons.RStickUp:
        element.LinkUp = target;
        break;
      case GameController.Buttons.DPadDown:
      case GameController.Buttons.RStickDown:
        element.LinkDown = target;
        break;
      case GameController.Buttons.DPadLeft:
      case GameController.Buttons.RStickLeft:
        element.LinkLeft = target;
        break;
      case GameController.Buttons.DPadRight:
      case GameController.Buttons.RStickRight:
        element.LinkRight = target;
        break;
    }
  }

  /// <summary>
  /// Links from to to in the direction and to back to from in the opposite one. A null end clears
  /// the other end's link; the null end itself is skipped.
  /// </summary>
  public static void LinkControllerButtons( this GWMenuElement from, GWMenuElement to, GameController.Buttons direction )
  {
    if ( from != null )
      SetLink( from, direction, to );
    if ( to != null )
      SetLink( to, GetOppositeControllerDirection( direction ), from );
  }

  /// <summary>
  /// Links a grid of elements for the d-pad. Each list is a row, or a column when gridIsColumns.
  /// Neighbours in a list are linked along it; lists are linked to the next list at the same
  /// position, or its last element when it is shorter. The wrap flags link the ends of rows
  /// (horizontal) and of columns (vertical) to each other.
  /// </summary>
  public static void LinkGamepadNavigationForButtonGrid( List<GWMenuElement>[] grid, bool gridIsColumns = false,
    bool wrapHorizontal = false, bool wrapVertical = false )
  {
    if ( grid == null )
      return;
    GameController.Buttons along = gridIsColumns ? GameController.Buttons.DPadDown : GameController.Buttons.DPadRight;
    GameController.Buttons across = gridIsColumns ? GameController.Buttons.DPadRight : GameController.Buttons.DPadDown;
    bool wrapAlong = gridIsColumns ? wrapVertical : wrapHorizontal;
    bool wrapAcross = gridIsColumns ? wrapHorizontal : wrapVertical;

    List<List<GWMenuElement>> lines = new List<List<GWMenuElement>>();
    for ( int i = 0; i < grid.Length; i++ )
    {
      if ( grid[i] == null )
        continue;
      List<GWMenuElement> line = grid[i].FindAll( element => element != null );
      if ( line.Count > 0 )
        lines.Add( line );
    }

    for ( int l = 0; l < lines.Count; l++ )
    {
      List<GWMenuElement> line = lines[l];
      for ( int i = 0; i + 1 < line.Count; i++ )
        LinkControllerButtons( line[i], line[i + 1], along );
      if ( wrapAlong && line.Count > 1 )
        LinkControllerButtons( line[line.Count - 1], line[0], along );

      bool hasNext = l + 1 < lines.Count;
      if ( !hasNext && !( wrapAcross && lines.Count > 1 ) )
        continue;
      List<GWMenuElement> next = hasNext ? lines[l + 1] : lines[0];
      int longest = Mathf.Max( line.Count, next.Count );
      for ( int i = 0; i < longest; i++ )
      {
        GWMenuElement from = line[Mathf.Min( i, line.Count - 1 )];
        GWMenuElement to = next[Mathf.Min( i, next.Count - 1 )];
        // The short list's last element links forward once; the longer one links back to it.
        if ( i < line.Count )
          SetLink( from, across, to );
        if ( i < next.Count )
          SetLink( to, GetOppositeControllerDirection( across ), from );
      }
    }
  }

  /// <summary>
  /// Links a grid indexed [column, row] (across, then down); empty cells are skipped, so each
  /// element links to the nearest element in each direction.
  /// </summary>
  public static void LinkGamepadNavigationForButtonGrid<T>( T[,] grid ) where T : GWMenuElement
  {
    if ( grid == null )
      return;
    int columns = grid.GetLength( 0 );
    int rows = grid.GetLength( 1 );
    for ( int x = 0; x < columns; x++ )
    {
      for ( int y = 0; y < rows; y++ )
      {
        T element = grid[x, y];
        if ( element == null )
          continue;
        for ( int next = y + 1; next < rows; next++ )
        {
          if ( grid[x, next] != null )
          {
            LinkControllerButtons( element, grid[x, next], GameController.Buttons.DPadDown );
            break;
          }
        }
        for ( int next = x + 1; next < columns; next++ )
        {
          if ( grid[next, y] != null )
          {
            LinkControllerButtons( element, grid[next, y], GameController.Buttons.DPadRight );
            break;
          }
        }
      }
    }
  }

  /// <summary>
  /// Splits the list into rows of equal length in order (the last row may be shorter), e.g. seven
  /// buttons in three rows give rows of three, three and one.
  /// </summary>
  public static List<GWMenuElement>[] ConvertButtonListToButtonGrid( List<GWMenuElement> buttons, int rowCount )
  {
    if ( buttons == null || rowCount <= 0 )
      return null;
    List<GWMenuElement>[] rows = new List<GWMenuElement>[rowCount];
    int perRow = Mathf.Max( 1, Mathf.CeilToInt( buttons.Count / (float)rowCount ) );
    for ( int r = 0; r < rowCount; r++ )
    {
      int start = r * perRow;
      int count = Mathf.Clamp( buttons.Count - start, 0, perRow );
      rows[r] = count > 0 ? buttons.GetRange( start, count ) : new List<GWMenuElement>();
    }
    return rows;
  }

  #endregion

  #region Launchers

  /// <summary>
  /// Opens the help popup of the reward next to the object, or closes it when it is already open.
  /// </summary>
  public static void LaunchUnlockHelp( SimpleReward reward, GameObject highlightObject )
  {
    if ( reward == null )
      return;
    RewardTypeConverters.RewardTypeContainer container = reward.AsRewardTypeContainer;
    GWMenuSuperSystem.Inst.ToggleRewardHelpPopup( container.RewardType, container.Id, highlightObject,
      RewardHelpPopup.PopupOrientation.Vertical );
  }

  /// <summary>
  /// The mastery circle in the colour's tint and the colour's mastery icon, as the mastery cards
  /// show them.
  /// </summary>
  public static void SetMasteryIcon( UITexture background, UITexture icon, GemColor colour )
  {
    string masteryTextureName = string.Format( "Graphics/{0}/MasteryCards.png", GWAssetManager.ASSETS_QUALITY );
    if ( background != null )
    {
      background.SetTextureName( masteryTextureName, "spell_mastery_circle_big", false, true, default( Rect ), null, false );
      background.color = GemColorToColor( colour, true );
    }
    if ( icon != null )
    {
      string iconNameInAtlas = "icon_sm_0" + (int)colour;
      icon.SetTextureName( masteryTextureName, iconNameInAtlas, false, true, default( Rect ), delegate
      {
        icon.FitInWidget( masteryTextureName, iconNameInAtlas, GWTextureManager_UITextureExtensions.HorizontalAnchor.Center,
          GWTextureManager_UITextureExtensions.VerticalAnchor.Center, true );
      }, false );
    }
  }

  #endregion
}
