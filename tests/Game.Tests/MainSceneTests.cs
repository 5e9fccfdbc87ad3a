using System;
using System.Linq;
using System.Text;
using JSTP.Rs;
using JSTP.Types;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class MainSceneTests : IDisposable
{
    /// <summary>
    /// Stops the game after each test, so the next one starts without a connection.
    /// </summary>
    public void Dispose() => Game.Stop();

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
        // No games left means no fight, whatever the maximum.
        Assert.False(empty.EnoughForFight);
        Assert.True(Energy("{type:0,gamesRemaining:1,maxGames:5,fillOneTime:60000,timerEnd:0}").EnoughForFight);
        // Type 4 allows a fight with zero games and a zero maximum.
        Assert.True(Energy("{type:4,gamesRemaining:0,maxGames:0,fillOneTime:0,timerEnd:0}").EnoughForFight);
    }

    [Fact]
    public void LevelUpRefillStartsFromTheCountBeforeIt()
    {
        var energy = Energy("{type:0,gamesRemaining:2,maxGames:5,fillOneTime:60000,timerEnd:1700000000000}");
        var refills = 0;
        energy.EnergyRefill += () => refills++;
        energy.Refill();
        // A refill raises the count to the maximum of 5 and keeps the 2 held before it.
        Assert.Equal(5, energy.GamesRemaining);
        Assert.Equal(2, energy.GamesRemainingBeforeLevelUp);
        Assert.True(energy.IsEnergyRefill && energy.EnoughForFight);
        // The refill event fires exactly once.
        Assert.Equal(1, refills);
    }

    [Fact]
    public void ANewEnergyTypeReplacesTheParticles()
    {
        var ada = Play.Player("Ada");
        using var play = Play.Main(ada);
        var particles = Play.Field<GameObject>(Play.Find<Energy>(), "particleParent").transform;
        // The type's effect is five particles, all named for that type.
        Func<string, bool> all = name => particles.childCount == 5 && particles.Cast<Transform>().All(p => p.name == name);
        Play.Until(() => all("particleSystemEnergyYellow"));
        // The change and the push happen under the Gate, so the server never sends a half-changed
        // player.
        lock (play.Server.Gate)
        {
            // Energy 1 is the green type, as type:1 parses to GREEN above.
            ada.Energy = 1;
            play.Server.PushContext(ada);
        }
        Play.Until(() => all("particleSystemEnergyGreen"));
    }

    [Fact]
    public void ChatPostsEventReachesPostsAndCounter()
    {
        var chat = new ChatComponent();
        var arrived = 0;
        chat.NewMessageArivedEvent += (count, post) => arrived = count;
        using (var peer = Game.Connect())
        {
            // Sent as a server event, ended by \0 like any packet.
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
        // The time in milliseconds is shown as local HH:mm.
        Assert.Equal(DateTimeOffset.FromUnixTimeMilliseconds(60000).ToLocalTime().ToString("HH:mm"), post.Time);
    }

    [Fact]
    public void AnAchievementRewardIsCollectedIntoTheGems()
    {
        var ada = Play.Player("Ada");
        // A fresh star on the first achievement leaves its reward ready to collect.
        ada.Progress[0] = ada.Stars[0] = ada.Fresh[0] = 1;
        using var play = Play.Main(ada);
        Play.Find<InputHandler>().ShowAchievements();
        AchievementCell cell = null;
        Play.Until(() => (cell = Play.All<AchievementCell>().FirstOrDefault(c => Play.Field<GameObject>(c, "_getRewardButton").activeSelf)) != null);
        var reward = Play.Field<GameObject>(cell, "_getRewardButton");
        reward.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        var me = GameController.Instance.MyPlayerContext;
        // Gems must rise above the starting 100, and the Main Scene must show the new count.
        Play.Until(() => me.Gems > 100 && Play.Text<MainSceneController>("playerGems") == me.Gems.ToString());
        Assert.False(reward.activeSelf);
    }

    [Fact]
    public void AGratitudeRewardIsShownAndCollected()
    {
        var ada = Play.Player("Ada");
        ada.Rewards["update"] = 10;
        using var play = Play.Main(ada);
        var rewards = Play.Find<RewardsController>();
        Play.Until(() => Play.Text<RewardsController>("rewardGems") == "10");
        rewards.GetReward();
        // 100 starting gems plus the 10 reward give 110.
        Play.Until(() => Play.Text<RewardsCloud>("totalGems") == "110");
        Assert.Equal(110, GameController.Instance.MyPlayerContext.Gems);
        Assert.False(Play.Field<GameObject>(rewards, "rewardButton").activeSelf);
    }

    [Fact]
    public void AWatchedAdBonusPaysItsGems()
    {
        var ada = Play.Player("Ada");
        using var play = Play.Main(ada);
        Play.Until(() => Play.Find<MainSceneController>().BonusIsReadyToBeShown);
        Play.Find<BonusController>().ShowBonusWindow();
        Play.Find<BonusController>().WatchAd();
        // The ad bonus takes both the client and the server from 100 to 110 gems.
        Play.Until(() => ada.Gems == 110 && GameController.Instance.MyPlayerContext.Gems == 110);
    }

    [Fact]
    public void SettingsLinksFacebookAndTheServerStoresIt()
    {
        var ada = Play.Player("Ada");
        using var play = Play.Main(ada);
        Play.Find<InputHandler>().ShowSettings();
        Play.Until(() => Play.Find<SettingsInputHandler>() != null);
        Play.Find<SettingsInputHandler>().FacebookButton();
        Play.Until(() => ada.FbId != null && GameController.Instance.FacebookComponent.IsLinked);
        // Linking stores "fb-" plus the device's unique identifier.
        Assert.Equal("fb-" + SystemInfo.deviceUniqueIdentifier, ada.FbId);

        // The window closes while its unlink question is open; the unlink, once answered, lifts the hard block.
        var settings = Play.Find<SettingsInputHandler>();
        // A second press on a linked account asks whether to unlink.
        settings.FacebookButton();
        var box = Play.Dialog();
        settings.ExitButton();
        Play.Until(() => Play.Find<SettingsInputHandler>() == null);
        box.FirstButtonClickHandler();
        // The answer still counts after its window is gone, and it must release the hard block.
        Play.Until(() => ada.FbId == null && !Play.Field<UnityEngine.UI.Image>(InteractionBlocker.Instance, "_hardBlockingPanel").enabled);
    }

    [Fact]
    public void DecliningToRelinkTheOtherAccountEndsTheLoginAsFailed()
    {
        var ada = Play.Player("Ada");
        (ada.FbId, ada.FbName, ada.GpId, ada.GpName) = ("fb-other", "Ada L", "g-other", "Ada L");
        using var play = Play.Main(ada);
        var game = GameController.Instance;
        Play.Find<InputHandler>().ShowCups();
        Play.Until(() => Play.Find<CupsInputHandler>() != null);
        Play.Find<CupsInputHandler>().FriendsButton();
        var login = Play.Field<GameObject>(Play.Find<CupsLogicHandler>(), "_loginWithFacebookButton");
        Play.Until(() => login.activeSelf);
        Play.Find<CupsInputHandler>().LoginWithFacebook();
        Play.Dialog().SecondButtonClickHandler();
        // Declining restores the pause behaviour and re-enables the login button.
        Play.Until(() => !game.KeepConnectionOnPause && login.GetComponent<UnityEngine.UI.Button>().interactable);
        // The declined relink keeps the account's existing Facebook ID.
        Assert.Equal("fb-other", game.MyPlayerContext.FacebookInfo.Id);

        bool? linked = null;
        game.GooglePlayComponent.LogIn(ok => linked = ok);
        Play.Dialog().SecondButtonClickHandler();
        // Declining for Google Play reports false to the caller.
        Play.Until(() => linked == false && !game.KeepConnectionOnPause);
        Assert.Equal("g-other", game.MyPlayerContext.GooglePlayInfo.Id);
    }

    [Fact]
    public void ANotificationTellsItsCallerWhenOkClosesIt()
    {
        using var play = Play.Main(Play.Player("Ada"));
        var closed = false;
        DialogBox.Create("Notification", "Hello", () => closed = true);
        Play.Dialog().FirstButtonClickHandler();
        // The callback runs, and the box is gone.
        Play.Until(() => closed && Play.Find<DialogBox>() == null);
    }
}
