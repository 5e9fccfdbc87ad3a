// A plain stand-in for the Facebook SDK (Facebook.Unity) and its samples' GraphUtil: login gives this machine's account (its id made from the device id), and the session is kept on the device until logout, as the SDK keeps it; the graph answers /me with its name and /me/friends with no friends.
using System;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET }

    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
        string RawResult { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult { }

    public interface IGraphResult : IResult { }

    public interface IAppInviteResult : IResult { }

    public class AccessToken
    {
        internal AccessToken(string userId) => UserId = userId;

        public static AccessToken CurrentAccessToken { get; internal set; }
        public string UserId { get; }
    }

    public static class FB
    {
        /// <summary>The Facebook account on this machine: its id made from the device id, its name from the machine's user and name.</summary>
        private static readonly string AccountId = "fb-" + SystemInfo.deviceUniqueIdentifier;

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;

        /// <summary>Where the device keeps the session between starts.</summary>
        private const string SessionKey = "facebookSession";

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            AccessToken.CurrentAccessToken = PlayerPrefs.HasKey(SessionKey) ? new AccessToken(PlayerPrefs.GetString(SessionKey)) : null;
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        public static void ActivateApp() { }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            AccessToken.CurrentAccessToken = new AccessToken(AccountId);
            PlayerPrefs.SetString(SessionKey, AccountId);
            callback?.Invoke(new Result());
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
            PlayerPrefs.DeleteKey(SessionKey);
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            var path = query.Split('?')[0];
            var result = new Result();
            if (!IsLoggedIn)
            {
                result.Error = "Not logged in";
            }
            else if (path == "/me" || path == "/me/friends")
            {
                result.ResultDictionary = path == "/me"
                    ? new Dictionary<string, object> { ["id"] = AccountId, ["first_name"] = Environment.UserName, ["last_name"] = Environment.MachineName }
                    : new Dictionary<string, object> { ["data"] = new List<object>() };
                result.RawResult = JsonSerializer.Serialize(result.ResultDictionary);
            }
            else
            {
                result.Error = "Unknown path " + path;
            }
            callback?.Invoke(result);
        }

        public static class Mobile
        {
            public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl = null, FacebookDelegate<IAppInviteResult> callback = null) =>
                callback?.Invoke(new Result { Cancelled = true });
        }

        private class Result : ILoginResult, IGraphResult, IAppInviteResult
        {
            public string Error { get; set; }
            public IDictionary<string, object> ResultDictionary { get; set; }
            public string RawResult { get; set; }
            public bool Cancelled { get; set; }
        }
    }

    /// <summary>The Facebook samples' helper for profile pictures.</summary>
    public static class GraphUtil
    {
        /// <summary>The "picture.data.url" of a graph user object, or null.</summary>
        public static string DeserializePictureURL(object userObject) =>
            userObject is IDictionary<string, object> user && user.TryGetValue("picture", out var picture)
            && picture is IDictionary<string, object> pictureObject && pictureObject.TryGetValue("data", out var data)
            && data is IDictionary<string, object> dataObject && dataObject.TryGetValue("url", out var url)
                ? url as string
                : null;

        /// <summary>No picture server here: every picture answers null, as a failed download does.</summary>
        public static void LoadImgFromURL(string url, Action<Texture2D> callback) => callback(null);
    }
}
