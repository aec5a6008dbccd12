using UnityEngine;

public static class UILabelExtension
{
	// A bit slow, but maybe worth it for centralized-ness.
	public static float GetHeight(this UILabel label)
	{
		// The full height comes from the label's calculated bounds on each call; nothing is
		// cached.
		Bounds bds = label.CalculateBounds();
		return bds.max.y - bds.min.y;
	}
}
