/*
 * Supplies each character's icon sprite and picks a character from quiz categories: a male
 * character from a pair of categories, or a female character from a single one. Icons serves as a
 * lazy cache, so each icon is loaded from Resources once and then reused.
 */
using System.Collections.Generic;
using UnityEngine;

public static class GeniusesInfo
{
    private static readonly Dictionary<Character, Sprite> Icons = new Dictionary<Character, Sprite>(15);

    public static Sprite GetGeniusIcon(Character character)
    {
        // The key is stored even if the load finds no sprite, so a missing icon stays null on
        // later calls and is never reloaded.
        if (!Icons.ContainsKey(character))
            Icons[character] = Resources.Load<Sprite>("Character Icons/Icon" + character.StringValue());
        return Icons[character];
    }

    public static Character GetMaleByCategories(Category first, Category second)
    {
        // The two categories are OR-ed together, so their order does not matter: (Art, History)
        // gives Churchill just like (History, Art). Any combination with no case below gives
        // Undefined.
        switch (first | second)
        {
            case Category.History | Category.Geography: return Character.Darwin;
            case Category.History | Category.Art: return Character.Churchill;
            case Category.History | Category.Sport: return Character.Coubertin;
            case Category.History | Category.Science: return Character.Franklin;
            case Category.Geography | Category.Art: return Character.Verne;
            case Category.Geography | Category.Sport: return Character.Grylls;
            case Category.Geography | Category.Science: return Character.Galilei;
            case Category.Art | Category.Sport: return Character.Lee;
            case Category.Art | Category.Science: return Character.Einstein;
            case Category.Sport | Category.Science: return Character.Bohr;
            default: return Character.Undefined;
        }
    }

    public static Character GetFemaleByCategory(Category category)
    {
        switch (category)
        {
            case Category.History: return Character.Victoria;
            case Category.Geography: return Character.Earhart;
            case Category.Art: return Character.Hepburn;
            case Category.Sport: return Character.Serena;
            case Category.Science: return Character.Curie;
            default: return Character.Undefined;
        }
    }
}
