/*
 * When the animator leaves the state that carries this behaviour, it sets the named bool parameter
 * to BoolVal; if no name is set, it only logs a warning.
 */
using UnityEngine;

public class AnimatorSetBoolOnStateExit : StateMachineBehaviour
{
    public string BoolName;
    public bool BoolVal;

    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if(BoolName == null)
        {
            Debug.LogWarning("No bool name set in AnimatorSetBoolOnStateExit. No effect");
            return;
        }
        animator.SetBool(BoolName, BoolVal);
    }
}
