/*
 * Wraps the Facebook Unity SDK behind static calls. Init must succeed before LogIn, which then
 * fetches the profile into a shared FacebookUserInfo. GetFriends returns friend ids at once and
 * fills a shared photo cache later, as each picture loads, and GetFriendPhoto reads from that
 * cache. Every result comes back through a callback rather than a return value, and LogOut reports
 * back only once the SDK no longer reports a login.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;

namespace SocialsLowLevel
{
    public static class Facebook
    {
        /// <summary>
        /// One instance is reused across logins; each profile fetch overwrites its fields.
        /// </summary>
        private static readonly FacebookUserInfo _userInfo = new FacebookUserInfo();

        private static readonly List<string> Perms = new List<string>() {"public_profile", "email", "user_friends"};

        /// <summary>
        /// Maps a friend id to the friend's photo sprite. It is cleared on each GetFriends call and
        /// on logout.
        /// </summary>
        private static readonly Dictionary<string, Sprite> FriendsPhotos = new Dictionary<string, Sprite>();

        public static bool IsInitialized => FB.IsInitialized;
        public static bool IsLoggedIn => FB.IsLoggedIn;

        public static string UserId
        {
            get
            {
                Debug.Log("Facebook: GetUserId");

                if (!FB.IsLoggedIn)
                {
                    throw new Exception("Facebook: has not logged in");
                }

                // Reads the id from the SDK's current access token, which exists once
                // FB.IsLoggedIn is true.
                return AccessToken.CurrentAccessToken.UserId;
            }
        }

        public static FacebookUserInfo UserInfo
        {
            get
            {
                if (!FB.IsLoggedIn)
                {
                    throw new Exception("Facebook: has not logged in");
                }

                return _userInfo;
            }
        }

        public static void Init(Action<bool> callback)
        {
            Debug.Log("Facebook: Init");

            if (!FB.IsInitialized)
            {
                Debug.Log("Facebook: Has not inited yet");

                // The second argument is the SDK's hide-unity handler, which pauses game time
                // while Facebook UI covers the game.
                FB.Init(() =>
                {
                    if (FB.IsInitialized)
                    {
                        Debug.Log("Facebook: Inited");
                        FB.ActivateApp();
                        callback(true);
                    }
                    else
                    {
                        Debug.Log("Facebook: Initialization failed");
                        callback(false);
                    }
                }, OnHideUnity);
            }
            else
            {
                Debug.Log("Facebook: Already inited");
                // Already initialized, so the callback runs synchronously here.
                callback(true);
            }
        }

        public static void LogIn(Action<FacebookLogInResult> callback, bool silent = false)
        {
            Debug.Log("Facebook: Login");

            if (!FB.IsInitialized)
            {
                throw new Exception("Facebook: has not been initialized yet");
            }

            // An existing session skips the login dialog but still refreshes the profile before
            // reporting LoggedIn.
            if (FB.IsLoggedIn)
            {
                GetUserInfo(success =>
                {
                    if (success)
                    {
                        callback(FacebookLogInResult.LoggedIn);
                    }
                    else
                    {
                        callback(FacebookLogInResult.Error);
                    }
                });
            }
            else
            {
                // Silent mode never shows a dialog, so without an existing session it reports
                // Error at once.
                if (silent)
                {
                    callback(FacebookLogInResult.Error);
                    return;
                }

                FB.LogInWithReadPermissions(Perms, result =>
                {
                    if (result.Cancelled)
                    {
                        Debug.Log("Facebook: logging in canceled");
                        callback(FacebookLogInResult.Canceled);
                    }
                    else if (result.Error != null)
                    {
                        Debug.Log("Facebook: Error = " + result.Error);
                        callback(FacebookLogInResult.Error);
                    }
                    else if (FB.IsLoggedIn)
                    {
                        GetUserInfo(success =>
                        {
                            if (success)
                            {
                                callback(FacebookLogInResult.LoggedIn);
                            }
                            else
                            {
                                callback(FacebookLogInResult.Error);
                            }
                        });
                    }
                    else
                    {
                        Debug.Log("Facebook: Didn't log in");
                        callback(FacebookLogInResult.Error);
                    }
                });
            }
        }

        private static void GetUserInfo(Action<bool> callback)
        {
            Debug.Log("Facebook: GetUserInfo");

            // The fields query requests a 128 by 128 picture along with name and email.
            var url = "/me?fields=id,first_name,last_name,email,picture.width(128).height(128)";
            FB.API(url, HttpMethod.GET, result => { GetPlayerInfoCallback(result, callback); });
        }

        private static void GetPlayerInfoCallback(IGraphResult result, Action<bool> callback)
        {
            if (!string.IsNullOrEmpty(result.Error))
            {
                Debug.LogError(result.Error);
                callback(false);
                return;
            }

            Debug.Log("Facebook: UserInfo = " + result.RawResult);

            // A key missing from the response leaves the field's earlier value in place.
            if (result.ResultDictionary.TryGetValue("first_name", out object firstName))
            {
                _userInfo.FirstName = firstName as string;
            }

            if (result.ResultDictionary.TryGetValue("last_name", out object lastName))
            {
                _userInfo.LastName = lastName as string;
            }

            if (result.ResultDictionary.TryGetValue("email", out object email))
            {
                _userInfo.Email = email as string;
            }

            // The callback waits for the picture load. It still reports true when no texture
            // arrives, leaving Photo as it was.
            var picUrl = GraphUtil.DeserializePictureURL(result.ResultDictionary);
            GraphUtil.LoadImgFromURL(picUrl, pictureTexture =>
            {
                if (pictureTexture != null)
                {
                    // The pivot is at the centre, at 100 pixels per unit.
                    _userInfo.Photo = Sprite.Create(pictureTexture,
                        new Rect(0, 0, pictureTexture.width, pictureTexture.height), new Vector2(0.5f, 0.5f), 100.0f);
                }

                callback(true);
            });
        }

        public static void GetFriends(Action<IList<string>> callback)
        {
            Debug.Log("FBController: GetFriends");

            if (!FB.IsLoggedIn)
            {
                throw new Exception("FBController: has not logged in");
            }

            // The request asks for at most 100 friends.
            var url = "/me/friends?fields=id,first_name,picture.width(128).height(128)&limit=100";
            FB.API(url, HttpMethod.GET, result => { GetFriendsCallback(result, callback); });
        }

        private static void GetFriendsCallback(IGraphResult result, Action<IList<string>> callback)
        {
            Debug.Log("GetFriendsCallback");

            if (!string.IsNullOrEmpty(result.Error))
            {
                Debug.LogError(result.Error);
                callback(null);
                return;
            }

            Debug.Log(result.RawResult);

            // Cleared before parsing, so photos from the previous list stop being returned right
            // away.
            FriendsPhotos.Clear();

            if (result.ResultDictionary.TryGetValue("data", out object data))
            {
                var resultList = new List<string>();
                // These casts assume the SDK's parsed JSON shape: a list of string-keyed
                // dictionaries.
                var dataList = (List<object>) data;

                foreach (var item in dataList)
                {
                    var user = (Dictionary<string, object>) item;
                    var id = user["id"] as string;

                    // A repeated id is skipped, so each id appears once in the result and starts
                    // one photo load.
                    if (resultList.Contains(id))
                    {
                        continue;
                    }

                    resultList.Add(id);

                    var picUrl = GraphUtil.DeserializePictureURL(item);
                    // Loads finish after the callback below has already run, so GetFriendPhoto
                    // returns null for a friend until that friend's picture arrives.
                    GraphUtil.LoadImgFromURL(picUrl, tex =>
                    {
                        if (tex != null)
                        {
                            // Dictionary.Add throws on a duplicate key, so the check keeps a load
                            // that finishes late for an id already present from failing.
                            if (!FriendsPhotos.ContainsKey(id))
                            {
                                FriendsPhotos.Add(id, Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height),
                                    new Vector2(0.5f, 0.5f), 100.0f));
                            }
                        }
                    });
                }

                callback(resultList);
            }
            else
            {
                callback(null);
            }
        }

        public static Sprite GetFriendPhoto(string id)
        {
            return FriendsPhotos.ContainsKey(id) ? FriendsPhotos[id] : null;
        }

        public static void InviteFriends()
        {
            // Opens the SDK's mobile app-invite dialog, passing an app link and a preview image.
            FB.Mobile.AppInvite(new Uri("http://peldaria.com"), new Uri("http://peldaria.com/img/bg_science.jpg"));
        }

        private static void OnHideUnity(bool isGameShown)
        {
            // Sets the time scale to 0 while Facebook UI is showing and to 1 when the game
            // returns, rather than restoring an earlier value.
            Time.timeScale = isGameShown ? 1 : 0;
        }

        public static void LogOut(Action<bool> callback)
        {
            Debug.Log("Facebook: Logging Out");

            // The polling coroutine starts before FB.LogOut. Its first check runs on its first
            // step, after FB.LogOut has been called.
            Coroutiner.StartCoroutine(LogOutCoroutine(callback));

            FB.LogOut();
            // The friend photo cache is emptied here, but _userInfo keeps the last profile.
            FriendsPhotos.Clear();
        }

        private static IEnumerator LogOutCoroutine(Action<bool> callback = null)
        {
            while (FB.IsLoggedIn)
            {
                // Polls every 0.1 seconds; the callback only ever receives true.
                yield return new WaitForSeconds(0.1f);
            }

            Debug.Log("Facebook: Logged Out");

            callback?.Invoke(true);
        }
    }
}
