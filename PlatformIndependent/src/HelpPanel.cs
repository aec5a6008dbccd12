/*
 * On wake, loads one help image into each configured texture. The path is built from the asset
 * quality folder and HelpImagesFileName, and each texture is fitted to its widget once loading
 * finishes.
 */
using UnityEngine;

public class HelpPanel : MonoBehaviour
{
	[System.Serializable]
	public struct HelpImageGroup
	{
		public UITexture HelpImage;
		public string HelpImageFileBase;
	}

	public HelpImageGroup[] HelpImages;

	public string HelpImagesFileName = "PvPHelp.png";

	void Awake()
	{
		if (HelpImages == null ||
			HelpImages.Length == 0)
		{
			return;
		}

		for (int i = 0; i < HelpImages.Length; i++)
		{
			if (HelpImages[i].HelpImage == null)
			{
				continue;
			}

			string fileName = string.Format("Graphics/{0}/{1}", GWAssetManager.ASSETS_QUALITY, HelpImagesFileName);
			// These locals are captured so that each callback fits its own texture.
			UITexture texture = HelpImages[i].HelpImage;
			string fileBase = HelpImages[i].HelpImageFileBase;
			texture.SetTextureName(fileName, fileBase, false, true, default(Rect), () => { texture.FitInWidget(fileName, fileBase); });
		}
	}
}
