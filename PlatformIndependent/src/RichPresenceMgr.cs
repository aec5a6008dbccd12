/*
 * Throttles rich presence changes. SetRichPresence stores a pending id and records it at once if
 * the cooldown is over and the id differs from the current one. Otherwise Update counts the timer
 * down and records the pending id as soon as that is allowed. A post clears the pending id and
 * restarts a five-second cooldown.
 */
using UnityEngine;

public class RichPresenceMgr : MonoBehaviour
{
    public static RichPresenceMgr Inst
    {
        get
        {
            if (GWGameState.Inst == null)
            {
                return null;
            }

            return GWGameState.Inst.RichPresenceMgr;
        }
    }

    private string CurrentPresenceID = string.Empty;
    private string PendingPresenceID = string.Empty;

    private float PostTimer = 0;

    void Awake ()
    {

    }

    void Update ()
    {
        // Counting stops just past -0.1, because CanPost only needs the timer at or below zero.
        if (PostTimer > -0.1f)
        {
            PostTimer -= Time.deltaTime;
        }

        // An empty pending id means nothing is waiting, since Post clears it.
        if (!string.IsNullOrEmpty(PendingPresenceID) &&
            CanPost() &&
            ShouldPost())
        {
            Post();
        }
    }

    public void SetRichPresence(string presenceID, string[] presenceTokens = null)
    {
        PendingPresenceID = presenceID;

        if (CanPost() &&
            ShouldPost())
        {
            Post();
        }
    }

    private bool CanPost()
    {
        if (PostTimer > 0.0f)
        {
            return false;
        }else{
            return true;
        }
    }

    private bool ShouldPost()
    {
        return CurrentPresenceID != PendingPresenceID;
    }

    private void Post()
    {
        CurrentPresenceID = PendingPresenceID;
        PendingPresenceID = string.Empty;
        // For example, setting A at t=0 posts at once. Setting B at t=2 and C at t=3 only replaces
        // the pending id, so C is posted at about t=5 and B never is.
        PostTimer = 5.0f;
    }
}
