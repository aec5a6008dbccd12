// Stand-in for the Unity engine API (UnityEngine.Profiling: a switch, nothing is measured), written for this game's calls.
namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static bool enabled { get; set; }
    }
}
