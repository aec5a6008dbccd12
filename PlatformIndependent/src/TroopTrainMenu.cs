/*
 * Shows the offer to train one troop: SetTroop must run first to pick the troop and compute its
 * soul cost. RefreshUI then fills in the message and shows one group. TryToTrain compares the
 * user's souls with that cost and either trains or switches to the insufficient-souls group.
 */
using System.Collections.Generic;

public class TroopTrainMenu : GWMenu
{
	public UILabel MessageLabel;
	public UILabel TitleLabel;
	public string LocalizeEntry;
	enum ShowStates { TrainButton, InsufficentSouls };
	ShowStates ShowState = ShowStates.TrainButton;
	public UnityEngine.GameObject TrainGroup;
	public UnityEngine.GameObject InsufficientSoulsGroup;
	/// <summary>
	/// Order matches the ShowStates values, so the group at index i is shown only when i equals the
	/// current state.
	/// </summary>
	List<UnityEngine.GameObject> ShowGroups = new List<UnityEngine.GameObject>();
	
	GWTroopData TroopData;
	
	private GWTroopDataProgress TroopProgress
	{
		get
		{
			if(TroopData == null)
				return null;
			return GWGameState.Inst.UserData.GetTroopProgress(TroopData.Id, false, string.Empty);
		}
	}
	int SoulsNeeded;

	bool Initted = false;
	void Init()
	{
		ShowGroups.Add(TrainGroup);
		ShowGroups.Add(InsufficientSoulsGroup);
	
		Initted = true;
	}
	public void SetTroop(int troopID)
	{
		TroopData = GWGameState.Inst.WorldData.GetTroop(troopID);
		ShowState = ShowStates.TrainButton;
		// Computed once here, so RefreshUI and TryToTrain reuse this cost until another troop is
		// set.
		SoulsNeeded = GWUserData.GetTrainCostOfTroop(TroopProgress);
	}
	public void RefreshUI()
	{	
		// With no progress for the troop, the labels and groups are left as they were.
		if(TroopProgress == null)
			return;
		if (!Initted)
			Init();

		string entry = LocalizationMgr.Inst.GetEntry(LocalizeEntry);
		string soulsNumStr = SoulsNeeded.ToString();
		MessageLabel.TextId(entry.Replace("%1", soulsNumStr));
		
		// %2 becomes the next level, so level 3 shows 4.
		MessageLabel.TextId(MessageLabel.GetText().Replace("%2", (TroopProgress.Level+1).ToString()));
		
		UpdateVisibility();
	}
	private void UpdateVisibility()
	{
		for (int i = 0; i < ShowGroups.Count; i++ )
		{
			ShowGroups[i].SetActive(i == (int)ShowState);
		}
	}
	public void TryToTrain()
	{
		if (GWGameState.Inst.UserData.Souls >= SoulsNeeded)
			Train();
		else
		{
			// ShowState goes back to TrainButton when a troop is set.
			ShowState = ShowStates.InsufficentSouls;
			RefreshUI();		
		}
	}
	public void Train()
	{
		GWMenuSuperSystem.Inst.PrimaryMenuSystem.PopActiveMenu(true);
		UnityEngine.Debug.LogWarning("NYI", null);
	}
}
