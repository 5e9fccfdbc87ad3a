/*
 * Builds one entry of the inventory shop. It places two copies of the item prefab in the given
 * holder, a row of progress segments, experience and price labels, and a confirm button that
 * slides in above a tagged back panel. Buying first checks gems locally, then ConfirmPurchase
 * sends the item name through ConnectionController. On a reply, equipment, health, attacks, level,
 * skills, gems and optional achievements are parsed into the player context, and
 * ShopInventoryController is asked to reset its views. SetItemBox must run first, because the
 * other members depend on the fields it sets.
 */
using UnityEngine;
using UnityEngine.UI;
using JSTP;
using JSTP.Types;
using JSTP.Constants;
using UnityEngine.Analytics;
using System.Collections.Generic;
using Localization;

public class ShopInventoryBox : MonoBehaviour
{
    [SerializeField] private GameObject itemName;
    [SerializeField] private GameObject itemProgress;
    [SerializeField] private GameObject itemDescription;
    [SerializeField] private GameObject plusExperience;
    [SerializeField] private GameObject buyItemButton;
    [SerializeField] private GameObject confirmButton;

    /// <summary>
    /// First child of the item holder, shown while an item is being dragged or when the box is
    /// selected.
    /// </summary>
    private GameObject _selectedPanel;
    private GameObject _item;
    private GameObject _backPanelForConfirm;
    private ItemData _itemData;
    private ShopInventoryController _shopInventoryController;
    private GameObject _itemHolder;
    private int _itemExp;
    /// <summary>
    /// Set by ActivateSelectedPanel so the end-drag handler leaves the panel visible once. The
    /// handler then clears it.
    /// </summary>
    private bool _selectedPanelForcedToBeActive;

    /// <summary>
    /// steps gives each progress segment's width multiplier and label, and activeStepsNumber is how
    /// many segments start filled. isLast shows the panel, hides child 3, fills one extra segment
    /// and hides the buy controls.
    /// </summary>
    public void SetItemBox(ShopInventoryController shopInventoryController, GameObject itemHolder, GameObject inventoryItem, GameObject progressStep, int[] steps, int activeStepsNumber, ItemData iData, bool isLast = false)
    {
        _shopInventoryController = shopInventoryController;
        _itemHolder = itemHolder;
        _itemData = iData;

        _selectedPanel = _itemHolder.transform.GetChild(0).gameObject;

        _item = Instantiate(inventoryItem, _itemHolder.transform);
        _item.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 0.5f);
        _item.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
        _item.GetComponent<InventoryItem>().SetItem(_itemData.Name, GameController.Instance.MyPlayerContext.GeniusIndex);

        // The second copy is created after _item, so it sits above it in sibling order. Only this
        // copy gets the drag callbacks.
        GameObject alwaysOnTopItem = Instantiate(inventoryItem, _itemHolder.transform);
        alwaysOnTopItem.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 0.5f);
        alwaysOnTopItem.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
        alwaysOnTopItem.GetComponent<InventoryItem>().SetItem(_itemData.Name, GameController.Instance.MyPlayerContext.GeniusIndex);

        // Moves the selected panel above both item copies in drawing order.
        _selectedPanel.transform.SetAsLastSibling();

        alwaysOnTopItem.GetComponent<InventoryItem>().SetBeginDragAction((GameObject itemInTheAir) =>
        {
            _selectedPanel.SetActive(true);
            _shopInventoryController.SetDraggingItemBox(gameObject);
        });

        // The action passed in is invoked first, and then the panel is put back on top. It is
        // hidden unless ActivateSelectedPanel forced it on during the drag.
        alwaysOnTopItem.GetComponent<InventoryItem>().SetEndDragAction((action) =>
        {
            action.Invoke();
            _selectedPanel.transform.SetAsLastSibling();

            if (!_selectedPanelForcedToBeActive)
            {
                _selectedPanel.SetActive(false);
            }
            else
            {
                _selectedPanelForcedToBeActive = false;
            }
        });

        if (isLast == true)
        {
            _selectedPanel.SetActive(true);
            transform.GetChild(3).gameObject.SetActive(false);
            // For example, with 3 steps and activeStepsNumber 2, isLast raises it to 3, so every
            // segment is filled.
            activeStepsNumber += 1;
        }

        // Segments are built only while child 1 of this box has no children.
        if (transform.GetChild(1).childCount == 0)
        {
            GameObject previousStep = null;
            float stepX = 0;

            for (int i = 0; i < steps.Length; i++)
            {
                GameObject step = Instantiate(progressStep, itemProgress.transform);
                // Each segment's base width is multiplied by steps[i], and its number is appended
                // to the existing label text.
                step.GetComponent<RectTransform>().sizeDelta = new Vector2(step.GetComponent<RectTransform>().sizeDelta.x * steps[i], step.GetComponent<RectTransform>().sizeDelta.y);
                step.transform.GetChild(1).GetComponent<Text>().text += steps[i].ToString();
                if (activeStepsNumber > i)
                {
                    step.transform.GetChild(0).gameObject.SetActive(true);
                }
                // stepX is the centre of each segment laid end to end. With a base width of 20 and
                // steps {1,2}, the first segment is 20 wide and centred at 10, and the second is
                // 40 wide and centred at 10+10+20 = 40.
                if (i == 0)
                {
                    stepX += step.GetComponent<RectTransform>().sizeDelta.x / 2;
                }
                else
                {
                    stepX += previousStep.GetComponent<RectTransform>().sizeDelta.x / 2 + step.GetComponent<RectTransform>().sizeDelta.x / 2;
                }
                step.GetComponent<RectTransform>().anchoredPosition = new Vector2(stepX, step.GetComponent<RectTransform>().anchoredPosition.y);
                previousStep = step;
            }
        }

        // Rounds to the nearest whole number. For example, a multiplier of 0.3 and a price of 25
        // give 7.5+0.5 = 8.0, which is cast to 8.
        _itemExp = (int)(ItemsInfo.itemsExp[_itemData.Skill] * _itemData.Price + 0.5f);

        plusExperience.GetComponent<Text>().text = "+" + _itemExp;
        buyItemButton.transform.GetChild(0).GetComponent<Text>().text = _itemData.Price.ToString();

        // The price turns red when it is above the current gems. This class does not reset the
        // colour afterwards.
        if (_itemData.Price > GameController.Instance.MyPlayerContext.Gems)
        {
            buyItemButton.transform.GetChild(0).GetComponent<Text>().color = new Color(0.88f, 0, 0);
        }

        confirmButton.transform.GetChild(2).gameObject.GetComponent<Text>().text = _itemData.Price.ToString();

        if (isLast == true)
        {
            plusExperience.SetActive(false);
            buyItemButton.SetActive(false);
            confirmButton.SetActive(false);
        }

        // The name and description come from the instantiated item's own ItemData, not from
        // _itemData.
        ItemData itemData = _item.GetComponent<InventoryItem>().ItemData;
        itemName.GetComponent<Text>().text = itemData.GetLocalizedName();
        itemDescription.GetComponent<Text>().text = itemData.GetLocalizedDescription();

        // FindGameObjectWithTag only finds active objects, so the back panel must be active when
        // this runs.
        _backPanelForConfirm = GameObject.FindGameObjectWithTag("Confirm Button Back Panel");
    }

    public GameObject GetItemHolder()
    {
        return _itemHolder;
    }

    public GameObject GetItem()
    {
        return _item;
    }

    public InventoryItem GetInventoryItem()
    {
        return _item.GetComponent<InventoryItem>();
    }

    public void ActivateSelectedPanel()
    {
        _selectedPanel.SetActive(true);
        _selectedPanelForcedToBeActive = true;
    }

    public void DeactivateSelectedPanel()
    {
        _selectedPanel.SetActive(false);
    }

    public int GetItemExp()
    {
        return _itemExp;
    }

    /// <summary>
    /// Fills the first unfilled segment as a half-transparent preview. MinusItemProgress undoes it
    /// by finding a fill whose alpha is near 0.5.
    /// </summary>
    public void PlusItemProgress()
    {
        Transform itemProgressTransform = itemProgress.transform;

        for (int i = 0; i < itemProgressTransform.childCount; i++)
        {
            GameObject progressStep = itemProgressTransform.GetChild(i).GetChild(0).gameObject;
            if (progressStep.activeSelf == false)
            {
                progressStep.SetActive(true);
                progressStep.GetComponent<Image>().color = new Color(1, 1, 1, 0.5f);
                break;
            }
        }
    }

    public void MinusItemProgress()
    {
        Transform itemProgressTransform = itemProgress.transform;

        for (int i = 0; i < itemProgressTransform.childCount; i++)
        {
            GameObject progressStep = itemProgressTransform.GetChild(i).GetChild(0).gameObject;
            // Uses a tolerance because float alpha values are being compared.
            if (Mathf.Abs(progressStep.GetComponent<Image>().color.a - 0.5f) < 0.01f)
            {
                progressStep.SetActive(false);
                progressStep.GetComponent<Image>().color = new Color(1, 1, 1, 1);
                break;
            }
        }
    }

    /// <summary>
    /// If gems are short, a dialog offers to open the gems menu through GoBuyGems. Otherwise, this
    /// box is first selected through the controller, unless its holder already shows the selected
    /// sprite or is coloured green. The confirm button is then moved under the back panel and slid
    /// in.
    /// </summary>
    public void BuyItem()
    {
        MusicManager.Instance.Click();
        if (_itemData.Price > GameController.Instance.MyPlayerContext.Gems)
        {
            LocalizationManager locmanager = LocalizationManager.Instance;
            DialogBox.Create(
                locmanager.GetLocalizedValue("notification"),
                locmanager.GetLocalizedValue("notEnoughGems"),
                locmanager.GetLocalizedValue("buyMore"),
                GoBuyGems, true, null
            );
        }
        else
        {
            if (_item.transform.parent.gameObject.GetComponent<Image>().sprite.name != "inventoryBarCellSelected")
            {
                ShopInventoryController shopInventoryController = GameObject.FindGameObjectWithTag("Shop Inventory Controller").GetComponent<ShopInventoryController>();
                if (_itemHolder.GetComponent<Image>().color != Color.green)
                {
                    shopInventoryController.ItemHolderClick(gameObject, false);
                }
            }
            _backPanelForConfirm.SetActive(true);
            confirmButton.transform.SetParent(_backPanelForConfirm.transform);
            confirmButton.SetActive(true);
            StartCoroutine(MoveInConfirm());
        }
    }

    public void ConfirmPurchase()
    {
        Analytics.CustomEvent("ShopItemsBuyConfirmed");

        // On error, only a log line is written. ResetBottom runs afterwards in both cases.
        ConnectionController.Instance.BuyItem(new JSString(_itemData.Name),

            (JSArray args, JSTPError error) =>
            {
                if (error != null)
                {
                    Debug.Log("BuyItem failed!");
                }
                else
                {
                    Debug.Log("Buyitem: " + args);
                    // The reply's first element is an object whose fields update the player
                    // context. gems is cast to int before SetGems is called.
                    JSObject arg = (JSObject)args[0];

                    GameController controller = GameController.Instance;
                    controller.MyPlayerContext.ParseEquipment((JSObject)arg["equipment"]);
                    controller.MyPlayerContext.ParseHealth((JSNumber)arg["maxHealth"]);
                    controller.MyPlayerContext.ParseAttacks(arg);
                    controller.MyPlayerContext.ParseLevelInfo((JSObject)arg["levelInfo"]);
                    controller.MyPlayerContext.ParseSumSkills((JSArray)arg["sumSkills"]);
                    controller.SetGems((int)(JSNumber)arg["gems"]);
                    controller.MyPlayerContext.CheckAvailableSkills();

                    if (arg["achievements"] != null)
                    {
                        controller.MyPlayerContext.ParseAchievements((JSObject)arg["achievements"]);
                    }

                    // The confirm button is returned to this box, slid out, and the back panel is
                    // hidden.
                    confirmButton.transform.SetParent(transform);
                    StartCoroutine(MoveOutConfirm());
                    _backPanelForConfirm.SetActive(false);

                    GameObject.FindGameObjectWithTag("Shop Scene Controller").GetComponent<ShopSceneController>().UpdateGems();

                    _shopInventoryController.ResetGenius();
                    _shopInventoryController.ResetBoxes();
                    _shopInventoryController.SetSkillButtons();
                }

                _shopInventoryController.ResetBottom();
            });
    }

    private void GoBuyGems()
    {
        ShopInputHandler inputHandler = GameObject.FindGameObjectWithTag("Shop Input Handler").GetComponent<ShopInputHandler>();
        // Returns to the main shop menu with a click, then opens the gems menu with a second
        // click.
        inputHandler.BackButton(true);
        inputHandler.GemsMenu(false);
    }

    public void CancelPurchase()
    {
        confirmButton.transform.SetParent(gameObject.transform);
        StartCoroutine(MoveOutConfirm());
        _backPanelForConfirm.SetActive(false);
    }

    /// <summary>
    /// progress grows by 10*deltaTime each frame, so the slide takes about 0.1 s. At 60 fps that is
    /// six frames, after which x snaps to 400.
    /// </summary>
    private System.Collections.IEnumerator MoveInConfirm()
    {
        float startPos = confirmButton.GetComponent<RectTransform>().anchoredPosition.x;
        float targetPos = 400;
        float progress = 0;
        RectTransform buttonRT = confirmButton.GetComponent<RectTransform>();

        while (progress < 1)
        {
            buttonRT.anchoredPosition = new Vector2(Mathf.Lerp(startPos, targetPos, progress), buttonRT.anchoredPosition.y);
            progress += 10 * Time.deltaTime;
            yield return null;
        }
        buttonRT.anchoredPosition = new Vector2(targetPos, buttonRT.anchoredPosition.y);
    }

    /// <summary>
    /// Same timing as MoveInConfirm, but the button slides out to x 900.
    /// </summary>
    private System.Collections.IEnumerator MoveOutConfirm()
    {
        float startPos = confirmButton.GetComponent<RectTransform>().anchoredPosition.x;
        float targetPos = 900;
        float progress = 0;
        RectTransform buttonRT = confirmButton.GetComponent<RectTransform>();

        while (progress < 1)
        {
            buttonRT.anchoredPosition = new Vector2(Mathf.Lerp(startPos, targetPos, progress), buttonRT.anchoredPosition.y);
            progress += 10 * Time.deltaTime;
            yield return null;
        }
        buttonRT.anchoredPosition = new Vector2(targetPos, buttonRT.anchoredPosition.y);
    }
}
