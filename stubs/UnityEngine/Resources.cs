// Stand-in for the Unity engine API (Resources.Load reading files from a resources folder: $ENGINE_RESOURCES_PATH, else Resources/ beside the program), written for this game's calls.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class ResourceRequest : AsyncOperation
    {
        private readonly Object m_Asset;

        internal ResourceRequest(Object asset)
        {
            m_Asset = asset;
            SetDone();
        }

        public Object asset
        {
            get { return m_Asset; }
        }
    }

    public static class Resources
    {
        private static readonly string[] s_ImageExtensions = { ".png", ".jpg", ".jpeg", ".gif", ".tga", ".psd" };
        private static readonly string[] s_AudioExtensions = { ".wav", ".ogg", ".mp3", ".aif", ".aiff" };
        private static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>();

        // The folder assets are read from.
        internal static string RootPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable(EngineHost.ResourcesPathVariable);
                return string.IsNullOrEmpty(path) ? Path.Combine(Application.dataPath, "Resources") : path;
            }
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        /// <summary>The file at path (any extension) under RootPath, as the asset type asked for; null if there is none.</summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (string.IsNullOrEmpty(path) || systemTypeInstance == null)
                return null;
            string key = systemTypeInstance.FullName + "|" + path;
            Object cached;
            if (s_Loaded.TryGetValue(key, out cached) && cached)
                return cached;
            Object asset = null;
            foreach (string file in Candidates(path))
            {
                asset = FromFile(file, systemTypeInstance);
                if (asset != null)
                    break;
            }
            if (asset != null)
                s_Loaded[key] = asset;
            return asset;
        }

        public static ResourceRequest LoadAsync(string path)
        {
            // The asset is loaded at once and the request is already done when returned, where
            // Unity completes it on a later frame.
            return new ResourceRequest(Load(path, typeof(Object)));
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Only the cache is cleared and assets already handed out are not destroyed, whereas
            // Unity unloads assets nothing refers to.
            s_Loaded.Clear();
            AsyncOperation op = new AsyncOperation();
            op.SetDone();
            return op;
        }

        private static IEnumerable<string> Candidates(string path)
        {
            string full = Path.Combine(RootPath, path.Replace('\\', '/').TrimStart('/'));
            string dir = Path.GetDirectoryName(full);
            string stem = Path.GetFileName(full);
            if (!Directory.Exists(dir))
                yield break;
            List<string> found = new List<string>();
            foreach (string file in Directory.GetFiles(dir))
            {
                string name = Path.GetFileName(file);
                if (name.EndsWith(".meta", StringComparison.OrdinalIgnoreCase))
                    continue;
                if (name == stem || Path.GetFileNameWithoutExtension(name) == stem)
                    found.Add(file);
            }
            found.Sort(StringComparer.Ordinal);
            foreach (string file in found)
                yield return file;
        }

        private static bool HasExtension(string file, string[] extensions)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            return Array.IndexOf(extensions, ext) >= 0;
        }

        /// <summary>
        /// Only Texture2D, AudioClip and TextAsset are built from files, so any other asset type
        /// asked for gives null, where Unity can load any kind of asset.
        /// </summary>
        private static Object FromFile(string file, Type type)
        {
            string name = Path.GetFileNameWithoutExtension(file);
            bool image = HasExtension(file, s_ImageExtensions);
            bool audio = HasExtension(file, s_AudioExtensions);
            Object asset = null;
            if (image && type.IsAssignableFrom(typeof(Texture2D)))
            {
                Texture2D tex = new Texture2D(1, 1);
                if (!tex.LoadImage(File.ReadAllBytes(file)))
                    return null;
                asset = tex;
            }
            else if (audio && type.IsAssignableFrom(typeof(AudioClip)))
            {
                asset = new AudioClip(name, AudioClip.WavLength(File.ReadAllBytes(file)));
            }
            else if (!image && !audio && type.IsAssignableFrom(typeof(TextAsset)))
            {
                asset = new TextAsset(File.ReadAllBytes(file));
            }
            if (asset != null)
                asset.name = name;
            return asset;
        }
    }
}
