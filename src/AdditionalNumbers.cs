/*
 * Loads a flat set of integer game numbers from additionalnumbers.json in the persistent data
 * folder and also exposes the four energy prices through a dictionary keyed by energy type.
 * LoadData must run before either static is read; until then AdditionalPrices is null and
 * EnergyPrices is empty.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

[System.Serializable]
public class AdditionalNumbers
{
    public int GreenEnergy;
    public int BlueEnergy;
    public int PurpleEnergy;
    public int InfiniteEnergy;

    public int SkillsReset;
    public int CharReset;

    public int InviteFriend;
    public int PileOfGems;
    public int BagOfGems;
    public int SackOfGems;
    public int BoxOfGems;
    public int ChestOfGems;

    public int ExploreFury;
    public int ExploreRationalism;
    public int ExploreGuile;
    public int ExploreNarcissism;
}

public static class AdditionalNumbersInfo
{
    public static AdditionalNumbers AdditionalPrices;

    /// <summary>
    /// LoadData fills this by indexer assignment, which overwrites existing entries, so calling
    /// LoadData again replaces the prices instead of throwing on duplicate keys.
    /// </summary>
    public static Dictionary<EnergyType, int> EnergyPrices = new Dictionary<EnergyType, int>();

    public static void LoadData()
    {
        Debug.Log("AdditionalPricesInfo.LoadData()");
        string path = Path.Combine(Application.persistentDataPath, "additionalnumbers.json");

        string contents = File.ReadAllText(path);
        AdditionalPrices = JsonUtility.FromJson<AdditionalNumbers>(contents);

        // build Energy prices
        EnergyPrices[EnergyType.GREEN] = AdditionalPrices.GreenEnergy;
        EnergyPrices[EnergyType.BLUE] = AdditionalPrices.BlueEnergy;
        EnergyPrices[EnergyType.PURPLE] = AdditionalPrices.PurpleEnergy;
        EnergyPrices[EnergyType.INFINITE] = AdditionalPrices.InfiniteEnergy;
    }
}
