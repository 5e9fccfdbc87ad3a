/*
 * Runs the name-entry screen. Setup shows the chosen character's localized name, its first two
 * categories and a preview of the character with default items. OkButton checks the typed name and
 * optional inviter id, then passes both to NameAndInviterEnteredHandler. That handler and
 * BackButtonClickedHandler are assigned from outside this class.
 */
using System;
using Crosstales.BWF;
using JSTP.Constants;
using Localization;
using TMPro;
using UnityEngine;

public class PlayerNameSceneController : MonoBehaviour
{
    [SerializeField] 
    private TextMeshProUGUI _geniusNameText;

    [SerializeField] 
    private TextMeshProUGUI _categoriesText;

    [SerializeField] 
    private TMP_InputField _playerNameInputField;

    [SerializeField] 
    private TMP_InputField _friendIdInputField;

    [SerializeField] 
    private GameObject[] _friendIdObjects;

    [SerializeField] 
    private GameObject _backButton;

    [SerializeField]
    private GameObject _geniusPrefab;

    [SerializeField]
    private Transform _playerPos;

    public Action BackButtonClickedHandler { get; set; }
    public Action<string, string> NameAndInviterEnteredHandler { get; set; }

    private void Start()
    {
        _backButton.SetActive(true);
    }

    public void Setup(Character character, Category[] categories)
    {
        var localizationManager = LocalizationManager.Instance;
        
        // The localization key is characterName followed by the enum's integer value.
        _geniusNameText.text = localizationManager.GetLocalizedValue($"characterName{(int)character}");
        // Only categories[0] and categories[1] are read, so the array needs at least two entries.
        // They are shown in yellow rich text.
        _categoriesText.text = $"<color=#fedb14>{localizationManager.GetLocalizedValue(categories[0].StringValue())} - {localizationManager.GetLocalizedValue(categories[1].StringValue())}</color>\n";
        
        var playerGenius = Instantiate(_geniusPrefab, _playerPos);
        playerGenius.GetComponent<Genius>().SetGenius(ItemsInfo.GetDefaultItems(character), character);
    }

    /// <summary>
    /// Checks run in order, and the first failure shows a dialog and returns. The checks are an
    /// empty name, an inviter id that is non-empty but not 8 characters long, and a name caught by
    /// the bad-word filter. Example: "AB12" gets friendIdNotification, while an empty id passes.
    /// </summary>
    public void OkButton()
    {
        var userName = _playerNameInputField.text;
        var inviterId = _friendIdInputField.text;

        var localizationManager = LocalizationManager.Instance;

        if (userName == string.Empty)
        {
            DialogBox.Create(localizationManager.GetLocalizedValue("notification"),
                localizationManager.GetLocalizedValue("playerNameNotification"));
            return;
        }

        if (inviterId != string.Empty && inviterId.Length != 8)
        {
            DialogBox.Create(localizationManager.GetLocalizedValue("notification"),
                localizationManager.GetLocalizedValue("friendIdNotification"));
            return;
        }

        if (BWFManager.Contains(userName, BWFHelper.Mask, BWFHelper.Sources))
        {
            DialogBox.Create(localizationManager.GetLocalizedValue("notification"),
                localizationManager.GetLocalizedValue("badPlayerNameNotification"));
            return;
        }

        // Input is hard-blocked before the handler runs, so the screen takes no more input while
        // it works. The block is not released in this class.
        InteractionBlocker.Instance.BlockHard();
        NameAndInviterEnteredHandler?.Invoke(userName, inviterId);
    }

    public void OnBackButtonClicked()
    {
        BackButtonClickedHandler?.Invoke();
    }

    public void SetFriendId(string id)
    {
        _friendIdInputField.text = id;
    }

    /// <summary>
    /// Hides exactly the first two entries, so the array needs at least two.
    /// </summary>
    public void HideFriendId()
    {
        _friendIdObjects[0].SetActive(false);
        _friendIdObjects[1].SetActive(false);
    }
}
