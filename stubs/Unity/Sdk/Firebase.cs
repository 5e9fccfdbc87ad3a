// A plain stand-in for Firebase (Firebase, Firebase.Messaging): dependencies are available, and messaging issues this run's registration token to each handler once it is added (after init).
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
        /// <summary>The registration token the messaging service issued to this run.</summary>
        private static readonly string token = Guid.NewGuid().ToString("N");

        /// <summary>Adding the first handler starts messaging, as with the SDK; each handler gets the token at once.</summary>
        public static event EventHandler<TokenReceivedEventArgs> TokenReceived
        {
            add => value(null, new TokenReceivedEventArgs(token));
            remove { }
        }

        public static event EventHandler<MessageReceivedEventArgs> MessageReceived;
    }
}
