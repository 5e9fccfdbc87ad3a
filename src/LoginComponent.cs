/*
 * Gets the player signed in, either with an object id saved in PlayerPrefs or through the login
 * scene. LogIn sends a saved id to the server for checking. A valid id leads to SignIn, while a
 * missing or rejected one loads the login scene, where the user picks a new account or a restore
 * by Facebook, Google Play or device. A restore returns an object id that is saved and then used
 * to sign in, and choosing a new account ends with LoginResult.NeedRegistration. The callback
 * given to LogIn is kept and reused by every later path, and a successful sign-in sets Status,
 * which fires the one-shot LoggedIn event.
 */
using System;
using JSTP;
using JSTP.Constants;
using JSTP.Types;
using Localization;
using SocialsLowLevel;
using Debug = UnityEngine.Debug;
using PlayerPrefs = UnityEngine.PlayerPrefs;
using SystemInfo = UnityEngine.SystemInfo;

public class LoginComponent
{
    #region Private variables

    private LoginStatus _status;
    private Action<LoginResult> _loginCallback;
    private LoginSceneController _sceneController;

    /// <summary>
    /// Set from PlayerPrefs or from a restore reply; this is the id SignIn sends.
    /// </summary>
    private string _objectId;

    #endregion

    #region Public variables

    public event Action LoggedIn;
    public event Action LoggedOut;

    public LoginStatus Status
    {
        get { return _status; }
        // Any status other than LoggedIn raises LoggedOut. Each event is cleared after it fires,
        // so subscribers hear it once and must subscribe again, and setting the same status twice
        // fires again for any new subscribers.
        private set
        {
            _status = value;
            if (_status == LoginStatus.LoggedIn)
            {
                if (LoggedIn != null)
                {
                    LoggedIn();
                    LoggedIn = null;
                }
            }
            else
            {
                if (LoggedOut != null)
                {
                    LoggedOut();
                    LoggedOut = null;
                }
            }
        }
    }

    #endregion

    #region Public methods

    public void LogIn(Action<LoginResult> callback)
    {
        // Stored before either branch, since both the server check and the login scene report
        // through it later.
        _loginCallback = callback;

        if (PlayerPrefs.HasKey("objectId"))
        {
            _objectId = PlayerPrefs.GetString("objectId");
            Debug.Log(string.Format("LoginComponent: ObjectID = {0}", _objectId));
            ConnectionController.Instance.CheckObjectId(new JSString(_objectId), CheckObjectIdHandler);
        }
        else
        {
            LoadLoginScene();
        }
    }

    private void CheckObjectIdHandler(JSArray args, JSTPError error)
    {
        // An error reply says nothing of the id: it is kept and the check is offered again.
        if (error != null)
        {
            // Input is unblocked first so the retry dialog can be used. The retry reruns LogIn,
            // which rereads the saved id.
            InteractionBlocker.Instance.UnblockHard();
            LoadingComponent.OfferAgain(() => LogIn(_loginCallback));
            return;
        }
        var result = (JSObject) args[0];
        var valid = (JSBool) result["valid"];
        if (valid)
        {
            Debug.Log("LoginComponent: objectId is valid");
            SignIn();
        }
        else
        {
            Debug.Log("LoginComponent: objectId is not valid");
            // Deleting the rejected id makes the next LogIn skip the check and go straight to the
            // login scene.
            PlayerPrefs.DeleteKey("objectId");

            LoadLoginScene();
        }
    }

    private void SignIn()
    {
        string model = SystemInfo.deviceModel;
        string deviceId = SystemInfo.deviceUniqueIdentifier;
        Debug.Log(string.Format("LoginComponent: SignIn [id = {0}, deviceId = {1}, deviceModel = {2}]",
            _objectId, deviceId, model));
        // Sends the object id, the device's unique id and its model, with null as the fourth
        // argument.
        ConnectionController.Instance.SignIn(new JSString(_objectId), new JSString(deviceId), new JSString(model), null,
            SignInCallback);
    }

    /// <summary>
    /// When an error comes back, the status stays as it was and the sign-in is offered again.
    /// </summary>
    private void SignInCallback(JSArray args, JSTPError error)
    {
        if (error == null)
        {
            // Status is set before the callback, so LoggedIn subscribers run before the caller
            // learns of success.
            Status = LoginStatus.LoggedIn;
            _loginCallback(LoginResult.Success);
        }
        else
        {
            InteractionBlocker.Instance.UnblockHard();
            LoadingComponent.OfferAgain(SignIn);
        }
    }

    public void LogOut()
    {
        Debug.Log("LoginComponent: LogOut");
        // Status changes before the sign-out request is sent, so LoggedOut subscribers run first.
        Status = LoginStatus.LoggedOut;
        ConnectionController.Instance.SignOut();
    }

    #endregion

    #region Authorization, registration and restore

    private void LoadLoginScene()
    {
        Debug.Log("LoginComponent: LoadLoginScene");

        SceneLoader.LoadScene<LoginSceneController>(QZScene.Login, controller =>
        {
            _sceneController = controller;
            NewOrRestore();
        });
    }

    private void NewOrRestore()
    {
        Debug.Log("LoginComponent: NewOrRestore");

        // Handlers are added to this controller's events each time the choice is shown.
        _sceneController.CreateAccountChoosed += NewAccountChoosedHandler;
        _sceneController.RestoreAccountChoosed += RestoreAccountChoosedHandler;

        _sceneController.ShowNewOrRestoreChoice();
    }

    private void NewAccountChoosedHandler()
    {
        Debug.Log("LoginComponent: NewAccountChoosedHandler");
        // Registration itself is left to the caller; this component only reports that it is
        // needed.
        _loginCallback(LoginResult.NeedRegistration);
    }

    private void RestoreAccountChoosedHandler(RestoreWay way)
    {
        Debug.Log("LoginComponent: RestoreAccountChoosedHandler");
        switch (way)
        {
            case RestoreWay.Facebook:
                RestoreWithFacebook();
                break;
            case RestoreWay.GooglePlay:
                RestoreWithGooglePlay();
                break;
            case RestoreWay.Device:
                RestoreWithDevice();
                break;
        }
    }

    private void RestoreWithDevice()
    {
        // Input stays blocked and the loading indicator stays shown until the server replies;
        // RestoreAccountHandler undoes both on error.
        InteractionBlocker.Instance.BlockHard();
        _sceneController.ShowLoadingIndicator();
        string deviceId = SystemInfo.deviceUniqueIdentifier;
        ConnectionController.Instance.RestoreWithDevice(new JSString(deviceId), RestoreAccountHandler);
        
    }

    private void RestoreWithFacebook()
    {
        InteractionBlocker.Instance.BlockHard();
        _sceneController.ShowLoadingIndicator();
        // Only a successful Facebook login reaches the server. An error shows facebookError, a
        // cancel just unblocks without a dialog, and a failed init shows the same error.
        SocialsLowLevel.Facebook.Init(inited =>
        {
            if (inited)
            {
                SocialsLowLevel.Facebook.LogIn(result =>
                {
                    switch (result)
                    {
                        case FacebookLogInResult.LoggedIn:
                            string id = SocialsLowLevel.Facebook.UserId;
                            ConnectionController.Instance.RestoreWithFacebook(new JSString(id), RestoreAccountHandler);
                            break;
                        case FacebookLogInResult.Error:
                            _sceneController.HideLoadingIndicator();
                            InteractionBlocker.Instance.UnblockHard();
                            LocalizationManager localization = LocalizationManager.Instance;
                            DialogBox.Create(localization.GetLocalizedValue("notification"),
                                localization.GetLocalizedValue("facebookError"));
                            break;
                        case FacebookLogInResult.Canceled:
                            _sceneController.HideLoadingIndicator();
                            InteractionBlocker.Instance.UnblockHard();
                            break;
                    }
                });
            }
            else
            {
                _sceneController.HideLoadingIndicator();
                InteractionBlocker.Instance.UnblockHard();
                LocalizationManager localization = LocalizationManager.Instance;
                DialogBox.Create(localization.GetLocalizedValue("notification"),
                    localization.GetLocalizedValue("facebookError"));
            }
        });
    }

    private void RestoreWithGooglePlay()
    {
        InteractionBlocker.Instance.BlockHard();
        _sceneController.ShowLoadingIndicator();
        GooglePlay.Init(inited =>
        {
            if (inited)
            {
                GooglePlay.LogIn(result =>
                {
                    // Any Google Play result other than Success is treated as an error.
                    if (result == GooglePlayLoginResult.Success)
                    {
                        string id = GooglePlay.UserId;
                        ConnectionController.Instance.RestoreWithGooglePlay(new JSString(id), RestoreAccountHandler);
                    }
                    else
                    {
                        _sceneController.HideLoadingIndicator();
                        InteractionBlocker.Instance.UnblockHard();
                        LocalizationManager localization = LocalizationManager.Instance;
                        DialogBox.Create(localization.GetLocalizedValue("notification"),
                            localization.GetLocalizedValue("googlePlayError"));
                    }
                });
            }
            else
            {
                _sceneController.HideLoadingIndicator();
                InteractionBlocker.Instance.UnblockHard();
                LocalizationManager localization = LocalizationManager.Instance;
                DialogBox.Create(localization.GetLocalizedValue("notification"),
                    localization.GetLocalizedValue("googlePlayError"));
            }
        });
    }

    private void RestoreAccountHandler(JSArray args, JSTPError error)
    {
        Debug.Log(string.Format("LoginComponent: RestoreAccountHandler [args = {0}, error = {1}]", args, error));
        if (error == null)
        {
            Debug.Log("LoginComponent: Account has been restored");
            var result = (JSObject) args[0];
            // The restored id is stored so that the next LogIn takes the saved-id path, and it is
            // used to sign in at once.
            _objectId = (string) (JSString) result["objId"];
            PlayerPrefs.SetString("objectId", _objectId);
            SignIn();
        }
        else
        {
            _sceneController.HideLoadingIndicator();
            InteractionBlocker.Instance.UnblockHard();
            Debug.Log(string.Format("LoginComponent: Error = {0}", error));
            LocalizationManager localization = LocalizationManager.Instance;
            // Every error from the restore call is shown as accountDoesNotExist. The user stays on
            // the login scene and can choose again.
            DialogBox.Create(localization.GetLocalizedValue("notification"),
                localization.GetLocalizedValue("accountDoesNotExist"));
        }
    }

    #endregion
}
