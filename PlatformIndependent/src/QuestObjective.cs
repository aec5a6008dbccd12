using UnityEngine;
using System.ComponentModel;

[System.Serializable]
public class QuestObjective
{
	/// <summary>
	/// Values of an objective's entry in GWProgressQuest.Progress: 1 while it is in progress, 2 or
	/// more once it is done.
	/// </summary>
	public enum Status
	{
		Completed = 2,
	}

	[DefaultValue(0)]
	public int Amount;
	[DefaultValue(0)]
	public int Data;
	[DefaultValue(false)]
	public bool Waypoint;
	[DefaultValue("")]
	public string ActionMsg = string.Empty;
	/// <summary>
	/// -1 means no portrait.
	/// </summary>
	[DefaultValue(-1)]
	public int PortraitMsg = -1;
	[DefaultValue("")]
	public string Text = string.Empty;
	[DefaultValue("None")]
	public string Type = "None";
	/// <summary>
	/// -1 means no target kingdom.
	/// </summary>
	[DefaultValue(-1)]
	public int TargetKingdomId = -1;
}
