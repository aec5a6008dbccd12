/*
 * Holds the text and parameters of a trait as string and float fields, with an empty constructor
 * and a copy constructor that assigns fields from a source instance. Filter defaults to lower-case
 * none and GameMode to an empty string through their initializers.
 */
using System.ComponentModel;
using System.Xml.Serialization;

[System.Serializable]
public class TraitDescription
{
	public TraitDescription()
	{

	}

    /// <summary>
    /// Strings are immutable, so sharing them with source leaves the two instances independent;
    /// source must be non-null.
    /// </summary>
    public TraitDescription(TraitDescription source)
    {
        Code = source.Code;
        Description = source.Description;
        Activation = source.Activation;
        TraitType = source.TraitType;
        Filter = source.Filter;
        Trigger = source.Trigger;
        Modifier = source.Modifier;
        Name = source.Name;
        GameMode = source.GameMode;
        AscensionModifier = source.AscensionModifier;
    }

    // Parameters.
	public string Activation;
    [DefaultValue((float)0)]
    public float AscensionModifier;
	public string Code;
	public string Description;
    [DefaultValue("none")]
    public string Filter = "none";
    [DefaultValue("")]
    public string GameMode = string.Empty;
	public string Image;
    public float Modifier;
	public string Name;
	public string TraitType;
    public string Trigger;

}
