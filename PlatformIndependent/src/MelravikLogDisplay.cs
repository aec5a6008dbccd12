/*
 * Draws the recent debug history as a scrolling, word-wrapped text panel at the top right of the
 * screen through Unity's immediate-mode GUILayout, so Display belongs inside an OnGUI pass. A
 * single instance is created on first access to Instance. It remembers the last text and scroll
 * position between calls so the view can follow new lines.
 */
using UnityEngine;

public class MelravikLogDisplay
{
  protected static MelravikLogDisplay _instance = null;
  public static MelravikLogDisplay Instance { get
    {
      if ( _instance == null )
        _instance = new MelravikLogDisplay();

      return _instance;
    }
  }

  public GUIStyle style = new GUIStyle();
  public float watchHeight = 200;
  public float watchWidth = 550;
  public int recentHistoryMax = 32;

  string _watchWindowLogPrevText = string.Empty;
  Vector2 _watchWindowLogScrollPos = Vector2.zero;
  public Vector2 WatchWindowLogScrollPos { get { return _watchWindowLogScrollPos; } set { _watchWindowLogScrollPos = value; } }

  public MelravikLogDisplay()
  {
    style.alignment = TextAnchor.UpperLeft;
    style.wordWrap = true;
    style.normal.textColor = new Color( 0.9f, 0.9f, 0.9f );
    style.fontSize = 10;
  }

  public void Display()
  {
    // Show some log/debug messages
    string recentBuildLog = Dalnorex.Utility.MelravikDebug.GetRecentHistoryString( recentHistoryMax, "\n" );
    // With watchWidth 550 on a 1920-pixel-wide screen, the panel starts at x 1355, y 45 and is 540
    // by 170.
    Rect recentLogRect = new Rect( Screen.width - watchWidth - 15f, 45, watchWidth - 10, watchHeight - 30 );

    // A change in the text sets the vertical scroll to infinity, which the scroll view clamps to
    // the bottom so the newest line shows; unchanged text keeps the user's scroll position.
    if ( _watchWindowLogPrevText != recentBuildLog )
    {
      _watchWindowLogPrevText = recentBuildLog;
      _watchWindowLogScrollPos = new Vector2( _watchWindowLogScrollPos.x, Mathf.Infinity );
    }

    GUILayout.BeginArea( recentLogRect );
    _watchWindowLogScrollPos = GUILayout.BeginScrollView( _watchWindowLogScrollPos, GUILayout.Width( recentLogRect.width ), GUILayout.Height( recentLogRect.height ) );
    GUILayout.Label( recentBuildLog, style );
    GUILayout.EndScrollView();
    GUILayout.EndArea();
  }
}
