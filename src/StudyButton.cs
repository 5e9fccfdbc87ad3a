/*
 * Tints the scroll image with the pressed color while a pointer is held on the button, and returns
 * it to white on release or when the pointer leaves.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class StudyButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler {

    [SerializeField]
    private Image _scrollImage;

    [SerializeField]
    private Color _pressedColor;

    /// <summary>
    /// Kept so that re-entering while still held restores the tint.
    /// </summary>
    private bool _pointerDown;

    public void OnPointerDown(PointerEventData eventData) {
        _pointerDown = true;
        _scrollImage.color = _pressedColor;
    }

    public void OnPointerUp(PointerEventData eventData) {
        _pointerDown = false;
        _scrollImage.color = Color.white;
    }

    public void OnPointerExit(PointerEventData eventData) {
        _scrollImage.color = Color.white;
    }

    public void OnPointerEnter(PointerEventData eventData) {
        if (_pointerDown)
            _scrollImage.color = _pressedColor;
    }
}
