/*
 * Registers for Firebase Cloud Messaging and forwards the device registration token to the game
 * server. Init starts an asynchronous dependency check. Only if Firebase reports its dependencies
 * available does it subscribe the token and message handlers. A received token is stored in Token
 * and sent right away if the player is logged in, or else once the login component raises
 * LoggedIn. Incoming messages are logged key by key.
 */
using Firebase;
using Firebase.Messaging;
using UnityEngine;
using JSTP.Types;
using System.Collections;
using System.Collections.Generic;

public class PushNotificationComponent
{
    /// <summary>
    /// Holds UnavailableOther until the dependency check in Init completes.
    /// </summary>
    Firebase.DependencyStatus _dependencyStatus = Firebase.DependencyStatus.UnavailableOther;
    public PushNotificationComponent()
    {
    }
    public string Token
    {
        get;
        private set;
    }
    public void Init()
    {
        Debug.Log("PUSH NOTIFICATION INIT");
        // The flag is written before the check starts, whatever its outcome.
        PlayerPrefs.SetInt("notificationsReady", 1);
        Firebase.FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith(task => 
            {
                this._dependencyStatus = task.Result;
                if(this._dependencyStatus == Firebase.DependencyStatus.Available)
                {
                    InitializeFirebase();
                }
                else
                {
                    Debug.LogError("Could not resolve all Firebase dependencies: " + this._dependencyStatus);
                }
            });
    }
    private void InitializeFirebase()
    {
        Firebase.Messaging.FirebaseMessaging.TokenReceived += OnTokenReceived;
        Firebase.Messaging.FirebaseMessaging.MessageReceived += OnMessageReceived;
        Debug.Log("Firebase Messaging Initialized");
    }
    private void OnMessageReceived(object sender, Firebase.Messaging.MessageReceivedEventArgs e)
    {
        Debug.Log("Received a new message");
        IDictionary<string, string> data = e.Message.Data;
        if(data.Count > 0)
        {
            Debug.Log("data:");
            foreach(KeyValuePair<string, string> iter in data)
            {
                Debug.Log("  " + iter.Key + ": " + iter.Value);
            }
            string pushType = "";
            // "type" is read with TryGetValue, so messages without that key are only logged.
            if(data.TryGetValue("type", out pushType))
            {
                if(pushType == "CHALLENGE_REQUEST")
                {
                    string inviterId = data["inviterId"];
                }
            }
        }
    }
    private void OnTokenReceived(object sender, Firebase.Messaging.TokenReceivedEventArgs token)
    {
        Debug.Log("Received Registration Token: " + token.Token);
        this.Token = token.Token;
        if(GameController.Instance.LoginComponent.Status == LoginStatus.LoggedIn)
        {
            ConnectionController.Instance.SetFirebaseToken(new JSTP.Types.JSString(Token));
        }
        else
        {
            // The lambda reads Token when LoggedIn fires, so the latest token received by then is
            // the one sent.
            GameController.Instance.LoginComponent.LoggedIn += () => ConnectionController.Instance.SetFirebaseToken(new JSTP.Types.JSString(Token));
        }
    }

}
