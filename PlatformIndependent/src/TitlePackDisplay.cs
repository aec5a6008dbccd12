/// <summary>
/// Displays one chat title as a social item keyed by an integer index. It has no texture, only the
/// base class's label, unlock, progress and purchase visuals. Index -1 stands for having no title.
/// </summary>
public class TitlePackDisplay : SocialItemDisplay
{
    protected static string TitleText;

    protected string LocalizedName;
    protected int _TitleIndex = -1;

    public int TitleIndex
    {
        get { return _TitleIndex; }
        protected set { _TitleIndex = value; }
    }

    public override RewardType SocialItemType
    {
        get { return RewardType.ChatTitle; }
    }

    public override string SocialItemTypeString
    {
        get
        {
            if (string.IsNullOrEmpty(TitleText))
            {
                // This is a bit of a hack but we need to do some reflection.
                TitleText = SocialItemType.ToString();
            }
            return TitleText;
        }
    }

    // Overloaded InitData method -- NOTE MAKE SURE BASE IS CALLED.
    public void InitData(int titleIndex, TaskProgress taskProgress, bool isEquipped, System.Action callback = null)
    {
        // Set before the base InitData, which reads GetName and the unlock and purchase checks
        // using this index.
        TitleIndex = titleIndex;
        base.InitData(taskProgress, isEquipped, callback);
    }

    protected override bool IsThisSocialItemUnlocked()
    {
        return GWGameState.Inst.UserData.IsChatTitleUnlocked(TitleIndex);
    }

    protected override bool CanPurchaseSocialItem()
    {
        return SocialMgr.Inst.IsTitlePurchasable(TitleIndex);
    }

    protected override string GetName()
    {
        if (LocalizedName == null)
        {
            // Cached on first call. Index -1 gives "[NO_TITLE]" instead of a localized lookup, and
            // a later index change keeps the cached name.
            LocalizedName = (TitleIndex == -1) ? "[NO_TITLE]" : RewardTypeHelperFunctions.GetNameLocalized(RewardType.ChatTitle, TitleIndex, 0);
        }
        return LocalizedName;
    }

    protected override int GetId()
    {
        return TitleIndex;
    }
}
