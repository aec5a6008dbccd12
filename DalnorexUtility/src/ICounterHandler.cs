/*
 * Adjusts named counters up or down, switchable through Enabled.
 */
namespace Dalnorex.Utility
{
	public interface ICounterHandler
	{
		bool Enabled { get; set; }
		void IncrementCounter(string counter, int value);
		void DecrementCounter(string counter, int value);
	}
}
