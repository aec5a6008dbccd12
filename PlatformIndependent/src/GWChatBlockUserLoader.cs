/*
 * Calls block_user with UserId as its only request value and applies the hero data the server
 * returns through GWGameState.SetUserData. UserId is read when SetupRequestData builds the
 * request, so it has to be set before requesting. DoRequest waits each frame while another load is
 * running, then runs Load, and the returned Coroutine lets callers yield until it finishes.
 */
using System.Collections;
using UnityEngine;

public class GWChatBlockUserLoader : GWParseLoader<GWChatBlockUserLoader.Data>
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

    public string UserId;

    public override string FunctionName { get { return "block_user"; } }

    protected override void SetupRequestData(Port.GenericObject pData)
    {
        pData.Set("UserId", UserId);
    }

    protected override IEnumerator OnLoadFinished(Data loadResult)
    {
        yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);
    }

    public static GWChatBlockUserLoader Inst
    {
        get
        {
            return (GWChatBlockUserLoader)GWLoaderMgr.Inst.Loaders.Find(el => el is GWChatBlockUserLoader);
        }
    }

    public Coroutine DoRequest()
    {
        return StartCoroutine(DoRequestAsync());
    }

    private IEnumerator DoRequestAsync()
    {
        while (Loading)
        {
            yield return null;
        }

        yield return Load();

        yield break;
    }
}
