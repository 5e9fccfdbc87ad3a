/*
 * Converts a Category to the lower-case key string also used as the keys of CategoriesInfo's index
 * table. Any value outside the five named ones throws ArgumentOutOfRangeException.
 */
using System;
using UnityEngine;

public static class CategoryExtensions
{
    public static string StringValue(this Category category)
    {
        switch (category)
        {
            case Category.History:
                return "history";

            case Category.Geography:
                return "geography";

            case Category.Art:
                return "art";

            case Category.Sport:
                return "sport";

            case Category.Science:
                return "science";

            default:
                throw new ArgumentOutOfRangeException(nameof(category), category, null);
        }
    }
}
