/*
 * Sends a purchase request for a chat social item, then applies the result. Set SocialType and
 * SocialId before calling DoRequest, since SetupRequestData copies them into the request.
 * SetupRequestData also clears the reward and unlock fields. OnLoadFinished applies the returned
 * hero data and keeps any unlocks and simple rewards for callers to read afterwards.
 */
using System.Collections;

public class GWChatPurchaseLoader : GWParseLoader<GWChatPurchaseLoader.Data>
{
    public class Data
    {
        public string error;
        public Result result;
    }

    public class Result
    {
        public object NewHeroData;
      
        // Unlocked subscriptions
        public UnlockData[] UnlockData;
        public SimpleReward[] SimpleRewardArray;
    }

    public SimpleReward[] SimpleRewards;
    public UnlockData[] UnlockData;

    public override string FunctionName { get { return "chat_purchase_social_item"; } }

    public string SocialType { get; set; }
    public int SocialId { get; set; }

    /// <summary>
    /// Results are reset on each request so that values from an earlier purchase do not carry over.
    /// </summary>
    protected override void SetupRequestData(Port.GenericObject pData)
    {
        SimpleRewards = null;
        UnlockData = null;

        pData.Set("SocialType", SocialType);
        pData.Set("SocialId", SocialId);
    }

    protected override IEnumerator OnLoadFinished(Data loadResult)
    {
        yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);
      
        // A missing or empty array leaves UnlockData null, as SetupRequestData set it, so callers
        // check for null rather than for length.
        if (loadResult.result.UnlockData != null && loadResult.result.UnlockData.Length > 0)
        {
            UnlockData = loadResult.result.UnlockData;
        }
        // Chat settings are refreshed after the new hero data and unlocks have been applied.
        Chat.NewUpdateSettings();

        if (loadResult.result.SimpleRewardArray != null && loadResult.result.SimpleRewardArray.Length > 0)
        {
            SimpleRewards = loadResult.result.SimpleRewardArray;
        }
    }

    public static GWChatPurchaseLoader Inst
    {
        get { return (GWChatPurchaseLoader)GWLoaderMgr.Inst.Loaders.Find(el => el is GWChatPurchaseLoader); }
    }

    public UnityEngine.Coroutine DoRequest()
    {
        return StartCoroutine(DoRequestAsync());
    }

    private IEnumerator DoRequestAsync()
    {
        // Polls once per frame until the load already in flight ends, so two purchases never
        // overlap.
        while (Loading)
        {
            yield return null;
        }

        yield return Load();

        yield break;
    }
}
