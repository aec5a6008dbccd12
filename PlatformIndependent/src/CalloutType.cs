/// <summary>
/// How a content callout is shown: a notification message, or an action the player can take.
/// </summary>
public enum CalloutType
{
	Notify,
	Action,
}
