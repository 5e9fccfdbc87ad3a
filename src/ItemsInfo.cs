/*
 * Keeps the item catalogue: LoadData reads items.json from the persistent data path into a static
 * dictionary keyed by item Name, and must run before any query here. ItemData holds each item's
 * fields, builds the asset names for its sprites, and builds localized texts for its name and
 * description. The static queries filter the catalogue by skill, body part, level or character.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Localization;
using UnityEngine;

/// <summary>
/// Fields are public so JsonUtility can fill them from items.json.
/// </summary>
[Serializable]
public class ItemData 
{
    public string Name;
    public BodyPart BodyPart;
    public int Level;
    public int Skill;
    public int Value;
    public int Price;
    public Character Character;
    public bool Default;
    public bool HasMirror;

    public Sprite GetIconSprite()
    {
        var path = $"Item Icons/itemIcon-{Name}";
        return Resources.Load<Sprite>(path);
    }

    public Sprite GetSprite(Character character, bool isMirror = false)
    {
        // For a character whose enum value is 3, with Skill 2, BodyPart value 4 and Level 1, this
        // gives bundle "char3" and asset "skill2-item4level1". Default items use skill slot 8
        // instead.
        var bundle = $"char{(int) character}";
        var item = $"skill{Skill}-item{(int) BodyPart}level{Level}";
        if (Default)
        {
            Debug.Log("default: " + item);
            item = $"skill8-item{(int) BodyPart}level{Level}";
        }
        
        if (isMirror)
        {
            // Exactly this combination (skill 5, right hand, level 5) takes the "-copy" suffix,
            // while every other mirrored sprite takes "-mirror".
            if (Skill == 5 && BodyPart == BodyPart.RightHand && Level == 5)
            {
                item += "-copy";
            }
            else
            {
                item += "-mirror";
            }
        }
        return Singleton<AssetsLoader>.Instance.LoadAsset(bundle, item);
    }

    public string GetLocalizedName()
    {
        // The localization key is the Name up to its last hyphen, so "sword-3" gives the key
        // "sword". A Name with no hyphen gives -1 here, and Substring then throws.
        var index = Name.LastIndexOf('-');
        return LocalizationManager.Instance.GetLocalizedValue(Name.Substring(0, index));
    }

    public string GetLocalizedDescription()
    {
        var localizationManager = LocalizationManager.Instance;
        // The localized text is a format string whose placeholder is filled with Value.
        return string.Format(localizationManager.GetLocalizedValue(GetSkillIncreaseKey(Skill, BodyPart)), Value);
    }

    private static string GetSkillIncreaseKey(int skill, BodyPart bodyPart)
    {
        // Skills 0 to 7 each map to a key pair. Legs use the "increase…" form and every other body
        // part uses "increases…". Any other skill gives an empty key.
        switch (skill)
        {
            case 0:
                return bodyPart == BodyPart.Legs ? "increaseHealthBy" : "increasesHealthBy";
            case 1:
                return bodyPart == BodyPart.Legs ? "increaseStrengthBy" : "increasesStrengthBy";
            case 2:
                return bodyPart == BodyPart.Legs ? "increaseEnlightenmentBy" : "increasesEnlightenmentBy";
            case 3:
                return bodyPart == BodyPart.Legs ? "increaseCharismaBy" : "increasesCharismaBy";
            case 4:
                return bodyPart == BodyPart.Legs ? "increaseFuryBy" : "increasesFuryBy";
            case 5:
                return bodyPart == BodyPart.Legs ? "increaseRationalismBy" : "increasesRationalismBy";
            case 6:
                return bodyPart == BodyPart.Legs ? "increaseGuileBy" : "increasesGuileBy";
            case 7:
                return bodyPart == BodyPart.Legs ? "increaseNarcissismBy" : "increasesNarcissismBy";
            default:
                return string.Empty;
        }
    }
}

[Serializable]
public class SerializedItemsData
{
    public ItemData[] Items;
}

public static class ItemsInfo
{
    public static Dictionary<string, ItemData> Items;
    public static float[] itemsExp = new float[8];

    public static void LoadData()
    {
        Items = new Dictionary<string, ItemData>();
        var dataAsJson = System.IO.File.ReadAllText(System.IO.Path.Combine(Application.persistentDataPath, "items.json"));
        var serializedData = JsonUtility.FromJson<SerializedItemsData>(dataAsJson);
        foreach (var item in serializedData.Items)
        {
            // Add throws if two entries share the same Name.
            Items.Add(item.Name, item);
        }
    }

    public static ItemData GetItemInfo(string itemName)
    {
        return Items[itemName];
    }

    public static List<ItemData> GetNotDefaultCategoryItems(int category)
    {
        // The result follows dictionary enumeration order and is not sorted.
        var items = Items
            .Where(items => items.Value.Skill == category)
            .Where(items => !items.Value.Default)
            .Select(items => items.Value);
        return items
            .ToList();
    }

    public static bool IsLast(ItemData item)
    {
        var category = item.Skill;
        var bodyPart = item.BodyPart;
        
        var sorted = Items
            .Where(items => items.Value.Skill == category)
            .Where(items => items.Value.BodyPart == bodyPart)
            .OrderByDescending(items => items.Value.Level)
            .Select(items => items.Value.Level);

        // Sorting descending puts the highest level for this skill and body part first. With
        // levels 1, 2 and 3, only a level 3 item returns true. Because a loaded item is itself in
        // Items, the array is not empty.
        return item.Level == sorted.ToArray()[0];
    }

    public static string[] GetDefaultItems(Character character)
    {
        // Selects items only by their Character field; the Default flag is not read.
        var items = Items
            .Where(items => items.Value.Character == character)
            .Select(items => items.Value.Name);
        return items
            .ToArray();
    }

    public static bool IsDefault(string itemName)
    {
        // An unknown name throws KeyNotFoundException.
        if (Items[itemName].Default)
        {
            return true;
        }

        return false;
    }
}
