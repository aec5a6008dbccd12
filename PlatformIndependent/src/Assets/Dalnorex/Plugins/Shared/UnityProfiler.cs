/*
 * Adapts Unity's built-in profiler to IMicroProfiler: Enabled reads and writes Profiler.enabled,
 * while BeginRecord and EndRecord record nothing.
 */
using Dalnorex.Utility;
using UnityEngine.Profiling;

namespace Assets.Dalnorex.Plugins.Shared
{
    public class UnityProfiler : IMicroProfiler
    {
        public bool Enabled
        {
            get { return Profiler.enabled; }
            set { Profiler.enabled = value; }
        }

        public void BeginRecord(string name)
        {

        }

        public void EndRecord()
        {

        }
    }
}
