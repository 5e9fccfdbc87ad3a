/*
 * Animates a button's scale on press: pressing scales it from 1 to the target and releasing scales
 * it back, but only while the button and its nearest CanvasGroup are interactable. The target is
 * 1.1 or 0.95, set by the serialized direction. ScalingButton coroutines do all scaling, and
 * _lastRoutine tracks the running one so a release can wait for an unfinished press.
 * ForceBubbleEffect plays both halves without input.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


[RequireComponent(typeof(RectTransform), typeof(Button))]
public class BubbleButton : MonoBehaviour, IPointerUpHandler, IPointerDownHandler
{
    [SerializeField] private ScaleDirection _scaleDirection;

    private RectTransform _buttonRT;
    private Button _button;
    private Coroutine _lastRoutine;

    private Vector2 _targetScale;

    private const float _scaleSpeed = 10f;
    private const float _upScale = 1.1f;
    private const float _downScale = 0.95f;

    private void Awake ()
    {
        _buttonRT = GetComponent<RectTransform>();
        _button = GetComponent<Button>();
        if (_scaleDirection == ScaleDirection.ScaleGoesUp)
        {
            _targetScale = Vector2.one * _upScale;
        }
        else
        {
            _targetScale = Vector2.one * _downScale;
        }
    }

    /// <summary>
    /// Resets the scale so a half-finished animation is not left on the button.
    /// </summary>
    private void OnDisable ()
    {
        _buttonRT.localScale = Vector2.one;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (IsButtonInteractable())
        {
            InflateButton();
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (IsButtonInteractable())
        {
            DeflateButton();
        }
    }

    public void ForceBubbleEffect()
    {
        if (_lastRoutine != null) StopCoroutine(_lastRoutine);
        // The deflate is chained through the callback, so it starts only when the inflate
        // finishes.
        _lastRoutine = StartCoroutine(ScalingButton(Vector2.one, _targetScale,
            () => { _lastRoutine = StartCoroutine(ScalingButton(_targetScale, Vector2.one)); }));
    }

    private bool IsButtonInteractable()
    {
        var canvasGroup = _button.gameObject.GetComponentInParent<CanvasGroup>();
        return canvasGroup == null
            ? _button.interactable
            : _button.interactable && canvasGroup.interactable;
    }

    /// <summary>
    /// A new press stops every scale, and a release still waiting for the last press with it.
    /// </summary>
    private void InflateButton()
    {
        StopAllCoroutines();
        _lastRoutine = StartCoroutine(ScalingButton(Vector2.one, _targetScale));
    }

    private void DeflateButton()
    {
        if (_lastRoutine != null)
        {
            // Yielding on the running press routine delays the deflate until the button has fully
            // inflated.
            StartCoroutine(Waiting(() => { _lastRoutine = StartCoroutine(ScalingButton(_targetScale, Vector2.one)); }));
        }
        else
        {
            _lastRoutine = StartCoroutine(ScalingButton(_targetScale, Vector2.one));
        }
    }

    private IEnumerator ScalingButton(Vector2 startScale, Vector2 targetScale, Action cb = null)
    {
        float t = 0;
        while (t < 1f)
        {
            _buttonRT.localScale = Vector2.Lerp(startScale, targetScale, t);
            // With _scaleSpeed 10, t reaches 1 after about 0.1 s; at 60 fps that is six frames
            // adding about 0.167 each.
            t += Time.deltaTime * _scaleSpeed;
            yield return null;
        }
        // The loop stops before t = 1 is applied, so the exact target is set here. _lastRoutine is
        // cleared before the callback so that a chained routine can take it over.
        _buttonRT.localScale = targetScale;
        _lastRoutine = null;
        if (cb != null) cb();
    }


    private IEnumerator Waiting(Action cb)
    {
        yield return _lastRoutine;
        cb();
    }

    private enum ScaleDirection
    {
        ScaleGoesUp = 0,
        ScaleGoesDown = 1
    }
}
