/*
 * Holds one callout's scheduling (id, type, start and end time) and its drawing hints (priority,
 * background, kingdom, troop, colour, deep link). It also holds server-localised text for the
 * title, subtitle, two messages and two buttons. Each text field pairs a ServerLocalizedString
 * with a string property. Reading the property returns the localised string with
 * sendErrorIfNotFound set to false, or an empty string when the field is null. Writing it
 * overrides the localised value on the existing object.
 */
using UnityEngine;

public class CalloutData
{
    public int Id;
    public CalloutType Type;
    public long StartTime;
    public long EndTime;

    // used privately
    public string CalloutTypeString;
    public bool HasConditions;

    // used by menu to draw
    public int Priority;
    public string Background;
    public int KingdomId;
    public int TroopId;
    public string ClassCode;
    public int[] Color;
    public bool CanRepeat;
    public string DeepLink;

    public ServerLocalizedString CustomTitleText;
    public string CustomTitleTextLocalised 
    {
        // For example, a null CustomTitleText reads as an empty string.
        get { return CustomTitleText != null ? CustomTitleText.GetLocalisedString(sendErrorIfNotFound: false) : string.Empty; }
        // The setter needs a non-null CustomTitleText. Only the getter handles null, and the five
        // text properties below follow the same pattern.
        set { CustomTitleText.OverrideLocalisedString(value); }
    }

    public ServerLocalizedString CustomSubTitleText;
    public string CustomSubTitleTextLocalised
    {
        get { return CustomSubTitleText != null ? CustomSubTitleText.GetLocalisedString(sendErrorIfNotFound: false) : string.Empty; }
        set { CustomSubTitleText.OverrideLocalisedString(value); }
    }
    
    public ServerLocalizedString CustomMessageText;
    public string CustomMessageTextLocalised
    {
        get { return CustomMessageText != null ? CustomMessageText.GetLocalisedString(sendErrorIfNotFound: false) : string.Empty; }
        set { CustomMessageText.OverrideLocalisedString(value); }
    }
    
    public ServerLocalizedString CustomSubMessageText;
    public string CustomSubMessageTextLocalised
    {
        get { return CustomSubMessageText != null ? CustomSubMessageText.GetLocalisedString(sendErrorIfNotFound: false) : string.Empty; }
        set { CustomSubMessageText.OverrideLocalisedString(value); }
    }

    public ServerLocalizedString CustomButton0Text;
    public string CustomButton0TextLocalised
    {
        get { return CustomButton0Text != null ? CustomButton0Text.GetLocalisedString(sendErrorIfNotFound: false) : string.Empty; }
        set { CustomButton0Text.OverrideLocalisedString(value); }
    }
    
    public ServerLocalizedString CustomButton1Text;
    public string CustomButton1TextLocalised
    {
        get { return CustomButton1Text != null ? CustomButton1Text.GetLocalisedString(sendErrorIfNotFound: false) : string.Empty; }
        set { CustomButton1Text.OverrideLocalisedString(value); }
    }
}
