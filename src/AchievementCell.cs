/*
 * Draws one row of the achievement list. SetCell binds the row to an achievement index once,
 * loading its name key and icon and wiring its reward button. ResetCell redraws the stars,
 * progress bar, hint and reward texts from the numbers passed in. The controller calls SetCell
 * right after creating each row, and calls ResetCell each time the list is refreshed.
 */
using Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AchievementCell : MonoBehaviour
{
    [SerializeField] Image _achievementIcon;
    [SerializeField] GameObject[] _stars;
    [SerializeField] GameObject _rewardInfo;
    [SerializeField] GameObject _getRewardButton;
    [SerializeField] Text _freshStarText;
    [SerializeField] GameObject _progressBarFill;
    [SerializeField] Text _currentProgressText;
    [SerializeField] Text _milestoneText;
    [SerializeField] Text _rewardText;
    [SerializeField] Text _achievementNameText;
    [SerializeField] Text _achievementHintText;

    Achievements _achievement;

    /// <summary>
    /// The index is cast straight to the Achievements enum, so it must match an enum value and a
    /// key in the localization table. The icon is loaded from the resource path "Achievement
    /// Icons/achievementIcon" plus the index, for example achievementIcon3 for index 3.
    /// </summary>
    public void SetCell(int achievementIndex, AchievementsInputHandler inputHandler)
    {
        _achievement = (Achievements)achievementIndex;
        _achievementNameText.gameObject.GetComponent<LocalizedText>().key = AchievementsLocalizationInfo.LocalizedAchievements[_achievement];
        _achievementIcon.sprite = Resources.Load<Sprite>("Achievement Icons/achievementIcon" + achievementIndex);
        SetAppropriateIconSize(achievementIndex);
        // The lambda captures achievementIndex and the button, so the handler knows which reward
        // to claim and which button to hide after a successful claim.
        _getRewardButton.GetComponent<Button>().onClick.AddListener(() => { inputHandler.CollectGems(_getRewardButton, achievementIndex); });
    }

    public void ResetCell(int stars, int freshStars, int progress, int milestone, int reward)
    {
        // Lights the first `stars` star objects; for example, stars 2 activates indexes 0 and 1.
        for (int i = 0; i < stars; i++)
        {
            _stars[i].SetActive(true);
        }

        if (freshStars > 0)
        {
            _getRewardButton.SetActive(true);
            _freshStarText.text = reward.ToString();
        }

        // Example: progress 30 toward a milestone of 50 gives a fill of 0.6.
        _progressBarFill.GetComponent<Image>().fillAmount = (float)progress / milestone;

        _currentProgressText.text = progress.ToString();
        // The hint key is the achievement's key plus "Hint" plus the star count, so each star
        // level has its own hint; at one star the key ends in "Hint1".
        string currentHint = LocalizationManager.Instance.GetLocalizedValue(AchievementsLocalizationInfo.LocalizedAchievements[_achievement] + "Hint" + stars);
        _achievementHintText.text = currentHint;

        _milestoneText.text = milestone.ToString();
        _rewardText.text = reward.ToString();

        // At three stars the reward info is hidden, and the hint set above is replaced by the
        // "wellDone" text.
        if (stars == 3)
        {
            _rewardInfo.SetActive(false);
            _achievementHintText.text = LocalizationManager.Instance.GetLocalizedValue("wellDone");
        }
    }

    void SetAppropriateIconSize(int achievementIndex)
    {
        RectTransform iconRectT = _achievementIcon.gameObject.GetComponent<RectTransform>();
        // The listed indexes get an icon 180 high and all others 140; the width is kept as it is.
        if (achievementIndex == 5 || achievementIndex == 7 || achievementIndex == 8 
            || achievementIndex == 11 || achievementIndex == 14)
        {
            iconRectT.sizeDelta = new Vector2(iconRectT.sizeDelta.x, 180);
        }
        else
        {
            iconRectT.sizeDelta = new Vector2(iconRectT.sizeDelta.x, 140);
        }
    }
}
