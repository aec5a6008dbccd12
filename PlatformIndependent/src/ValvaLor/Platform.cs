/*
 * Holds one process-wide Platform. Inst creates a StubPlatform on first access when none was set,
 * and SetInstance swaps in a platform-specific one, ignoring null. StubPlatform gives Settings a
 * StubSettings, whose every read, write and Save goes straight to Unity PlayerPrefs, and it treats
 * controller vibration as a no-op.
 */
using UnityEngine;
using Port;

namespace ValvaLor
{
  public abstract class Platform
  {
    private static Platform _instance;

    public static Platform Inst
    {
      get
      {
        // The lazy fallback means Inst is never null, and a later SetInstance still replaces the
        // stub.
        if ( _instance == null ) _instance = new StubPlatform();
        return _instance;
      }
    }

    public static void SetInstance( Platform newinst )
    {
      // Null is ignored, so once an instance exists it can be replaced but not cleared.
      if ( newinst != null ) _instance = newinst;
    }

    public LocalSettings Settings;
    /// <summary>
    /// Derived platforms that leave Settings unset report false here until they assign it.
    /// </summary>
    public bool SettingsInitialized { get { return Settings != null; } }
    public virtual void Startup() { }
    public abstract void SetControllerVibration( uint controllerIndex, float strengthL, float strengthR );
  }
}

/// A do-nothing platform layer that stores settings in PlayerPrefs and otherwise does nothing.
/// This is useful as a starting point for implementing a new platform.
public class StubSettings : ValvaLor.LocalSettings
{
  public StubSettings() : base() {}

  public override bool HasKey(string key) { return UnityEngine.PlayerPrefs.HasKey(key); }
  public override void DeleteKey(string key) { UnityEngine.PlayerPrefs.DeleteKey(key); }
  public override void SetString(string key, string value) { UnityEngine.PlayerPrefs.SetString(key,value); }
  public override void SetInt(string key, int value) { UnityEngine.PlayerPrefs.SetInt(key,value); }
  public override void SetFloat(string key, float value) { UnityEngine.PlayerPrefs.SetFloat(key,value); }

  public override string GetString(string key) { return UnityEngine.PlayerPrefs.GetString(key); }
  public override string GetString(string key, string defaultValue) { return UnityEngine.PlayerPrefs.GetString(key,defaultValue); }
  /// <summary>
  /// The overloads without a default return PlayerPrefs' own defaults for missing keys: 0, 0f or an
  /// empty string.
  /// </summary>
  public override int GetInt(string key) { return UnityEngine.PlayerPrefs.GetInt(key); }
  public override int GetInt(string key, int defaultValue) { return UnityEngine.PlayerPrefs.GetInt(key,defaultValue); }
  public override float GetFloat(string key) { return UnityEngine.PlayerPrefs.GetFloat(key); }
  public override float GetFloat(string key, float defaultValue) { return UnityEngine.PlayerPrefs.GetFloat(key,defaultValue); }
  public override void Save() { UnityEngine.PlayerPrefs.Save(); }
}

public class StubPlatform : ValvaLor.Platform
{
  public StubPlatform() : base()
  {
    Settings = new StubSettings();
  }

  /// <summary>
  /// Empty body: vibration requests have no effect on this platform.
  /// </summary>
  public override void SetControllerVibration( uint controllerIndex, float strengthL, float strengthR )
  {

  }
}
