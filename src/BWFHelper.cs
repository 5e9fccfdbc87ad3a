/*
 * Points each bad-word source known to the BWF manager at a per-language text file in the app's
 * persistent data folder. It then reloads the providers and the manager so the filter reads from
 * those files. Load finds its BadWordManager through the GameObject tagged "BWF", so an object
 * with that tag, holding the component in its children, must exist when Load runs.
 */
using System.Collections.Generic;
using System.IO;
using Crosstales.BWF;
using Crosstales.BWF.Manager;
using Crosstales.BWF.Model;
using Crosstales.BWF.Provider;
using Crosstales.Common.Util;
using UnityEngine;

public static class BWFHelper
{
    public static string PrefsKey = "badLanguage";
    public static ManagerMask Mask = ManagerMask.BadWord;
    
    public static string[] Sources = new[] { "english", "russian", "ukrainian" };
    public static Dictionary<BadWordsCountries, string> SourcesFileNames =
        new Dictionary<BadWordsCountries, string>()
        {
            { BadWordsCountries.En, "enBadWords.txt" },
            { BadWordsCountries.Ru, "ruBadWords.txt" },
            { BadWordsCountries.Ua, "uaBadWords.txt" },
        };

    public static void Load()
    {
        BadWordManager manager = GameObject.FindGameObjectWithTag("BWF").GetComponentInChildren<BadWordManager>();
        var sources = BWFManager.Sources(Mask);

        foreach (var source in sources)
        {
            var file = string.Empty;
            // Sources whose Name is not one of the three listed keep an empty file path, so their
            // URL is left unchanged.
            switch (source.Name)
            {
                case "ukrainian":
                    file = Path.Combine(Application.persistentDataPath, SourcesFileNames[BadWordsCountries.Ua]);
                    break;

                case "english":
                    file = Path.Combine(Application.persistentDataPath, SourcesFileNames[BadWordsCountries.En]);
                    break;

                case "russian":
                    file = Path.Combine(Application.persistentDataPath, SourcesFileNames[BadWordsCountries.Ru]);
                    break;
            }

            if (file != string.Empty)
            {
                // The local path is turned into a URL form the source can load from.
                source.URL = BaseHelper.ValidURLFromFilePath(file);
            }
        }

        // Every provider is reloaded after all URLs are set, and the manager load runs last.
        foreach (BadWordProvider badWordProvider in manager.BadWordProviderLTR)
        {
            badWordProvider.Load();
        }

        BWFManager.Load(Mask);
    }
}
