using System;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;

public static class Utilities
{
    /// <summary>
    /// The platform name the server gets with the update check, such as "Android".
    /// </summary>
    public static string GetDevicePlatform()
    {
        return Application.platform.ToString();
    }

    /// <summary>
    /// The lowercase hex SHA-256 of the file's bytes, or an empty string when there is no file yet,
    /// so the server sends it.
    /// </summary>
    public static string CalculateSHA(string path)
    {
        if (!File.Exists(path))
        {
            return string.Empty;
        }
        return Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(path))).ToLowerInvariant();
    }

    /// <summary>
    /// Writes into persistentDataPath, where every LoadData reads.
    /// </summary>
    public static void SaveInFile(string fileName, string content)
    {
        File.WriteAllText(Path.Combine(Application.persistentDataPath, fileName), content);
    }
}
