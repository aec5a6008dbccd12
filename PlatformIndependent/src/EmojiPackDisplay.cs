using UnityEngine;

/// <summary>
/// Tile for one emoji pack. Unlike portraits and titles, it lays out a grid of the pack's emojis
/// and never shows an equipped marker.
/// </summary>
public class EmojiPackDisplay : SocialItemDisplay
{
	protected static string EmojiText;

	public UITexture EmojiTexture;
	public GWSizer EmojiSizerHolder;
	public GWSizer BaseEmojiHolder;

	protected GWSizer[] EmojiHolders;
	protected UITexture[] EmojiTextures;

	protected EmojiPack EmojiPack;


	public override RewardType SocialItemType
	{
		get { return RewardType.ChatEmoji; }
	}

	public override string SocialItemTypeString
	{
		get
		{
			// The type string is cached in a static field, shared by every emoji tile, and built
			// only on first use.
			if (string.IsNullOrEmpty(EmojiText))
			{
				// This is a bit of a hack but we need to do some reflection.
				EmojiText = SocialItemType.ToString();
			}
			return EmojiText;
		}
	}

	// Overloaded InitData method -- NOTE MAKE SURE BASE IS CALLED.
	public void InitData(EmojiPack emojiPack, TaskProgress taskProgress, System.Action callback = null)
	{
		EmojiPack = emojiPack;
		// EmojiPack must be assigned before the base call. The base calls GetName,
		// IsThisSocialItemUnlocked and CanPurchaseSocialItem, and all of them read EmojiPack.
		base.InitData(taskProgress, false, callback);
		InitEmojiData();
	}


	/// <summary>
	/// maxColumns is the number of emojis per holder row. A null pack hides the whole emoji area.
	/// </summary>
	protected void InitEmojiData(int maxColumns = 4)
	{
		// Only show emojis if this is a packageable emoji.
		if (EmojiPack == null)
		{
			EmojiSizerHolder.gameObject.SetActive(false);
			return;
		}

		// Enable the holding texture so it can be coppied.
		EmojiTexture.cachedGameObject.SetActive(true);

		// Fill in the emoji pack for this object.
		EmojiPack.Emoji[] emojis = EmojiPack.Emojis;
		if (emojis != null && emojis.Length > 0)
		{
			AssetBundleEmojiProvider emojiProvider = EmojiMgr.GetCurrentEmojiProvider() as AssetBundleEmojiProvider;
			string filePath = (emojiProvider != null) ? emojiProvider.FullAssetFilePath : string.Empty;

			// I have to layout the holders newly since the places in the prefab were not set well.
			int emojiCount = emojis.Length;
			// Computes the number of holder rows. For 5 emojis and 4 columns, 1.25 - 0.05 rounds
			// up to 2 rows. For 8 emojis it is 2.0 - 0.05, which also rounds up to 2.
			int emojiHolderCount = Mathf.CeilToInt(emojiCount / (float)maxColumns - 0.05f);
			EmojiHolders = new GWSizer[emojiHolderCount];
			EmojiTextures = new UITexture[emojiCount];
			GameObject holderParent = EmojiSizerHolder.gameObject;
			// The prefab's own holder is reused as row 0. Because emojiCount is at least 1, there
			// is always at least one row.
			EmojiHolders[0] = this.BaseEmojiHolder;
			for (int i = 1; i < emojiHolderCount; i++)
			{
				EmojiHolders[i] = holderParent.InstantiateChild<GWSizer>(this.BaseEmojiHolder);
			}

			// Go through each of the emojis and get their texture and set the name (later we will not know how many so layout is making this hard).
			for (int i = 0; i < emojiCount; i++)
			{
				// Get the emoji and it's associated UITexture holder
				EmojiPack.Emoji thisEmoji = emojis[i];
				// Emojis fill the rows in order. With 4 columns, emoji index 5 lands in row 1.
				int textureHolderIndex = i / maxColumns;

				UITexture newTexture = (UITexture)EmojiHolders[textureHolderIndex].gameObject.InstantiateChild<UITexture>(EmojiTexture);
				newTexture.SetTextureName(filePath, thisEmoji.SpriteName, false, false, default(Rect), delegate ()
				{
					newTexture.FitInWidget(filePath, thisEmoji.SpriteName, GWTextureManager_UITextureExtensions.HorizontalAnchor.Center, GWTextureManager_UITextureExtensions.VerticalAnchor.Center, false);
				}, false);

				EmojiTextures[i] = newTexture;
			}

			// Now we have to force refresh each of our holders so it all layouts properly.
			for (int i = 0; i < EmojiHolders.Length; i++)
			{
				EmojiHolders[i].ForceRefresh();
			}

			EmojiSizerHolder.ForceRefresh();
		}


		// Turn off the default in-active holding texture to prepare it for re-use.
		EmojiTexture.cachedGameObject.SetActive(false);
	}

	protected override string GetName()
	{
		// With no pack, a label id built from GetId is returned. That id is -1 in this case.
		return (EmojiPack != null) ? EmojiPack.LocalizedName : string.Format("[EMOJISET_{0}]", GetId());
	}

	protected override bool IsThisSocialItemUnlocked()
	{
		// A missing pack counts as locked and not purchasable, so the tile falls through to the
		// event unlock text.
		if (EmojiPack == null)
		{
			return false;
		}

		return GWGameState.Inst.UserData.IsChatEmojiPackUnlocked(EmojiPack.Id);
	}

	protected override bool CanPurchaseSocialItem()
	{
		if (EmojiPack == null)
		{
			return false;
		}

		return EmojiPack.IsPurchasable;
	}

	protected override int GetId()
	{
		return (EmojiPack != null) ? EmojiPack.Id : -1;
	}
}
