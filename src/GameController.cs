/*
 * Acts as the single persistent controller of the game. Awake builds the components and wires
 * connection, social and level-up events to handlers here. Start then applies stored preferences
 * and begins the startup chain: loading, then login, then registration when login asks for it, and
 * back to login if registration fails or is canceled. KeepConnectionOnPause is raised around these
 * steps and around Google Play sign-in, so ApplicationPause leaves the connection alone while they
 * run. When the app resumes, the controller either reuses the live connection and logs in again or
 * restarts loading from scratch.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using Localization;
using JSTP.Types;
using JSTP.Constants;
using UnityEngine.SceneManagement;
using SocialsLowLevel;
using Friends;

public class GameController : MonoBehaviour
{
    public static GameController Instance { get; private set; }
    public MyPlayerContext MyPlayerContext { get; private set; }

    #region Components
    private GetPlayerContextComponent _getPlayerContextComponent;
    public FriendChallengesComponent FriendChallengesComponent { get; private set; }

    public FightComponent FightComponent { get; private set; }

    public StudyComponent StudyComponent { get; private set; }
    public EnergyComponent EnergyComponent { get; private set; }

    public ChatComponent ChatComponent { get; private set; }

    public AdsComponent AdsComponent { get; private set; }

    private ConnectionComponent _connectionComponent;
    private LogoComponent _logoComponent;
    private LoadingComponent _loadingComponent;
    public LoginComponent LoginComponent { get; private set; }

    public PushNotificationComponent PushNotificationComponent { get; private set; }

    public Purchaser PurchaseComponent { get; private set; }

    public GooglePlayComponent GooglePlayComponent { get; private set; }
    public FacebookComponent FacebookComponent { get; private set; }
    #endregion

    #region Menu
    public ShopType ShopTypeToOpen { get; set; }
    #endregion

    #region Account
    public delegate void SafeguardChangingHandler(bool guarded);
    public event SafeguardChangingHandler SafeguardChanged;

    /// <summary>
    /// True when at least one social account is linked. For example, Facebook unlinked and Google
    /// Play linked gives false | true = true.
    /// </summary>
    public bool Safeguarded
    {
        get
        {
            bool guarded = FacebookComponent.IsLinked;
            guarded |= GooglePlayComponent.IsLinked;
            return guarded;
        }
    }
    #endregion

    #region Searching
    public bool IsSearching { get; set; }
    #endregion

    #region Study
    public int SilentCounter { get; set; }
    #endregion

    #region LevelUp
    public bool IsLevelUp { get; set; }
    #endregion

    #region Pause
    private GameObject _bp;

    public bool IsPaused { get; private set; }

    /// <summary>
    /// While true, ApplicationPause only records IsPaused and skips every disconnect and reconnect
    /// step. It is raised around loading, login and Google Play sign-in, and lowered when they
    /// finish.
    /// </summary>
    public bool KeepConnectionOnPause { get; set; }
    #endregion

    private void Awake()
    {
        // In the editor the game keeps running when the window loses focus, so pause handling is
        // not triggered by switching windows.
        if (Application.isEditor)
        {
            Application.runInBackground = true;
        }

        // Outside debug builds logging is switched off globally, so the Debug.Log calls here and
        // in the components print nothing there.
        if (!Debug.isDebugBuild)
        {
            Debug.unityLogger.logEnabled = false;
        }

        // The first instance becomes the singleton and later copies destroy themselves before the
        // rest of Awake, so event subscriptions below come from one live object only.
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        DontDestroyOnLoad(gameObject);

        // vSyncCount must be 0 for targetFrameRate to take effect, so the pair caps the game at 60
        // frames per second; the screen is also kept from sleeping.
        Application.targetFrameRate = 60;
        QualitySettings.vSyncCount = 0;
        Input.multiTouchEnabled = false;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        // MyPlayerContext is created before the components because GooglePlayComponent reads it
        // through the controller in its IsLinked and UserId properties.
        MyPlayerContext = new MyPlayerContext();
        FightComponent = new FightComponent();
        FriendChallengesComponent = new FriendChallengesComponent(this);
        StudyComponent = new StudyComponent();
        EnergyComponent = new EnergyComponent();
        ChatComponent = new ChatComponent();
        AdsComponent = new AdsComponent();
        _getPlayerContextComponent = new GetPlayerContextComponent();
        _logoComponent = new LogoComponent();
        _loadingComponent = new LoadingComponent();
        LoginComponent = new LoginComponent();

        // GooglePlayComponent's constructor reads GameController.Instance, so Instance must
        // already be assigned above. Both social components report link changes to CheckSafeguard,
        // which re-raises them as SafeguardChanged.
        GooglePlayComponent = new GooglePlayComponent();
        GooglePlayComponent.AuthenticationStatusChanged += CheckSafeguard;

        FacebookComponent = new FacebookComponent();
        FacebookComponent.AuthenticationStatusChanged += CheckSafeguard;

        PushNotificationComponent = new PushNotificationComponent();
        PurchaseComponent = new Purchaser();

        _connectionComponent = new ConnectionComponent();
        // The server can ask to run the main scene (context is fetched and then the main scene
        // loads), push context updates (parsed without reloading), or report a login from another
        // device.
        ConnectionController.Instance.OnRunMainEvent += RunMainHandler;
        ConnectionController.Instance.UpdateGameContextEvent += UpdateGameContextHandler;
        ConnectionController.Instance.OnAnotherDevice += OnAnotherDeviceHandler;

        MyPlayerContext.LevelUp += LevelUpHandler;
    }

    private void Start()
    {
        // A duplicate that destroys itself in Awake is still started before it goes; it starts nothing.
        if (Instance != this)
        {
            return;
        }
        Debug.Log("GameController: Start");
        // Preferences are read before loading starts, so the chosen language is set before any
        // localized text is shown.
        CheckPlayerPrefsData();
        StartLoading();
    }

    private void CheckPlayerPrefsData()
    {
        // The value 1 is written only when the key is absent, so a value stored earlier is kept.
        if (!PlayerPrefs.HasKey(BWFHelper.PrefsKey))
        {
            PlayerPrefs.SetInt(BWFHelper.PrefsKey, 1);
        }
        if (PlayerPrefs.HasKey("lang"))
        {
            // The stored integer is cast straight to the Language enum.
            LocalizationManager.Instance.SetLanguage((Language)PlayerPrefs.GetInt("lang"));
        }
        else
        {
            LocalizationManager.Instance.SetDefaultLanguage();
        }
    }

    private void StartLogo()
    {
        _logoComponent.Run(StartLoading);
    }

    /// <summary>
    /// Disconnect handling stays off and the connection is kept across pauses for the whole loading
    /// step. Both are restored only in the completion callback, which then moves on to login. Also
    /// used as the full restart path by the another-device dialog and by a resume without a
    /// connection.
    /// </summary>
    public void StartLoading()
    {
        _connectionComponent.DisableDisconnectHandling();
        KeepConnectionOnPause = true;
        _loadingComponent.Run(() =>
        {
            KeepConnectionOnPause = false;
            _connectionComponent.EnableDisconnectHandling();
            StartLogin();
        });
    }

    /// <summary>
    /// Input is hard-blocked until the login result arrives. Only NeedRegistration leads anywhere
    /// further; any other result just releases the blocks and stops the reconnecting animation.
    /// </summary>
    public void StartLogin()
    {
        KeepConnectionOnPause = true;
        InteractionBlocker.Instance.BlockHard();
        LoginComponent.LogIn(result =>
        {
            KeepConnectionOnPause = false;
            InteractionBlocker.Instance.UnblockHard();
            ReconnectingBlocker.Instance.StopReconnectingAnimation();

            if (result == LoginResult.NeedRegistration)
            {
                StartRegistration();
            }
        });
    }

    /// <summary>
    /// A new RegistrationComponent is made for each attempt. Failed or Canceled sends the player
    /// back to login, so login and registration alternate until one of them ends the loop.
    /// </summary>
    private void StartRegistration()
    {
        RegistrationComponent registrationComponent = new RegistrationComponent();
        registrationComponent.StartRegistration(result =>
        {
            if (result == RegistrationResult.Failed || result == RegistrationResult.Canceled)
            {
                StartLogin();
            }
        });
    }

    /// <summary>
    /// On success the new genius's sprites are loaded before the main scene reloads. Failure or
    /// cancel reloads the main scene directly, and any other result does nothing.
    /// </summary>
    public void ChangeCharacter()
    {
        CharacterChangingComponent characterChangingComponent = new CharacterChangingComponent();
        characterChangingComponent.StartChanging(result =>
        {
            if (result == ChangingCharacterResult.Failed || result == ChangingCharacterResult.Canceled)
            {
                SceneLoader.LoadScene(QZScene.MainScene);
            }
            else if (result == ChangingCharacterResult.Success)
            {
                MyGeniusSpritesLoader.LoadMyGeniusSprites((Character)MyPlayerContext.GeniusIndex, () =>
                {
                    SceneLoader.LoadScene(QZScene.MainScene);
                });
            }
        });
    }

    public void RunMainHandler()
    {
        _getPlayerContextComponent.GetPlayerContext(Instance, () =>
        {
            SceneLoader.LoadScene(QZScene.MainScene);
        });
    }

    private void UpdateGameContextHandler(JSArray args)
    {
        // withCallback is false, so a pushed update refreshes the parsed state without reloading
        // sprites or running the stored callback.
        _getPlayerContextComponent.PickUpContext((JSObject)args[0], Instance, false);
    }

    private void LevelUpHandler(int level)
    {
        IsLevelUp = true;
    }

    private void CheckSafeguard()
    {
        // The null check covers the case where nothing is subscribed yet.
        if (SafeguardChanged != null)
        {
            SafeguardChanged(Safeguarded);
        }
    }

    public int[] GetPlayerAttacks()
    {
        // The order is fixed: strong, neutral, weak.
        return new int[3] { MyPlayerContext.StrongAttack,
                            MyPlayerContext.NeutralAttack,
                            MyPlayerContext.WeakAttack};
    }

    /// <summary>
    /// Counts inventory slots whose name is not the empty string. For example, {"a", "", "b"} gives
    /// 2.
    /// </summary>
    public int GetInventoryLength()
    {
        int result = 0;
        foreach (string name in MyPlayerContext.Inventory)
        {
            if (name != string.Empty)
            {
                result++;
            }
        }
        return result;
    }

    /// <summary>
    /// SetGems overwrites the total, while AddGems adds to it; a negative argument lowers the
    /// total.
    /// </summary>
    public void SetGems(int gemsNum)
    {
        MyPlayerContext.Gems = gemsNum;
    }

    public void AddGems(int gemsNum)
    {
        MyPlayerContext.Gems += gemsNum;
    }

    /// <summary>
    /// Only Facebook is reactivated here, and friends are refreshed only after its silent login
    /// succeeds.
    /// </summary>
    public void ActivateSocials()
    {
        if (FacebookComponent.IsLinked)
        {
            FacebookComponent.LogInSilently(success =>
            {
                if (success)
                {
                    FacebookComponent.UpdateFriends(null);
                }
            });
        }
    }

    /// <summary>
    /// Shows a dialog whose only button restarts from loading.
    /// </summary>
    private void OnAnotherDeviceHandler(JSArray args)
    {
        LocalizationManager lm = LocalizationManager.Instance;
        DialogBox.Create(lm.GetLocalizedValue("notification"),
                         lm.GetLocalizedValue("onAnotherDevice"),
                         lm.GetLocalizedValue("restart"),
                         StartLoading,
                         false);
    }

    /// <summary>
    /// The fail callback runs before the dialog is created. The dialog's shop button sets
    /// ShopTypeToOpen to Energy before the shop scene loads, so that scene can read which shop to
    /// show.
    /// </summary>
    public void CheckFightAvailability(Action successCallback, Action failCallback)
    {
        LocalizationManager lm = LocalizationManager.Instance;
        if (EnergyComponent.EnoughForFight)
        {
            if (successCallback != null)
            {
                successCallback.Invoke();
            }
        }
        else
        {
            if (failCallback != null)
            {
                failCallback.Invoke();
            }
            DialogBox.Create(lm.GetLocalizedValue("notification"),
                             lm.GetLocalizedValue("notEnoughEnergy"),
                             lm.GetLocalizedValue("shop"),
                             delegate
                             {
                                 ShopTypeToOpen = ShopType.Energy;
                                 SceneLoader.LoadScene(QZScene.Shop);
                             },
                             true);
        }
    }

    private void OnApplicationPause(bool pause)
    {
        ApplicationPause(pause);
    }

    private void ApplicationPause(bool pause)
    {
        Debug.Log("GameController: ApplicationPause: " + pause);
        IsPaused = pause;
        Scene scene = SceneManager.GetActiveScene();
        // These scenes belong to startup and account setup. Pausing in them, or while
        // KeepConnectionOnPause is set, changes only IsPaused.
        if (scene.name == "Start" || 
            scene.name == "Logo" || 
            scene.name == "Loading" || 
            scene.name == "Login" || 
            scene.name == "Category Menu" || 
            scene.name == "Character Selection" || 
            scene.name == "Player Name" ||
            KeepConnectionOnPause)
        {
            return;
        }
        // On pause: searching and friend challenges are stopped, pending blocking calls are
        // invalidated, incoming events are ignored and disconnect handling is turned off and
        // reset. Chat is cleared and the session logged out only if currently logged in.
        if (pause)
        {
            IsSearching = false;
            FriendChallengesComponent.CancelAllChallenges();
            ConnectionController.Instance.InvalidateBlockingCalls();
            ConnectionController.Instance.HandleIncomeEvents = false;
            _connectionComponent.DisableDisconnectHandling();
            _connectionComponent.ResetConnectionProblemHandling();
            if (LoginComponent.Status == LoginStatus.LoggedIn)
            {
                ChatComponent.Posts.Clear();
                LoginComponent.LogOut();
            }
            MusicManager.Instance.StopMenuMusic();
            MusicManager.Instance.StopBattleMusic();
            ReconnectingBlocker.Instance.MakeScreenshot();
        }
        else
        {
            // On resume, a connection that is still alive is reused: the reconnecting animation
            // starts, events flow again and login runs if the pause logged out. Otherwise the
            // whole chain restarts from loading.
            if (ConnectionController.Instance.IsConnected && ConnectionController.Instance.CheckConnection())
            {
                ReconnectingBlocker.Instance.StartReconnectingAnimation();
                ConnectionController.Instance.HandleIncomeEvents = true;
                if (LoginComponent.Status != LoginStatus.LoggedIn)
                {
                    StartLogin();
                }
                _connectionComponent.EnableDisconnectHandling();
            }
            else
            {
                StartLoading();
            }
        }
    }
}
