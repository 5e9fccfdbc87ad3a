/*
 * Each test starts the game with Play.Main as a returning player that the in-process server holds,
 * then uses the game through its input handlers and components. It waits with Play.Until for
 * screen text and MyPlayerContext to show the server's answers. The server's own Player objects
 * are read back, as with ada.Gems and ada.Token, to check what reached it. A Device is a second
 * signed-in client, for opponents and friends. Cleanup comes from disposing the Play, which also
 * stops the game.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using JSTP.Types;
using Localization;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

/// <summary>The jobs of the Main Scene, the shop and fights, played from the start against the stand-in server.</summary>
[Collection("Game")]
public class GameServerTests
{
    /// <summary>
    /// The context is fetched fresh on each use, so it follows whichever GameController is current.
    /// </summary>
    private static MyPlayerContext Me
    {
        get { return GameController.Instance.MyPlayerContext; }
    }

    [Fact]
    public void AReturningPlayerIsSignedInAndSeesTheMainScene()
    {
        var ada = Play.Player("Ada");
        ada.Level = 4;
        ada.Cups = 35;
        using var play = Play.Main(ada);
        Assert.Equal("Main Scene", Play.Scene);
        Assert.Equal("4", Play.Text<MainSceneController>("playerLevel"));
        Assert.Equal("35", Play.Text<MainSceneController>("playerCups"));
        Assert.Equal("Ada", Me.PlayerName);
        Assert.Equal(LoginStatus.LoggedIn, GameController.Instance.LoginComponent.Status);
    }

    [Fact]
    public void TheStartSceneLoadedAgainLeavesOneGameControllerToHandleTheServer()
    {
        var ada = Play.Player("Ada");
        using var play = Play.Main(ada);
        // The Start scene is loaded again over a game that is already signed in.
        UnityEngine.SceneManagement.SceneManager.LoadScene("Start");
        Play.Until(() => Play.Scene == "Start");
        // The server goes and comes back: the game signs in again, and its runMain asks for the context once.
        play.Restart();
        // The server's handler table is read through reflection, and getContext is wrapped to
        // count calls while still answering them.
        var handlers = Play.Field<Dictionary<string, Func<GameServer.Session, JSArray, JSArray>>>(play.Server, "_handlers");
        var getContext = handlers["getContext"];
        var contexts = 0;
        handlers["getContext"] = (s, a) => { contexts++; return getContext(s, a); };
        Play.Until(() => Play.Text<MainSceneController>("playerGems") == ada.Gems.ToString());
        // After the reload and the server restart, the context is asked for exactly once, and a
        // single GameController is left.
        Assert.Equal(1, contexts);
        Assert.Single(Play.All<GameController>());
    }

    [Fact]
    public void TwoItemsBoughtInOneShopVisitTakeTheirPricesAndTheShopOffersTheNextOne()
    {
        using var play = Play.Main(Play.Player("Ada"));
        Play.Find<InputHandler>().GoShopping();
        Play.Until(() => Play.Find<ShopInputHandler>() != null);
        Play.Find<ShopInputHandler>().InventoryMenu();
        Play.Until(() => Play.Find<ShopInventoryBox>() != null);
        // The price is read from the text of the buy button's first child.
        Func<string> price = () => Play.Field<GameObject>(Play.Find<ShopInventoryBox>(), "buyItemButton").transform.GetChild(0).GetComponent<Text>().text;
        var paid = new List<int>();
        for (var bought = 1; bought <= 2; bought++)
        {
            var box = Play.Find<ShopInventoryBox>();
            paid.Add(int.Parse(price()));
            var gems = Me.Gems;
            box.BuyItem();
            box.ConfirmPurchase();
            // The wait checks both the shop's gems label (gems before minus the price paid) and
            // the count of non-empty inventory slots.
            Play.Until(() => Play.Text<ShopSceneController>("gemsNumber") == (gems - paid[bought - 1]).ToString() && Me.Inventory.Count(item => item != "") == bought);
        }
        // The second item costs more than the first.
        Assert.True(paid[1] > paid[0]);
    }

    [Fact]
    public void AGemPackPaidInTheStoreIsCreditedAndAnUnpaidReceiptIsRefused()
    {
        var ada = Play.Player("Ada");
        using var play = Play.Main(ada);
        var purchaser = GameController.Instance.PurchaseComponent;
        // The store product id for BagOfGems comes from the private static map.
        var product = ((Dictionary<GemPack, string>) typeof(Purchaser).GetField("_productIDs", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))[GemPack.BagOfGems];
        PurchaseResult? result = null;
        // The receipt nests a JSON payload whose purchaseState decides the outcome: 0 is treated
        // as paid, 1 as not.
        Func<int, string> receipt = state => JsonSerializer.Serialize(new
        {
            Store = "GooglePlay", TransactionID = "GPA.1",
            Payload = JsonSerializer.Serialize(new {productId = product, purchaseState = state})
        });

        UnityPurchasing.PaidReceipt = receipt(0);
        purchaser.BuyItem(GemPack.BagOfGems, r => result = r);
        Play.Until(() => result != null);
        Assert.Equal(PurchaseResult.Success, result);
        Assert.Equal(350, Me.Gems);
        // ada is the object the server keeps, so this checks the server's own record as well as
        // the client's.
        Assert.Equal(350, ada.Gems);

        result = null;
        UnityPurchasing.PaidReceipt = receipt(1);
        purchaser.BuyItem(GemPack.BagOfGems, r => result = r);
        Play.Until(() => result != null);
        Assert.Equal(PurchaseResult.Failed, result);
        // After the refused receipt, the server's gems stay at 350.
        Assert.Equal(350, ada.Gems);
    }

    [Fact]
    public void AnEnergyUpgradeBoughtInTheShopTakesItsPrice()
    {
        using var play = Play.Main(Play.Player("Ada"));
        var energy = GameController.Instance.EnergyComponent;
        // Next is the energy type one step above the current one; its price comes from
        // EnergyPrices.
        var next = energy.Type.Next();
        var price = AdditionalNumbersInfo.EnergyPrices[next];
        Play.Find<InputHandler>().GoShopping();
        Play.Until(() => Play.Find<ShopInputHandler>() != null);
        Play.Find<ShopInputHandler>().EnergyMenu();
        Play.Find<ShopEnergyController>().BuyEnergy();
        Play.Dialog().FirstButtonClickHandler();
        // The test takes 100 as the starting gems.
        Play.Until(() => Play.Text<ShopSceneController>("gemsNumber") == (100 - price).ToString());
        Assert.Equal(next, energy.Type);
        Assert.Equal(100 - price, Me.Gems);
    }

    [Fact]
    public void AFightAgainstTheBotIsPlayedToItsWinner()
    {
        using var play = Play.Main(Play.Player("Ada"));
        play.Server.Pace = 0.02;
        var fight = GameController.Instance.FightComponent;
        Play.Find<InputHandler>().GoFight();
        var answered = -1;
        // Each step is answered once, with answer 0, and only when the shown question matches the
        // fight's. The wait ends when a score appears, with up to 60 s allowed.
        Play.Until(() =>
        {
            var scene = Play.Find<FightSceneController>();
            if (scene != null && fight.Step != answered && Play.Text<FightSceneController>("questionText") == fight.Question)
            {
                answered = fight.Step;
                scene.SelectAnswer(0);
            }
            return Play.Text<FightSceneController>("scoreText") is string score && score != "";
        }, 60);
        var won = fight.PlayerIsWinner;
        Assert.Equal(won ? "Ada" : fight.RightPlayer.PlayerName, Play.Text<FightSceneController>("winnerText"));

        Play.Find<FightSceneController>().BackToMainScene();
        Play.Until(() => Play.Text<MainSceneController>("playerCups") == Me.CupsNumber.ToString() && Me.Wins + Me.Losses == 1);
        Assert.Equal(won ? 1 : 0, Me.Wins);
        // The test expects cups equal to the fight's change, but not below zero.
        Assert.Equal(Math.Max(0, fight.PlayerPlusMinusCups), Me.CupsNumber);
    }

    [Fact]
    public void ASearchForAnOpponentIsShownAndCanBeCancelled()
    {
        using var play = Play.Main(Play.Player("Ada"));
        play.Server.Pace = 0.5;
        var main = Play.Find<MainSceneController>();
        Play.Find<InputHandler>().GoFight();
        Play.Until(() => Play.Field<GameObject>(main, "searchingCloudButton").activeSelf && GameController.Instance.IsSearching);
        Assert.False(Play.Field<GameObject>(main, "goFightButton").activeSelf);

        Play.Find<InputHandler>().CancelSearching();
        Play.Until(() => Play.Field<GameObject>(main, "goFightButton").activeSelf && !GameController.Instance.IsSearching);
        // Frames keep running for 2 s after the cancel, so a match that came too late would have
        // shown here.
        var clock = System.Diagnostics.Stopwatch.StartNew();
        Play.Until(() => clock.ElapsedMilliseconds > 2000);
        Assert.Equal("Main Scene", Play.Scene);
        Assert.False(Play.Field<GameObject>(main, "searchingCloudButton").activeSelf);
    }

    [Fact]
    public void AFightOfAPlayerInTheTopIsWatched()
    {
        var cid = Play.Player("Cid");
        // With 9000 cups, Cid places in the top list.
        cid.Cups = 9000;
        using var play = Play.Main(Play.Player("Ada"), cid);
        play.Server.Pace = 0.2;
        using var device = new Device(play.Server, cid);
        // Cid searches from the other device; the wait below needs Cid's row with its button
        // showing.
        device.Call("startOpponentSearching");
        Play.Find<InputHandler>().ShowCups();
        DefaultTopListItem row = null;
        Play.Until(() => (row = Play.All<DefaultTopListItem>().FirstOrDefault(r => r.CharName.text == "Cid" && Play.Field<GameObject>(r, "_button").activeSelf)) != null);
        Play.Field<GameObject>(row, "_button").GetComponent<Button>().onClick.Invoke();

        var fight = GameController.Instance.FightComponent;
        // The wait needs both the Fight scene and the left level text "1".
        Play.Until(() => Play.Scene == "Fight" && Play.Text<FightSceneController>("leftLevelText") == "1");
        Assert.True(fight.IsWatching);
        Assert.Equal("Cid", fight.LeftPlayer.PlayerName);
    }

    [Fact]
    public void AFriendIsChallengedAndTheFriendsChallengeIsAccepted()
    {
        var ada = Play.Player("Ada");
        var cid = Play.Player("Cid");
        // The friendship is set in both directions before the server starts.
        ada.Friends.Add(cid.Id);
        cid.Friends.Add(ada.Id);
        using var play = Play.Main(ada, cid);
        using var device = new Device(play.Server, cid);
        Play.Find<InputHandler>().ShowCups();
        Play.Until(() => Play.All<DefaultTopListItem>().Any());
        Play.Find<CupsInputHandler>().FriendsButton();
        SocialListItem row = null;
        Play.Until(() => (row = Play.All<SocialListItem>().FirstOrDefault(r => r.CharName.text == "Cid")) != null);
        var challenge = Play.Field<GameObject>(row, "_secondButton").GetComponent<Button>();
        challenge.onClick.Invoke();
        var cancel = LocalizationManager.Instance.GetLocalizedValue("cancel");
        // The challenge button's label turns to the localized "cancel", and the device is told of
        // the challenge.
        Play.Until(() => challenge.GetComponentInChildren<TMPro.TextMeshProUGUI>().text == cancel && device.Events.Contains("challengeFromFriendReceived"));

        device.Call("challengePlayer", new JSString(ada.Id));
        var invitation = Play.Dialog();
        Assert.Contains("Cid", Play.Text<DialogBox>("_text"));
        invitation.FirstButtonClickHandler();
        Play.Until(() => Play.Scene == "Fight" && GameController.Instance.FightComponent.RightPlayer?.PlayerName == "Cid");
    }

    [Fact]
    public void AStudyRoundAnsweredRightEndsWithItsRewardAndStartsPushNotifications()
    {
        var ada = Play.Player("Ada");
        using var play = Play.Main(ada);
        var fight = GameController.Instance.FightComponent;
        var gems = Me.Gems;
        Play.Find<InputHandler>().ShowStudies();
        Play.Until(() => Play.All<StudyScroll>().Any(s => s.IsScrollActive()));
        Play.All<StudyScroll>().First(s => s.IsScrollActive()).Study();
        int answered = -1, right = 0;
        Play.Until(() =>
        {
            var scene = Play.Find<FightSceneController>();
            if (scene != null && fight.Step != answered && fight.QuestionType == 0 && Play.Text<FightSceneController>("questionText") == fight.Question)
            {
                answered = fight.Step;
                right++;
                // The correct answer is the first answer in the server's question data with this
                // id; its place in the fight's answers is what is sent.
                var answer = play.Server.Data.Questions.Values.SelectMany(q => q).First(q => q.id == fight.QuestionId).answers[0];
                scene.SelectAnswer(Array.IndexOf(fight.Answers, answer));
            }
            return Play.Text<FightSceneController>("scoreText") is string score && score != "";
        }, 30);
        // The left score equals the number of answers given, all of them right.
        Assert.StartsWith(right + " : ", Play.Text<FightSceneController>("scoreText"));

        Play.Find<FightSceneController>().BackToMainScene();
        Play.Until(() => Play.Scene == "Main Scene" && Me.Gems > gems && Play.Text<RewardsCloud>("totalGems") == Me.Gems.ToString());
        // The first study round's end starts push notifications, and the token reaches the server.
        Play.Until(() => ada.Token != null);
        Assert.Equal(GameController.Instance.PushNotificationComponent.Token, ada.Token);
    }

    /// <summary>
    /// Explore raises the academy to level 1 for the price of the first study reward.
    /// </summary>
    [Fact]
    public void AnAcademyUpgradeTakesItsPriceAndOpensAStudySlot()
    {
        using var play = Play.Main(Play.Player("Ada"));
        Play.Find<InputHandler>().ShowStudies();
        Play.Until(() => Play.All<StudyScroll>().Any(s => s.IsScrollActive()));
        Play.Find<StudyWindowController>().Explore();
        Play.Until(() => Me.AcademyLevel == 1 && Play.Text<MainSceneController>("playerGems") == Me.Gems.ToString());
        Assert.Equal(100 - GameController.Instance.StudyComponent.studyRewards[0].price, Me.Gems);
        // The study info then holds two entries.
        Assert.Equal(2, GameController.Instance.StudyComponent.studyInfo.length);
    }

    [Fact]
    public void APauseSignsOutAndAResumeOrALostConnectionSignsInAgain()
    {
        using var play = Play.Main(Play.Player("Ada"));
        var login = GameController.Instance.LoginComponent;
        var main = Play.Find<MainSceneController>();
        Player.Pause(true);
        // The pause takes the login out of LoggedIn at once, before any frame runs.
        Assert.NotEqual(LoginStatus.LoggedIn, login.Status);

        Player.Pause(false);
        // A resume loads a new Main Scene controller, and the test waits for it to be signed in.
        Play.Until(() => Play.Find<MainSceneController>() != main && Play.Find<MainSceneController>() != null && login.Status == LoginStatus.LoggedIn);
        main = Play.Find<MainSceneController>();

        play.Restart();
        // A server restart drops the connection, and the game signs in again and reloads the Main
        // Scene.
        Play.Until(() => Play.Find<MainSceneController>() != main && Play.Find<MainSceneController>() != null && login.Status == LoginStatus.LoggedIn);
        Assert.Equal("Ada", Me.PlayerName);
    }
}
