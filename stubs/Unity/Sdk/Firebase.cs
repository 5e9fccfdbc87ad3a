// A plain stand-in for Firebase (Firebase, Firebase.Messaging): dependencies are available and no push token comes, unless a test's own call hands one.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Firebase
{
    public enum DependencyStatus { Available, UnavailableOther }

    public class FirebaseApp
    {
        public static Task<DependencyStatus> CheckAndFixDependenciesAsync() => Task.FromResult(DependencyStatus.Available);
    }
}

namespace Firebase.Messaging
{
    public class TokenReceivedEventArgs : EventArgs
    {
        public TokenReceivedEventArgs(string token) => Token = token;

        public string Token { get; }
    }

    public class FirebaseMessage
    {
        public IDictionary<string, string> Data { get; } = new Dictionary<string, string>();
    }

    public class MessageReceivedEventArgs : EventArgs
    {
        public FirebaseMessage Message { get; } = new FirebaseMessage();
    }

    public static class FirebaseMessaging
    {
        private static string token;
        private static EventHandler<TokenReceivedEventArgs> tokenReceived;

        /// <summary>A handler added after the token came gets it at once, as with the SDK.</summary>
        public static event EventHandler<TokenReceivedEventArgs> TokenReceived
        {
            add
            {
                tokenReceived += value;
                if (token != null)
                {
                    value(null, new TokenReceivedEventArgs(token));
                }
            }
            remove => tokenReceived -= value;
        }

        public static event EventHandler<MessageReceivedEventArgs> MessageReceived;

        /// <summary>Called by a test: the messaging service hands this registration token.</summary>
        public static void ReceiveToken(string value)
        {
            token = value;
            tokenReceived?.Invoke(null, new TokenReceivedEventArgs(value));
        }
    }
}
