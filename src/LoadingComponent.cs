/*
 * Runs the startup sequence on the loading scene as a chain of asynchronous steps. It connects to
 * the server, sets up push notifications and purchases, checks app and data updates, fetches asset
 * bundles, then loads the map and game data. Control then goes back through the callback given to
 * Run. NextStep dispatches on the shared _step counter, and each step calls NextStep when it
 * finishes, often from a server or dialog callback, so the steps run strictly in order. A
 * disconnection while loading restarts the chain from the connection step, while server errors
 * show a dialog that retries only the failed step.
 */
using System;
using System.Collections;
using Crosstales.BWF;
using JSTP.Types;
using Localization;
using SimpleDiskUtils;
using SocialsLowLevel;
using UnityEngine;
using UnityEngine.SceneManagement;
using Application = UnityEngine.Application;
using Debug = UnityEngine.Debug;
using PlayerPrefs = UnityEngine.PlayerPrefs;
using SystemInfo = UnityEngine.SystemInfo;
using File = System.IO.File;
using Directory = System.IO.Directory;
using Path = System.IO.Path;

public class LoadingComponent
{
    /// <summary>
    /// Invoked by EndLoading once all steps are done, so Run must have set it first.
    /// </summary>
    private Action _afterLoadingCallback;

    private LoadingSceneController _sceneController;
    /// <summary>
    /// Index of the next step for NextStep to run: 0 is the connection step and 7 ends loading.
    /// </summary>
    private int _step;

    #region Public methods

    /// <summary>
    /// Loading begins only once the scene controller is available, so the steps never run before
    /// the loading scene exists.
    /// </summary>
    public void Run(Action callback)
    {
        _afterLoadingCallback = callback;

        SceneLoader.LoadScene<LoadingSceneController>(QZScene.Loading, controller =>
        {
            _sceneController = controller;
            StartLoading();
        });
    }

    #endregion

    #region Load actions

    private void StartLoading()
    {
        MusicManager.Instance.LoadingMusic();
        // Resetting the counter here means each Run starts again from the connection step.
        _step = 0;
        NextStep();
    }

    private void NextStep()
    {
        // The switch reads _step before incrementing it. From 0, ConnectToServer runs and _step
        // becomes 1, so the next call runs InitPushNotifications. Values past 7 match no case and
        // do nothing.
        switch (_step++)
        {
            case 0:
                ConnectToServer();
                break;
            case 1:
                InitPushNotifications();
                break;
            case 2:
                InitPurchaser();
                break;
            case 3:
                CheckForUpdates();
                break;
            case 4:
                CheckForAssetBundles();
                break;
            case 5:
                LoadMap();
                break;
            case 6:
                LoadGameInfo();
                break;
            case 7:
                EndLoading();
                break;
        }
    }

    #endregion

    #region Actions

    private void ConnectToServer()
    {
        var connection = ConnectionController.Instance;
        // An existing connection skips host setup and the disconnection handler, and the chain
        // moves straight on.
        if (connection.IsConnected)
        {
            ConnectedHandler();
            return;
        }

        // Registered before connecting so that a drop at any later step during loading goes to
        // DisconnectedHandler; EndLoading clears it.
        connection.SetDisconnectionHandler(DisconnectedHandler);

        var hosts = new[] {"200.peldaria.example", "203.0.113.10", "2001:db8::2", "2001:db8::3"};
        // Init runs before both connect paths below, including the one deferred to the dialog
        // button.
        connection.Init(hosts, 6004);
        // With no network reachable, no attempt is made until the user presses reconnect. That
        // press makes one attempt, and if it fails the error lands in ConnectionFailedHandler.
        if (UnityEngine.Application.internetReachability == NetworkReachability.NotReachable)
        {
            Debug.Log("Check your internet connection");
            LocalizationManager localization = LocalizationManager.Instance;
            DialogBox.Create(localization.GetLocalizedValue("connectionError"),
                localization.GetLocalizedValue("checkYourConnection"),
                localization.GetLocalizedValue("reconnect"), () =>
                {
                    connection.Connect(ConnectedHandler, ConnectionFailedHandler);
                });
        }
        else
            connection.Connect(ConnectedHandler, ConnectionFailedHandler);
    }

    private void ConnectedHandler()
    {
        Debug.Log("LoadingComponent: Connected");
        NextStep();
    }

    private void ConnectionFailedHandler(System.Net.Sockets.SocketError error)
    {
        Debug.Log("LoadingComponent: Connection failed");
        Debug.Log("Socket error: " + error);
        LocalizationManager localization = LocalizationManager.Instance;
        ConnectionController connection = ConnectionController.Instance;
        // A refused connection offers two retries, a plain Connect or a ForceConnect, while every
        // other socket error gets a single reconnect button. Each retry passes the same handlers,
        // so a repeated failure comes back here.
        if (error == System.Net.Sockets.SocketError.ConnectionRefused)
        {
            DialogBox.Create(localization.GetLocalizedValue("connectionError"),
                localization.GetLocalizedValue("serverIsDown"),
                localization.GetLocalizedValue("tryAgain"), () =>
                {
                    connection.Connect(ConnectedHandler, ConnectionFailedHandler);
                }, localization.GetLocalizedValue("automatic"), () =>
                {
                    connection.ForceConnect(ConnectedHandler, ConnectionFailedHandler);
                });
        }
        else
        {
            Debug.Log("Internet connection problem");
            DialogBox.Create(localization.GetLocalizedValue("connectionError"),
                localization.GetLocalizedValue("checkYourConnection"),
                localization.GetLocalizedValue("reconnect"), () =>
                {
                    connection.Connect(ConnectedHandler, ConnectionFailedHandler);
                });
        }
    }

    private void DisconnectedHandler()
    {
        Debug.Log("LoadingComponent: Disconnected");
        LocalizationManager localization = LocalizationManager.Instance;
        DialogBox.Create(localization.GetLocalizedValue("connectionError"),
            localization.GetLocalizedValue("connectionRefused"),
            localization.GetLocalizedValue("reconnect"),
            () =>
            {
                // Reconnecting reruns the whole chain from step 0 rather than the step that was
                // interrupted.
                _step = 0;
                NextStep();
            });
    }

    private void CheckForUpdates()
    {
        Debug.Log("LoadingComponent: CheckForUpdates()");

        // The request carries the platform, the app version and an SHA checksum for each of seven
        // locally stored data files under persistentDataPath. The reply goes to
        // CheckForUpdatesResult.
        var jsArgs = new JSObject();
        jsArgs["deviceType"] = new JSString(Utilities.GetDevicePlatform());
        jsArgs["version"] = new JSString(Application.version);

        var path = Path.Combine(Application.persistentDataPath, "items.json");
        jsArgs["itemsChecksum"] = new JSString(Utilities.CalculateSHA(path));

        path = Path.Combine(Application.persistentDataPath, "achievements.json");
        jsArgs["achievementsChecksum"] = new JSString(Utilities.CalculateSHA(path));

        path = Path.Combine(Application.persistentDataPath, "additionalnumbers.json");
        jsArgs["additionalNumbersChecksum"] = new JSString(Utilities.CalculateSHA(path));

        path = Path.Combine(Application.persistentDataPath, "voices.json");
        jsArgs["voicesChecksum"] = new JSString(Utilities.CalculateSHA(path));

        // The three word-list file names come from BWFHelper.SourcesFileNames for the Ua, En and
        // Ru entries.
        path = Path.Combine(Application.persistentDataPath, BWFHelper.SourcesFileNames[BadWordsCountries.Ua]);
        jsArgs["uaBadWordsChecksum"] = new JSString(Utilities.CalculateSHA(path));

        path = Path.Combine(Application.persistentDataPath, BWFHelper.SourcesFileNames[BadWordsCountries.En]);
        jsArgs["enBadWordsChecksum"] = new JSString(Utilities.CalculateSHA(path));

        path = Path.Combine(Application.persistentDataPath, BWFHelper.SourcesFileNames[BadWordsCountries.Ru]);
        jsArgs["ruBadWordsChecksum"] = new JSString(Utilities.CalculateSHA(path));

        ConnectionController.Instance.CheckForUpdates(jsArgs, CheckForUpdatesResult);
    }

    /// <summary>
    /// A call of the start that the server refused: the "server is down" dialog offers it again.
    /// </summary>
    public static void OfferAgain(Action call)
    {
        LocalizationManager localization = LocalizationManager.Instance;
        DialogBox.Create(localization.GetLocalizedValue("connectionError"),
            localization.GetLocalizedValue("serverIsDown"),
            localization.GetLocalizedValue("tryAgain"), call);
    }

    private void CheckForUpdatesResult(JSArray args, JSTP.JSTPError error)
    {
        Debug.Log("LoadingComponent: CheckForUpdates(" + args + ", " + error + ")");
        // An error reply carries no result: the check is offered again.
        if (error != null)
        {
            OfferAgain(CheckForUpdates);
            return;
        }
        // The first argument is read as an object, and a "version" key in it takes precedence over
        // any file entries.
        var jsResult = (JSObject) args[0];
        if (jsResult["version"] != null)
        {
            // NewVersionAvailable does not call NextStep, so loading stays on this step.
            NewVersionAvailable((string) (JSString) jsResult["version"]);
        }
        else
        {
            // Every other key names a file to store: it is saved under the key plus the extension
            // FileExtensionResolver gives for that key, with the string value as its contents. An
            // empty object saves nothing and moves on.
            foreach (var item in jsResult)
            {
                Debug.Log("New item: " + item);
                Utilities.SaveInFile(item.Key + FileExtensionResolver.FileExtention[item.Key], (string) (JSString) item.Value);
            }

            NextStep();
        }
    }

    private void CheckForAssetBundles()
    {
        Debug.Log("LoadingComponent: CheckForAssetBundles");
        // GetString falls back to an empty string when no version was ever stored.
        var currentVersion = new JSString(PlayerPrefs.GetString("AssetBundlesVersion", string.Empty));
        ConnectionController.Instance.CheckUpdatesForAssetBundles(currentVersion, (args, error) =>
        {   
            if (error != null)
            {
                OfferAgain(CheckForAssetBundles);
                return;
            }
            bool needToUpdate = false;
            var newVersion = (JSString)args[0];
            
            // A non-empty reply is recorded at once and forces a download. An empty reply keeps
            // the current version for any download forced below.
            if (!string.IsNullOrEmpty(newVersion))
            {
                needToUpdate = true;
                PlayerPrefs.SetString("AssetBundlesVersion", newVersion);
            }
            else
            {
                newVersion = currentVersion;
            }

            string oldDirectoryPath = Path.Combine(Application.persistentDataPath, "AssetBundles");
            // The AssetBundles directory is removed on every run, whether or not an update
            // follows.
            if (Directory.Exists(oldDirectoryPath))
                Directory.Delete(oldDirectoryPath, true);

            // If either bundle directory is missing, the download runs even when the server
            // reported no new version.
            if (!Directory.Exists(Path.Combine(Application.persistentDataPath, "CharAssetBundles")) || !Directory.Exists(Path.Combine(Application.persistentDataPath, "MapAssetBundle")))
            {
                needToUpdate = true;
            }
            
            
            if (needToUpdate)
            {
                // Both directories are cleared before downloading, so a download always starts
                // from empty folders.
                if (Directory.Exists(Path.Combine(Application.persistentDataPath, "CharAssetBundles")))
                    Directory.Delete(Path.Combine(Application.persistentDataPath, "CharAssetBundles"), true);
                
                if (Directory.Exists(Path.Combine(Application.persistentDataPath, "MapAssetBundle")))
                    Directory.Delete(Path.Combine(Application.persistentDataPath, "MapAssetBundle"), true);
                
                // Sets the required free space in the units DiskUtils.CheckAvailableSpace reports,
                // the characters' size plus the map's. A tablet needs 80 + 20 = 100 and a phone needs 30 +
                // 20 = 50.
                int neededSpace = ScreenSizeChecker.IsTablet() ? (int)AssetBundlesSizes.HighQuality : (int)AssetBundlesSizes.StandartQuality;
                neededSpace += (int)AssetBundlesSizes.Map;
                if (DiskUtils.CheckAvailableSpace(true) >= neededSpace)
                {
                    // The downloader is found by the Downloader tag, so a GameObject with that tag
                    // and a SimpleZipDownloader must exist in the scene. NextStep is its
                    // completion callback.
                    var downloader = GameObject.FindGameObjectWithTag("Downloader")
                        .GetComponent<SimpleZipDownloader>();
                    downloader.LoadAssets(newVersion, NextStep);
                }
                else
                {
                    Debug.Log("Not enough space for assets!");
                    LocalizationManager localization = LocalizationManager.Instance;
                    // The freeSpace text is formatted with the required amount as its first
                    // argument, and only an Ok button is offered.
                    DialogBox.Create(localization.GetLocalizedValue("downloadingError"),
                        string.Format(localization.GetLocalizedValue("freeSpace"), neededSpace), "Ok");
                }
            }
            else
            {
                NextStep();   
            }
        });
    }

    private void LoadMap()
    {
        // Runs after the asset bundle step, and NextStep follows as soon as LoadMap returns.
        AssetsLoader.Instance.LoadMap();
        NextStep();
    }

    private void LoadGameInfo()
    {
        Debug.Log("LoadingComponent: LoadGameInfo()");

        // These four loads run right after the update check, which may have rewritten their files.
        // The word lists are handled separately once BWFManager is ready.
        ItemsInfo.LoadData();
        AchievementsInfo.LoadData();
        AdditionalNumbersInfo.LoadData();
        VoicesInfo.LoadData();

        Coroutiner.StartCoroutine(WaitingForBWFManager(() =>
        {
            BWFHelper.Load();
            NextStep();
        }));
    }

    private IEnumerator WaitingForBWFManager(System.Action cb)
    {
        // Polls once per frame: if isReady never turns true, the callback never runs and loading
        // waits here.
        while (!BWFManager.isReady)
        {
            yield return null;
        }

        cb();
    }

    private void InitPushNotifications()
    {
        Debug.Log("LoadingComponent: InitPushNotifications");
        // Push notifications are set up only once notificationsReady has been stored; either way
        // the chain continues.
        if (PlayerPrefs.HasKey("notificationsReady"))
            GameController.Instance.PushNotificationComponent.Init();
        NextStep();
    }

    private void InitPurchaser()
    {
        Debug.Log("LoadingComponent: InitPurchaser");
        // NextStep follows Initialize immediately, without waiting for any result.
        GameController.Instance.PurchaseComponent.Initialize();
        NextStep();
    }

    private void NewVersionAvailable(string version)
    {
        Debug.Log("LoadingComponent: NewVersionAvailable(" + version + ")");
        LocalizationManager localization = LocalizationManager.Instance;
        DialogBox.Create(localization.GetLocalizedValue("notification"),
            string.Format(localization.GetLocalizedValue("newVersionAvailable"), version),
            localization.GetLocalizedValue("update"), () =>
            {
                Application.OpenURL("market://details?id=com.peldaria.begenius");
            }
        );
    }
    
    private void EndLoading()
    {
        // Clearing the handler first stops a later disconnect from restarting this loading chain
        // after control has passed to the callback.
        ConnectionController.Instance.SetDisconnectionHandler(null);
        _afterLoadingCallback();
    }

    #endregion
}
