/*
 * Tracks which portrait, title and sticker ids are released and which are purchasable, using
 * cutoff ids and per-id flags taken from the game state's economy model. InitSocialData copies
 * each lowest cutoff, fills six flag dictionaries through UpdateReleaseDates, records the highest
 * id each one covers, and clears the cached id arrays. The release checks test an id against its
 * category start index, then the lowest cutoff, then the highest covered id, and finally the
 * dictionary. The purchase checks first require release, then repeat those steps on the purchase
 * data. The Get methods scan an id range once through those checks and cache the result until the
 * next InitSocialData.
 */
using System.Collections.Generic;
using UnityEngine;

public class SocialMgr:MonoBehaviour
{
	/// <summary>
	/// Ids at or above the category start index and below this value count as released without a
	/// dictionary lookup; it is set from the economy model in InitSocialData.
	/// </summary>
	public int LowestUnreleasedPortrait {get;protected set;}
	/// <summary>
	/// Largest id covered by the release flags, never below the lowest cutoff; ids above it count
	/// as not released.
	/// </summary>
	public int HighestUnreleasedPortrait {get;protected set;}
	public int LowestUnpurchasablePortrait {get;protected set;}
	public int HighestUnpurchasablePortrait {get;protected set;}
	public int LowestUnreleasedTitle {get;protected set;}
	public int HighestUnreleasedTitle {get;protected set;}
	public int LowestUnpurchasableTitle {get;protected set;}
	public int HighestUnpurchasableTitle {get;protected set;}
	public int LowestUnreleasedSticker { get; protected set; }
	public int HighestUnreleasedSticker { get; protected set; }
	public int LowestUnpurchasableSticker { get; protected set; }
	public int HighestUnpurchasableSticker { get; protected set; }
	/// <summary>
	/// Each category's ids begin at its own base, and the checks return false below it, so portrait
	/// id 18999 is never released.
	/// </summary>
	public const int TITLE_START_INDEX = 17000;
	public const int PORTRAIT_START_INDEX = 19000;
	public const int STICKER_START_INDEX = 20000;

	/// <summary>
	/// Assigned in Awake; if several instances wake, the last one to do so is kept.
	/// </summary>
	public static SocialMgr Inst = null;

	/// <summary>
	/// Per-id release flags filled by UpdateReleaseDates; null until InitSocialData gets past its
	/// economy model check.
	/// </summary>
	protected Dictionary<int, bool> UnreleasedPortraits;
	/// <summary>
	/// Cached result of GetReleasedPortraitIds; null means the next call rebuilds it.
	/// </summary>
	protected int[] ReleasedPortraitIdArray = null;
	protected Dictionary<int, bool> UnpurchasablePortraits;
	protected int[] PurchasablePortraitIdArray = null;

	protected Dictionary<int, bool> UnreleasedTitles;
	protected int[] ReleasedTitleIdArray = null;
	protected Dictionary<int, bool> UnpurchasableTitles;
	protected int[] PurchasableTitleIdArray = null;

	protected Dictionary<int, bool> UnreleasedStickers;
	protected int[] ReleasedStickerIdArray = null;
	protected Dictionary<int, bool> UnpurchasableStickers;
	protected int[] PurchasableStickerIdArray = null;
	

	void Awake()
	{
		Inst = this;
	}
	
	/// <summary>
	/// Must run before any check that reaches a dictionary, since the dictionaries are created
	/// here. The cached arrays are cleared first, so even when the economy model is missing the
	/// next Get call rebuilds from the cutoffs kept from the previous run.
	/// </summary>
	public void InitSocialData()
	{
		GWEconomyModel econModel = GWGameState.Inst.EconomyModel;

		ReleasedPortraitIdArray = null;
		ReleasedTitleIdArray = null;
		ReleasedStickerIdArray = null;

		PurchasablePortraitIdArray = null;
		PurchasableTitleIdArray = null;
		PurchasableStickerIdArray = null;

		if(econModel == null)
		{
			return;
		}

		this.LowestUnreleasedPortrait = econModel.LowestUnreleasedPortraitId;
		// This variable is reused for the purchase pass below, where UpdateReleaseDates overwrites
		// it through its out argument.
		int highestPortraitId = -1;
		UpdateReleaseDates(ref UnreleasedPortraits, this.LowestUnreleasedPortrait, econModel.PortraitReleaseDates, out highestPortraitId);
		this.HighestUnreleasedPortrait = highestPortraitId;

		this.LowestUnreleasedTitle = econModel.LowestUnreleasedTitleId;
		int highestTitleId = -1;
		UpdateReleaseDates(ref UnreleasedTitles, this.LowestUnreleasedTitle, econModel.TitleReleaseDates, out highestTitleId);
		this.HighestUnreleasedTitle = highestTitleId;

		this.LowestUnreleasedSticker = econModel.LowestUnreleasedStickerId;
		int highestStickerID = -1;
		UpdateReleaseDates(ref UnreleasedStickers, this.LowestUnreleasedSticker, econModel.StickerReleaseDates, out highestStickerID);
		this.HighestUnreleasedSticker = highestStickerID;

		// Purchase cutoffs and flags are built the same way as release ones, but from the
		// purchase-date lists.
		this.LowestUnpurchasablePortrait = econModel.LowestUnpurchasablePortraitId;
		UpdateReleaseDates(ref UnpurchasablePortraits, this.LowestUnpurchasablePortrait, econModel.PortraitPurchaseDates, out highestPortraitId);
		this.HighestUnpurchasablePortrait = highestPortraitId;

		this.LowestUnpurchasableTitle = econModel.LowestUnpurchasableTitleId;
		UpdateReleaseDates(ref UnpurchasableTitles, this.LowestUnpurchasableTitle, econModel.TitlePurchaseDates, out highestTitleId);
		this.HighestUnpurchasableTitle = highestTitleId;

		this.LowestUnpurchasableSticker = econModel.LowestUnpurchasableStickerId;
		UpdateReleaseDates(ref UnpurchasableStickers, this.LowestUnpurchasableSticker, econModel.StickerPurchaseDates, out highestStickerID);
		this.HighestUnpurchasableSticker = highestStickerID;
	}

	/// <summary>
	/// Merges the dated entries into the flag dictionary, then fills every gap from lowestId up to
	/// the highest id seen with true. Example: lowestId 19010 with entries {19012: false, 19015:
	/// true} gives highestId 19015 and flags 19010–19011 true, 19012 false, 19013–19015 true. With
	/// a null or empty list the dictionary is still created and highestId stays lowestId.
	/// </summary>
	public static void UpdateReleaseDates(ref Dictionary<int, bool> checkDictionary, int lowestId, GWEconomyModel.ReleaseDate[] releaseDates, out int highestId)
	{
		highestId = lowestId;
		int length = 0;
		if (releaseDates != null)
		{
			length = releaseDates.Length;
		}

		// An existing dictionary is kept rather than cleared, so entries from an earlier call
		// remain unless the same id comes again.
		if(checkDictionary == null)
		{
			checkDictionary = new Dictionary<int, bool>(length);
		}

		if (length <= 0)
		{

			return;
		}

		for (int i = 0; i < releaseDates.Length; ++i)
		{
			GWEconomyModel.ReleaseDate releaseDate = releaseDates[i];
			// Null entries are skipped, so they neither set a flag nor raise highestId.
			if(releaseDate == null)
			{
				continue;
			}

			// A repeated id overwrites the earlier flag, so the last entry for an id wins.
			if (!checkDictionary.ContainsKey(releaseDate.Id))
			{
				checkDictionary.Add(releaseDate.Id, releaseDate.IsReleased);
			}
			else
			{
				checkDictionary[releaseDate.Id] = releaseDate.IsReleased;
			}

			if (highestId < releaseDates[i].Id)
			{
				highestId = releaseDates[i].Id;
			}
		}

		// Ids between the cutoffs that have no dated entry default to true.
		for (int id = lowestId; id <= highestId; id++)
		{
			if(!checkDictionary.ContainsKey(id))
			{
				checkDictionary.Add(id, true);
			}
		}
	}

	/// <summary>
	/// Example with lowest 19050 and highest 19060: 19020 is released by range, 19070 is not, and
	/// 19055 takes its dictionary flag.
	/// </summary>
	public bool IsPortraitReleased(int portraitId)
	{
		if(portraitId < PORTRAIT_START_INDEX)
		{
			return false;
		}
		if(portraitId < this.LowestUnreleasedPortrait)
		{
			return true;
		}

		if(portraitId > this.HighestUnreleasedPortrait)
		{
			return false;
		}

		if(UnreleasedPortraits.ContainsKey(portraitId))
		{
			return UnreleasedPortraits[portraitId];
		}

		return false;
	}

	public int[] GetReleasedPortraitIds()
	{
		if (ReleasedPortraitIdArray == null)
		{
			// Clamped at zero because a List capacity cannot be negative, which would happen if
			// the highest id is below the start index, for example while it is still 0.
			int checkLength = Mathf.Max(0, this.HighestUnreleasedPortrait - SocialMgr.PORTRAIT_START_INDEX);
			List<int> checkedIds = new List<int>(checkLength);
			// Runs each id from the start index up to, but not including,
			// HighestUnreleasedPortrait through IsPortraitReleased; the array is kept until
			// InitSocialData clears it.
			for (int id = SocialMgr.PORTRAIT_START_INDEX; id < this.HighestUnreleasedPortrait; id++)
			{
				if (IsPortraitReleased(id))
				{
					checkedIds.Add(id);
				}
			}

			ReleasedPortraitIdArray = checkedIds.ToArray();
		}

		return ReleasedPortraitIdArray;
	}

	/// <summary>
	/// Purchase requires release first; after that it follows the same cutoff, range and flag order
	/// as IsPortraitReleased, using the purchase data.
	/// </summary>
	public bool IsPortraitPurchasable(int portraitId)
	{
		if(!IsPortraitReleased(portraitId))
		{
			return false;
		}

		if (portraitId < this.LowestUnpurchasablePortrait)
		{
			return true;
		}

		if (portraitId > this.HighestUnpurchasablePortrait)
		{
			return false;
		}

		if (UnpurchasablePortraits.ContainsKey(portraitId))
		{
			return UnpurchasablePortraits[portraitId];
		}

		return false;
	}

	/// <summary>
	/// Same scan and caching as GetReleasedPortraitIds, bounded by HighestUnpurchasablePortrait.
	/// </summary>
	public int[] GetPurchasablePortraitIds()
	{
		if (PurchasablePortraitIdArray == null)
		{
			int checkLength = Mathf.Max(0, this.HighestUnpurchasablePortrait - SocialMgr.PORTRAIT_START_INDEX);
			List<int> checkedIds = new List<int>(checkLength);
			for (int id = SocialMgr.PORTRAIT_START_INDEX; id < this.HighestUnpurchasablePortrait; id++)
			{
				if (IsPortraitPurchasable(id))
				{
					checkedIds.Add(id);
				}
			}

			PurchasablePortraitIdArray = checkedIds.ToArray();
		}

		return PurchasablePortraitIdArray;
	}

	/// <summary>
	/// Same steps as IsPortraitReleased, using the title start index and title flags.
	/// </summary>
	public bool IsTitleReleased(int titleId)
	{
		if(titleId < SocialMgr.TITLE_START_INDEX)
		{
			return false;
		}
		if(titleId < this.LowestUnreleasedTitle)
		{
			return true;
		}

		if(titleId > this.HighestUnreleasedTitle)
		{
			return false;
		}

		if(UnreleasedTitles.ContainsKey(titleId))
		{
			return UnreleasedTitles[titleId];
		}

		return false;
	}

	/// <summary>
	/// Built and cached like GetReleasedPortraitIds, over the title id range.
	/// </summary>
	public int[] GetReleasedTitleIds()
	{
		if (ReleasedTitleIdArray == null)
		{
			int checkLength = Mathf.Max(0, this.HighestUnreleasedTitle - SocialMgr.TITLE_START_INDEX);
			List<int> checkedIds = new List<int>(checkLength);
			for (int id = SocialMgr.TITLE_START_INDEX; id < this.HighestUnreleasedTitle; id++)
			{
				if (IsTitleReleased(id))
				{
					checkedIds.Add(id);
				}
			}

			ReleasedTitleIdArray = checkedIds.ToArray();
		}

		return ReleasedTitleIdArray;
	}

	/// <summary>
	/// Requires release first, then applies the title purchase cutoffs and flags.
	/// </summary>
	public bool IsTitlePurchasable(int titleId)
	{
		if(!IsTitleReleased(titleId))
		{
			return false;
		}

		if (titleId < this.LowestUnpurchasableTitle)
		{
			return true;
		}

		if (titleId > this.HighestUnpurchasableTitle)
		{
			return false;
		}

		if (UnpurchasableTitles.ContainsKey(titleId))
		{
			return UnpurchasableTitles[titleId];
		}

		return false;
	}

	/// <summary>
	/// Built and cached like GetPurchasablePortraitIds, over the title id range.
	/// </summary>
	public int[] GetPurchasableTitleIds()
	{
		if (PurchasableTitleIdArray == null)
		{
			int checkLength = Mathf.Max(0, this.HighestUnpurchasableTitle - SocialMgr.TITLE_START_INDEX);
			List<int> checkedIds = new List<int>(checkLength);
			for (int id = SocialMgr.TITLE_START_INDEX; id < this.HighestUnpurchasableTitle; id++)
			{
				if (IsTitlePurchasable(id))
				{
					checkedIds.Add(id);
				}
			}

			PurchasableTitleIdArray = checkedIds.ToArray();
		}

		return PurchasableTitleIdArray;
	}
	/// <summary>
	/// Same steps as IsPortraitReleased, using the sticker start index and sticker flags.
	/// </summary>
	public bool IsStickerReleased(int stickerId)
	{
		if (stickerId < SocialMgr.STICKER_START_INDEX)
		{
			return false;
		}
		if (stickerId < this.LowestUnreleasedSticker)
		{
			return true;
		}

		if (stickerId > this.HighestUnreleasedSticker)
		{
			return false;
		}

		if (UnreleasedStickers.ContainsKey(stickerId))
		{
			return UnreleasedStickers[stickerId];
		}

		return false;
	}
	/// <summary>
	/// Built and cached like GetReleasedPortraitIds, over the sticker id range.
	/// </summary>
	public int[] GetReleasedStickerIds()
	{
		if (ReleasedStickerIdArray == null)
		{
			int checkLength = Mathf.Max(0, this.HighestUnreleasedSticker - SocialMgr.STICKER_START_INDEX);
			List<int> checkedIds = new List<int>(checkLength);
			for (int id = SocialMgr.STICKER_START_INDEX; id < this.HighestUnreleasedSticker; id++)
			{
				if (IsStickerReleased(id))
				{
					checkedIds.Add(id);
				}
			}

			ReleasedStickerIdArray = checkedIds.ToArray();
		}

		return ReleasedStickerIdArray;
	}

	/// <summary>
	/// Requires release first, then applies the sticker purchase cutoffs and flags.
	/// </summary>
	public bool IsStickerPurchasable(int stickerId)
	{
		if (!IsStickerReleased(stickerId))
		{
			return false;
		}

		if (stickerId < this.LowestUnpurchasableSticker)
		{
			return true;
		}

		if (stickerId > this.HighestUnpurchasableSticker)
		{
			return false;
		}

		if (UnpurchasableStickers.ContainsKey(stickerId))
		{
			return UnpurchasableStickers[stickerId];
		}

		return false;
	}
	/// <summary>
	/// Built and cached like GetPurchasablePortraitIds, over the sticker id range.
	/// </summary>
	public int[] GetPurchasableStickerIds()
	{
		if (PurchasableStickerIdArray == null)
		{
			int checkLength = Mathf.Max(0, this.HighestUnpurchasableSticker - SocialMgr.STICKER_START_INDEX);
			List<int> checkedIds = new List<int>(checkLength);
			for (int id = SocialMgr.STICKER_START_INDEX; id < this.HighestUnpurchasableSticker; id++)
			{
				if (IsStickerPurchasable(id))
				{
					checkedIds.Add(id);
				}
			}

			PurchasableStickerIdArray = checkedIds.ToArray();
		}

		return PurchasableStickerIdArray;
	}
}
