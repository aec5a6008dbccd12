/*
 * Switchable profiler contract with named BeginRecord calls closed by EndRecord.
 */
namespace Dalnorex.Utility
{
    public interface IMicroProfiler
    {
        bool Enabled { get; set; }
        void BeginRecord(string name);
        void EndRecord();
    }
}
