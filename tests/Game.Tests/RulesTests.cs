using System;
using System.Collections.Generic;
using Xunit;

public class RulesTests
{
    [Fact]
    public void EachCharacterComesBackFromItsCategories()
    {
        for (var character = Character.Darwin; character <= Character.Curie; character++)
        {
            var categories = CategoriesInfo.GetCategoriesByCharacter(character);
            if (categories.Length == 2)
            {
                Assert.Equal(character, GeniusesInfo.GetMaleByCategories(categories[0], categories[1]));
                Assert.Equal(character, GeniusesInfo.GetMaleByCategories(categories[1], categories[0]));
            }
            else
                Assert.Equal(character, GeniusesInfo.GetFemaleByCategory(Assert.Single(categories)));
        }
        Assert.Empty(CategoriesInfo.GetCategoriesByCharacter(Character.Vinci));
    }

    [Fact]
    public void SameCategoryTwiceHasNoCharacter()
    {
        Assert.Equal(Character.Undefined, GeniusesInfo.GetMaleByCategories(Category.Art, Category.Art));
        Assert.Equal(Character.Undefined, GeniusesInfo.GetFemaleByCategory(Category.Art | Category.Sport));
    }

    [Fact]
    public void CategoryKeysGiveTheCategoryIndex()
    {
        for (var i = 0; i < 5; i++)
            Assert.Equal(i, CategoriesInfo.GetCategoryIndexByKey(((Category)(1 << i)).StringValue()));
        Assert.Throws<KeyNotFoundException>(() => CategoriesInfo.GetCategoryIndexByKey("History"));
    }
}
