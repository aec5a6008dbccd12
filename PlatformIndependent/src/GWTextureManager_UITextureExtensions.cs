using UnityEngine;

public static class GWTextureManager_UITextureExtensions
{
	public static Coroutine SetTextureName(this UITexture target, string filePath, bool alterTextureSize = false, bool alterTextureRotation = false, Rect defaultUVRect = default(Rect), System.Action onTextureLoaded = null, bool showDownloadNotification = false)
	{
		return GWTextureManager.Inst.LoadTexture(filePath, target, null, alterTextureSize, alterTextureRotation, defaultUVRect, onTextureLoaded, showDownloadNotification);
	}

	public static Coroutine SetTextureName(this UITexture target, string filePath, string nameInAtlas, bool alterTextureSize = false, bool alterTextureRotation = false, Rect defaultUVRect = default(Rect), System.Action onTextureLoaded = null, bool showDownloadNotification = false,
		bool fitInWidgetAfterAsyncLoad = false, bool trimEmptyEdges = false, bool maintainAspectRatio = false, bool vertFlip = false, bool associateTextureWithWidget = true,
		bool replaceMissingWithPlaceholder = false, bool overrideAssetQuality = false, bool waitTilLoadDone = true)
	{
		// Overriding the asset quality takes the file from the highest quality folder that lists it when the named one does not.
		for (int quality = GWAssetManager.QUALITY_LEVELS; overrideAssetQuality && quality > 0 && !GWTextureManager.Inst.HasEntry(filePath); quality--)
			filePath = System.Text.RegularExpressions.Regex.Replace(filePath, @"^Graphics/\d+/", "Graphics/" + quality + "/");
		if (replaceMissingWithPlaceholder && !GWTextureManager.Inst.HasEntry(filePath))
			return GWTextureManager.Inst.StartCoroutine(IconTextureHelper.SetUnknownTroopCardImage(target));
		System.Action onLoaded = onTextureLoaded;
		if (fitInWidgetAfterAsyncLoad || maintainAspectRatio || vertFlip)
			onLoaded = delegate
			{
				if (target != null && target.mainTexture != null)
				{
					if (fitInWidgetAfterAsyncLoad) target.FitInWidget(filePath, nameInAtlas, trimEmptyEdges: trimEmptyEdges);
					// The widget takes the shown part's shape, keeping its width.
					if (maintainAspectRatio) target.height = Mathf.RoundToInt(target.width * target.uvRect.height * target.mainTexture.height / (target.uvRect.width * target.mainTexture.width));
					if (vertFlip) target.flip = UIBasicSprite.Flip.Vertically;
				}
				if (onTextureLoaded != null) onTextureLoaded();
			};
		return GWTextureManager.Inst.LoadTexture(filePath, associateTextureWithWidget ? target : null, nameInAtlas, alterTextureSize, alterTextureRotation, defaultUVRect, onLoaded, showDownloadNotification, waitTilLoadDone);
	}

	// The first commit's forms that leave the default UV rect out.
	public static Coroutine SetTextureName(this UITexture target, string filePath, string nameInAtlas, bool alterTextureSize, System.Action onTextureLoaded)
	{
		return SetTextureName(target, filePath, nameInAtlas, alterTextureSize, false, default(Rect), onTextureLoaded);
	}

	public static Coroutine SetTextureName(this UITexture target, string filePath, string nameInAtlas, bool alterTextureSize, bool alterTextureRotation, System.Action onTextureLoaded)
	{
		return SetTextureName(target, filePath, nameInAtlas, alterTextureSize, alterTextureRotation, default(Rect), onTextureLoaded);
	}

	// The first commit's form that names vertFlip and maintainAspectRatio in the places of the two bools; its nullable rect
	// keeps calls that pass two bools, a rect and a callback by position on the form above.
	public static Coroutine SetTextureName(this UITexture target, string filePath, string nameInAtlas, bool vertFlip, bool maintainAspectRatio, Rect? defaultUVRect, System.Action onTextureLoaded)
	{
		return SetTextureName(target, filePath, nameInAtlas, defaultUVRect: defaultUVRect.GetValueOrDefault(), onTextureLoaded: onTextureLoaded, maintainAspectRatio: maintainAspectRatio, vertFlip: vertFlip);
	}

	public static Coroutine SetTextureNameFromGraphicsDir(this UITexture target, string filePath, string nameInAtlas = null, bool alterTextureSize = false, bool alterTextureRotation = false, Rect defaultUVRect = default(Rect), bool showDownloadingNotification = false)
	{
		return SetTextureName(target, string.Format(GWAssetManager.ASSET_GRAPHICS_QUALITY_PATH + "{0}", filePath), nameInAtlas, alterTextureSize, alterTextureRotation, defaultUVRect, null, showDownloadingNotification);
	}

	#region Removing the rest of the functions because the filePath is needed for caching.
	[System.Obsolete("This function is obsolete. Please pass in a filepath instead!")]
	public static void SetTextureSpriteName(this UITexture target, string nameInAtlas = null,
		bool alterTextureSize = false, bool alterTextureRotation = false,
		Rect defaultUVRect = default(Rect))
	{
		GWTextureManager.Inst.SetTextureSpriteName(target, nameInAtlas, alterTextureSize, alterTextureRotation, defaultUVRect);
	}
	#endregion

	public enum HorizontalAnchor
	{
		Left,
		Center,
		Right
	}

	public enum VerticalAnchor
	{
		Bottom,
		Center,
		Top
	}

	/// <summary>
	///     Attempt to fit the texture in the widget size based on scale and how
	///     it would look in the atlas based on nameInAtlas. If nameInAtlas is
	///     null, assumes entire atlas is stretched across target widget's size
	/// </summary>
	/// <param name="target"></param>
	/// <param name="nameInAtlas"></param>
	/// <param name="horizAnchor"></param>
	/// <param name="vertAnchor"></param>
	/// <param name="trimEmptyEdges"></param>
	public static void FitInWidget(this UITexture target, string filePath, string nameInAtlas,
		HorizontalAnchor horizAnchor = HorizontalAnchor.Center,
		VerticalAnchor vertAnchor = VerticalAnchor.Center,
		bool trimEmptyEdges = false, bool fillLeft = false, bool fitStretched = false)
	{
		// Falls back to looking the entry up by the widget's current texture when the path is not
		// known.
		var entry = GWTextureManager.Inst.FindEntry(filePath);
		if (entry == null)
		{
			FitInWidget(target, nameInAtlas, horizAnchor, vertAnchor, trimEmptyEdges, fillLeft, fitStretched);
			return;
		}

		FitInWidget(target, entry, nameInAtlas, horizAnchor, vertAnchor, trimEmptyEdges, fillLeft, fitStretched);
	}

	/// <summary>
	///     Attempt to fit the texture in the widget size based on scale and how
	///     it would look in the atlas based on nameInAtlas. If nameInAtlas is
	///     null, assumes entire atlas is stretched across target widget's size
	/// </summary>
	/// <param name="target"></param>
	/// <param name="nameInAtlas"></param>
	/// <param name="horizAnchor"></param>
	/// <param name="vertAnchor"></param>
	/// <param name="trimEmptyEdges"></param>
	[System.Obsolete("This function is obsolete and should be replaced to pass in the filebase or GWTextureManager.Entry directly!")]
	public static void FitInWidget(this UITexture target, string nameInAtlas,
		HorizontalAnchor horizAnchor = HorizontalAnchor.Center,
		VerticalAnchor vertAnchor = VerticalAnchor.Center,
		bool trimEmptyEdges = false, bool fillLeft = false, bool fitStretched = false)
	{
		var entry = target != null ? GWTextureManager.Inst.FindEntry(target.mainTexture) : null;
		FitInWidget(target, entry, nameInAtlas, horizAnchor, vertAnchor, trimEmptyEdges, fillLeft, fitStretched);
	}

	/// <summary>
	///     Attempt to fit the texture in the widget size based on scale and how
	///     it would look in the atlas based on nameInAtlas. If nameInAtlas is
	///     null, assumes entire atlas is stretched across target widget's size
	/// </summary>
	/// <param name="target"></param>
	/// <param name="entry"></param>
	/// <param name="nameInAtlas"></param>
	/// <param name="horizAnchor"></param>
	/// <param name="vertAnchor"></param>
	/// <param name="trimEmptyEdges"></param>
	public static void FitInWidget(this UITexture target, GWTextureManager.Entry entry, string nameInAtlas,
		HorizontalAnchor horizAnchor = HorizontalAnchor.Center,
		VerticalAnchor vertAnchor = VerticalAnchor.Center,
		bool trimEmptyEdges = false, bool fillLeft = false, bool fitStretched = false)
	{
		if (target == null) return;
		if (entry == null) return;

		GWTextureAtlas.Entry atlasEntry = null;
		if (nameInAtlas == null)
		{
			var atlas = entry.Atlas;
			if (atlas != null)
			{
				// With no name given, the entry named after the main texture is used.
				atlasEntry = atlas.FindEntry(entry.MainTexture.name);
			}
		}
		else
		{
			var atlas = entry.Atlas;
			if (atlas != null)
			{
				atlasEntry = atlas.FindEntry(nameInAtlas);
				if (atlasEntry == null)
				{
					// Fallback: first entry whose name contains the given name minus ".png", so a
					// short name can match a longer entry.
					var nameInAtlasWithoutExtension = nameInAtlas.Replace(".png", string.Empty);
					atlasEntry = atlas.Entries.Find(el => el.Name.Contains(nameInAtlasWithoutExtension));
				}
			}
		}

		// No matching atlas entry leaves the widget's draw region unchanged.
		if (atlasEntry == null)
		{
			return;
		}

		// Untrimmed sprites have no frame size, so the stored size stands in for it.
		var frameWidth = atlasEntry.FrameWidth > 0 ? atlasEntry.FrameWidth : atlasEntry.Width;
		var frameHeight = atlasEntry.FrameHeight > 0 ? atlasEntry.FrameHeight : atlasEntry.Height;

		var width = frameWidth / atlasEntry.Scale;
		var height = frameHeight / atlasEntry.Scale;

		// Trimming draws only the packed pixels, dropping the transparent border the frame adds.
		if (trimEmptyEdges)
		{
			width = atlasEntry.ScaledWidth;
			height = atlasEntry.ScaledHeight;
		}

		float entryWidth = atlasEntry.Width;
		float entryHeight = atlasEntry.Height;
		// A rotated sprite is stored turned a quarter turn, so its stored width and height swap,
		// and the anchors are swapped as well; the casts rely on both enums ordering their three
		// values the same way.
		if (atlasEntry.Rotated)
		{
			if (!trimEmptyEdges)
			{
				entryWidth = atlasEntry.Height;
				entryHeight = atlasEntry.Width;
			}
			
			var tempAnchor = horizAnchor;
			horizAnchor = (HorizontalAnchor)vertAnchor;
			vertAnchor = (VerticalAnchor)tempAnchor;
		}

		// Margins between the packed pixels and the full frame; e.g. frame 100 wide, FrameX -10,
		// width 70 gives left 10 and right 20.
		var left = Mathf.Abs(atlasEntry.FrameX);
		var right = Mathf.Abs(frameWidth - left - entryWidth);

		var bottom = Mathf.Abs(atlasEntry.FrameY);
		var top = Mathf.Abs(frameHeight - bottom - entryHeight);

		// A stretched fit first grows or shrinks the image until one side meets the widget's.
		if (fitStretched)
		{
			float stretch = 1f / Mathf.Max(width / target.width, height / target.height);
			width *= stretch;
			height *= stretch;
			left *= stretch;
			right *= stretch;
			top *= stretch;
			bottom *= stretch;
		}

		// Shrinks uniformly so the width fits, then checks the height again after that shrink;
		// only shrinks, never enlarges.
		float scaleWidth = width / target.width;
		if (scaleWidth > 1)
		{
			float scale = 1f / scaleWidth;
			width *= scale;
			height *= scale;
			left *= scale;
			right *= scale;
			top *= scale;
			bottom *= scale;
		}

		float scaleHeight = height / target.height;
		if (scaleHeight > 1)
		{
			float scale = 1f / scaleHeight;
			width *= scale;
			height *= scale;
			left *= scale;
			right *= scale;
			top *= scale;
			bottom *= scale;
		}

		// widget calcs
		float widgetWidthLeft = 0f;
		float widgetWidthRight = 0f;
		float widgetWidthBottom = 0f;
		float widgetWidthTop = 0f;
		switch (horizAnchor)
		{
			case HorizontalAnchor.Left:
				widgetWidthLeft = 0;
				// Fractions of the widget left empty on each side; e.g. image 50 in a widget 200
				// wide leaves 0.75, all on the right for a left anchor or 0.375 each side centred.
				widgetWidthRight = 1 - (width / target.width);
				break;
			case HorizontalAnchor.Center:
				var widgetWidthCenterFactor = 1 - (width / target.width);
				widgetWidthLeft = widgetWidthCenterFactor * 0.5f;
				widgetWidthRight = widgetWidthCenterFactor * 0.5f;
				break;
			case HorizontalAnchor.Right:
				widgetWidthLeft = 1 - (width / target.width);
				widgetWidthRight = 0;
				break;
		}
		switch (vertAnchor)
		{
			case VerticalAnchor.Top:
				widgetWidthBottom = 0;
				widgetWidthTop = 1 - (height / target.height);
				break;
			case VerticalAnchor.Center:
				var widgetWidthCenterFactor = 1 - (height / target.height);
				widgetWidthBottom = widgetWidthCenterFactor * 0.5f;
				widgetWidthTop = widgetWidthCenterFactor * 0.5f;
				break;
			case VerticalAnchor.Bottom:
				widgetWidthBottom = 1 - (height / target.height);
				widgetWidthTop = 0;
				break;
		}

		if (!trimEmptyEdges)
		{
			// atlas entry
			widgetWidthLeft += (left / target.width) / atlasEntry.Scale;
			widgetWidthRight += (right / target.width) / atlasEntry.Scale;
			widgetWidthBottom += (bottom / target.height) / atlasEntry.Scale;
			widgetWidthTop += (top / target.height) / atlasEntry.Scale;
		}

		// Rotates the four margins a quarter turn to undo the stored rotation before they reach
		// the draw region.
		if (atlasEntry.Rotated && !trimEmptyEdges)
		{
			var tempWidth = widgetWidthLeft;
			widgetWidthLeft = widgetWidthTop;
			widgetWidthTop = widgetWidthRight;
			widgetWidthRight = widgetWidthBottom;
			widgetWidthBottom = tempWidth;
		}

		// Filling left draws the image out to the widget's left edge.
		if (fillLeft)
		{
			widgetWidthLeft = 0f;
		}

		// drawRegion is (left, bottom, right, top) as fractions 0..1; Top is passed second because
		// the vertical anchors fill the opposite fields.
		target.drawRegion = new Vector4(widgetWidthLeft, widgetWidthTop, 1 - widgetWidthRight, 1 - widgetWidthBottom);
	}
}
