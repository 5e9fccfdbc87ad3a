/*
 * Acts as an inventory slot that reports its Index to callbacks on click and when something is
 * dropped onto it while the mouse is still inside the slot's rectangle.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class InventoryCell : MonoBehaviour, IDropHandler
{
    public int Index { get; set; }
    [SerializeField] private int _hidenIndex;
    
    private Action<int> _dropped;

    public void SetOnClickAction(Action<int> action)
    {
        // Needs an EventTrigger on the same object, and each call adds one more entry, so calling
        // this twice makes one click run both actions.
        var trigger = GetComponent<EventTrigger>();
        var entry = new EventTrigger.Entry {eventID = EventTriggerType.PointerClick};
        entry.callback.AddListener(data =>
        {
            // Index is read when the click happens, so a later change to Index is picked up.
            action(Index);
        });
        
        trigger.triggers.Add(entry);
    }

    public void SetDroppedAction(Action<int> action)
    {
        _dropped = action;
    }

    public void OnDrop(PointerEventData eventData)
    {
        var rect = GetComponent<RectTransform>();
        if (RectTransformUtility.RectangleContainsScreenPoint(rect, Input.mousePosition))
        {
            // SetDroppedAction must have been called before a drop lands here.
            _dropped(Index);
        }
    }

    public int GetHidenIndex()
    {
        return _hidenIndex;
    }
    
}
