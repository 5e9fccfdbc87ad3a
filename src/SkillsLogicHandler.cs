/*
 * Runs the skills tab of the book. The first time the tab opens it spawns eight SkillPanel rows,
 * and after that it redraws them from the player context. SetSkillsAvailability is the shared
 * redraw: it pushes each row's progress, picks each row's state (skills 4 to 7 depend on level,
 * the previous skill being explored and total points spent) and hides every plus button when no
 * points are left. Rows call back through the public Some…Pressed methods. Plus and minus only
 * coordinate the rows locally, while explore, confirm and reset go to ConnectionController, and a
 * successful reply is parsed into the player context before the redraw.
 */
using System.Collections;
using System.Collections.Generic;
using JSTP;
using JSTP.Constants;
using JSTP.Types;
using Localization;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;

public class SkillsLogicHandler : MonoBehaviour {
    [SerializeField] private BookController bookController;
    [SerializeField] private SkillsInputHandler skillsInputHandler;
    [SerializeField] private Button resetSkillsButton;
    [SerializeField] private GameObject availableSkills;
    [SerializeField] private Image expImage;
    [SerializeField] private GameObject skillsScrollContent;
    [SerializeField] private GameObject skillPanelPrefab;
    [SerializeField] private RectTransform progressValueMaskRect;
    [SerializeField] private Text progressValueText;
    [SerializeField] private Text progressTargetText;
    [SerializeField] private Sprite[] expImageSprites;
    [SerializeField] private string[] skillNameKeys;
    [SerializeField] private string[] skillDescriptionKeys;
    [SerializeField] private float firstSkillOffset;
    [SerializeField] private float betweenSkillsOffset;
    /// <summary>
    /// Fixed row count. PlayerSkills, PlayerSkillsExplored and both key arrays are read at indices
    /// 0 to 7.
    /// </summary>
    private const int _skillsCount = 8;

    private MainSceneController _main;
    private GameController _gameController;

    /// <summary>
    /// Stays empty until the tab first opens. That empty state is the signal for SkillsTabHandler
    /// to spawn the rows once.
    /// </summary>
    private List<GameObject> _skills;

    /// <summary>
    /// Non-null while Experience runs, so reopening the tab mid-animation does not restart it.
    /// Experience sets it back to null when it finishes.
    /// </summary>
    private Coroutine _expRoutine;
    /// <summary>
    /// The full width of the experience mask. The drawn width is the experience ratio times this
    /// value.
    /// </summary>
    private float _maskStartSize;

    private void Awake() {
        bookController.SkillsTabEvent += SkillsTabHandler;
        skillsInputHandler.ResetSkillsEvent += ResetSkillsHandler;

        // Finds the main scene controller by its tag. It is used for gem, achievement and skill
        // refreshes after server replies.
        _main = GameObject.FindGameObjectWithTag("Main Scene").GetComponent<MainSceneController>();
        _gameController = GameController.Instance;

        _expRoutine = null;
        _maskStartSize = 800f;
        
        _skills = new List<GameObject>();
    }

    private void SkillsTabHandler() {
        MusicManager.Instance.Click();
        // Sprites 0, 1 and 2 match English, Russian and Ukrainian. Any other language keeps the
        // current sprite.
        switch (LocalizationManager.Instance.CurrentLang) {
            case Language.English:   expImage.sprite = expImageSprites[0];
                break;
            case Language.Russian:   expImage.sprite = expImageSprites[1];
                break;
            case Language.Ukrainian: expImage.sprite = expImageSprites[2];
                break;
        }
        if (_skills.Count == 0)
            SpawnSkillPanels();
        SetSkillsAvailability();
        var cur = _gameController.MyPlayerContext.CurrentExp;
        var max = _gameController.MyPlayerContext.ExpForNextLevel;
        progressValueText.text = cur.ToString();
        progressTargetText.text = max.ToString();
        // For example, with 30 of 120 experience the target is 0.25, so the mask grows from 0 to
        // 200 units wide. The width is reset to 0 only when no animation is running.
        if (_expRoutine == null) {
            progressValueMaskRect.sizeDelta = new Vector2(0f, progressValueMaskRect.sizeDelta.y);
            _expRoutine = StartCoroutine(Experience((float) cur / max));
        }
    }
    
    private void ResetSkillsHandler() {
        MusicManager.Instance.Click();
        // The first reset is free and is logged with Paid false. Later resets show the gem price
        // and go through ResetSkillsConfirmHandler.
        if (_gameController.MyPlayerContext.ResetSkillsUsed) {
            DialogBox.Create(
                LocalizationManager.Instance.GetLocalizedValue("skillsReset"),
                LocalizationManager.Instance.GetLocalizedValue("skillsResetMessage"),
                AdditionalNumbersInfo.AdditionalPrices.SkillsReset + " " + LocalizationManager.Instance.GetLocalizedValue("xGems"),
                ResetSkillsConfirmHandler
            );
        }
        else {
            DialogBox.Create(
                LocalizationManager.Instance.GetLocalizedValue("skillsReset"),
                LocalizationManager.Instance.GetLocalizedValue("skillsResetMessageFree"),
                LocalizationManager.Instance.GetLocalizedValue("reset"),
                delegate {
                    Analytics.CustomEvent("BookSkillsReset", new Dictionary<string, object> { { "Paid", false } });
                    ResetSkillsFreeConfirmHandler();
                }
            );
        }
    }

    private void ResetSkillsConfirmHandler() {
        // Compares gems on the client against the reset price. If the player is short, it offers
        // to buy gems and sends no request.
        if (_gameController.MyPlayerContext.Gems < AdditionalNumbersInfo.AdditionalPrices.SkillsReset) {
            DialogBox.Create(
                LocalizationManager.Instance.GetLocalizedValue("notification"),
                LocalizationManager.Instance.GetLocalizedValue("notEnoughGems"),
                LocalizationManager.Instance.GetLocalizedValue("buyMore"),
                _main.GoBuyGems);
        }
        else {
            Analytics.CustomEvent("BookSkillsReset", new Dictionary<string, object> { { "Paid", true } });
            ResetSkillsFreeConfirmHandler();
        }
    }

    /// <summary>
    /// Used for both free and paid resets. On an error it only logs, and the panels stay as they
    /// were.
    /// </summary>
    private void ResetSkillsFreeConfirmHandler() {
        ConnectionController.Instance.ResetSkills(
            delegate(JSArray args, JSTPError err) {
                Debug.Log("ResetSkills: " + args);
                if (err != null)
                    Debug.Log("ResetSkills failed!");
                else {
                    ResetSkills(args);
                }
            });
    }

    private void ResetSkills(JSArray resetSkills) {
        // The reply's first element holds the updated skill data.
        JSObject resetSkillsObj = (JSObject) resetSkills[0];
        UpdateSkills(resetSkillsObj);
    }

    private void UpSkill(JSArray upSkill) {
        JSObject upSkillObj = (JSObject) upSkill[0];
        UpdateSkills(upSkillObj);
    }

    /// <summary>
    /// Skills, skill sums, attacks and max health are always read. Gems, resetSkillsUsed and
    /// achievements are applied only when present. All of this is parsed before the main refreshes
    /// and SetSkillsAvailability, so the redraw reads the new values.
    /// </summary>
    private void UpdateSkills(JSObject updateSkillsObj) {
        Debug.Log("updateSkillsObj: " + updateSkillsObj);
        _gameController.MyPlayerContext.ParseSkills((JSArray) updateSkillsObj["skills"]);
        _gameController.MyPlayerContext.ParseSumSkills((JSArray) updateSkillsObj["sumSkills"]);
        _gameController.MyPlayerContext.ParseAttacks(updateSkillsObj);
        _gameController.MyPlayerContext.ParseHealth((JSNumber) updateSkillsObj["maxHealth"]);
        if (updateSkillsObj["gems"] != null) {
            _gameController.SetGems((int) (JSNumber) updateSkillsObj["gems"]);
            _main.UpdatePlayerGemsWithAnimation();
        }
        if (updateSkillsObj["resetSkillsUsed"] != null) {
            _gameController.MyPlayerContext.ResetSkillsUsed = (bool) (JSBool) updateSkillsObj["resetSkillsUsed"];
        }
        if (updateSkillsObj["achievements"] != null) {
            _gameController.MyPlayerContext.ParseAchievements((JSObject) updateSkillsObj["achievements"]);
            _main.CheckAchievementsNotification();
        }
        _main.UpdatePlayerSkillsAndAttacks();
        _main.CheckBookAnimation();
        SetSkillsAvailability();
    }
    
    /// <summary>
    /// Row i sits at y = firstSkillOffset - i × (height + gap). With an offset of -10, height 100
    /// and gap 20, row 2 sits at -250 and the content is 8 × 100 + 7 × 20 = 940 tall.
    /// </summary>
    private void SpawnSkillPanels() {
        float cachedSkillPanelHeight = skillPanelPrefab.GetComponent<RectTransform>().sizeDelta.y;
        var lm = LocalizationManager.Instance;
        for (int i = 0; i < _skillsCount; i++) {
            GameObject skillPanel = Instantiate(skillPanelPrefab, skillsScrollContent.transform);
            skillPanel.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, firstSkillOffset - i * cachedSkillPanelHeight - i * betweenSkillsOffset);
            skillPanel.GetComponent<SkillPanel>().Init(i, lm.GetLocalizedValue(skillNameKeys[i]), lm.GetLocalizedValue(skillDescriptionKeys[i]), this);
            _skills.Add(skillPanel);
        }
        RectTransform skillsScrollContentRect = skillsScrollContent.GetComponent<RectTransform>();
        // The content height counts the panel heights and the gaps between them.
        skillsScrollContentRect.sizeDelta = new Vector2(skillsScrollContentRect.sizeDelta.x, _skillsCount * cachedSkillPanelHeight + (_skillsCount - 1) * betweenSkillsOffset);
    }
    
    private void SetSkillsAvailability() {
        int[] skills = _gameController.MyPlayerContext.PlayerSkills;
        // The total of points spent across all skills. The reset button can be used only when at
        // least one point is spent.
        int rawSkillsSum = 0;
        for (int i = 0; i < skills.Length; i++) {
            rawSkillsSum += skills[i];
        }
        if (rawSkillsSum == 0)
            resetSkillsButton.interactable = false;
        else
            resetSkillsButton.interactable = true;

        int[] progress = _gameController.MyPlayerContext.PlayerSkills;
        // Progress is set before the states, so SetAvailableState sees the current value when
        // deciding whether to show plus.
        for (int i = 0; i < _skillsCount; i++) {
            _skills[i].GetComponent<SkillPanel>().SetProgress(progress[i]);
        }

        // Skills 0 to 3 are always available. Skills 4 to 7 unlock at levels 5, 10, 13 and 16.
        for (int i = 0; i < _skillsCount; i++) {
            switch (i) {
                case 0:
                case 1:
                case 2:
                case 3:
                    _skills[i].GetComponent<SkillPanel>().SetAvailableState();
                    break;
                case 4:
                    ActivateSkill(_skills[i].GetComponent<SkillPanel>(), 5, rawSkillsSum);
                    break;
                case 5:
                    ActivateSkill(_skills[i].GetComponent<SkillPanel>(), 10, rawSkillsSum);
                    break;
                case 6:
                    ActivateSkill(_skills[i].GetComponent<SkillPanel>(), 13, rawSkillsSum);
                    break;
                case 7:
                    ActivateSkill(_skills[i].GetComponent<SkillPanel>(), 16, rawSkillsSum);
                    break;
            }
        }

        // Runs after the state loop because SetAvailableState may have shown plus buttons. With no
        // unspent points, those are all hidden again.
        int availableSkillsCount = _gameController.MyPlayerContext.AvailableSkills;
        if (availableSkillsCount > 0) {
            availableSkills.SetActive(true);
            availableSkills.transform.GetChild(0).gameObject.GetComponent<Text>().text = availableSkillsCount.ToString();
        }
        else {
            availableSkills.SetActive(false);
            foreach (GameObject skill in _skills) {
                skill.GetComponent<SkillPanel>().DeactivatePlus();
            }
        }
    }

    /// <summary>
    /// Subtracting 1 from the index is valid only because this is called for indices 4 to 7. A
    /// value of 1 in the explored array means explored. For example, at threshold 10, level 12 with
    /// both skills explored and 6 points spent: 6 is below 9, so the row goes to Learn with 3 more
    /// points needed. A low level or an unexplored previous skill gives Unavailable, naming the
    /// previous skill.
    /// </summary>
    private void ActivateSkill(SkillPanel skillPanel, int activeAtLevel, int rawSkillsSum) {
        int lvl = _gameController.MyPlayerContext.Level;
        int[] state = _gameController.MyPlayerContext.PlayerSkillsExplored;
        int curState = state[skillPanel.GetIndex()];
        int prevState = state[skillPanel.GetIndex() - 1];
        if (lvl >= activeAtLevel && prevState == 1) {
            if (curState == 1) {
                if (rawSkillsSum >= (activeAtLevel - 1)) {
                    skillPanel.SetAvailableState();
                }
                else {
                    skillPanel.SetLearnState((activeAtLevel - 1) - rawSkillsSum);
                }
            }
            else {
                skillPanel.SetExploreState();
            }
        }
        else {    
            skillPanel.SetUnavailableState(activeAtLevel, LocalizationManager.Instance.GetLocalizedValue(skillNameKeys[skillPanel.GetIndex() - 1]));
        }
    }

    /// <summary>
    /// Keeps one pending point across all rows by hiding plus on every row but the pressed one.
    /// </summary>
    public void SomePlusButtonPressed(int buttonIndex) {
        for (int i = 0; i < _skillsCount; i++) {
            if (i != buttonIndex) {
                _skills[i].GetComponent<SkillPanel>().DeactivatePlus();
            }
        }
    }

    /// <summary>
    /// ActivatePlus checks each row's own state and cap again, so only eligible rows get plus back.
    /// </summary>
    public void SomeMinusButtonPressed(int buttonIndex) {
        for (int i = 0; i < _skillsCount; i++) {
            if (i != buttonIndex) {
                _skills[i].GetComponent<SkillPanel>().ActivatePlus();
            }
        }
    }

    public void SomeExploreButtonPressed(int buttonIndex) {
        // Error code 1 shows a not-enough-gems notice, and other errors are only logged. On
        // success it stores the explored flags and gems and then redraws.
        ConnectionController.Instance.ExploreSkill(
            new JSNumber(buttonIndex),
            delegate (JSArray args, JSTPError err) {
                if (err != null) {
                    Debug.Log("ExploreSkill failed!");
                    if (err.Code == 1) {    // Not enough gems
                        QuickNotificationManager.CreateQuickNotification(LocalizationManager.Instance.GetLocalizedValue("notEnoughGems"));
                    }
                }
                else {
                    Debug.Log("ExploreSkill: " + args);
                    Analytics.CustomEvent("BookSkillsExplored", new Dictionary<string, object> { {"Skill", buttonIndex} });
                    JSObject exploreSkillObj = (JSObject) args[0];
                    _gameController.MyPlayerContext.ParseExploredSkills((JSArray) exploreSkillObj["exploredSkills"]);
                    _gameController.SetGems((int) (JSNumber) exploreSkillObj["gems"]);
                    _main.UpdatePlayerGemsWithAnimation();
                    SetSkillsAvailability();
                }
            }
        );
    }

    public void SomeConfirmButtonPressed(int buttonIndex) {
        // On success UpSkill parses the reply and redraws, which replaces the row's pending local
        // progress with the stored value.
        ConnectionController.Instance.UpSkill(
            new JSNumber(buttonIndex),
            delegate(JSArray args, JSTPError err) {
                if (err != null)
                    Debug.Log("UpSkill failed!");
                else {
                    Debug.Log("UpSkill: " + args);
                    Analytics.CustomEvent("BookSkillsLearn", new Dictionary<string, object> { { "Skill", buttonIndex } });
                    UpSkill(args);
                }
            });
    }

    /// <summary>
    /// t grows by deltaTime each frame, so the fill takes about one second. The loop's last frame
    /// is drawn below t = 1, so the target width is set once more after the loop.
    /// </summary>
    private IEnumerator Experience(float targetValue) {
        float start = 0;
        float finish = targetValue;
        var t = 0f;
        while (t < 1f) {
            progressValueMaskRect.sizeDelta = new Vector2(Mathf.Lerp(start, finish, t) * _maskStartSize, progressValueMaskRect.sizeDelta.y);
            t += 1f * Time.deltaTime;
            yield return null;
        }
        progressValueMaskRect.sizeDelta = new Vector2(Mathf.Lerp(start, finish, 1f) * _maskStartSize, progressValueMaskRect.sizeDelta.y);
        _expRoutine = null;
    }

}
