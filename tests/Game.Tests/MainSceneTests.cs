using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using JSTP.Rs;
using JSTP.Types;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[Collection("Game")]
public class MainSceneTests : IDisposable
{
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "main-scene-" + Guid.NewGuid().ToString("N"));
    private GameServer.Server _server;

    public void Dispose()
    {
        Game.Stop();
        if (_server == null) return;
        _server.Stop();
        Environment.SetEnvironmentVariable("GAME_ASSETS", null);
        PlayerPrefs.DeleteKey("objectId");
        PlayerPrefs.DeleteKey("notificationsReady");
        Directory.Delete(_dir, true);
    }

    /// <summary>The start as example/ plays it, for a returning player the stand-in server keeps, up to the Main Scene.</summary>
    private GameServer.Player Start()
    {
        var player = new GameServer.Player {Id = "ADAXXXXX", ObjectId = Guid.NewGuid().ToString("N"), Name = "Ada"};
        _server = new GameServer.Server(_dir);
        _server.Players[player.Id] = player;
        _server.Start();
        Environment.SetEnvironmentVariable("GAME_SERVER", "127.0.0.1:" + _server.Port);
        Environment.SetEnvironmentVariable("GAME_ASSETS", _server.AssetsUrl);
        PlayerPrefs.SetString("objectId", player.ObjectId);
        Type.GetType("Scenes, Example").GetMethod("Register").Invoke(null, null);
        SceneManager.LoadScene("Start");
        Until(() => Find<MainSceneController>() != null);
        UnityEngine.Player.Frame();
        return player;
    }

    /// <summary>Runs frames until done, 20 s at most.</summary>
    private static void Until(Func<bool> done)
    {
        for (var clock = System.Diagnostics.Stopwatch.StartNew(); !done() && clock.Elapsed.TotalSeconds < 20; Thread.Sleep(1))
            UnityEngine.Player.Frame();
        Assert.True(done());
    }

    /// <summary>The newest live component of that type, or null.</summary>
    private static T Find<T>() where T : MonoBehaviour
    {
        var all = (List<GameObject>)typeof(GameObject).GetField("all", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        return all.ToArray().SelectMany(g => g.GetComponentsInChildren<T>(true).Where(c => c.gameObject == g)).LastOrDefault(c => c.isActiveAndEnabled);
    }

    [Fact]
    public void AWatchedAdBonusPaysItsGems()
    {
        var player = Start();
        Until(() => Find<MainSceneController>().BonusIsReadyToBeShown);
        Find<BonusController>().ShowBonusWindow();
        Find<BonusController>().WatchAd();
        Until(() => player.Gems == 110 && GameController.Instance.MyPlayerContext.Gems == 110);
    }

    [Fact]
    public void ThePushTokenReachesTheServerOnSignIn()
    {
        PlayerPrefs.SetInt("notificationsReady", 1);
        var player = Start();
        Until(() => player.Token != null);
        Assert.Equal(GameController.Instance.PushNotificationComponent.Token, player.Token);
    }

    [Fact]
    public void SettingsLinksFacebookAndTheServerStoresIt()
    {
        var player = Start();
        Find<InputHandler>().ShowSettings();
        Until(() => Find<SettingsInputHandler>() != null);
        Find<SettingsInputHandler>().FacebookButton();
        Until(() => player.FbId != null && GameController.Instance.FacebookComponent.IsLinked);
        Assert.Equal("fb-" + SystemInfo.deviceUniqueIdentifier, player.FbId);
    }

    private static EnergyComponent Energy(string energyInfo)
    {
        var energy = new EnergyComponent();
        energy.ParseEnergyInfo((JSObject)JSRS.Parse(energyInfo));
        return energy;
    }

    [Fact]
    public void EnergyInfoDecidesWhetherThePlayerCanFight()
    {
        var empty = Energy("{type:1,gamesRemaining:0,maxGames:6,fillOneTime:60000,timerEnd:1700000000000}");
        Assert.Equal(EnergyType.GREEN, empty.Type);
        Assert.Equal(6, empty.MaxGames);
        Assert.Equal(60000, empty.FillOneTime);
        Assert.Equal(1700000000000, empty.TimerEnd);
        Assert.False(empty.EnoughForFight);
        Assert.True(Energy("{type:0,gamesRemaining:1,maxGames:5,fillOneTime:60000,timerEnd:0}").EnoughForFight);
        Assert.True(Energy("{type:4,gamesRemaining:0,maxGames:0,fillOneTime:0,timerEnd:0}").EnoughForFight);
    }

    [Fact]
    public void LevelUpRefillStartsFromTheCountBeforeIt()
    {
        var energy = Energy("{type:0,gamesRemaining:2,maxGames:5,fillOneTime:60000,timerEnd:1700000000000}");
        var refills = 0;
        energy.EnergyRefill += () => refills++;
        energy.Refill();
        Assert.Equal(5, energy.GamesRemaining);
        Assert.Equal(2, energy.GamesRemainingBeforeLevelUp);
        Assert.True(energy.IsEnergyRefill && energy.EnoughForFight);
        Assert.Equal(1, refills);
    }

    [Fact]
    public void ChatPostsEventReachesPostsAndCounter()
    {
        var chat = new ChatComponent();
        var arrived = 0;
        chat.NewMessageArivedEvent += (count, post) => arrived = count;
        using (var peer = Game.Connect())
        {
            peer.Write(Encoding.UTF8.GetBytes("{event:[-1,'game'],chatPosts:[[" +
                "{name:'Ann',playerId:'p1',level:3,character:2,message:'hi',time:0}," +
                "{name:'Bob',playerId:'p2',level:7,character:5,message:'hello',time:60000}]]}\0"));
            Game.Pump(() => chat.Posts.Count == 2);
        }
        Assert.Equal(2, chat.NewMessagesCounter);
        Assert.Equal(2, arrived);
        var post = chat.Posts[1];
        Assert.Equal("Bob", post.Name);
        Assert.Equal("p2", post.PlayerId);
        Assert.Equal(7, post.Level);
        Assert.Equal(5, post.Character);
        Assert.Equal("hello", post.Message);
        Assert.Equal(DateTimeOffset.FromUnixTimeMilliseconds(60000).ToLocalTime().ToString("HH:mm"), post.Time);
    }
}
