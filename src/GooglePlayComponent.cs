/*
 * Links the player's Google Play account to the current genius on the server and keeps
 * MyPlayerContext.GooglePlayInfo in step with that link. LogIn initializes Google Play, signs in
 * interactively, and then links a new account, accepts the account already linked, or asks before
 * relinking. Server replies go through NotForcedAccountLinkHandler, which can instead load the
 * genius that owns the account or force the link through ForcedAccountLinkHandler. LogInSilently
 * accepts only the account already linked, and Unlink removes the link. Success raises
 * AuthenticationStatusChanged, which GameController turns into a fresh Safeguarded value.
 */
using System;
using SocialsLowLevel;
using Localization;
using UnityEngine;
using JSTP;
using JSTP.Types;
using JSTP.Constants;

public class GooglePlayComponent
{
    public event Action AuthenticationStatusChanged;

    /// <summary>
    /// Captured in the constructor, so the component must be created after GameController.Instance
    /// is set.
    /// </summary>
    private GameController _gameController;

    public GooglePlayComponent()
    {
        _gameController = GameController.Instance;
    }

    public bool IsLoggedIn
    {
        get
        {
            Debug.Log("GooglePlayComponent: IsLoggedIn = " + GooglePlay.IsLoggedIn);
            return GooglePlay.IsLoggedIn;
        }
    }

    /// <summary>
    /// Linked means the player context holds Google Play info from the server. This is separate
    /// from IsLoggedIn, which reflects the current Google Play sign-in.
    /// </summary>
    public bool IsLinked
    {
        get
        {
            bool isLinked = (_gameController.MyPlayerContext.GooglePlayInfo != null);
            Debug.Log("GooglePlayComponent: IsLinked = " + isLinked);
            return isLinked;
        }
    }

    /// <summary>
    /// Throws when no link is stored, so callers check IsLinked first.
    /// </summary>
    public string UserId
    {
        get
        {
            if (_gameController.MyPlayerContext.GooglePlayInfo == null)
            {
                throw new Exception("GooglePlay has not been connected");
            }
            string userId = _gameController.MyPlayerContext.GooglePlayInfo.Id;
            Debug.Log("GooglePlayComponent: UserId = " + userId);
            return userId;
        }
    }

    public string UserName
    {
        get
        {
            if (_gameController.MyPlayerContext.GooglePlayInfo == null)
            {
                throw new Exception("GooglePlay has not been connected");
            }
            string userName = _gameController.MyPlayerContext.GooglePlayInfo.UserName;
            Debug.Log("GooglePlayComponent: UserName = " + userName);
            return userName;
        }
    }

    public void LogIn(Action<bool> callback)
    {
        // Every outcome of LogIn ends in this wrapper. It lowers KeepConnectionOnPause, forwards
        // the result and raises AuthenticationStatusChanged only on success.
        Action<bool> loginCallback = loggedIn =>
        {
            GameController.Instance.KeepConnectionOnPause = false;
            if (callback != null)
            {
                callback(loggedIn);
            }
            if (loggedIn && AuthenticationStatusChanged != null)
            {
                AuthenticationStatusChanged();
            }
        };

        // Raised before Google Play sign-in starts, so pausing during it does not tear down the
        // connection.
        GameController.Instance.KeepConnectionOnPause = true;
        GooglePlay.Init(inited =>
        {
            if (inited)
            {
                GooglePlay.LogIn(result =>
                {
                    // The hard interaction block is released as soon as any sign-in result
                    // arrives.
                    InteractionBlocker.Instance.UnblockHard();
                    if (result == GooglePlayLoginResult.Succeed)
                    {
                        string googlePlayId = GooglePlay.UserId;
                        string googlePlayName = GooglePlay.UserName;
                        // There are three cases: no link yet sends a non-forced link request; the
                        // same id succeeds with no server call; a different id asks first, where
                        // yes sends the same request and no reports failure.
                        if (!IsLinked)
                        {
                            Debug.Log("Welcome, " + googlePlayName);
                            // The JSBool(false) argument makes this a non-forced link, so the
                            // server can answer that the account belongs to another genius.
                            ConnectionController.Instance.LinkGooglePlayAccount(new JSString(googlePlayId), new JSString(googlePlayName), new JSBool(false),
                                delegate (JSArray args, JSTPError error)
                                {
                                    NotForcedAccountLinkHandler(args, error, loginCallback);
                                });
                        }
                        else if (googlePlayId == UserId)
                        {
                            Debug.Log("Welcome, " + googlePlayName);
                            loginCallback(true);
                        }
                        else
                        {
                            LocalizationManager lm = LocalizationManager.Instance;
                            DialogBox.Create(lm.GetLocalizedValue("notification"),
                                             string.Format(lm.GetLocalizedValue("geniusWasLinkedToAnotherGooglePlay"), UserName),
                                             lm.GetLocalizedValue("yes"),
                                             () =>
                                             {
                                                 ConnectionController.Instance.LinkGooglePlayAccount(new JSString(googlePlayId), new JSString(googlePlayName), new JSBool(false),
                                                     delegate (JSArray args, JSTPError error)
                                                     {
                                                         NotForcedAccountLinkHandler(args, error, loginCallback);
                                                     });
                                             },
                                             lm.GetLocalizedValue("no"),
                                             () =>
                                             {
                                                 loginCallback(false);
                                             });
                        }
                    }
                    else
                    {
                        loginCallback(false);
                    }
                });
            }
            else
            {
                loginCallback(false);
            }
        });
    }

    public void LogInSilently(Action<bool> callback)
    {
        Action<bool> loginCallback = loggedIn =>
        {
            if (callback != null)
            {
                callback(loggedIn);
            }
            if (loggedIn && AuthenticationStatusChanged != null)
            {
                AuthenticationStatusChanged();
            }
        };

        // Unlike LogIn, this path does not raise KeepConnectionOnPause.
        GooglePlay.Init(inited =>
        {
            if (inited)
            {
                GooglePlay.LogInSilently(result =>
                {
                    if (result == GooglePlayLoginResult.Succeed)
                    {
                        string googlePlayId = GooglePlay.UserId;
                        string googlePlayName = GooglePlay.UserName;
                        // A signed-in Google Play account that differs from the linked one is
                        // signed out before failure is reported.
                        if (googlePlayId == UserId)
                        {
                            Debug.Log("Welcome, " + googlePlayName);
                            loginCallback(true);
                        }
                        else
                        {
                            GooglePlay.LogOut();
                            loginCallback(false);
                        }
                    }
                    else
                    {
                        loginCallback(false);
                    }
                });
            }
            else
            {
                loginCallback(false);
            }
        });
    }

    private void NotForcedAccountLinkHandler(JSArray args, JSTPError error, Action<bool> loginCallback)
    {
        Debug.Log(args);

        if (error == null)
        {
            // A reply carrying an "error" key is read as the account already belonging to another
            // genius, whose context supplies the id, name and level shown in the dialog.
            JSObject link = (JSObject)args[0];
            if (link["error"] != null)
            {
                JSObject linkedGeniusContext = (JSObject)link["context"];
                string objectId = (string)(JSString)linkedGeniusContext["objectId"];
                string name = (string)(JSString)linkedGeniusContext["name"];
                JSObject linkedGeniusLevelInfo = (JSObject)linkedGeniusContext["levelInfo"];
                int lvl = (int)(JSNumber)linkedGeniusLevelInfo["lvl"];

                LocalizationManager lm = LocalizationManager.Instance;
                DialogBox.Create(lm.GetLocalizedValue("notification"), string.Format(lm.GetLocalizedValue("googlePlayWasLinkedToGenius"), name, lvl),
                                                      string.Format(lm.GetLocalizedValue("loadGenius"), name),
                                                      () =>
                                                      {
                                                          // Choosing the other genius reports failure, stores
                                                          // its objectId in PlayerPrefs and restarts from
                                                          // loading under that id.
                                                          loginCallback(false);
                                                          PlayerPrefs.SetString("objectId", objectId);
                                                          _gameController.StartLoading();
                                                      },
                                                      string.Format(lm.GetLocalizedValue("linkToGenius"), _gameController.MyPlayerContext.PlayerName),
                                                      () =>
                                                      {
                                                          // The ids are read again from Google Play and sent
                                                          // with JSBool(true) to force the link.
                                                          JSString googlePlayId = new JSString(GooglePlay.UserId);
                                                          JSString googlePlayName = new JSString(GooglePlay.UserName);
                                                          ConnectionController.Instance.LinkGooglePlayAccount(googlePlayId, googlePlayName, new JSBool(true),
                                                              delegate (JSArray arguments, JSTPError err)
                                                              {
                                                                  ForcedAccountLinkHandler(arguments, err, loginCallback);
                                                              });
                                                      }, true,
                                                      () =>
                                                      {
                                                          loginCallback(false);
                                                      });
            }
            else
            {
                // Storing the info locally makes IsLinked true before the success callback and
                // event run.
                _gameController.MyPlayerContext.GooglePlayInfo = new SocialInfo { Id = GooglePlay.UserId, UserName = GooglePlay.UserName };
                loginCallback(true);
            }
        }
        else
        {
            loginCallback(false);
        }
    }

    private void ForcedAccountLinkHandler(JSArray args, JSTPError error, Action<bool> loginCallback)
    {
        if (error == null)
        {
            _gameController.MyPlayerContext.GooglePlayInfo = new SocialInfo { Id = GooglePlay.UserId, UserName = GooglePlay.UserName };
            loginCallback(true);
        }
        else
        {
            loginCallback(false);
        }
    }

    public void Unlink(Action<bool> callback)
    {
        // A null callback is replaced by a no-op, so the reply can call it without checks.
        callback = callback ?? delegate (bool a) { };
        ConnectionController.Instance.UnlinkGooglePlayAccount(delegate (JSArray args, JSTPError error)
        {
            if (error == null)
            {
                // The link is cleared before the event fires, so listeners see Safeguarded
                // recomputed without Google Play.
                _gameController.MyPlayerContext.GooglePlayInfo = null;
                if (AuthenticationStatusChanged != null)
                {
                    AuthenticationStatusChanged();
                }
                callback(true);
            }
            else
            {
                callback(false);
            }
        });
        // The local Google Play sign-out starts right after the request is sent and does not wait
        // for the server's answer.
        GooglePlay.Init(inited => GooglePlay.LogOut());
    }
}
