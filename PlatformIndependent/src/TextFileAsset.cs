using UnityEngine;

/// <summary>
/// Asset that holds a single serialized string in Data.
/// </summary>
public class TextFileAsset : ScriptableObject {
    // This is the internal data of this text asset.
    [SerializeField]
    public string Data;
}
