/*
 * Shows a male and a female character for selection and passes button clicks to handlers. Setup
 * must run first: it sets the localized names and places one prefab instance at each position. The
 * click methods only call a handler if one has been set.
 */
using UnityEngine;

using TMPro;

public class CharacterSelectionSceneController : MonoBehaviour
{
    private const string CHARACTER_NAME_KEY = "characterName";

    [SerializeField] private Transform _maleGeniusPosition;
    [SerializeField] private Transform _femaleGeniusPosition;
    [SerializeField] private TextMeshProUGUI _maleGeniusName;
    [SerializeField] private TextMeshProUGUI _femaleGeniusName;
    [SerializeField] private GameObject _geniusPrefab;

    public System.Action BackButtonClickedHandler { get; set; }
    public System.Action<Sex> GeniusSelectedHandler { get; set; }

    public void Setup(Character male, Character female)
    {
        Localization.LocalizationManager localization = Localization.LocalizationManager.Instance;

        // The key is the prefix plus the enum's integer value. For example, a character with value
        // 3 reads "characterName3".
        _maleGeniusName.text = localization.GetLocalizedValue(CHARACTER_NAME_KEY + (int)male);
        _femaleGeniusName.text = localization.GetLocalizedValue(CHARACTER_NAME_KEY + (int)female);

        GameObject maleGenius = Instantiate(_geniusPrefab, _maleGeniusPosition);
        // Moving the instance to the first sibling makes it draw behind the other UI children at
        // that position.
        maleGenius.transform.SetAsFirstSibling();
        maleGenius.GetComponent<Genius>().SetGenius(ItemsInfo.GetDefaultItems(male), male, isFightSession: false, isRightSideGenius: false);

        GameObject femaleGenius = Instantiate(_geniusPrefab, _femaleGeniusPosition);
        femaleGenius.transform.SetAsFirstSibling();
        // Only the female instance is flagged as the right-side character.
        femaleGenius.GetComponent<Genius>().SetGenius(ItemsInfo.GetDefaultItems(female), female, isFightSession: false, isRightSideGenius: true);
    }

    public void OnMaleGeniusSelected()
    {
        // Without a handler set, a click does nothing.
        if (GeniusSelectedHandler != null)
        {
            GeniusSelectedHandler(Sex.Male);
        }
    }

    public void OnFemaleGeniusSelected()
    {
        if (GeniusSelectedHandler != null)
        {
            GeniusSelectedHandler(Sex.Female);
        }
    }

    public void OnBackButtonClicked()
    {
        if (BackButtonClickedHandler != null)
        {
            BackButtonClickedHandler();
        }
    }
}
