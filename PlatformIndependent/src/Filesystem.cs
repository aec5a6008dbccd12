/*
 * Wraps System.IO file and directory calls in static helpers. The byte and text read/write helpers
 * split a path into its parent directory and file name with FileInfo, then go through Save and
 * LoadSave, which join them again with "/". Save creates a missing directory before writing, and
 * LoadSave returns null instead of reading when the file does not exist.
 */
using System.IO;

class FileSystem
{
   
    public static Stream Open(string path, FileMode fileMode, FileAccess access, FileShare share)
    {
        return File.Open(path, fileMode, access, share);
    }

    public static bool Exists(string path)
    {
        return File.Exists(path);
    }

    public static FileStream Create(string path)
    {
        // The second argument is the buffer size in bytes, so writes are buffered in 1024-byte
        // chunks.
        return File.Create(path, 1024);
    }

	public static void CreateDirectory(string path)
	{
		if (!Directory.Exists (path)) 
		{
            Directory.CreateDirectory(path);
        }
	}

    internal static FileStream OpenRead(string filepath)
    {
        return File.OpenRead(filepath);
    }

    internal static FileStream OpenWrite(string filepath)
    {
        return File.OpenWrite(filepath);
    }

    internal static void WriteAllBytes(string filepath, byte[] bytes)
    {
        FileInfo fileInfo = new FileInfo(filepath);
        // FileInfo.Directory gives the parent folder, so "a/b/c.bin" is saved as directory "…/a/b"
        // plus name "c.bin".
        Save(fileInfo.Directory.FullName, fileInfo.Name, bytes);
    }

    internal static byte[] ReadAllBytes(string filepath)
    {
        FileInfo fileInfo = new FileInfo(filepath);
        return LoadSave(fileInfo.Directory.FullName, fileInfo.Name);
    }

    internal static void WriteAllText(string filepath, string contents)
    {
        FileInfo fileInfo = new FileInfo(filepath);
        Save(fileInfo.Directory.FullName, fileInfo.Name, System.Text.Encoding.UTF8.GetBytes(contents));
    }

    internal static string ReadAllText(string filepath)
    {
        FileInfo fileInfo = new FileInfo(filepath);
        byte[] bytes = LoadSave(fileInfo.Directory.FullName, fileInfo.Name);
        return System.Text.Encoding.UTF8.GetString(bytes, 0, bytes.Length);
    }

    internal static void Delete(string filepath)
    {
        File.Delete(filepath);
    }


    internal static void Save(string directory, string fileName, byte[] bytes)
    {
        if (!Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }

        // File.WriteAllBytes replaces any existing file of that name rather than appending.
        File.WriteAllBytes(directory + "/" + fileName, bytes);
    }

    internal static byte[] LoadSave(string directory, string fileName)
    {
        string path = directory + "/" + fileName;
        byte[] bytes = null;
        if (Exists(path))
        {
            FileStream f = OpenRead(path);
            // The array is sized from the stream length taken when the file is opened.
            bytes = new byte[f.Length];
            f.Read(bytes, 0, bytes.Length);
            f.Close();
        }
        return bytes;
    }
    

}
