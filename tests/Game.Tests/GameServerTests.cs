using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using JSTP;
using JSTP.Types;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

/// <summary>Sign-up and sign-in, buying and a fight through the game's own ConnectionController, against the stand-in server the start runs.</summary>
[Collection("Game")]
public class GameServerTests : IDisposable
{
    private static readonly ConnectionController Controller = ConnectionController.Instance;
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "game-server-" + Guid.NewGuid().ToString("N"));
    private readonly GameServer.Server _server;

    public GameServerTests()
    {
        _server = new GameServer.Server(_dir) {Pace = 0.02};
        _server.Start();
        Environment.SetEnvironmentVariable("GAME_SERVER", "127.0.0.1:" + _server.Port);
        Controller.Init(new[] {"unused.example"}, 1);
        var connected = false;
        Controller.Connect(() => connected = true, error => { });
        Game.Pump(() => connected);
    }

    public void Dispose()
    {
        Game.Stop();
        _server.Stop();
        Directory.Delete(_dir, true);
    }

    private static (JSArray Args, JSTPError Error) Call(Action<Callback> call)
    {
        (JSArray, JSTPError)? reply = null;
        call((args, error) => reply = (args, error));
        Game.Pump(() => reply != null);
        return reply.Value;
    }

    private static JSObject UserContext()
    {
        var context = (JSObject) Call(cb => Controller.GetContext(new JSArray(new JSString("userContext")), cb)).Args[0];
        return (JSObject) context["userContext"];
    }

    private static void SignUp()
    {
        var registration = new JSObject
        {
            ["name"] = new JSString("Ada"), ["character"] = new JSNumber(3), ["language"] = new JSString("en"), ["inviterId"] = new JSString(""),
            ["categories"] = new JSArray(new JSString("history"), new JSString("art"), new JSString("sport"))
        };
        Assert.Null(Call(cb => Controller.SignUp(registration, cb)).Error);
    }

    [Fact]
    public void SignUpThenSignInRunsMainWithAContextTheGameParses()
    {
        var runMain = 0;
        Controller.OnRunMainEvent += () => runMain++;
        var registration = new JSObject
        {
            ["name"] = new JSString("Ada"), ["character"] = new JSNumber(3), ["language"] = new JSString("en"), ["inviterId"] = new JSString(""),
            ["categories"] = new JSArray(new JSString("history"), new JSString("art"), new JSString("sport"))
        };
        var objectId = (JSString) Call(cb => Controller.SignUp(registration, cb)).Args[0];
        Game.Pump(() => runMain == 1);
        var signIn = Call(cb => Controller.SignIn(objectId, new JSString("device"), new JSString("model"), null, cb));
        Game.Pump(() => runMain == 2);
        Assert.Null(signIn.Error);

        var context = (JSObject) Call(cb => Controller.GetContext(new JSArray(new JSString("userContext")), cb)).Args[0];
        var player = new CommonPlayerContext();
        player.ParseCommonContext((JSObject) context["userContext"]);
        Assert.Equal("Ada", player.PlayerName);
        Assert.Equal(3, player.GeniusIndex);
        Assert.Equal(new[] {"history", "art", "sport"}, player.Categories);
        Assert.Equal(1, player.Level);
        Assert.Equal(3, player.Attacks.Length);
    }

    [Fact]
    public void BuyingAnItemTakesItsPriceAndWithoutEnoughGemsIsRefused()
    {
        SignUp();
        var gems = (int) (JSNumber) UserContext()["gems"];
        var cheap = _server.Data.Items["strengthHead-1"];
        var dear = _server.Data.Items["narcissismLegs-2"];
        Assert.True(cheap.Price <= gems && dear.Price > gems - cheap.Price);

        var bought = Call(cb => Controller.BuyItem(new JSString(cheap.Name), cb));
        Assert.Null(bought.Error);
        var reply = (JSObject) bought.Args[0];
        Assert.Equal(gems - cheap.Price, (int) (JSNumber) reply["gems"]);
        Assert.Contains(cheap.Name, ((JSArray) ((JSObject) reply["equipment"])["inventory"]).ToStringArray());

        var refused = Call(cb => Controller.BuyItem(new JSString(dear.Name), cb));
        Assert.Equal(1, refused.Error.Code);
        Assert.Equal(gems - cheap.Price, (int) (JSNumber) UserContext()["gems"]);
    }

    [Fact]
    public void TwoItemsBoughtInOneShopVisitBothReachTheGemLabelAndTheInventory()
    {
        // The shop scene's parts the purchase reaches: the inventory menu is opened after the scene's first frame.
        var runMain = false;
        Controller.OnRunMainEvent += () => runMain = true;
        SignUp();
        Game.Pump(() => runMain);
        File.WriteAllText(Path.Combine(Application.persistentDataPath, "items.json"), _server.Data.Read("items.json"));
        ItemsInfo.LoadData();
        Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "CharAssetBundles", "char3"));
        new GameObject("MusicManager").AddComponent<MusicManager>();
        new GameObject("LocalizationManager").AddComponent<Localization.LocalizationManager>();
        var controller = new GameObject("GameController");
        controller.AddComponent<GameController>().MyPlayerContext.ParseMyContext(UserContext());
        controller.SetActive(false); // Awake only: its Start would load the first scenes
        var shop = new GameObject("shop") {tag = "Shop Scene Controller"}.AddComponent<ShopSceneController>();
        typeof(ShopSceneController).GetField("gemsSpeed", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(shop, 1f);
        new GameObject("panel") {tag = "Confirm Button Back Panel"};
        var inventory = new GameObject("inventoryMenu") {tag = "Shop Inventory Controller"};
        inventory.SetActive(false);
        inventory.AddComponent<ShopInventoryController>();
        Player.Frame();
        inventory.SetActive(true);
        foreach (var n in new[] {1, 2})
        {
            Player.Frame();
            var box = inventory.GetComponentsInChildren<ShopInventoryBox>()[n - 1];
            box.BuyItem();
            box.ConfirmPurchase();
            Game.Pump(() => GameController.Instance.MyPlayerContext.Gems == 100 - 15 * n);
        }
        for (var i = 0; i < 120; i++) Player.Frame();
        Assert.Equal(new[] {"healthHead-1", "healthLeftHand-1"}, GameController.Instance.MyPlayerContext.Inventory.Where(i => i != "").ToArray());
        Assert.Equal("70", Array.Find(shop.gameObject.GetComponentsInChildren<UnityEngine.UI.Text>(), t => t.name == "gemsNumber").text);
    }

    [Fact]
    public void BuyingGemsCreditsThePackOfAPaidReceiptAndRefusesAnUnpaidOne()
    {
        new GameObject("GameController").AddComponent<GameController>();
        SignUp();
        PlayerPrefs.SetString("objectId", _server.Online.Single().P.ObjectId);
        var loggedIn = false;
        Controller.HandleIncomeEvents = false; // the Main Scene that runMain loads is not this job's
        GameController.Instance.LoginComponent.LogIn(result => loggedIn = true);
        Game.Pump(() => loggedIn);
        var purchaser = GameController.Instance.PurchaseComponent;
        purchaser.Initialize();
        var product = ((Dictionary<GemPack, string>) typeof(Purchaser).GetField("_productIDs", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))[GemPack.BagOfGems];
        PurchaseResult? bought = null;
        Func<int, string> receipt = state => JsonSerializer.Serialize(new
        {
            Store = "GooglePlay", TransactionID = "GPA.1",
            Payload = JsonSerializer.Serialize(new {productId = product, purchaseState = state})
        });

        UnityPurchasing.PaidReceipt = receipt(0);
        purchaser.BuyItem(GemPack.BagOfGems, result => bought = result);
        Game.Pump(() => bought != null);
        Assert.Equal(PurchaseResult.Success, bought);
        Assert.Equal(350, GameController.Instance.MyPlayerContext.Gems);

        bought = null;
        UnityPurchasing.PaidReceipt = receipt(1);
        purchaser.BuyItem(GemPack.BagOfGems, result => bought = result);
        Game.Pump(() => bought != null);
        Assert.Equal(PurchaseResult.Failed, bought);
        Assert.Equal(350, (int) (JSNumber) UserContext()["gems"]);
        PlayerPrefs.DeleteKey("objectId");
    }

    [Fact]
    public void AFightAgainstTheBotIsPlayedToItsEnd()
    {
        SignUp();
        int turn = -1, myHealth = -1, enemyHealth = -1, gems = 0;
        JSObject result = null;
        Action<JSArray, bool> context = (args, watching) => turn = (JSNumber) ((JSObject) args[0])["turn"];
        Action<JSArray> category = args =>
        {
            if ((int) (JSNumber) args[0] % 2 == turn)
                Controller.CategorySelect(new JSNumber(0), (JSNumber) args[1], null);
        };
        Action<JSArray> question = args =>
        {
            var type = (int) (JSNumber) ((JSObject) args[0])["type"];
            if (type == 2)
                Controller.AnswerSelect(new JSArray(new JSNumber(0), new JSNumber(0)), (JSNumber) args[1], null);
            else
                Controller.AnswerSelect(new JSNumber(type == 0 ? 0 : 1000), (JSNumber) args[1], null);
        };
        Action<JSArray> mine = args => myHealth = (JSNumber) args[0];
        Action<JSArray> enemy = args => enemyHealth = (JSNumber) args[0];
        Action<JSArray> reward = args => gems = (JSNumber) args[0];
        Action<JSArray> rematch = args => result = (JSObject) args[0];
        Controller.OnFightContextEvent += context;
        Controller.OnCategoryEvent += category;
        Controller.OnQuestionEvent += question;
        Controller.OnUpdatePlayerHealthEvent += mine;
        Controller.OnUpdateEnemyHealthEvent += enemy;
        Controller.OnGemsRewardEvent += reward;
        Controller.OnRematchSceneEvent += rematch;
        Assert.Null(Call(cb => Controller.StartOpponentSearching(cb)).Error);
        Game.Pump(() => result != null, 30);

        var won = (bool) (JSBool) result["playerIsWinner"];
        Assert.True(won ? myHealth >= enemyHealth : myHealth <= enemyHealth);
        Assert.Equal(won ? 10 : 0, (int) (JSNumber) result["playerCups"]);
        Assert.True(gems > 0);
        var statistics = (JSObject) UserContext()["statistics"];
        Assert.Equal(won ? 1 : 0, (int) (JSNumber) statistics["wins"]);
        Assert.Equal(won ? 0 : 1, (int) (JSNumber) statistics["losses"]);
    }
    [Fact]
    public void AStudyRoundSendsHealthBeforeItsFirstQuestionAndRefusesAnAnswerTheRoundRemoved()
    {
        SignUp();
        int health = -1, healthAtQuestion = -1;
        JSArray question = null, goesOn = null;
        Action<JSArray> mine = args => health = (JSNumber) args[0];
        Action<JSArray> asked = args => { question = question ?? args; healthAtQuestion = health; };
        Action<JSArray> continued = args => goesOn = args;
        Controller.OnUpdatePlayerHealthEvent += mine;
        Controller.OnQuestionEvent += asked;
        Controller.OnContinueFirstRoundEvent += continued;
        try
        {
            Assert.Null(Call(cb => Controller.StartVinciRound(new JSNumber(0), cb)).Error);
            Game.Pump(() => question != null, 10);
            Assert.Equal(100, healthAtQuestion);
            var shown = (JSObject) question[0];
            var id = (string) (JSString) shown["id"];
            var right = Array.Find(_server.Data.Questions["simple"], q => q.id == id).answers[0];
            var wrong = Array.FindIndex(((JSArray) shown["answers"]).ToStringArray(), a => a != right);
            Assert.Null(Call(cb => Controller.AnswerSelect(new JSNumber(wrong), (JSNumber) question[1], cb)).Error);
            Game.Pump(() => goesOn != null, 10);
            Assert.Equal(7, Call(cb => Controller.AnswerSelect(new JSNumber(wrong), (JSNumber) goesOn[1], cb)).Error.Code);
        }
        finally
        {
            Controller.OnUpdatePlayerHealthEvent -= mine;
            Controller.OnQuestionEvent -= asked;
            Controller.OnContinueFirstRoundEvent -= continued;
        }
    }
}
