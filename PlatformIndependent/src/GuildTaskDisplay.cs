/*
 * Shows one guild task's progress as a slider and a localized amount, and opens the contribute
 * menu for it. Confirm pushes the parent GuildMenu's contribute prefab and initializes it with the
 * task, progress, index and the parent's ShowEventMessage. West does the same and then calls
 * QuickContributeFull on that menu. While TaskComplete is set, both only play the button-down
 * sound, and every event still goes on to the base class.
 */
using System.Collections;
using UnityEngine;

public class GuildTaskDisplay : GWMenuChild 
{
	public UILabel GoldTaskValue;
	public UISlider GoldTaskSlider;
	protected GuildTaskData GuildTask;
	protected int TaskProgress;
	protected bool TaskComplete;

	protected virtual int TaskIndex { get; set; }

	public virtual void SetTask(GuildTaskData taskData, int currentProgress)
	{
		SetCurrentTaskProgress (currentProgress, taskData.Cost);
		GuildTask = taskData;
		TaskProgress = currentProgress;
	}

	protected void SetCurrentTaskProgress(int current, int goal)
	{
		// Progress is current divided by goal, clamped to 0..1: 150 against a goal of 100 fills
		// the slider, while the label still reads 150.
		float progress = Mathf.Clamp01 ((float)current / goal);
		GoldTaskSlider.value = progress;
		GoldTaskValue.text = string.Format("{0}", HelperFunctions.LocalizeInt (current));
	}

	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		if (controllerEvent.IsConfirmButton)
		{
			PushContributeMenu();
		}
		else if (controllerEvent.Button == GameController.Buttons.West)
		{
			if (TaskComplete)
			{
				if (Menu != null && Menu.MenuSystem != null)
				{
					SoundManager.Inst.PlayByPath(Menu.MenuSystem.ButtonDownSound);
				}
			}
			else
			{
				StartCoroutine(QuickContribute());
			}
		}
		return base.OnControllerEvent(controllerEvent);
	}

	IEnumerator QuickContribute()
	{
		yield return StartCoroutine(PushContributeMenuCoroutine());
		// One more frame passes before the top menu is fetched again for the quick contribution.
		yield return null;
		var contributeMenu = GWMenuSuperSystem.Inst.PrimaryMenuSystem.GetTopMenu() as GuildTasksContribute;
		if (contributeMenu != null) 
		{
			contributeMenu.QuickContributeFull();
		}
	}

	public void PushContributeMenu()
	{
		if (TaskComplete)		
		{
			if (Menu != null && Menu.MenuSystem != null)
			{
				SoundManager.Inst.PlayByPath(Menu.MenuSystem.ButtonDownSound);
			}
		}
		else
		{
			StartCoroutine(PushContributeMenuCoroutine());
		}
	}

	private IEnumerator PushContributeMenuCoroutine()
	{
		var parentMenu = Parent as GuildMenu;
		// Parent must be a GuildMenu; the pushed menu is initialized only if the top menu turns
		// out to be a GuildTasksContribute.
		yield return GWMenuSuperSystem.Inst.PrimaryMenuSystem.PushMenu(parentMenu.ContributeMenuPrefab);

		var contributeMenu = GWMenuSuperSystem.Inst.PrimaryMenuSystem.GetTopMenu() as GuildTasksContribute;
		if (contributeMenu != null) 
		{
			contributeMenu.Init(GuildTask, TaskProgress, TaskIndex, parentMenu.ShowEventMessage);
		}
	}

}
