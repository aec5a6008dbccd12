/*
 * Base for menu elements: it holds the Selected flag, the four links that D-pad navigation
 * follows, and the parent set by Init.
 */
using UnityEngine;

public abstract class GWMenuElement : MonoBehaviour {
	
	public bool Selected;

	public GWMenuElement LinkLeft;

	public GWMenuElement LinkRight;

	public GWMenuElement LinkUp;

	public GWMenuElement LinkDown;

	public GWMenuElement Parent { get; private set; }
	
	public virtual void Init(GWMenuElement parent) {
		Parent = parent;
	}
	
	public virtual void OnEnter() {}
	
	public virtual void OnExit() {}
	
	public abstract bool OnControllerEvent(ControllerEvent controllerEvent);
	
}
