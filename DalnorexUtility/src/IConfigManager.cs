/*
 * Read-only lookup of configuration values by string key.
 */
namespace Dalnorex.Utility
{
    public interface IConfigManager
    {
        string this[string key] { get; }
    }
}
