using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using JSTP.Rs;
using JSTP.Types;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class MainSceneListTests : IDisposable
{
    /// <summary>
    /// Each test stops the game, so connections and state do not leak into the next test.
    /// </summary>
    public void Dispose() => Game.Stop();

    /// <summary>The friends list on its scroll, with cells of 600 by 100.</summary>
    private static FriendsScrollController Friends(out SmoothScroll scroll)
    {
        scroll = new GameObject("friendsScroll").AddComponent<SmoothScroll>();
        var cell = new GameObject("socialCellItemPrefab");
        cell.AddComponent<RectTransform>().sizeDelta = new Vector2(600, 100);
        cell.AddComponent<UnityEngine.UI.Button>();
        cell.AddComponent<SocialListItem>();
        // Cells are 600 by 100, which the positions checked below rely on.
        return new FriendsScrollController(scroll, cell, null);
    }

    [Fact]
    public void FriendsListDrawsOneCellPerFriendAndReusesThem()
    {
        new GameObject("GameController").AddComponent<GameController>();
        var friends = Friends(out var scroll);
        // Ann is a Facebook friend whose photo has loaded.
        var photos = (Dictionary<string, Sprite>)typeof(SocialsLowLevel.Facebook).GetField("FriendsPhotos", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        photos["fb1"] = Resources.Load<Sprite>("annPhoto");
        friends.UpdateList(PlayerForTop.ParseMany((JSArray)JSRS.Parse("[" +
            "{position:1,playerId:'p1',name:'Ann',character:2,countryCode:'UA',cups:40,levelInfo:{lvl:5},fbInfo:{id:'fb1',name:'Ann'},friendStatus:4}," +
            "{position:2,playerId:'p2',name:'Bob',character:3,countryCode:'PL',cups:30,levelInfo:{lvl:4}}," +
            "{position:3,playerId:'p3',name:'Cid',character:4,countryCode:'DE',cups:20,levelInfo:{lvl:3}}]")));
        var content = scroll.Content;
        Assert.Equal(3, content.childCount);
        var second = content.GetChild(1);
        Assert.Equal("Bob", second.GetComponent<SocialListItem>().CharName.text);
        // Each row takes 104 units (a 100-unit cell plus 4), so the second cell sits at -104.
        Assert.Equal(-104, ((RectTransform)second).anchoredPosition.y);
        // Three rows at 104 units each give 312.
        Assert.Equal(312, content.sizeDelta.y);

        var photo = Play.Field<UnityEngine.UI.Image>(content.GetChild(0).GetComponent<SocialListItem>(), "_photo");
        Assert.Equal(photos["fb1"], photo.sprite);
        // The photo table is static, so the entry is removed to keep it out of later lists and
        // tests.
        photos.Remove("fb1");

        // Dan is a Facebook friend whose photo has not loaded: Ann's cell shows him without her photo.
        friends.UpdateList(PlayerForTop.ParseMany((JSArray)JSRS.Parse("[" +
            "{position:1,playerId:'p4',name:'Dan',character:2,countryCode:'UA',cups:50,levelInfo:{lvl:6},fbInfo:{id:'fb4',name:'Dan'},friendStatus:4}]")));
        Assert.Equal("Dan", content.GetChild(0).GetComponent<SocialListItem>().CharName.text);
        // A reused cell whose new player has no loaded photo must fall back to the default avatar.
        Assert.Equal(Play.Field<Sprite>(content.GetChild(0).GetComponent<SocialListItem>(), "_defaultAvatarSprite"), photo.sprite);
        // A single row gives 104.
        Assert.Equal(104, content.sizeDelta.y);
    }

    [Fact]
    public void AChallengeAnsweredAfterTheListMovedLeavesTheCellToItsNewPlayer()
    {
        // Type 4 allows a fight even with no games left, so energy does not block the challenge.
        new GameObject("GameController").AddComponent<GameController>().EnergyComponent.ParseEnergyInfo(
            (JSObject)JSRS.Parse("{type:4,gamesRemaining:0,maxGames:0,fillOneTime:0,timerEnd:0}"));
        var localization = new GameObject("LocalizationManager").AddComponent<Localization.LocalizationManager>();
        var loaded = false;
        localization.TextLoaded += () => loaded = true;
        localization.SetLanguage(Localization.Language.English);
        // The button texts are compared after localization has loaded, so the wait comes first.
        Play.Until(() => loaded);
        var friends = Friends(out var scroll);
        Func<string, string, PlayerForTop[]> list = (a, b) => PlayerForTop.ParseMany((JSArray)JSRS.Parse("[" +
            "{position:1,playerId:'" + a + "',name:'" + a + "',character:2,countryCode:'UA',cups:40,levelInfo:{lvl:5},available:2}," +
            "{position:2,playerId:'" + b + "',name:'" + b + "',character:3,countryCode:'PL',cups:30,levelInfo:{lvl:4},available:2}]"));
        using var peer = Game.Connect();
        var before = list("Ann", "Bob");
        friends.UpdateList(before);
        var row = scroll.Content.GetChild(0).GetComponent<SocialListItem>();
        var button = Play.Field<GameObject>(row, "_secondButton");
        var fightNow = button.GetComponentInChildren<TMPro.TextMeshProUGUI>().text;
        button.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        string call;
        // Reads the client's traffic until the challenge for Ann appears.
        while (!(call = Game.Read(peer)).Contains("challengePlayer:['Ann']"))
        {
        }

        // The poll's next list puts Bob first before the challenge is answered.
        friends.UpdateList(list("Bob", "Ann"));
        // The answer carries the call number taken from "call:[n", so the client matches it to the
        // challenge.
        peer.Write(Encoding.UTF8.GetBytes("{callback:[" + Regex.Match(call, @"call:\[(\d+)").Groups[1].Value + "],ok:[]}\0"));
        // The answer marks Ann's original entry, not whoever now fills her old row.
        Game.Pump(() => before[0].Availability == TopPlayerAvailability.AlreadyInvited);
        Assert.Equal("Bob", row.CharName.text);
        // Bob's row must keep its fight-now text, because the late answer belonged to Ann.
        Assert.Equal(fightNow, button.GetComponentInChildren<TMPro.TextMeshProUGUI>().text);
    }

    /// <summary>From now on the server refuses the first call of that method (as on a failure of its own) and answers the
    /// others: how many came.</summary>
    private static Func<int> RefuseFirst(Play play, string method)
    {
        var handlers = Play.Field<Dictionary<string, Func<GameServer.Session, JSArray, JSArray>>>(play.Server, "_handlers");
        var calls = 0;
        // Swapping under the server's Gate keeps the change from racing a request already being
        // handled.
        lock (play.Server.Gate)
        {
            var answer = handlers[method];
            // Only the first call is refused. Later calls go to the saved handler.
            handlers[method] = (session, args) => ++calls == 1 ? throw new GameServer.Refusal(500, "failed") : answer(session, args);
        }
        return () => calls;
    }

    [Fact]
    public void EachCupsListFillsAndKeepsPollingAfterARefusedRequest()
    {
        var ada = Play.Player("Ada");
        var cid = Play.Player("Cid");
        // A waiting friend request makes the cups window open on subscribers.
        ada.Requests.Add(cid.Id);
        using var play = Play.Main(ada, cid);
        // With a friend request waiting, the window opens on the subscribers.
        var calls = RefuseFirst(play, "getSubscribers");
        Play.Find<InputHandler>().ShowCups();
        Play.Until(() => Play.Find<CupsLogicHandler>() != null);
        var cups = Play.Find<CupsLogicHandler>();
        var spinner = Play.Field<GameObject>(cups, "_loadingIndicator");
        // After a refused first load the spinner must still go away.
        Play.Until(() => calls() == 1 && !spinner.activeSelf);

        var input = Play.Find<CupsInputHandler>();
        foreach (var (method, press, scroll) in new (string, Action, string)[] {
            ("getFriendsTop", input.FriendsButton, "_friendsScroll"),
            ("getGlobalTop", input.TopButton, "_worldTopScroll"),
            ("getCountryTop", input.CountryButton, "_countryTopScroll")})
        {
            calls = RefuseFirst(play, method);
            press();
            // More than one call means the list was asked for again after the refusal, and the
            // rows show it filled.
            Play.Until(() => calls() > 1 && Play.Field<SmoothScroll>(cups, scroll).Content.childCount > 0 && !spinner.activeSelf);
            // A refused poll: the poll asks again.
            calls = RefuseFirst(play, method);
            Play.Until(() => calls() > 1);
        }
    }
}
