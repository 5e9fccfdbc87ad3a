// A plain stand-in for the Google Play Games plugin (GooglePlayGames): sign-in gives this machine's account (its id made from the device id); the types the plugin's files in src name but do not declare.
using System;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesLocalUser : ILocalUser
    {
        public PlayGamesLocalUser(string id, string userName)
        {
            this.id = id;
            this.userName = userName;
        }

        public string id { get; }
        public string userName { get; }
    }

    public class PlayGamesPlatform : ISocialPlatform
    {
        private static PlayGamesPlatform instance;

        /// <summary>The Play Games account on this machine: its id made from the device id, its name the machine's user.</summary>
        private static readonly PlayGamesLocalUser Account = new PlayGamesLocalUser("g-" + SystemInfo.deviceUniqueIdentifier, Environment.UserName);

        public static bool DebugLogEnabled { get; set; }

        public static PlayGamesPlatform Instance => instance ?? (instance = new PlayGamesPlatform());

        public ILocalUser localUser { get; private set; }

        public static void InitializeInstance(PlayGamesClientConfiguration configuration) => instance = new PlayGamesPlatform();

        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        public bool IsAuthenticated() => localUser != null;

        public void Authenticate(Action<bool> callback, bool silent)
        {
            localUser = Account;
            callback(true);
        }

        public void SignOut() => localUser = null;
    }
}

namespace GooglePlayGames.BasicApi
{
    public struct PlayGamesClientConfiguration
    {
        public class Builder
        {
            public PlayGamesClientConfiguration Build() => new PlayGamesClientConfiguration();
        }
    }

    public enum ResponseStatus { }

    public enum CommonStatusCodes { }

    public class PlayerStats { }
}

namespace GooglePlayGames.BasicApi.Events
{
    public interface IEvent { }
}

namespace GooglePlayGames.BasicApi.Multiplayer
{
    public class Invitation { }

    public class TurnBasedMatch { }
}

namespace GooglePlayGames.BasicApi.Nearby
{
    public struct EndpointDetails { }
}

namespace GooglePlayGames.Native.PInvoke
{
    public class PlatformConfiguration { }

    public class TokenClient { }
}
