using System;
using System.Reflection;
using System.Threading.Tasks;
using GameSparks;
using GameSparks.Api.Requests;
using GameSparks.Core;
using UnityEngine;
using Xunit;

public class PvpTests : World
{
    const string Ann = "{\"id\":\"1001\",\"name\":\"Ann Lee\",\"email\":\"ann@example.com\",\"permissions\":[\"public_profile\",\"email\",\"user_friends\"]}";

    /// <summary>Another player, registered through the server; with an fbId also connected to Facebook.</summary>
    static string Player(string name, string fbId = null)
    {
        string id = GameSparksServer.Handle(null, new RegistrationRequest().SetUserName(name).SetPassword("password").SetDisplayName(name)).GetString("userId");
        if (fbId != null) GameSparksServer.Handle(id, new FacebookConnectRequest().SetAccessToken("fb:" + fbId + ":" + name + ":" + name + "@example.com"));
        return id;
    }

    static GSData As(string player, GameSparks.Api.GSRequest request) { return GameSparksServer.Handle(player, request); }

    void LogIn(bool facebook)
    {
        Facebook.Unity.FB.Identity = facebook ? Ann : "";
        StartGame();
        Do(facebook ? "click LoginManager.LoginWithFacebook" : "click LoginManager.LoginAsGuest");
        Assert.True(RunUntil(() => Screen().Contains(facebook ? "nameText_pvp: Ann Lee" : "nameText_pvp: Cameo")));
    }

    /// <summary>Taps the right option (quickly: a six) whenever a question is open; false when none is.</summary>
    bool AnswerRight()
    {
        var q = QuestionManager.Instance;
        var type = typeof(QuestionManager);
        if (!(bool)type.GetField("canTap", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(q) || Time.time - (float)type.GetField("startTime", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(q) > 1) return false;
        Do("click QuestionManager.SelectAnswer " + ((int)type.GetField("correctAnswer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(q) + 1));
        return true;
    }

    [Fact]
    public void NoOpponentGivesABotMatchPlayedToItsResult()
    {
        LogIn(false);
        Do("click MainMenuScript.ShowGameTypeSelectScreen 0");
        Assert.True(RunUntil(() => BotPvp.Instance.view.activeSelf, 30));
        Assert.True(RunUntil(() => { AnswerRight(); return PvPManager.Instance.resultText2.text != ""; }, 200));
        System.IO.File.WriteAllText("/tmp/pvplog", log.ToString() + Screen());
        Assert.Contains("42/0", Screen());
        Do("click BotPvp.GoToMainMenu");
        Engine.RunFor(1);
        Assert.False(BotPvp.Instance.view.activeSelf);
        Assert.True(MainMenuScript.Instance.homePanel.activeSelf);
    }
}
