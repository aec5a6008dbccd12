/*
 * Holds a minimum and maximum level with one associated Data value.
 */
using UnityEngine;

public class GuildStatueBonus
{
    public int LevelMin;
    public int LevelMax;
    public int Data;
}
