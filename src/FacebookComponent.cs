/*
 * Keeps the player's profile and a Facebook session in step. The profile's FacebookInfo on
 * GameController's player context records the linked Facebook id and name, while
 * SocialsLowLevel.Facebook holds the SDK session. LogInSilently and LogIn both run SDK Init and
 * then LogIn, compare the session's user id with the linked one, and report a bool through the
 * caller's callback. LogIn can also ask the server, through ConnectionController, to link the
 * account: first unforced, then forced if the player picks that in a dialog. Successful links
 * write FacebookInfo and Unlink clears it, and AuthenticationStatusChanged fires after successful
 * logins and after a successful unlink.
 */
using System;
using System.Collections.Generic;
using JSTP;
using JSTP.Constants;
using JSTP.Types;
using Localization;
using UnityEngine;

public class FacebookComponent
{
    /// <summary>
    /// Read from GameController.Instance once, in the constructor; if that instance is null then,
    /// every later member that touches the player context fails.
    /// </summary>
    private GameController _gameController;

    public FacebookComponent()
    {
        _gameController = GameController.Instance;
    }

    /// <summary>
    /// Reflects only the SDK session, not the profile, so it can be true while the session user
    /// differs from the linked account.
    /// </summary>
    public bool IsLoggedIn
    {
        get
        {
            Debug.Log("FacebookComponent: IsLoggedIn = " + SocialsLowLevel.Facebook.IsLoggedIn);
            return SocialsLowLevel.Facebook.IsLoggedIn;
        }
    }

    /// <summary>
    /// True once a link handler has stored FacebookInfo, and false again after a successful Unlink.
    /// </summary>
    public bool IsLinked
    {
        get
        {
            var isLinked = _gameController.MyPlayerContext.FacebookInfo != null;
            Debug.Log("FacebookComponent: IsLinked = " + isLinked);
            return isLinked;
        }
    }

    /// <summary>
    /// Returns the linked id from the profile, not the SDK session's id, and throws when nothing is
    /// linked, so callers check IsLinked first.
    /// </summary>
    public String UserId
    {
        get
        {
            if (_gameController.MyPlayerContext.FacebookInfo == null)
            {
                throw new Exception("Facebook has not been linked");
            }

            var userId = _gameController.MyPlayerContext.FacebookInfo.Id;
            Debug.Log("FacebookComponent: UserId = " + userId);
            return userId;
        }
    }

    public String UserName
    {
        get
        {
            if (_gameController.MyPlayerContext.FacebookInfo == null)
            {
                throw new Exception("Facebook has not been linked");
            }

            var userName = _gameController.MyPlayerContext.FacebookInfo.UserName;
            Debug.Log("FacebookComponent: UserName = " + userName);
            return userName;
        }
    }

    /// <summary>
    /// The photo comes from the SDK session user, which may not be the linked account.
    /// </summary>
    public Sprite UserPhoto
    {
        get
        {
            if (!IsLoggedIn)
            {
                throw new Exception("Didn't log in facebook");
            }

            return SocialsLowLevel.Facebook.UserInfo.Photo;
        }
    }

    /// <summary>
    /// Raised after the caller's callback and only on success; failed logins and failed unlinks do
    /// not raise it.
    /// </summary>
    public event Action AuthenticationStatusChanged;

    /// <summary>
    /// Never links anything: it accepts the session only when the SDK user id equals the linked id.
    /// For example, with "A" linked and "B" logged in, it logs the SDK out and reports false, so no
    /// session is left on an unlinked account. It passes true as LogIn's second argument where
    /// LogIn passes false.
    /// </summary>
    public void LogInSilently(Action<bool> callback)
    {
        // Runs the caller's callback before the event, so event handlers see any state the caller
        // set.
        var loginCallback = new Action<bool>((loggedIn) =>
        {
            if (callback != null)
            {
                callback(loggedIn);
            }

            if (loggedIn && AuthenticationStatusChanged != null)
            {
                AuthenticationStatusChanged();
            }
        });

        SocialsLowLevel.Facebook.Init((inited) =>
        {
            if (inited)
            {
                SocialsLowLevel.Facebook.LogIn((result) =>
                {
                    if (result == SocialsLowLevel.FacebookLogInResult.Success)
                    {
                        var userId = SocialsLowLevel.Facebook.UserId;
                        var userInfo = SocialsLowLevel.Facebook.UserInfo;
                        var userName = String.Format("{0} {1}", userInfo.FirstName, userInfo.LastName);

                        // UserId throws when FacebookInfo is null, so an unlinked profile is
                        // checked first and reports false.
                        if (IsLinked && userId == UserId)
                        {
                            Debug.Log("Welcome, " + userName);
                            loginCallback(true);
                        }
                        else
                        {
                            SocialsLowLevel.Facebook.LogOut(null);
                            loginCallback(false);
                        }
                    }
                    else
                    {
                        loginCallback(false);
                    }
                }, true);
            }
            else
            {
                loginCallback(false);
            }
        });
    }

    /// <summary>
    /// KeepConnectionOnPause is set true for the whole flow. Each branch below ends by calling
    /// loginCallback, which sets it back to false, including the dialog branches once a button is
    /// chosen.
    /// </summary>
    public void LogIn(Action<bool> callback)
    {
        var loginCallback = new Action<bool>((loggedIn) =>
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
        });

        GameController.Instance.KeepConnectionOnPause = true;
        var lm = LocalizationManager.Instance;

        SocialsLowLevel.Facebook.Init((inited) =>
        {
            if (inited)
            {
                SocialsLowLevel.Facebook.LogIn((result) =>
                {
                    // Releases the interaction blocker as soon as the SDK answers, whatever the
                    // result.
                    InteractionBlocker.Instance.UnblockHard();

                    if (result == SocialsLowLevel.FacebookLogInResult.Success)
                    {
                        var facebookId = SocialsLowLevel.Facebook.UserId;
                        var userInfo = SocialsLowLevel.Facebook.UserInfo;
                        var name = String.Format("{0} {1}", userInfo.FirstName, userInfo.LastName);

                        // An unlinked profile goes straight to an unforced server link. The reply
                        // is handled by NotForcedAccountLinkHandler.
                        if (!IsLinked)
                        {
                            Debug.Log("Welcome, " + name);
                            ConnectionController.Instance.LinkFacebookAccount(new JSString(facebookId), new JSString(name), new JSBool(false), new Callback(delegate(JSArray args, JSTPError error)
                            {
                                NotForcedAccountLinkHandler(args, error, loginCallback);
                            }));
                        }
                        else
                        {
                            // The session matches the account already linked, so no server call is
                            // needed.
                            if (facebookId == UserId)
                            {
                                Debug.Log("Welcome, " + name);
                                loginCallback(true);
                            }
                            else
                            {
                                // Choosing "no" ends the login as failed.
                                DialogBox.Create(lm.GetLocalizedValue("notification"), String.Format(lm.GetLocalizedValue("geniusWasLinkedToAnotherFacebook"), UserName), lm.GetLocalizedValue("yes"), () =>
                                {
                                    ConnectionController.Instance.LinkFacebookAccount(new JSString(facebookId), new JSString(name), new JSBool(false), new Callback(delegate(JSArray args, JSTPError error)
                                    {
                                        NotForcedAccountLinkHandler(args, error, loginCallback);
                                    }));
                                }, lm.GetLocalizedValue("no"), () =>
                                {
                                    loginCallback(false);
                                });
                            }
                        }
                    }
                    else
                    {
                        // Only Error shows a dialog; other non-success results fail without one.
                        if (result == SocialsLowLevel.FacebookLogInResult.Error)
                        {
                            DialogBox.Create(lm.GetLocalizedValue("notification"), lm.GetLocalizedValue("facebookError"), null);
                        }

                        loginCallback(false);
                    }
                }, false);
            }
            else
            {
                // Init failed, so the SDK login is never attempted.
                DialogBox.Create(lm.GetLocalizedValue("notification"), lm.GetLocalizedValue("facebookError"), null);
                loginCallback(false);
            }
        });
    }

    /// <summary>
    /// Reads the server's reply to an unforced link. An "error" field in args[0] means the reply
    /// also carries a context naming another profile (objectId, name, levelInfo.lvl), and the
    /// player must choose. Without it the link succeeded.
    /// </summary>
    private void NotForcedAccountLinkHandler(JSArray args, JSTPError error, Action<bool> loginCallback)
    {
        Debug.Log(args);

        if (error == null)
        {
            // These casts throw if the reply does not have this exact shape.
            var result = (JSObject)args[0];
            if (result["error"] != null)
            {
                var context = (JSObject)result["context"];
                var objectId = (string)(JSString)context["objectId"];
                var name = (string)(JSString)context["name"];
                var levelInfo = (JSObject)context["levelInfo"];
                var level = (int)(JSNumber)levelInfo["lvl"];

                var lm = LocalizationManager.Instance;
                // Three outcomes follow. Loading the other profile stores its objectId in
                // PlayerPrefs and restarts loading, with the login reported false. Linking to the
                // current player sends a forced link. The last action reports false.
                DialogBox.Create(lm.GetLocalizedValue("notification"), String.Format(lm.GetLocalizedValue("facebookWasLinkedToGenius"), name, level), String.Format(lm.GetLocalizedValue("loadGenius"), name), () =>
                {
                    loginCallback(false);
                    PlayerPrefs.SetString("objectId", objectId);
                    _gameController.StartLoading();
                }, String.Format(lm.GetLocalizedValue("linkToGenius"), _gameController.MyPlayerContext.PlayerName), () =>
                {
                    // Id and name are read again from the SDK session when the button is clicked,
                    // not taken from values captured earlier in LogIn.
                    var facebookId = new JSString(SocialsLowLevel.Facebook.UserId);
                    var userInfo = SocialsLowLevel.Facebook.UserInfo;
                    var userName = new JSString(String.Format("{0} {1}", userInfo.FirstName, userInfo.LastName));

                    ConnectionController.Instance.LinkFacebookAccount(facebookId, userName, new JSBool(true), new Callback(delegate(JSArray arguments, JSTPError err)
                    {
                        ForcedAccountLinkHandler(arguments, err, loginCallback);
                    }));
                }, true, () =>
                {
                    loginCallback(false);
                });
            }
            else
            {
                // FacebookInfo is written only after the server accepts the link. The name is
                // "First Last", for example "Ann Lee".
                _gameController.MyPlayerContext.FacebookInfo = new SocialInfo
                {
                    Id = SocialsLowLevel.Facebook.UserId,
                    UserName = String.Format("{0} {1}", SocialsLowLevel.Facebook.UserInfo.FirstName, SocialsLowLevel.Facebook.UserInfo.LastName)
                };
                loginCallback(true);
            }
        }
        else
        {
            loginCallback(false);
        }
    }

    /// <summary>
    /// The reply's contents are not read: a null error means success, and any error means failure
    /// with FacebookInfo unchanged.
    /// </summary>
    private void ForcedAccountLinkHandler(JSArray args, JSTPError error, Action<bool> loginCallback)
    {
        if (error == null)
        {
            _gameController.MyPlayerContext.FacebookInfo = new SocialInfo
            {
                Id = SocialsLowLevel.Facebook.UserId,
                UserName = String.Format("{0} {1}", SocialsLowLevel.Facebook.UserInfo.FirstName, SocialsLowLevel.Facebook.UserInfo.LastName)
            };
            loginCallback(true);
        }
        else
        {
            loginCallback(false);
        }
    }

    /// <summary>
    /// A null callback is replaced with a no-op, so the reply handler can call it without checks.
    /// </summary>
    public void Unlink(Action<bool> callback)
    {
        callback = callback ?? new Action<bool>((a) => {});

        ConnectionController.Instance.UnlinkFacebookAccount(new Callback(delegate(JSArray args, JSTPError error)
        {
            if (error == null)
            {
                // Clearing this makes IsLinked false and makes UserId and UserName throw.
                _gameController.MyPlayerContext.FacebookInfo = null;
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
        }));
        // Runs right after the request is sent, without waiting for the reply, so the SDK session
        // ends even if the server refuses and FacebookInfo stays set.
        SocialsLowLevel.Facebook.LogOut(null);
    }

    /// <summary>
    /// Throws at once, rather than reporting through the callback, when the account is not both
    /// linked and logged in. The callback gets true exactly when the server reply carries no error.
    /// </summary>
    public void UpdateFriends(Action<bool> callback = null)
    {
        Debug.Log("FacebookComponent: UpdateFriends");
        if (!IsLinked || !IsLoggedIn)
            throw new Exception("Friends update is not available cause facebook has not been linked or logged in yet");
        
        SocialsLowLevel.Facebook.GetFriends(
            (IList<String> friends) =>
            {
                var friendsArr = new JSArray();

                // An empty friend list still sends an empty array to the server.
                foreach (var friend in friends)
                {
                    friendsArr.Push(new JSString(friend));
                }

                ConnectionController.Instance.UpdateFbFriends(friendsArr, (JSArray args, JSTPError error) =>
                {
                    if (callback != null)
                        callback(error == null);   
                });
            });
    }

    /// <summary>
    /// Passes the id straight to the SDK without checking login or link state.
    /// </summary>
    public Sprite GetFriendPhoto(String id)
    {
        return SocialsLowLevel.Facebook.GetFriendPhoto(id);
    }
}
