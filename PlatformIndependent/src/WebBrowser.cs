/*
 * Thin static wrapper that passes a URL to Unity's Application.OpenURL.
 */
using UnityEngine;

class WebBrowser
{
	public static void OpenURL(string url)
	{
		Application.OpenURL(url);
	}
}
