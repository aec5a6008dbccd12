/*
 * Contract that loads a file by name and returns a string.
 */
namespace Dalnorex.Utility
{
    public interface IXMLFileHandler
    {
        string Load(string filename);
    }
}
