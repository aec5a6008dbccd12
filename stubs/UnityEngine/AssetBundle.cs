// Stand-in for the Unity engine API (AssetBundle, Caching, Hash128: no bundle is ever cached or found), written for this game's calls.
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Hash128 : IEquatable<Hash128>
    {
        private readonly ulong m_High;
        private readonly ulong m_Low;

        private Hash128(ulong high, ulong low)
        {
            m_High = high;
            m_Low = low;
        }

        /// <summary>Up to 32 hex digits; anything else gives the empty hash.</summary>
        public static Hash128 Parse(string hashString)
        {
            if (string.IsNullOrEmpty(hashString))
                return new Hash128();
            string hex = hashString.Trim().PadRight(32, '0');
            if (hex.Length > 32)
                hex = hex.Substring(0, 32);
            ulong high, low;
            if (!ulong.TryParse(hex.Substring(0, 16), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out high) ||
                !ulong.TryParse(hex.Substring(16), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out low))
                return new Hash128();
            return new Hash128(high, low);
        }

        public bool Equals(Hash128 other) { return m_High == other.m_High && m_Low == other.m_Low; }
        public override bool Equals(object obj) { return obj is Hash128 h && Equals(h); }
        public override int GetHashCode() { return m_High.GetHashCode() ^ m_Low.GetHashCode(); }
        public override string ToString() { return m_High.ToString("x16") + m_Low.ToString("x16"); }
    }

    /// <summary>The stand-in keeps no bundle cache.</summary>
    public static class Caching
    {
        public static bool IsVersionCached(string url, Hash128 hash)
        {
            // Always false in this stub, which keeps no cache; Unity answers from its cache
            // whether that version of the bundle is stored.
            return false;
        }

        public static bool ClearOtherCachedVersions(string assetBundleName, Hash128 hash)
        {
            return true;
        }

        public static bool ClearCache()
        {
            return true;
        }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        internal AssetBundleRequest()
        {
            SetDone();
        }

        public Object asset
        {
            // Always null in this stub; in Unity a finished request gives the asset that was
            // loaded.
            get { return null; }
        }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        internal AssetBundleCreateRequest()
        {
            SetDone();
        }

        public AssetBundle assetBundle
        {
            get { return null; }
        }
    }

    /// <summary>No bundle can be opened, so no instance is ever handed out.</summary>
    public sealed class AssetBundle : Object
    {
        private AssetBundle()
        {
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            // Only logs an error and returns a finished request with no bundle, where Unity reads
            // the bundle file at this path.
            Debug.LogError("AssetBundle not found: " + path + " (the engine stand-in reads no asset bundles)");
            return new AssetBundleCreateRequest();
        }

        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            return new AssetBundleRequest();
        }

        public AssetBundleRequest LoadAssetAsync<T>(string name)
        {
            return new AssetBundleRequest();
        }

        public AssetBundleRequest LoadAllAssetsAsync()
        {
            return new AssetBundleRequest();
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            OnDestroyNow();
        }
    }
}
