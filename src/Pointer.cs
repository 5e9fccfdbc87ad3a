/*
 * Draws a map marker for the player's, the enemy's or the correct answer. Update resizes it every
 * frame, so the icon keeps a fixed share of the orthographic view height at any zoom, multiplied
 * by _scaleCoef. The Scale coroutine animates _scaleCoef with an overshoot, from Show and ScaleUp.
 * Hide only turns off the renderers.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Math = System.Math;

public class Pointer : MonoBehaviour
{
    [SerializeField]
    private PointerType _type;
    
    [SerializeField] 
    private Sprite _playerPointerIcon;

    [SerializeField] 
    private Sprite _enemyPointerIcon;
    
    [SerializeField] 
    private Sprite _correctPointerIcon;

    [SerializeField]
    private SpriteRenderer _spriteRenderer;

    [SerializeField] 
    private TextMeshPro _text;

    [SerializeField, Range(0.05f, 1)]
    private float _proportionToCameraSize;

    [SerializeField] 
    private float _scalingSpeed;
    
    private const float HighlightedSize = 1.5f;
    
    private Camera _camera;
    private Coroutine _scalingCoroutine;
    /// <summary>
    /// Multiplier on the camera-relative size: 0 at the start of Show, 1 for normal size and
    /// HighlightedSize after ScaleUp.
    /// </summary>
    private float _scaleCoef;
    /// <summary>
    /// World height of the current sprite at scale 1. Update divides by it, and the Type setter
    /// recaches it when the sprite changes.
    /// </summary>
    private float _iconHeight;
    
    public PointerType Type
    {
        get => _type;
        set
        {
            _type = value;

            switch (_type)
            {
                case PointerType.Correct:
                    _spriteRenderer.sprite = _correctPointerIcon;
                    _iconHeight = _spriteRenderer.sprite.bounds.size.y;
                    break;
                case PointerType.Enemy:
                    _spriteRenderer.sprite = _enemyPointerIcon;
                    _iconHeight = _spriteRenderer.sprite.bounds.size.y;
                    break;
                case PointerType.Player:
                    _spriteRenderer.sprite = _playerPointerIcon;
                    _iconHeight = _spriteRenderer.sprite.bounds.size.y;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(_type), value, null);
            }
        }
    }

    public Vector3 Position
    {
        get => transform.position;
        set => transform.position = value;
    }

    /// <summary>
    /// Equals the base proportion times HighlightedSize squared, which is 2.25 times the base.
    /// </summary>
    public float MaxProportionToCameraSize => _proportionToCameraSize * HighlightedSize * HighlightedSize; 
    public string Text
    {
        get => _text.text;
        set => _text.text = value;
    }
    public void ShowAtPosition(Vector3 worldPosition)
    {
        transform.position = worldPosition;
        Show();
    }
    
    public void Show()
    {
        _spriteRenderer.enabled = true;
        _text.enabled = true;

        transform.localScale = Vector3.zero;
        if(_scalingCoroutine != null)
            StopCoroutine(_scalingCoroutine);
        _scalingCoroutine = StartCoroutine(Scale(0, 1));
    }

    public void ScaleUp()
    {
        if(_scalingCoroutine != null)
            StopCoroutine(_scalingCoroutine);
        _scalingCoroutine = StartCoroutine(Scale(1, HighlightedSize));
    }
    
    public void Hide()
    {
        _spriteRenderer.enabled = false;
        _text.enabled = false;
    }

    private void Awake()
    {
        _camera = Camera.main;
        _scaleCoef = 1;
        // Cached from the sprite set in the inspector, so Update works even if Type is never
        // assigned.
        _iconHeight = _spriteRenderer.sprite.bounds.size.y;
        Hide();
    }

    private void Update()
    {
        // An orthographic view is 2 × orthographicSize tall, so this scale makes the icon that
        // share of the view. Example: proportion 0.1, orthographicSize 5 and icon height 0.5 give
        // 0.1 × 2 / 0.5 × 5 = 2, an icon 1 unit tall in a 10-unit view.
        var correctSize = _proportionToCameraSize * 2 / _iconHeight * _camera.orthographicSize;
        var newSize = correctSize * _scaleCoef;
        transform.localScale = new Vector3(newSize, newSize, newSize);
    }

    /// <summary>
    /// Grows _scaleCoef by _scalingSpeed per second up to 1.2 × end, then shrinks it back to end.
    /// Show goes 0 to 1.2 to 1, and ScaleUp restarts at 1 and goes to 1.8, then 1.5. Clearing
    /// _scalingCoroutine at the end shows that no animation is running.
    /// </summary>
    private IEnumerator Scale(float start, float end)
    {
        _scaleCoef = start;
        yield return null;
        while(_scaleCoef < end * 1.2f)
        {
            _scaleCoef = Math.Min(_scaleCoef + _scalingSpeed * Time.deltaTime, end * 1.2f);

            yield return null;
        }

        while(_scaleCoef > end)
        {
            _scaleCoef = Math.Max(_scaleCoef - _scalingSpeed * Time.deltaTime, end);
            yield return null;
        }

        _scalingCoroutine = null;
    }
}
