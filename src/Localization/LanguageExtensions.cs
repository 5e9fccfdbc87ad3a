using System;

namespace Localization
{
    public static class LanguageExtensions
    {
        /// <summary>
        /// Returns the code used in the localization file names and sent to the server; the
        /// inverse of LocalizationManager.SetLanguage(string).
        /// </summary>
        public static string ToLangString(this Language language)
        {
            switch (language)
            {
                case Language.English:
                    return "en";
                case Language.Russian:
                    return "ru";
                case Language.Ukrainian:
                    return "ua";
                default:
                    throw new ArgumentOutOfRangeException(nameof(language), language, null);
            }
        }
    }
}
