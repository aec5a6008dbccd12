/// <summary>
/// Plain data for a conversation character: id, name, file base and speech coordinates.
/// </summary>
public class ConversationCharacter
{
    public const int CUTSCENE_CHARACTER_ID = -2;

    public string FileBase;

    public int Id;

    public string Name;

    public int SpeechX;

    public int SpeechY;
}
