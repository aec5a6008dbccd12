/*
 * Base AI candidate move holding an integer Weighting and a float Random multiplier. Sorting puts
 * the highest truncated product first and breaks ties by the larger Random value.
 */
using System;
using UnityEngine;
public class AIBaseMove : IComparable
{
	public enum MoveType
	{
		BoardMatch,
		Match = BoardMatch,
		CastSpell,
		Count
	}

	public int Weighting;
	public float Random = 1.0f;

	public AIBaseMove(int weighting)
	{
		Weighting = weighting;
	}
	
	public MoveType Type { get; set; }

	public virtual int CompareTo(object obj)
	{
		if (obj == null) return 1;

		AIBaseMove otherMove = obj as AIBaseMove;
		int order = -(GetFinalWeighting().CompareTo(otherMove.GetFinalWeighting()));
		// If 2 moves have the same weight, randomly pick which one to go first
		if (order == 0) {
			order = -(Random.CompareTo(otherMove.Random));
		}
		return order;
	}
	
	/// <summary>
	/// Truncates toward zero: Weighting 10 with Random 0.55 gives 5.5, returned as 5.
	/// </summary>
	public virtual int GetFinalWeighting()
	{
		return (int)(Weighting * Random);
	}

	public override string ToString()
    {
		return "Type: " + Type.ToString() + ", Weighting * Random: " + Weighting + " * " + Random + " = " + GetFinalWeighting();
    }
}
