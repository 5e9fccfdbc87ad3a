using JSTP.Types;
using UnityEngine;

/// <summary>
/// The profile fields every player has, as sent by the server for the local player and for both
/// sides of a fight.
/// </summary>
public class CommonPlayerContext
{
    public string PlayerId;
    public string PlayerName;
    /// <summary>
    /// The Character value; -1 until a context is parsed.
    /// </summary>
    public int GeniusIndex = -1;
    public string CountryCode;
    public int CupsNumber;
    public string[] Categories;

    public int Level;
    public int CurrentExp;
    public int ExpForNextLevel;

    public int MaxHealth;
    public int PlayerHealthForFight;

    /// <summary>
    /// The order is strong, neutral, weak.
    /// </summary>
    public int[] Attacks = new int[3];
    public int[] SumSkills = new int[8];
    public int[] PlayerSkillsExplored = new int[8];
    public int ExploredSkillsSum;

    /// <summary>
    /// Item names; an empty string is an empty slot.
    /// </summary>
    public string[] Equipped = new string[0];
    public string[] Inventory = new string[0];

    public int Wins;
    public int Losses;
    public int WinStreak;
    public int CurrentStreak;
    public int[] StrongCharacterHistogram = new int[15];
    public int[] WeakCharacterHistogram = new int[15];
    public int[] StrongCategoryHistogram = new int[5];
    public int[] WeakCategoryHistogram = new int[5];

    public delegate void LevelUpHandler(int level);

    public event LevelUpHandler LevelUp;

    public int StrongAttack
    {
        get { return Attacks[0]; }
    }

    public int NeutralAttack
    {
        get { return Attacks[1]; }
    }

    public int WeakAttack
    {
        get { return Attacks[2]; }
    }

    #region Parsers

    public void ParseCommonContext(JSObject context)
    {
        PlayerId = (JSString) context["playerId"];
        PlayerName = (JSString) context["name"];
        GeniusIndex = (JSNumber) context["character"];
        CountryCode = (JSString) context["countryCode"];
        CupsNumber = (JSNumber) context["cups"];
        Categories = ((JSArray) context["categories"]).ToStringArray();

        ParseLevelInfo((JSObject) context["levelInfo"]);
        ParseHealth((JSNumber) context["maxHealth"]);
        // Only fight contexts carry the current health; otherwise a fight starts at full health.
        PlayerHealthForFight = context["health"] != null ? (int) (JSNumber) context["health"] : MaxHealth;
        ParseAttacks(context);
        ParseSumSkills((JSArray) context["sumSkills"]);
        ParseExploredSkills((JSArray) context["exploredSkills"]);
        ParseEquipment((JSObject) context["equipment"]);
        ParseStatistics((JSObject) context["statistics"]);
    }

    /// <summary>
    /// A higher level than the one already known is a level-up: the previous exp and its maximum
    /// are kept in PlayerPrefs "prevExp" and "prevMaxExp" for the book animation, then LevelUp
    /// fires. The first parse (Level 0) is never a level-up.
    /// </summary>
    public void ParseLevelInfo(JSObject levelInfo)
    {
        int level = (JSNumber) levelInfo["lvl"];
        bool levelUp = Level > 0 && level > Level;
        if (levelUp)
        {
            PlayerPrefs.SetInt("prevExp", CurrentExp);
            PlayerPrefs.SetInt("prevMaxExp", ExpForNextLevel);
        }

        Level = level;
        CurrentExp = (JSNumber) levelInfo["exp"];
        ExpForNextLevel = (JSNumber) levelInfo["maxExp"];

        if (levelUp)
        {
            OnLevelUp();
        }
    }

    public void ParseEquipment(JSObject equipment)
    {
        Equipped = ((JSArray) equipment["equipped"]).ToStringArray();
        Inventory = ((JSArray) equipment["inventory"]).ToStringArray();
    }

    public void ParseHealth(JSNumber maxHealth)
    {
        MaxHealth = maxHealth;
    }

    /// <summary>
    /// Takes the whole object that holds the "attacks" array, not the array itself.
    /// </summary>
    public void ParseAttacks(JSObject obj)
    {
        Attacks = ((JSArray) obj["attacks"]).ToIntegerArray();
    }

    public void ParseSumSkills(JSArray sumSkills)
    {
        SumSkills = sumSkills.ToIntegerArray();
    }

    /// <summary>
    /// One entry per skill, 1 when explored; the sum counts the explored skills.
    /// </summary>
    public void ParseExploredSkills(JSArray exploredSkills)
    {
        PlayerSkillsExplored = exploredSkills.ToIntegerArray();
        ExploredSkillsSum = 0;
        for (var i = 0; i < PlayerSkillsExplored.Length; i++)
        {
            ExploredSkillsSum += PlayerSkillsExplored[i];
        }
    }

    private void ParseStatistics(JSObject statistics)
    {
        Wins = (JSNumber) statistics["wins"];
        Losses = (JSNumber) statistics["losses"];
        WinStreak = (JSNumber) statistics["winStreak"];
        CurrentStreak = (JSNumber) statistics["currentStreak"];
        StrongCharacterHistogram = ((JSArray) statistics["strongCharacterHistogram"]).ToIntegerArray();
        WeakCharacterHistogram = ((JSArray) statistics["weakCharacterHistogram"]).ToIntegerArray();
        StrongCategoryHistogram = ((JSArray) statistics["strongCategoryHistogram"]).ToIntegerArray();
        WeakCategoryHistogram = ((JSArray) statistics["weakCategoryHistogram"]).ToIntegerArray();
    }

    #endregion

    protected virtual void OnLevelUp()
    {
        if (LevelUp != null)
        {
            LevelUp(Level);
        }
    }
}
