using System;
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
}
