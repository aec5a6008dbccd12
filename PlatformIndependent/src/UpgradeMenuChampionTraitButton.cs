/*
 * One trait choice on the talent board. It can only be switched on, by the confirm button while
 * CanActivate is set. Setting Toggled to a new value raises OnToggle and runs its click delegates,
 * and switching it on reports it to its toggle group. Each frame the toggled sprite is shown or
 * hidden to match.
 */
using System;
using UnityEngine;

/// <summary>
/// The representation of a talent on the talent board
/// </summary>
public class UpgradeMenuChampionTraitButton : GWButtonDraggable
{
	public UILabel TraitNameLabel;
	public UILabel TraitRomanNumeral;
	public UISprite TreeIcon;

	public bool CanActivate;

	public UpgradeChampionTraitToggleGroup ToggleGroup;
	/// <summary>
	/// Empty default handlers let the events be raised without any subscribers.
	/// </summary>
	public event Action<bool> OnToggle = delegate(bool a) { };

	private bool _toggled;
	public UISprite ToggledSprite;

	// Used when our component becomes visible or invisible in hierarchy.
	public event Action<bool> OnActiveChanged = delegate(bool a) { };

	public void SetData(string traitName, string treeName, int levelIdx)
	{
		UILabelExtensionEx.TextId(TraitNameLabel, HelperFunctions.GetLocalizedTraitNameTag(traitName));
		TreeIcon.spriteName = "talent_" + treeName.ToLower();
	}

	public virtual bool Toggled
	{
		get { return _toggled; }
		set
		{
			// Acts only on a real change. Only switching on is reported to the group.
			if (Toggled != value)
			{
				_toggled = value;
				OnToggle(_toggled);
				foreach (EventDelegate del in OnClick)
				{
					del.Execute();
				}

				// If we are unselecting, then don't do anything.
				if (ToggleGroup != null && value)
				{
					ToggleGroup.OnSetToggleTrue(this);
				}
			}
		}
	}

	protected virtual void Awake()
	{
		HookUpToGroup();
	}

	protected virtual void Start()
	{
		// Running this again in Start also registers a ToggleGroup assigned after instantiation,
		// as UpgradeMenuChampionLevelButton.SetData does.
		HookUpToGroup();
	}

	private void OnEnable()
	{
		OnActiveChanged(true);
	}

	protected override void OnDisable()
	{
		OnActiveChanged(false);
	}

	public void HookUpToGroup()
	{
		if (ToggleGroup != null)
		{
			ToggleGroup.EnsureInToggleList(this);
		}
	}

	protected override void Update()
	{
		base.Update();

		if (ToggledSprite != null)
		{
			// The check mark is synced with Toggled every frame.
			ToggledSprite.gameObject.SetActive(Toggled);
		}
	}

	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		// Confirm only ever switches on. This method returns false, so the event is passed on
		// rather than consumed.
		if (controllerEvent.IsConfirmButton && controllerEvent.IsPressedEvent && CanActivate)
		{
			Toggled = true;
			if (Menu != null && Menu.MenuSystem != null)
			{
				SoundManager.Inst.PlayByPath(Menu.MenuSystem.ButtonDownSound);
			}
		}
		return false;
	}
}
