/*
 * Empty abstract base for the data that GWMenuSystem passes to a menu's InitialiseMenuData when it
 * is pushed.
 */
using UnityEngine;

public abstract class GWMenuData {
}
