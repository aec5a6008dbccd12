/*
 * Empty component type with no fields or methods, attachable to GameObjects.
 */
using UnityEngine;

using Dalnorex.Utility;

public class BundleSource : MonoBehaviour
{

}
