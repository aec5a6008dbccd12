// Stand-in for the Facebook SDK's FB entry point (it initialises; no one is ever logged in), written for this game's calls.
namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public static class FB
    {
        /// <summary>
        /// Reports the initialisation as complete. There is no Facebook session on this platform,
        /// so no user is ever logged in.
        /// </summary>
        public static void Init(string appId, string cookie, bool logging, bool debug, bool status, bool xfbml,
            bool frictionlessRequests, string authResponse, string locale, HideUnityDelegate onHideUnity, InitDelegate onInitComplete)
        {
            if (onInitComplete != null)
            {
                onInitComplete();
            }
        }
    }
}
