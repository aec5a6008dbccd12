/*
 * A selectable element inside a GWMenu. Each frame it fades its highlight sprite in, or pulses it,
 * while selected under controller input or while a touch is down. A mouse click can make it the
 * menu's selection, and is then replayed as a South-button controller event for subclasses to act
 * on. It also tracks hover to switch the mouse cursor mode, resets the cursor when disabled or
 * deactivated, and forwards drags to an enclosing UIDragScrollView.
 */
using UnityEngine;

public class GWMenuChild : GWMenuElement {
	private bool PrevSelected;
	public Transform ScaleTarget;
	public UISprite Highlight;
	public float HighlightFadingMin;
	public float HighlightFadingMax = 1f;
	public float HighlightElapsed;
	public bool HighlightPulsing;
	public float HighlightPulsingDuration = 2f;
	public ButtonHighlight ButtonHighlight;

	public bool SelectOnPress = true;

	public MouseCursorMode OnHoverCursorMode = MouseCursorMode.Button;

	protected bool _Disabled;
	protected bool IsHoveredOver;

	public GWMenu Menu { get; private set; }
	public bool ButtonDown { get; private set; }

	public bool TouchIsDown { get; protected set; }

	public virtual bool Disabled {
		get { return _Disabled; }
		set {
			_Disabled = value;
			CheckOnDisabled(_Disabled);
		}
	}

	private void Awake() {
		if (Highlight != null) {
			Highlight.alpha = 0;
		}
	}

	public override void Init(GWMenuElement parent) {
		base.Init(parent);
		Menu = parent as GWMenu;

		// This overrides any inspector value, so pulses always peak at alpha 1.
		HighlightFadingMax = 1f;
	}

	public Transform GetScaleTargetOrDefault() {
		return ScaleTarget == null ? transform : ScaleTarget;
	}

	public override void OnEnter() {
		GetScaleTargetOrDefault().localScale = Vector3.one;
		if (Highlight != null) {
			Highlight.alpha = 0;
		}
		if (ButtonHighlight != null) {
			ButtonHighlight.Active = false;
		}
	}
	
	public override bool OnControllerEvent(ControllerEvent controllerEvent) {
		return false;
	}
	
	protected virtual void Update() {
		float dt = Time.deltaTime;
		HighlightUpdate(dt);
	}

	private void HighlightUpdate(float dt) {
		if (Highlight != null) {	
			// The highlight counts as active only while the element is selected and the primary
			// controller is in controller input mode.
			bool highlightActive = Selected && GameController.PrimaryController.CurrentInputType == GameController.InputType.Controller;
			
			if (HighlightPulsing && highlightActive) {
				float halfPulsingDuration = HighlightPulsingDuration / 2;
				HighlightElapsed += dt;

				// The cycle restarts on a fresh selection or after a full period. With a duration
				// of 2, alpha rises from Min to Max over 0–1s, then falls back over 1–2s.
				if ((PrevSelected != Selected && Selected) || HighlightElapsed > HighlightPulsingDuration) {
					HighlightElapsed = 0;
				}

				PrevSelected = Selected;
				
				if (HighlightElapsed < halfPulsingDuration) {
					float amount = HighlightElapsed / halfPulsingDuration;
					Highlight.alpha = HighlightFadingMin + amount * (HighlightFadingMax - HighlightFadingMin);
				} else {
					float amount = 1 - ((HighlightElapsed - halfPulsingDuration) / halfPulsingDuration);
					Highlight.alpha = HighlightFadingMin + amount * (HighlightFadingMax - HighlightFadingMin);
				}

			} else {
				// Otherwise alpha eases toward its target by dt*10 each frame, and a held touch
				// also shows the highlight.
				Highlight.alpha = Mathf.Lerp(Highlight.alpha, highlightActive || TouchIsDown ? HighlightFadingMax : 0, dt * 10);
			}
		}
		if (ButtonHighlight != null) {
			ButtonHighlight.Active = Selected;
		}
	}

	protected virtual void OnDisable() {
		CheckOnDisabled(true);
	}

	protected virtual void CheckOnDisabled(bool disabled) {	
		if (disabled) {
			if (IsHoveredOver && GWGameState.Inst != null) {
				GWGameState.Inst.SetMouseMode(MouseCursorMode.Default);
			}
			IsHoveredOver = false;
		}
	}

	protected virtual void OnClick() {
		// Clicks are ignored under the controller scheme, when menu input is blocked, when
		// disabled, and for touch IDs -2 and -3.
		if (UICamera.currentScheme == UICamera.ControlScheme.Controller || Menu.InputBlocked || Disabled || UICamera.currentTouchID == -2 || UICamera.currentTouchID == -3) {
			return;
		}
		
		// Elements carrying a ControlSchemeButton do not take the selection when clicked.
		if (GetComponent<ControlSchemeButton>() == null && SelectOnPress) {
			Menu.SelectedElement = this;
		}
		
		OnControllerEvent(new ControllerEvent(GameController.Buttons.South));

	}

	protected virtual void OnDrag(Vector2 delta) {
		if (Disabled) {
			return;
		}
		UIDragScrollView scrollView = GetComponentInParent<UIDragScrollView>();

		if (scrollView != null) {
			UICamera.Notify(scrollView.gameObject, "OnDrag", delta);
		}
	}
	
	protected virtual void OnHover(bool isOver) {
		// A disabled element never counts as hovered, so the cursor falls back to default.
		IsHoveredOver = Disabled ? false : isOver;
		GWGameState.Inst.SetMouseMode(IsHoveredOver ? OnHoverCursorMode : MouseCursorMode.Default);
	}
}
