/*
 * The constructor starts a GameController, connects a loopback peer, creates the scene controller
 * under the tag it is looked up by, and sends a fight context for Ann and Bob. It then waits until
 * the context has been applied. Send writes fight events as packets with event id -1, and Player
 * builds a player literal with the given name and cups. Call skips the connection's opening
 * packets, and Field and Text read the scene's private fields. Each test sends question, answer or
 * rematch events and reads the texts, buttons and animators that change.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Fight events from a peer on the loopback reach FightComponent through ConnectionController, and
/// FightComponent hands them to the Fight scene's controller.
/// </summary>
[Collection("Game")]
public class FightSceneTests : IDisposable
{
    private readonly FightSceneController _scene;
    private readonly Stream _peer;

    /// <summary>The game, its Fight scene controller and the peer; the fight context comes first.</summary>
    public FightSceneTests()
    {
        new GameObject("MusicManager").AddComponent<MusicManager>();
        new GameObject("GameController").AddComponent<GameController>();
        _peer = Game.Connect();
        _scene = new GameObject("Fight Scene") {tag = "Fight Scene Controller"}.AddComponent<FightSceneController>();
        Send("fightContext:[{type:0,player:" + Player("Ann", 100) + ",enemy:" + Player("Bob", 100) + ",turn:0,numberRoundMaxSteps:1}]");
        Game.Pump(() => GameController.Instance.FightComponent.RightPlayer != null);
    }

    public void Dispose()
    {
        Game.Stop();
        _peer.Dispose();
    }

    private void Send(string events)
    {
        // Each '|'-separated part goes out as its own event packet with its own NUL.
        foreach (var e in events.Split('|'))
            _peer.Write(Encoding.UTF8.GetBytes("{event:[-1,'game']," + e + "}\0"));
    }

    private static string Player(string name, int cups)
    {
        // Only playerId:'N' and name:'N' contain 'N' in quotes, so both take the given name. Cups
        // differ per call, and maxHealth is 100.
        return ("{playerId:'N',name:'N',character:1,countryCode:'UA',cups:" + cups + ",categories:['history','art','sport']," +
                "levelInfo:{lvl:3,exp:0,maxExp:100},maxHealth:100,attacks:[30,20,10],sumSkills:[0,0,0,0,0,0,0,0]," +
                "exploredSkills:[0,0,0,0,0,0,0,0],equipment:{equipped:[],inventory:[]},statistics:{wins:0,losses:0," +
                "winStreak:0,currentStreak:0,strongCharacterHistogram:[],weakCharacterHistogram:[]," +
                "strongCategoryHistogram:[],weakCategoryHistogram:[]}}").Replace("'N'", "'" + name + "'");
    }

    /// <summary>The next call the game sent, after the handshake and the server-time call.</summary>
    private string Call()
    {
        var call = Game.Read(_peer);
        // The recursion skips as many handshake and server-time packets as come before the next
        // call.
        return call.Contains("getServerTime") || call.Contains("handshake") ? Call() : call;
    }

    private static T Field<T>(object owner, string name)
    {
        // Only non-public instance fields are searched.
        return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
    }

    private string Text(string name)
    {
        return Field<TextMeshProUGUI>(_scene, name).text;
    }

    [Fact]
    public void SimpleRoundShowsQuestionAnswersCorrectAnswerWinnerAndHealth()
    {
        // The 7 in the question is sent back in answerSelect; the deadline is 60 s ahead.
        Send("question:[{text:'Who?',id:'q1',type:0,category:0,answers:['Ada','Bo','Cy','Di']},7," + (TimeGetter.SystemTime + 60000) + ",0]");
        Game.Pump(() => Text("questionText") == "Who?");
        var answerB = Field<GameObject>(_scene, "answerB");
        Assert.Equal("Bo", answerB.GetComponentInChildren<TextMeshProUGUI>().text);
        Assert.True(answerB.GetComponent<Button>().interactable);

        _scene.SelectAnswer(1);
        Assert.EndsWith("answerSelect:[1,7]}", Call());
        // The buttons lock once an answer is sent.
        Assert.False(answerB.GetComponent<Button>().interactable);

        // The indexes pick the texts: 1 is Bo and 2 is Cy. markupWinner 0 names Ann, and
        // updateEnemyHealth 70 of maxHealth 100 shows as 70/100.
        Send("playerAnswer:[{answer:1},7]|enemyAnswer:[{answer:2},7]|correctAnswer:[{answer:1},7]|markupWinner:[0,7]|updateEnemyHealth:[70]");
        Game.Pump(() => Text("winnerText") != "");
        Assert.Equal("Bo", Text("playerAnswerText"));
        Assert.Equal("Cy", Text("enemyAnswerText"));
        Assert.Equal("Bo", Text("correctAnswerText"));
        Assert.Equal("Ann", Text("winnerText"));
        // The health text is waited for, not asserted, because it may update frames after the
        // winner text.
        Game.Pump(() => Field<Text>(Field<GameObject>(_scene, "rightProgressBar").GetComponent<PlayerProgress>(), "health").text == "70/100");
    }

    [Fact]
    public void BothMarksOnOneAnswerPushAtTheAccelerationTheSceneSets()
    {
        var animator = Field<GameObject>(_scene, "answerB").GetComponent<AnswerImageAnimator>();
        // The acceleration is set through reflection before the question arrives, so the push
        // starts from 0.5.
        typeof(AnswerImageAnimator).GetField("_halfSlidePushingAnimationAcceleration", BindingFlags.NonPublic | BindingFlags.Instance)
            .SetValue(animator, 0.5f);
        Send("question:[{text:'Who?',id:'q1',type:0,category:0,answers:['Ada','Bo','Cy','Di']},7," + (TimeGetter.SystemTime + 60000) + ",0]");
        Game.Pump(() => Text("questionText") == "Who?");
        // Both answers are on index 1, so both marks sit on answerB.
        Send("playerAnswer:[{answer:1},7]|enemyAnswer:[{answer:1},7]");
        Game.Pump(() => Text("enemyAnswerText") == "Bo");
        // Three hundred frames give the push animation time to run.
        for (var i = 0; i < 300; i++) UnityEngine.Player.Frame();
        // The next round's push starts from the same acceleration.
        Assert.Equal(0.5f, Field<float>(animator, "_halfSlidePushingAnimationAcceleration"));
    }

    [Fact]
    public void RematchSceneShowsScoreCupsAndTheRematchChoice()
    {
        // Ann's 95 cups against her 100 give -5, and Bob's 110 against his 100 give +10. Since
        // playerIsWinner is false, Bob is named the winner.
        Send("rematchScene:[{score:[3,1],playerIsWinner:false,capitulated:true,playerCups:95,enemyCups:110,playerStreak:0," +
             "enemyStreak:1,rematchStatus:0,timerEnd:" + (TimeGetter.SystemTime + 15000) + "}]");
        Game.Pump(() => Text("scoreText") == "3 : 1");
        Assert.Equal("Bob", Text("winnerText"));
        Assert.Equal("-5", Text("leftCupsText"));
        Assert.Equal("+10", Text("rightCupsText"));
        Assert.True(Field<Button>(_scene, "offerRematchButton").gameObject.activeSelf);
        // With rematchStatus 0, only the offer and back buttons show.
        Assert.False(Field<Button>(_scene, "acceptRematchButton").gameObject.activeSelf);
        Assert.True(Field<Button>(_scene, "backButton").gameObject.activeSelf);

        // Once the enemy offers a rematch, the accept button replaces the offer button.
        Send("offerRematch:[]");
        Game.Pump(() => Field<Button>(_scene, "acceptRematchButton").gameObject.activeSelf);
        Assert.False(Field<Button>(_scene, "offerRematchButton").gameObject.activeSelf);
    }
}
