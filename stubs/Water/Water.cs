// Stand-in for the Standard Assets water component (it holds its mode and reflection texture size), written for this game's calls.
using UnityEngine;

public class Water : MonoBehaviour
{
    public enum WaterMode
    {
        Simple,
        Reflective,
        Refractive,
    }

    public WaterMode waterMode;
    public int textureSize;
}
