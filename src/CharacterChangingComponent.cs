/*
 * Runs a character change as a chain of scene loads. StartChanging keeps the callback and opens
 * the category menu; confirming three categories stores them and opens character selection with
 * one female and one male genius picked from those categories; picking one sends the change to the
 * server, whose reply is written into the player context before the callback gets Success. Back in
 * character selection returns to the category menu. Cancel in the menu gives Canceled, and a
 * server error gives Failed. The two fields carry state between these steps, so StartChanging must
 * come first, and calling it again replaces the callback.
 */
using UnityEngine;
using JSTP.Types;

/// <summary>
/// Drives the character change: categories, then character, then the change request. The callback
/// gets one result per completed or cancelled flow.
/// </summary>
public class CharacterChangingComponent
{
    /// <summary>
    /// Set by the menu's confirm handler, which only fires with exactly three categories in click
    /// order; read by both later steps.
    /// </summary>
    private Category[] _categories;
    private System.Action<ChangingCharacterResult> _changingCallback;

    public void StartChanging(System.Action<ChangingCharacterResult> callback)
    {
        _changingCallback = callback;
        StartCategorySelection();
    }

    private void StartCategorySelection()
    {
        SceneLoader.LoadScene<CategoryMenuController>(QZScene.CategoryMenu, controller =>
        {
            controller.SelectionCancelationHandler = () => { _changingCallback(ChangingCharacterResult.Canceled); };
            controller.CategoriesSelectedHandler = categories =>
            {
                _categories = categories;
                StartCharacterSelection();
            };
        }, false);
    }

    private void StartCharacterSelection()
    {
        // Click order decides the offer: for picks A, B, C the female genius comes from A and the
        // male from A and B, while C is only sent to the server.
        var femaleGenius = GeniusesInfo.GetFemaleByCategory(_categories[0]);
        var maleGenius = GeniusesInfo.GetMaleByCategories(_categories[0], _categories[1]);
        SceneLoader.LoadScene<CharacterSelectionSceneController>(QZScene.CharacterSelection, controller =>
        {
            controller.Setup(maleGenius, femaleGenius);
            // Going back starts a new category pick, whose confirm overwrites _categories before
            // character selection loads again.
            controller.BackButtonClickedHandler = StartCategorySelection;
            controller.GeniusSelectedHandler = sex =>
            {
                ChangeCharacter(sex == Sex.Female ? femaleGenius : maleGenius);
            };
        }, false);
    }

    /// <summary>
    /// The first change is free and later ones cost gems; the server decides and answers with the
    /// new character, categories, gems and whether the free change is used.
    /// </summary>
    private void ChangeCharacter(Character character)
    {
        // Sent as strings in the same order the player clicked them.
        var categories = new JSArray(new JSString(_categories[0].StringValue()), new JSString(_categories[1].StringValue()),
            new JSString(_categories[2].StringValue()));
        ConnectionController.Instance.ChangeCharacter(new JSNumber((int)character), categories, (args, error) =>
        {
            if (error != null)
            {
                Debug.Log("ChangeCharacter failed: " + error);
                _changingCallback(ChangingCharacterResult.Failed);
                return;
            }
            var update = (JSObject)args[0];
            var context = GameController.Instance.MyPlayerContext;
            context.GeniusIndex = (int)(JSNumber)update["character"];
            // The context takes as many categories as the server returns, not a fixed three.
            var newCategories = (JSArray)update["categories"];
            context.Categories = new string[newCategories.Length];
            for (int i = 0; i < newCategories.Length; i++)
            {
                context.Categories[i] = (JSString)newCategories[i];
            }
            context.Gems = (int)(JSNumber)update["gems"];
            context.ResetCharUsed = (JSBool)update["resetCharUsed"];
            _changingCallback(ChangingCharacterResult.Success);
        });
    }
}
