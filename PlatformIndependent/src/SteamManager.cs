using UnityEngine;

#if UNITY_STANDALONE
#if !BLZAE_NOSTEAMWORKS
using Steamworks;

#if UNITY_EDITOR
using UnityEditor;

[InitializeOnLoad]
#endif

public class SteamManager : MonoBehaviour {
    public SteamManager() { }
}

#endif
#endif
