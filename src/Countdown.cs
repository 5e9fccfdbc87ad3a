/*
 * Runs the category-choice panel for one fight round. Init stores the fight state and the two
 * category index sets, resets every button and turn label, works out whose turn it is and colors
 * the buttons to match. It then fades the panel's CanvasGroup in, and only after that plays the
 * turn label animation and calls the caller's callback. ChooseCategory locks the buttons, reports
 * the pick to analytics and the server, and on success records it and tells the scene controller.
 * CategorySelected and CountdownEnded lock the buttons from outside, and Close fades the panel
 * out; _fadeRoutine holds the one fade running at a time.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;
using System;

using TMPro;

public class Countdown : MonoBehaviour
{
    /// <summary>
    /// Indexed by category number. The ColorBlock of entry 0 is the template copied onto the other
    /// buttons, so it must exist whenever the panel is recolored.
    /// </summary>
    [SerializeField] GameObject[] _categoryButtons;

    [SerializeField] GameObject _categories;
    [SerializeField] GameObject _leftTurn;
    [SerializeField] GameObject _rightTurn;

    [SerializeField] float _turnStartYPos;
    [SerializeField] float _turnEndYPos;
    [SerializeField] float _turnAlphaSpeed;
    [SerializeField] float _turnMoveSpeed;
    [SerializeField] float _categoriesAnimationSpeed;

    private FightComponent _fightComponent;
    private FightSceneController _fightSceneController;
    private Coroutine _fadeRoutine;
    private bool _isMyTurn;

    /// <summary>
    /// Each set is read at indexes 0, 1 and 2, so it needs at least three valid button indexes. The
    /// first two are colored yellow and the third blue.
    /// </summary>
    private int[] _leftCategories;
    private int[] _rightCategories;

    private void Start ()
    {
    }

    public void Init (FightComponent fightComponent, FightSceneController fightSceneController, int[] leftCategories, int[] rightCategories, Action openedCallback)
    {
        _fightComponent = fightComponent;
        _fightSceneController = fightSceneController;
        _leftCategories = leftCategories;
        _rightCategories = rightCategories;

        MusicManager.Instance.StartRound();

        UnhighlightCategoryButtons();
        UnsetTurns();

        // Turn parity: with MyTurn 1, CurrentTurn 3 gives 3 % 2 == 1, the player's turn, while
        // CurrentTurn 4 gives 0, the opponent's turn.
        _isMyTurn = (_fightComponent.CurrentTurn % 2 == _fightComponent.MyTurn);

        SetCategories();

        // Stopping the running fade keeps two coroutines from writing alpha in the same frame and
        // keeps a stale callback from firing late.
        if (_fadeRoutine != null)
        {
            StopCoroutine(_fadeRoutine);
        }

        // The turn label and openedCallback wait until the panel is fully visible; if Close
        // interrupts this fade, neither of them runs.
        _fadeRoutine = StartCoroutine(FadeAnimation(0f, 1f,
        () =>
        {
            ShowTurn();

            if (openedCallback != null)
            {
                openedCallback();
            }
        }));

        Debug.Log("Init Ended!");
    }

    public void Close (Action closedCallback)
    {
        if (_fadeRoutine != null)
        {
            StopCoroutine(_fadeRoutine);
        }

        _fadeRoutine = StartCoroutine(FadeAnimation(1f, 0f, () =>
        {
            if (closedCallback != null)
            {
                closedCallback();
            }
        }));
    }

    public void ChooseCategory (int cat)
    {
        Debug.Log("ChooseCategory cat: " + cat);

        Analytics.CustomEvent("FightCategorySelect", new System.Collections.Generic.Dictionary<string, object>
            {
                { "Index", cat }
            });

        // The player's own choices are always the right-hand set. Locking the CanvasGroup here,
        // before the server replies, blocks a second pick while the request is pending.
        DeactivateCategoryButtons(_rightCategories);
        // Half-alpha tint while waiting; a successful reply raises it to 0.75.
        HighlightPressedButton(cat, false);

        ConnectionController.Instance.CategorySelect(new JSTP.Types.JSNumber(cat), new JSTP.Types.JSNumber(_fightComponent.Step), 
        (args, error)=>
        {
            // On failure the buttons stay locked and LastCategory keeps its old value.
            if (error != null)
            {
                 Debug.Log("CategorySelect failed!");
            }
            else
            {
                _fightComponent.LastCategory = cat;
                HighlightPressedButton(cat, true);

                _fightSceneController.CountdownCategorySelectedByPlayer();
            }
        });
    }

    public void CategorySelected ( int cat)
    {
        // Locks whichever side's set is acting this turn and marks the category that was picked.
        DeactivateCategoryButtons(_isMyTurn ? _rightCategories : _leftCategories);
        HighlightPressedButton(cat, true);
    }

    public void CountdownEnded ()
    {
        DeactivateCategoryButtons(_isMyTurn ? _rightCategories : _leftCategories);
    }

    private void SetCategories ()
    {
        if (_isMyTurn)
        {
            // A watching client sees its side's buttons on its turn, but they are locked rather
            // than made selectable.
            if (_fightComponent.IsWatching)
            {
                DeactivateCategoryButtons(_rightCategories);
            }
            else
            {
                HighlightCategoryButtons(_rightCategories);
            }
        }
        else
        {
            DeactivateCategoryButtons(_leftCategories);
        }
    }

    private void ShowTurn ()
    {
        // The player's turn animates the left label and the opponent's turn the right one. These
        // coroutines are not stored, so Close does not stop them.
        if (_isMyTurn)
        {
            StartCoroutine(PlayerTurnAlphaAnimation(_leftTurn));
            StartCoroutine(PlayerTurnMoveAnimation(_leftTurn));
        }
        else
        {
            StartCoroutine(PlayerTurnAlphaAnimation(_rightTurn));
            StartCoroutine(PlayerTurnMoveAnimation(_rightTurn));
        }
    }

    private void HighlightCategoryButtons (int[] indexes)
    {
        // ColorBlock is a struct, so this edits a copy that only takes effect when assigned back.
        // Starting from button 0 keeps the pressed and disabled colors that
        // UnhighlightCategoryButtons set earlier in Init.
        ColorBlock colorBlock = _categoryButtons[0].GetComponent<Button>().colors;

        colorBlock.normalColor = new Color(254f / 255f, 219f / 255f, 20f / 255f);
        colorBlock.highlightedColor = new Color(254f / 255f, 219f / 255f, 20f / 255f);

        _categoryButtons[indexes[0]].GetComponent<Button>().colors = colorBlock;
        _categoryButtons[indexes[1]].GetComponent<Button>().colors = colorBlock;

        colorBlock.normalColor = new Color(0f, 132f / 255f, 216f / 255f);
        colorBlock.highlightedColor = new Color(0f, 132f / 255f, 216f / 255f);

        _categoryButtons[indexes[2]].GetComponent<Button>().colors = colorBlock;
    }

    private void DeactivateCategoryButtons (int[] indexes)
    {
        // Only disabledColor changes, because setting the CanvasGroup non-interactable below makes
        // Unity's Selectable buttons draw their disabled color.
        ColorBlock colorBlock = _categoryButtons[0].GetComponent<Button>().colors;

        colorBlock.disabledColor = new Color(254f / 255f, 219f / 255f, 20f / 255f, 0.5f);

        _categoryButtons[indexes[0]].GetComponent<Button>().colors = colorBlock;
        _categoryButtons[indexes[1]].GetComponent<Button>().colors = colorBlock;

        colorBlock.disabledColor = new Color(0f, 132f / 255f, 216f / 255f, 0.5f);

        _categoryButtons[indexes[2]].GetComponent<Button>().colors = colorBlock;

        _categories.GetComponent<CanvasGroup>().interactable = false;
    }

    private void HighlightPressedButton (int cat, bool bright)
    {
        // Reads the pressed button's own block, so its disabled tint becomes its pressed color
        // (red after a reset) at 0.5 or 0.75 alpha.
        ColorBlock colorBlock = _categoryButtons[cat].GetComponent<Button>().colors;

        if (bright)
        {
            colorBlock.disabledColor = new Color(colorBlock.pressedColor.r, colorBlock.pressedColor.g, colorBlock.pressedColor.b, 0.75f);
        }
        else
        {
            colorBlock.disabledColor = new Color(colorBlock.pressedColor.r, colorBlock.pressedColor.g, colorBlock.pressedColor.b, 0.5f);
        }

        _categoryButtons[cat].GetComponent<Button>().colors = colorBlock;
    }

    private void UnhighlightCategoryButtons ()
    {
        // Sets every button to white with a red pressed color and re-enables the group, so tints
        // from the previous round do not carry over.
        ColorBlock colorBlock = _categoryButtons[0].GetComponent<Button>().colors;

        colorBlock.normalColor = new Color(255f / 255f, 255f / 255f, 255f / 255f, 255f / 255f);
        colorBlock.highlightedColor = new Color(255f / 255f, 255f / 255f, 255f / 255f, 255f / 255f);
        colorBlock.pressedColor = new Color(199f / 255f, 0f, 0f, 255f / 255f);
        colorBlock.disabledColor = new Color(255f / 255f, 255f / 255f, 255f / 255f, 0.5f);

        for (int i = 0; i < _categoryButtons.Length; ++i)
        {
            _categoryButtons[i].GetComponent<Button>().colors = colorBlock;
        }

        _categories.GetComponent<CanvasGroup>().interactable = true;
    }

    private void UnsetTurns ()
    {
        _leftTurn.SetActive(false);
        _rightTurn.SetActive(false);
    }

    private System.Collections.IEnumerator PlayerTurnMoveAnimation (GameObject turn)
    {
        RectTransform turnRT = turn.GetComponent<RectTransform>();

        turnRT.anchoredPosition = new Vector2(turnRT.anchoredPosition.x, _turnStartYPos);

        // The label rises by _turnMoveSpeed units per second until it reaches the end height. If
        // the end is not above the start nothing moves, and with zero speed the loop does not end.
        while (turnRT.anchoredPosition.y < _turnEndYPos)
        {
            turnRT.anchoredPosition = new Vector2(turnRT.anchoredPosition.x, turnRT.anchoredPosition.y + _turnMoveSpeed * Time.deltaTime);

            yield return null;
        }
    }

    private System.Collections.IEnumerator PlayerTurnAlphaAnimation (GameObject turn)
    {
        Color turnColor = turn.GetComponent<TextMeshProUGUI>().color;
        turnColor = new Color(turnColor.r, turnColor.g, turnColor.b, 0f);

        turn.GetComponent<TextMeshProUGUI>().color = turnColor;
        turn.SetActive(true);

        // Alpha climbs by _turnAlphaSpeed per second to at least 1, then falls to at most 0, and
        // then the label is hidden; a speed of 2 gives about half a second each way. The final
        // frame can overshoot past 1 or below 0.
        bool fading = true;

        while (fading)
        {
            fading = false;

            if (turnColor.a < 1f)
            {
                fading = true;

                turnColor = new Color(turnColor.r, turnColor.g, turnColor.b, turnColor.a + _turnAlphaSpeed * Time.deltaTime);

                turn.GetComponent<TextMeshProUGUI>().color = turnColor;
            }

            yield return null;
        }

        fading = true;

        while (fading)
        {
            fading = false;

            if (turnColor.a > 0f)
            {
                fading = true;

                turnColor = new Color(turnColor.r, turnColor.g, turnColor.b, turnColor.a - _turnAlphaSpeed * Time.deltaTime);

                turn.GetComponent<TextMeshProUGUI>().color = turnColor;
            }

            yield return null;
        }

        turn.SetActive(false);
    }


    private  System.Collections.IEnumerator FadeAnimation(float startFade, float targetFade, Action cb)
    {
        CanvasGroup canvasGroup = gameObject.GetComponent<CanvasGroup>();

        float t = 0f;

        // t grows by _categoriesAnimationSpeed per second, so a speed of 2 takes about half a
        // second. The loop exits before t = 1 is applied, so the line after it sets the exact
        // target alpha.
        while (t < 1f)
        {
            canvasGroup.alpha = Mathf.Lerp(startFade, targetFade, t);

            t += _categoriesAnimationSpeed * Time.deltaTime;

            yield return null;
        }

        canvasGroup.alpha = Mathf.Lerp(startFade, targetFade, 1f);

        // The callback runs only after the target alpha is set, so callers see the finished state.
        if (cb != null)
        {
            cb();
        }
    }
}
