// Stand-in for the in-game web view (a native browser control the platform provides): it loads the page over HTTP and reports the load as the control would; nothing is drawn.
using System;
using System.Collections;
using UnityEngine;

public class WebViewMgr : MonoBehaviour
{
	public static WebViewMgr Inst { get { return GWGameState.Inst == null ? null : GWGameState.Inst.WebViewMgr; } }

	private Coroutine m_Loading;

	/// <summary>
	/// Whether pages can be shown inside the game.
	/// </summary>
	public bool IsSupported
	{
		get { return true; }
	}

	/// <summary>
	/// Opens the view on the page and returns; the page loads after, and then onLoaded is called, or
	/// onError with the reason. An address that is not a web address goes to onError at once.
	/// </summary>
	public IEnumerator ShowWebViewAsync(string url, Action onLoaded, Action<string> onError, bool showToolbar, GWMenuSystem errorMenuSystem)
	{
		Uri address;
		if (!Uri.TryCreate(url, UriKind.Absolute, out address) || (address.Scheme != Uri.UriSchemeHttp && address.Scheme != Uri.UriSchemeHttps))
		{
			if (onError != null)
			{
				onError("Not a web address: " + url);
			}
			yield break;
		}

		CloseWebView();
		m_Loading = StartCoroutine(Load(new WWW(url), onLoaded, onError));
	}

	private IEnumerator Load(WWW page, Action onLoaded, Action<string> onError)
	{
		yield return page;
		m_Loading = null;
		if (string.IsNullOrEmpty(page.error))
		{
			if (onLoaded != null)
			{
				onLoaded();
			}
		}
		else if (onError != null)
		{
			onError(page.error);
		}
	}

	/// <summary>
	/// The view draws nothing, shown or hidden.
	/// </summary>
	public void SetVisibility(bool visible)
	{
	}

	/// <summary>
	/// A page still loading is dropped: its load reports nothing.
	/// </summary>
	public void CloseWebView()
	{
		if (m_Loading != null)
		{
			StopCoroutine(m_Loading);
			m_Loading = null;
		}
	}
}
