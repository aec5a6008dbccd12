/// <summary>
/// A tab on the MailUI
/// </summary>
public class MailTab
{
    /// <summary>
    /// The name of the tab
    /// </summary>
    public string Name;

    /// <summary>
    /// If a badge needs to be drawn on this tab
    /// </summary>
    public bool Badge;

    /// <summary>
    /// an array of the mails in this tab
    /// </summary>
    public MailData[] MailArray;

    public bool IsCollectedMailTab()
    {
        // Matched by name without case and with Contains, so any tab whose name includes
        // "collected" counts.
        return this.Name != null && this.Name.ToLower().Contains("collected");
    }
}
