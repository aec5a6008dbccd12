// Stand-in for the in-game web view (a native browser control the platform provides): this host has none, so pages open in the system's browser.
using System;
using System.Collections;
using UnityEngine;

public class WebViewMgr : MonoBehaviour
{
	public static WebViewMgr Inst { get { return GWGameState.Inst == null ? null : GWGameState.Inst.WebViewMgr; } }

	/// <summary>
	/// Whether pages can be shown inside the game.
	/// </summary>
	public bool IsSupported
	{
		get { return false; }
	}

	/// <summary>
	/// The page is handed to the system's browser; no in-game view loads, so onLoaded is not
	/// called. An empty address goes to onError.
	/// </summary>
	public IEnumerator ShowWebViewAsync(string url, Action onLoaded, Action<string> onError, bool showToolbar, GWMenuSystem errorMenuSystem)
	{
		if (string.IsNullOrEmpty(url))
		{
			if (onError != null)
			{
				onError("No address given");
			}
			yield break;
		}

		Application.OpenURL(url);
	}

	public void SetVisibility(bool visible)
	{
	}

	public void CloseWebView()
	{
	}
}
