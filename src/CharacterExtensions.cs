/*
 * Converts each Character enum member to its name as a string, with one switch case per member. A
 * value that matches no case, such as an out-of-range integer cast to Character, reaches the
 * default branch and throws ArgumentOutOfRangeException naming the character parameter. Any new
 * enum member therefore needs its own case here.
 */
using System;

public static class CharacterExtensions
{
    public static string StringValue(this Character character)
    {
        switch (character)
        {
            case Character.Darwin:
                return "Darwin";
            case Character.Churchill:
                return "Churchill";
            case Character.Coubertin:
                return "Coubertin";
            case Character.Franklin:
                return "Franklin";
            case Character.Verne:
                return "Verne";
            case Character.Grylls:
                return "Grylls";
            case Character.Galilei:
                return "Galilei";
            case Character.Lee:
                return "Lee";
            case Character.Einstein:
                return "Einstein";
            case Character.Bohr:
                return "Bohr";
            case Character.Victoria:
                return "Victoria";
            case Character.Earhart:
                return "Earhart";
            case Character.Hepburn:
                return "Hepburn";
            case Character.Serena:
                return "Serena";
            case Character.Curie:
                return "Curie";
            case Character.Vinci:
                return "Vinci";

            default:
                throw new ArgumentOutOfRangeException("character", character, null);
        }
    }
}
