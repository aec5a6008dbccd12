/// <summary>
/// Displays one chat portrait as a social item, keyed only by an integer index that serves as its
/// id and drives its unlock check, purchase check, name and texture. InitData stores the index
/// first, then runs the base setup, then loads the portrait image.
/// </summary>
public class PortraitPackDisplay : SocialItemDisplay
{
    protected static string PortraitText;

    public UITexture PortraitTexture;

    protected string LocalizedName;
    /// <summary>
    /// Stays -1 until InitData assigns a real index.
    /// </summary>
    protected int _PortraitIndex = -1;

    public int PortraitIndex
    {
        get { return _PortraitIndex; }
        protected set { _PortraitIndex = value; }
    }

    public override RewardType SocialItemType
    {
        get { return RewardType.ChatPortrait; }
    }

    public override string SocialItemTypeString
    {
        get
        {
            if (string.IsNullOrEmpty(PortraitText))
            {
                // This is a bit of a hack but we need to do some reflection.
                PortraitText = SocialItemType.ToString();
            }
            return PortraitText;
        }
    }

    // Overloaded InitData method -- NOTE MAKE SURE BASE IS CALLED.
    public void InitData(int portraitIndex, TaskProgress taskProgress, bool isEquipped, System.Action callback = null)
    {
        PortraitIndex = portraitIndex;
        // Must come after setting PortraitIndex, because the base InitData calls GetName and the
        // unlock and purchase checks at once.
        base.InitData(taskProgress, isEquipped, callback);
        InitPortraitData();
    }

    protected void InitPortraitData()
    {
        IconTextureHelper.SetTextureFromType(RewardType.ChatPortrait, PortraitIndex, PortraitTexture, DefaultOptions);
    }

    protected override bool IsThisSocialItemUnlocked()
    {
        return GWGameState.Inst.UserData.IsChatPortraitUnlocked(PortraitIndex);
    }

    protected override bool CanPurchaseSocialItem()
    {
        return SocialMgr.Inst.IsPortraitPurchasable(PortraitIndex);
    }

    protected override string GetName()
    {
        // The name is looked up once per instance. A later change of PortraitIndex keeps the first
        // name.
        if (LocalizedName == null)
        {
            LocalizedName = RewardTypeHelperFunctions.GetNameLocalized(RewardType.ChatPortrait, PortraitIndex, 0);
        }
        return LocalizedName;
    }

    protected override int GetId()
    {
        return PortraitIndex;
    }

    
    /// <summary>
    /// Static, so every portrait display shares these options, which turn off fitting the icon into
    /// the widget.
    /// </summary>
    protected static IconTextureOptions DefaultOptions =
        new IconTextureOptions()
        {
            FitInWidget = false
        };
}
