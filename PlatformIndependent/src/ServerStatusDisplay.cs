/*
 * Shows server status messages from GWMaster.Inst.ServerStatus as an icon with a text panel that
 * slides open and shut. InitServerStatus captures the collapsed width, sets the direction and
 * picks the icon from the worst status, then starts everything through OnEnable, which does
 * nothing until initialisation is done. OnEnable launches RequestDataAsync, which downloads fresh
 * statuses when required and calls OnEnable again, and restarts the StateMachine coroutine that
 * shows the messages one at a time, beginning with the worst. Hover or selection holds the panel
 * open, and OpenServerStatus walks through every status in dialogs, worst first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class ServerStatusDisplay : GWButton
{
	protected const string STATUS_SPRITE_NAME = "server_status_";

	public int TargetWidth = 300;
	public UISprite IconSprite;
	public UISprite TextBackground;
	public UILabel MessageDisplay;
	public TextDisplayDirection Direction;
	public bool RemainClosedUntilSelected;

	protected int startWidth;
	protected ServerStatus[] displayStatuses;
	protected Coroutine cycleStatusesCoroutine;
	protected int worstStatusIndex;
	protected int currentStatusIndex;
	protected State currentState;
	protected bool overwriteStateMachine;

	public bool IsDisplayed
	{
		get { return gameObject.activeInHierarchy; }
	}

	public bool IsInitialised
	{
		get;
		protected set;
	}

	/// <summary>
	/// A negative direction means the Direction field is used, and a non-positive width keeps the
	/// TargetWidth field.
	/// </summary>
	public void InitServerStatus(TextDisplayDirection selectedDirection = (TextDisplayDirection)(-1), int targetWidth = -1)
	{
		overwriteStateMachine = false;

		displayStatuses = GWMaster.Inst.ServerStatus;
		if (displayStatuses == null || displayStatuses.Length <= 0)
		{
			gameObject.SetActive(false);
			return;
		}

		// The background's minimum width is the collapsed width that every closing animation
		// returns to.
		startWidth = TextBackground.minWidth;
		if (targetWidth > 0)
		{
			TargetWidth = targetWidth;
		}

		if (selectedDirection < 0)
		{
			selectedDirection = Direction;
		}
		SetDirection(selectedDirection);

		ServerStatus worstStatus = GetWorstStatus();
		// nType is clamped to 1..3 and then shifted down to a sprite suffix of 0..2; for example,
		// nType 5 gives 3 and then 2, and nType 0 gives 1 and then 0.
		int statusType = Mathf.Clamp(worstStatus.nType, 1, 3) - 1;
		IconSprite.spriteName = STATUS_SPRITE_NAME + statusType;
		IsInitialised = true;
		// Called directly because Unity may already have run OnEnable while IsInitialised was
		// still false, and that call would have returned early.
		OnEnable();
	}

	/// <summary>
	/// The highest nType counts as worst, and because the comparison is &lt;=, the last of several
	/// equal statuses wins; for nTypes [2, 3, 3] it picks index 2. It also stores that index in
	/// worstStatusIndex.
	/// </summary>
	protected ServerStatus GetWorstStatus()
	{
		if (displayStatuses == null)
		{
			return null;
		}
		ServerStatus worstStatus = null;

		for (int i = 0; i < displayStatuses.Length; i++)
		{
			if (worstStatus == null || worstStatus.nType <= displayStatuses[i].nType)
			{
				worstStatus = displayStatuses[i];
				worstStatusIndex = i;
			}
		}

		return worstStatus;
	}

	protected void OnEnable()
	{
		if (!IsInitialised)
		{
			return;
		}
		StartCoroutine(RequestDataAsync());

		displayStatuses = GWMaster.Inst.ServerStatus;
		// Stops any previous cycle before starting a new one, so repeated enables never run two
		// state machines at once.
		ClearCycleCoroutine();
		cycleStatusesCoroutine = StartCoroutine(StateMachine());
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		ClearCycleCoroutine();
	}

	protected void ClearCycleCoroutine()
	{
		if (cycleStatusesCoroutine != null)
		{
			StopCoroutine(cycleStatusesCoroutine);
			cycleStatusesCoroutine = null;
		}
	}

	protected enum State
	{
		Closed,
		Opening,
		Closing,
		Opened,
	}

	/// <summary>
	/// currentMovementTimer runs from duration, when the panel is closed, down to 0, when it is
	/// open. With startWidth 40, TargetWidth 300 and a timer at half the duration, SmoothStep gives
	/// 0.5 and the width is 170.
	/// </summary>
	protected IEnumerator StateMachine(float duration = 0.25f, float displayTime = 5f)
	{
		if (displayStatuses == null || displayStatuses.Length == 0)
		{
			yield break;
		}

		float currentMovementTimer = duration;

		float idleTimer = 0f;

		int displayStatusLength = displayStatuses.Length;
		// The first Closed step adds one, so cycling begins at the worst status.
		currentStatusIndex = worstStatusIndex - 1;

		while (true)
		{
			if (overwriteStateMachine || Selected)
			{

				// The state is left alone while hovered or selected, so the cycle resumes where it
				// was once the override ends.
				if (TextBackground.width < TargetWidth)
				{
					currentMovementTimer -= Time.deltaTime;
					TextBackground.width = (int)Mathf.Lerp(TargetWidth, startWidth, Mathf.SmoothStep(0f, 1f, currentMovementTimer / duration));
				}
			}
			else if (RemainClosedUntilSelected)
			{
				if (TextBackground.width > startWidth)
				{
					currentMovementTimer += Time.deltaTime;
					TextBackground.width = (int)Mathf.Lerp(TargetWidth, startWidth, Mathf.SmoothStep(0f, 1f, currentMovementTimer / duration));
				}
			}
			else
			{
				switch (currentState)
				{
					case State.Opened:
						// A single status stays open and is never cycled.
						if (displayStatusLength > 1)
						{
							idleTimer += Time.deltaTime;
							if (idleTimer >= displayTime)
							{
								idleTimer = 0f;
								currentState = State.Closing;
							}
						}

						break;

					case State.Opening:
						currentMovementTimer -= Time.deltaTime;
						TextBackground.width = (int)Mathf.Lerp(TargetWidth, startWidth, Mathf.SmoothStep(0f, 1f, currentMovementTimer / duration));

						if (currentMovementTimer <= 0f)
						{
							TextBackground.width = TargetWidth;
							currentState = State.Opened;
							currentMovementTimer = 0f;
						}

						break;

					case State.Closing:
						currentMovementTimer += Time.deltaTime;
						TextBackground.width = (int)Mathf.Lerp(TargetWidth, startWidth, Mathf.SmoothStep(0f, 1f, currentMovementTimer / duration));

						if (currentMovementTimer >= duration)
						{
							TextBackground.width = startWidth;
							currentState = State.Closed;
							currentMovementTimer = duration;
						}

						break;
					case State.Closed:
						// Wraps around; with 3 statuses, index 2 moves back to 0.
						currentStatusIndex = (currentStatusIndex + 1) % displayStatuses.Length;
						ServerStatus currentStatus = displayStatuses[currentStatusIndex];

						string cachedMessage = LocalizationMgr.GetText(currentStatus.DescriptionLocalized);
						MessageDisplay.text = cachedMessage;
						currentState = State.Opening;
						break;
				}
			}

			yield return null;
		}
	}

	public void OpenServerStatus()
	{
		if (displayStatuses == null || displayStatuses.Length <= 0)
		{
			return;
		}

		// Runs on GWGameState.Inst, so disabling this object does not stop the dialog sequence.
		GWGameState.Inst.StartCoroutine(OpenServerStatusMessagesAsync());
	}

	protected IEnumerator OpenServerStatusMessagesAsync()
	{
		// Sorting a copy leaves the cycling order of displayStatuses untouched.
		List<ServerStatus> serverStatusSorted = new List<ServerStatus>(displayStatuses);
		serverStatusSorted.Sort(ServerStatusComparer);

		for (int i = 0; i < serverStatusSorted.Count; i++)
		{
			bool breakEarly = false;
			ServerStatus checkStatus = serverStatusSorted[i];
			string URL = checkStatus.sURL;
			string URLLinkText = string.IsNullOrEmpty(URL) ? null : "[MORE_INFO]";
			string nextButtonText = (i == (serverStatusSorted.Count - 1)) ? "[CLOSE]" : "[NEXT]";

			bool dialogClosed = false;

			yield return MessageDialog.ShowMessage("[SERVER_STATUS]", checkStatus.DescriptionLocalized, nextButtonText, URLLinkText, (results) =>
				{
					dialogClosed = true;
					// Result 0, the next or close button, continues to the next status; any other
					// result ends the sequence, and result 1 also opens the status URL.
					if (results != 0)
					{
						breakEarly = true;
					}

					if (results == 1)
					{
						WebBrowser.OpenURL(URL);
					}
				}
			);

			while (!dialogClosed)
			{
				yield return null;
			}

			if (breakEarly)
			{
				yield break;
			}
		}
	}

	protected int ServerStatusComparer(ServerStatus a, ServerStatus b)
	{
		// Negating the comparison sorts by descending nType, so a status with nType 3 comes before
		// one with nType 1.
		int comparison = -a.nType.CompareTo(b.nType);

		return comparison;
	}

	public void SetDirection(TextDisplayDirection textDirection)
	{
		// Taking Abs before applying the flip makes repeated calls give the same result; Left
		// mirrors the background's x position and scale, and also the text's scale.
		float flip = (textDirection == TextDisplayDirection.Left) ? -1 : 1;

		// flip the Background of the text
		Vector3 tempPosition = TextBackground.transform.localPosition;
		tempPosition.x = Mathf.Abs(tempPosition.x) * -1f * flip;
		TextBackground.transform.localPosition = tempPosition;

		Vector3 tempScale = TextBackground.transform.localScale;
		tempScale.x = Mathf.Abs(tempScale.x) * flip;
		TextBackground.transform.localScale = tempScale;

		// flip the text
		Vector3 tempMessageScale = MessageDisplay.transform.localScale;
		tempMessageScale.x = Mathf.Abs(tempMessageScale.x) * flip;
		MessageDisplay.transform.localScale = tempMessageScale;
	}

	protected System.Collections.IEnumerator RequestDataAsync()
	{
		var gwMaster = GWMaster.Inst;
		var isDownloadRequired = gwMaster.ServerStatusRequiresDownload();
		if (!isDownloadRequired)
		{
			yield break;
		}
		yield return gwMaster.RequestServerStatus();
		// Re-enabling reloads displayStatuses and restarts the cycle with the downloaded data; the
		// new RequestDataAsync it starts exits at once if no further download is required.
		OnEnable();
	}

	protected override void OnHover(bool isOver)
	{
		base.OnHover(isOver);
		overwriteStateMachine = isOver;
	}

	public enum TextDisplayDirection
	{
		Left,
		Right,
	}
}
