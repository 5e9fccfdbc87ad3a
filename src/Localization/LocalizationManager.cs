/*
 * Keeps one persistent localization manager that loads key/value text for a chosen language and
 * answers lookups by key. SetLanguage saves the choice in PlayerPrefs and starts a coroutine that
 * reads a common text file and a countries file from streaming assets, merges both into one
 * dictionary, then raises TextLoaded so listeners can refresh. On WebGL and Android the files are
 * fetched with WWW; elsewhere they are read from disk after one frame. GetLocalizedValue reads a
 * dictionary that only exists once a load has started, so a language must be set before any
 * lookup.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using System.Collections;

[System.Serializable]
public class LocalizationData
{
    /// <summary>
    /// JsonUtility needs the file's root object to hold an array named items.
    /// </summary>
    public LocalizationItem[] items;
}

[System.Serializable]
public class LocalizationItem
{
    public string key;
    public string value;
}

namespace Localization
{
    public class LocalizationManager : MonoBehaviour
    {

        /// <summary>
        /// Shared instance that LocalizedText reaches; assigned in Awake.
        /// </summary>
        public static LocalizationManager Instance;

        /// <summary>
        /// Replaced with a new dictionary on each load; a later file or item with the same key
        /// overwrites the earlier value.
        /// </summary>
        private Dictionary<string, string> _localizedText;
        public delegate void TextLoader();
        /// <summary>
        /// Raised once after both files for a language have been processed, even if one of them
        /// failed to load.
        /// </summary>
        public event TextLoader TextLoaded;

        /// <summary>
        /// Returned for unknown keys, so missing text shows up on screen rather than as an
        /// exception.
        /// </summary>
        private readonly string missingTextString = "Localized text not found";

        public Language CurrentLang { get; private set; }

        void Awake()
        {
            // The first manager to wake becomes the instance; any later one destroys its own game
            // object, leaving a single manager.
            if (Instance == null)
            {
                Instance = this;
            }
            else if (Instance != this)
            {
                Destroy(gameObject);
            }

            // Keeps the manager, with its loaded text and event subscribers, alive across scene
            // loads.
            DontDestroyOnLoad(gameObject);
        }

        /// <summary>
        /// Загружает файлы локализации
        /// </summary>
        /// <param name="language">Язык</param>
        IEnumerator LoadLocalizationFiles(Language language)
        {
            // A new dictionary is assigned before the first yield, so lookups made while loading
            // return the missing-text string until their entries arrive.
            _localizedText = new Dictionary<string, string>();
            // Both names are built from a prefix, the language string and .json; the countries
            // file loads second and wins on shared keys.
            var commonFile = "localizedText_" + language.ToLangString() + ".json";
            var countriesFile = "countries_" + language.ToLangString() + ".json";
            var files = new string[] { commonFile, countriesFile };
            foreach (string fileName in files)
            {
                string filePath = Path.Combine(Application.streamingAssetsPath, fileName);


                //WebGL and Android Builds - Need to use WWW to read file
                if (Application.platform == RuntimePlatform.WebGLPlayer)
                {
                    WWW reader = new WWW(filePath);
                    // Yielding the WWW suspends the coroutine until the request completes.
                    yield return reader;

                    // A file that fails to load is skipped and logged, as a missing file is below.
                    if (!string.IsNullOrEmpty(reader.error))
                    {
                        Debug.LogError("Cannot find file!");
                        reader.Dispose();
                        continue;
                    }
                    string dataAsJson = reader.text;
                    reader.Dispose();
                    LocalizationData loadedData = JsonUtility.FromJson<LocalizationData>(dataAsJson);
                    for (int i = 0; i < loadedData.items.Length; i++)
                    {
                        // Removing first lets a later entry replace an earlier one; Add alone
                        // would throw on a duplicate key.
                        if (_localizedText.ContainsKey(loadedData.items[i].key))
                            _localizedText.Remove(loadedData.items[i].key);

                        _localizedText.Add(loadedData.items[i].key, loadedData.items[i].value);
                    }
                }
                else if (Application.platform == RuntimePlatform.Android)
                {
                    WWW reader = new WWW(filePath);
                    yield return reader;

                    // A file that fails to load is skipped and logged, as a missing file is below.
                    if (!string.IsNullOrEmpty(reader.error))
                    {
                        Debug.LogError("Cannot find file!");
                        reader.Dispose();
                        continue;
                    }
                    string dataAsJson = reader.text;
                    reader.Dispose();
                    LocalizationData loadedData = JsonUtility.FromJson<LocalizationData>(dataAsJson);
                    for (int i = 0; i < loadedData.items.Length; i++)
                    {
                        if (_localizedText.ContainsKey(loadedData.items[i].key))
                            _localizedText.Remove(loadedData.items[i].key);

                        _localizedText.Add(loadedData.items[i].key, loadedData.items[i].value);
                    }
                }
                else
                {
                    // Yields one frame before reading, so even a disk load finishes after
                    // SetLanguage returns.
                    yield return null;
                    if (File.Exists(filePath))
                    {
                        string dataAsJson = File.ReadAllText(filePath);
                        LocalizationData loadedData = JsonUtility.FromJson<LocalizationData>(dataAsJson);
                        for (int i = 0; i < loadedData.items.Length; i++)
                        {
                            if (_localizedText.ContainsKey(loadedData.items[i].key))
                                _localizedText.Remove(loadedData.items[i].key);

                            _localizedText.Add(loadedData.items[i].key, loadedData.items[i].value);
                        }
                    }
                    else
                    {
                        Debug.LogError("Cannot find file!");
                    }
                }
            }
            TextLoaded?.Invoke();
        }

        public void SetLanguage(Language language)
        {
            CurrentLang = language;
            // Stores the enum's integer value under "lang", so reordering Language members changes
            // what a saved choice means.
            PlayerPrefs.SetInt("lang", (int)language);
            StartCoroutine(LoadLocalizationFiles(language));
        }

        public void SetLanguage(string language)
        {
            // An unrecognized code matches no case and leaves the language and loaded text
            // unchanged.
            switch (language)
            {
                case "en":
                    SetLanguage(Language.English);
                    break;
                case "ru":
                    SetLanguage(Language.Russian);
                    break;
                case "ua":
                    SetLanguage(Language.Ukrainian);
                    break;
            }
        }

        public void SetDefaultLanguage()
        {
            // Any system language other than English, Russian or Ukrainian falls back to English.
            switch (Application.systemLanguage)
            {
                case SystemLanguage.English:
                    SetLanguage(Language.English);
                    break;
                case SystemLanguage.Russian:
                    SetLanguage(Language.Russian);
                    break;
                case SystemLanguage.Ukrainian:
                    SetLanguage(Language.Ukrainian);
                    break;
                default:
                    SetLanguage(Language.English);
                    break;
            }
        }

        public string GetLocalizedValue(string key)
        {
            // Starts as the missing-text string and is replaced only when the key exists; a null
            // key throws from ContainsKey.
            string result = missingTextString;
            if (_localizedText.ContainsKey(key))
            {
                result = _localizedText[key];
            }
            return result;
        }
    }
}
