/*
 * Runs WWW downloads as coroutines on GWMaster's instance and reports each result through a
 * callback. Both public methods return the Coroutine, so callers can also yield on it.
 */
using UnityEngine;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Collections;
using System.Net.NetworkInformation;

public static class HttpHelper
{
	public delegate void GetTextBackDelegate( string text );
	public delegate void GetTextureBackDelegate( Texture2D texture );

	public static Coroutine DoTextRequest( string url, GetTextBackDelegate onDone )
    {
		return GWMaster.Inst.StartCoroutine( DoTextRequestAsync(url, onDone) );
    }

    private static IEnumerator DoTextRequestAsync(string url, GetTextBackDelegate onDone)
    {
		var www = new WWW( url );
        // Resumes once the request finishes; the text is passed on even if the request failed.
        yield return www;

        if ( onDone != null )
        {
            onDone(www.text);
        }
    }

	public static Coroutine DoTextureRequest(string url, GetTextureBackDelegate onDone)
    {
		return GWMaster.Inst.StartCoroutine( DoTextureRequestAsync(url, onDone) );
    }

    private static IEnumerator DoTextureRequestAsync(string url, GetTextureBackDelegate onDone)
    {
		var www = new WWW(url);
        yield return www;

        if ( onDone != null )
        {
            // A failed request hands null to the callback instead of a texture.
            onDone(string.IsNullOrEmpty(www.error) ? www.texture : null);
        }
    }
}
