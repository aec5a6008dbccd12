/*
 * Serializable cloud records holding type, kingdom id, scale and position, listed in a component.
 */
using UnityEngine;

[System.Serializable]
public class CloudData
{
    public int CloudType;
    public int KingdomId;
    public float Scale;
    public float XPos;
    public float YPos;
}

public class CloudDataMgr : MonoBehaviour
{
    public CloudData[] CloudData;
}
