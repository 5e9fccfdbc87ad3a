/*
 * Shows the localized string for key on the attached UI Text or TextMeshPro component, setting it
 * on Start and again whenever the manager reports a finished load.
 */
using Localization;
using UnityEngine;
using UnityEngine.UI;

public class LocalizedText : MonoBehaviour {
    /// <summary>Ключ локализированной строки</summary>
    public string key;

    void Start() {
        RenewText();
        LocalizationManager.Instance.TextLoaded += RenewText;
    }

    private void OnDestroy() {
        LocalizationManager.Instance.TextLoaded -= RenewText;
    }

    private void RenewText() {
        if (GetComponent<Text>() != null) {
            // Turns the two-character sequence backslash-n from the text file into a real line
            // break.
            GetComponent<Text>().text = LocalizationManager.Instance.GetLocalizedValue(key).Replace("\\n", "\n");
        } else {
            // Used only when no UI Text component is attached.
            GetComponent<TMPro.TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue(key).Replace("\\n", "\n");
        }

    }
}
