/*
 * Inspector-editable component holding a priority, a shared flag and asset references.
 */
using System.Collections.Generic;
using UnityEngine;

public class BundleDefinition : MonoBehaviour {

    public int Priority;

    public bool Shared;
    public List<Object> Assets;

}
