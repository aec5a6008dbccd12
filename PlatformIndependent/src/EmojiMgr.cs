using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the emoji packs and the providers that draw them, and knows which packs are released and
/// purchasable. Release and purchase work as in SocialMgr: ids below the lowest value from the
/// economy model are allowed, ids up to the highest listed id are looked up, ids above are not.
/// </summary>
public class EmojiMgr : MonoBehaviour
{
    /// <summary>
    /// Emoji pack ids start here, as titles, portraits and stickers start at their own index.
    /// </summary>
    public const int EMOJI_PACK_START_INDEX = 18000;

    /// <summary>
    /// Marks the controller button icons in text; the controller icon provider writes its emojis
    /// between two of them.
    /// </summary>
    public const string ControllerEmojiCharacters = "~!";

    /// <summary>
    /// Set in Awake, so it stays null until this component has woken.
    /// </summary>
    public static EmojiMgr Inst = null;

    protected List<BasicEmojiProvider> EmojiProviders;

    protected EmojiPack[] _EmojiPacks;
    protected EmojiPack[] _ReleasedEmojiPacks;
    protected int[] ReleasedEmojiPackIdArray;
    protected int[] PurchasableEmojiPackIdArray;

    protected Dictionary<int, bool> UnreleasedEmojiPacks;
    protected Dictionary<int, bool> UnpurchasableEmojiPacks;

    /// <summary>
    /// Pack id by the text of each emoji and alias in it.
    /// </summary>
    private readonly Dictionary<string, int> EmojiPackLookupTable = new Dictionary<string, int>();

    public int LowestUnreleasedEmojiPack { get; protected set; }
    public int HighestUnreleasedEmojiPack { get; protected set; }
    public int LowestUnpurchasableEmojiPack { get; protected set; }
    public int HighestUnpurchasableEmojiPack { get; protected set; }

    /// <summary>
    /// How many providers the list should make room for; the base adds none of its own.
    /// </summary>
    protected virtual int ApproximateCapacity
    {
        get { return 0; }
    }

    public EmojiPack[] EmojiPacks
    {
        get { return _EmojiPacks; }
        set
        {
            _EmojiPacks = value;
            _ReleasedEmojiPacks = null;
        }
    }

    /// <summary>
    /// The released packs in the order of EmojiPacks; built on first use after InitData.
    /// </summary>
    public EmojiPack[] ReleasedEmojiPacks
    {
        get
        {
            if (_ReleasedEmojiPacks == null)
            {
                BuildReleaseCaches();
            }
            return _ReleasedEmojiPacks;
        }
    }

    void Awake()
    {
        Inst = this;
    }

    #region Static access
    public static EmojiPack GetEmojiPack(int packId)
    {
        return Inst != null ? Inst.GetEmojiPackData(packId) : null;
    }

    public static IEmojiProvider GetCurrentEmojiProvider()
    {
        return Inst != null ? Inst.GetEmojiProvider() : null;
    }

    /// <summary>
    /// The provider of the controller button icons: the one whose output form uses
    /// ControllerEmojiCharacters.
    /// </summary>
    public static IEmojiProvider GetControllerIconProvider()
    {
        if (Inst == null || Inst.EmojiProviders == null)
        {
            return null;
        }

        for (int i = 0; i < Inst.EmojiProviders.Count; i++)
        {
            if (IsControllerIconProvider(Inst.EmojiProviders[i]))
            {
                return Inst.EmojiProviders[i];
            }
        }
        return null;
    }

    private static bool IsControllerIconProvider(BasicEmojiProvider provider)
    {
        return provider != null && provider.EmojiOutputForm != null && provider.EmojiOutputForm.Contains(ControllerEmojiCharacters);
    }
    #endregion

    #region Init
    /// <summary>
    /// Initialises every provider; subclasses add theirs to EmojiProviders before calling this.
    /// </summary>
    public virtual void Init()
    {
        if (EmojiProviders == null)
        {
            EmojiProviders = new List<BasicEmojiProvider>(ApproximateCapacity);
        }

        for (int i = 0; i < EmojiProviders.Count; i++)
        {
            if (EmojiProviders[i] != null)
            {
                EmojiProviders[i].Init();
            }
        }
    }

    /// <summary>
    /// Rebuilds the released and purchasable lists; subclasses set the release bounds first.
    /// </summary>
    public virtual void InitData()
    {
        BuildReleaseCaches();
    }

    private void BuildReleaseCaches()
    {
        List<EmojiPack> released = new List<EmojiPack>();
        List<int> releasedIds = new List<int>();
        List<int> purchasableIds = new List<int>();
        if (_EmojiPacks != null)
        {
            for (int i = 0; i < _EmojiPacks.Length; i++)
            {
                EmojiPack pack = _EmojiPacks[i];
                if (pack == null || !IsEmojiPackReleased(pack.Id))
                {
                    continue;
                }

                released.Add(pack);
                releasedIds.Add(pack.Id);
                if (IsEmojiPackPurchasable(pack.Id))
                {
                    purchasableIds.Add(pack.Id);
                }
            }
        }

        _ReleasedEmojiPacks = released.ToArray();
        ReleasedEmojiPackIdArray = releasedIds.ToArray();
        PurchasableEmojiPackIdArray = purchasableIds.ToArray();
    }
    #endregion

    #region Packs
    public EmojiPack GetEmojiPackData(int packId)
    {
        if (_EmojiPacks == null)
        {
            return null;
        }

        for (int i = 0; i < _EmojiPacks.Length; i++)
        {
            if (_EmojiPacks[i] != null && _EmojiPacks[i].Id == packId)
            {
                return _EmojiPacks[i];
            }
        }
        return null;
    }

    public bool IsEmojiPackReleased(int packId)
    {
        if (packId < EMOJI_PACK_START_INDEX)
        {
            return false;
        }
        if (packId < LowestUnreleasedEmojiPack)
        {
            return true;
        }
        if (packId > HighestUnreleasedEmojiPack || UnreleasedEmojiPacks == null)
        {
            return false;
        }

        bool released;
        return UnreleasedEmojiPacks.TryGetValue(packId, out released) && released;
    }

    /// <summary>
    /// A pack must be released before it can be purchasable; then the purchase bounds apply the
    /// same way as the release bounds.
    /// </summary>
    public bool IsEmojiPackPurchasable(int packId)
    {
        if (!IsEmojiPackReleased(packId))
        {
            return false;
        }
        if (packId < LowestUnpurchasableEmojiPack)
        {
            return true;
        }
        if (packId > HighestUnpurchasableEmojiPack || UnpurchasableEmojiPacks == null)
        {
            return false;
        }

        bool purchasable;
        return UnpurchasableEmojiPacks.TryGetValue(packId, out purchasable) && purchasable;
    }

    public void AddToEmojiPackLookupTable(string emoji, int packId)
    {
        if (!string.IsNullOrEmpty(emoji))
        {
            EmojiPackLookupTable[emoji] = packId;
        }
    }

    /// <summary>
    /// The pack an emoji text or alias belongs to, or -1.
    /// </summary>
    public int GetPackIdForEmoji(string emoji)
    {
        int packId;
        if (emoji != null && EmojiPackLookupTable.TryGetValue(emoji, out packId))
        {
            return packId;
        }
        return -1;
    }

    /// <summary>
    /// The base knows no player, so every emoji counts as owned.
    /// </summary>
    public virtual bool DoesPlayerOwnEmoji(string emoji)
    {
        return true;
    }
    #endregion

    #region Providers
    /// <summary>
    /// The provider of the chat emojis: the first one that is not the controller icon provider.
    /// </summary>
    public IEmojiProvider GetEmojiProvider()
    {
        if (EmojiProviders == null)
        {
            return null;
        }

        for (int i = 0; i < EmojiProviders.Count; i++)
        {
            if (EmojiProviders[i] != null && !IsControllerIconProvider(EmojiProviders[i]))
            {
                return EmojiProviders[i];
            }
        }
        return null;
    }

    public bool StringHasEmojis(string text)
    {
        if (string.IsNullOrEmpty(text) || EmojiProviders == null)
        {
            return false;
        }

        for (int p = 0; p < EmojiProviders.Count; p++)
        {
            BasicEmojiProvider provider = EmojiProviders[p];
            if (provider == null)
            {
                continue;
            }

            for (int i = 0; i < text.Length; i++)
            {
                if (provider.MatchEmoji(text, i, text.Length, false) != null)
                {
                    return true;
                }
            }
        }
        return false;
    }
    #endregion
}
