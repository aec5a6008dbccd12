using Newtonsoft.Json;

/// <summary>
/// A set of chat emojis, read from the world data. The localized name and the release and purchase
/// flags are filled in by the emoji manager.
/// </summary>
public class EmojiPack
{
    /// <summary>
    /// One emoji: its sprite in the emoji atlas and the other texts that also produce it.
    /// </summary>
    public class Emoji
    {
        public string SpriteName;
        public string[] Aliases;
    }

    public int Id;
    public string Name;
    public Emoji[] Emojis;

    [JsonIgnore]
    public string LocalizedName;

    [JsonIgnore]
    public bool IsReleased;

    [JsonIgnore]
    public bool IsPurchasable;
}
