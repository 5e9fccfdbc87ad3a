/*
 * Maps resource names to their file extensions: .json for the data files and .txt for the three
 * bad-word lists, whose names match BWFHelper's file names without the extension.
 */
using System.Collections.Generic;

public static class FileExtensionResolver
{
    public static Dictionary<string, string> FileExtention = new Dictionary<string, string>()
    {
        {"items", ".json"},
        {"achievements", ".json"},
        {"additionalnumbers", ".json"},
        {"voices", ".json"},
        {"enBadWords", ".txt"},
        {"ruBadWords", ".txt"},
        {"uaBadWords", ".txt"}
    };
}
