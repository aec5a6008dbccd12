/*
 * Debug tab for soul forge and currency cheats. Each number entry's callback turns the entered
 * value into a command string for GWSubmitCheatLoader.DoRequest, and Update rewrites the status
 * label every frame from the current user data plus the active loaders. Entries labelled "Add" add
 * the entered amount to the current UserData total, floor the result at zero and send that total
 * as the command value. Jewel entries instead send an "awardjewels" request that carries the jewel
 * index and the amount.
 */
using UnityEngine;

public class DebugTabMenuSoulforgeTab : DebugTabMenuTab
{
	public UILabel StatusText;

	//---------------------------------------//



	#region GWMenuElement Overrides
	public override void Init(GWMenuElement parent)
	{
		base.Init(parent);

		InitializeCheatEntries();
	}

	public override void Activate()
	{
		base.Activate();

		RefreshCheatsList(0);
		SelectFirstElementForController();
	}
	#endregion



	#region MonoBehaviour Overrides
	public void Update()
	{
		DrawStatus();
	}
	#endregion



	#region Private
	private void InitializeCheatEntries()
	{
		// Defaults to 1 because the entry takes levels 1-10, which SetSoulforgeLevel maps to
		// zero-based values.
		CreateCheatEntryNumber("Set Soulforge Level (1-10)", 1, SetSoulforgeLevel);
		CreateCheatEntryNumber("Add Troops Defeated", 0, SetNumTroopsDefeated);
		CreateCheatEntryNumber("Set All Resources", 0, SetLotsOfSoulforgeResources);
		CreateCheatEntryNumber("Add Jewel Shards", 0, SetJewelShards);
		// Each lambda captures a fixed jewel index 0-5, so the entry labelled "Jewel 0" is the one
		// listed as "Jewel 1" in the status text.
		CreateCheatEntryNumber("Add Jewel 0 (" + LocalizationMgr.GetText("[JEWEL00_NAME]") + ")", 0, (int amount) => AwardJewels(amount, 0));
		CreateCheatEntryNumber("Add Jewel 1 (" + LocalizationMgr.GetText("[JEWEL01_NAME]") + ")", 0, (int amount) => AwardJewels(amount, 1));
		CreateCheatEntryNumber("Add Jewel 2 (" + LocalizationMgr.GetText("[JEWEL02_NAME]") + ")", 0, (int amount) => AwardJewels(amount, 2));
		CreateCheatEntryNumber("Add Jewel 3 (" + LocalizationMgr.GetText("[JEWEL03_NAME]") + ")", 0, (int amount) => AwardJewels(amount, 3));
		CreateCheatEntryNumber("Add Jewel 4 (" + LocalizationMgr.GetText("[JEWEL04_NAME]") + ")", 0, (int amount) => AwardJewels(amount, 4));
		CreateCheatEntryNumber("Add Jewel 5 (" + LocalizationMgr.GetText("[JEWEL05_NAME]") + ")", 0, (int amount) => AwardJewels(amount, 5));
		CreateCheatEntryNumber("Add Diamonds", 0, SetDiamonds);
		CreateCheatEntryNumber("Add Gems", 0, AddGems);
		CreateCheatEntryNumber("Add Souls", 0, AddSouls);
	}

	private void DrawStatus()
	{
		if (StatusText)
		{
			StatusText.text = GetStatusText();
		}
	}

	private string GetStatusText()
	{
		if (GWGameState.Inst.UserData == null)
		{
			return string.Empty;
		}

		string status = string.Empty;

		// The stored level is zero-based, so 1 is added to show it in the same 1-10 range the
		// cheat entry takes.
		status += string.Format("Soul Forge Level\t\t= {0} (1-10)\n", GWGameState.Inst.UserData.SoulforgeLevel + 1);
		status += string.Format("Num Troops Defeated\t\t= {0}\n", GWGameState.Inst.UserData.SoulforgeNumTroopDefeated);
		status += string.Format("Jewel Shards\t\t= {0}\n", GWGameState.Inst.UserData.JewelShards);
		for (int i = 0; i < GWGameState.Inst.UserData.Jewels.Length; i++)
		{
			status += string.Format("Jewel {0}\t\t= {1}\n", i + 1, GWGameState.Inst.UserData.Jewels[i]);
		}
		status += string.Format("Diamonds\t\t= {0}\n", GWGameState.Inst.UserData.Diamonds);
		status += string.Format("Gems\t\t= {0}\n", GWGameState.Inst.UserData.Gems);
		status += string.Format("Souls\t\t= {0}\n", GWGameState.Inst.UserData.Souls);

		status += "\n--------------------------------\n";

		status += "\n" + GetActiveLoadersStrings();

		return status;
	}

	private void SetSoulforgeLevel(int soulforgeLevel)
	{
		// Maps input 1-10 to 0-9 and clamps it: entering 15 sends "SoulforgeLevel_9", and entering
		// 0 sends "SoulforgeLevel_0".
		string command = string.Format("SoulforgeLevel_{0}", Mathf.Clamp(soulforgeLevel - 1, 0, 9));

		GWSubmitCheatLoader.DoRequest(command);
	}

	private void SetNumTroopsDefeated(int numTroops)
	{
		// With 5 troops defeated and an entry of -8, the total is floored to 0 and
		// "SoulforgeNumTroopDefeated_0" is sent.
		int newNumTroops = Mathf.Max(0, GWGameState.Inst.UserData.SoulforgeNumTroopDefeated + numTroops);

		string command = string.Format("SoulforgeNumTroopDefeated_{0}", newNumTroops);

		GWSubmitCheatLoader.DoRequest(command);
	}

	private void SetLotsOfSoulforgeResources(int numResources)
	{
		// Sends the entered value as the new total for shards, diamonds, souls and gems, and
		// awards that many of each jewel index 0-5. Each is a separate request.
		GWSubmitCheatLoader.DoRequest(string.Format("JewelShards_{0}", numResources));
		GWSubmitCheatLoader.DoRequest(string.Format("Diamonds_{0}", numResources));

		for (int i = 0; i < 6; i++)
		{
			GWSubmitCheatLoader.DoRequest("awardjewels", i, numResources);
		}

		GWSubmitCheatLoader.DoRequest(string.Format("souls_{0}", numResources));
		GWSubmitCheatLoader.DoRequest(string.Format("gems_{0}", numResources));
	}

	private void SetJewelShards(int jewelShards)
	{
		int newNumJewelShards = Mathf.Max(0, GWGameState.Inst.UserData.JewelShards + jewelShards);

		string command = string.Format("JewelShards_{0}", newNumJewelShards);

		GWSubmitCheatLoader.DoRequest(command);
	}

	private void AwardJewels(int jewels, int jewelIndex)
	{
		// An index outside the user's jewel array sends no request.
		if (jewelIndex < 0 || jewelIndex >= GWGameState.Inst.UserData.Jewels.Length)
		{
			return;
		}

		GWSubmitCheatLoader.DoRequest("awardjewels", jewelIndex, jewels);
	}

	private void SetDiamonds(int diamonds)
	{
		// Like the other add cheats, a negative entry lowers the total but never below zero: 10
		// diamonds plus -25 sends "Diamonds_0".
		int newNumDiamonds = Mathf.Max(0, GWGameState.Inst.UserData.Diamonds + diamonds);

		string command = string.Format("Diamonds_{0}", newNumDiamonds);

		GWSubmitCheatLoader.DoRequest(command);
	}

	private void AddGems(int amount)
	{
		int newGems = Mathf.Max(0, GWGameState.Inst.UserData.Gems + amount);

		string command = string.Format("gems_{0}", newGems);

		GWSubmitCheatLoader.DoRequest(command);
	}

	public void AddSouls(int amount)
	{
		int newSouls = Mathf.Max(0, GWGameState.Inst.UserData.Souls + amount);

		string command = string.Format("souls_{0}", newSouls);

		GWSubmitCheatLoader.DoRequest(command);
	}
	#endregion
}
