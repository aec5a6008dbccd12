/*
 * Prepares a single pending social post and hands it to the Facebook SDK wrapper. Static
 * MakeFBPostAvailable helpers build a GWFacebookPost from localized text keyed by a post number.
 * They store it as CurrentPost on the shared instance reached through GWMaster. PostCurrentPost
 * then sends it, falling back to the default post if none is pending, and moves it to
 * PreviousPost.
 */
using UnityEngine;
using Facebook.Unity;
using System;

public class GWFacebookPost
{
	public string	name;
	public string	caption;
	public string	message;
	public string	description;
	public string	picture;
	public string	link = GoWApplication.FACEBOOK_LINK;

	/// <summary>
	/// Builds the localization keys from nPost: post 1 reads [FB_POST_CAPTION_1] and formats it
	/// with sParams. The picture path is numbered by nPost too.
	/// </summary>
	public void Create(int nPost, params object[] sParams)
	{
		name = LocalizationMgr.GetText("[NOTIFICATION_HEADING]");
		caption = LocalizationMgr.GetText("[FB_POST_CAPTION_" + nPost + "]", sParams);
		message = LocalizationMgr.GetText("[FB_POST_MESSAGE_" + nPost + "]", sParams);
		description = LocalizationMgr.GetText("[FB_POST_MESSAGE_" + nPost + "]", sParams);
		picture = "http://www.game-site.example/images/facebook/wallpost" + nPost + ".png";
		link = GoWApplication.FACEBOOK_LINK;
	}
}

public class GWFacebook
{
	public GWFacebookPost CurrentPost { get; private set; }
	public GWFacebookPost PreviousPost { get; private set; }

	/// <summary>
	/// Post numbers that choose which localization keys and picture Create uses.
	/// </summary>
	public const int FBPOST_DEFAULT = 0;
	public const int FBPOST_LEVEL = 1;
	public const int FBPOST_KINGDOM = 2;
	public const int FBPOST_QUEST = 3;

	public const long AppId = 0L; // FACEBOOK_APP_ID_PLACEHOLDER
	/// <summary>
	/// Initializes the SDK with the given app id string, debug on only in debug builds, locale
	/// en_US, and OnInitComplete as the completion callback.
	/// </summary>
	public GWFacebook(string appID)
	{
		string appIdStr = appID;
		bool debug = Debug.isDebugBuild;

		// https://developers.facebook.com/docs/unity/reference/current/FB.Init
		// FB.Init(appId, cookie, logging, debug, status, xfbml, frictionlessRequests, authResponse, locale, hideUnityDelegate, onInitCompleteDelegate);
		FB.Init(appIdStr, null, true, debug, true, false, true, null, "en_US", null, OnInitComplete);
	} 

    public static GWFacebook Inst
    {
        get
        {
            return GWMaster.Inst.Facebook;
        }
    }

	/// <summary>
	/// Replaces any pending post; the one it replaces is dropped without being posted.
	/// </summary>
	public static void MakeFBPostAvailable(int nPost, params object[] sParams)
	{
		Inst.CurrentPost = new GWFacebookPost();
		Inst.CurrentPost.Create(nPost, sParams);
	}

	public static void MakeFBPostAvailable_Default()
	{
		MakeFBPostAvailable(FBPOST_DEFAULT);
	}

	public static void MakeFBPostAvailable_ReachedCurrentLevel()
	{
		MakeFBPostAvailable(FBPOST_LEVEL, GWGameState.Inst.UserData.Level);
	}

	public static void MakeFBPostAvailable_KingdomsOwned()
	{
		MakeFBPostAvailable(FBPOST_KINGDOM, GWGameState.Inst.UserData.GetKingdomsOwned().Count);
	}

	public static void MakeFBPostAvailable_CurrentQuestComplete()
	{
		int kingdomId = GWGameState.Inst.UserData.CurrentKingdomId;
		int questId = GWGameState.Inst.UserData.GetKingdomQuestId(kingdomId);
		QuestData quest = GWGameState.Inst.QuestDataMgr.GetQuestData(questId);
		// Uses "?" as the quest name when no quest data exists for the current kingdom's quest id.
		string questStr = (quest == null) ? "?" : LocalizationMgr.Inst.GetEntry(quest.Name);
		MakeFBPostAvailable(FBPOST_QUEST, questStr);
	}

	public void Cleanup()
	{
	}

	public void PostMessage(string message)
	{
    }

	public void PostMessage(GWFacebookPost fbPost)
	{
	}

    public void PostCurrentPost()
    {
        if ( CurrentPost == null )
        {
            MakeFBPostAvailable_Default();
        }

        // The sent post stays reachable as PreviousPost after CurrentPost is cleared, so a new
        // post must be made available before the next non-default send.
        this.PreviousPost = CurrentPost;
        PostMessage(CurrentPost);
        CurrentPost = null;
    }

    public void ClearCurrentPost()
    {
        PreviousPost = null;
        CurrentPost = null;
    }
	
	private void OnInitComplete()
	{
	}
}
