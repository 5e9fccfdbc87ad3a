/*
 * Runs the main scene's ad-bonus offer and the active skill boosters. SetBonusWindow stores the
 * offered bonus and picks its picture. ShowBonusButton reveals the button, ShowBonusWindow fills
 * in the offer text, and WatchAd hands off to AdsController. After the ad, AdWatched asks
 * ConnectionController for the reward and applies it to the player context. Exit closes the window
 * and button on both accept and refusal and clears the pending bonus, while ShowSkillBoosts
 * rebuilds one SkillBooster per active bonus.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using JSTP;
using JSTP.Constants;
using JSTP.Types;
using Localization;

// Class to control bonuses in main scene.
public class BonusController : MonoBehaviour
{
    [SerializeField]
    private MainSceneController main;
    
    [SerializeField] 
    private GameObject bonusButton;
    [SerializeField]
    private GameObject bonusWindow;
    [SerializeField] 
    private GameObject skillBoosterPref;
    [SerializeField] 
    private Transform[] skillBoosterPlaces;
    [SerializeField]
    private RewardsCloud rewardsCloud;
    [SerializeField]
    private AdsController adsController;
    [SerializeField]
    private Text specialOffer;
    [SerializeField] 
    private GameObject[] specialOfferImages;
    [SerializeField]
    private GameObject backPanel;
    [SerializeField]
    private GameObject watchButton;

    /// <summary>
    /// Set only by SetBonusWindow, and read by ShowBonusWindow, AdWatched, Exit and WatchAd, so it
    /// must be set before any of them runs.
    /// </summary>
    private Bonus _currentBonus;
    private UIObjectsScaler _objectScaler;

    private void Awake()
    {
        _objectScaler = UIObjectsScaler.Instance;
    }

    private void Start()
    {
        ShowSkillBoosts();
    }

    // This method is used to show cloud for all rewards.
    private void ShowCloud()
    {
        // The cloud is activated only when it is inactive, so a cloud that is already showing is
        // left as it is before a new reward is launched into it.
        if (!rewardsCloud.gameObject.activeSelf)
        {
            rewardsCloud.gameObject.SetActive(true);
        }
    }

    // This method is used to clear places for all skill boosters.
    private void CleanSkillBoosterPlaces()
    {
        // Only the first child of each of the two places is removed, which matches the one booster
        // per place that ShowSkillBoosts creates.
        if (skillBoosterPlaces[0].childCount > 0)
        {
            Destroy(skillBoosterPlaces[0].GetChild(0).gameObject);
        }
        
        if (skillBoosterPlaces[1].childCount > 0)
        {
            Destroy(skillBoosterPlaces[1].GetChild(0).gameObject);
        }
    }

    // This method is used to replace active boosters.
    public void ShowSkillBoosts()
    {
        // Old boosters are cleared first so each call rebuilds from the current list instead of
        // adding to it.
        CleanSkillBoosterPlaces();
        var bonuses = GameController.Instance.MyPlayerContext.ActiveBonuses;
        // Booster i goes into place i, so the list can hold no more bonuses than there are places;
        // for example, two active bonuses fill places 0 and 1.
        for (var i = 0; i < bonuses.Count; i++)
        {
            var booster = Instantiate(skillBoosterPref, skillBoosterPlaces[i]);
            booster.GetComponent<SkillBooster>().Boost(bonuses[i]);
        }
    }

    // This method is used to show the window with new bonus information.
    public void ShowBonusWindow()
    {
        MusicManager.Instance.Click();
        // The offer text follows the stored bonus type; a type outside these three cases leaves
        // the previous text in place.
        switch (_currentBonus.BonusType)
        {
            case BonusTypes.SkillUp:
                specialOffer.text = LocalizationManager.Instance.GetLocalizedValue("specialOfferSkill");
                break;
            case BonusTypes.Gems:
                specialOffer.text = LocalizationManager.Instance.GetLocalizedValue("specialOfferGems");
                break;
            case BonusTypes.Exp:
                specialOffer.text = LocalizationManager.Instance.GetLocalizedValue("specialOfferExp");
                break;
        }
        // The watch button is turned on here because WatchAd hides it after each use.
        backPanel.SetActive(true);
        bonusWindow.SetActive(true);
        watchButton.SetActive(true);
        _objectScaler.ScaleObject(bonusWindow, ScalingDirections.Up, ScalingModes.Window);
    }

    // This method is used to show bonus button.
    public void ShowBonusButton()
    {
        // While a game search is running the button stays hidden, but the ready flag is set either
        // way.
        if (!GameController.Instance.IsSearching)
        {
            bonusButton.SetActive(true);
            // Interaction and scale are reset because HildeBonusButton and Exit turn interaction
            // off and shrink the button before hiding it.
            bonusButton.GetComponent<CanvasGroup>().interactable = true;
            bonusButton.GetComponent<RectTransform>().localScale = Vector2.one;
            _objectScaler.ScaleObject(bonusButton, ScalingDirections.Up, ScalingModes.Window);
        }

        main.BonusIsReadyToBeShown = true;
    }

    // This method is used to hide bonus buttons (for example when searching game has started).
    public void HildeBonusButton()
    {
        // Interaction is cut at once so the button cannot be pressed during the shrink; the button
        // is deactivated only when the animation completes.
        bonusButton.GetComponent<CanvasGroup>().interactable = false;
        _objectScaler.ScaleObject(bonusButton, ScalingDirections.Down, ScalingModes.Window, delegate
        {
            bonusButton.SetActive(false);
        });
    }

    // This method is used to set new bonus from the Player context.
    public void SetBonusWindow(Bonus bonus)
    {
        _currentBonus = bonus;
        // Exactly one of the three offer pictures is left active, in the order skill, gems, exp.
        switch (_currentBonus.BonusType)
        {
            case BonusTypes.SkillUp:
                specialOfferImages[0].SetActive(true);
                specialOfferImages[1].SetActive(false);
                specialOfferImages[2].SetActive(false);
                break;
            case BonusTypes.Gems:
                specialOfferImages[0].SetActive(false);
                specialOfferImages[1].SetActive(true);
                specialOfferImages[2].SetActive(false);
                // The picture's first child holds the amount label, and the cast needs a
                // Gems-typed bonus to be a GemsBonus, which the GemsBonus constructor ensures.
                specialOfferImages[1].transform.GetChild(0).GetComponent<Text>().text =
                    ((GemsBonus) _currentBonus).Amount.ToString();
                break;
            case BonusTypes.Exp:
                specialOfferImages[0].SetActive(false);
                specialOfferImages[1].SetActive(false);
                specialOfferImages[2].SetActive(true);
                specialOfferImages[2].transform.GetChild(0).GetComponent<Text>().text =
                    ((ExpBonus) _currentBonus).Amount.ToString();
                break;
        }
    }

    // This method is used on accepting the watching of the add from the player. We get the bouns from server, depending on it's type we give it to the player and do the animation.
    public void AdWatched()
    {
        // The switch follows the server's type string, but the gem and exp amounts are read from
        // _currentBonus. Exit(false) runs after both success and error, so the window always
        // closes without refusing the offer.
        ConnectionController.Instance.GetRewardedVideoBonus(delegate (JSArray args , JSTPError error)
        {
            if(error != null)
            {
                Debug.Log("GetRewardedVideoBonus failed!");
            }
            else
            {
                Debug.Log("GetRewardedVideoBonus: " + args);
                var bonus = (JSObject) args[0];
                var gameController = GameController.Instance;
                var context = gameController.MyPlayerContext;
                var bonusType = (JSString) bonus["type"];
                switch (bonusType)
                {
                    case "skillUp" :
                        // A skill reward replaces health, attacks, summed skills and active
                        // bonuses in the context, and then the boosters and the main scene's skill
                        // display are rebuilt from them.
                        context.ParseHealth((JSNumber) bonus["maxHealth"]);
                        context.ParseAttacks(bonus);
                        context.ParseSumSkills((JSArray) bonus["sumSkills"]);
                        context.ParseActiveBonuses((JSArray) bonus["activeBonuses"]);
                        ShowSkillBoosts();
                        main.UpdatePlayerSkillsAndAttacks();
                        break;
                    case "gems" :
                        // The cast throws if the stored bonus is not a GemsBonus.
                        gameController.AddGems(((GemsBonus) _currentBonus).Amount);
                        ShowCloud();
                        rewardsCloud.LaunchRewardCloud(CloudTypes.Gems, null, 0, ((GemsBonus) _currentBonus).Amount);
                        break;
                    case "exp":
                        context.ParseLevelInfo((JSObject) bonus["levelInfo"]);
                        // Achievements are optional in the reply and are parsed only when present.
                        if ((JSObject) bonus["achievements"] != null)
                        {
                            context.ParseAchievements((JSObject) bonus["achievements"]);
                        }
                        ShowCloud();
                        var amount = ((ExpBonus) _currentBonus).Amount;
                        // The exp steps are chained through callbacks: the cloud finishes, then
                        // the book animation runs with values derived from the amount, and only
                        // then are a new level and achievement notifications checked.
                        rewardsCloud.LaunchRewardCloud(CloudTypes.Exp, delegate
                        {
                            var expValues = main.GetExpValuesForBookAnimation(amount);
                            main.RunExpBookAnimation(expValues[0], expValues[1], delegate
                            {
                                main.CheckNewLevel();
                                main.CheckAchievementsNotification();
                            });
                        }, 0, amount);
                        break;
                }
            }
            Exit(false);
        }); 
    }

    // This method is used for when the player declines watching the ad and sees the window with ad bonus. Also used on accepting.
    public void Exit(bool offerDenied)
    {
        // Only a refusal contacts the server, and its reply carries a gem amount in args[0] that
        // is added and shown, so declining still pays out. On an error nothing is granted and no
        // analytics event is sent.
        if (offerDenied)
        {
            MusicManager.Instance.Click();
            ConnectionController.Instance.RefuseRewardedVideoBonus(delegate (JSArray args, JSTPError error) {
                if (error != null) {
                    Debug.Log("RefuseRewardedVideoBonus failed!");
                    return;
                }    
                Debug.Log(args);
                Analytics.CustomEvent("MainWatchAds", new Dictionary<string, object> {
                    {"Type", _currentBonus.BonusType},
                    {"Action", "Close"}
                });
                var amount = (int) (JSNumber) args[0];
                GameController.Instance.AddGems(amount);
                ShowCloud();
                rewardsCloud.LaunchRewardCloud(CloudTypes.Gems, null, 0, amount);
            });
        }
        
        // The panel and window are deactivated only after the shrink finishes.
        _objectScaler.ScaleObject(bonusWindow, ScalingDirections.Down, ScalingModes.Window, delegate
        {
            bonusWindow.SetActive(false);
            backPanel.SetActive(false);
        });
        bonusButton.GetComponent<CanvasGroup>().interactable = false;
        _objectScaler.ScaleObject(bonusButton, ScalingDirections.Down, ScalingModes.Window, delegate
        {
            bonusButton.SetActive(false);
        });
        // Clearing NewBonus and the ready flag marks the offer as used, whichever way it ended.
        GameController.Instance.MyPlayerContext.NewBonus = null;
        main.BonusIsReadyToBeShown = false;
    }

    public void WatchAd()
    {
        MusicManager.Instance.Click();
        // The result arrives later in AdsController's callback, which calls AdWatched only when
        // the ad finished.
        adsController.ShowAd();
        Analytics.CustomEvent("MainWatchAds", new Dictionary<string, object> {
            {"Type", _currentBonus.BonusType},
            {"Action", "Watch"}
        });
        // Hidden so the ad cannot be started twice from one window; ShowBonusWindow turns it back
        // on.
        watchButton.SetActive(false);
    }
}
