/*
 * Runs sign-up as a chain of scenes: category menu, then character selection, then name and friend
 * ID. Each step is started from the previous scene's handler. The choices are held in private
 * fields until FinishRegistration packs them into a JSObject and sends it to the server. The
 * callback passed to StartRegistration receives Canceled from the category menu, Success after the
 * server answers without error, or Failed otherwise.
 */
using UnityEngine;
using JSTP.Types;
using Localization;

public class RegistrationComponent
{
    private Category[] _categories;
    private Character _character;
    private string _playerName;
    private string _friendId;
    private System.Action<RegistrationResult> _registrationCallback;

    public void StartRegistration(System.Action<RegistrationResult> callback)
    {
        _registrationCallback = callback;
        StartCategorySelection();
    }

    private void StartCategorySelection()
    {
        // Loads without waiting for the fade, so the handlers are set as soon as the scene's
        // controller is found.
        SceneLoader.LoadScene<CategoryMenuController>(QZScene.CategoryMenu, controller =>
        {
            AssetsLoader.Instance.UnloadCharacters(new Character[] { Character.Vinci });
            controller.SelectionCancelationHandler = () => { _registrationCallback(RegistrationResult.Canceled); };
            controller.CategoriesSelectedHandler = categories =>
            {
                _categories = categories;
                StartCharacterSelection();
            };
        }, false);
    }

    private void StartCharacterSelection()
    {
        // The female genius depends on the first category and the male on the first two.
        // FinishRegistration also reads a third, so the selection must supply at least three
        // categories.
        var femaleGenius = GeniusesInfo.GetFemaleByCategory(_categories[0]);
        var maleGenius = GeniusesInfo.GetMaleByCategories(_categories[0], _categories[1]);
        SceneLoader.LoadScene<CharacterSelectionSceneController>(QZScene.CharacterSelection, controller =>
        {
            controller.Setup(maleGenius, femaleGenius);
            controller.BackButtonClickedHandler = () =>
            {
                // Going back from character selection drops the categories. Going back from the
                // name step keeps them, and the character choice is rebuilt from them.
                _categories = null;
                StartCategorySelection();
            };
            controller.GeniusSelectedHandler = sex =>
            {
                switch (sex)
                {
                    case Sex.Male:
                        _character = maleGenius;
                        break;

                    case Sex.Female:
                        _character = femaleGenius;
                        break;
                }
                StartPlayerNameAndFriendId();
            };
        }, false);
    }

    private void StartPlayerNameAndFriendId()
    {
        SceneLoader.LoadScene<PlayerNameSceneController>(QZScene.PlayerName, controller =>
        {
            controller.Setup(_character, _categories);

            // A stored, non-empty inviterId pre-fills the friend field.
            if (PlayerPrefs.HasKey("inviterId"))
            {
                var inviterId = PlayerPrefs.GetString("inviterId");
                if (!string.IsNullOrEmpty(inviterId))
                {
                    controller.SetFriendId(inviterId);
                }
            }
            controller.BackButtonClickedHandler = StartCharacterSelection;
            controller.NameAndInviterEnteredHandler = (playerName, friendId) =>
            {
                _playerName = playerName;
                _friendId = friendId;
                FinishRegistration();
            };
        }, false);
    }

    private void FinishRegistration()
    {
        var registrationJSObj = new JSObject();
        registrationJSObj["name"] = new JSString(_playerName);
        registrationJSObj["character"] = new JSNumber((int)_character);
        registrationJSObj["categories"] = new JSArray(new JSString(_categories[0].StringValue()), new JSString(_categories[1].StringValue()),
            new JSString(_categories[2].StringValue()));
        var language = LocalizationManager.Instance.CurrentLang.ToLangString();
        registrationJSObj["language"] = new JSString(language);
        registrationJSObj["inviterId"] = new JSString(_friendId);
        ConnectionController.Instance.SignUp(registrationJSObj, (args, error) =>
        {
            if (error == null)
            {
                // On success, the first reply argument is stored as objectId in PlayerPrefs before
                // the callback runs.
                PlayerPrefs.SetString("objectId", (JSString)args[0]);
                _registrationCallback(RegistrationResult.Success);
            }
            else
            {
                _registrationCallback(RegistrationResult.Failed);
            }
        });
    }
}
