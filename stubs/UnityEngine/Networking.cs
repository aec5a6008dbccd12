// Stand-in for the Unity engine API (UnityEngine.Networking: UnityWebRequest over HttpClient, polled each frame; asset bundle content is never found), written for this game's calls.
using System;

namespace UnityEngine.Networking
{
    public sealed class DownloadHandlerAssetBundle
    {
        /// <summary>The stand-in reads no asset bundles: there is never any content.</summary>
        public static AssetBundle GetContent(UnityWebRequest www)
        {
            Debug.LogError("AssetBundle not found: " + (www != null ? www.url : "") + " (the engine stand-in reads no asset bundles)");
            return null;
        }
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
            : base(() => request.isDone, () => request.downloadProgress)
        {
        }
    }

    public class UnityWebRequest : IDisposable
    {
        private HttpTransfer m_Transfer;
        private bool m_Disposed;

        private UnityWebRequest(string url)
        {
            this.url = url;
        }

        /// <summary>
        /// Unity's UnityWebRequest.url is public and can be set; here it is internal and only the
        /// constructor sets it.
        /// </summary>
        internal string url { get; private set; }

        public static UnityWebRequest GetAssetBundle(string uri, Hash128 hash, uint crc)
        {
            // This stub ignores hash and crc, while Unity uses them for its asset bundle cache and
            // the CRC check of the download.
            return new UnityWebRequest(uri);
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Transfer == null && !m_Disposed)
                m_Transfer = new HttpTransfer(url, "GET", null, null);
            return new UnityWebRequestAsyncOperation(this);
        }

        internal bool isDone
        {
            get { return m_Disposed || (m_Transfer != null && m_Transfer.IsDone); }
        }

        internal float downloadProgress
        {
            get { return m_Transfer == null ? 0f : m_Transfer.Progress; }
        }

        public ulong downloadedBytes
        {
            get { return m_Transfer == null ? 0UL : (ulong)m_Transfer.Received; }
        }

        private long responseCode
        {
            get { return m_Transfer != null && m_Transfer.IsDone ? m_Transfer.StatusCode : 0; }
        }

        public bool isNetworkError
        {
            get { return m_Disposed || (m_Transfer != null && m_Transfer.IsDone && m_Transfer.NetworkError); }
        }

        public bool isHttpError
        {
            get { return !isNetworkError && responseCode >= 400; }
        }

        public string error
        {
            get
            {
                if (m_Transfer == null || !m_Transfer.IsDone)
                    return null;
                if (m_Transfer.NetworkError)
                    return m_Transfer.NetworkErrorText;
                if (m_Transfer.StatusCode >= 400)
                    return "HTTP/1.1 " + m_Transfer.StatusCode + " " + m_Transfer.ReasonPhrase;
                return null;
            }
        }

        public void Dispose()
        {
            if (m_Transfer != null && !m_Transfer.IsDone)
                m_Transfer.Cancel();
            m_Disposed = true;
        }
    }
}
