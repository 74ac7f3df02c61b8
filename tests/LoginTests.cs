/*
 * Drives the login flow end to end. Each test starts the game with StartGame, or with
 * Scenes.Load(0) after setting up the engine. It acts through Do commands such as clicks, then
 * waits with RunUntil for text on Screen() or for a log line. Facebook logins use FB.Identity,
 * which tests set to the text of Identity(), sometimes edited, before the click. Server state is
 * read or rewritten through the JSON file at GameSparksServer.FilePath, and GS.Reachable switches
 * the connection off and on between steps.
 */
using System;
using System.IO;
using System.Text.Json.Nodes;
using Facebook.Unity;
using GameSparks;
using GameSparks.Api.Requests;
using GameSparks.Core;
using Host;
using UnityEngine;
using Xunit;

public class LoginTests : World
{
    static JsonNode ServerPlayer(string id)
    {
        // The file is parsed again on every call, so the result reflects server writes made since
        // the last read; players are keyed by id under "Players".
        return JsonNode.Parse(File.ReadAllText(GameSparksServer.FilePath))["Players"][id];
    }

    void LoginAsAnn()
    {
        // The identity must be in place before the click; the login then has a limit of 10 for the
        // name label to show.
        FB.Identity = Identity();
        Do("click LoginManager.LoginWithFacebook");
        Assert.True(RunUntil(() => Screen().Contains("userNameLabel: Ann Lee"), 10));
    }

    [Fact]
    public void GuestLogsInAndIsKnownAgainOnTheNextStart()
    {
        StartGame();
        Do("click LoginManager.LoginAsGuest");
        Assert.True(RunUntil(() => Screen().Contains("userNameLabel: Cameo")));
        // The first guest name is kept so the name after Restart can be compared with it: the
        // second guest login must give a different name that still contains "Cameo".
        string first = UserManager.instance.userName;

        Restart();
        Do("click LoginManager.LoginAsGuest");
        Assert.True(RunUntil(() => Screen().Contains("userNameLabel: Cameo") && UserManager.instance.userName != first));
        Assert.Contains("Cameo", UserManager.instance.userName);
    }

    [Fact]
    public void LoadingOffersARetryWithoutConnectionThenLoadsTheMainScene()
    {
        // The connection is cut before the first scene loads, and scene changes go through
        // Scenes.Load, so the test drives loading from scene 0 itself instead of calling
        // StartGame.
        GS.Reachable = false;
        Engine.LevelLoader = Scenes.Load;
        Scenes.Load(0);
        Assert.True(RunUntil(() => Screen().Contains("noConnectionPopup (shown)"), 15));
        // No LoginManager while the popup shows means the main scene has not loaded.
        Assert.Null(Script<LoginManager>());

        GS.Reachable = true;
        Do("click ComsManager.TryReloading");
        // Checked right after the click with no frame run, so the popup must close within the
        // click itself.
        Assert.DoesNotContain("noConnectionPopup", Screen());
        Assert.True(RunUntil(() => Script<LoginManager>() != null, 15));
    }

    [Fact]
    public void MaintenanceShowsTheCountdownAlsoOnTheNextStart()
    {
        StartGame();
        Do("click LoginManager.LoginAsGuest");
        Assert.True(RunUntil(() => Screen().Contains("userNameLabel: Cameo"), 10));
        GameSparksServer.StartMaintenance();
        // The countdown text has to start with "14:" once maintenance begins.
        Assert.True(RunUntil(() => Screen().Contains("timeLeft: 14:"), 15));
        Assert.Null(Script<LoginManager>());

        Do("quit");
        // Quitting, resetting the engine and loading scene 0 again is a cold start. The countdown
        // must come back, and after 5 more the login screen must still not appear.
        Engine.Reset();
        Scenes.Load(0);
        Assert.True(RunUntil(() => Screen().Contains("timeLeft: 14:"), 10));
        Engine.RunFor(5);
        Assert.Null(Script<LoginManager>());
    }

    [Fact]
    public void StartUpStartsTheOutsideServices()
    {
        StartGame();
        Assert.True(RunUntil(() => log.ToString().Contains("FB.Init completed"), 10));
        foreach (string line in new[] { "One Signal initialized", "OneAudience: init" })
        {
            // These lines are checked without waiting, so they must already be logged by the time
            // FB.Init has completed.
            Assert.Contains(line, log.ToString());
        }
        Assert.Contains("loginPanel (shown)", Screen());
    }

    [Fact]
    public void FacebookLoginAsksForAllPermissionsAndLogsInByItselfNextTime()
    {
        StartGame();
        // Dropping "user_friends" from the granted permissions must stop the login at the
        // permission popup, with no name label shown.
        FB.Identity = Identity().Replace(",\"user_friends\"", "");
        Do("click LoginManager.LoginWithFacebook");
        Assert.True(RunUntil(() => Screen().Contains("permissionRequiredPopup (shown)"), 10));
        Assert.DoesNotContain("userNameLabel", Screen());

        LoginAsAnn();
        Assert.Equal("1001", UserManager.instance.facebookId);
        // An email and password login with Ann's email must find no user, so the Facebook login
        // does not set up such an account.
        Assert.Null(GameSparksServer.Handle(null, new AuthenticationRequest().SetUserName("ann@example.com").SetPassword("password")).GetString("userId"));
        Restart();
        // No click after Restart: the Facebook login must happen on its own.
        Assert.True(RunUntil(() => Screen().Contains("userNameLabel: Ann Lee"), 10));
        Assert.DoesNotContain("loginPanel", Screen());
    }

    [Fact]
    public void FacebookLoginWithoutAnEmailLogsIn()
    {
        StartGame();
        FB.Identity = Identity().Replace("\"email\":\"ann@example.com\",", "");
        Do("click LoginManager.LoginWithFacebook");
        Assert.True(RunUntil(() => Screen().Contains("userNameLabel: Ann Lee"), 10));
    }

    [Fact]
    public void LogoutShowsTheLoginPanelAndTheNextStartStaysLoggedOut()
    {
        StartGame();
        LoginAsAnn();
        Do("click LoginManager.Logout");
        Assert.Contains("loginPanel (shown)", Screen());
        Assert.DoesNotContain("homePanel", Screen());
        // After logout the Facebook id becomes "X", and the 8 run after Restart gives any
        // automatic login time to show; none may.
        Assert.Equal("X", UserManager.instance.facebookId);

        Restart();
        Engine.RunFor(8);
        Assert.Contains("loginPanel (shown)", Screen());
        Assert.DoesNotContain("userNameLabel", Screen());
    }

    [Fact]
    public void LostConnectionLogsInAgainWhenTheServerIsBack()
    {
        StartGame();
        LoginAsAnn();
        Restart();
        // Reachability is cut right after Restart, so the automatic login fails and the
        // no-internet popup shows.
        GS.Reachable = false;
        Assert.True(RunUntil(() => Screen().Contains("noInternetPopup (shown)"), 10));
        Assert.DoesNotContain("userNameLabel", Screen());

        GS.Reachable = true;
        // Once the server is back, the login has to finish without any click; CheckToReconnect
        // then only has to close the popup.
        Assert.True(RunUntil(() => Screen().Contains("userNameLabel: Ann Lee"), 10));
        Do("click LoginManager.CheckToReconnect");
        Assert.DoesNotContain("noInternetPopup", Screen());
    }

    [Fact]
    public void LobbyStatsComeFromTheServerAndUpdateYourDataRefreshesThem()
    {
        StartGame();
        LoginAsAnn();
        Assert.Contains("winsText: 0", Screen());
        string ann = UserManager.instance.userId;
        GameSparksServer.Handle(ann, new LogEventRequest().SetEventKey("updateStats_pvp").SetEventAttribute("result", "wins").SetEventAttribute("runs", 30));
        Engine.RunFor(2);
        // A stats update sent straight to the server is not shown yet after 2, so the lobby does
        // not pick it up alone.
        Assert.Contains("winsText: 0", Screen());

        string bob = Player("Bob");
        // Bob's partnership event naming Ann as partner triggers the refresh, and the refreshed
        // lobby shows both that win and the 30 runs from the earlier event.
        GameSparksServer.Handle(bob, new LogEventRequest().SetEventKey("updateStats_Partnership").SetEventAttribute("partner", ann).SetEventAttribute("score_individual", 12));
        Assert.True(RunUntil(() => Screen().Contains("winsText: 1"), 5));
        Assert.Contains("runsPvpText: 30", Screen());
    }

    [Fact]
    public void AcceptingAnInviteFromAPlayerGoneOfflineMakesThePlayerAvailableAgain()
    {
        StartGame();
        LoginAsAnn();
        string ann = UserManager.instance.userId;
        Assert.Equal(1, (long)ServerPlayer(ann)["Available"]);
        string bob = Player("Bob");
        // An hour ahead of now, in Unix milliseconds.
        long later = DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeMilliseconds();
        GameSparksServer.Handle(bob, new LogEventRequest().SetEventKey("sendPvpRequest").SetEventAttribute("ID", ann).SetEventAttribute("RequestTime", later));
        Assert.True(RunUntil(() => Screen().Contains("is challenging you"), 5));

        JsonNode state = JsonNode.Parse(File.ReadAllText(GameSparksServer.FilePath));
        // Bob's "Seen" is set to 0 by rewriting the server file between requests, which makes Bob
        // look offline.
        state["Players"][bob]["Seen"] = 0;
        File.WriteAllText(GameSparksServer.FilePath, state.ToJsonString());
        Do("click ChallengeManager.AcceptChallenge");
        // Accepting makes Ann unavailable at once; she has to become available again within 3, and
        // the server must agree.
        Assert.False(UserManager.instance.available);
        Assert.True(RunUntil(() => UserManager.instance.available, 3));
        Assert.Equal(1, (long)ServerPlayer(ann)["Available"]);
        Assert.DoesNotContain("friendBusyPanel", Screen());
    }

    [Fact]
    public void PushIdIsKeptAndRegisteredWithTheServer()
    {
        StartGame();
        // The push id is stored in PlayerPrefs before any login, then must reach Ann's server
        // record after login and be reloaded into LoginManager after Restart.
        Assert.True(RunUntil(() => PlayerPrefs.HasKey("PushId"), 10));
        string pushId = PlayerPrefs.GetString("PushId");
        LoginAsAnn();
        Assert.Equal(pushId, (string)ServerPlayer(UserManager.instance.userId)["PushId"]);

        Restart();
        Engine.RunFor(5);
        Assert.Equal(pushId, Script<LoginManager>().pushId);
    }
}
