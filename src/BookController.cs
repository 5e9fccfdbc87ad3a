/*
 * Runs the book window's three tabs and its close action. Awake subscribes to BookInputHandler's
 * press events. Each handler restyles the tabs and the header, shows one content panel and raises
 * its own event for other listeners. Start shows the available skill count, logs the open to
 * analytics and opens the inventory tab. Closing raises ExitEvent, then shrinks and destroys the
 * window and unloads character assets.
 */
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;

/// <summary>
/// Class for controlling a window that appears when player taps on the glowing line at the bottom of the chat.
/// </summary>
public class BookController : MonoBehaviour
{
    [SerializeField] private BookInputHandler bookInputHandler;
    [SerializeField] private GameObject bookWindow;
    [SerializeField] private GameObject availableSkills;
    [SerializeField] private GameObject[] tabContents;
    [SerializeField] private GameObject[] tabs;
    [SerializeField] private GameObject header;
    [SerializeField] private Sprite[] tabSprites;
    [SerializeField] private Sprite[] headerSprites;
    public delegate void InvenotryTabDelegate();
    public event InvenotryTabDelegate InventoryTabEvent;
    public delegate void SkillsTabDelegate();
    public event SkillsTabDelegate SkillsTabEvent;
    public delegate void StatisticsTabDelegate();
    public event StatisticsTabDelegate StatisticsTabEvent;
    public delegate void ExitDelegate();
    public event ExitDelegate ExitEvent;
    
    private void Awake()
    {
        // Subscribed in Awake so the handlers are in place before any press and before Start opens
        // the first tab.
        bookInputHandler.InventoryTabPressed += InventoryTabPressHandler;
        bookInputHandler.SkillsTabPressed += SkillsTabPressedHandler;
        bookInputHandler.StatisticsTabPressed += StatisticsTabPressHandler;
        bookInputHandler.ExitPressed += ExitPressHandler;
    }

    private void Start()
    {
        // A positive count shows the badge with its number, and the analytics Shake flag records
        // whether the badge was shown.
        var availableSkillsCount = GameController.Instance.MyPlayerContext.AvailableSkills;
        if(availableSkillsCount > 0)
        {
            availableSkills.SetActive(true);
            availableSkills.transform.GetChild(0).gameObject.GetComponent<Text>().text = availableSkillsCount.ToString();
            Analytics.CustomEvent("MainBookOpen", new System.Collections.Generic.Dictionary<string, object> {
                {"Shake", true}
            });
        }
        else
        {
            Analytics.CustomEvent("MainBookOpen", new System.Collections.Generic.Dictionary<string, object> {
                {"Shake", false}
            });
        }
        // tabContents[0] must start inactive, or the early return skips the setup.
        // InventoryTabEvent also needs a subscriber by now, since raising an event with none
        // throws.
        InventoryTabPressHandler();
    }

    private void ExitPressHandler()
    {
        // ExitEvent is raised before the animation, while the window is still on screen, and it
        // needs a subscriber.
        ExitEvent();
        MusicManager.Instance.Click();
        // The panel is looked up before the animation because a tag lookup finds only active
        // objects.
        var backPanel = GameObject.FindGameObjectWithTag("Back Panel");
        UIObjectsScaler.Instance.ScaleObject(bookWindow, ScalingDirections.Down, ScalingModes.Window, delegate(){
            // After the shrink the window is destroyed rather than hidden, the panel is turned
            // off, and character assets and unused resources are unloaded.
            Destroy(bookWindow);
            backPanel.SetActive(false);
            Singleton<AssetsLoader>.Instance.UnloadCharacters();
            Resources.UnloadUnusedAssets();
        });
    }

    private void InventoryTabPressHandler()
    {
        // Pressing the tab that is already open does nothing, so its event is not raised twice.
        if (tabContents[0].activeSelf)
        {
            return;
        }
        InventoryTabEvent();
        // tabSprites[1] marks the selected tab and tabSprites[0] marks the others.
        tabs[0].GetComponent<Image>().sprite = tabSprites[1];
        tabs[1].GetComponent<Image>().sprite = tabSprites[0];
        tabs[2].GetComponent<Image>().sprite = tabSprites[0];
        
        var first = header.transform.GetChild(0).gameObject;
        var second = header.transform.GetChild(1).gameObject;
        var third = header.transform.GetChild(2).gameObject;

        // The three header children are moved out before the header's sprite and x scale change
        // and are moved back afterwards. SetParent keeps world placement by default, so the
        // children are not mirrored along with the header.
        first.transform.SetParent(bookWindow.transform);
        second.transform.SetParent(bookWindow.transform);
        third.transform.SetParent(bookWindow.transform);
        
        header.GetComponent<Image>().sprite = headerSprites[0];
        // An x scale of 1 undoes the mirroring that the statistics tab applies.
        header.transform.localScale = new Vector3(1, header.transform.localScale.y, header.transform.localScale.z);

        first.transform.SetParent(header.transform);
        second.transform.SetParent(header.transform);
        third.transform.SetParent(header.transform);
        
        // One content panel is active after each handler, and the early-return checks rely on
        // this.
        tabContents[0].SetActive(true);
        tabContents[1].SetActive(false);
        tabContents[2].SetActive(false);
    }

    private void SkillsTabPressedHandler()
    {
        if (tabContents[1].activeSelf)
        {
            return;
        }
        SkillsTabEvent();
        tabs[0].GetComponent<Image>().sprite = tabSprites[0];
        tabs[1].GetComponent<Image>().sprite = tabSprites[1];
        tabs[2].GetComponent<Image>().sprite = tabSprites[0];
        // The skills tab uses its own header sprite, shown the normal way round: the statistics tab
        // may have left the header mirrored, so it is turned back as the inventory tab does.
        var first = header.transform.GetChild(0).gameObject;
        var second = header.transform.GetChild(1).gameObject;
        var third = header.transform.GetChild(2).gameObject;

        first.transform.SetParent(bookWindow.transform);
        second.transform.SetParent(bookWindow.transform);
        third.transform.SetParent(bookWindow.transform);

        header.GetComponent<Image>().sprite = headerSprites[1];
        header.transform.localScale = new Vector3(1, header.transform.localScale.y, header.transform.localScale.z);

        first.transform.SetParent(header.transform);
        second.transform.SetParent(header.transform);
        third.transform.SetParent(header.transform);

        tabContents[0].SetActive(false);
        tabContents[1].SetActive(true);
        tabContents[2].SetActive(false);
    }

    private void StatisticsTabPressHandler()
    {
        if (tabContents[2].activeSelf)
        {
            return;
        }
        StatisticsTabEvent();
        tabs[0].GetComponent<Image>().sprite = tabSprites[0];
        tabs[1].GetComponent<Image>().sprite = tabSprites[0];
        tabs[2].GetComponent<Image>().sprite = tabSprites[1];
        
        var first = header.transform.GetChild(0).gameObject;
        var second = header.transform.GetChild(1).gameObject;
        var third = header.transform.GetChild(2).gameObject;
        
        first.transform.SetParent(bookWindow.transform);
        second.transform.SetParent(bookWindow.transform);
        third.transform.SetParent(bookWindow.transform);

        header.GetComponent<Image>().sprite = headerSprites[0];
        // The statistics tab reuses the inventory header sprite, mirrored by an x scale of -1.
        header.transform.localScale = new Vector3(-1, header.transform.localScale.y, header.transform.localScale.z);
        
        first.transform.SetParent(header.transform);
        second.transform.SetParent(header.transform);
        third.transform.SetParent(header.transform);
        
        tabContents[0].SetActive(false);
        tabContents[1].SetActive(false);
        tabContents[2].SetActive(true);
    }
}
