/*
 * Reads a whole file as text for IXMLFileHandler, and returns an empty string when opening or
 * reading the file throws.
 */
using System.IO;

namespace Dalnorex.Utility
{
    public class WindowsXMLFileHandler : IXMLFileHandler
    {
        public string Load(string filename)
        {
            string xmlText;
            try
            {
                xmlText = File.OpenText(filename).ReadToEnd();
            }
            catch
            {
                xmlText = "";
            }
            return xmlText;
        }
    }
}
