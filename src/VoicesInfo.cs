using System.IO;
using UnityEngine;

public static class VoicesInfo
{
    /// <summary>
    /// The voices data as the server sent it.
    /// </summary>
    public static string Voices;

    public static void LoadData()
    {
        Debug.Log("VoicesInfo.LoadData()");
        // Read from persistent data, like the other game data; a missing file throws.
        string path = Path.Combine(Application.persistentDataPath, "voices.json");

        Voices = File.ReadAllText(path);
    }
}
