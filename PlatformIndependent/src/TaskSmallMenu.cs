/*
 * Keeps a compact panel showing the daily task and three task paths, each drawn by a TaskItem, in
 * step with TaskManager. Start launches SetupUI, which waits until TaskManager has data, fills all
 * four items, and shows the notification group if any task is incomplete. It then subscribes to
 * task changes and marks the world map's task UI as collapsed. Later changes redraw only the items
 * whose id, completion or IntValue0 differ. The notification is re-evaluated only for id or
 * completion changes.
 */
using System.Collections;
using UnityEngine;

public class TaskSmallMenu : MonoBehaviour
{
	[System.Serializable]
	public class TaskItem
	{
		public UIWidget Parent;
		public UILabel  Label;
		public UILabel  Completed;
		public UISprite Icon;

		public TaskProgress TaskProgress { get; set; }
		public bool IsCompleted { get; set; }

		private bool Animating = false;

		/// <summary>
		/// Covers three cases. A first assignment, with no previous progress or an empty id, fills
		/// the label and icon at once. A different id starts one cross-fade, with Animating keeping
		/// a second from starting. The same id only toggles the label against the completed marker.
		/// TaskProgress is replaced before the branch, so a running cross-fade shows the newest
		/// progress.
		/// </summary>
		public virtual void Update(TaskProgress progress)
		{
			TaskProgress prevProgress = this.TaskProgress;
			this.TaskProgress         = progress;
			this.IsCompleted          = this.TaskProgress.Completed;

			if (prevProgress == null || string.IsNullOrEmpty(prevProgress.Id))
			{
				Label.TextId(this.TaskProgress.GetTaskString());
				Icon.spriteName     = this.TaskProgress.UserTask.Icon;
				Label.gameObject.SetActive(!this.TaskProgress.Completed);
				Completed.gameObject.SetActive(this.TaskProgress.Completed);
			}
			else if (prevProgress.Id != this.TaskProgress.Id)
			{
				if (!this.Animating)
				{
					this.Animating = true;
					// TaskItem is a plain serializable class rather than a MonoBehaviour, so it
					// borrows the game state object to run its coroutine.
					GWGameState.Inst.StartCoroutine(this.OnTaskChanged());
				}
				return;
			}
			else
			{
				Label.gameObject.SetActive(!this.TaskProgress.Completed);
				Completed.gameObject.SetActive(this.TaskProgress.Completed);
			}
		}

		/// <summary>
		/// Polls at each end of frame until the parent is active in the hierarchy. It then fades
		/// the parent out over 0.5 s, swaps in the current task's text, icon and completion state,
		/// fades back in, and clears Animating.
		/// </summary>
		protected IEnumerator OnTaskChanged()
		{
			while (!Parent.gameObject.activeInHierarchy)
			{
				yield return HelperFunctions.waitForEndOfFrame;
			}
			iTween.FadeTo(Parent.gameObject, iTween.Hash("a", 0f, "time", 0.5f));
			yield return new WaitForSeconds(0.5f);
			Label.TextId(this.TaskProgress.GetTaskString());
			Icon.spriteName     = this.TaskProgress.UserTask.Icon;
			Label.gameObject.SetActive(!this.TaskProgress.Completed);
			Completed.gameObject.SetActive(this.TaskProgress.Completed);
			iTween.FadeTo(Parent.gameObject, iTween.Hash("a", 1f, "time", 0.5f));
			this.Animating = false;
		}
	}

	public TaskItem DailyTask;
	public TaskItem TaskPathA;
	public TaskItem TaskPathB;
	public TaskItem TaskPathC;
	public GameObject TaskNotificationGroup;

	private void Start()
	{
		// Running on the game state object keeps the wait for task data going independently of
		// this component's own enabled state.
		GWGameState.Inst.StartCoroutine(SetupUI());
	}

	private IEnumerator SetupUI()
	{
		while (!TaskManager.Inst.HasData)
		{
			yield return HelperFunctions.waitForEndOfFrame;
		}
		TaskProgressGroup progressGroup = TaskManager.Inst.TaskProgresses;
		DailyTask.Update(progressGroup.DailyTask);
		TaskPathA.Update(progressGroup.TaskPathA);
		TaskPathB.Update(progressGroup.TaskPathB);
		TaskPathC.Update(progressGroup.TaskPathC);
		if (TaskNotificationGroup != null)
		{
			TaskNotificationGroup.SetActive(!progressGroup.DailyTask.Completed || !progressGroup.TaskPathA.Completed || !progressGroup.TaskPathB.Completed || !progressGroup.TaskPathC.Completed);
		}
		// Subscribing only after the first fill guarantees each item already has a TaskProgress
		// for OnTaskChanged to compare against.
		TaskManager.Inst.OnTaskChanged += OnTaskChanged;
		GWMenuSuperSystem.Inst.WorldMap.TaskMenuState = WorldMap.TaskUIState.Collapsed;
	}

	/// <summary>
	/// A change only to IntValue0, such as a counter going from 2 to 3, redraws that item but
	/// leaves hasChanged false. In that case the notification group is not touched.
	/// </summary>
	private void OnTaskChanged(TaskProgressGroup progressGroup)
	{
		bool hasChanged = false;
		if (progressGroup.DailyTask.Id != DailyTask.TaskProgress.Id || DailyTask.IsCompleted != progressGroup.DailyTask.Completed || progressGroup.DailyTask.IntValue0 != DailyTask.TaskProgress.IntValue0)
		{
			hasChanged |= progressGroup.DailyTask.Id != DailyTask.TaskProgress.Id || DailyTask.IsCompleted != progressGroup.DailyTask.Completed;
			DailyTask.Update(progressGroup.DailyTask);
		}
		if (progressGroup.TaskPathA.Id != TaskPathA.TaskProgress.Id || TaskPathA.IsCompleted != progressGroup.TaskPathA.Completed || progressGroup.TaskPathA.IntValue0 != TaskPathA.TaskProgress.IntValue0)
		{
			hasChanged |= progressGroup.TaskPathA.Id != TaskPathA.TaskProgress.Id || TaskPathA.IsCompleted != progressGroup.TaskPathA.Completed;
			TaskPathA.Update(progressGroup.TaskPathA);
		}
		if (progressGroup.TaskPathB.Id != TaskPathB.TaskProgress.Id || TaskPathB.IsCompleted != progressGroup.TaskPathB.Completed || progressGroup.TaskPathB.IntValue0 != TaskPathB.TaskProgress.IntValue0)
		{
			hasChanged |= progressGroup.TaskPathB.Id != TaskPathB.TaskProgress.Id || TaskPathB.IsCompleted != progressGroup.TaskPathB.Completed;
			TaskPathB.Update(progressGroup.TaskPathB);
		}
		if (progressGroup.TaskPathC.Id != TaskPathC.TaskProgress.Id || TaskPathC.IsCompleted != progressGroup.TaskPathC.Completed || progressGroup.TaskPathC.IntValue0 != TaskPathC.TaskProgress.IntValue0)
		{
			hasChanged |= progressGroup.TaskPathC.Id != TaskPathC.TaskProgress.Id || TaskPathC.IsCompleted != progressGroup.TaskPathC.Completed;
			TaskPathC.Update(progressGroup.TaskPathC);
		}
		if (hasChanged)
		{
			if (TaskNotificationGroup != null)
			{
				// hasChanged is always true here, so the group is shown only while the world map's
				// task UI is collapsed and hidden otherwise.
				TaskNotificationGroup.SetActive(hasChanged && GWMenuSuperSystem.Inst.WorldMap.TaskMenuState == WorldMap.TaskUIState.Collapsed);
			}
		}
	}
}
