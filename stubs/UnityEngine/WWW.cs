// Stand-in for the Unity engine API (WWW: real HTTP over HttpClient, polled each frame, response header names in capitals; asset bundles are never found), written for this game's calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    // One HTTP exchange running on the thread pool; the main thread polls it.
    internal sealed class HttpTransfer
    {
        private static readonly HttpClient s_Client = new HttpClient(new HttpClientHandler
        {
            // The game decodes gzip bodies itself from CONTENT-ENCODING.
            AutomaticDecompression = System.Net.DecompressionMethods.None,
            AllowAutoRedirect = true,
        })
        {
            Timeout = Timeout.InfiniteTimeSpan,
        };

        private readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
        private readonly Task m_Task;
        private long m_Received;
        private long m_Expected = -1;

        internal int StatusCode;
        internal string ReasonPhrase = "";
        internal bool NetworkError;
        internal string NetworkErrorText;
        internal byte[] Body = new byte[0];
        internal readonly Dictionary<string, string> Headers = new Dictionary<string, string>();

        // Exchanges with this machine's own servers still running.
        private static int s_LocalRunning;

        internal HttpTransfer(string url, string method, byte[] body, IDictionary<string, string> headers)
        {
            if (new Uri(url).IsLoopback)
            {
                Interlocked.Increment(ref s_LocalRunning);
                m_Task = Task.Run(() => Run(url, method, body, headers)).ContinueWith(t => Interlocked.Decrement(ref s_LocalRunning));
            }
            else
                m_Task = Task.Run(() => Run(url, method, body, headers));
        }

        internal static void WaitForLocal(int milliseconds)
        {
            SpinWait.SpinUntil(() => Volatile.Read(ref s_LocalRunning) == 0, milliseconds);
        }

        internal bool IsDone
        {
            get { return m_Task.IsCompleted; }
        }

        internal long Received
        {
            get { return Interlocked.Read(ref m_Received); }
        }

        internal float Progress
        {
            get
            {
                if (IsDone)
                    return 1f;
                long expected = Interlocked.Read(ref m_Expected);
                if (expected <= 0)
                    return 0f;
                return Math.Min(0.99f, (float)Received / expected);
            }
        }

        internal void Cancel()
        {
            m_Cancel.Cancel();
        }

        private async Task Run(string url, string method, byte[] body, IDictionary<string, string> headers)
        {
            try
            {
                using (HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(method), url))
                {
                    if (body != null)
                        request.Content = new ByteArrayContent(body);
                    if (headers != null)
                    {
                        foreach (KeyValuePair<string, string> h in headers)
                        {
                            if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value))
                            {
                                if (request.Content == null)
                                    request.Content = new ByteArrayContent(new byte[0]);
                                request.Content.Headers.Remove(h.Key);
                                request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                            }
                        }
                    }
                    if (body != null && request.Content.Headers.ContentType == null)
                        request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
                    using (HttpResponseMessage response = await s_Client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, m_Cancel.Token).ConfigureAwait(false))
                    {
                        Dictionary<string, string> names = new Dictionary<string, string>();
                        foreach (KeyValuePair<string, IEnumerable<string>> h in response.Headers)
                            names[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                        foreach (KeyValuePair<string, IEnumerable<string>> h in response.Content.Headers)
                            names[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                        long? length = response.Content.Headers.ContentLength;
                        Interlocked.Exchange(ref m_Expected, length ?? -1);
                        using (Stream stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                        using (MemoryStream data = new MemoryStream())
                        {
                            byte[] buffer = new byte[16384];
                            int read;
                            while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, m_Cancel.Token).ConfigureAwait(false)) > 0)
                            {
                                data.Write(buffer, 0, read);
                                Interlocked.Add(ref m_Received, read);
                            }
                            Body = data.ToArray();
                        }
                        foreach (KeyValuePair<string, string> h in names)
                            Headers[h.Key] = h.Value;
                        StatusCode = (int)response.StatusCode;
                        ReasonPhrase = response.ReasonPhrase ?? "";
                    }
                }
            }
            catch (OperationCanceledException)
            {
                NetworkError = true;
                NetworkErrorText = "Request aborted";
            }
            catch (Exception e)
            {
                NetworkError = true;
                NetworkErrorText = e.InnerException != null ? e.InnerException.Message : e.Message;
            }
        }
    }

    public class WWW : CustomYieldInstruction
    {
        private readonly HttpTransfer m_Transfer;
        private readonly string m_FixedError;

        public WWW(string url) : this(url, null, null)
        {
        }

        /// <summary>GET when postData is null, else POST with postData as the body.</summary>
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            m_Transfer = new HttpTransfer(url, postData == null ? "GET" : "POST", postData, headers);
        }

        private WWW(string url, string error)
        {
            this.url = url;
            m_FixedError = error;
        }

        /// <summary>Asset bundles cannot be read by the stand-in: the result reports the bundle as not found.</summary>
        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            return new WWW(url, "AssetBundle not found: " + url);
        }

        private string url { get; set; }

        public override bool keepWaiting
        {
            get { return !isDone; }
        }

        public bool isDone
        {
            get { return m_Transfer == null || m_Transfer.IsDone; }
        }

        public float progress
        {
            get { return m_Transfer == null ? 1f : m_Transfer.Progress; }
        }

        /// <summary>Null on success; the network error, or "status reason" for an HTTP error status.</summary>
        public string error
        {
            get
            {
                if (m_FixedError != null)
                    return m_FixedError;
                if (!m_Transfer.IsDone)
                    return null;
                if (m_Transfer.NetworkError)
                    return m_Transfer.NetworkErrorText;
                if (m_Transfer.StatusCode >= 400)
                    return m_Transfer.StatusCode + " " + m_Transfer.ReasonPhrase;
                return null;
            }
        }

        public Dictionary<string, string> responseHeaders
        {
            get
            {
                if (m_Transfer == null || !m_Transfer.IsDone)
                    return new Dictionary<string, string>();
                return new Dictionary<string, string>(m_Transfer.Headers);
            }
        }

        public byte[] bytes
        {
            get
            {
                if (m_Transfer == null || !m_Transfer.IsDone)
                    return new byte[0];
                return m_Transfer.Body;
            }
        }

        public string text
        {
            get
            {
                byte[] data = bytes;
                int skip = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(data, skip, data.Length - skip);
            }
        }

        /// <summary>An image of the downloaded picture's size (pixels stay blank); an 8x8 texture if the data is no picture.</summary>
        public Texture2D texture
        {
            get
            {
                Texture2D tex = new Texture2D(8, 8);
                tex.LoadImage(bytes);
                return tex;
            }
        }

        public AssetBundle assetBundle
        {
            get { return null; }
        }
    }
}
