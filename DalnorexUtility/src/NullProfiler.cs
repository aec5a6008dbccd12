/*
 * IMicroProfiler that records nothing: BeginRecord and EndRecord are empty, and Enabled always
 * reads true.
 */
namespace Dalnorex.Utility
{
    public class NullProfiler : IMicroProfiler
    {
        public bool Enabled { get { return true; } set { } }

        public void BeginRecord(string name)
        {
        }

        public void EndRecord()
        {
        }
    }
}
