// Stand-in for the Unity engine API (Time, Application, Screen, SystemInfo, QualitySettings, Cursor, ScreenCapture), written for this game's calls.
using System;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        private static float s_TimeScale = 1f;

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float smoothDeltaTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float timeScale
        {
            get { return s_TimeScale; }
            set { s_TimeScale = Math.Max(0f, value); }
        }

        internal static void BeginFrame(float unscaled)
        {
            if (unscaled < 0f)
                unscaled = 0f;
            frameCount++;
            deltaTime = unscaled * s_TimeScale;
            realtimeSinceStartup += unscaled;
            time += deltaTime;
            smoothDeltaTime = frameCount == 1 ? deltaTime : smoothDeltaTime + (deltaTime - smoothDeltaTime) * 0.2f;
        }
    }

    public enum RuntimePlatform
    {
        LinuxPlayer = 13,
        PS4 = 25,
        Switch = 32,
    }

    public enum SystemLanguage
    {
        Chinese = 6,
        English = 10,
        French = 14,
        German = 15,
        Italian = 21,
        Japanese = 22,
        Korean = 23,
        Russian = 30,
        Spanish = 34,
        ChineseSimplified = 40,
        ChineseTraditional = 41,
    }

    public enum LogType
    {
        Error = 0,
        Warning = 2,
        Log = 3,
        Exception = 4,
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public delegate void LowMemoryCallback();

        internal static bool s_QuitRequested;

        public static event LogCallback logMessageReceived;

        /// <summary>
        /// Never raised here, where Unity raises it when the device reports low memory.
        /// </summary>
        public static event LowMemoryCallback lowMemory;

        /// <summary>
        /// Fixed names, where Unity reports the values set for the project.
        /// </summary>
        public static string productName { get; } = "Game";

        private const string CompanyName = "Company";

        public static string identifier { get; } = "com.company.game";

        public static RuntimePlatform platform
        {
            get { return RuntimePlatform.LinuxPlayer; }
        }

        public static bool isPlaying
        {
            get { return true; }
        }

        public static bool isEditor
        {
            get { return false; }
        }

        /// <summary>
        /// Always true, where Unity reports whether the window has focus.
        /// </summary>
        public static bool isFocused
        {
            get { return true; }
        }

        /// <summary>Frames per second the host aims for; -1 leaves it to the host.</summary>
        public static int targetFrameRate { get; set; } = -1;

        public static SystemLanguage systemLanguage
        {
            get
            {
                switch (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
                {
                    case "fr": return SystemLanguage.French;
                    case "de": return SystemLanguage.German;
                    case "it": return SystemLanguage.Italian;
                    case "es": return SystemLanguage.Spanish;
                    case "ru": return SystemLanguage.Russian;
                    case "ja": return SystemLanguage.Japanese;
                    case "ko": return SystemLanguage.Korean;
                    case "zh":
                        string n = CultureInfo.CurrentUICulture.Name;
                        return n.Contains("Hant") || n.EndsWith("TW") || n.EndsWith("HK") ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
                    // Every language not listed above reports English, where Unity names many
                    // more.
                    default: return SystemLanguage.English;
                }
            }
        }

        /// <summary>The folder the player's files live in: the program's folder.</summary>
        public static string dataPath
        {
            get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); }
        }

        public static string streamingAssetsPath
        {
            get { return dataPath + "/StreamingAssets"; }
        }

        /// <summary>A writable folder: $ENGINE_PERSISTENT_DATA_PATH, else a folder under the user's local data.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable(EngineHost.PersistentDataPathVariable);
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), CompanyName, productName);
                path = path.TrimEnd('/', '\\');
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>Nothing is opened; the address is written to the console.</summary>
        public static void OpenURL(string url)
        {
            Console.WriteLine("[engine] OpenURL " + url);
        }

        /// <summary>Sends OnApplicationQuit, saves PlayerPrefs and raises EngineHost.QuitRequested; the host ends its loop.</summary>
        public static void Quit()
        {
            if (s_QuitRequested)
                return;
            s_QuitRequested = true;
            EngineLoop.SendToAll("OnApplicationQuit", null);
            PlayerPrefs.Save();
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            LogCallback handler = logMessageReceived;
            if (handler != null)
                handler(condition, stackTrace, type);
        }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }

        public override string ToString()
        {
            return width + " x " + height + " @ " + refreshRate + "Hz";
        }
    }

    public static class Screen
    {
        public static int width { get; internal set; } = 1920;
        public static int height { get; internal set; } = 1080;
        public static bool fullScreen { get; set; }
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            // Applied at once and clamped to at least 1, where Unity switches the resolution when
            // the current frame ends.
            Screen.width = Math.Max(1, width);
            Screen.height = Math.Max(1, height);
            fullScreen = fullscreen;
        }

        public static Resolution[] resolutions
        {
            // Only the current size at 60 Hz, where Unity lists the modes the display supports.
            get { return new[] { new Resolution { width = width, height = height, refreshRate = 60 } }; }
        }
    }

    public static class SleepTimeout
    {
        public const int SystemSetting = -2;
    }

    public static class SystemInfo
    {
        private static string s_DeviceId;

        /// <summary>The machine's product name as the firmware reports it, else "PC".</summary>
        public static string deviceModel
        {
            get
            {
                try
                {
                    string name = File.ReadAllText("/sys/devices/virtual/dmi/id/product_name").Trim();
                    if (name.Length > 0)
                        return name;
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
                return "PC";
            }
        }

        /// <summary>A stable id for this machine and user, kept in the persistent data folder.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (s_DeviceId == null)
                {
                    string file = Path.Combine(Application.persistentDataPath, "device-id");
                    if (File.Exists(file))
                        s_DeviceId = File.ReadAllText(file).Trim();
                    if (string.IsNullOrEmpty(s_DeviceId))
                    {
                        s_DeviceId = Guid.NewGuid().ToString("N");
                        File.WriteAllText(file, s_DeviceId);
                    }
                }
                return s_DeviceId;
            }
        }
    }

    public static class QualitySettings
    {
        /// <summary>
        /// A fixed set of three levels starting at High, where Unity uses the levels set up for the
        /// project.
        /// </summary>
        private static readonly string[] s_Names = { "Low", "Medium", "High" };
        private static int s_Level = 2;

        public static string[] names
        {
            get { return (string[])s_Names.Clone(); }
        }

        public static int GetQualityLevel()
        {
            return s_Level;
        }

        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            s_Level = Mathf.Clamp(index, 0, s_Names.Length - 1);
        }

        public static void DecreaseLevel()
        {
            SetQualityLevel(s_Level - 1, true);
        }
    }

    public enum CursorMode
    {
        Auto = 0,
    }

    public static class Cursor
    {
        // There is no pointer to draw.
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
        }
    }

    public static class ScreenCapture
    {
        /// <summary>Nothing is drawn, so the capture is a blank screen-sized image.</summary>
        public static Texture2D CaptureScreenshotAsTexture(int superSize)
        {
            int factor = Math.Max(1, superSize);
            return new Texture2D(Screen.width * factor, Screen.height * factor);
        }

        public static void CaptureScreenshot(string filename, int superSize)
        {
            // The file is written at once, where Unity writes the screenshot at the end of the
            // frame.
            File.WriteAllBytes(filename, CaptureScreenshotAsTexture(superSize).EncodeToPNG());
        }
    }
}
