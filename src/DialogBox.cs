/*
 * Modal dialog with a title, body text, one or two action buttons and an optional close button,
 * built from the "DialogBox" resource prefab under the object tagged "UI Canvas". Each Create
 * overload instantiates the prefab and calls a Setup method right away, before Start plays the
 * scale-up animation. Every way of dismissing it (either button, close, or delayed auto-close)
 * disables the action buttons and plays the scale-down. The completion callback then invokes the
 * stored handler and destroys the dialog, so handlers run after the animation rather than at the
 * click.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DialogBox : MonoBehaviour
{
    [SerializeField]
    private GameObject _firstButton;
    [SerializeField]
    private GameObject _secondButton;
    [SerializeField]
    private GameObject _closeButton;
    [SerializeField]
    private RectTransform _dialog;
    [SerializeField]
    private TextMeshProUGUI _title;
    [SerializeField]
    private TextMeshProUGUI _text;

    /// <summary>
    /// Cached in Start; the click handlers and the delayed close depend on Start having run first.
    /// </summary>
    private UIObjectsScaler _objectScaler;
    private Action _firstButtonClickHandler;
    private Action _secondButtonClickHandler;
    private Action _closed;

    /// <summary>
    /// Shared by all dialogs and loaded from Resources once, on the first Create call that finds a
    /// canvas.
    /// </summary>
    private static GameObject _dialogBoxPrefab;
    /// <summary>
    /// Extra height added to the dialog for each line of body text.
    /// </summary>
    private float _sizePerLine = 50f;

    void Start()
    {
        _objectScaler = UIObjectsScaler.Instance;
        _objectScaler.ScaleObject(gameObject, ScalingDirections.Up, ScalingModes.Window, null);
    }

    /// <summary>
    /// Only the first handler runs on this path; _closed is not invoked.
    /// </summary>
    public void FirstButtonClickHandler()
    {
        MusicManager.Instance.Click();
        DisableButtons();
        _objectScaler.ScaleObject(gameObject, ScalingDirections.Down, ScalingModes.Window, () =>
        {
            _firstButtonClickHandler?.Invoke();
            Destroy(gameObject);
        });
    }

    public void SecondButtonClickHandler()
    {
        MusicManager.Instance.Click();
        DisableButtons();
        _objectScaler.ScaleObject(gameObject, ScalingDirections.Down, ScalingModes.Window, () =>
        {
            _secondButtonClickHandler?.Invoke();
            Destroy(gameObject);
        });
    }

    public void CloseButtonClickHandler()
    {
        MusicManager.Instance.Click();
        DisableButtons();
        _objectScaler.ScaleObject(gameObject, ScalingDirections.Down, ScalingModes.Window, () =>
        {
            _closed?.Invoke();
            _closed = null;
            Destroy(gameObject);
        });
    }

    /// <summary>
    /// Disabling the Button components stops further clicks on the action buttons while the
    /// scale-down plays; the close button is not touched.
    /// </summary>
    private void DisableButtons()
    {
        Debug.Log("DisableButtons");
        _firstButton.GetComponent<Button>().enabled = false;
        _secondButton.GetComponent<Button>().enabled = false;
    }

    public void SetupWithSingleButton(string title, string text, string buttonText, Action buttonClickHandler, bool useCloseButton, Action closed)
    {
        _title.text = title;
        _text.text = text;
        // Forces a layout pass so the TextMeshPro line count below reflects the text just
        // assigned.
        Canvas.ForceUpdateCanvases();
        int lines = _text.textInfo.lineCount;
        // The growth is added to the current height, so three lines of text add 150 units.
        _dialog.sizeDelta = new Vector2(_dialog.sizeDelta.x, _dialog.sizeDelta.y + _sizePerLine * lines);
        _firstButtonClickHandler = buttonClickHandler;
        _firstButton.GetComponentInChildren<TextMeshProUGUI>().text = buttonText;
        _closed = closed;
        var firstButtonRT = _firstButton.GetComponent<RectTransform>();
        // A centre pivot at x 0 centres the lone button, 60 units up.
        firstButtonRT.pivot = new Vector2(0.5f, 0.5f);
        firstButtonRT.anchoredPosition = new Vector2(0f, 60f);
        _firstButton.SetActive(true);
        _secondButton.SetActive(false);
        // Only switches the close button on; when false, it keeps whatever active state the prefab
        // gives it.
        if (useCloseButton)
        {
            _closeButton.SetActive(true);
        }
    }

    public void SetupWithTwoButtons(string title, string text, string firstButtonText, Action firstButtonClickHandler, string secondButtonText, Action secondButtonClickHandler, bool useCloseButton, Action closed)
    {
        // Reuses the single-button setup for text, sizing, the first handler and the close
        // callback, then repositions the buttons. The first is right-pivoted at x -10 and the
        // second left-pivoted at x 10, leaving a 20-unit gap centred on the middle.
        SetupWithSingleButton(title, text, firstButtonText, firstButtonClickHandler, useCloseButton, closed);
        _secondButton.GetComponentInChildren<TextMeshProUGUI>().text = secondButtonText;
        _secondButtonClickHandler = secondButtonClickHandler;
        var firstButtonRT = _firstButton.GetComponent<RectTransform>();
        firstButtonRT.pivot = new Vector2(1f, 0.5f);
        firstButtonRT.anchoredPosition = new Vector2(-10f, 60f);
        _firstButton.SetActive(true);
        var secondButtonRT = _secondButton.GetComponent<RectTransform>();
        secondButtonRT.pivot = new Vector2(0f, 0.5f);
        secondButtonRT.anchoredPosition = new Vector2(10f, 60f);
        _secondButton.SetActive(true);
    }

    public void CloseAfterDelay(float seconds)
    {
        StartCoroutine(CloseAfterDelayCoroutine(seconds));
    }

    /// <summary>
    /// Works like CloseButtonClickHandler without the click sound. Clearing _closed after invoking
    /// it means that, if this and a close click both complete, the callback runs only once.
    /// </summary>
    IEnumerator CloseAfterDelayCoroutine(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        DisableButtons();
        _objectScaler.ScaleObject(gameObject, ScalingDirections.Down, ScalingModes.Window, () =>
        {
            _closed?.Invoke();
            _closed = null;
            Destroy(gameObject);
        });
    }

    /// <summary>
    /// Returns null and shows nothing when no object is tagged "UI Canvas"; the other two overloads
    /// behave the same.
    /// </summary>
    public static GameObject Create(string title, string text, Action closed = null)
    {
        var canvas = GameObject.FindGameObjectWithTag("UI Canvas");
        if (canvas)
        {
            if (_dialogBoxPrefab == null)
            {
                _dialogBoxPrefab = Resources.Load<GameObject>("DialogBox");
            }
            var gameObject = Instantiate(_dialogBoxPrefab, canvas.transform);
            var dialogBox = gameObject.GetComponentInChildren<DialogBox>();
            // A single "Ok" button, the only way to dismiss it, so it runs the close callback.
            dialogBox.SetupWithSingleButton(title, text, "Ok", closed, false, closed);
            return gameObject;
        }
        return null;
    }

    /// <summary>
    /// The close button runs only closed, while the action button runs only its own handler.
    /// </summary>
    public static GameObject Create(string title, string text, string firstButtonTitle, Action firstButtonClickHandler = null, bool closeButton = false, Action closed = null)
    {
        var canvas = GameObject.FindGameObjectWithTag("UI Canvas");
        if (canvas)
        {
            if (_dialogBoxPrefab == null)
            {
                _dialogBoxPrefab = Resources.Load<GameObject>("DialogBox");
            }
            var gameObject = Instantiate(_dialogBoxPrefab, canvas.transform);
            var dialogBox = gameObject.GetComponentInChildren<DialogBox>();
            dialogBox.SetupWithSingleButton(title, text, firstButtonTitle, firstButtonClickHandler, closeButton, closed);
            return gameObject;
        }
        return null;
    }

    /// <summary>
    /// With secondButtonClickHandler left null, the second button simply dismisses the dialog.
    /// </summary>
    public static GameObject Create(string title, string text, string firstButtonTitle, Action firstButtonClickHandler, string secondButtonTitle, Action secondButtonClickHandler = null, bool closeButton = false, Action closed = null)
    {
        var canvas = GameObject.FindGameObjectWithTag("UI Canvas");
        if (canvas)
        {
            if (_dialogBoxPrefab == null)
            {
                _dialogBoxPrefab = Resources.Load<GameObject>("DialogBox");
            }
            var gameObject = Instantiate(_dialogBoxPrefab, canvas.transform);
            var dialogBox = gameObject.GetComponentInChildren<DialogBox>();
            dialogBox.SetupWithTwoButtons(title, text, firstButtonTitle, firstButtonClickHandler, secondButtonTitle, secondButtonClickHandler, closeButton, closed);
            return gameObject;
        }
        return null;
    }
}
