/*
 * Full-size menu listing the daily task and three task paths, each with a long description,
 * progress text, reward icon and amount, and an optional reset button. Start fills every item from
 * the user's task data, fades the frame in, and runs a countdown to the next daily reset. Update
 * swaps each item's progress label and reward title on a fixed period. An item given a different
 * task id fades out, refills and fades back in. RefreshTasks also rebuilds the controller links
 * between visible reset buttons. Closing blocks input, collapses the world-map task state and
 * fades out before the base back handling.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TasksMenu : GWMenu
{
	#region Dependent Classes
	[System.Serializable]
	public class TaskItem : TaskSmallMenu.TaskItem
	{
		public UILabel          Progress;
		public UIWidget         RewardTitle;
		public UITexture        RewardIcon;
		public UILabel          RewardMsg;
		public GWButton         ResetTaskButton;
		public GWSizer          ProgressGroupSizer;

		public string           TaskId { get; private set; }

		public override void Update(TaskProgress progress)
		{
			this.Update(progress, true);
		}

		/// <summary>
		/// The id check applies only once an id is shown, so the first fill draws directly.
		/// ChangeTaskAsync later calls back with checkId false so the refill does not start another
		/// change. TaskId is assigned last, so it always holds the id currently on screen.
		/// </summary>
		public void Update(TaskProgress progress, bool checkId)
		{
			if (checkId && !string.IsNullOrEmpty(this.TaskId) && this.TaskId != progress.Id)
			{
				this.ChangeTask(progress);
				return;
			}
			this.TaskProgress       = progress;

			Label.TextId(this.TaskProgress.GetLongTaskString());
			Icon.spriteName     = this.TaskProgress.UserTask.Icon;

            TaskProcessor taskProcessor = TaskManager.Inst.GetTaskProcessor(progress.UserTask);
            Progress.TextId(taskProcessor.GetProgress(progress));

			// reward
			RewardTypeConverters.RewardTypeContainer reward = RewardTypeConverters.ConvertSimpleRewardToRewardType(
				this.TaskProgress.UserTask.Reward.Type, 
				this.TaskProgress.UserTask.Reward.Data
			);

			IconTextureHelper.SetTextureFromType(
				reward.RewardType, 
				reward.Id, 
				RewardIcon,
				new IconTextureOptions() { Souls_UseImageOfAGroupOfSouls = false }
			);
			// The amount is shown with a leading plus, so 250 becomes "+" followed by the
			// localized 250.
			RewardMsg.TextId(string.Format("+{0}", HelperFunctions.LocalizeInt(this.TaskProgress.UserTask.Reward.Amount)));

			Progress.gameObject.SetActive(!this.TaskProgress.Completed);
			Progress.alpha = 1f;
			RewardTitle.alpha = 0f;
			RewardTitle.gameObject.SetActive(false);
			Completed.gameObject.SetActive(this.TaskProgress.Completed);
			// The reset button appears only for a task that is incomplete, repeatable and
			// skippable.
			ResetTaskButton.gameObject.SetActive(!this.TaskProgress.Completed && this.TaskProgress.IsRepeatable && this.TaskProgress.CanSkip);

			// Re-lays out the progress group after the visibility changes above.
			ProgressGroupSizer.ForceRefresh();

			this.TaskId             = progress.Id;

			this.SetupForAnimation();
		}

		/// <summary>
		/// Stops any iTween running on the parent and its children. Completed tasks hide the reward
		/// title. Incomplete ones keep it active at alpha 0 so the periodic fade in Update can
		/// reveal it.
		/// </summary>
		public void SetupForAnimation()
		{
			iTween.Stop(this.Parent.gameObject, true);
			if (this.TaskProgress.Completed)
			{
				this.RewardTitle.gameObject.SetActive(false);
			}
			else
			{
				this.RewardTitle.gameObject.SetActive(true);
				this.RewardTitle.alpha = 0f;
			}
			return;
		}

		public UnityEngine.Coroutine ChangeTask(TaskProgress progress)
		{
			return GWGameState.Inst.StartCoroutine(this.ChangeTaskAsync(progress));
		}

		/// <summary>
		/// Fades out over 0.25 s, refills without the id check, then fades back in over 0.25 s.
		/// </summary>
		private IEnumerator ChangeTaskAsync(TaskProgress progress)
		{
			yield return HelperFunctions.FadeWidget(this.Parent, this.Parent.alpha, 0f, 0.25f);
			this.Update(progress, false);
			yield return HelperFunctions.FadeWidget(this.Parent, this.Parent.alpha, 1f, 0.25f);
		}
	}
	#endregion

	#region Members
	public UIWidget FrameGroup;
	public TaskItem DailyTask;
	public TaskItem TaskPathA;
	public TaskItem TaskPathB;
	public TaskItem TaskPathC;
	public UILabel TaskResetTimeLabel;
	#endregion

	#region Properties
	/// <summary>
	/// Set by HideUI so that InputBlocked stays true while the menu fades out.
	/// </summary>
	private bool IgnoreInput = false;
	public string DailyTaskName  { get { return "DailyTask"; } }
	public string TaskPathAName { get { return "TaskPathA"; } }
	public string TaskPathBName { get { return "TaskPathB"; } }
	public string TaskPathCName { get { return "TaskPathC"; } }
	public override bool InputBlocked
	{
		get { return base.InputBlocked || this.IgnoreInput; }
	}

	/// <summary>
	/// Seconds between swaps of the progress label and the reward title.
	/// </summary>
	public float RewardAnimDelay = 5f;
	#endregion

	#region Private Attributes
	private float RewardAnimElapsed = 0f;
	private bool RewardVisible = false;
	private Coroutine TimeLabelUpdateCoroutine;
	#endregion

	#region Functions
	private void Start()
	{
		this.InitialSelectedElement = null;
		this.SelectedElement        = null;
		this.RefreshTasks(GWGameState.Inst.UserData.Tasks);
		StartCoroutine(this.ShowUI());

		// NextStartDayTime is an epoch value. The timer coroutine's handle is kept so OnDestroy
		// can stop it.
		System.DateTime resetDateTime = TimeUtil.EpochToDateTime(GWGameState.Inst.UserData.NextStartDayTime, true);
		this.TimeLabelUpdateCoroutine = StartCoroutine(HelperFunctions.UpdateTimerLabel(this.TaskResetTimeLabel, resetDateTime, "[TASKS_RESET_IN]", "[TASKS_RESET_SHORTLY]"));
	}

	/// <summary>
	/// Each time the elapsed time passes RewardAnimDelay, the timer resets to zero and
	/// RewardVisible flips. When it becomes true, every progress label fades to 0 and every reward
	/// title to 1 over 0.5 s; the next flip reverses this. With the default 5 s, rewards show after
	/// about 5 s and progress returns after about 10 s.
	/// </summary>
	private void Update()
	{
		RewardAnimElapsed += Time.deltaTime;
		if (RewardAnimElapsed > RewardAnimDelay)
		{
			RewardAnimElapsed = 0f;
			RewardVisible = !RewardVisible;

			HelperFunctions.FadeWidget(DailyTask.Progress, DailyTask.Progress.alpha, RewardVisible ? 0f : 1f, 0.5f);
			HelperFunctions.FadeWidget(DailyTask.RewardTitle, DailyTask.RewardTitle.alpha, RewardVisible ? 1f : 0f, 0.5f);
			HelperFunctions.FadeWidget(TaskPathA.Progress, TaskPathA.Progress.alpha, RewardVisible ? 0f : 1f, 0.5f);
			HelperFunctions.FadeWidget(TaskPathA.RewardTitle, TaskPathA.RewardTitle.alpha, RewardVisible ? 1f : 0f, 0.5f);
			HelperFunctions.FadeWidget(TaskPathB.Progress, TaskPathB.Progress.alpha, RewardVisible ? 0f : 1f, 0.5f);
			HelperFunctions.FadeWidget(TaskPathB.RewardTitle, TaskPathB.RewardTitle.alpha, RewardVisible ? 1f : 0f, 0.5f);
			HelperFunctions.FadeWidget(TaskPathC.Progress, TaskPathC.Progress.alpha, RewardVisible ? 0f : 1f, 0.5f);
			HelperFunctions.FadeWidget(TaskPathC.RewardTitle, TaskPathC.RewardTitle.alpha, RewardVisible ? 1f : 0f, 0.5f);
		}
	}

    void OnDestroy()
    {
		if (this.TimeLabelUpdateCoroutine != null)
			StopCoroutine(this.TimeLabelUpdateCoroutine);
    }

	public override void CloseMenu()
	{
		StartCoroutine(this.HideUI());
		return;
	}

	/// <summary>
	/// Blocked input is swallowed. Back or the left bumper closes the menu. The D-pad and confirm
	/// go to the base navigation. A left-stick click opens the help page. Every other event is
	/// consumed.
	/// </summary>
	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		if (this.InputBlocked)
		{
			return true;
		}
		if (controllerEvent.IsBackButton || controllerEvent.Button == GameController.Buttons.LeftBumper)
		{
			this.CloseMenu();
			return true;
		}
		if (controllerEvent.IsDPadButton || controllerEvent.IsConfirmButton)
		{
			return base.OnControllerEvent(controllerEvent);
		}
		if (controllerEvent.IsPressedEvent && controllerEvent.Button == GameController.Buttons.LeftStickClick)
			this.ShowHelp();
		return true;
	}

	/// <summary>
	/// Also passed to TaskManager as the callback in GetNewTask, so new task data redraws the items
	/// and the button links.
	/// </summary>
	private void RefreshTasks(TaskProgressGroup taskProgressGroup)
	{
		DailyTask.Update(taskProgressGroup.DailyTask);
		TaskPathA.Update(taskProgressGroup.TaskPathA);
		TaskPathB.Update(taskProgressGroup.TaskPathB);
		TaskPathC.Update(taskProgressGroup.TaskPathC);
		this.UpdateButtonLinks();
	}

	private IEnumerator ShowUI()
	{
		// The fade is not awaited; the wait of 0.55 s covers its 0.5 s.
		HelperFunctions.FadeWidget(this.FrameGroup, 0f, 1f, 0.5f);
		yield return new WaitForSeconds(0.55f);
	}

	private IEnumerator HideUI()
	{
		this.IgnoreInput = true;
		GWMenuSuperSystem.Inst.WorldMap.TaskMenuState = WorldMap.TaskUIState.Collapsed;
		yield return HelperFunctions.FadeWidget(FrameGroup, this.FrameGroup.alpha, 0f, 0.5f);
		// Base back handling runs only after the fade-out has finished.
		base.OnBackButtonEvent(null);
	}

	public void GetNewTask(string taskPath)
	{
		GWMenuSuperSystem.Inst.DoWithLoadingScreen(TaskManager.Inst.GetNewTask(taskPath, this.RefreshTasks));
	}

	/// <summary>
	/// Collects the visible reset buttons in the order daily, A, B, C and links each one's D-pad
	/// down to the next, wrapping the last to the first. With only A and C visible, A goes down to
	/// C and C back to A. The first button becomes the initial selection only if none is set, and
	/// is selected only if nothing is. With no visible buttons, both selections are cleared.
	/// </summary>
	private void UpdateButtonLinks()
	{
		List<GWButton> resetButtons = new List<GWButton>();
		if (this.DailyTask.ResetTaskButton.gameObject.activeInHierarchy)  resetButtons.Add(this.DailyTask.ResetTaskButton);
		if (this.TaskPathA.ResetTaskButton.gameObject.activeInHierarchy)  resetButtons.Add(this.TaskPathA.ResetTaskButton);
		if (this.TaskPathB.ResetTaskButton.gameObject.activeInHierarchy)  resetButtons.Add(this.TaskPathB.ResetTaskButton);
		if (this.TaskPathC.ResetTaskButton.gameObject.activeInHierarchy)  resetButtons.Add(this.TaskPathC.ResetTaskButton);
		if (resetButtons.Count > 0)
		{
			for (int index = 0; index < resetButtons.Count; index++)
			{
				if (InitialSelectedElement == null)
				{
					InitialSelectedElement = resetButtons[index];
				}
				if (index + 1 < resetButtons.Count)
				{
					HelperFunctions.LinkControllerButtons(resetButtons[index], resetButtons[index + 1], GameController.Buttons.DPadDown);
				}
				else
				{
					HelperFunctions.LinkControllerButtons(resetButtons[index], resetButtons[0], GameController.Buttons.DPadDown);
				}
			}

			if (SelectedElement == null)
			{
				SelectedElement = InitialSelectedElement;
			}
		}
		else
		{
			this.SelectedElement        = null;
			this.InitialSelectedElement = null;
		}
	}

	public void ShowHelp()
	{
		GWMenuSuperSystem.Inst.LaunchWebViewMenu(GoWApplication.GetExternalLink("dailytasks"));
	}
	#endregion
}
