/*
 * Turns a target object on when the quality percent reaches the threshold and off otherwise; the
 * target defaults to this component's own GameObject.
 */
using UnityEngine;

public class QualityModifierGameObjectActive : QualityModifierBase
{
    public GameObject TargetObject;

    protected override void Awake()
    {
        // Must be set before base.Awake, because base.Awake calls DoAction immediately.
        if (TargetObject == null)
            TargetObject = gameObject;

        base.Awake();
    }

    protected override void DoAction(bool threasholdReached)
    {
        if (TargetObject == null)
            return;

        TargetObject.SetActive(threasholdReached);
    }
}
