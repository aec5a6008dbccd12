// Stand-in for the NativeShare plugin (there is no share sheet here: a share's title, subject, text and files go nowhere), written for this game's calls.
public class NativeShare
{
    public void SetTitle(string title)
    {
    }

    public void SetSubject(string subject)
    {
    }

    public void SetText(string text)
    {
    }

    /// <summary>
    /// A null mime type leaves the type to be guessed from the file.
    /// </summary>
    public void AddFile(string filePath, string mime)
    {
    }

    /// <summary>
    /// There is no share sheet here: nothing leaves the device.
    /// </summary>
    public void Share()
    {
    }
}
