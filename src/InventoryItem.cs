/*
 * Shows one draggable inventory item: SetItem must run first, because it loads ItemData and sets
 * the icon, level badge and hand markers. On drag start, DragState hides the markers, records the
 * parent cell and its Index, moves the item to the root and stops it blocking raycasts. On drag
 * end, IdleState passes a restore action to the end-drag callback, and that callback decides when,
 * or whether, the item gets its markers and parent back.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InventoryItem : MonoBehaviour, IDragHandler, IEndDragHandler, IBeginDragHandler
{
    public ItemData ItemData { get; private set; }
    public Sprite Sprite => ItemData.GetSprite(_character, false);
    public Sprite MirrorSprite => ItemData.GetSprite(_character, true);
    public bool HasMirrorSprite => ItemData.HasMirror;
        
    [SerializeField] private GameObject _rightHand;
    [SerializeField] private GameObject _leftHand;
    [SerializeField] private GameObject _level;
    [SerializeField] private Sprite[] _levels;
    
    private Action<GameObject> _dragStarted;
    private Action<Action> _dragEnded;
    
    private Transform _lastParentCell;
    private int _lastParentCellIndex;
    private Character _character;


    public bool SetItem(string itemName, int genIndex)
    {
        ItemData = ItemsInfo.GetItemInfo(itemName);
        // genIndex is cast directly to Character and then used to pick which character's sprites
        // Sprite and MirrorSprite load.
        _character = (Character)genIndex;
        GetComponent<Image>().sprite = ItemData.GetIconSprite();
        // Level is 1-based here, so Level 1 uses _levels[0], and a Level of 0 or above the array
        // length throws.
        _level.GetComponent<Image>().sprite = _levels[ItemData.Level - 1];

        // Markers are only switched on here, never off, and body parts other than hands show none.
        switch (ItemData.BodyPart)
        {
            case BodyPart.LeftHand:
                _leftHand.SetActive(true);
                break;
            case BodyPart.RightHand:
                _rightHand.SetActive(true);
                break;
            case BodyPart.TwoHanded:
                _leftHand.SetActive(true);
                _rightHand.SetActive(true);
                break;
        }
        
        return true;
    }

    public void SetBeginDragAction(Action<GameObject> action)
    {
        _dragStarted = action;
    }

    public void SetEndDragAction(Action<Action> action)
    {
        _dragEnded = action;
    }

    public int GetLastParentCellIndex()
    {
        return _lastParentCellIndex;
    }

    public void DragState()
    {
        _level.SetActive(false);
        _leftHand.SetActive(false);
        _rightHand.SetActive(false);
        
        _lastParentCell = transform.parent;
        
        // If the parent is not a cell, _lastParentCellIndex keeps the value from the previous
        // drag.
        var cell = _lastParentCell.GetComponent<InventoryCell>();
        
        if (cell != null)
        {
            _lastParentCellIndex = cell.Index;
        }
        
        // Reparenting to the root takes the item out of the cell, so it can move freely over the
        // whole UI.
        transform.SetParent(transform.root);
        _dragStarted?.Invoke(gameObject);
        // With raycasts off, the cell under the pointer receives OnDrop instead of this item.
        GetComponent<Image>().raycastTarget = false;
    }

    public void IdleState()
    {
        // If no end-drag callback is set, the restore action never runs and the item stays under
        // the root with its markers hidden. Raycasts are re-enabled in either case.
        _dragEnded?.Invoke(() =>
        {
            _level.SetActive(true);

            switch (ItemData.BodyPart)
            {
                case BodyPart.LeftHand:
                    _leftHand.SetActive(true);
                    break;
                case BodyPart.RightHand:
                    _rightHand.SetActive(true);
                    break;
                case BodyPart.TwoHanded:
                    _leftHand.SetActive(true);
                    _rightHand.SetActive(true);                
                    break;
            }
            
            if (_lastParentCell != null)
            {
                transform.SetParent(_lastParentCell);
            }
            // Snaps the item to its parent's origin, centring it in the cell it returned to.
            transform.localPosition = Vector3.zero;
        });
        GetComponent<Image>().raycastTarget = true;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        DragState();
    }

    public void OnDrag(PointerEventData eventData)
    {
        // Tracks the mouse in screen coordinates.
        transform.position = Input.mousePosition;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        IdleState();
    }
}
