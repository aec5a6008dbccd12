/// <summary>
/// Converts any object to a string, giving an empty string for null.
/// </summary>
public static class ObjectExtensions
{
	public static string SafeToString(this object obj) {
		if (obj != null) {
			return obj.ToString ();
		} else {
			return string.Empty;
		}
	}
}
