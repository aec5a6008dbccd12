/// <summary>
/// Holds an event's name, localized name and end time. The constructor fills an empty English
/// localized name with the plain name; Set assigns all three fields without that fill.
/// </summary>
public class GWEventData
{
	public string EventName;
	
	public ServerLocalizedString EventNameLocalised;

	public long EndTime;

	public GWEventData (string name, ServerLocalizedString localisedName, long endTime)
	{
		EventName = name;
		EventNameLocalised = localisedName;
		EndTime = endTime;

		if (EventNameLocalised != null && string.IsNullOrEmpty(EventNameLocalised.en_US))
			EventNameLocalised.en_US = EventName;
	}

	public void Set(string name, ServerLocalizedString localisedName, long endTime)
	{
		EventName = name;
		EventNameLocalised = localisedName;
		EndTime = endTime;
	}
}
