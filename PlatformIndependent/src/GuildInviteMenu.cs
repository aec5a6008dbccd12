/*
 * Checks a typed name against the server and, when it matches a user, opens that user's hero
 * profile. Start creates two caches and an endless polling coroutine. UpdateLoop waits for the
 * text to stay unchanged for half a second, validates it with CheckInviteCode, queries user names
 * only for names in neither cache, and toggles the status groups. ProcessingName and NameIsGood
 * pass the result to OnControllerEvent and CheckInviteAndSend, which waits out any running check.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


//GuildInviteMenu
public class GuildInviteMenu : GWMenu
{
	/// <summary>
	/// Maps a lower-cased user name to its user id. It is filled from every name a lookup returns,
	/// not only the exact match.
	/// </summary>
	public Dictionary<string, string> FoundInviteCodes { get; private set; }
	/// <summary>
	/// Names already looked up without a match, so they are never requested again.
	/// </summary>
	public List<string> NotFoundInviteCodes { get; private set; }

	public bool NameIsGood { get; private set; }

    public bool ProcessingName { get; private set; }
	
	public GameObject GuildInvitePrefab;
	public UILabel InviteCodeLabel;
	public UIInput InviteCodeInput;
    public GameObject TooShortGroup;
	public GameObject DoesntExistGroup;
	public GameObject ExistsGroup;

	private void Start()
	{
		this.InviteCodeLabel.TextId(String.Empty);
		this.FoundInviteCodes = new Dictionary<string, string>();
		this.NotFoundInviteCodes = new List<string>();
		StartCoroutine(this.UpdateLoop());
	}

	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		if(ProcessingName || GWMenuSuperSystem.Inst.LoadingScreenUsageCounter > 0)
			return true;
		
		return base.OnControllerEvent(controllerEvent);
	}

	private IEnumerator UpdateLoop()
	{
        string prevInviteCode = this.InviteCodeLabel.GetText().ToLower();
		bool inviteCodeIsGoodish = false;

		for (;;)
		{
			//don't let this be too long
			if (this.InviteCodeLabel.GetText().Length > 30)
			{
				string name = this.InviteCodeLabel.GetText().Substring(0, 30);
				this.InviteCodeInput.value = name;
			}

            string curInviteCode = this.InviteCodeLabel.GetText().ToLower();

            if (prevInviteCode != curInviteCode)
            {
                prevInviteCode = curInviteCode;

                // Debounce: if the text changes during the half-second wait, the loop starts over,
                // and the new text needs another stable half second before any lookup.
                yield return HelperFunctions.WaitHalfSecond;

                curInviteCode = this.InviteCodeLabel.GetText().ToLower();

                if (prevInviteCode != curInviteCode)
                    continue;

                ProcessingName = true;
	            this.NameIsGood = false;
	            
				// This call also hides all three status groups. It returns false for names under
				// four characters and for known misses.
				inviteCodeIsGoodish = this.CheckInviteCode(curInviteCode);

	            if (inviteCodeIsGoodish)
	            {
		            if (!this.FoundInviteCodes.ContainsKey(curInviteCode)
				        && !this.NotFoundInviteCodes.Contains(curInviteCode))
		            {
			            // A request is sent only on a cache miss. ProcessingName stays true across
			            // this yield, so controller input is ignored until the reply arrives.
			            yield return GWDownloadUserNamesLoader.DoRequest(curInviteCode);

						GWDownloadUserNamesLoader.Data result = GWDownloadUserNamesLoader.Inst.LoadResult;
			            foreach (Username user in result.result.Usernames)
			            {
				            if (!FoundInviteCodes.ContainsKey(user.Name.ToLower()))
				            {
					            FoundInviteCodes.Add(user.Name.ToLower(), user.Id);
				            }
								
			            }

		            }

		            if (FoundInviteCodes.ContainsKey(curInviteCode))
		            {
                        this.NameIsGood = true;
                        this.ExistsGroup.SetActive(true);
		            }
		            else
		            {
                        this.NameIsGood = false;
                        this.DoesntExistGroup.SetActive(true);
			            if (!this.NotFoundInviteCodes.Contains(curInviteCode))
			            {
				            this.NotFoundInviteCodes.Add(curInviteCode);
			            }
		            }
	            }
			}

			// This runs on every pass, so ProcessingName also clears when the text did not change.
			ProcessingName = false;
			yield return HelperFunctions.waitForEndOfFrame;
		}
	}

	private bool CheckInviteCode(string name)
	{
		this.TooShortGroup.SetActive(false);
		this.DoesntExistGroup.SetActive(false);
		this.ExistsGroup.SetActive(false);

		if (name.Length < 4)
		{
			this.TooShortGroup.SetActive(true);
			return false;
		}
		else if (this.NotFoundInviteCodes.Contains(name))
		{
			this.DoesntExistGroup.SetActive(true);
			return false;
		}

		return true;
	}

	public void OnClickInvite()
	{
		StartCoroutine(this.CheckInviteAndSend());
	}

	private IEnumerator CheckInviteAndSend()
	{
		// Waiting for ProcessingName makes NameIsGood reflect the latest completed check before
		// the name is judged.
		while (ProcessingName)
		{
			yield return HelperFunctions.waitForEndOfFrame;
		}

		string nameCode = InviteCodeLabel.GetText().ToLowerInvariant();

		if (!NameIsGood || !FoundInviteCodes.ContainsKey(nameCode))
		{
			MessageDialog.ShowMessage("[SORRY]",
				"[ERROR_INVITE_USER_NOT_FOUND]", "[OK]", null, null, null, null, null);
			yield break;
		}

		// Opens the profile using the cached id for the typed name.
		GWMenuSuperSystem.Inst.LaunchHeroProfileMenu(this.FoundInviteCodes[nameCode], null, false);
	}
}
