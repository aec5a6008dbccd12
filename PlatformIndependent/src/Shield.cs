using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Draws a guild shield from four stacked textures: base background, masked foreground, frame and
/// emblem, each tinted separately.
/// </summary>
public class Shield : MonoBehaviour
{
	public UITexture BaseBackground;
	public UITexture BaseForeground;
	public UITexture Frame;
	public UITexture Emblem;

	/// <summary>
	/// Indices the textures were last loaded for; a part reloads only when its index differs or its
	/// texture is missing.
	/// </summary>
	protected int previousShieldIndex;
	protected int previousMaskIndex;
	protected int previousFrameIndex;
	protected int previousEmblemIndex;

	public int ShieldIndex
	{
		get;
		protected set;
	}

	public int MaskIndex
	{
		get;
		protected set;
	}

	public int ShieldColorIndex
	{
		get;
		protected set;
	}

	public int MaskColorIndex
	{
		get;
		protected set;
	}

	public int FrameIndex
	{
		get;
		protected set;
	}

	public int FrameColorIndex
	{
		get;
		protected set;
	}

	public int EmblemIndex
	{
		get;
		protected set;
	}

	public int EmblemColorIndex
	{
		get;
		protected set;
	}

	public Coroutine Init(GuildData guildData)
	{
		// A missing guild hides the shield and returns no coroutine, so callers must handle null.
		if (guildData == null)
		{
			gameObject.SetActive(false);
			return null;
		}

		return Init(guildData.Shield, guildData.ShieldMask, guildData.ShieldFrame, guildData.ShieldEmblem, guildData.ShieldColor, guildData.ShieldMaskColor, guildData.ShieldFrameColor, guildData.ShieldEmblemColor);
	}

	public Coroutine Init(GuildLeagueEntryData guildEntry)
	{
		if (guildEntry == null)
		{
			gameObject.SetActive(false);
			return null;
		}

		return Init(guildEntry.Shield, guildEntry.ShieldMask, guildEntry.ShieldFrame, guildEntry.ShieldEmblem, guildEntry.ShieldColor, guildEntry.ShieldMaskColor, guildEntry.ShieldFrameColor, guildEntry.ShieldEmblemColor);
	}

	public Coroutine Init(LiveEventsLeaderboardData guildLEData)
	{
		if (guildLEData == null)
		{
			gameObject.SetActive(false);
			return null;
		}

		return Init(guildLEData.Shield, guildLEData.ShieldMask, guildLEData.ShieldFrame, guildLEData.ShieldEmblem, guildLEData.ShieldColor, guildLEData.ShieldMaskColor, guildLEData.ShieldFrameColor, guildLEData.ShieldEmblemColor);
	}

	/// Start an asynchronous Init request for the shield.
	/// The requested image parts will load in the background
	/// and the shield won't display immediately.
	public Coroutine Init(int shieldIndex, int maskIndex, int frameIndex, int emblemIndex, int shieldColorIndex = -1, int maskColorIndex = -1, int frameColorIndex = -1, int emblemColorIndex = -1)
	{
		ShieldIndex = shieldIndex;
		MaskIndex = maskIndex;
		FrameIndex = frameIndex;
		EmblemIndex = emblemIndex;

		if (shieldColorIndex >= 0)		ShieldColorIndex = shieldColorIndex;
		if (maskColorIndex >= 0)		MaskColorIndex = maskColorIndex;
		if (frameColorIndex >= 0)		FrameColorIndex = frameColorIndex;
		if (emblemColorIndex >= 0)		EmblemColorIndex = emblemColorIndex;

		// Run on the game state object so loading continues even if this shield is inactive, which
		// would stop its own coroutines.
		return GWGameState.Inst.StartCoroutine(InitAsync());
	}

	/// Load all the shield textures asynchronously, then set the rim/crest colors.
	protected IEnumerator InitAsync()
	{
		List<Coroutine> runningCoroutines = new List<Coroutine>();

		// get the shield index as a parsed string because it's used in all these textures
		string shieldIndexString = ShieldIndex.ToString("000");

		// background and foreground need updating if either the shield index or the mask index changes
		if (previousShieldIndex != ShieldIndex
			|| (BaseBackground.mainTexture == null)
			|| (BaseForeground.mainTexture == null))
		{
			// Background and foreground both use the shield base image; the mask applied to the
			// foreground is what sets them apart.
			string shieldFilePath = HelperFunctions.GetGuildShieldBasePath(shieldIndexString);
			string shieldFileBase = "Shield_" + shieldIndexString;

			runningCoroutines.Add(BaseBackground.SetTextureName(shieldFilePath, shieldFileBase,
				false, true, new Rect(), () =>
				{
					BaseBackground.FitInWidget(
						shieldFilePath,
						shieldFileBase,
						GWTextureManager_UITextureExtensions.HorizontalAnchor.Center,
						GWTextureManager_UITextureExtensions.VerticalAnchor.Center);
				}));
			runningCoroutines.Add(BaseForeground.SetTextureName(shieldFilePath, shieldFileBase,
				false, true, new Rect(), () =>
				{
					BaseForeground.FitInWidget(
						shieldFilePath,
						shieldFileBase,
						GWTextureManager_UITextureExtensions.HorizontalAnchor.Center,
						GWTextureManager_UITextureExtensions.VerticalAnchor.Center);
				}));
		}

		// frame needs updating if the frame index changes
		if (previousFrameIndex != FrameIndex
			|| previousShieldIndex != ShieldIndex
			|| (Frame.mainTexture == null))
		{
			// The frame path depends on the shield index, so the frame also reloads when the shield
			// index changes.
			string frameFilePath = HelperFunctions.GetGuildShieldFramePath(shieldIndexString);
			string frameFileBase = "Frame_" + FrameIndex.ToString("000");

			runningCoroutines.Add(Frame.SetTextureName(frameFilePath, frameFileBase,
				false, true, new Rect(), ()=>
				{
					Frame.FitInWidget(
						frameFilePath,
						frameFileBase,
						GWTextureManager_UITextureExtensions.HorizontalAnchor.Center,
						GWTextureManager_UITextureExtensions.VerticalAnchor.Center);
				}));
		}

		// emblem needs updating if the emblem index changes
		if (previousEmblemIndex != EmblemIndex
			|| (Emblem.mainTexture == null))
		{
			string emblemFileName = HelperFunctions.GetGuildShieldEmblemPath();
			string emblemFileBase = "Sigil_" + EmblemIndex.ToString("000");

			runningCoroutines.Add(Emblem.SetTextureName(emblemFileName, emblemFileBase,
				false, true, new Rect(), () =>
				{
					Emblem.FitInWidget(
						emblemFileName,
						emblemFileBase,
						GWTextureManager_UITextureExtensions.HorizontalAnchor.Center,
						GWTextureManager_UITextureExtensions.VerticalAnchor.Center);
				}));
		}

		// mask texture only needs to reload if the mask index changes
		if (previousMaskIndex != MaskIndex
			|| (BaseForeground.maskTexture == null))
		{
			// run our own coroutine for mask atlas texture
			runningCoroutines.Add(GWGameState.Inst.StartCoroutine(InitShieldMaskAsync()));
		}

		// set initial shield colors or refresh them in case colors are changing AND any of the pieces are colorable
		SetShieldPartColors(-1, -1, -1, -1);

		// record values the shield is built with
		previousShieldIndex = ShieldIndex;
		// Recorded before the loads finish, so a second Init during loading will not queue the
		// same textures again.
		previousMaskIndex = MaskIndex;
		previousFrameIndex = FrameIndex;
		previousEmblemIndex = EmblemIndex;

		// wait until all dependent assets are loaded
		for (int i = 0; i < runningCoroutines.Count; i++)
		{
			yield return runningCoroutines[i];
		}
	}
	
	/// Wait for all shield mask textures to be loaded, then assign the mask.
	/// NOTE: this requires its own function because the process to load the mask differs from other textures.
	protected IEnumerator InitShieldMaskAsync()
	{
		List<Coroutine> runningCoroutines = new List<Coroutine>();

		string maskIndexString = MaskIndex.ToString("000");
		string filePath = HelperFunctions.GetGuildShieldMaskPath(maskIndexString);
		string fileBase = "Mask_" + maskIndexString;

		// grab bulk useful params from texture manager, loading the texture if needed.
		GWTextureManager.Inst.LoadTexture(filePath, null, null, false, false, new Rect(), () =>
		{
			// now that the atlas is loaded, we can grab the atlas entries and texture entries
			GWTextureManager.Entry maskEntry;
			GWTextureAtlas.Entry atlasEntry;

			// If the mask entry is missing the mask stays unset, and the wait loop below finds
			// nothing to wait for.
			if (!GWTextureManager.Inst.GetTextureAndAtlasEntries(filePath, fileBase, out maskEntry, out atlasEntry))
			{
				return;
			}

			// async load the mask texture
			runningCoroutines.Add(GWAssetManager.Inst.GetAsset<Texture>(filePath, gotTexture =>
			{
				BaseForeground.maskTexture = gotTexture;
			}));
		}, false);

		// wait until assets load
		for (int i = 0; i < runningCoroutines.Count; i++)
		{
			yield return runningCoroutines[i];
		}

		// mark the shield as having changed
		BaseForeground.MarkAsChanged();
	}

	/// Change the colors of each of the shield textures based on cached values or input
	public void SetShieldPartColors(int shieldColorIndex = -1, int maskColorIndex = -1, int frameColorIndex = -1, int emblemColorIndex = -1)
	{
		if (shieldColorIndex < 0)		shieldColorIndex = ShieldColorIndex;
		if (maskColorIndex < 0)			maskColorIndex = MaskColorIndex;
		if (frameColorIndex < 0)		frameColorIndex = FrameColorIndex;
		if (emblemColorIndex < 0)		emblemColorIndex = EmblemColorIndex;

		ShieldColorIndex = shieldColorIndex;
		MaskColorIndex = maskColorIndex;
		FrameColorIndex = frameColorIndex;
		EmblemColorIndex = emblemColorIndex;

		GuildShieldMgr gsm = GuildShieldMgr.Inst;

		BaseBackground.color = gsm.GetColorForPart(ShieldColorIndex, ShieldIndex, GuildShieldMgr.ShieldType.Base);
		BaseForeground.color = gsm.GetColorForPart(MaskColorIndex, MaskIndex, GuildShieldMgr.ShieldType.Mask);
		Frame.color = gsm.GetColorForPart(FrameColorIndex, FrameIndex, GuildShieldMgr.ShieldType.Frame);
		Emblem.color = gsm.GetColorForPart(EmblemColorIndex, EmblemIndex, GuildShieldMgr.ShieldType.Emblem);
	}

	/// Toggle the shield's active state to make it redraw.
	/// This might be needed for some changes to the shield because of the shader it uses?
	public void ForceRedrawShield()
	{
		gameObject.SetActive(false);
		gameObject.SetActive(true);
	}

	/// <summary>
	/// Clears textures and sets previous indices to -1 so the next Init reloads every part.
	/// </summary>
	public void ResetShield()
	{
		ShieldIndex = 0;
		MaskIndex = 0;
		ShieldColorIndex = 0;
		MaskColorIndex = 0;
		FrameIndex = 0;
		FrameColorIndex = 0;
		EmblemIndex = 0;
		EmblemColorIndex = 0;

		BaseBackground.mainTexture = null;
		BaseForeground.mainTexture = null;
		BaseForeground.maskTexture = null;
		Frame.mainTexture = null;
		Emblem.mainTexture = null;

		previousShieldIndex = -1;
		previousMaskIndex = -1;
		previousFrameIndex = -1;
		previousEmblemIndex = -1;
	}
}
