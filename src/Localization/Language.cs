namespace Localization
{
    /// <summary>
    /// Stored as its integer value in PlayerPrefs "lang", so the order must not change.
    /// </summary>
    public enum Language
    {
        English,
        Russian,
        Ukrainian
    }
}
