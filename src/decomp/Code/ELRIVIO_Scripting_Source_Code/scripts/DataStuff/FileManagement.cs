// The game's file access for saves, prefs and ghosts: relative names live under
// Application.persistentDataPath; the "WithEncryption" pair stores the text scrambled with a key.
using System.IO;
using System.Text;
using UnityEngine;

public static class FileManagement
{
    /// <summary>
    /// The key's UTF-8 bytes are cycled over the data by Scramble. Changing this string makes every
    /// file already written with SetStringWithEncryption read back as garbage.
    /// </summary>
    static readonly byte[] _key = Encoding.UTF8.GetBytes("SaveDataScramble");

    /// <summary>
    /// Rooted names, or any name with fullPath set, pass through unchanged. Other names are joined
    /// to persistentDataPath, so "saves/slot1.json" becomes persistentDataPath/saves/slot1.json.
    /// </summary>
    static string GetFullPath(string name, bool fullPath = false)
    {
        if (fullPath || Path.IsPathRooted(name))
        {
            return name;
        }
        return Path.Combine(Application.persistentDataPath, name);
    }

    public static bool FileExists(string name, bool checkStreamingAssets = false, bool fullPath = false)
    {
        if (File.Exists(GetFullPath(name, fullPath)))
        {
            return true;
        }
        // The streaming-assets fallback runs only when asked for and only when fullPath is false.
        // It is checked after the persistent copy, so a file saved there wins over the shipped
        // one.
        return checkStreamingAssets && !fullPath && File.Exists(Path.Combine(Application.streamingAssetsPath, name));
    }

    public static bool DirectoryExists(string name, bool fullPath = false)
    {
        return Directory.Exists(GetFullPath(name, fullPath));
    }

    public static void CreateDirectory(string name, bool fullPath = false)
    {
        Directory.CreateDirectory(GetFullPath(name, fullPath));
    }

    public static void DeleteDirectory(string name, bool fullPath = false)
    {
        string path = GetFullPath(name, fullPath);
        if (Directory.Exists(path))
        {
            // The delete is recursive, so the folder goes with everything inside it.
            Directory.Delete(path, true);
        }
    }

    /// <summary>
    /// There is no fullPath flag here, but rooted names still pass through GetFullPath unchanged.
    /// </summary>
    public static void DeleteFile(string name)
    {
        string path = GetFullPath(name);
        if (File.Exists(path))
        {
            File.Delete(path);
        }
    }

    public static string GetString(string name)
    {
        string path = GetFullPath(name);
        // A missing file reads as an empty string, so callers cannot tell a missing file from an
        // empty one.
        return File.Exists(path) ? File.ReadAllText(path, Encoding.UTF8) : "";
    }

    public static void SetString(string name, string content)
    {
        File.WriteAllBytes(PrepareWrite(name), Encoding.UTF8.GetBytes(content));
    }

    public static string GetStringWithEncryption(string name)
    {
        string path = GetFullPath(name);
        // The same Scramble call undoes the write-side XOR before the bytes are decoded as UTF-8.
        return File.Exists(path) ? Encoding.UTF8.GetString(Scramble(File.ReadAllBytes(path))) : "";
    }

    public static void SetStringWithEncryption(string name, string content)
    {
        File.WriteAllBytes(PrepareWrite(name), Scramble(Encoding.UTF8.GetBytes(content)));
    }

    /// <summary>
    /// This creates the parent folders first, so writing "a/b/c.txt" works on a fresh install. A
    /// name with no folder part skips that step.
    /// </summary>
    static string PrepareWrite(string name)
    {
        string path = GetFullPath(name);
        string folder = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(folder))
        {
            Directory.CreateDirectory(folder);
        }
        return path;
    }

    static byte[] Scramble(byte[] data)
    {
        byte[] result = new byte[data.Length];
        for (int i = 0; i < data.Length; i++)
        {
            // Each byte is XORed with key byte i mod 16, since the key string has 16 characters. A
            // 20-byte input therefore uses key bytes 0 to 15, then 0 to 3 again. Because (x ^ k) ^
            // k == x, one function both scrambles and unscrambles. Empty input gives an empty
            // array.
            result[i] = (byte)(data[i] ^ _key[i % _key.Length]);
        }
        return result;
    }
}
