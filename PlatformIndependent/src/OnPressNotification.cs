/*
 * On each press or release, sets the first parameter of every listed delegate to the pressed state
 * and runs that delegate.
 */
using UnityEngine;
using System.Collections.Generic;

public class OnPressNotification : MonoBehaviour
{

	[HideInInspector]
	public List<EventDelegate> OnPressEvents;

	public void OnPress(bool isDown)
	{
		foreach (EventDelegate ev in OnPressEvents){
			ev.parameters[0] = new EventDelegate.Parameter(isDown);
			ev.Execute();
		}
	}
}
