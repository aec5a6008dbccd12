/*
 * Shows one GameObject from StateGroups at a time and moves through them on click. The State
 * setter switches which group is active and notifies OnStateChange listeners. Awake hides every
 * group, adds CycleState as the click handler when none is set, then selects state 0.
 */
using UnityEngine;
using System.Collections.Generic;

public class GWButtonCycleState : GWButtonDraggable
{
    public GameObject[] StateGroups;
    [HideInInspector]
    public List<EventDelegate> OnStateChange;

    int _State;
    public int State
    {
        get { return _State; }
        private set
        {
            int oldState = _State;
            _State = value;

            if (StateGroups.Length > 0)
            {
                if (StateGroups[oldState] != null)
                    StateGroups[oldState].SetActive(false);
                if (StateGroups[_State] != null)
                    StateGroups[_State].SetActive(true);
            }

            foreach (EventDelegate eventDelegate in OnStateChange)
            {
                // Each listener's first parameter is overwritten with the new state and its second
                // with the old one, when those slots exist.
                if (eventDelegate.parameters != null && eventDelegate.parameters.Length > 0)
                    eventDelegate.parameters[0] = new EventDelegate.Parameter(_State);
                if (eventDelegate.parameters != null && eventDelegate.parameters.Length > 1)
                    eventDelegate.parameters[1] = new EventDelegate.Parameter(oldState);
                eventDelegate.Execute();
            }
        }
    }
    
    void Awake()
    {
        if (OnClick == null)
            OnClick = new List<EventDelegate>();

        if (OnClick.Count == 0)
        {
            EventDelegate.Set(
                OnClick,
                new EventDelegate.Callback(CycleState)
            );
        }

        for (int i = 0; i < StateGroups.Length; ++i)
            if (StateGroups[i] != null)
                StateGroups[i].SetActive(false);

        State = 0;
    }

    public void CycleState()
    {
        // Wraps past the last group: with three groups, state 2 advances to 0. Expects at least
        // one state group.
        State = (State + 1) % StateGroups.Length;
    }

    public void SetState(int stateIndex)
    {
        // Out-of-range requests are clamped, so SetState(7) with three groups selects 2 and
        // negatives select 0.
        State = Mathf.Clamp(stateIndex, 0, StateGroups.Length - 1);
    }
}
