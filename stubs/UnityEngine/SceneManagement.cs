// Stand-in for the Unity engine API (UnityEngine.SceneManagement: loading a scene runs the set-up the host registered for its name), written for this game's calls.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>At the start of the next frame, everything not kept with DontDestroyOnLoad is destroyed and the scene's set-up runs.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return EngineLoop.QueueSceneLoad(sceneName);
        }
    }
}
