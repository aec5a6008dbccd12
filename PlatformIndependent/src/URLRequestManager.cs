using Port;
using System;
using System.Collections;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.GZip;
using System.IO;
using System.Text;
using UnityEngine;

public class URLRequestManager : MonoBehaviour

{
    /// <summary>
    /// Seconds that progress may stay unchanged before a request counts as timed out; the timer
    /// restarts whenever progress moves.
    /// </summary>
    public static float DURATION_BEFORE_TIMEOUT = 15f;

    /// <summary>
    /// Set while a queued request runs; the other queued coroutines wait until it is false.
    /// </summary>
    private bool Busy = false;

    private Queue<URLLoader> LoaderQueue = new Queue<URLLoader>();

    /// <summary>
    /// Null when there is no game state.
    /// </summary>
    public static URLRequestManager Inst { get { return (GWGameState.Inst == null) ? null : GWGameState.Inst.URLRequests; } }

    public Coroutine LoadURLLoader(URLLoader Loader, bool loadImmediately = false)
    {
        return StartCoroutine(LoadURLLoaderAsync(Loader, loadImmediately));
    }
        
    private IEnumerator LoadURLLoaderAsync(URLLoader Loader, bool loadImmediately)
    {
        if (!loadImmediately)
        {
            LoaderQueue.Enqueue(Loader);

            //wait for end of frame to start loading - this allows fataful calls to LoadURLLoader to queue up requests before the loading begins.
            yield return HelperFunctions.waitForEndOfFrame;

            // Proceeds only when this loader is first in the queue and Busy is clear; otherwise it
            // checks again every frame.
            while (LoaderQueue.Peek() != Loader || Busy)
            {
                Debug.Log("Parse loader queue size: " + LoaderQueue.Count);
                yield return null;
            }

            Busy = true;
        }

        string url = Loader.Request.URL;

        // Only string data becomes a body, encoded as UTF-8; any other data type sends no body.
        string stringData = Loader.Request.data as string;
        byte[] bytesData = (stringData == null) ? null : System.Text.Encoding.UTF8.GetBytes(stringData);

        Hashtable headersHash = Loader.Request.requestHeaders.Table;

        if (!string.IsNullOrEmpty(Loader.Request.contentType))
        {
            // Hashtable.Add throws if the key already exists, so the request's headers must not
            // already hold Content-Type or Accept-Encoding.
            headersHash.Add("Content-Type", Loader.Request.contentType);
        }

        // Added support for gzip responses from the Parse servers
        headersHash.Add("Accept-Encoding", "gzip");

        Dictionary<string, string> headers = new Dictionary<string, string>();
        foreach (string headerKey in headersHash.Keys)
        {
            // Every header value must be a string, because the cast throws otherwise.
            string headerValue = (string)headersHash[headerKey];
            headers.Add(headerKey, headerValue);
        }

        WWW www = new WWW(url, bytesData, headers);

        float LoadTimer = 0f;
        bool TimedOut = false;
        float previousProgress = 0f;

        // Timeout trace: if progress stays at 0.4, LoadTimer grows by each frame's deltaTime and
        // the loop breaks at the first check after it passes 15; any change in progress resets it
        // to 0.
        while (!www.isDone)
        {
            Loader.Progress = www.progress;

            if (previousProgress != Loader.Progress)
            {
                LoadTimer = 0f;
            }
            else
            {
                //if the request has taken longer than our max load time for a request, we timed out.
                if (LoadTimer > DURATION_BEFORE_TIMEOUT)
                {
                    TimedOut = true;
                    break;
                }

                LoadTimer += Time.deltaTime;
            }

            previousProgress = Loader.Progress;

            yield return null;
        }

        if (!TimedOut)
        {
            yield return www;

            // Some times it never returns data during upload
            // But returns an error
            if (!string.IsNullOrEmpty(www.error) && www.error.ContainsCaseInsenitive("Timed out", StringComparison.CurrentCultureIgnoreCase))
            {
                // An error that reports a timeout is handled like a stall, so the listener gets
                // empty text and the "Request timed out" error.
                TimedOut = true;
            }
        }

        // Progress is forced to 1 on every outcome, timeouts included.
        Loader.Progress = 1f;

        // Without a complete listener the response is dropped, but the queue is still advanced
        // below.
        Event.EventCallback callback = Loader.getEventListener("complete");

        if (callback != null)
        {
            string responseText = string.Empty;
            // These defaults are what the listener receives when the request timed out.
            string responseError = "Request timed out";
            byte[] responseBytes = null;

            if (!TimedOut)
            {
                // If we encounter a gzip encoded response
                if (www.responseHeaders.ContainsKey("CONTENT-ENCODING") && www.responseHeaders["CONTENT-ENCODING"] == "gzip")
                {
                    try
                    {
                        using (GZipInputStream gzipStream = new GZipInputStream(new MemoryStream(www.bytes)))
                        {
                            byte[] tempBytes = new byte[4096];

                            using (MemoryStream outputStream = new MemoryStream())
                            {
                                // Reads 4096-byte chunks until Read returns 0 at the end of the
                                // decompressed data.
                                while (true)
                                {
                                    int byteCount = gzipStream.Read(tempBytes, 0, 4096);
                                    if (byteCount == 0)
                                    {
                                        break;
                                    }

                                    outputStream.Write(tempBytes, 0, byteCount);
                                }

                                responseBytes = outputStream.ToArray();
                                responseError = www.error;
                                responseText = Encoding.Default.GetString(responseBytes);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // On a decode failure the listener gets no text or bytes and an error that
                        // starts with "gzip error", followed directly by the exception text.
                        responseText = string.Empty;
                        responseError = "gzip error";
                        responseBytes = null;
                        if (e != null)
                        {
                            responseError += e.ToString();
                        }
                    }
                }
                else
                {
                    responseText = www.text;
                    responseError = www.error;
                    responseBytes = www.bytes;
                }
            }

            Event responseEvent = new Event();
            responseEvent.Set("text", responseText);
            responseEvent.Set("error", responseError);
            responseEvent.Set("bytes", responseBytes);

            callback(responseEvent);
        }

        if (!loadImmediately)
        {
            // This loader started only at the head of the queue, so the dequeued item is expected
            // to be it; a mismatch is only logged.
            URLLoader returnedLoader = LoaderQueue.Dequeue();
            if (returnedLoader != Loader)
            {
                Debug.LogError("Parse loader WTF this ain't right");
            }
        }

        // Clearing Busy lets the loader now at the head pass its wait on its next check.
        Busy = false;
    }
}
