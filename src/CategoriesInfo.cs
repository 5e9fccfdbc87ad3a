/*
 * Maps category names to fixed indices, and each Character to the categories it belongs to. Ten
 * characters each cover one of the ten possible pairs of the five categories. Five others cover a
 * single category each, and any other value gets an empty array.
 */
using System.Collections.Generic;
using UnityEngine;

public static class CategoriesInfo
{
    /// <summary>
    /// Built lazily on the first lookup and not changed afterwards.
    /// </summary>
    private static Dictionary<string, int> categories;

    /// <summary>
    /// Keys are the lower-case names that Category.StringValue produces, and the index follows the
    /// listing order, so "sport" gives 3. An unknown or differently cased name makes the indexer
    /// throw KeyNotFoundException, and null throws ArgumentNullException.
    /// </summary>
    public static int GetCategoryIndexByKey(string categoryName)
    {
        if (categories == null)
        {
            categories = new Dictionary<string, int>()
            {
                {"history", 0},
                {"geography", 1},
                {"art", 2},
                {"sport", 3},
                {"science", 4},
            };
        }

        return categories[categoryName];
    }
    
    /// <summary>
    /// Each call builds a new array, so a caller that modifies the result does not affect later
    /// calls.
    /// </summary>
    public static Category[] GetCategoriesByCharacter(Character character)
    {
        switch (character)
        {
            case Character.Darwin:
                return new []{Category.History, Category.Geography};

            case Character.Churchill:
                return new []{Category.History, Category.Art};

            case Character.Coubertin:
                return new []{Category.History, Category.Sport};

            case Character.Franklin:
                return new []{Category.History, Category.Science};

            case Character.Verne:
                return new []{Category.Geography, Category.Art};

            case Character.Grylls:
                return new []{Category.Geography, Category.Sport};

            case Character.Galilei:
                return new []{Category.Geography, Category.Science};

            case Character.Lee:
                return new []{Category.Art, Category.Sport};

            case Character.Einstein:
                return new []{Category.Art, Category.Science};

            case Character.Bohr:
                return new []{Category.Sport, Category.Science};
            
            case Character.Victoria:
                return new []{Category.History};

            case Character.Earhart:
                return new []{Category.Geography};

            case Character.Hepburn:
                return new []{Category.Art};

            case Character.Serena:
                return new []{Category.Sport};

            case Character.Curie:
                return new []{Category.Science};
            
            default:
                return new Category[0];
        }
    }
}
