/// <summary>
/// A texture file and the named image inside it, as passed to GWTextureManager.
/// </summary>
public struct AssetBundleLink
{
	public string FileName;
	public string FileBase;

	public AssetBundleLink(string fileName, string fileBase)
	{
		FileName = fileName;
		FileBase = fileBase;
	}
}
