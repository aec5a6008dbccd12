/*
 * Menu for putting gold into a guild task. Init records the task, its remaining cost and a
 * completion callback; one overload also builds twelve task rows, or two showcase troop cards for
 * the treasure hunt index. The preset and full buttons feed AddGold, which caps the pending Amount
 * at the player's gold and, when rows exist, walks UpdateTaskDisplay to show which tasks the
 * amount would finish. Contribute or QuickContributeFull then run ContributeAsync on the game
 * state's coroutine runner. The Contributing flag guards that run and blocks controller input
 * until it settles.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class GuildTasksContribute : GWMenu
{
	private const int MAX_TASK_COLOR = 5;
	private const int TREASURE_HUNT_TASK_INDEX = 6;
	private const int NUM_TASKS = 12;
	private const int RARITY_EPIC = 4;
	private const int RARITY_LEGENDARY = 5;
	private const int TROOP1_UI_DEPTH = 10;
	private const int TROOP2_UI_DEPTH = 50;

	public GuildTaskData Task { get; private set; }
	
	public int TaskIndex {get; private set;}
	public int Amount { get; private set; }
	
	public UILabel ContributeAmountLabel;
	public GWSizer ContributeAmountSizer;
	
	public GWButton ContributeButton;
	
	public bool Contributing { get; private set; }
	
	public UITexture button1;
	public UITexture button2;
	public UITexture button3;
	public UITexture button4;	
	public UITexture button5;
		
	public UITexture completeButton;
	
	public int MaxAmount { get; private set; }
	public int TaskProgress { get; private set;}
	
	private int currentTaskId;
	private int completedTasks = 0;
	private int currentProgress = 0;
	
	public ContributeTask taskPrefab;
	public UIDragScrollView dragScroll;
	public GWScrollingList taskListParent;
	public GameObject Troop1Anchor;
	public GameObject Troop2Anchor;
	public UITexture RewardBacking;
	public GameObject LegendaryRewardsParent;
	
	private List<ContributeTask> tasks = new List<ContributeTask>(); // The list of tasks so we can pop off the stack.
	public Action<string,string> MessageOnContributeComplete; // Used to display a special result message, such as leveling up in a game
	
	public void Init(GuildTaskData task, int taskProgress, GemColor TaskColor, Action<string,string> showMessageCallbackOnComplete)
	{
		// Caps the color value at 5, so a value of 7 is stored in TaskIndex as 5.
		TaskColor = (GemColor)Mathf.Min((int)TaskColor, MAX_TASK_COLOR);
		Task = task;
		// MaxAmount is the gold still needed: a cost of 10000 with 2500 already paid gives 7500.
		MaxAmount = task.Cost - taskProgress;
		TaskProgress = taskProgress;
		TaskIndex = (int)TaskColor;
		
		MessageOnContributeComplete = showMessageCallbackOnComplete;
		// This overload builds no rows, so tasks stays empty and later AddGold calls skip
		// UpdateTaskDisplay.
		ContributeButton.Disabled = (Amount == 0);		
		
	}
	
	public void Init(GuildTaskData task, int taskProgress, int taskIndex, Action<string,string> showMessageCallbackOnComplete)
	{
		Task = task;
		MaxAmount = task.Cost - taskProgress;

		TaskProgress = taskProgress;
		TaskIndex = taskIndex;
		
		MessageOnContributeComplete = showMessageCallbackOnComplete;
		
		// These seed UpdateTaskDisplay and must be set before SetupTasks, which scrolls using
		// currentTaskId.
		currentTaskId = task.Id;
		currentProgress = taskProgress;
			
		SetupTasks();
		
		ContributeButton.Disabled = (Amount == 0);
			
	}
	
	public void AddGold(int amount)
	{
		// Caps the addition at gold not yet pledged: with 3000 gold and Amount 2500, adding 1000
		// becomes 500.
		amount = Mathf.Min(amount, GWGameState.Inst.UserData.Gold - Amount);
		
		// Treasure hunt and menus built without task rows skip the progress display.
		if(TaskIndex == TREASURE_HUNT_TASK_INDEX || tasks.Count == 0)
		{
			Amount += amount;
			
			Amount = Mathf.Min(Amount, GWGameState.Inst.UserData.Gold);		
			
			Refresh();
		}
		else if(!tasks[tasks.Count - 1].completed)
		{
			// This branch runs only while the last row is not completed; once it is, AddGold
			// changes nothing.
			Amount += amount;
			Amount = Mathf.Min(Amount, GWGameState.Inst.UserData.Gold);
			
			// Passes the capped increment rather than the total; UpdateTaskDisplay may then lower
			// Amount by any gold left over after the last task.
			UpdateTaskDisplay(amount);
			
			Refresh();
		}
	}
	
	public override void OnPush()
	{
		base.OnPush();

	}
	
	public override void OnEnter()
	{
		base.OnEnter();

	}
	
	private void SetupTasks()
	{
		// Setup all the sub elements for contributing to the guild tasks
		if(TaskIndex != TREASURE_HUNT_TASK_INDEX)
		{
			LegendaryRewardsParent.SetActive(false);
			// Builds NUM_TASKS rows for the color in TaskIndex, reading
			// GuildTaskData[TaskIndex][0] through [11], so both levels of that data must hold
			// those indices.
			for(int tasksId = 0; tasksId < NUM_TASKS; ++tasksId)
			{
				ContributeTask spawnedTask = taskListParent.EntryParent.InstantiateChild<ContributeTask>(taskPrefab);

				spawnedTask.Init( GWGameState.Inst.GuildData, GWGameState.Inst.GuildData.GuildTaskData[TaskIndex][tasksId], tasksId, (GemColor)TaskIndex, this);
				spawnedTask.ParentDragScrollView = dragScroll;
				taskListParent.AddNewEntry(spawnedTask, true);
				tasks.Add(spawnedTask);	
				taskListParent.ItemSizer.ForceRefresh();
			}
		}
		else
		{
			InstantiateTroops();
			HelperFunctions.SetTextureAndOffset(RewardBacking, HelperFunctions.GetBackgroundTextureFilePath("TreasureHunt"),"TreasureHunt", 0,0);
		}
		// Scrolls to the row before the current one, floored at 0: currentTaskId 5 shows entry 4,
		// and 0 shows entry 0.
		taskListParent.ShowEntry(Mathf.Max(currentTaskId - 1, 0));
	}
	
	private void InstantiateTroops()
	{
		int troop1ID = 0;
		int troop2ID = 0;
		
		// tries caps each random search at 20 picks; tempTroopID stays below BASE_TROOP_ID until
		// an acceptable troop is found.
		int tries = 0;
		int tempTroopID = -1;
		
		//Get troops
		GWTroopData troop1 = null;
		GWTroopData troop2 = null;
		
		
		
		int[] allTroopIDsFromKeys = GWGameState.Inst.GetPossibleTroopsForKeyType(RewardKeyType.VIPKeys);
		
		int[] allTroopsRaritySorted = GWGameState.Inst.GetUniqueRaritySortedTroopList(allTroopIDsFromKeys);
		
		int[] epicTroops = GWGameState.Inst.GetUniqueTroopListInRarity(allTroopsRaritySorted, RARITY_EPIC);
		
		int[] relTroops = GWGameState.Inst.GetUniqueTroopListInRarity(allTroopsRaritySorted, RARITY_LEGENDARY);
		
		if(troop1 == null)
		{
			// Draws random legendary candidates until one is released, visible and of legendary
			// rarity, or until 20 tries pass. In the latter case troop1 keeps the last pick.
			while(tempTroopID < GWTroopData.BASE_TROOP_ID)
			{
				troop1ID = relTroops[UnityEngine.Random.Range(0,relTroops.Length)];
				
				troop1 = GWGameState.Inst.WorldData.GetTroop(troop1ID);
				
				if(troop1 != null && troop1.IsReleased && !troop1.Invisible && troop1.GetRarityIndex() == RARITY_LEGENDARY)
				{
					tempTroopID = troop1ID;
				}
				
				if(++tries >= 20)
				{
					Debug.Log("Too many tries, skipping");
					break;
				}
			}
		}

		// Both the loop sentinel and the try counter are reset before the epic search.
		tempTroopID = 0;
		tries = 0;
		if(troop2 == null)
		{
			while(tempTroopID < GWTroopData.BASE_TROOP_ID)
			{
				troop2ID = epicTroops[UnityEngine.Random.Range(0,epicTroops.Length)];

				troop2 = GWGameState.Inst.WorldData.GetTroop(troop2ID);

				if(troop2 != null && troop2.IsReleased && !troop2.Invisible && troop2.GetRarityIndex() == RARITY_EPIC)
				{
					tempTroopID = troop2ID;
				}
				if(++tries >= 20)
				{
					Debug.Log("Too many tries, skipping");
					break;
				}
			}
		}


		// Basically initialising things like name, image
		TroopCard newTroopCard1 = TroopCardMgr.InitTroopCard(Troop1Anchor, troop1.Id, null, true);
		TroopCard newTroopCard2 = TroopCardMgr.InitTroopCard(Troop2Anchor, troop2.Id, null, true);
		
		
		// The level cap comes from troop1's rarity and falls back to 1 when TroopMaxLevelPerRarity
		// is too short. The same cap is also used for troop2's progress below.
		int maxLvlForRarity = GWGameState.Inst.EconomyModel.TroopMaxLevelPerRarity.Length > troop1.GetRarityIndex() ? GWGameState.Inst.EconomyModel.TroopMaxLevelPerRarity[troop1.GetRarityIndex()] : 1;
		GWTroopDataProgress troop1Progress = GWGameState.Inst.UserData.GetTroopAtLevel(troop1.Id, maxLvlForRarity);
		
		GWTroopDataProgress troop2Progress = GWGameState.Inst.UserData.GetTroopAtLevel(troop2.Id, maxLvlForRarity);

		newTroopCard1.Init( this, troop1Progress, TroopCard.CardStyles.LargeTroop, 0, false , true);
		newTroopCard1.DisableProfileUpdates();
		// The two cards get different UI depths, 10 and 50.
		newTroopCard1.SetUIDepth(TROOP1_UI_DEPTH);
		newTroopCard1.SelectOnPress = false;
		
		newTroopCard2.Init( this, troop2Progress, TroopCard.CardStyles.LargeTroop, 0, false , true);
		newTroopCard2.DisableProfileUpdates();
		newTroopCard2.SetUIDepth(TROOP2_UI_DEPTH);
		newTroopCard2.SelectOnPress = false;
	}
	
	public void Refresh()
	{
		ContributeAmountLabel.TextId(LocalizationMgr.Inst.LocalizeInt(Amount));
		ContributeAmountSizer.BuildSizingList();
	
		// Follows every Amount change. The button stays disabled at 0, and Contribute would pop
		// the menu in that case anyway.
		ContributeButton.Disabled = (Amount == 0);
	}
	
	public void AddFirstOption()
	{		
		AddGold(1000);	
	}
	
	public void AddSecondOption()
	{		
		AddGold(5000);	
	}
	
	public void AddThirdOption()
	{				
		AddGold(10000);	
	}
	
	public void AddFourthOption()
	{		
		AddGold(50000);	
	}
	
	public void AddFifthOption()
	{		
		AddGold(100000);	
	}
	
	public void AddFull()
	{		
		// Asks for MaxAmount, but AddGold still clamps it to unpledged gold.
		AddGold(MaxAmount);	
	}	

	private void UpdateTaskDisplay(int addedAmount)
	{
		GuildData guild = GWGameState.Inst.GuildData;
		int origAmount = addedAmount;
		
		for(int i = 0; i < tasks.Count; i++)
		{
			// Only uncompleted rows of this menu's color take part; completed rows keep their
			// state.
			if((int)tasks[i].color == TaskIndex && !tasks[i].completed)
			{
				// The current row absorbs gold first. With progress 800 of 1000 and 5000 added,
				// 200 finishes it and 4800 carries on. currentTaskId then advances, so the next
				// row passes through this same branch starting from currentProgress 0.
				if(i == currentTaskId)
				{
					if(currentProgress + addedAmount >= tasks[i].taskData.Cost)
					{
						addedAmount -= (tasks[i].taskData.Cost - currentProgress);
						
						
						completedTasks++;
						currentTaskId++;
												   
						
						if(i != (tasks.Count - 1))
						{
							// The next row starts from zero, so its full cost becomes the new
							// maximum.
							MaxAmount = tasks[i+1].taskData.Cost;
						}
						
						currentProgress = 0;
						
						
						tasks[i].UpdateProgress(true,0);
					}
					else
					{

						// Partial gold stays on the current row. The rest of the loop sees
						// addedAmount 0, so later rows show no progress.
						currentProgress += addedAmount;
						
						addedAmount = 0;
						
						if( i > currentTaskId )
						{
							tasks[i].UpdateProgress(false,0);
						}
						else
						{
							tasks[i].UpdateProgress(false, currentProgress);
						}
					}
				}
				else
				{
					// Rows other than the current one complete only if the remaining gold covers
					// their whole cost.
					if((addedAmount - tasks[i].taskData.Cost) >= 0)
					{
						addedAmount -= tasks[i].taskData.Cost;
						
						completedTasks++;
						currentTaskId++;
						
						if(i != (tasks.Count - 1))
						{
							MaxAmount = tasks[i+1].taskData.Cost;
						}
						
						currentProgress = 0;
						
						tasks[i].UpdateProgress(true,0);
					}
					else
					{
						tasks[i].UpdateProgress(false,0);
					}
				}
			}
		}
		
		// Gold left after every row is finished is taken back off Amount, so the pledge never
		// exceeds what the chain can use: 1500 left over with Amount 9000 gives 7500.
		if(addedAmount > 0) { Amount -= addedAmount; }
		
		// Clamps to the last index (11). The list then shows the row after the current one, or the
		// last row once the end is reached.
		if(currentTaskId > (NUM_TASKS - 1))
		{
			currentTaskId = (NUM_TASKS - 1);
		}
		
		if(currentTaskId < (NUM_TASKS - 1))
		{
			taskListParent.SetShownEntry(taskListParent.GetEntry(currentTaskId + 1));
		}
		else
		{
			taskListParent.SetShownEntry(taskListParent.GetEntry(currentTaskId));
		}
		taskListParent.KeepShownEntryOnscreen();
		
		
	}
	
	public void Contribute()
	{		
		if (Contributing)
		{
			return;
		}
		
		// Confirming with nothing pledged simply closes the menu.
		if (Amount <= 0)
		{
			GWMenuSuperSystem.Inst.PrimaryMenuSystem.PopActiveMenu();
			return;
		}
		Contributing = true;
		// The coroutine runs on GWGameState rather than on this menu, so it is not tied to this
		// menu's lifetime while ContributeAsync pops it.
		GWGameState.Inst.StartCoroutine( ContributeAsync() );
	}
	
	public void QuickContributeFull()
	{
		if(Contributing)
		{
			return;
		}
		
		AddFull();
		// Sends only when gold exceeds MaxAmount by more than 10%: a MaxAmount of 10000 needs over
		// 11000 gold. Otherwise the full amount stays pledged for a manual Contribute.
		if(GWGameState.Inst.UserData.Gold > ((float)MaxAmount * 1.10f))
		{			
			Contributing = true;
			GWGameState.Inst.StartCoroutine( ContributeAsync() );
		}		
	}

	private IEnumerator ContributeAsync()
	{
		// Contributing is cleared on this early exit.
		if (GWGameState.Inst.UserData.Gold < Amount)
		{
			MessageDialog.ShowMessage("[MORE_GOLD]", "[NOT_ENOUGH_GOLD]", "[OK]");
			Contributing = false;
			yield break;
		}

		// HandleError is registered before the request so failures during it show the matching
		// dialog.
		GWGuildTaskContributeLoader.Inst.OnError = HandleError;		
		yield return DoWithLoadingScreen( GWGuildTaskContributeLoader.DoRequest(Task, Amount, TaskIndex, TaskProgress) );
		
		GWGuildTaskContributeLoader.Data data = GWGuildTaskContributeLoader.Inst.LoadResult;
		if (!String.IsNullOrEmpty(data.error))
		{
			// On a reported error the menu stays open, and any dialog comes from HandleError.
			Contributing = false;
			yield break;
		}
		

		
		var guildData = GWGameState.Inst.GuildData;
		if (guildData != null)
		{
			var delta = guildData.GetBaseDeltaDNAEvent();
			delta.Set("taskName","Task_" + TaskIndex + "_" + Task.Id);
			delta.Set("taskMastery",((GemColor)TaskIndex).SafeToString());
			delta.Set("taskLevel",Task.Id);
			// goldCost is the task total after this contribution: 2500 already paid plus 7500 sent
			// gives 10000.
			delta.Set("goldCost", Amount+TaskProgress);
			Port.GoWUtilities.SendEvent("guildTaskCompleted", delta, false, true, false);
		}
		
		// The menu is popped before the completion message, so the callback or dialog appears
		// after this menu is gone.
		yield return GWMenuSuperSystem.Inst.PrimaryMenuSystem.PopActiveMenu();
		
		if (data.result.Completed)
		{
			if (MessageOnContributeComplete != null)
			{
				MessageOnContributeComplete("[GUILD_TASK_COMPLETED]","[GUILD_TASK_COMPLETED_MESSAGE]");
			}
			else
			{
				MessageDialog.ShowMessage("[GUILD_TASK_COMPLETED]", "[GUILD_TASK_COMPLETED_MESSAGE]", "[OK]");
			}
		}
		
		Contributing = false;
	}

	private bool HandleError(String error)
	{
		// Connection errors return false without a dialog; every other error shows one and returns
		// true.
		if (GWGuildTaskContributeLoader.Inst.IsConnectionError(error))
		{
			return false;
		}
		else if (error.Contains("[ERROR_GUILDTASK_CHANGED]") || error.Contains("task_already_completed"))
		{
			MessageDialog.ShowMessage("[GUILD_TASK_CONTRIBUTE_ERROR]", "[GUILD_TASK_ALREADY_COMPLETED]", "[OK]");
		}
		else if (error.Contains("[ERROR_GUILDTASK_UPDATED]"))
		{
			MessageDialog.ShowMessage("[GUILD_TASK_CONTRIBUTE_ERROR]", "[GUILD_TASK_CONTRIBUTE_CHANGED]", "[OK]");
		}
		else if (error.Contains("[ERROR_GUILDTASK_GOLD]"))
		{
			MessageDialog.ShowMessage("[GUILD_TASK_CONTRIBUTE_ERROR]", "[ERROR_GUILDTASK_GOLD]", "[OK]");
		}
		else if (error.Contains("<recoverable_error>") || error.Contains("<warning>"))
		{
			string errorMessage = error.Replace("<recoverable_error>", string.Empty).Replace("<warning>", string.Empty);
			MessageDialog.ShowMessage("[GUILD_TASK_CONTRIBUTE_ERROR]", errorMessage, "[OK]");
		}
		else
		{
			MessageDialog.ShowMessage("[GUILD_TASK_CONTRIBUTE_ERROR]", error, "[OK]");
		}
		return true;
	}

	public override bool OnControllerEvent ( ControllerEvent controllerEvent )
	{

		if(Contributing)
		{
			return true;
		}
		
		// Confirm on a troop card opens its info instead of contributing.
		if (controllerEvent.IsConfirmButton && SelectedElement is TroopCard)
		{
			GWMenuSuperSystem.Inst.LaunchTroopInfoMenu((SelectedElement as TroopCard).TroopId);
			return true;
		}
		
		// Moving down onto a disabled button is swallowed, so the selection does not move there.
		if((controllerEvent.Button == GameController.Buttons.DPadDown) && SelectedElement.LinkDown is GWButton && (SelectedElement.LinkDown as GWButton).Disabled)
		{
			return true;
		}
		return base.OnControllerEvent(controllerEvent);
	}
}
