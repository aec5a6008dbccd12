/*
 * Sends a restricted flag to the "set_ugm_restricted" server function and applies hero data from
 * the reply. Load is overridden to start a coroutine that ends immediately, so calling Load on
 * this class sends nothing. SetupRequestData puts UGMRestricted under the key "ugm_restricted".
 */
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using Port;
using UnityEngine;

public class GWUMGRestrictedLoader : GWParseLoader<GWUMGRestrictedLoader.Data>
{
    public class Data
    {
        public string error;
        public Result result;
    }

    public class Result
    {
        public object NewHeroData;
    }

    public override string FunctionName
    {
        get { return "set_ugm_restricted"; }
    }

    public bool UGMRestricted { get; set; }
    public bool DialogShown { get; private set; }

    public override Coroutine Load()
    {
        return IgnoreLoad();
    }

    private Coroutine IgnoreLoad()
    {
        return StartCoroutine(OnIngoreLoad());
    }

    private IEnumerator OnIngoreLoad()
    {
        yield break;
    }

    protected override void SetupRequestData(GenericObject pData)
    {
        pData.Set("HeroData", new ParseRequestHeroData());

        pData.Set("ugm_restricted", UGMRestricted);
    }

    protected override IEnumerator OnLoadFinished(GWUMGRestrictedLoader.Data loadResult)
    {
        // A reply with no result leaves the user data untouched.
        if (loadResult.result == null) {
            yield break;
        }
        yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);
    }
}
