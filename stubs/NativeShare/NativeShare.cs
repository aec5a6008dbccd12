// Stand-in for the NativeShare plugin (gathers a share's title, subject, text and files; there is no share sheet here), written for this game's calls.
using System.Collections.Generic;

public class NativeShare
{
    private string title = string.Empty;
    private string subject = string.Empty;
    private string text = string.Empty;
    private readonly List<string> files = new List<string>();
    private readonly List<string> mimes = new List<string>();

    public void SetTitle(string title)
    {
        this.title = title ?? string.Empty;
    }

    public void SetSubject(string subject)
    {
        this.subject = subject ?? string.Empty;
    }

    public void SetText(string text)
    {
        this.text = text ?? string.Empty;
    }

    /// <summary>
    /// A null mime type leaves the type to be guessed from the file.
    /// </summary>
    public void AddFile(string filePath, string mime)
    {
        if (!string.IsNullOrEmpty(filePath))
        {
            files.Add(filePath);
            mimes.Add(mime);
        }
    }

    /// <summary>
    /// There is no share sheet here: nothing leaves the device.
    /// </summary>
    public void Share()
    {
    }
}
