// Stand-in for the Unity engine API, written for this game's calls: EngineHost, the host side that the start program and tests use to drive it (not part of the engine's own API).
using System;

namespace UnityEngine
{
    public static class EngineHost
    {
        /// <summary>Environment variable that overrides Application.persistentDataPath (PlayerPrefs and saves go there).</summary>
        public const string PersistentDataPathVariable = "ENGINE_PERSISTENT_DATA_PATH";

        /// <summary>Environment variable that overrides the folder Resources.Load reads from.</summary>
        public const string ResourcesPathVariable = "ENGINE_RESOURCES_PATH";

        /// <summary>Runs one frame of deltaTime seconds (unscaled): scene loads, Start, FixedUpdate, Update, coroutines, LateUpdate, end of frame, destroys.</summary>
        public static void Step(float deltaTime)
        {
            EngineLoop.Step(deltaTime);
        }

        /// <summary>Waits, up to the given real time, for the HTTP exchanges with this machine's own servers: a host that runs frames faster than real time gets their replies in the next frame, whatever the machine's speed.</summary>
        public static void WaitForLocalTransfers(int milliseconds)
        {
            HttpTransfer.WaitForLocal(milliseconds);
        }

        /// <summary>Registers the set-up that builds the scene called name when it is loaded.</summary>
        public static void RegisterScene(string name, Action setUp)
        {
            EngineLoop.RegisterScene(name, setUp);
        }

        /// <summary>Loads a registered scene at once (what the engine does for the first scene of a build).</summary>
        public static void LoadScene(string name)
        {
            if (!EngineLoop.HasScene(name))
                throw new ArgumentException("No scene registered under the name " + name);
            EngineLoop.LoadSceneNow(name);
        }

        /// <summary>Presses (true) or releases (false) a key or mouse button (KeyCode.Mouse0...); GetKeyDown/Up see it for one frame.</summary>
        public static void SetKey(KeyCode key, bool held)
        {
            Input.SetKey(key, held);
        }

        /// <summary>Sets a named input axis (-1..1).</summary>
        public static void SetAxis(string name, float value)
        {
            Input.SetAxis(name, value);
        }

        /// <summary>Types text: Input.inputString holds it for the next frame.</summary>
        public static void TypeText(string text)
        {
            Input.inputString += text ?? "";
        }

        /// <summary>True once Application.Quit has been called; the host ends its loop.</summary>
        public static bool QuitRequested
        {
            get { return Application.s_QuitRequested; }
        }
    }
}
