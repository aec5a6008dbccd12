/*
 * Holds one battle log record and converts its stored epoch Time into a DateTime on each read.
 */
using UnityEngine;

public class BattleLogEntry
{
	public string Id;

	public string Name;

	public int Points;

	public long Time;

	public bool Victory;

	public bool Defense;

	public System.DateTime BattleLogDateTime
	{
		get
		{
			return TimeUtil.EpochToDateTime(this.Time, true);
		}
	}
}
