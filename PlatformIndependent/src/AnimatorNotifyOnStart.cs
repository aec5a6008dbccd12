/*
 * Calls the assigned OnStartListener callback, if one is set, each time the animator enters the
 * state that carries this behaviour.
 */
using System;
using UnityEngine;

public class AnimatorNotifyOnStart : StateMachineBehaviour
{
    public Action OnStartListener;

    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (OnStartListener != null)
        {
            OnStartListener();
        }
    }
}
