/*
 * Runs the inventory tab of the book. It builds a scrollable grid of cells from the player's
 * inventory names and fills the cells with draggable items. Items move between cells and the
 * genius's equipped parts by drag and drop or through the put-on and put-off panels. Each move is
 * sent to the server through ConnectionController, and each successful reply goes through
 * ResetInventory, which reparses the player context, rebuilds the genius and reruns
 * SettingInventoryCells. Drags share the two dragged-item fields and the two placed flags: a drop
 * handler sets a flag, and a one-frame wait after the drag decides whether the item goes back.
 */
using System;
using System.Collections;
using Localization;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using Types = JSTP.Types;

public class InventoryLogicHandler : MonoBehaviour {

    /// <summary>
    /// Source of the tab-open and exit events that Awake subscribes to.
    /// </summary>
    [SerializeField]
    private BookController bookController;
    [SerializeField]
    private InventoryInputHandler inventoryInputHandler;
    [SerializeField]
    private GameObject _windowBackPanel;
    /// <summary>
    /// Its DropHandler takes equipped parts dropped outside any cell and unequips them; see Awake.
    /// </summary>
    [SerializeField]
    private GameObject _inventoryBackPanel;

    [SerializeField]
    private GameObject putOnButton;
    [SerializeField]
    private GameObject putOffButton;
    [SerializeField]
    private GameObject inventoryContent;
    [SerializeField]
    private GameObject infoContent;
    [SerializeField]
    private GameObject infoButton;
    [SerializeField]
    private GameObject backButton;
    [SerializeField]
    private GameObject infoScrollContent;

    [SerializeField]
    private GameObject _geniusDropArea;
    [SerializeField]
    private Transform _geniusPartsHolder;

    [SerializeField]
    private GameObject inventoryScrollContent;
    /// <summary>
    /// Parent for the copy of an equipped part while it is being dragged off the genius.
    /// </summary>
    [SerializeField]
    private GameObject inventoryCellPutOff;
    [SerializeField]
    private GameObject _inventoryItemPrefab;
    [SerializeField]
    private GameObject _inventoryCellPrefab;
    /// <summary>
    /// Index 0 is the left scroll arrow and index 1 the right, in the same order as the Arrows enum
    /// and as the scroll code uses them.
    /// </summary>
    [SerializeField]
    private GameObject[] _arrows;
    [SerializeField]
    private GameObject changeGeniusButton;

    /// <summary>
    /// Column k of the grid sits at x = firstXOffset + k * xOffset, with its upper cell at
    /// firstYOffset and its lower cell at secondYOffset; see SpawnCells.
    /// </summary>
    [SerializeField]
    private float firstXOffset;
    [SerializeField]
    private float xOffset;
    [SerializeField]
    private float firstYOffset;
    [SerializeField]
    private float secondYOffset;
    /// <summary>
    /// Indexed by ItemData.Skill to show which skill an item raises.
    /// </summary>
    [SerializeField]
    private Sprite[] skillSprites;

    private MainSceneController _main;
    private GameObject _background;
    private GameObject _iphoneXGeniusHolder;

    private bool _isPutOnOff = false;
    /// <summary>
    /// Non-null while a slide is running; arrow clicks do nothing until the slide ends and clears
    /// it.
    /// </summary>
    private Coroutine _swipingRoutine = null;
    /// <summary>
    /// The repeating slide started by hovering an arrow during a drag; either exit handler stops
    /// it.
    /// </summary>
    private Coroutine _arrowStandingRoutine = null;

    private GameObject _genius;
    /// <summary>
    /// Indexed by the cell Index that clicks and drops pass in. SpawnCells empties it and
    /// SpawnCellItems refills it.
    /// </summary>
    private GameObject[] _inventoryCells;
    /// <summary>
    /// Columns beyond the first four, (count - 8) / 2; sets how far right the grid may slide.
    /// </summary>
    private int _addedRows;
    private GameObject _clickedCell;
    /// <summary>
    /// Equipped part shown in the put-off panel, or null when no part is selected.
    /// </summary>
    private ItemData _clickedGeniusPart;

    /// <summary>
    /// Item dragged out of a cell, from its begin-drag action until the end-drag wait or
    /// ResetInventory clears it.
    /// </summary>
    private GameObject _dragingItemFromInventory = null;
    /// <summary>
    /// Copy of an equipped part dragged off the genius, created on the first drag event and read by
    /// the drop handlers.
    /// </summary>
    private GameObject _dragingItemFromGenius = null;

    /// <summary>
    /// A drop handler sets these flags when it takes the dragged item, so the end-drag wait leaves
    /// the item alone; the wait then clears them.
    /// </summary>
    private bool _itemFromInventoryPlaced = false;
    private bool _itemFromGeniusPlaced = false;

    private enum Arrows {
        LeftArrow,
        RightArrow
    }

    private GameController _gameController;

    /// <summary>
    /// Wires the book and input events to the handlers below and gives each drop area its action:
    /// the genius area and its part slots equip, and the inventory back panel unequips.
    /// </summary>
    private void Awake() {
        bookController.InventoryTabEvent += InventoryTabHandler;
        bookController.ExitEvent += ExitHandler;

        inventoryInputHandler.CloseItemInfoEvent += CloseItemInfo;
        inventoryInputHandler.PutOnEvent += PutOn;
        inventoryInputHandler.PutOffEvent += PutOff;
        inventoryInputHandler.ChooseEquippedItemEvent += GeniusClicked;
        inventoryInputHandler.DragingEquippedItemEvent += EquippedItemDragingProcess;
        inventoryInputHandler.DragEndForEquippedItemEvent += EquippedItemDragEnd;
        inventoryInputHandler.RightArrowEvent += RightArrowClickHandler;
        inventoryInputHandler.LeftArrowEvent += LeftArrowClickHandler;
        inventoryInputHandler.RightArrowEnterEvent += RightArrowEnterHandler;
        inventoryInputHandler.RightArrowExitEvent += RightArrowExitHandler;
        inventoryInputHandler.LeftArrowEnterEvent += LeftArrowEnterHandler;
        inventoryInputHandler.LeftArrowExitEvent += LeftArrowExitHandler;
        inventoryInputHandler.ChangeGeniusEvent += ChangeGeniusHandler;

        // Fills the scene references that the drop actions and handlers read.
        FindSceneObjects();

        //Set geniuse parts dorop actions
        _geniusDropArea.GetComponent<DropHandler>().SetDroppedAction(() => {
            AttachFlyingItemToGenius();
        });

        // Each body-part slot under _geniusPartsHolder takes the same drop action as the whole
        // genius area.
        for (int i = 0; i < _geniusPartsHolder.childCount; i++) {
            _geniusPartsHolder.GetChild(i).GetComponent<DropHandler>().SetDroppedAction(() => {
                AttachFlyingItemToGenius();
            });
        }

        _inventoryBackPanel.GetComponent<DropHandler>().SetDroppedAction(() => {
            if(_dragingItemFromGenius != null) {
                // Claims the drop before the server answers, so the end-drag wait does not put the
                // part back on the genius.
                _itemFromGeniusPlaced = true;

                ItemData itemData = _dragingItemFromGenius.GetComponent<InventoryItem>().ItemData;
                //update on server
                ConnectionController.Instance.UnequipItem(new Types.JSString(itemData.Name), (args, error) => {
                    Debug.Log("unequipItem cb: " + args);
                    if (error != null) {
                        Debug.Log("UnequipItem failed!");
                        // The part goes back on the genius, as after a drop on nothing.
                        _genius.GetComponent<Genius>().AddPart(_dragingItemFromGenius);
                        Destroy(_dragingItemFromGenius);
                    } else {
                        Analytics.CustomEvent("BookInventoryItemMoved");
                        MusicManager.Instance.ClothOff();
                        Destroy(_dragingItemFromGenius);
                        ResetInventory(args);
                    }
                });
            }
        });
    }

    /// <summary>
    /// Looks up scene objects by tag and fills only the fields that are still null, so repeated
    /// calls keep the earlier references.
    /// </summary>
    private void FindSceneObjects() {
        if (_main == null) {
            _main = GameObject.FindGameObjectWithTag("Main Scene").GetComponent<MainSceneController>();
        }
        if (_background == null) {
            _background = GameObject.FindGameObjectWithTag("Background");
        }
        if (_iphoneXGeniusHolder == null) {
            _iphoneXGeniusHolder = GameObject.FindGameObjectWithTag("IphoneX Genius Holder");
        }
        if (_gameController == null) {
            _gameController = GameController.Instance;
        }
        if (_genius == null) {
            _genius = GameObject.FindGameObjectWithTag("Genius");
        }
        if(_inventoryCells == null) {
            _inventoryCells = GameObject.FindGameObjectsWithTag("Inventory Cell");
        }
    }

    //EVENT HANDLERS

    private void InventoryTabHandler() {
        // Opening the tab rebuilds the grid from the current player context.
        MusicManager.Instance.Click();

        FindSceneObjects();

        // Clears any panel and cell tint left from the last visit before the cells are rebuilt.
        inventoryInputHandler.CloseItemInfo();
        StartCoroutine(SettingInventoryCells());
    }

    /// <summary>
    /// Puts the genius back under the background, keeping its local layout values rather than its
    /// world position, and centres it.
    /// </summary>
    private void ExitHandler() {
        _genius.transform.SetParent(_background.transform, false);
        _genius.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
    }

    /// <summary>
    /// Applies a server reply to the local player state and redraws everything that reads that
    /// state. Every successful equip, unequip and swap ends here.
    /// </summary>
    private void ResetInventory(Types.JSArray updatedInventory) {
        // The first element of the reply holds the updated player. Each field is parsed into
        // MyPlayerContext before the main scene and the genius read it.
        Types.JSObject arg = (Types.JSObject)updatedInventory[0];
        _gameController.MyPlayerContext.ParseEquipment((Types.JSObject)arg["equipment"]);
        _gameController.MyPlayerContext.ParseSumSkills((Types.JSArray)arg["sumSkills"]);
        //set skills
        _gameController.MyPlayerContext.ParseAttacks(arg);

        _gameController.MyPlayerContext.ParseHealth((Types.JSNumber)arg["maxHealth"]);
        _main.UpdatePlayerSkillsAndAttacks();
        
        CloseItemInfo();
        // The callers have already destroyed the dragged objects. Clearing the references ends the
        // drag state, so hovering an arrow no longer starts repeat slides.
        _dragingItemFromInventory = null;
        _dragingItemFromGenius = null;

        // Rebuilds the genius from the new equipped list, so a part taken off or put on shows at
        // once.
        _genius.GetComponent<Genius>().SetGenius(_gameController.MyPlayerContext.Equipped, (Character)_gameController.MyPlayerContext.GeniusIndex, false, false);
        // The reply may have grown the inventory, so the cells are set again before the items.
        StartCoroutine(SettingInventoryCells());
    }
    //EVENT HANDLERS END

    private bool SpawnCells(int itemCount) {
        // Returns true only when the cells were rebuilt, and the caller then waits a frame before
        // placing items. When the counts are equal, the existing cells and their items are kept.
        int cellCount = _inventoryCells.Length;
        if (cellCount == itemCount) {
            return false;
        }

        // The old cells go with their items, and the emptied cache makes SpawnCellItems look up
        // the new ones.
        foreach (GameObject cell in _inventoryCells) {
            Destroy(cell);
        }
        _inventoryCells = new GameObject[0];

        // More than eight items need scrolling, so the right arrow is shown.
        if(itemCount > 8) {
            _arrows[1].SetActive(true);
        }

        RectTransform parentRectTransform = inventoryScrollContent.GetComponent<RectTransform>();
        // The width restarts at zero and grows by xOffset for each column below.
        parentRectTransform.sizeDelta = new Vector2(0f, parentRectTransform.sizeDelta.y);

        int xIndex = 0;
        int index = 0;

        // Cells are created in columns of two, one at firstYOffset and one at secondYOffset, with
        // indices running top, bottom, next column. itemCount / 2 uses integer division, so an odd itemCount
        // gets one cell fewer than itemCount.
        while (xIndex < itemCount / 2) {
            // For 10 items this makes five columns: indices 0 and 1 in column 0, up to 8 and 9 in
            // column 4, with a content width of 5 * xOffset.
            GameObject cellInst = Instantiate(_inventoryCellPrefab, inventoryScrollContent.transform);
            cellInst.GetComponent<RectTransform>().anchoredPosition = new Vector2(firstXOffset + xIndex * xOffset, firstYOffset);
            InventoryCell inventoryCell = cellInst.GetComponent<InventoryCell>();
            inventoryCell.Index = index;
            // The lambda receives the cell's own Index, which CellClicked and PlaceDroppedItem use
            // to read _inventoryCells.
            inventoryCell.SetOnClickAction((int cellIndex) => {
                CellClicked(cellIndex);
            });
            inventoryCell.SetDroppedAction((int cellIndex) => {
                PlaceDroppedItem(cellIndex);
            });
            index++;
            
            GameObject cellInst1 = Instantiate(_inventoryCellPrefab, inventoryScrollContent.transform);
            cellInst1.GetComponent<RectTransform>().anchoredPosition = new Vector2(firstXOffset + xIndex * xOffset, secondYOffset);
            inventoryCell = cellInst1.GetComponent<InventoryCell>();
            inventoryCell.Index = index;
            inventoryCell.SetOnClickAction((int cellIndex) => {
                CellClicked(cellIndex);
            });
            inventoryCell.SetDroppedAction((int cellIndex) => {
                PlaceDroppedItem(cellIndex);
            });
            // The content is widened once per column, after that column's second cell.
            parentRectTransform.sizeDelta = new Vector2(parentRectTransform.sizeDelta.x + xOffset, parentRectTransform.sizeDelta.y);
            xIndex++;
            index++;
        }

        return true;
    }

    /// <summary>
    /// Places one draggable item in each cell whose inventory slot is filled. Each item's drag
    /// start and end are wired into the shared drag state.
    /// </summary>
    private void SpawnCellItems(string[] items) {
        // When the counts were unchanged, the cache still holds the live cells and is kept.
        if (_inventoryCells.Length == 0) {
            _inventoryCells = GameObject.FindGameObjectsWithTag("Inventory Cell");
        }

        int itemCount = items.Length;
        // The item in every cell is cleared first, because each server reply reruns this and the
        // old items no longer match the inventory.
        for (int i = 0; i < _inventoryCells.Length; i++) {
            if (_inventoryCells[i].transform.childCount > 0) {
                Destroy(_inventoryCells[i].transform.GetChild(0).gameObject);
            }
        }

        for (int i = 0; i < itemCount; i++) {
            // Inventory slot i goes to cell i. Entries equal to String.Empty get no item, so their
            // cells stay empty.
            if (items[i] != String.Empty) {
                GameObject item = Instantiate(_inventoryItemPrefab, _inventoryCells[i].transform);
                item.GetComponent<InventoryItem>().SetItem(items[i], _gameController.MyPlayerContext.GeniusIndex);
                // Begin-drag records the flying item so the drop handlers know what was dropped.
                item.GetComponent<InventoryItem>().SetBeginDragAction((GameObject itemInTheAir) => {
                    _dragingItemFromInventory = itemInTheAir;
                });

                // The action handed back by the item runs only if no drop claimed the item, after
                // a one-frame wait.
                item.GetComponent<InventoryItem>().SetEndDragAction((Action action) => {
                    StartCoroutine(WaitingForInventoryItemInTheAirParent(action));
                });
            }
        }
    }

    /// <summary>
    /// Rebuilds the cells if the item count changed, then refills them from
    /// MyPlayerContext.Inventory.
    /// </summary>
    private IEnumerator SettingInventoryCells() {
        
        string[] items = _gameController.MyPlayerContext.Inventory;

        // 12 items give 2 and 8 give 0. Below eight the value is negative: 5 items give -1,
        // because integer division rounds toward zero, so the right slide never starts from x 0.
        _addedRows = ((items.Length - 8) / 2);
        if (SpawnCells(items.Length)) {
            // Destroy in Unity takes effect only at the end of the frame. Waiting a frame keeps
            // SpawnCellItems' tag lookup from finding the old cells.
            yield return null;
        }

        //destroy items
        
        SpawnCellItems(items);
    }

    /// <summary>
    /// After an item from a cell is released, a drop handler gets one frame to set
    /// _itemFromInventoryPlaced. If no handler set it, the item's own return action runs.
    /// </summary>
    private IEnumerator WaitingForInventoryItemInTheAirParent(Action action) {
        yield return null; //waiting if the item is dropped to DropArea
        if (!_itemFromInventoryPlaced) {
            action();
            // Only the unclaimed path clears the reference here. A claimed item is cleared by
            // ResetInventory after the server answers.
            _dragingItemFromInventory = null;
        }
        else {
            _itemFromInventoryPlaced = false;
        }
    }

    /// <summary>
    /// The same one-frame check for a part dragged off the genius. The action passed by
    /// EquippedItemDragEnd puts the part back.
    /// </summary>
    private IEnumerator WaitingForGeniusItemInTheAirParent(Action action) {
        yield return null; //waiting if the item is dropped to DropArea
        if (!_itemFromGeniusPlaced) {
            action();
        }
        else {
            _itemFromGeniusPlaced = false;
        }
    }

    /// <summary>
    /// Cell drop action. A drop from another cell asks the server to swap the two cells. A drop of
    /// a part dragged off the genius asks the server to unequip it into this cell.
    /// </summary>
    private void PlaceDroppedItem(int cellIndex) {
        if (_dragingItemFromInventory != null) {
            //first case droping from inventory to inventory with swapping
            _itemFromInventoryPlaced = true;
            // The source cell comes from the item, so the swap request names both cells.
            int lastParentCellIndex = _dragingItemFromInventory.GetComponent<InventoryItem>().GetLastParentCellIndex();
            
            ConnectionController.Instance.SwapItems(new Types.JSNumber(cellIndex), new Types.JSNumber(lastParentCellIndex), (args, error) => {
                Debug.Log("swapItems cb: " + args);
                if (error != null) {
                    Debug.Log("SwapItems failed!");
                    // The end of the drag runs again, now with no drop, so the item goes back to its
                    // cell.
                    _dragingItemFromInventory.GetComponent<InventoryItem>().IdleState();
                } else {
                    Analytics.CustomEvent("BookInventoryItemMoved");
                    Destroy(_dragingItemFromInventory);
                    ResetInventory(args);
                }
            });
        }
        //second case genius to inventory with adding
        else if (_dragingItemFromGenius != null) {
            // Claims the drop so the end-drag wait does not put the part back on the genius.
            _itemFromGeniusPlaced = true;

            ItemData itemData = _dragingItemFromGenius.GetComponent<InventoryItem>().ItemData;
            //update on server
            ConnectionController.Instance.UnequipItemTo(new Types.JSString(itemData.Name), new Types.JSNumber(cellIndex), (args, error) => {
                Debug.Log("unequipItemTo cb: " + args);
                if (error != null) {
                    Debug.Log("UnequipItemTo failed!");
                    // The part goes back on the genius, as after a drop on nothing.
                    _genius.GetComponent<Genius>().AddPart(_dragingItemFromGenius);
                    Destroy(_dragingItemFromGenius);
                } else {
                    Analytics.CustomEvent("BookInventoryItemMoved");
                    MusicManager.Instance.ClothOff();
                    Destroy(_dragingItemFromGenius);
                    ResetInventory(args);
                }
            });
        }
    }

    /// <summary>
    /// Drop action of the genius area, which equips only items dragged from a cell. A part dragged
    /// off the genius and dropped back on it is not handled here, so its placed flag stays false
    /// and the end-drag wait puts it back.
    /// </summary>
    private void AttachFlyingItemToGenius() {
        //first case droping item from inventory
        if (_dragingItemFromInventory != null) {
            _itemFromInventoryPlaced = true;
            string itemName = _dragingItemFromInventory.GetComponent<InventoryItem>().ItemData.Name;
            // The flying copy is removed before the request is sent. On success, ResetInventory
            // rebuilds the cells and the genius from the reply.
            Destroy(_dragingItemFromInventory);
            //update on server
            ConnectionController.Instance.EquipItem(new Types.JSString(itemName), (args, error) => {
                Debug.Log("equipItem cb: " + args);
                if (error != null) {
                    Debug.Log("EquipItem failed!");
                } else {
                    Analytics.CustomEvent("BookInventoryItemMoved");
                    MusicManager.Instance.ClothOn();
                    ResetInventory(args);
                    
                }
            });
        }
    }

    /// <summary>
    /// Selects a cell and fills the put-on panel with its item's details.
    /// </summary>
    private void CellClicked(int cellIndex) {
        GameObject clickedCell = _inventoryCells[cellIndex];
        // Clicking the selected cell again only clears the selection.
        if(clickedCell == _clickedCell) {
            CloseItemInfo();
            return;
        }

        CloseItemInfo();

        // For an empty cell the selection is only cleared, and the panel stays hidden.
        if (clickedCell.transform.childCount > 0) {
            GameObject item = clickedCell.transform.GetChild(0).gameObject;
            ItemData itemData = item.GetComponent<InventoryItem>().ItemData;

            // Green marks the selected cell until CloseItemInfo turns it white again.
            clickedCell.GetComponent<Image>().color = Color.green;
            putOnButton.SetActive(true);
            // The panel layout is read by child index: child 1 is the name, child 2 the skill icon
            // with the value text as its child, and child 3 the description.
            putOnButton.transform.GetChild(1).gameObject.GetComponent<Text>().text = itemData.GetLocalizedName();
            putOnButton.transform.GetChild(2).GetChild(0).gameObject.GetComponent<Text>().text = "+" + itemData.Value;
            putOnButton.transform.GetChild(2).gameObject.GetComponent<Image>().sprite = skillSprites[itemData.Skill];
            putOnButton.transform.GetChild(3).gameObject.GetComponent<Text>().text = itemData.GetLocalizedDescription();
            _clickedCell = clickedCell;
        }
    }

    /// <summary>
    /// Shows the put-off panel for the part clicked on the genius and remembers it for PutOff.
    /// </summary>
    private void GeniusClicked(int partIndex) {
        InventoryItem equippedItem = _genius.GetComponent<Genius>().ItemToDragOff(1, (BodyPart)partIndex);
        CloseItemInfo();

        // Casting to object compares the plain reference and skips UnityEngine.Object's overloaded
        // equality.
        if ((object)equippedItem != null) {
            ItemData itemData = equippedItem.ItemData;

            putOffButton.SetActive(true);
            putOffButton.transform.GetChild(1).gameObject.GetComponent<Text>().text = itemData.GetLocalizedName();
            putOffButton.transform.GetChild(2).GetChild(0).gameObject.GetComponent<Text>().text = "+" + itemData.Value;
            putOffButton.transform.GetChild(2).gameObject.GetComponent<Image>().sprite = skillSprites[itemData.Skill];
            putOffButton.transform.GetChild(3).gameObject.GetComponent<Text>().text = itemData.GetLocalizedDescription();

            _clickedGeniusPart = itemData;
        }
    }

    /// <summary>
    /// Called for each drag event on an equipped part.
    /// </summary>
    private void EquippedItemDragingProcess(int partIndex) {
        // Only the first event of a drag creates the copy; later events only move it.
        if (_dragingItemFromGenius == null) {
            InventoryItem equippedItem = _genius.GetComponent<Genius>().ItemToDragOff(1, (BodyPart)partIndex);
            if ((object)equippedItem != null) {
                ItemData itemData = equippedItem.ItemData;
                _dragingItemFromGenius = Instantiate(_inventoryItemPrefab, inventoryCellPutOff.transform);

                // The part leaves the genius for the drag. EquippedItemDragEnd, or a failed server
                // call, puts it back with AddPart.
                _genius.GetComponent<Genius>().PutOffItem(itemData.Name);

                _dragingItemFromGenius.GetComponent<InventoryItem>().SetItem(itemData.Name, _gameController.MyPlayerContext.GeniusIndex);
                // The copy's drag handlers are called directly with no event data, since the input
                // arrives on the genius rather than on the item.
                _dragingItemFromGenius.GetComponent<InventoryItem>().OnBeginDrag(null);
            }
        }

        if (_dragingItemFromGenius != null) {
            _dragingItemFromGenius.GetComponent<InventoryItem>().OnDrag(null);
        }
    }

    private void EquippedItemDragEnd(int partIndex) {
        if (_dragingItemFromGenius != null) {
            _dragingItemFromGenius.GetComponent<InventoryItem>().OnEndDrag(null);
            // The action restores the part and destroys the copy, but only if no drop claimed the
            // part within a frame.
            StartCoroutine(WaitingForGeniusItemInTheAirParent(() => {
                _genius.GetComponent<Genius>().AddPart(_dragingItemFromGenius);
                Destroy(_dragingItemFromGenius);

            }));
        }
    }

    /// <summary>
    /// Equips the item in the selected cell. CellClicked sets _clickedCell only for a cell holding
    /// an item, so child 0 is that item.
    /// </summary>
    private void PutOn() {
        MusicManager.Instance.Click();
        if (_clickedCell != null) {
            MusicManager.Instance.ClothOn();
            string name = _clickedCell.transform.GetChild(0).GetComponent<InventoryItem>().ItemData.Name;
            //update on server
            ConnectionController.Instance.EquipItem(new Types.JSString(name), (args, error) => {
                Debug.Log("equipItem cb: " + args);
                if (error != null) {
                    Debug.Log("EquipItem failed!");
                } else {
                    Analytics.CustomEvent("BookInventoryItemMoved");
                    MusicManager.Instance.ClothOn();
                    ResetInventory(args);
                    
                }
            });
        }
    }

    /// <summary>
    /// Unequips the part selected by GeniusClicked, without choosing a target cell.
    /// </summary>
    private void PutOff() {
        MusicManager.Instance.Click();
        if (_clickedGeniusPart != null) {
            MusicManager.Instance.ClothOff();
            //update on server
            ConnectionController.Instance.UnequipItem(new Types.JSString(_clickedGeniusPart.Name), (args, error) => {
                Debug.Log("unequipItem cb: " + args);
                if (error != null) {
                    Debug.Log("UnequipItem failed!");
                } else {
                    Analytics.CustomEvent("BookInventoryItemMoved");
                    MusicManager.Instance.ClothOff();
                    ResetInventory(args);
                    
                }
            });
        }
    }

    /// <summary>
    /// Hides both panels and clears both selections. It runs before every new selection and after
    /// each server reply, so at most one panel is shown.
    /// </summary>
    private void CloseItemInfo() {
        putOnButton.SetActive(false);
        putOffButton.SetActive(false);

        if (_clickedCell != null) {
            _clickedCell.GetComponent<Image>().color = Color.white;
        }

        _clickedCell = null;
        _clickedGeniusPart = null;
    }

    /// <summary>
    /// Asks for confirmation before a character change. Below level 3 it only shows a notice.
    /// </summary>
    private void ChangeGeniusHandler() {
        MusicManager.Instance.Click();

        LocalizationManager lM = LocalizationManager.Instance;
        if (_gameController.MyPlayerContext.Level < 3) {
            DialogBox.Create(lM.GetLocalizedValue("changeCharNotification"), lM.GetLocalizedValue("changeCharAfterLevel"), null);

            return;
        }

        // After the free change has been used, the dialog shows the gem price and confirms into
        // ChangeGenius. Otherwise it confirms into ChangeGeniusFree.
        if (_gameController.MyPlayerContext.ResetCharUsed) {
            DialogBox.Create(lM.GetLocalizedValue("changeCharNotification"), lM.GetLocalizedValue("changeCharHint"),
                AdditionalNumbersInfo.AdditionalPrices.CharReset + " " + lM.GetLocalizedValue("xGems"), ChangeGenius, true, null);
        } else {
            DialogBox.Create(lM.GetLocalizedValue("changeCharNotification"), lM.GetLocalizedValue("changeCharHintFree"),
                    lM.GetLocalizedValue("reset"), ChangeGeniusFree, true, null);
        }
    }

    private void ChangeGeniusFree() {
        // An opponent search is cancelled first. The character changes only if the cancel
        // succeeds, and the music goes back from battle to menu.
        if (_gameController.IsSearching) {
            ConnectionController.Instance.CancelOpponentSearching((args, error) => {
                if (error == null) {
                    _gameController.IsSearching = false;

                    MusicManager.Instance.StopBattleMusic();
                    MusicManager.Instance.MenuMusic();
                    Analytics.CustomEvent("BookChangeHeroConfirmed", new System.Collections.Generic.Dictionary<string, object> {
                        {"Paid", false }
                    });
                    _gameController.ChangeCharacter();
                }
            });
        } else {
            Analytics.CustomEvent("BookChangeHeroConfirmed", new System.Collections.Generic.Dictionary<string, object> {
                        {"Paid", false }
                    });
            _gameController.ChangeCharacter();
        }
    }

    private void ChangeGenius() {
        LocalizationManager lM = LocalizationManager.Instance;
        // The gem count is checked locally against the price. With too few gems, the player is
        // offered a way to buy more.
        if (_gameController.MyPlayerContext.Gems >= AdditionalNumbersInfo.AdditionalPrices.CharReset) {
            Analytics.CustomEvent("BookChangeHeroConfirmed", new System.Collections.Generic.Dictionary<string, object> {
                        {"Paid", true }
                    });
            _gameController.ChangeCharacter();
        } else {
            DialogBox.Create(lM.GetLocalizedValue("notification"), lM.GetLocalizedValue("notEnoughGems"),
            lM.GetLocalizedValue("buyMore"), _main.GoBuyGems, true, null);

        }
    }

    //RENDERING
    private void RightArrowClickHandler() {

        // Slides the grid 185 units left to show further columns, unless a slide is running or the
        // right end is reached.
        RectTransform inventoryContRect = inventoryScrollContent.GetComponent<RectTransform>();
        if (_swipingRoutine == null) {
            // With _addedRows 2 the limit is -186. Starting from x 0, the grid slides to -185,
            // then to -370, and then stops.
            if (inventoryContRect.anchoredPosition.x > -185f * _addedRows + 184f) {
                _swipingRoutine = StartCoroutine(GoingRight(inventoryContRect));
                // After a move right, the left arrow has somewhere to go, so it is shown.
                _arrows[0].SetActive(true);
            }
        }
    }

    private void LeftArrowClickHandler() {

        RectTransform inventoryContRect = inventoryScrollContent.GetComponent<RectTransform>();
        if (_swipingRoutine == null) {
            // From -370 the grid slides to -185, then to 0, and then stops, because 0 is not below
            // -184.
            if (inventoryContRect.anchoredPosition.x < -184f) {
                _swipingRoutine = StartCoroutine(GoingLeft(inventoryContRect));
                _arrows[1].SetActive(true);
            }
        }
    }

    /// <summary>
    /// Hovering an arrow only starts repeat slides while an item is being dragged, so a dragged
    /// item can reach hidden cells.
    /// </summary>
    private void RightArrowEnterHandler() {
        if (_arrowStandingRoutine == null) {
            if (_dragingItemFromInventory != null || _dragingItemFromGenius != null) {
                _arrowStandingRoutine = StartCoroutine(ArrowStanding(Arrows.RightArrow));
            }
        }
    }

    private void RightArrowExitHandler() {
        if (_arrowStandingRoutine != null) {
            StopCoroutine(_arrowStandingRoutine);
            _arrowStandingRoutine = null;
        }
    }

    private void LeftArrowEnterHandler() {
        if (_arrowStandingRoutine == null) {
            if (_dragingItemFromInventory != null || _dragingItemFromGenius != null) {
                _arrowStandingRoutine = StartCoroutine(ArrowStanding(Arrows.LeftArrow));
            }
        }
    }

    private void LeftArrowExitHandler() {
        if (_arrowStandingRoutine != null) {
            StopCoroutine(_arrowStandingRoutine);
            _arrowStandingRoutine = null;
        }
    }

    /// <summary>
    /// Repeats the arrow's click every half second until an exit handler or the end of a slide
    /// stops the loop.
    /// </summary>
    private IEnumerator ArrowStanding(Arrows arrow) {
        var waiter = new WaitForSeconds(0.5f);

        while (true) {
            yield return waiter;
            if (arrow == Arrows.RightArrow) {
                RightArrowClickHandler();
            } else {
                LeftArrowClickHandler();
            }
        }
    }

    /// <summary>
    /// Lerps the content 185 units right over about 1/speed, so 0.2 seconds. At 60 frames a second,
    /// t grows by about 0.083 per frame.
    /// </summary>
    private IEnumerator GoingLeft(RectTransform inventoryContRect) {
        float startPos = inventoryContRect.anchoredPosition.x;
        float targetPos = startPos + 185f;

        float currPos = 0;
        
        float speed = 5f;
        while (currPos < 1f) {
            
            inventoryContRect.anchoredPosition = new Vector2(Mathf.Lerp(startPos, targetPos, currPos),
                inventoryContRect.anchoredPosition.y);


            currPos += speed * Time.deltaTime;

            yield return null;
        }

        // The last lerp step may stop short of t = 1, so the position is set exactly to the
        // target.
        inventoryContRect.anchoredPosition = new Vector2(targetPos, inventoryContRect.anchoredPosition.y);
        _swipingRoutine = null;

        // At the left end the left arrow hides and the repeat loop stops.
        if (inventoryContRect.anchoredPosition.x > -184f) {
            _arrows[0].SetActive(false);
            LeftArrowExitHandler();
        }
    }

    /// <summary>
    /// Mirror of GoingLeft, moving the content 185 units left.
    /// </summary>
    private IEnumerator GoingRight(RectTransform inventoryContRect) {
        float startPos = inventoryContRect.anchoredPosition.x;
        float targetPos = startPos - 185f;

        float currPos = 0;

        float speed = 5f;
        while (currPos < 1f) {

            inventoryContRect.anchoredPosition = new Vector2(Mathf.Lerp(startPos, targetPos, currPos), 
                inventoryContRect.anchoredPosition.y);


            currPos += speed * Time.deltaTime;

            yield return null;
        }

        inventoryContRect.anchoredPosition = new Vector2(targetPos, inventoryContRect.anchoredPosition.y);
        _swipingRoutine = null;

        // At the right end, for example -370 when _addedRows is 2, the right arrow hides and the
        // repeat loop stops.
        if (inventoryContRect.anchoredPosition.x < -185f * _addedRows + 184f) {
            _arrows[1].SetActive(false);
            RightArrowExitHandler();
        }
    }
}
