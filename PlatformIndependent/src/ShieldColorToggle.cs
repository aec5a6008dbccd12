/*
 * Radio-style buttons, one per shield colour. All live instances share a static list, and
 * confirming one writes its AssociatedColor into the guild data and refreshes every instance, so
 * only the matching toggle sprite shows.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ShieldColorToggle : GWButton
{
	public UISprite Toggle;
	public int AssociatedColor;
	
	/// <summary>
	/// Static, so one handler serves all instances and runs once per toggle on each refresh pass.
	/// </summary>
	public static Action OnRefresh;
	
	static List<ShieldColorToggle> ShieldToggles = new List<ShieldColorToggle>();
	
	public GuildData Data
	{
		get;
		private set;
	}
	
	public void Refresh()
	{
		if (Data != null)
		{
			Toggle.gameObject.SetActive(Data.ShieldColor == AssociatedColor);
		}
		
		if (OnRefresh != null)
		{
			OnRefresh();
		}
	}
	
	// Use this for initialization
	void Awake()
	{
		ShieldToggles.Add(this);
		Data = GWGameState.Inst.GuildData;
		Refresh();
	}

	void OnEnable()
	{
		Data = GWGameState.Inst.GuildData;
	}
	
	void OnDestroy()
	{
		// Removing on destroy keeps the static list from holding destroyed toggles.
		ShieldToggles.Remove(this);
	}

	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		if (controllerEvent.IsConfirmButton)
		{
			Data.ShieldColor = AssociatedColor;
			foreach (ShieldColorToggle toggle in ShieldToggles)
			{
				toggle.Refresh();
			}
			
			return true;
		}
		
		if (base.OnControllerEvent(controllerEvent))
		{
			return true;
		}
		
		return false;
	}
	
}
