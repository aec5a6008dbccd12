using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Graphics quality, screen resolution, power saving, the safe frame, the log viewer and restarts.
/// </summary>
public static partial class HelperFunctions
{
  /// <summary>
  /// Raised with the new quality percent (0 to 1) whenever SetQualitySettings changes the level.
  /// </summary>
  public static event Action<float> OnQualityChanged;

  #region Quality

  public static int GetTotalGraphicsQualityLevels()
  {
    return QualitySettings.names.Length;
  }

  /// <summary>
  /// Where the current level lies between the lowest (0) and the highest (1).
  /// </summary>
  public static float GetCurrentQualityPercent()
  {
    int levels = GetTotalGraphicsQualityLevels();
    if ( levels <= 1 )
      return 1f;
    return Mathf.Clamp01( QualitySettings.GetQualityLevel() / (float)( levels - 1 ) );
  }

  /// <summary>
  /// A rough rating of this machine from 0 to 100: PC and consoles rate 100; otherwise half comes
  /// from the processor count (8 or more is full marks) and half from the memory (4 GB or more).
  /// </summary>
  public static int DetectedDeviceLevel()
  {
    switch ( GoWApplication.PLATFORM )
    {
      case GoWApplication.Platforms.Steam:
      case GoWApplication.Platforms.PS4:
      case GoWApplication.Platforms.XboxOne:
        return 100;
    }

    float cores = Mathf.Clamp01( Environment.ProcessorCount / 8f );
    long memoryBytes = GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;
    float memory = Mathf.Clamp01( memoryBytes / ( 4f * 1024f * 1024f * 1024f ) );
    return Mathf.RoundToInt( ( cores + memory ) * 50f );
  }

  /// <summary>
  /// The quality level that matches the device rating, from the lowest to the highest level.
  /// </summary>
  public static int GetRecommendedGraphicsQualityLevel()
  {
    int levels = GetTotalGraphicsQualityLevels();
    if ( levels <= 1 )
      return 0;
    return Mathf.Clamp( Mathf.FloorToInt( DetectedDeviceLevel() / 100f * ( levels - 1 ) ), 0, levels - 1 );
  }

  /// <summary>
  /// Applies a quality level and tells the listeners. The choice is saved unless it comes from
  /// automatic detection. False when the index is out of range or already the current level.
  /// </summary>
  public static bool SetQualitySettings( int index, bool inAutoDetect = false )
  {
    if ( index < 0 || index >= GetTotalGraphicsQualityLevels() || index == QualitySettings.GetQualityLevel() )
      return false;

    QualitySettings.SetQualityLevel( index, true );
    if ( !inAutoDetect )
      GWLocalSave.GraphicsQuality = index;

    Action<float> handler = OnQualityChanged;
    if ( handler != null )
      handler( GetCurrentQualityPercent() );
    return true;
  }

  /// <summary>
  /// Reflective water when the setting is on, plain water otherwise, on every map in the scene.
  /// </summary>
  public static void SetWaterQualitySettings()
  {
    bool reflective = GWLocalSave.WaterQuality;
    Water.WaterMode mode = reflective ? Water.WaterMode.Reflective : Water.WaterMode.Simple;
    int textureSize = reflective ? 256 * ( QualitySettings.GetQualityLevel() + 1 ) : 0;
    Map[] maps = UnityEngine.Object.FindObjectsOfType<Map>();
    for ( int i = 0; i < maps.Length; i++ )
      maps[i].UpdateMapWaterVariables( mode, textureSize );
  }

  /// <summary>
  /// Power saving caps the frame rate at 30; otherwise it is 60.
  /// </summary>
  public static void SetPowerSavingSettings( bool enabled )
  {
    Application.targetFrameRate = enabled ? 30 : 60;
  }

  #endregion

  #region Resolution

  /// <summary>
  /// The game window's size, with the refresh rate of the matching screen mode when there is one.
  /// </summary>
  public static Resolution GetCurrentResolution()
  {
    Resolution current = new Resolution();
    current.width = Screen.width;
    current.height = Screen.height;
    Resolution[] modes = Screen.resolutions;
    for ( int i = 0; i < modes.Length; i++ )
    {
      if ( modes[i].width == current.width && modes[i].height == current.height )
        current.refreshRate = Mathf.Max( current.refreshRate, modes[i].refreshRate );
    }
    return current;
  }

  /// <summary>
  /// Resolutions match on width and height; the refresh rate is not compared.
  /// </summary>
  public static bool DoesResolutionsMatch( ref Resolution a, ref Resolution b )
  {
    return a.width == b.width && a.height == b.height;
  }

  /// <summary>
  /// Switches to the resolution and window mode; false when both are already in use.
  /// </summary>
  public static bool SetResolution( Resolution resolution, bool fullScreen )
  {
    Resolution current = GetCurrentResolution();
    if ( DoesResolutionsMatch( ref resolution, ref current ) && Screen.fullScreen == fullScreen )
      return false;
    Screen.SetResolution( resolution.width, resolution.height, fullScreen );
    return true;
  }

  /// <summary>
  /// Shrinks the UI camera's view to the given share of the screen, centred (the console safe
  /// frame), and keeps the ratio in the game state.
  /// </summary>
  public static void SetAspectRatio( float ratio )
  {
    ratio = Mathf.Clamp01( ratio );
    if ( GWGameState.Inst != null )
      GWGameState.Inst.AspectRatio = ratio;
    Camera uiCamera = GetUIMainCamera();
    if ( uiCamera != null )
      uiCamera.rect = new Rect( ( 1f - ratio ) * 0.5f, ( 1f - ratio ) * 0.5f, ratio, ratio );
  }

  public static Camera GetUIMainCamera()
  {
    return UICamera.mainCamera;
  }

  /// <summary>
  /// An iPhone X class screen: an iOS device whose screen is about 2.16 times as long as it is wide.
  /// </summary>
  public static bool IsiPhoneX()
  {
    if ( GoWApplication.PLATFORM != GoWApplication.Platforms.iOS )
      return false;
    float longSide = Mathf.Max( Screen.width, Screen.height );
    float shortSide = Mathf.Min( Screen.width, Screen.height );
    return shortSide > 0f && Mathf.Abs( longSide / shortSide - 2.1653f ) < 0.01f;
  }

  #endregion

  #region Log viewer

  /// <summary>
  /// Turns the log viewer on; it opens at once when show is set.
  /// </summary>
  public static void EnableReporter( bool show )
  {
    ReporterEnabled = true;
    LogReporter.Reporter.ShowReporter = show;
  }

  /// <summary>
  /// Opens or closes the log viewer, turning it on first when needed.
  /// </summary>
  public static void ToggleReporterVisibility()
  {
    if ( !ReporterEnabled )
    {
      EnableReporter( true );
      return;
    }
    LogReporter.Reporter.ShowReporter = !LogReporter.Reporter.ShowReporter;
  }

  private static bool ReporterEnabled;

  #endregion

  #region Restart

  private static Coroutine ReloadingMainScene;

  /// <summary>
  /// Reloads the main scene at the end of the frame, once however often it is asked for while the
  /// reload is under way. The coroutine runs on the command dispatcher, which survives the reload.
  /// </summary>
  public static Coroutine ReloadMainSceneSafe()
  {
    if ( ReloadingMainScene == null )
      ReloadingMainScene = CommandDispatcher.Inst.StartCoroutine( ReloadMainSceneAsync() );
    return ReloadingMainScene;
  }

  private static IEnumerator ReloadMainSceneAsync()
  {
    yield return waitForEndOfFrame;
    yield return SceneManager.LoadSceneAsync( "Main" );
    ReloadingMainScene = null;
  }

  #endregion
}
