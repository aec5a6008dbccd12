/*
 * A menu with one public Shield field and no behaviour of its own.
 */
using UnityEngine;

public class GWMenuGuildShields : GWMenu
{
    public Shield Shield;
}
