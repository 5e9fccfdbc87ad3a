/*
 * Maps each achievement to a localization key and loads achievement star data from
 * achievements.json in the persistent data folder. LoadData reads the file, has JsonUtility fill
 * the serializable wrapper classes and copies the result into AchievementsInfo.Achievements, which
 * stays null until LoadData has run. Each achievement holds an array of stars, each pairing a
 * milestone with a reward.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class AchievementsLocalizationInfo
{
    /// <summary>
    /// The values are localization keys, not display text.
    /// </summary>
    public static readonly Dictionary<Achievements, string> LocalizedAchievements = new Dictionary<Achievements, string>()
    {
        {Achievements.Student, "achievementStudent" },
        {Achievements.Professional, "achievementProfessional" },
        {Achievements.Alchemist, "achievementAlchemist" },
        {Achievements.Friend, "achievementFriend" },
        {Achievements.Nerd, "achievementNerd" },
        {Achievements.Legacy, "achievementLegacy" },
        {Achievements.Shopaholic, "achievementShopaholic" },
        {Achievements.Fashionist, "achievementFashionist" },
        {Achievements.Geek, "achievementGeek" },
        {Achievements.Pretender, "achievementPretender" },
        {Achievements.Unstoppable, "achievementUnstoppable" },
        {Achievements.Alpha, "achievementAlpha" },
        {Achievements.Regicide, "achievementRegicide" },
        {Achievements.Sniper, "achievementSniper" },
        {Achievements.Untouchable, "achievementUntouchable" }
    };
}

[System.Serializable]
public class AchievementStar
{
    public int Milestone;
    public int Reward;
}

[System.Serializable]
public class Achievement
{
    public AchievementStar[] Stars;
}

[System.Serializable]
public class SerializedAchievementsData
{
    public Achievement[] Achievements;
}

public static class AchievementsInfo
{
    public static Achievement[] Achievements;

    public static void LoadData()
    {
        Debug.Log("AchievementsInfo.LoadData()");
        string path = Path.Combine(Application.persistentDataPath, "achievements.json");

        // If the file is missing, ReadAllText throws before Achievements is assigned, so the array
        // keeps its previous value.
        string contents = File.ReadAllText(path);
        SerializedAchievementsData data = JsonUtility.FromJson<SerializedAchievementsData>(contents);
        // Builds a new array of the same length and copies the references; the Achievement objects
        // are shared with data, not cloned.
        Achievements = new Achievement[data.Achievements.Length];
        for (int i = 0; i < Achievements.Length; i++)
        {
            Achievements[i] = data.Achievements[i];
        }
    }
}
