/*
 * Serializable record of one asset's size, hash string and version number, with a multi-line
 * ToString.
 */
using System;

[Serializable]
public class AssetVersionsEntry
{
	public long             nSize;
	public string           sHash;
	public uint             nVersion;

	public AssetVersionsEntry() { }

    /// <summary>
    /// Leaves the version at 0 when only the size and hash are known.
    /// </summary>
    public AssetVersionsEntry(long size, string hash)
    {
        nSize = size;
        sHash = hash;
        nVersion = 0;
    }

    public AssetVersionsEntry(long size, string hash, uint version)
    {
        nSize = size;
        sHash = hash;
        nVersion = version;
    }

    public override string ToString()
    {
        return string.Format("nSize: {0} \nsHash: {1} \nnVersion: {2}", nSize, sHash, nVersion);

    }
}
