/*
 * Shows the player's first pending reward in a popup and claims it from the server. Start caches
 * the scaler and calls CheckForRewards, which reads the reward list from the player context and,
 * if the list is not empty, starts SetWindow for item 0. SetWindow waits two seconds, opens the
 * window, fills the title, hint, image and gem text by reward type, and then shows the claim
 * button. GetReward sends the claim for item 0. On success it closes the window, adds the gems,
 * plays the gem cloud, parses the rewards from the reply and calls CheckForRewards again, so the
 * next reward, if any, appears.
 */
using Dispatchers;
using Dispatchers.Constants;
using Dispatchers.Types;
using JSTP;
using JSTP.Types;
using Localization;
using System.Collections.Generic;
using UIContexts;
using UnityEngine;
using UnityEngine.UI;
using UserData;

public class RewardsController : MonoBehaviour {
	
    [SerializeField]
    private GameObject rewardWindow;
    [SerializeField]
    private Text title;
    [SerializeField]
    private Text hint;
    [SerializeField]
    private Image rewardImage;
    [SerializeField]
    private Text rewardGems;
    [SerializeField]
    private Sprite[] rewardSprites;
    [SerializeField]
    private GameObject backPanel;
    [SerializeField]
    private RewardsCloud rewardsCloud;
    [SerializeField]
    private GameObject rewardButton;

    /// <summary>
    /// Item 0 is the reward on screen and the one GetReward claims.
    /// </summary>
    List<Reward> _rewards;

    UIObjectsScaler _objectScaler;

    // Use this for initialization
    void Start ()
    {
        _objectScaler = UIObjectsScaler.Instance;
        CheckForRewards();
    }

    private void CheckForRewards()
    {
        GameController gc = GameController.Instance;
        _rewards = gc.MyPlayerContext.Rewards;
        if (_rewards.Count > 0)
        {
            StartCoroutine(SetWindow(_rewards[0]));
        }
    }


    public System.Collections.IEnumerator SetWindow(Reward reward)
    {
        yield return new WaitForSeconds(2);
        backPanel.SetActive(true);
        rewardWindow.SetActive(true);
        _objectScaler.ScaleObject(rewardWindow, ScalingDirections.Up, ScalingModes.Window, null);
        LocalizationManager lm = LocalizationManager.Instance;
        // Each case casts to the subclass that matches Type, so a mismatched object throws
        // InvalidCastException; a type outside the three cases leaves the previous texts in place.
        switch (reward.Type)
        {
            case RewardType.Update:
                UpdateReward updateReward = (UpdateReward)reward;
                rewardGems.text = updateReward.GemsAmount.ToString();
                rewardImage.sprite = rewardSprites[0];
                title.text = lm.GetLocalizedValue("gratitude");
                hint.text = lm.GetLocalizedValue("thanksForUpdating");
                break;
            case RewardType.MonthTop:
                MonthTopReward monthTopReward = (MonthTopReward)reward;
                rewardGems.text = monthTopReward.GemsAmount.ToString();
                rewardImage.sprite = rewardSprites[1];
                title.text = lm.GetLocalizedValue("monthTopHeader");
                // The position fills placeholder {0} of the localized text.
                hint.text = string.Format(lm.GetLocalizedValue("monthTopText"), monthTopReward.Position);
                break;
            case RewardType.Invites:
                InvitesReward invitesReward = (InvitesReward)reward;
                rewardGems.text = invitesReward.GemsAmount.ToString();
                rewardImage.sprite = rewardSprites[0];
                title.text = lm.GetLocalizedValue("gratitude");
                string users = string.Empty;
                // Joins the names as a list: one name stays alone, two become "A and B", three
                // become "A, B and C" with "and" localized, and an empty array gives an empty
                // string.
                for (int j = 0, l = invitesReward.Users.Length; j < l; j++)
                {
                    if (j == 0) {
                        users += invitesReward.Users[j];
                    } else if (j == l-1) {
                        users += " " + lm.GetLocalizedValue("and") + " " + invitesReward.Users[j];
                    } else {
                        users += ", " + invitesReward.Users[j];
                    }
                }
                hint.text = lm.GetLocalizedValue("thanksForInviting") + users + ".";
                break;
        }
        // The claim button appears only after the texts are filled.
        rewardButton.SetActive(true);
    }

    public void GetReward()
    {
        // The claim is keyed by the reward type's string, e.g. "monthTop".
        ConnectionController.Instance.GetGratitudeReward(new JSString(_rewards[0].Type.ToRewardTypeString()), (args, error) =>
        {
            if (error != null)
            {
                // On failure only a log is written, and the window and button stay open, so the
                // claim can be tried again.
                Debug.Log("GetGratitudeReward failed!");
            }
            else
            {
                Debug.Log("GetGratitudeReward args: " + args);
                GameController gc = GameController.Instance;
                MusicManager.Instance.Click();
                rewardButton.SetActive(false);
                _objectScaler.ScaleObject(rewardWindow, ScalingDirections.Down, ScalingModes.Window, () =>
                {
                    rewardWindow.SetActive(false);
                    backPanel.SetActive(false);
                }, 1);

                // _rewards[0] is read here, before CheckForRewards reassigns the list.
                gc.AddGems(_rewards[0].GemsAmount);

                if (!rewardsCloud.gameObject.activeSelf)
                {
                    rewardsCloud.gameObject.SetActive(true);
                }
                rewardsCloud.LaunchRewardCloud(CloudTypes.Gems, null, 0, _rewards[0].GemsAmount);
                // The reply's first argument carries the rewards object, which is parsed into the
                // player context so the next check sees the rewards that remain.
                gc.MyPlayerContext.ParseRewards((JSObject)((JSObject)args[0])["rewards"]);
                CheckForRewards();
            }
        });
    }
}
