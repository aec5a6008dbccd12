/*
 * A menu element that answers both controller input and touch or mouse input. A confirm press runs
 * the OnClick delegates, may push NavMenu onto the owning menu, and plays the menu system's button
 * sound. Touch presses light the Highlight and, when ScaleDownOnPress is set, shrink the transform
 * and bounce it back on release. Hover forwards the hover state to the OnHoverOver delegates. The
 * Disabled override swaps the normal and disabled visuals.
 */
using UnityEngine;
using System.Collections.Generic;
using PlatformIndependent;

public class GWButton: GWMenuChild
{
	public UISprite Background;
	public UISprite Icon;
	public UISprite DisabledBackground;
	public UISprite DisabledIcon;
	public UILabel Label;

	[HideInInspector]
	public List<EventDelegate> OnClick;
	[HideInInspector]
	public List<EventDelegate> OnSelected;
	[HideInInspector]
	public List<EventDelegate> OnHoverOver;

	/// <summary>
	/// When set, a confirm press pushes this menu onto the owning menu.
	/// </summary>
	public GWMenu NavMenu;
	public bool ScaleDownOnPress = false;

	private static float OnPressDownScale = 0.95f;
	private static float OnPressDownScaleTime = 0.1f;
	private static float OnPressUpScale = 1.0f;
	private static float OnPressUpScaleTime = 0.15f;

	/// <summary>
	/// Each visual is optional. Background is hidden through enabled, while the other three objects
	/// are switched with SetActive.
	/// </summary>
	public override bool Disabled
	{
		get { return base.Disabled; }
		set
		{
			base.Disabled = value;

			if (Background != null) { Background.enabled = !Disabled; }
			if (Icon != null) { Icon.gameObject.SetActive(!Disabled); }
			if (DisabledBackground != null) { DisabledBackground.gameObject.SetActive(Disabled); }
			if (DisabledIcon != null) { DisabledIcon.gameObject.SetActive(Disabled); }
		}
	}

	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		// Acts only on a confirm press while the button is active and not disabled. The method
		// returns false whatever it handled.
		if (gameObject.activeInHierarchy && !Disabled && controllerEvent.IsConfirmButton && controllerEvent.IsPressedEvent)
		{
			foreach (EventDelegate eventDelegate in OnClick)
			{
				eventDelegate.Execute();
			}

			if (NavMenu != null)
			{
				Menu.PushMenu(NavMenu);
			}
			if (Menu != null && Menu.MenuSystem != null)
			{
				SoundManager.Inst.PlayByPath(Menu.MenuSystem.ButtonDownSound);
			}
		}
		return false;
	}

	protected virtual void OnPress(bool isDown)
	{
		// A press-down on a disabled button is ignored, but a release still runs. So a button
		// disabled mid-press still clears TouchIsDown and its highlight. Touch IDs -2 and -3 are
		// ignored entirely.
		if ((Disabled && isDown) || UICamera.currentTouchID == -2 || UICamera.currentTouchID == -3)
		{
			return;
		}

		TouchIsDown = isDown;
		if (Highlight != null)
		{
			Highlight.alpha = isDown ? 1.0f : 0.0f;
		}

		if (ScaleDownOnPress)
		{
			if (isDown)
			{
				// Only the x scale is compared, and no tween starts when the button is already at
				// the target scale.
				if (transform.localScale.x != OnPressDownScale)
				{
					HelperFunctions.ScaleTransform(transform, OnPressDownScale, OnPressDownScaleTime, -1.0f, iTween.EaseType.linear);
				}
			}
			else
			{
				if (transform.localScale.x != OnPressUpScale)
				{
					// An inactive object snaps straight to full scale instead of tweening.
					if (gameObject.activeInHierarchy)
					{
						HelperFunctions.ScaleTransform(transform, OnPressUpScale, OnPressUpScaleTime, -1.0f, iTween.EaseType.easeOutBounce);
					}
					else
					{
						transform.localScale = new Vector3(OnPressUpScale, OnPressUpScale, OnPressUpScale);
					}
				}
			}
		}
	}

	protected override void OnHover(bool isOver)
	{
		base.OnHover(isOver);

		if (Disabled)
		{
			return;
		}

		foreach (EventDelegate eventDelegate in OnHoverOver)
		{
			// The first parameter is overwritten with isOver, so a handler that takes a bool
			// receives the hover state.
			if (eventDelegate.parameters != null && eventDelegate.parameters.Length > 0)
			{
				eventDelegate.parameters[0] = new EventDelegate.Parameter(isOver);
			}
			eventDelegate.Execute();
		}
	}

	/// <summary>
	/// The collider that takes the button's touches and clicks.
	/// </summary>
	public Collider ButtonCollider { get { return GetComponent<Collider>(); } }

	/// <summary>
	/// Makes the button its menu's selected element.
	/// </summary>
	public void Select()
	{
		Menu.SelectedElement = this;
	}

	/// <summary>
	/// Only hover-in changes the selection; hovering out leaves the button selected.
	/// </summary>
	public virtual void SelectOnHover(bool isOver)
	{
		if (isOver)
		{
			Menu.SelectedElement = this;
		}
	}
}
