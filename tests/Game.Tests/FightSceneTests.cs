using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Fight events from a peer on the loopback reach FightComponent through ConnectionController, and
/// FightComponent hands them to the Fight scene's controller.
/// </summary>
[Collection("ConnectionController")]
public class FightSceneTests : IClassFixture<FightSceneTests.Fight>
{
    /// <summary>
    /// The game, its Fight scene controller and the peer; the fight context comes first. Afterwards
    /// the game stops: it no longer listens to the shared ConnectionController nor runs in frames.
    /// </summary>
    public class Fight : IDisposable
    {
        public readonly FightSceneController Scene;
        public readonly Stream Peer;

        public Fight()
        {
            if (MusicManager.Instance == null)
                new GameObject("MusicManager").AddComponent<MusicManager>();
            if (GameController.Instance == null)
                new GameObject("GameController").AddComponent<GameController>();
            var peer = new TcpListener(IPAddress.Loopback, 0);
            peer.Start();
            Environment.SetEnvironmentVariable("GAME_SERVER", "127.0.0.1:" + ((IPEndPoint)peer.LocalEndpoint).Port);
            ConnectionController.Instance.Init(new[] {"unused.example"}, 1);
            ConnectionController.Instance.Connect(() => { }, error => { });
            Peer = peer.AcceptTcpClient().GetStream();
            peer.Stop();
            Scene = new GameObject("Fight Scene") {tag = "Fight Scene Controller"}.AddComponent<FightSceneController>();
            Send("fightContext:[{type:0,player:" + Player("Ann", 100) + ",enemy:" + Player("Bob", 100) + ",turn:0,numberRoundMaxSteps:1}]");
            Pump(() => GameController.Instance.FightComponent.RightPlayer != null);
        }

        public void Send(string events)
        {
            foreach (var e in events.Split('|'))
                Peer.Write(Encoding.UTF8.GetBytes("{event:[-1,'game']," + e + "}\0"));
        }

        public void Dispose()
        {
            foreach (var field in typeof(ConnectionController).GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
                if (typeof(Delegate).IsAssignableFrom(field.FieldType))
                    field.SetValue(ConnectionController.Instance, null);
            foreach (var game in new[] {Scene.gameObject, GameController.Instance.gameObject, MusicManager.Instance.gameObject})
            {
                game.SetActive(false);
                UnityEngine.Object.Destroy(game);
            }
            Peer.Dispose();
        }
    }

    private readonly Fight _fight;

    public FightSceneTests(Fight fight)
    {
        _fight = fight;
    }

    private static string Player(string name, int cups)
    {
        return ("{playerId:'N',name:'N',character:1,countryCode:'UA',cups:" + cups + ",categories:['history','art','sport']," +
                "levelInfo:{lvl:3,exp:0,maxExp:100},maxHealth:100,attacks:[30,20,10],sumSkills:[0,0,0,0,0,0,0,0]," +
                "exploredSkills:[0,0,0,0,0,0,0,0],equipment:{equipped:[],inventory:[]},statistics:{wins:0,losses:0," +
                "winStreak:0,currentStreak:0,strongCharacterHistogram:[],weakCharacterHistogram:[]," +
                "strongCategoryHistogram:[],weakCategoryHistogram:[]}}").Replace("'N'", "'" + name + "'");
    }

    /// <summary>The next call the game sent, after the handshake and the server-time call.</summary>
    private string Call()
    {
        var bytes = new MemoryStream();
        int b;
        while ((b = _fight.Peer.ReadByte()) > 0) bytes.WriteByte((byte)b);
        var call = Encoding.UTF8.GetString(bytes.ToArray());
        return call.Contains("getServerTime") || call.Contains("handshake") ? Call() : call;
    }

    private static void Pump(Func<bool> done)
    {
        for (var i = 0; i < 500 && !done(); i++)
        {
            ConnectionController.Instance.DispatchPending();
            Thread.Sleep(10);
        }
        Assert.True(done());
    }

    private static T Field<T>(object owner, string name)
    {
        return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
    }

    private string Text(string name)
    {
        return Field<TextMeshProUGUI>(_fight.Scene, name).text;
    }

    [Fact]
    public void SimpleRoundShowsQuestionAnswersCorrectAnswerWinnerAndHealth()
    {
        var scene = _fight.Scene;
        _fight.Send("question:[{text:'Who?',id:'q1',type:0,category:0,answers:['Ada','Bo','Cy','Di']},7," + (TimeGetter.SystemTime + 60000) + ",0]");
        Pump(() => Text("questionText") == "Who?");
        var answerB = Field<GameObject>(scene, "answerB");
        Assert.Equal("Bo", answerB.GetComponentInChildren<TextMeshProUGUI>().text);
        Assert.True(answerB.GetComponent<Button>().interactable);

        scene.SelectAnswer(1);
        Assert.EndsWith("answerSelect:[1,7]}", Call());
        Assert.False(answerB.GetComponent<Button>().interactable);

        _fight.Send("playerAnswer:[{answer:1},7]|enemyAnswer:[{answer:2},7]|correctAnswer:[{answer:1},7]|markupWinner:[0,7]|updateEnemyHealth:[70]");
        Pump(() => Text("winnerText") != "");
        Assert.Equal("Bo", Text("playerAnswerText"));
        Assert.Equal("Cy", Text("enemyAnswerText"));
        Assert.Equal("Bo", Text("correctAnswerText"));
        Assert.Equal("Ann", Text("winnerText"));
        Pump(() => Field<Text>(Field<GameObject>(scene, "rightProgressBar").GetComponent<PlayerProgress>(), "health").text == "70/100");
    }

    [Fact]
    public void RematchSceneShowsScoreCupsAndTheRematchChoice()
    {
        var scene = _fight.Scene;
        _fight.Send("rematchScene:[{score:[3,1],playerIsWinner:false,capitulated:true,playerCups:95,enemyCups:110,playerStreak:0," +
             "enemyStreak:1,rematchStatus:0,timerEnd:" + (TimeGetter.SystemTime + 15000) + "}]");
        Pump(() => Text("scoreText") == "3 : 1");
        Assert.Equal("Bob", Text("winnerText"));
        Assert.Equal("-5", Text("leftCupsText"));
        Assert.Equal("+10", Text("rightCupsText"));
        Assert.True(Field<Button>(scene, "offerRematchButton").gameObject.activeSelf);
        Assert.False(Field<Button>(scene, "acceptRematchButton").gameObject.activeSelf);
        Assert.True(Field<Button>(scene, "backButton").gameObject.activeSelf);

        _fight.Send("offerRematch:[]");
        Pump(() => Field<Button>(scene, "acceptRematchButton").gameObject.activeSelf);
        Assert.False(Field<Button>(scene, "offerRematchButton").gameObject.activeSelf);
    }
}
