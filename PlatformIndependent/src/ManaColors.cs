/*
 * Stores a set of six mana colours as booleans that Json.NET serialises, together with a cached
 * list view. An instance can be copied or built from a string by substring search, and turned back
 * into a name string. It can also be queried per colour, listed as GemColor values and compared
 * with Matches. The GemColor list is built on first use and is not rebuilt if flags change later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Newtonsoft.Json;

public class ManaColors
{
    /// <summary>
    /// DefaultValue marks false as each flag's default for Json.NET's default-value handling.
    /// </summary>
    [DefaultValue(false)]
    public Boolean ColorBlue;

    [DefaultValue(false)]
    public Boolean ColorGreen;

    [DefaultValue(false)]
    public Boolean ColorRed;

    [DefaultValue(false)]
    public Boolean ColorYellow;

    [DefaultValue(false)]
    public Boolean ColorPurple;

    [DefaultValue(false)]
    public Boolean ColorBrown;

    /// <summary>
    /// JsonIgnore keeps the cached list out of serialised output.
    /// </summary>
    [JsonIgnore]
    private List<GemColor> ManaColorList;

    public ManaColors()
    {
    }

    public ManaColors (ManaColors other) {
        this.ColorBlue = other.ColorBlue;
        this.ColorGreen = other.ColorGreen;
        this.ColorRed = other.ColorRed;
        this.ColorYellow = other.ColorYellow;
        this.ColorPurple = other.ColorPurple;
        this.ColorBrown = other.ColorBrown;
        this.ManaColorList = null;
    }

    public ManaColors(String value)
    {
        // Substring checks, so "BlueRed" sets Blue and Red. "Orange" does not set Brown and "All"
        // sets nothing, so GetColorsString output does not always parse back.
        this.ColorBlue = value.Contains("Blue");
        this.ColorGreen = value.Contains("Green");
        this.ColorRed = value.Contains("Red");
        this.ColorYellow = value.Contains("Yellow");
        this.ColorPurple = value.Contains("Purple");
        this.ColorBrown = value.Contains("Brown");
        this.ManaColorList = null;
    }

    /// <summary>
    /// Names are appended in the fixed order Blue, Green, Red, Yellow, Purple, Brown, with no
    /// separator; Brown is written "Orange" unless convertOrangeToBrown is true.
    /// </summary>
    public String GetColorsString(Boolean convertOrangeToBrown = false)
    {
        String retVal = string.Empty;
        int count = 0;

        if (this.ColorBlue)
        {
            retVal += "Blue";
            count++;
        }
        if (this.ColorGreen)
        {
            retVal += "Green";
            count++;
        }
        if (this.ColorRed)
        {
            retVal += "Red";
            count++;
        }
        if (this.ColorYellow)
        {
            retVal += "Yellow";
            count++;
        }
        if (this.ColorPurple)
        {
            retVal += "Purple";
            count++;
        }
        if (this.ColorBrown)
        {
            if (convertOrangeToBrown)
            {
                retVal += "Brown";
            }
            else
            {
                retVal += "Orange";
            }
            count++;
        }

        // More than three colours collapse to "All": Blue, Green, Red and Yellow give "All", while
        // Blue, Green and Red give "BlueGreenRed"; no colours give an empty string.
        if (count > 3)
        {
            return "All";
        }

        return retVal;
    }

    public Boolean HasColor(GemColor color)
    {
        // None counts as present in every set, even an empty one.
        if (color == GemColor.None)
        {
            return true;
        }
        switch (color)
        {
            case GemColor.Blue:
                return this.ColorBlue;
            case GemColor.Green:
                return this.ColorGreen;
            case GemColor.Red:
                return this.ColorRed;
            case GemColor.Yellow:
                return this.ColorYellow;
            case GemColor.Purple:
                return this.ColorPurple;
            case GemColor.Brown:
                return this.ColorBrown;
            // Any other GemColor value is reported absent.
            default:
                return false;
        }

    }

    public List<GemColor> GetGemColorList()
    {
        // Built only on the first call; later calls return the same list instance, so a caller
        // that modifies it changes the cache.
        if (this.ManaColorList == null)
        {
            this.ManaColorList = new List<GemColor>();

            if (this.ColorBlue)
            {
                this.ManaColorList.Add(GemColor.Blue);
            }
            if (this.ColorGreen)
            {
                this.ManaColorList.Add(GemColor.Green);
            }
            if (this.ColorRed)
            {
                this.ManaColorList.Add(GemColor.Red);
            }
            if (this.ColorYellow)
            {
                this.ManaColorList.Add(GemColor.Yellow);
            }
            if (this.ColorPurple)
            {
                this.ManaColorList.Add(GemColor.Purple);
            }
            if (this.ColorBrown)
            {
                this.ManaColorList.Add(GemColor.Brown);
            }
        }

        return this.ManaColorList;
    }

    /// <summary>
    /// True when every colour set here is also set in other, which may have more: Blue against
    /// Blue+Red is true, the reverse is false, and a set with no colours matches anything.
    /// </summary>
    public Boolean Matches(ManaColors other)
    {
        if (this.ColorBlue && this.ColorBlue != other.ColorBlue)
        {
            return false;
        }
        if (this.ColorGreen && this.ColorGreen != other.ColorGreen)
        {
            return false;
        }
        if (this.ColorRed && this.ColorRed != other.ColorRed)
        {
            return false;
        }
        if (this.ColorYellow && this.ColorYellow != other.ColorYellow)
        {
            return false;
        }
        if (this.ColorPurple && this.ColorPurple != other.ColorPurple)
        {
            return false;
        }
        if (this.ColorBrown && this.ColorBrown != other.ColorBrown)
        {
            return false;
        }

        return true;
    }
}
