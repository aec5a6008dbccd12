/*
 * Extends the base emoji manager with asset-bundle icon providers and with release and purchase
 * gating taken from the economy model. Init appends the bundle providers before base
 * initialization. InitData then rebuilds the unreleased and unpurchasable pack sets, flags each
 * pack, and registers every emoji form and alias in the pack lookup, all before base.InitData
 * runs. Ownership checks map an emoji to its pack and ask the user data.
 */
using System.Collections.Generic;
using UnityEngine;

public class GWEmojiMgr : EmojiMgr
{
	public AssetBundleEmojiProvider[]		AssetBundleEmojiIconProviders	= null;

	public static GWEmojiMgr	InstGWEmojiMgr
	{
		// The as cast yields null when the active manager is not a GWEmojiMgr.
		get { return EmojiMgr.Inst as GWEmojiMgr; }
	}

	protected override int		ApproximateCapacity
	{
		get 
		{
			// Counting the bundle providers lets the provider list be sized once for everything
			// that will be added.
			return base.ApproximateCapacity
				+	(AssetBundleEmojiIconProviders != null ? AssetBundleEmojiIconProviders.Length : 0);
		}
	}

	public override void		Init()
	{
		if (EmojiProviders == null)
		{
			// The list is created only when absent, so providers added earlier are kept and the
			// bundle providers are appended after them.
			EmojiProviders = new List<BasicEmojiProvider>(ApproximateCapacity);
		}

		if (AssetBundleEmojiIconProviders != null && AssetBundleEmojiIconProviders.Length > 0)
		{
			EmojiProviders.AddRange(AssetBundleEmojiIconProviders);
		}

		base.Init();
	}

	public override void		InitData()
	{
		GWEconomyModel econModel = GWGameState.Inst.EconomyModel;

		if (econModel != null)
		{
			// These cached arrays are cleared so they are rebuilt from the newly loaded dates.
			ReleasedEmojiPackIdArray		= null;
			PurchasableEmojiPackIdArray		= null;
			_ReleasedEmojiPacks				= null;

			LowestUnreleasedEmojiPack	= econModel.LowestUnreleasedEmojiPackId;
			int highest	= -1;
			SocialMgr.UpdateReleaseDates(ref UnreleasedEmojiPacks, LowestUnreleasedEmojiPack, econModel.EmojiPackReleaseDates, out highest);
			HighestUnreleasedEmojiPack	= highest;

			LowestUnpurchasableEmojiPack	= econModel.LowestUnpurchasableEmojiPackId;
			SocialMgr.UpdateReleaseDates(ref UnpurchasableEmojiPacks, LowestUnpurchasableEmojiPack, econModel.EmojiPackPurchaseDates, out highest);
			HighestUnpurchasableEmojiPack	= highest;
		}

		BasicEmojiProvider basic = GetEmojiProvider() as BasicEmojiProvider;

		if (_EmojiPacks != null)
		{
			for (int i = 0; i < _EmojiPacks.Length; ++i)
			{
				EmojiPack pack = _EmojiPacks[i];
				if (pack == null)
					continue;

				int packId = pack.Id;
				pack.LocalizedName	= LocalizationMgr.GetTextNonParams(pack.Name, null);
				pack.IsReleased		= IsEmojiPackReleased(packId);
				pack.IsPurchasable	= IsEmojiPackPurchasable(packId);

				// Without a BasicEmojiProvider, packs still receive their flags, but no aliases or
				// lookup entries are registered.
				if (basic == null)
					continue;

				EmojiPack.Emoji[] emojis = pack.Emojis;
				if (emojis == null)
					continue;

				for (int j = 0; j < emojis.Length; j++)
				{
					EmojiPack.Emoji e = emojis[j];
					if (e == null || e.Aliases == null)
						continue;

					string key =  e.SpriteName;
					// The sprite name in the provider's output form and each alias all map to the
					// same pack id.
					AddToEmojiPackLookupTable(string.Format(basic.EmojiOutputForm, key), packId);

					for (int k = 0; k < e.Aliases.Length; k++)
					{
						basic.AddEmojiAlias(key, e.Aliases[k]);
						AddToEmojiPackLookupTable(e.Aliases[k], packId);
					}
				}
			}
		}

		// Make sure it's after the init.
		base.InitData();
	}

	public override bool		DoesPlayerOwnEmoji(string emoji)
	{
		GWGameState gws = GWGameState.Inst;
		// With no game state or user data, every emoji is treated as owned.
		if (gws == null || gws.UserData == null)
			return true;

		int packId = GetPackIdForEmoji(emoji);
		return gws.UserData.IsChatEmojiPackUnlocked(packId);
	}
}
