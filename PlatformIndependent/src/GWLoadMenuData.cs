/*
 * Holds a menu reference and a list of event delegates, both hidden from the inspector.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class GWLoadMenuData : MonoBehaviour
{
    [HideInInspector]
    public GWMenu LoadMenu;
    [HideInInspector]
    public List<EventDelegate> LoadFns;
}
