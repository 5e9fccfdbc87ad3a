using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The shop's inventory: a genius to try items on, one button per explored skill showing the
/// genius's skills, and for the chosen skill one box per body part with the next item to buy.
/// </summary>
public class ShopInventoryController : MonoBehaviour
{
    [SerializeField] private Transform geniusPlace;
    [SerializeField] private GameObject geniusPrefab;
    [SerializeField] private DropHandler geniusDropArea;
    [SerializeField] private RectTransform boxesContent;
    [SerializeField] private GameObject shopInventoryBoxPrefab;
    [SerializeField] private GameObject inventoryItemPrefab;
    [SerializeField] private GameObject progressStepPrefab;
    [SerializeField] private float boxOffset;
    [SerializeField] private Button[] skillButtons = new Button[0];
    [SerializeField] private Text bottomText;
    [SerializeField] private Sprite inventoryBarCell;
    [SerializeField] private Sprite inventoryBarCellSelected;

    private readonly List<GameObject> _boxes = new List<GameObject>();
    private GameObject _genius;
    private GameObject _selectedBox;
    private GameObject _draggingBox;
    private GameObject _confirmBackPanel;
    private int _category;

    private void Awake()
    {
        for (int i = 0; i < skillButtons.Length; i++)
        {
            int skill = i;
            skillButtons[i].onClick.AddListener(() => ShowCategory(skill));
        }
        // An item dragged onto the genius is tried on as if its holder was clicked.
        geniusDropArea.SetDroppedAction(() =>
        {
            if (_draggingBox != null && _draggingBox != _selectedBox)
            {
                ItemHolderClick(_draggingBox, true);
            }
            _draggingBox = null;
        });
    }

    private void OnEnable()
    {
        ShowCategory(_category);
    }

    private void ShowCategory(int skill)
    {
        _category = skill;
        ResetGenius();
        ResetBoxes();
        SetSkillButtons();
        ResetBottom();
    }

    public void CloseInventory()
    {
        ClearBoxes();
        Destroy(_genius);
        _genius = null;
        _category = 0;
        ResetBottom();
    }

    /// <summary>
    /// Selecting a box tries its item on and previews its progress; selecting it again, or another
    /// box, takes it off.
    /// </summary>
    public void ItemHolderClick(GameObject box, bool withSound)
    {
        if (withSound)
        {
            MusicManager.Instance.Click();
        }
        var previous = _selectedBox;
        if (previous != null)
        {
            var previousBox = previous.GetComponent<ShopInventoryBox>();
            _genius.GetComponent<Genius>().TryPart(previousBox.GetItem());
            previousBox.GetItemHolder().GetComponent<Image>().sprite = inventoryBarCell;
            previousBox.DeactivateSelectedPanel();
            previousBox.MinusItemProgress();
            _selectedBox = null;
            ResetBottom();
        }
        if (previous != box)
        {
            var shopInventoryBox = box.GetComponent<ShopInventoryBox>();
            _genius.GetComponent<Genius>().TryPart(shopInventoryBox.GetItem());
            shopInventoryBox.GetItemHolder().GetComponent<Image>().sprite = inventoryBarCellSelected;
            shopInventoryBox.ActivateSelectedPanel();
            shopInventoryBox.PlusItemProgress();
            _selectedBox = box;
            bottomText.text = "+" + shopInventoryBox.GetItemExp();
        }
        SetSkillButtons();
    }

    /// <summary>
    /// A selected box keeps its highlight when the drag ends.
    /// </summary>
    public void SetDraggingItemBox(GameObject box)
    {
        _draggingBox = box;
        if (box == _selectedBox)
        {
            box.GetComponent<ShopInventoryBox>().ActivateSelectedPanel();
        }
    }

    public void ResetGenius()
    {
        if (_genius != null)
        {
            Destroy(_genius);
        }
        var context = GameController.Instance.MyPlayerContext;
        _genius = Instantiate(geniusPrefab, geniusPlace);
        _genius.GetComponent<Genius>().SetGenius(context.Equipped, (Character)context.GeniusIndex, false, false);
        _selectedBox = null;
    }

    /// <summary>
    /// One box per body part of the chosen skill, with the item after the last one owned, or the
    /// last item itself once it is owned.
    /// </summary>
    public void ResetBoxes()
    {
        ClearBoxes();
        var context = GameController.Instance.MyPlayerContext;
        var owned = new HashSet<string>(context.Equipped.Concat(context.Inventory));
        var lines = ItemsInfo.GetNotDefaultCategoryItems(_category)
            .GroupBy(item => item.BodyPart)
            .OrderBy(line => line.Key)
            .Select(line => line.OrderBy(item => item.Level).ToList());
        float boxHeight = shopInventoryBoxPrefab.GetComponent<RectTransform>().sizeDelta.y;
        // The boxes find the confirm back panel by its tag, which sees only active objects: it is
        // kept from the first setup and shown while they are set up, then given its state back.
        if (_confirmBackPanel == null)
        {
            _confirmBackPanel = GameObject.FindGameObjectWithTag("Confirm Button Back Panel");
        }
        bool panelActive = _confirmBackPanel.activeSelf;
        _confirmBackPanel.SetActive(true);
        foreach (var line in lines)
        {
            int lastOwned = line.FindLastIndex(item => owned.Contains(item.Name));
            bool isLast = lastOwned >= 0 && ItemsInfo.IsLast(line[lastOwned]);
            int shown = isLast ? lastOwned : lastOwned + 1;
            int[] steps = line.Select(item => item.Value).ToArray();

            GameObject box = Instantiate(shopInventoryBoxPrefab, boxesContent);
            box.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -_boxes.Count * (boxHeight + boxOffset));
            GameObject holder = box.transform.GetChild(0).gameObject;
            holder.GetComponent<Image>().sprite = inventoryBarCell;
            holder.GetComponent<Button>().onClick.AddListener(() => ItemHolderClick(box, true));
            box.GetComponent<ShopInventoryBox>().SetItemBox(this, holder, inventoryItemPrefab, progressStepPrefab, steps,
                shown, line[shown], isLast);
            _boxes.Add(box);
        }
        _confirmBackPanel.SetActive(panelActive);
        boxesContent.sizeDelta = new Vector2(boxesContent.sizeDelta.x, _boxes.Count * (boxHeight + boxOffset));
    }

    /// <summary>
    /// Buttons of skills not explored yet stay disabled; the others show the genius's skills with
    /// the items it wears and tries on.
    /// </summary>
    public void SetSkillButtons()
    {
        int[] skills = _genius.GetComponent<Genius>().GetCurrentGeniusSkills();
        for (int i = 0; i < skillButtons.Length; i++)
        {
            skillButtons[i].interactable = i < skills.Length;
            skillButtons[i].GetComponentInChildren<Text>().text = i < skills.Length ? skills[i].ToString() : string.Empty;
        }
    }

    public void ResetBottom()
    {
        bottomText.text = string.Empty;
    }

    private void ClearBoxes()
    {
        foreach (var box in _boxes)
        {
            Destroy(box);
        }
        _boxes.Clear();
        _selectedBox = null;
        _draggingBox = null;
    }
}
