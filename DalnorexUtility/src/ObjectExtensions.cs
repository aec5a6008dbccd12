/*
 * Null-tolerant ToString that returns the text "null" for a null reference.
 */
namespace Dalnorex.Utility
{
    public static class ObjectExtensions
    {
        public static string SafeToString(this object obj)
        {
            return obj != null ? obj.ToString() : "null";
        }

    }
}
