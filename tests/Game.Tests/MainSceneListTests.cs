using System;
using System.Collections.Generic;
using JSTP.Rs;
using JSTP.Types;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class MainSceneListTests : IDisposable
{
    public void Dispose() => Game.Stop();

    [Fact]
    public void FriendsListDrawsOneCellPerFriendAndReusesThem()
    {
        new GameObject("GameController").AddComponent<GameController>();
        var scroll = new GameObject("friendsScroll").AddComponent<SmoothScroll>();
        var cell = new GameObject("socialCellItemPrefab");
        cell.AddComponent<RectTransform>().sizeDelta = new Vector2(600, 100);
        cell.AddComponent<UnityEngine.UI.Button>();
        cell.AddComponent<SocialListItem>();
        var friends = new FriendsScrollController(scroll, cell, null);
        friends.UpdateList(PlayerForTop.ParseMany((JSArray)JSRS.Parse("[" +
            "{position:1,playerId:'p1',name:'Ann',character:2,countryCode:'UA',cups:40,levelInfo:{lvl:5}}," +
            "{position:2,playerId:'p2',name:'Bob',character:3,countryCode:'PL',cups:30,levelInfo:{lvl:4}}," +
            "{position:3,playerId:'p3',name:'Cid',character:4,countryCode:'DE',cups:20,levelInfo:{lvl:3}}]")));
        var content = scroll.Content;
        Assert.Equal(3, content.childCount);
        var second = content.GetChild(1);
        Assert.Equal("Bob", second.GetComponent<SocialListItem>().CharName.text);
        Assert.Equal(-104, ((RectTransform)second).anchoredPosition.y);
        Assert.Equal(312, content.sizeDelta.y);

        friends.UpdateList(PlayerForTop.ParseMany((JSArray)JSRS.Parse("[" +
            "{position:1,playerId:'p4',name:'Dan',character:2,countryCode:'UA',cups:50,levelInfo:{lvl:6}}]")));
        Assert.Equal("Dan", content.GetChild(0).GetComponent<SocialListItem>().CharName.text);
        Assert.Equal(104, content.sizeDelta.y);
    }

    /// <summary>From now on the server refuses the first call of that method (as on a failure of its own) and answers the
    /// others: how many came.</summary>
    private static Func<int> RefuseFirst(Play play, string method)
    {
        var handlers = Play.Field<Dictionary<string, Func<GameServer.Session, JSArray, JSArray>>>(play.Server, "_handlers");
        var calls = 0;
        lock (play.Server.Gate)
        {
            var answer = handlers[method];
            handlers[method] = (session, args) => ++calls == 1 ? throw new GameServer.Refusal(500, "failed") : answer(session, args);
        }
        return () => calls;
    }

    [Fact]
    public void EachCupsListFillsAndKeepsPollingAfterARefusedRequest()
    {
        var ada = Play.Player("Ada");
        var cid = Play.Player("Cid");
        ada.Requests.Add(cid.Id);
        using var play = Play.Main(ada, cid);
        // With a friend request waiting, the window opens on the subscribers.
        var calls = RefuseFirst(play, "getSubscribers");
        Play.Find<InputHandler>().ShowCups();
        Play.Until(() => Play.Find<CupsLogicHandler>() != null);
        var cups = Play.Find<CupsLogicHandler>();
        var spinner = Play.Field<GameObject>(cups, "_loadingIndicator");
        Play.Until(() => calls() == 1 && !spinner.activeSelf);

        var input = Play.Find<CupsInputHandler>();
        foreach (var (method, press, scroll) in new (string, Action, string)[] {
            ("getFriendsTop", input.FriendsButton, "_friendsScroll"),
            ("getGlobalTop", input.TopButton, "_worldTopScroll"),
            ("getCountryTop", input.CountryButton, "_countryTopScroll")})
        {
            calls = RefuseFirst(play, method);
            press();
            Play.Until(() => calls() > 1 && Play.Field<SmoothScroll>(cups, scroll).Content.childCount > 0 && !spinner.activeSelf);
            // A refused poll: the poll asks again.
            calls = RefuseFirst(play, method);
            Play.Until(() => calls() > 1);
        }
    }
}
