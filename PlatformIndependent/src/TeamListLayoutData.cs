/*
 * Holds heights, image offsets, image sizes and a portrait multiplier for laying out a team list;
 * Unity can serialize it.
 */
using UnityEngine;

[System.Serializable]
public class TeamListLayoutData
{
	public float TeamHeight;
	
	public float TroopHeight;

	public Vector2 TroopImageOffset;
	
	public Vector2 TroopImageDimensions;
	
	public Vector2 WeaponImageOffset;
	
	public Vector2 WeaponImageDimensions;
	
	public float PortraitOffsetMultiplier;
}
