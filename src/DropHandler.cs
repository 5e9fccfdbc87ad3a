/*
 * Calls a registered action when something is dropped on this UI element while the mouse is inside
 * its rectangle.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
 
public class DropHandler : MonoBehaviour, IDropHandler
{
    private Action _dropped;

    public void SetDroppedAction(Action action)
    {
        _dropped = action;
    }
    
    public void OnDrop(PointerEventData eventData)
    {
        RectTransform rect = GetComponent<RectTransform>();
 
        if (
            RectTransformUtility.RectangleContainsScreenPoint(
                rect,
                Input.mousePosition)
        ) {
            // SetDroppedAction must have been called first; if no action is set, a qualifying drop
            // throws NullReferenceException.
            _dropped();
        }
    }
}
