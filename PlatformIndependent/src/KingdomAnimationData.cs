/*
 * Serializable kingdom animation record: file base, id, a splash index defaulting to -1, two
 * custom texts, and points of interest whose LorePosition defaults to Count.
 */
using UnityEngine;

[System.Serializable]
public class KingdomAnimationData
{
    public string FileBase;
    public int Id;
    public int SplashIndex = -1;
    public PointOfInterest[] PointsOfInterest;
    public string CustomText0;
    public string CustomText1;

    [System.Serializable]
    public class PointOfInterest
    {
        public Vector2 Coordinates;
        public bool ForceThisOne = false;
        public BackgroundAnimator.LorePosition LorePosition = BackgroundAnimator.LorePosition.Count;
    }
}
