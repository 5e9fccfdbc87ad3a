/*
 * Wraps one JSTP Connection as a lazily created singleton that the whole game calls through. Init
 * must run before Connect or any server call, because both use the connection it creates. Connect
 * attempts block on a background thread. Every outcome is put on one queue: connect results, reply
 * callbacks, pushed events and the disconnect notice. The queue runs only when the Pump's Update
 * calls DispatchPending, so all handlers run on Unity's main thread. After each successful
 * connect, the server time is requested to keep Timediff current.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using JSTP;
using JSTP.Types;
using UnityEngine;

/// <summary>
/// The game's link to its server. A call sends the method's name in lowerCamelCase with its
/// arguments; replies and events arrive on the socket thread and are queued, and the pump runs
/// them on the main thread each frame.
/// </summary>
public class ConnectionController : IConnectionDelegate
{
    /// <summary>
    /// Created on the first read of Instance. The constructor creates a GameObject, so that first
    /// read has to happen on Unity's main thread.
    /// </summary>
    private static ConnectionController _instance;
    /// <summary>
    /// The socket and connect threads add to this queue, and the main thread empties it in
    /// DispatchPending. ConcurrentQueue lets both sides use it without a lock.
    /// </summary>
    private readonly ConcurrentQueue<Action> _pending = new ConcurrentQueue<Action>();
    /// <summary>
    /// Maps each server event name to the C# event it raises. It is filled once in the constructor
    /// and only read after that.
    /// </summary>
    private readonly Dictionary<string, Action<JSArray>> _events;
    /// <summary>
    /// Null until Init runs. IsConnected, CheckConnection and InvalidateBlockingCalls treat null as
    /// "not connected" or do nothing.
    /// </summary>
    private Connection _connection;
    /// <summary>
    /// Holds one handler at a time. SetDisconnectionHandler replaces it, and null turns disconnect
    /// handling off.
    /// </summary>
    private Action _disconnectionHandler;
    /// <summary>
    /// Written by ConnectionDidFailWithError. A non-forced Connect reads it after a failed attempt
    /// to report why the attempt failed.
    /// </summary>
    private SocketError _lastError;

    public static ConnectionController Instance
    {
        get { return _instance ?? (_instance = new ConnectionController()); }
    }

    public event Action OnRunMainEvent;
    /// <summary>
    /// The "fightContext" push raises this event with the flag set to false.
    /// </summary>
    public event Action<JSArray, bool> OnFightContextEvent;
    public event Action<JSArray> UpdateGameContextEvent, OnAnotherDevice, SubscribersUpdated, ChallengeFromFriendReceived,
        OnEndStudyEvent, OnCategoryEvent, OnQuestionEvent, OnTempPlayerAnswerEvent, OnPlayerAnswerEvent, OnEnemyAnswerEvent,
        OnRemoveWrongAnswersEvent, OnContinueFirstRoundEvent, OnUpdateAttacksEvent, OnUpdateVinciRewardsEvent,
        OnCorrectAnswerEvent, OnVinciRewardEvent, OnGemsRewardEvent, OnExpRewardEvent, OnEnemyFoundEvent,
        OnUpdateEnemyHealthEvent, OnSelectedCategoryEvent, OnUpdatePlayerHealthEvent, OnMarkupWinnerEvent,
        OnRematchSceneEvent, OnOfferRematchEvent, OnChallengeAcceptedEvent, OnChatPostsEvent, OnEnergyInfoEvent,
        OnNewBonusEvent;

    /// <summary>While false, incoming events are dropped as they arrive.</summary>
    public bool HandleIncomeEvents { get; set; }

    /// <summary>Server clock minus TimeGetter.SystemTime, in ms, learned after each connect.</summary>
    public long Timediff { get; private set; }

    public bool IsConnected
    {
        // False before Init as well as after the socket drops.
        get { return _connection != null && _connection.Connected; }
    }

    private ConnectionController()
    {
        // Events are delivered by default; callers can switch them off through HandleIncomeEvents.
        HandleIncomeEvents = true;
        // Each lambda reads its event field when it runs, not when the table is built, so
        // subscribers added later are still reached. ?.Invoke skips an event nobody listens to.
        // "runMain" ignores its arguments.
        _events = new Dictionary<string, Action<JSArray>>
        {
            {"runMain", a => OnRunMainEvent?.Invoke()},
            {"fightContext", a => OnFightContextEvent?.Invoke(a, false)},
            {"updateGameContext", a => UpdateGameContextEvent?.Invoke(a)},
            {"anotherDevice", a => OnAnotherDevice?.Invoke(a)},
            {"subscribersUpdated", a => SubscribersUpdated?.Invoke(a)},
            {"challengeFromFriendReceived", a => ChallengeFromFriendReceived?.Invoke(a)},
            {"endStudy", a => OnEndStudyEvent?.Invoke(a)},
            {"category", a => OnCategoryEvent?.Invoke(a)},
            {"question", a => OnQuestionEvent?.Invoke(a)},
            {"tempPlayerAnswer", a => OnTempPlayerAnswerEvent?.Invoke(a)},
            {"playerAnswer", a => OnPlayerAnswerEvent?.Invoke(a)},
            {"enemyAnswer", a => OnEnemyAnswerEvent?.Invoke(a)},
            {"removeWrongAnswers", a => OnRemoveWrongAnswersEvent?.Invoke(a)},
            {"continueFirstRound", a => OnContinueFirstRoundEvent?.Invoke(a)},
            {"updateAttacks", a => OnUpdateAttacksEvent?.Invoke(a)},
            {"updateVinciRewards", a => OnUpdateVinciRewardsEvent?.Invoke(a)},
            {"correctAnswer", a => OnCorrectAnswerEvent?.Invoke(a)},
            {"vinciReward", a => OnVinciRewardEvent?.Invoke(a)},
            {"gemsReward", a => OnGemsRewardEvent?.Invoke(a)},
            {"expReward", a => OnExpRewardEvent?.Invoke(a)},
            {"enemyFound", a => OnEnemyFoundEvent?.Invoke(a)},
            {"updateEnemyHealth", a => OnUpdateEnemyHealthEvent?.Invoke(a)},
            {"selectedCategory", a => OnSelectedCategoryEvent?.Invoke(a)},
            {"updatePlayerHealth", a => OnUpdatePlayerHealthEvent?.Invoke(a)},
            {"markupWinner", a => OnMarkupWinnerEvent?.Invoke(a)},
            {"rematchScene", a => OnRematchSceneEvent?.Invoke(a)},
            {"offerRematch", a => OnOfferRematchEvent?.Invoke(a)},
            {"challengeAccepted", a => OnChallengeAcceptedEvent?.Invoke(a)},
            {"chatPosts", a => OnChatPostsEvent?.Invoke(a)},
            {"energyInfo", a => OnEnergyInfoEvent?.Invoke(a)},
            {"newBonus", a => OnNewBonusEvent?.Invoke(a)},
        };
        // The pump is a hidden GameObject whose Update drains the queue every frame.
        var pump = new GameObject("ConnectionController");
        pump.AddComponent<Pump>();
        // The pump survives scene loads, so replies that arrive during a scene change are still
        // dispatched.
        UnityEngine.Object.DontDestroyOnLoad(pump);
    }

    /// <summary>The GAME_SERVER setting (host:port), when set, replaces the given hosts.</summary>
    public void Init(string[] hosts, int port)
    {
        // A non-empty GAME_SERVER value replaces both the host list and the port.
        var server = Environment.GetEnvironmentVariable("GAME_SERVER");
        if (!string.IsNullOrEmpty(server))
        {
            // The value is split at the last colon, so "host:7000" gives host "host" and port
            // 7000. A value with no colon makes Substring throw, and a port that is not a number
            // makes int.Parse throw.
            var colon = server.LastIndexOf(':');
            hosts = new[] {server.Substring(0, colon)};
            port = int.Parse(server.Substring(colon + 1));
        }
        // Replaces any earlier connection. Pushed events go to Receive, and connection state
        // changes come back through the IConnectionDelegate methods of this object.
        _connection = new Connection(new Configuration {Hosts = hosts, Port = port}, this) {EventReceived = Receive};
    }

    public void Connect(Action onConnected, Action<SocketError> onFailed)
    {
        Connect(onConnected, onFailed, false);
    }

    /// <summary>Keeps trying, a second apart, until a host connects.</summary>
    public void ForceConnect(Action onConnected, Action<SocketError> onFailed)
    {
        Connect(onConnected, onFailed, true);
    }

    /// <summary>
    /// Both public Connect variants end here. Only the force flag decides whether a failed attempt
    /// is reported or retried.
    /// </summary>
    private void Connect(Action onConnected, Action<SocketError> onFailed, bool force)
    {
        // Copied into a local so the thread keeps working on this connection even if Init replaces
        // the field meanwhile.
        var connection = _connection;
        // The blocking connect runs off the main thread. The thread is a background thread, so it
        // does not keep the process alive on exit.
        new Thread(() =>
        {
            while (true)
            {
                connection.Connect();
                if (connection.Connected)
                {
                    // onConnected goes through the queue, so it runs on the main thread in a later
                    // frame, never on this thread.
                    _pending.Enqueue(onConnected);
                    return;
                }
                if (!force)
                {
                    // Copied before queuing so the callback receives this attempt's error. The
                    // field could be overwritten before the queued action runs.
                    var error = _lastError;
                    _pending.Enqueue(() => onFailed(error));
                    return;
                }
                // Forced mode retries once a second without limit and never calls onFailed.
                Thread.Sleep(1000);
            }
        }) {IsBackground = true}.Start();
    }

    public bool CheckConnection()
    {
        // False before Init.
        return _connection != null && _connection.CheckConnection();
    }

    public void SetDisconnectionHandler(Action handler)
    {
        // ConnectionComponent uses this to switch automatic reconnects on and off.
        _disconnectionHandler = handler;
    }

    /// <summary>Callbacks still waiting for a reply are dropped.</summary>
    public void InvalidateBlockingCalls()
    {
        // Does nothing before Init.
        _connection?.DropCallbacks();
    }

    /// <summary>Runs the queued callbacks and events; the pump calls it each frame.</summary>
    public void DispatchPending()
    {
        Action action;
        // The loop runs until the queue is empty, so anything queued while it runs is handled in
        // the same frame.
        while (_pending.TryDequeue(out action))
        {
            // If an action throws, the exception leaves Update. Whatever is still queued runs on
            // the next frame.
            action();
        }
    }

    public void ConnectionDidConnect(Connection connection)
    {
        // Example: the reply 1,000,500 with SystemTime 1,000,000 gives a Timediff of 500.
        // SystemTime + Timediff is then the server-clock estimate that the fight Timer uses. On an
        // error the previous Timediff stays.
        GetServerTime((args, error) =>
        {
            if (error == null) Timediff = (long)(JSNumber)args[0] - TimeGetter.SystemTime;
        });
    }

    public void ConnectionDidFailWithError(Connection connection, SocketError error)
    {
        // The error is only stored, and no callback runs from here. A non-forced Connect picks it
        // up after its attempt fails.
        _lastError = error;
    }

    public void ConnectionDidDisconnect(Connection connection)
    {
        // The handler is read when the queued action runs, not when the disconnect happens. A
        // handler set or cleared before the next frame decides what happens.
        _pending.Enqueue(() => _disconnectionHandler?.Invoke());
    }

    /// <summary>
    /// Called on the socket thread, so it only queues work.
    /// </summary>
    private void Receive(string name, JSArray args)
    {
        Action<JSArray> raise;
        // HandleIncomeEvents is checked when the event arrives. Events queued before it turned
        // false still run. Names missing from the table are ignored.
        if (HandleIncomeEvents && _events.TryGetValue(name, out raise))
        {
            _pending.Enqueue(() => raise(args));
        }
    }

    private void Send(string method, Callback callback, params JSValue[] args)
    {
        // The first letter is lowered, so nameof(SignIn) goes out as "signIn". A non-null callback
        // is wrapped so the reply runs from the queue on the main thread. A null callback
        // registers no reply handler.
        _connection.Call(char.ToLowerInvariant(method[0]) + method.Substring(1), new JSArray(args),
            callback == null ? null : new Callback((a, e) => _pending.Enqueue(() => callback(a, e))));
    }

    public void GetServerTime(Callback cb)
    {
        // ConnectionDidConnect calls this after every connect. The reply feeds Timediff.
        Send(nameof(GetServerTime), cb);
    }

    public void SignIn(JSString objectId, JSString deviceId, JSString deviceModel, JSValue extra, Callback cb)
    {
        Send(nameof(SignIn), cb, objectId, deviceId, deviceModel, extra);
    }

    public void SignOut()
    {
        // Sent without a callback, so any reply or error is not seen here.
        Send(nameof(SignOut), null);
    }

    public void SignUp(JSObject registration, Callback cb)
    {
        Send(nameof(SignUp), cb, registration);
    }

    public void CheckObjectId(JSString objectId, Callback cb)
    {
        Send(nameof(CheckObjectId), cb, objectId);
    }

    public void RestoreWithDevice(JSString deviceId, Callback cb)
    {
        Send(nameof(RestoreWithDevice), cb, deviceId);
    }

    public void RestoreWithFacebook(JSString userId, Callback cb)
    {
        Send(nameof(RestoreWithFacebook), cb, userId);
    }

    public void RestoreWithGooglePlay(JSString userId, Callback cb)
    {
        Send(nameof(RestoreWithGooglePlay), cb, userId);
    }

    public void CheckForUpdates(JSObject info, Callback cb)
    {
        Send(nameof(CheckForUpdates), cb, info);
    }

    public void CheckUpdatesForAssetBundles(JSString version, Callback cb)
    {
        Send(nameof(CheckUpdatesForAssetBundles), cb, version);
    }

    public void GetContext(JSArray names, Callback cb)
    {
        Send(nameof(GetContext), cb, names);
    }

    public void GetUserContext(JSString playerId, Callback cb)
    {
        Send(nameof(GetUserContext), cb, playerId);
    }

    public void SetFirebaseToken(JSString token)
    {
        // Sent without a callback.
        Send(nameof(SetFirebaseToken), null, token);
    }

    public void ChangeLanguage(JSString language, Callback cb)
    {
        Send(nameof(ChangeLanguage), cb, language);
    }

    public void ChangeCharacter(JSNumber character, JSArray categories, Callback cb)
    {
        Send(nameof(ChangeCharacter), cb, character, categories);
    }

    public void LinkFacebookAccount(JSString id, JSString name, JSBool force, Callback cb)
    {
        Send(nameof(LinkFacebookAccount), cb, id, name, force);
    }

    public void LinkGooglePlayAccount(JSString id, JSString name, JSBool force, Callback cb)
    {
        Send(nameof(LinkGooglePlayAccount), cb, id, name, force);
    }

    public void UnlinkFacebookAccount(Callback cb)
    {
        Send(nameof(UnlinkFacebookAccount), cb);
    }

    public void UnlinkGooglePlayAccount(Callback cb)
    {
        Send(nameof(UnlinkGooglePlayAccount), cb);
    }

    public void UpdateFbFriends(JSArray ids, Callback cb)
    {
        Send(nameof(UpdateFbFriends), cb, ids);
    }

    public void BuyEnergy(Callback cb)
    {
        Send(nameof(BuyEnergy), cb);
    }

    public void BuyGems(JSString receipt, Callback cb)
    {
        Send(nameof(BuyGems), cb, receipt);
    }

    public void BuyItem(JSString item, Callback cb)
    {
        Send(nameof(BuyItem), cb, item);
    }

    public void EquipItem(JSString item, Callback cb)
    {
        Send(nameof(EquipItem), cb, item);
    }

    public void UnequipItem(JSString item, Callback cb)
    {
        Send(nameof(UnequipItem), cb, item);
    }

    public void UnequipItemTo(JSString item, JSNumber cell, Callback cb)
    {
        Send(nameof(UnequipItemTo), cb, item, cell);
    }

    public void SwapItems(JSNumber target, JSNumber source, Callback cb)
    {
        Send(nameof(SwapItems), cb, target, source);
    }

    public void UpSkill(JSNumber skill, Callback cb)
    {
        Send(nameof(UpSkill), cb, skill);
    }

    public void ExploreSkill(JSNumber skill, Callback cb)
    {
        Send(nameof(ExploreSkill), cb, skill);
    }

    public void ResetSkills(Callback cb)
    {
        Send(nameof(ResetSkills), cb);
    }

    public void UpgradeAcademyLevel(Callback cb)
    {
        Send(nameof(UpgradeAcademyLevel), cb);
    }

    public void StartVinciRound(JSNumber scrollIndex, Callback cb)
    {
        Send(nameof(StartVinciRound), cb, scrollIndex);
    }

    public void GetAchievementReward(JSNumber index, Callback cb)
    {
        Send(nameof(GetAchievementReward), cb, index);
    }

    public void GetGratitudeReward(JSString rewardType, Callback cb)
    {
        Send(nameof(GetGratitudeReward), cb, rewardType);
    }

    public void GetRewardedVideoBonus(Callback cb)
    {
        Send(nameof(GetRewardedVideoBonus), cb);
    }

    public void RefuseRewardedVideoBonus(Callback cb)
    {
        Send(nameof(RefuseRewardedVideoBonus), cb);
    }

    public void StartOpponentSearching(Callback cb)
    {
        Send(nameof(StartOpponentSearching), cb);
    }

    public void CancelOpponentSearching(Callback cb)
    {
        Send(nameof(CancelOpponentSearching), cb);
    }

    public void CategorySelect(JSNumber category, JSNumber step, Callback cb)
    {
        Send(nameof(CategorySelect), cb, category, step);
    }

    public void TempAnswerSelect(JSArray position, JSNumber step, Callback cb)
    {
        Send(nameof(TempAnswerSelect), cb, position, step);
    }

    public void AnswerSelect(JSArray position, JSNumber step, Callback cb)
    {
        Send(nameof(AnswerSelect), cb, position, step);
    }

    /// <summary>
    /// Sends the same server method as the position overload, but with a single number.
    /// FightSceneController uses this form for both round types.
    /// </summary>
    public void AnswerSelect(JSNumber answer, JSNumber step, Callback cb)
    {
        Send(nameof(AnswerSelect), cb, answer, step);
    }

    public void Capitulate(Callback cb)
    {
        Send(nameof(Capitulate), cb);
    }

    public void OfferRematch(Callback cb)
    {
        Send(nameof(OfferRematch), cb);
    }

    public void AcceptRematch(Callback cb)
    {
        Send(nameof(AcceptRematch), cb);
    }

    public void StartWatching(JSString playerId, Callback cb)
    {
        Send(nameof(StartWatching), cb, playerId);
    }

    public void StopWatching(Callback cb)
    {
        Send(nameof(StopWatching), cb);
    }

    public void ChallengePlayer(JSString playerId, Callback cb)
    {
        Send(nameof(ChallengePlayer), cb, playerId);
    }

    public void CancelChallenge(JSString playerId, Callback cb)
    {
        Send(nameof(CancelChallenge), cb, playerId);
    }

    public void AcceptChallenge(JSString playerId, Callback cb)
    {
        Send(nameof(AcceptChallenge), cb, playerId);
    }

    public void DeclineChallenge(JSString playerId, Callback cb)
    {
        Send(nameof(DeclineChallenge), cb, playerId);
    }

    public void FriendRequest(JSString playerId, Callback cb)
    {
        Send(nameof(FriendRequest), cb, playerId);
    }

    public void ResponseOnFriendRequest(JSString playerId, JSBool accept, Callback cb)
    {
        Send(nameof(ResponseOnFriendRequest), cb, playerId, accept);
    }

    public void RemoveFriend(JSString playerId, Callback cb)
    {
        Send(nameof(RemoveFriend), cb, playerId);
    }

    public void GetGlobalTop(Callback cb)
    {
        Send(nameof(GetGlobalTop), cb);
    }

    public void GetCountryTop(Callback cb)
    {
        Send(nameof(GetCountryTop), cb);
    }

    public void GetFriendsTop(Callback cb)
    {
        Send(nameof(GetFriendsTop), cb);
    }

    public void GetSubscribers(Callback cb)
    {
        Send(nameof(GetSubscribers), cb);
    }

    public void GetChampionshipInfo(Callback cb)
    {
        Send(nameof(GetChampionshipInfo), cb);
    }

    public void PostMessage(JSString message, Callback cb)
    {
        Send(nameof(PostMessage), cb, message);
    }

    public void MutePlayer(JSString playerId, Callback cb)
    {
        Send(nameof(MutePlayer), cb, playerId);
    }

    public void ReportPlayer(JSString playerId, Callback cb)
    {
        Send(nameof(ReportPlayer), cb, playerId);
    }

    public void ReviewShowed()
    {
        // Sent without a callback.
        Send(nameof(ReviewShowed), null);
    }

    /// <summary>
    /// Runs DispatchPending once per frame on the main thread, always through the singleton.
    /// </summary>
    private class Pump : MonoBehaviour
    {
        private void Update()
        {
            Instance.DispatchPending();
        }
    }
}
