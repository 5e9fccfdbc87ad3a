/*
 * Fills the study window with six slots in two columns and keeps them in step with the
 * StudyComponent's study info and the reward tier for the player's academy level.
 * SetScrollsAndTimers sets each slot from that data and shows the explore button when the player
 * has outgrown the tier. It runs on enable and whenever StudyEndedEvent fires while the window is
 * enabled. Explore asks the server to upgrade the tier. On success the player data and study info
 * are replaced and the slots redrawn, and slots that were hidden fade in before rewards count up
 * from the previous tier.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using JSTP.Types;
using JSTP.Constants;
using Localization;
using TMPro;

public class StudyWindowController : MonoBehaviour {

    [SerializeField]
    private GameObject _studyWindow;

    [SerializeField]
    private Genius _vinci;

    [SerializeField]
    private GameObject _exploreButton;

    [SerializeField]
    private Transform _scrollsParent;

    [SerializeField]
    private StudyScroll _scrollPrefab;

    private GameController _gameController;
    private StudyComponent _studyComponent;

    /// <summary>
    /// Index i holds the scroll given SetIndex(i), so array position and the index the scroll sends
    /// when studying agree.
    /// </summary>
    private StudyScroll[] _scrolls;

    private const int _maxQuestions = 6;
    private const float _leftScrollXPos = -375f;
    private const float _rightScrollXPos = -75f;
    private const float _scrollYPos = 150f;
    private const float _scrollYOffset = 200f;

    /// <summary>
    /// SpawnScrolls must come before SetScrollsAndTimers, which indexes _scrolls; the event
    /// subscription made here is removed in OnDisable.
    /// </summary>
    private void OnEnable() {
        _gameController = GameController.Instance;
        _studyComponent = _gameController.StudyComponent;

        _studyComponent.StudyEndedEvent += StudyEndedHandler;

        _vinci.SetGenius(null, Character.Vinci);

        SpawnScrolls();
        SetScrollsAndTimers();
    }

    private void OnDisable() {
        _studyComponent.StudyEndedEvent -= StudyEndedHandler;
    }

    private void StudyEndedHandler() {
        SetScrollsAndTimers();
    }

    private void SpawnScrolls() {
        _scrolls = new StudyScroll[_maxQuestions];
        for (int i = 0; i < _scrolls.Length; ++i) {

            _scrolls[i] = Instantiate(_scrollPrefab, _scrollsParent);
            float xpos;

            if (i % 2 == 0)
                xpos = _leftScrollXPos;
            else
                xpos = _rightScrollXPos;

            // Even slots go to the left column and odd ones to the right; each pair moves one row
            // down. Slot 3: x = -75, y = 150 - 1 * 200 = -50.
            float ypos = _scrollYPos - (i / 2) * _scrollYOffset;
            _scrolls[i].GetComponent<RectTransform>().anchoredPosition = new Vector2(xpos, ypos);

            _scrolls[i].SetIndex(i);
        }
    }

    /// <summary>
    /// The first length slots come from study info: available when the category is set, otherwise
    /// locked on a timer. Every slot after them is locked by level, each showing the start level of
    /// the next tier in turn. With academy level 2 and length 4, slot 4 shows
    /// studyRewards[3].startLvl and slot 5 studyRewards[4].startLvl.
    /// </summary>
    private void SetScrollsAndTimers() {
        int playerLevel = _gameController.MyPlayerContext.Level;

        int length = _studyComponent.studyInfo.length;
        string[] categories = _studyComponent.studyInfo.categories;
        double[] timers = _studyComponent.studyInfo.timers;

        int academyLevel = _gameController.MyPlayerContext.AcademyLevel;
        StudyRewards currentRewards = _studyComponent.studyRewards[academyLevel];       // берем действующие данные 

        // The explore button appears only when the player's level is past this tier's endLvl and
        // the tier has a nonzero price; otherwise it is hidden.
        if (playerLevel > currentRewards.endLvl) {
            if (currentRewards.price == 0)
                RemoveExploreButton();
            else {
                ActivateExploreButton(currentRewards.price);
            }
        } else {
            DeactivateExploreButton();
        }

        for (int i = 0; i < length; ++i) {
            if (categories[i] != null) {                // доступный скролл              
                _scrolls[i].SetAvailable(categories[i], currentRewards.rewards[i].type,                   // задаем скроллу текущие доступные значения
                                         currentRewards.rewards[i].gemsReward, currentRewards.rewards[i].expReward);
            } else {                                    // недоступный скролл
                // timers[i] minus local time plus Timediff, divided by 1000, gives seconds. An
                // unlock at 1,000,000 with an adjusted now of 900,000 leaves 100, shown as
                // 00:01:40.
                double timer = (timers[i] - (TimeGetter.SystemTime + ConnectionController.Instance.Timediff)) / 1000;
                _scrolls[i].SetUnavailableDueToTime(timer);
            }
        }

        int slot = length;

        int tier = academyLevel;
        while (slot < _maxQuestions) {                                                                                  // описанные уровни
            _scrolls[slot].SetUnavailableDueToLevel(_studyComponent.studyRewards[tier + 1].startLvl);
            ++slot;
            ++tier;
        }
    }

    /// <summary>
    /// Must run before SetScrollsAndTimers in OnExploreSuccess, since that redraw shows the newly
    /// opened slots. The list records which slots were hidden beforehand, timer-locked ones
    /// included.
    /// </summary>
    private List<StudyScroll> RememberInactiveScrolls() {
        List<StudyScroll> inactiveScrolls = new List<StudyScroll>();
        int length = _studyComponent.studyInfo.length;

        for (int i = 0; i < length; ++i) {
            if (_scrolls[i].IsScrollActive() == false)
                inactiveScrolls.Add(_scrolls[i]);
        }

        return inactiveScrolls;
    }

    private void SetScrollsFadeAnimations(List<StudyScroll> inactiveScrolls) {
        int length = _studyComponent.studyInfo.length;
        int academyLevel = _gameController.MyPlayerContext.AcademyLevel;

        // Read only after an upgrade has raised AcademyLevel, so academyLevel - 1 is the tier just
        // left.
        StudyRewards oldRewards = _studyComponent.studyRewards[academyLevel - 1];       // берем старые данные

        for (int i = 0; i < length; ++i) {                                                    // задаем старые данные
            // The old amounts are written only to the first length - 1 slots, the same range
            // SetScrollsCountAnimations later animates.
            if (i < length - 1) {
                _scrolls[i].SetOldValues(oldRewards.rewards[i].type, oldRewards.rewards[i].gemsReward,
                                         oldRewards.rewards[i].expReward);
            }

            for (int j = 0; j < inactiveScrolls.Count; ++j) {
                if (_scrolls[i] == inactiveScrolls[j]) {
                    // Only the last scroll in the list gets SetScrollsCountAnimations, so counting
                    // starts once, after its fade. If no scroll was hidden, neither fade nor count
                    // runs.
                    if (j == inactiveScrolls.Count - 1) {
                        _scrolls[i].StartFadeAnimation(SetScrollsCountAnimations);
                    } else {
                        _scrolls[i].StartFadeAnimation(null);
                    }
                }
            }
        }
    }

    private void SetScrollsCountAnimations() {
        int length = _studyComponent.studyInfo.length;
        int academyLevel = _gameController.MyPlayerContext.AcademyLevel;

        StudyRewards currentRewards = _studyComponent.studyRewards[academyLevel];       // берем действующие данные
        StudyRewards oldRewards = _studyComponent.studyRewards[academyLevel - 1];       // берем старые данные

        for (int i = 0; i < length - 1; ++i) {
            _scrolls[i].StartCountAnimation(oldRewards.rewards[i].type, oldRewards.rewards[i].gemsReward,
                                            oldRewards.rewards[i].expReward,
                                            currentRewards.rewards[i].gemsReward, currentRewards.rewards[i].expReward);
        }
    }

    #region Scroll buttons events
    public void Explore() {
        MusicManager.Instance.Click();
        ConnectionController.Instance.UpgradeAcademyLevel(OnExploreSuccess);
    }
    #endregion

    #region Back exit button event
    public void Exit() {
        MusicManager.Instance.Click();

        GameObject backPanel = GameObject.FindGameObjectWithTag("Back Panel");

        UIObjectsScaler.Instance.ScaleObject(_studyWindow, ScalingDirections.Down,
                                             ScalingModes.Window, delegate {
                                                 Destroy(_studyWindow);
                                                 backPanel.SetActive(false);
                                                 // Once the window is gone, the character assets and
                                                 // unused resources are unloaded.
                                                 Singleton<AssetsLoader>.Instance.UnloadCharacters();
                                                 Resources.UnloadUnusedAssets();
                                             });
    }
    #endregion

    #region Explore button methods
    private void OnExploreSuccess(JSArray args, JSTP.JSTPError error) {
        if (error != null) {
            Debug.Log("UpgradeAcademyLevel failed!: " + error);

            // Error code 1 is answered with the localized notEnoughGems notice; any other error is
            // only logged.
            if (error.Code == 1) {
                QuickNotificationManager.CreateQuickNotification(LocalizationManager.Instance.GetLocalizedValue("notEnoughGems"));
            }
        } else {
            JSObject resp = (JSObject)args[0];
            JSObject user = (JSObject)resp["user"];

            _gameController.MyPlayerContext.Gems = (int)((JSNumber)user["gems"]);

            MainSceneController mainScene = GameObject.FindGameObjectWithTag("Main Scene").GetComponent<MainSceneController>();
            mainScene.UpdatePlayerGemsWithAnimation();

            // AcademyLevel and study info are replaced before the redraw, because
            // SetScrollsAndTimers picks the reward tier and slot data from them.
            _gameController.MyPlayerContext.AcademyLevel = (int)((JSNumber)user["academyLevel"]);
            _studyComponent.ParseStudyInfo((JSArray)(resp["studyInfo"]));

            List<StudyScroll> inactiveScrolls = RememberInactiveScrolls();
            SetScrollsAndTimers();
            SetScrollsFadeAnimations(inactiveScrolls);
        }
    }

    private void RemoveExploreButton() {
        _exploreButton.SetActive(false);
    }

    private void DeactivateExploreButton() {
        _exploreButton.SetActive(false);
    }

    private void ActivateExploreButton(int price) {
        _exploreButton.SetActive(true);
        // The price label is looked up as the third child, so it depends on the button's child
        // order.
        _exploreButton.transform.GetChild(2).GetComponent<TextMeshProUGUI>().text = price.ToString();
    }
    #endregion
}
