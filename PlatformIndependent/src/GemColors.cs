/// <summary>
/// Maps a string to a GemColor by case-insensitive name, or to None if nothing matches.
/// </summary>
public class GemColors
{
	public static GemColor GetValue(string value)
	{
		for (GemColor gc = GemColor.None; gc < GemColor.Count; gc++)
		{
			if (value.ToLower() == gc.ToString().ToLower())
			{
				return gc;
			}
		}
		return GemColor.None;
	}
}
