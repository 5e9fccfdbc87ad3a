/*
 * Drives one study slot in the study window and puts it in one of three states. It is either
 * locked by level with the required level shown, locked by time with a countdown, or available
 * with a reward icon, amount and localized category. Study asks the server to start a round for
 * the slot's index and, on success, hides the slot and switches the fight component into that
 * round. The fade and count animations let the window reveal newly opened slots after an academy
 * upgrade and roll reward numbers from the previous tier's values to the new ones.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using JSTP.Types;
using JSTP.Constants;
using Localization;
using UnityEngine.Analytics;
using System.Collections.Generic;

public class StudyScroll : MonoBehaviour {

    [SerializeField]
    private GameObject _scroll, _scrollButton;

    [SerializeField]
    private Image _rewardBigImage;

    [SerializeField]
    private Image[] _rewardSmallImages;

    [SerializeField]
    private Sprite[] _rewardSprites;    // 0 - gems, 1 - exp

    [SerializeField]
    private Sprite[] _scrollSprites;   // 0 - gems, 1 - exp, 2 - gems + exp

    [SerializeField]
    private TextMeshProUGUI _reachDescription, _levelDescription;

    [SerializeField]
    private TextMeshProUGUI _timeDescriptionOne, _timeDescriptionTwo, _timeDescriptionThree;

    [SerializeField]
    private TextMeshProUGUI _rewardBigValue, _questionCategory;

    /// <summary>
    /// Both are multiplied by Time.deltaTime, so an animation lasts about 1 / speed seconds; a
    /// speed of 2 takes roughly half a second.
    /// </summary>
    [SerializeField]
    private float _fadeSpeed, _countSpeed;

    private StudyRewardType _rewardType;

    /// <summary>
    /// _category feeds both the analytics event and the localization key; _scrollIndex is the
    /// number sent to the server and to analytics.
    /// </summary>
    private string _category;
    private int _scrollIndex;

    #region Methods use during initialization
    public void SetUnavailableDueToLevel(int level) {
        _scroll.SetActive(false);

        DeactivateAllCloudDescriptions();
        ActivateUnavailableDescription();

        _levelDescription.text = level.ToString();
    }

    /// <summary>
    /// time is in seconds. The coroutine only refreshes the third time text each frame and stops at
    /// zero; the slot changes state only when the window calls a setter again.
    /// </summary>
    public void SetUnavailableDueToTime(double time) {
        _scroll.SetActive(false);

        DeactivateAllCloudDescriptions();
        ActivateTimerCloudDescriptions();

        StartCoroutine(AvailableAfterTime(time));
    }

    public void SetAvailable(string category, StudyRewardType srt, int gemsReward, int expReward) {
        _scroll.SetActive(true);

        // Clears parts left from a previous reward type before the case below enables only the
        // ones it needs.
        DeactivateAllScrollParts();
        switch (srt) {
            case StudyRewardType.Gems:
                ActivateBigScrollParts();

                _rewardBigImage.sprite = _rewardSprites[0];
                _rewardBigValue.text = gemsReward.ToString();

                _scroll.GetComponent<Image>().sprite = _scrollSprites[0];
                break;

            case StudyRewardType.Exp:
                ActivateBigScrollParts();

                _rewardBigImage.sprite = _rewardSprites[1];
                _rewardBigValue.text = expReward.ToString();

                _scroll.GetComponent<Image>().sprite = _scrollSprites[1];
                break;

            // Both small icons are shown, but the single value text carries only the gems amount.
            case StudyRewardType.GemsPlusExp:
                ActivateSmallScrollParts();

                _rewardSmallImages[0].sprite = _rewardSprites[0];
                _rewardSmallImages[1].sprite = _rewardSprites[1];
                _rewardBigValue.text = gemsReward.ToString();

                _scroll.GetComponent<Image>().sprite = _scrollSprites[2];
                break;
        }

        _category = category;
        _questionCategory.text = LocalizationManager.Instance.GetLocalizedValue(category);
    }

    public void SetIndex(int index) {
        _scrollIndex = index;
    }

    /// <summary>
    /// Puts the previous tier's amounts into the value text before the count animation starts from
    /// them. GemsPlusExp is handled like Gems, as in SetAvailable.
    /// </summary>
    public void SetOldValues(StudyRewardType srt, int gemsReward, int expReward) {
        switch (srt) {
            case StudyRewardType.GemsPlusExp:
            case StudyRewardType.Gems:
                _rewardBigValue.text = gemsReward.ToString();
                _rewardBigValue.text = gemsReward.ToString();
                break;
            case StudyRewardType.Exp:
                _rewardBigValue.text = expReward.ToString();
                break;
        }
    }
    #endregion

    #region Student options
    /// <summary>
    /// Does nothing while the scroll is hidden, which covers both locked states. On a server error
    /// it only logs and the slot stays as it was.
    /// </summary>
    public void Study() {
        if (IsScrollActive()) {
            Analytics.CustomEvent("StudyBegin", new Dictionary<string, object>{
                {"Category", _category},
                {"Index", _scrollIndex}
            });

            MusicManager.Instance.Click();                                          // sound

            ConnectionController.Instance.StartVinciRound(new JSNumber(_scrollIndex), delegate (JSArray args, JSTP.JSTPError error) {
                if (error != null) {
                    Debug.Log("StartVinciRound failed!");
                } else {
                    GameController.Instance.IsSearching = false;

                    // On success the slot is emptied, and the PlayerPrefs flag vinciRound is set
                    // to 1 alongside SetVinciRound.
                    _scroll.SetActive(false);
                    _scrollButton.SetActive(false);
                    DeactivateAllCloudDescriptions();

                    GameController.Instance.FightComponent.SetVinciRound();
                    PlayerPrefs.SetInt("vinciRound", 1);
                }
            });
        }
    }
    #endregion

    #region Scroll animations
    /// <summary>
    /// callback may be null; it is invoked once the alpha has been set to 1.
    /// </summary>
    public void StartFadeAnimation(System.Action animationEnded) {
        DeactivateAllCloudDescriptions();
        StartCoroutine(FadeAnimation(animationEnded));
    }

    public void StartCountAnimation(StudyRewardType srt, int oldGems, int oldExp, int newGems, int newExp) {
        switch (srt) {
            case StudyRewardType.GemsPlusExp:
            case StudyRewardType.Gems:
                StartCoroutine(CountAnimation(_rewardBigValue, oldGems, newGems));
                StartCoroutine(CountAnimation(_rewardBigValue, oldGems, newGems));
                break;
            case StudyRewardType.Exp:
                StartCoroutine(CountAnimation(_rewardBigValue, oldExp, newExp));
                break;
        }
    }
    #endregion

    #region Boolean methods
    public bool IsScrollActive() {
        return _scroll.activeSelf;
    }
    #endregion

    #region Coroutines
    private IEnumerator AvailableAfterTime(double timer) {
        // Counts down by the frame time, so the display drops in real seconds and ends on the last
        // positive value.
        while (timer > 0) {
            _timeDescriptionThree.text = TimeToString(timer);
            timer -= Time.deltaTime;
            yield return null;
        }
    }

    private IEnumerator FadeAnimation(System.Action callback) {
        CanvasGroup cg = _scroll.GetComponent<CanvasGroup>();

        float t = 0f;
        while (t < 1f) {
            cg.alpha = Mathf.Lerp(0f, 1f, t);
            t += _fadeSpeed * Time.deltaTime;

            yield return null;
        }

        // Set explicitly because the last step can leave t short of 1, e.g. 0.98 with alpha still
        // below full.
        cg.alpha = 1f;
        callback?.Invoke();
    }

    private IEnumerator CountAnimation(TextMeshProUGUI text, int startValue, int endValue) {
        float t = 0f;
        while (t < 1f) {
            // The cast truncates: lerping 10 to 25 at t = 0.5 gives 17.5, shown as 17. The final
            // line then writes the exact end value.
            text.text = ((int)Mathf.Lerp(startValue, endValue, t)).ToString();
            t += _countSpeed * Time.deltaTime;

            yield return null;
        }

        text.text = endValue.ToString();
    }
    #endregion

    #region Service methods
    /// <summary>
    /// For 3725 seconds: hours = 1, minutes = 62.08 % 60 = 2, seconds = 5, formatted as 01:02:05.
    /// </summary>
    private string TimeToString(double time) {
        int hours = (int)(time / 60 / 60);
        int minutes = (int)((time / 60) % 60);
        int seconds = (int)(time % 60);
        return string.Format("{0:00}:{1:00}:{2:00}", hours, minutes, seconds);
    }
    #endregion

    #region Activation/deactivation methods
    void DeactivateAllScrollParts() {
        _rewardBigImage.enabled = false;
        _rewardBigValue.enabled = false;
        _rewardSmallImages[0].enabled = false;
        _rewardSmallImages[1].enabled = false;
    }

    void ActivateBigScrollParts() {
        _rewardBigImage.enabled = true;
        _rewardBigValue.enabled = true;
    }

    /// <summary>
    /// The big image stays disabled here; only the two small icons sit next to the value.
    /// </summary>
    void ActivateSmallScrollParts() {
        _rewardBigValue.enabled = true;
        _rewardSmallImages[0].enabled = true;
        _rewardSmallImages[1].enabled = true;
    }

    void DeactivateAllCloudDescriptions() {
        _timeDescriptionOne.enabled = false;
        _timeDescriptionTwo.enabled = false;
        _timeDescriptionThree.enabled = false;

        _reachDescription.enabled = false;
        _levelDescription.enabled = false;
    }

    void ActivateUnavailableDescription() {
        _reachDescription.enabled = true;
        _levelDescription.enabled = true;
    }

    void ActivateTimerCloudDescriptions() {
        _timeDescriptionOne.enabled = true;
        _timeDescriptionTwo.enabled = true;
        _timeDescriptionThree.enabled = true;
    }
    #endregion
}
