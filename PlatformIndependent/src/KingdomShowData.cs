/*
 * Serializable kingdom display record; SplashIndex defaults to -1.
 */
using System;
using UnityEngine;

[Serializable]
public class KingdomShowData
{
    public string FileBase;
    public int Id;
    public int Position;
    public Vector2[] PointsOfInterest;
    public int SplashIndex = -1;
}
