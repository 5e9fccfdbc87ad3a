/*
 * Runs the main menu screen. It builds the category background and the player's avatar, keeps the
 * level, gems, cups, experience and notification badges current, and plays the reward, level-up
 * and gem-count animations. Start caches the game controller and player context, creates the scene
 * objects once, and subscribes to subscriber and safeguard changes. It then calls Setup, which
 * refreshes the display and consumes one-shot flags such as pending rewards, level-ups, server
 * messages and fight invites by clearing each after use. GoFight and CancelSearching swap between
 * the fight button and the searching cloud once the server confirms.
 */
using System.Collections;
using Common.Security;
using JSTP;
using JSTP.Constants;
using JSTP.Types;
using Localization;
using QzSharedClasses;
using TMPro;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;

public class MainSceneController : MonoBehaviour
{
    [SerializeField] Transform placeForWindows;
    [SerializeField] InputHandler inputHandler;
    [SerializeField] GameObject genius;
    [SerializeField] GameObject backgroundObject;
    [SerializeField] Transform iphoneXGeniusHolder;
    [SerializeField] GameObject playerProgressBar;
    [SerializeField] TextMeshProUGUI playerLevel;
    [SerializeField] TextMeshProUGUI playerCups;
    [SerializeField] TextMeshProUGUI playerGems;
    [SerializeField] Energy energy;
    [SerializeField] Book book;
    [SerializeField] GameObject studiesNotification;
    [SerializeField] GameObject achievementsNotification;
    [SerializeField] GameObject safeguardNotification;
    [SerializeField] GameObject cupsNotification;
    [SerializeField] GameObject playerInfoWindow;
    [SerializeField] Chat chat;
    [SerializeField] BonusController bonusController;
    [SerializeField] RewardsCloud rewardsCloud;
    [SerializeField] RectTransform bonusButton;
    [SerializeField] GameObject goFightButton;
    [SerializeField] GameObject searchingCloudButton;
    [SerializeField] GameObject rewardWindow;
    [SerializeField] float gemsSpeedOnAchievement;
    [SerializeField] GameObject firePrefab;
    [SerializeField] GameObject chemicalReactionPrefab;
    [SerializeField] GameObject paintDropPrefab;
    [SerializeField] GameObject flyingStarsPrefab;
    [SerializeField] BookSlot bookSlot;
    [SerializeField] GameObject _infinityEnergyDayDialog;

    GameController _gameController;
    MyPlayerContext _myPlayerContext;
    GameObject _createdProgressBar;
    GameObject _createdGenius;
    bool _bonusIsReadyToBeShown;
    UIObjectsScaler _objectScaler;

    /// <summary>
    /// Within this class it is read only by CancelSearching, which uses it to decide whether the
    /// bonus button comes back when searching stops.
    /// </summary>
    public bool BonusIsReadyToBeShown
    {
        get { return _bonusIsReadyToBeShown; }
        set { _bonusIsReadyToBeShown = value; }
    }

    /// <summary>
    /// Setup depends on _gameController and _myPlayerContext, which Start assigns before calling
    /// it.
    /// </summary>
    public void Setup()
    {
        // IsSearching is set by GoFight and cleared by CancelSearching. It decides which of the
        // two buttons, and which music track, appear when the screen is set up again.
        if (_gameController.IsSearching)
        {
            goFightButton.SetActive(false);
            searchingCloudButton.SetActive(true);
            MusicManager.Instance.BattleMusic();
        }
        else
        {
            goFightButton.SetActive(true);
            searchingCloudButton.SetActive(false);
            MusicManager.Instance.MenuMusic();
        }

        // Plain values are written first; the reward checks below then overwrite some of them with
        // pre-reward values for their animations.
        UpdatePlayerSkillsAndAttacks();
        UpdatePlayerLevel();
        UpdatePlayerGems();
        UpdatePlayerCups();
        UpdatePlayerExp();

        // The exp reward runs before CheckNewLevel so that it sets the book's start fill and reads
        // IsLevelUp before the level-up path clears it. CheckNewLevel forces a full book only when
        // no exp reward is pending.
        CheckPlayerExpReward();
        CheckNewLevel();
        CheckBookAnimation();
        CheckPlayerGemsReward();
        CheckPlayerVinciReward();
        CheckAchievementsNotification();
        CheckStudiesNotification();
        bonusController.ShowSkillBoosts();

        // Either an ad bonus that has just arrived or a bonus stored on the player shows the bonus
        // button once an ad is ready. Only the ad flag is cleared here.
        if (_gameController.AdsComponent.NewBonusArrived || GameController.Instance.MyPlayerContext.NewBonus != null)
        {
            GameObject.FindGameObjectWithTag("Ads Controller").GetComponent<AdsController>().ShowBonusButtonWhenAdReady();
            _gameController.AdsComponent.NewBonusArrived = false;
        }

        SetSubscribersNotification(_myPlayerContext.Subscribers);
        UpdateSafeguardNotification(_gameController.Safeguarded);
        _gameController.ActivateSocials();
        // Invites are handed on and then cleared, so a later Setup does not process them again.
        if (_myPlayerContext.FightInvites != null)
        {
            _gameController.FriendChallengesComponent.ProcessChallengesFromFriend(_myPlayerContext.FightInvites);
            _myPlayerContext.FightInvites = null;
        }

        // The same one-shot pattern applies: the dialog appears once and the flag is cleared.
        if (_gameController.MyPlayerContext.InfinityEnergyDay)
        {
            _infinityEnergyDayDialog.SetActive(true);
            _gameController.MyPlayerContext.InfinityEnergyDay = false;
        }

        ShowReview();
        CheckServerMessage();

        // Once the menu is set up, character assets and unused resources are released.
        Singleton<AssetsLoader>.Instance.UnloadCharacters(null);
        Resources.UnloadUnusedAssets();
    }

    void Start()
    {
        _gameController = GameController.Instance;
        _objectScaler = UIObjectsScaler.Instance;
        _myPlayerContext = _gameController.MyPlayerContext;

        SetBackground();

        Transform parent = backgroundObject.transform;

        // The null checks keep the avatar and the progress bar from being created twice.
        if (_createdGenius == null)
        {
            _createdGenius = Instantiate(genius, parent);
            _createdGenius.GetComponent<Genius>().SetGenius(_gameController.MyPlayerContext.Equipped, (Character)_gameController.MyPlayerContext.GeniusIndex);
        }
        if (_createdProgressBar == null)
        {
            _createdProgressBar = Instantiate(playerProgressBar, backgroundObject.transform);
        }

        // Both subscriptions are removed in OnDestroy.
        _myPlayerContext.SubscribersCounterChanged += SetSubscribersNotification;
        _gameController.SafeguardChanged += UpdateSafeguardNotification;

        Setup();
    }

    void CheckPlayerExpReward()
    {
        // When a fight left an exp reward, the book is set to the start fraction first, and then
        // the exp cloud is launched. The book fill animation and the clearing of HaveExpReward
        // happen only in the cloud's callback.
        if (_gameController.FightComponent.HaveExpReward == true)
        {
            if (!rewardsCloud.gameObject.activeSelf)
            {
                rewardsCloud.gameObject.SetActive(true);
            }

            float[] expValues = GetExpValuesForBookAnimation(_gameController.FightComponent.ExpReward);
            bookSlot.SetExpLevel(expValues[0]);

            rewardsCloud.LaunchRewardCloud(CloudTypes.Exp,
                () =>
                {
                    RunExpBookAnimation(expValues[0], expValues[1], null);
                    _gameController.FightComponent.HaveExpReward = false;
                },
                0,
                _gameController.FightComponent.ExpReward);
        }
    }

    /// <summary>
    /// Returns the start and target fill fractions of the exp book. On a level-up it starts from
    /// the saved prevExp / prevMaxExp, using 0 when prevMaxExp is missing or 0 so there is no
    /// division by zero, and fills to 1. Otherwise it backs the reward out of the current exp:
    /// current 70, a reward of 20 and 100 needed for the next level give 0.5 to 0.7.
    /// </summary>
    public float[] GetExpValuesForBookAnimation(int expReward)
    {
        float targetExpValue, startExpValue;
        if (_gameController.IsLevelUp)
        {
            if (PlayerPrefs.GetInt("prevMaxExp") != 0)
            {
                startExpValue = (float)PlayerPrefs.GetInt("prevExp") / PlayerPrefs.GetInt("prevMaxExp");
            }
            else
            {
                startExpValue = 0;
            }
            targetExpValue = 1;
        }
        else
        {
            targetExpValue = _gameController.MyPlayerContext.CurrentExp;
            startExpValue = targetExpValue - expReward;
            float expMaxValue = _gameController.MyPlayerContext.ExpForNextLevel;
            startExpValue /= expMaxValue;
            targetExpValue /= expMaxValue;
        }
        return new float[] { startExpValue, targetExpValue };
    }

    public void RunExpBookAnimation(float startExpValue, float targetExpValue, System.Action callback)
    {
        bookSlot.ShowBookExpAnimation(startExpValue, targetExpValue, callback);
    }

    void CheckPlayerGemsReward()
    {
        // Shows the total minus the fight reward, so the display starts from the pre-reward
        // amount; for example, 120 gems with a 20 reward shows 100. Unlike the exp reward, this
        // flag is cleared at once rather than in a callback.
        if (_gameController.FightComponent.HaveGemsReward == true)
        {
            playerGems.text = (_gameController.MyPlayerContext.Gems - _gameController.FightComponent.GemsReward).ToString();
            if (!rewardsCloud.gameObject.activeSelf)
            {
                rewardsCloud.gameObject.SetActive(true);
            }
            rewardsCloud.LaunchRewardCloud(CloudTypes.Charisma, null, 0, _gameController.FightComponent.GemsReward);
            _gameController.FightComponent.HaveGemsReward = false;
        }
    }

    void CheckPlayerVinciReward()
    {
        // Runs only after a Vinci round. The received amount is zeroed after it is displayed so it
        // shows once, and VinciRound is cleared whether or not anything was received.
        if (_gameController.FightComponent.VinciRound == true)
        {
            if (_gameController.FightComponent.RecievedVinciReward != 0)
            {
                playerGems.text = (_gameController.MyPlayerContext.Gems - _gameController.FightComponent.RecievedVinciReward).ToString();
                if (!rewardsCloud.gameObject.activeSelf)
                {
                    rewardsCloud.gameObject.SetActive(true);
                }
                rewardsCloud.LaunchRewardCloud(CloudTypes.Gems, null, _gameController.FightComponent.BaseVinciReward, _gameController.FightComponent.RecievedVinciReward);
                _gameController.FightComponent.RecievedVinciReward = 0;
            }
            _gameController.FightComponent.VinciRound = false;

            // Push notifications are initialised here only while the "notificationsReady"
            // preference key is absent.
            if (!PlayerPrefs.HasKey("notificationsReady"))
            {
                GameController.Instance.PushNotificationComponent.Init();
            }
        }
    }

    /// <summary>
    /// The first category chooses the background sprite at "Backgrounds/" plus its name. The switch
    /// adds effects for five categories; any other category gets only the sprite.
    /// </summary>
    void SetBackground()
    {
        string bgCategory = _myPlayerContext.Categories[0];
        backgroundObject.GetComponent<Image>().sprite = Resources.Load<Sprite>("Backgrounds/" + bgCategory);

        switch (bgCategory)
        {
            case "sport":
                Instantiate(firePrefab, backgroundObject.transform);
                break;
            case "science":
                GameObject smallFlask = Instantiate(chemicalReactionPrefab, backgroundObject.transform);
                // The first flask's burst count is set to 0, and the second flask is moved to a
                // fixed local position, so the two copies of the same prefab differ.
                var smallEmission = smallFlask.GetComponent<ParticleSystem>().emission;
                smallEmission.burstCount = 0;

                GameObject bigFlask = Instantiate(chemicalReactionPrefab, backgroundObject.transform);

                bigFlask.transform.localPosition = new Vector3(70, -90, -100);

                break;
            case "geography":
                // Geography swaps in the "geography empty" sprite and spawns its objects. The
                // balloon and boat coroutines run on this component, so they stop when this object
                // is destroyed or deactivated.
                backgroundObject.GetComponent<Image>().sprite = Resources.Load<Sprite>("Backgrounds/geography empty");

                GeographyObjectsManager.SpawnGeoObjects(backgroundObject.transform);

                StartCoroutine(GeographyObjectsManager.MoveBalloon());
                StartCoroutine(GeographyObjectsManager.MoveBoat());
                break;
            case "art":
                GameObject firstPaint = Instantiate(paintDropPrefab, backgroundObject.transform);

                ArtObjectsManager.PlaceRedDrop(firstPaint);

                GameObject secondPaint = Instantiate(paintDropPrefab, backgroundObject.transform);

                ArtObjectsManager.PlaceBlueDrop(secondPaint);
                break;
            case "history":
                Instantiate(flyingStarsPrefab, backgroundObject.transform);
                break;
        }
    }

    /// <summary>
    /// Called from Setup with the current count and again whenever the subscriber counter changes;
    /// a count of zero or less hides the badge.
    /// </summary>
    void SetSubscribersNotification(int subscribers)
    {
        if (subscribers > 0)
        {
            cupsNotification.GetComponentInChildren<Text>().text = subscribers.ToString();
            cupsNotification.SetActive(true);
        }
        else
        {
            cupsNotification.SetActive(false);
        }
    }

    /// <summary>
    /// A server message is shown in a dialog once and then cleared.
    /// </summary>
    void CheckServerMessage()
    {
        if (_myPlayerContext.ServerMessage != null)
        {
            DialogBox.Create(LocalizationManager.Instance.GetLocalizedValue("notification"), _myPlayerContext.ServerMessage);
            _myPlayerContext.ServerMessage = null;
        }
    }

    void UpdateSafeguardNotification(bool guarded)
    {
        // The badge is shown while the player is not safeguarded.
        safeguardNotification.SetActive(!guarded);
    }

    /// <summary>
    /// On a level-up the label shows Level minus 1, the level before the rise. The book is set full
    /// unless the exp reward path has already set its start fraction.
    /// </summary>
    public void CheckNewLevel()
    {
        if (_gameController.IsLevelUp)
        {
            playerLevel.text = (_gameController.MyPlayerContext.Level - 1).ToString();

            if (!_gameController.FightComponent.HaveExpReward)
            {
                bookSlot.SetExpLevel(1);
            }

            RunLevelUpAnimation(_gameController.MyPlayerContext.Level);
        }
    }

    /// <summary>
    /// The energy refill and the clearing of IsLevelUp happen at once, before the cloud's callback.
    /// The callback rechecks the book animation, forces a bubble effect, and animates the book from
    /// empty to the current exp fraction of the new level.
    /// </summary>
    void RunLevelUpAnimation(int level)
    {
        if (!rewardsCloud.gameObject.activeSelf)
        {
            rewardsCloud.gameObject.SetActive(true);
        }

        rewardsCloud.LaunchRewardCloud(CloudTypes.Book,
            () =>
            {
                CheckBookAnimation();
                // This relies on the book slot's child at index 2 carrying a BubbleButton.
                bookSlot.transform.GetChild(2).GetComponent<BubbleButton>().ForceBubbleEffect();
                float expMaxValue = _gameController.MyPlayerContext.ExpForNextLevel;
                float targetExpValue = _gameController.MyPlayerContext.CurrentExp;
                RunExpBookAnimation(0, targetExpValue / expMaxValue, null);
            },
            level);

        GameController.Instance.EnergyComponent.Refill();
        _gameController.IsLevelUp = false;
    }


    void OnDestroy()
    {
        _myPlayerContext.SubscribersCounterChanged -= SetSubscribersNotification;
        _gameController.SafeguardChanged -= UpdateSafeguardNotification;
    }

    /// <summary>
    /// MaxHealth is passed for both health arguments.
    /// </summary>
    public void UpdatePlayerSkillsAndAttacks()
    {
        _createdProgressBar.GetComponent<PlayerProgress>().SetPlayerProgress(
            _gameController.MyPlayerContext.PlayerName,
            _gameController.MyPlayerContext.MaxHealth, _gameController.MyPlayerContext.MaxHealth,
            _gameController.MyPlayerContext.SumSkills, _gameController.MyPlayerContext.ExploredSkillsSum,
            _gameController.GetPlayerAttacks(), true);
    }

    public void UpdatePlayerGems()
    {
        playerGems.text = _gameController.MyPlayerContext.Gems.ToString();
    }

    public void UpdatePlayerCups()
    {
        playerCups.text = _gameController.MyPlayerContext.CupsNumber.ToString();
    }

    public void UpdatePlayerExp()
    {
        float expValue = _gameController.MyPlayerContext.CurrentExp;
        float expMaxValue = _gameController.MyPlayerContext.ExpForNextLevel;

        bookSlot.SetExpLevel(expValue / expMaxValue);
    }

    public void UpdatePlayerGemsWithAnimation()
    {
        MusicManager.Instance.Gems(false);
        StartCoroutine(UpdatingPlayerGems());
    }

    /// <summary>
    /// Counts from the number currently displayed up to the stored gems. t grows by
    /// gemsSpeedOnAchievement per second, so a speed of 2 takes about half a second. The last line
    /// writes the exact total, because the loop stops before t reaches 1.
    /// </summary>
    IEnumerator UpdatingPlayerGems()
    {
        // The text must hold a plain integer here, which the updates and reward checks above
        // write.
        float startGems = int.Parse(playerGems.text);
        float endGems = _gameController.MyPlayerContext.Gems;
        float t = 0f;

        while (t < 1f)
        {
            playerGems.text = ((int)Mathf.Lerp(startGems, endGems, t)).ToString();
            t += gemsSpeedOnAchievement * Time.deltaTime;

            yield return null;
        }
        playerGems.text = _gameController.MyPlayerContext.Gems.ToString();
    }

    void UpdatePlayerLevel()
    {
        playerLevel.text = _gameController.MyPlayerContext.Level.ToString();
    }

    /// <summary>
    /// The count is written to the badge's first child; the badge is hidden when the count is zero
    /// or less.
    /// </summary>
    public void CheckAchievementsNotification()
    {
        int notificationCount = _gameController.MyPlayerContext.AchievementsNotificationNumber;
        if (notificationCount > 0)
        {
            achievementsNotification.SetActive(true);
            achievementsNotification.transform.GetChild(0).gameObject.GetComponent<Text>().text = notificationCount.ToString();
        }
        else
        {
            achievementsNotification.SetActive(false);
        }
    }

    public void CheckStudiesNotification()
    {
        int studyingCourses = _gameController.StudyComponent.studiesNotificationNumber;
        if (studyingCourses > 0)
        {
            studiesNotification.SetActive(true);
            studiesNotification.transform.GetChild(0).gameObject.GetComponent<Text>().text = studyingCourses.ToString();
        }
        else
        {
            studiesNotification.SetActive(false);
        }
    }

    /// <summary>
    /// The book animates while AvailableSkills is above zero and stops otherwise.
    /// </summary>
    public void CheckBookAnimation()
    {
        if (GameController.Instance.MyPlayerContext.AvailableSkills > 0)
        {
            book.StartAnimation();
        }
        else
        {
            book.StopAnimation();
        }
    }

    public void ShowReview()
    {
        // When ShowReview equals 1, a rating dialog is shown once, the flag is reset to 0, and the
        // server is told the dialog was shown.
        if (_gameController.MyPlayerContext.ShowReview == 1)
        {
            LocalizationManager localization = LocalizationManager.Instance;
            DialogBox.Create(
                localization.GetLocalizedValue("notification"),
                localization.GetLocalizedValue("enjoyingBeGenius"),
                localization.GetLocalizedValue("rate"),
                () => Application.OpenURL("market://details?id=com.peldaria.begenius"),
                true,
                null);
            _gameController.MyPlayerContext.ShowReview = 0;
            ConnectionController.Instance.ReviewShowed();
        }
    }

    public void GoBuyGems()
    {
        inputHandler.GoShoppingGems();
    }

    /// <summary>
    /// Loads a prefab by resource path and creates it under the windows holder, returning the new
    /// instance.
    /// </summary>
    public GameObject CreateWindow(string resourceName)
    {
        GameObject resource = (GameObject)Resources.Load(resourceName);
        return Instantiate(resource, placeForWindows);
    }

    public GameObject GetPlayerInfoWindow()
    {
        return playerInfoWindow;
    }

    public void GoFight()
    {
        // Searching starts only with enough energy and after the server accepts. Otherwise a
        // dialog offers the shop or studies, and each choice, including closing, is logged to
        // analytics.
        if (_gameController.EnergyComponent.EnoughForFight)
        {
            ConnectionController.Instance.StartOpponentSearching((JSArray args, JSTPError error) =>
            {
                if (error != null)
                {
                    Debug.Log("StartOpponentSearching failed!");
                }
                else
                {
                    // Buttons are made non-interactable during the swap animation so they cannot
                    // be pressed again midway. Each is re-enabled once its scaling finishes.
                    goFightButton.GetComponent<Button>().interactable = false;
                    _objectScaler.ScaleObject(goFightButton, ScalingDirections.Down, ScalingModes.Window, () =>
                    {
                        goFightButton.SetActive(false);
                        goFightButton.GetComponent<Button>().interactable = true;
                        searchingCloudButton.SetActive(true);
                        searchingCloudButton.GetComponent<Button>().interactable = false;
                        // The cloud's scale is reset to one before it is scaled up.
                        searchingCloudButton.GetComponent<RectTransform>().localScale = Vector2.one;

                        _objectScaler.ScaleObject(searchingCloudButton, ScalingDirections.Up, ScalingModes.Window, () =>
                        {
                            searchingCloudButton.GetComponent<Button>().interactable = true;
                        });
                    });

                    // IsSearching lets a later Setup restore the searching state.
                    _gameController.SilentCounter = 0;
                    _gameController.IsSearching = true;
                    bonusController.HildeBonusButton();
                    MusicManager.Instance.StopMenuMusic();
                    MusicManager.Instance.BattleMusic();
                }
            });
        }
        else
        {
            MusicManager.Instance.EnergyOut();

            LocalizationManager localization = LocalizationManager.Instance;
            DialogBox.Create(
                localization.GetLocalizedValue("notification"),
                localization.GetLocalizedValue("notEnoughEnergy"),
                localization.GetLocalizedValue("shop"),
                () =>
                {
                    Analytics.CustomEvent("MainNotEnoughForFight", new System.Collections.Generic.Dictionary<string, object> { { "Action", "Shop" } });
                    // ShopTypeToOpen is set before the scene loads, so the shop opens on energy.
                    GameController.Instance.ShopTypeToOpen = ShopType.Energy;
                    SceneLoader.LoadScene(QZScene.Shop);
                },
                localization.GetLocalizedValue("studies"),
                () =>
                {
                    Analytics.CustomEvent("MainNotEnoughForFight", new System.Collections.Generic.Dictionary<string, object> { { "Action", "Study" } });
                    inputHandler.ShowStudies();
                },
                true,
                () =>
                {
                    Analytics.CustomEvent("MainNotEnoughForFight", new System.Collections.Generic.Dictionary<string, object> { { "Action", "Close" } });
                }
            );
        }
    }

    /// <summary>
    /// Reverses GoFight. Once the server confirms, it logs the search timer, swaps the cloud back
    /// to the fight button, restores the bonus button only if it is ready, and switches the music
    /// back.
    /// </summary>
    public void CancelSearching()
    {
        ConnectionController.Instance.CancelOpponentSearching((JSArray args, JSTPError error) =>
        {
            if (error != null)
            {
                Debug.Log("CancelOpponentSearching failed!");
            }
            else
            {
                Analytics.CustomEvent("MainFightSearchCancel",
                    new System.Collections.Generic.Dictionary<string, object> { { "Timer", searchingCloudButton.GetComponent<SearchingCloud>().GetTimerValue() } });

                searchingCloudButton.GetComponent<Button>().interactable = false;
                _objectScaler.ScaleObject(searchingCloudButton, ScalingDirections.Down, ScalingModes.Window, () =>
                {
                    searchingCloudButton.SetActive(false);
                    searchingCloudButton.GetComponent<Button>().interactable = true;
                    goFightButton.SetActive(true);
                    goFightButton.GetComponent<Button>().interactable = false;
                    goFightButton.GetComponent<RectTransform>().localScale = Vector2.one;

                    _objectScaler.ScaleObject(goFightButton, ScalingDirections.Up, ScalingModes.Window, () =>
                    {
                        goFightButton.GetComponent<Button>().interactable = true;
                    });
                });

                _gameController.IsSearching = false;
                if (_bonusIsReadyToBeShown)
                {
                    bonusController.ShowBonusButton();
                }
                MusicManager.Instance.StopBattleMusic();
                MusicManager.Instance.MenuMusic();
            }
        });
    }
}
