/*
 * Wraps the Google Play Games plugin behind static calls. Init configures and activates the
 * platform once and records that in IsInitialized, which LogIn and LogOut require. Sign-in goes
 * through Authenticate: LogIn always ends in an interactive attempt, while LogInSilently tries
 * silently unless a session already exists.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace SocialsLowLevel
{
    public static class GooglePlay
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// Asks the plugin instance directly, so this works even before Init has run.
        /// </summary>
        public static bool IsLoggedIn => GooglePlayGames.PlayGamesPlatform.Instance.IsAuthenticated();

        public static string UserId
        {
            get
            {
                Debug.Log("GooglePlayController: GetUserId");

                if (!IsLoggedIn)
                {
                    throw new Exception("GooglePlayController: has not been logged in");
                }

                // Social.localUser is served by the Play Games platform once Activate has made it
                // the active social platform.
                return Social.localUser.id;
            }
        }

        public static string UserName
        {
            get
            {
                Debug.Log("GooglePlayController: UserName");

                if (!IsLoggedIn)
                {
                    throw new Exception("GooglePlayController: has not been logged in");
                }

                return Social.localUser.userName;
            }
        }

        public static void Init(Action<bool> callback)
        {
            Debug.Log("GooglePlayController: Init");

            if (!IsInitialized)
            {
                // Builds the default client configuration, with no extra options set.
                var config = new GooglePlayGames.BasicApi.PlayGamesClientConfiguration.Builder()
                    .Build();

                GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = true;
                GooglePlayGames.PlayGamesPlatform.InitializeInstance(config);
                GooglePlayGames.PlayGamesPlatform.Activate();

                IsInitialized = true;
            }

            // The callback runs synchronously and receives true on every call after the first
            // successful setup.
            callback(IsInitialized);
        }

        public static void LogIn(Action<GooglePlayLoginResult> callback)
        {
            Debug.Log("GooglePlayController: Login");

            if (!IsInitialized)
            {
                throw new Exception("GooglePlayController: has not been initialized");
            }

            // With a session already open, LogIn signs out and retries after 0.5 seconds, so the
            // user always goes through a fresh interactive sign-in.
            if (IsLoggedIn)
            {
                LogOut();
                Coroutiner.StartCoroutine(AuthenticateAfterDelay(0.5f, callback, false));
            }
            else
            {
                Authenticate(callback, false);
            }
        }

        /// <summary>
        /// Unlike LogIn, this does not check IsInitialized.
        /// </summary>
        public static void LogInSilently(Action<GooglePlayLoginResult> callback)
        {
            Debug.Log("GooglePlay: LogInSilently");

            if (IsLoggedIn)
            {
                callback(GooglePlayLoginResult.Success);
            }
            else
            {
                Authenticate(callback, true);
            }
        }

        private static IEnumerator AuthenticateAfterDelay(float delay, Action<GooglePlayLoginResult> callback, bool silently)
        {
            yield return new WaitForSeconds(delay);
            Authenticate(callback, silently);
        }

        private static void Authenticate(Action<GooglePlayLoginResult> callback, bool silently)
        {
            // The silently flag is passed on to the plugin; any failure is reported as Failed.
            GooglePlayGames.PlayGamesPlatform.Instance.Authenticate(success =>
            {
                if (success)
                {
                    Debug.Log("GooglePlayController: Logged in");
                    callback(GooglePlayLoginResult.Success);
                }
                else
                {
                    Debug.Log("GooglePlayController: Logging in failed");
                    callback(GooglePlayLoginResult.Failed);
                }
            }, silently);
        }

        public static void LogOut()
        {
            Debug.Log("GooglePlayController: LogOut");

            // Throws if Init has not run; its callers run Init first.
            if (!IsInitialized)
            {
                throw new Exception("GooglePlayController: has not been initialized");
            }

            GooglePlayGames.PlayGamesPlatform.Instance.SignOut();
        }
    }
}
