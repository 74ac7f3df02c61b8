/*
 * Exercises player progress through the simulated game world: experience and level-ups, the daily
 * multiplier, the rate-us prompt, ads, the store and disconnect handling. Most tests sign Ann in
 * through Facebook, act with clicks from Do, wait with RunUntil and assert on Screen text. The
 * helpers read and rewrite the server's JSON file at GameSparksServer.FilePath directly, so a test
 * can check what the server kept. SetStored is meant to run while the game is closed, so the next
 * launch reads the edited values.
 */
using System;
using System.IO;
using System.Text.Json.Nodes;
using GameSparks;
using GameSparks.Api.Requests;
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;

public class ProgressTests : World
{
    /// <summary>
    /// Waits for Ann's name, a stored LastDisconnect and loaded questions, so the server record
    /// exists before a test reads or edits it.
    /// </summary>
    void LogInAsAnn()
    {
        Facebook.Unity.FB.Identity = Identity();
        StartGame();
        Do("click LoginManager.LoginWithFacebook");
        Assert.True(RunUntil(() => Screen().Contains("nameText_pvp: Ann Lee") && Stored("LastDisconnect") > 0 && QuestionsIn()));
    }

    /// <summary>A restart whose sign-in comes back by itself, as on a phone.</summary>
    void RestartSignedIn(Action whileClosed = null)
    {
        Restart(whileClosed);
        // Waits only for the name to reappear, not for questions, so callers add their own waits
        // for anything else that loads on launch.
        Assert.True(RunUntil(() => Screen().Contains("nameText_pvp: Ann Lee")));
    }

    /// <summary>
    /// Scans the Players object for the record whose FbId is "1001" and returns null when there is
    /// none. Each call reads the file again, so it always sees the latest server write.
    /// </summary>
    JsonNode Ann_()
    {
        foreach (var p in JsonNode.Parse(File.ReadAllText(GameSparksServer.FilePath))["Players"].AsObject())
            if (p.Value["FbId"]?.ToString() == "1001") return p.Value;
        return null;
    }

    long Stored(string field)
    {
        // Gives 0 while the file or Ann's record is missing, so RunUntil can poll it before the
        // first save. Numbers are read as double and cast, which drops any fraction.
        return File.Exists(GameSparksServer.FilePath) && Ann_() != null ? (long)Ann_()[field].GetValue<double>() : 0;
    }

    /// <summary>What the server keeps of Ann's last check-in, set as the test needs it.</summary>
    void SetStored(long multiplier, double daysAgo)
    {
        JsonNode state = JsonNode.Parse(File.ReadAllText(GameSparksServer.FilePath));
        foreach (var p in state["Players"].AsObject())
            if (p.Value["FbId"]?.ToString() == "1001")
            {
                p.Value["Multiplier"] = multiplier;
                // LastDisconnect is in milliseconds, so daysAgo 1 subtracts 86,400,000 and the
                // last check-in looks a day older. Multiplier is kept at ten times the shown
                // factor: 15 shows as 1.5X.
                p.Value["LastDisconnect"] = p.Value["LastDisconnect"].GetValue<double>() - daysAgo * 86400000;
            }
        File.WriteAllText(GameSparksServer.FilePath, state.ToJsonString());
    }

    [Fact]
    public void ExpFillsToALevelUpWithItsBailsAndTheServerKeepsTheLevel()
    {
        LogInAsAnn();
        // The level-up shows LEVEL 2 with a next requirement of 600, and the server is expected to
        // end with Level 2 and Exp 50.
        Do("click UserManager.SetExpImage 250 true 1");
        Assert.True(RunUntil(() => Screen().Contains("levelUpText: LEVEL 2") && Screen().Contains("pvpReqExpText: / 600"), 10));
        Assert.Contains("You've been awarded 2 bails", Screen());
        Assert.Contains("bailsText: 2", Screen());
        Assert.Contains("userLevelLabel: Level 2", Screen());
        Assert.True(UserManager.instance.levelUpBlocker.activeSelf);
        // The server save happens after the popup, so the stored values are polled for up to 5
        // seconds.
        Assert.True(RunUntil(() => Stored("Level") == 2 && Stored("Exp") == 50, 5));

        RestartSignedIn();
        Assert.True(RunUntil(() => Screen().Contains("userLevelLabel: Level 2"), 10));
        Assert.Contains("bailsText: 2", Screen());
    }

    [Fact]
    public void ThreeGamesADayOrComingBackNextDayRaiseTheMultiplierUpToThreeTimes()
    {
        LogInAsAnn();
        Assert.Equal(1f, UserManager.instance.GetMultiplier());
        // Three sessions in one day raise the multiplier from 1X to 1.5X, kept as 15.
        for (int i = 0; i < 3; i++) Do("click UserManager.NewSessionPlayed");
        Assert.Contains("SINCE YOU SEEM TO BE ENJOYING YOURSELF", Screen());
        Assert.Contains("checkInMultiplier: 1.5X", Screen());
        Assert.True(RunUntil(() => Stored("Multiplier") == 15, 5));
        Do("click MainMenuScript.CloseHelp");
        Do("back");
        Engine.Frame();
        Assert.False(UserManager.instance.checkInPopup.activeSelf);

        // Worked case: stored 15 and checked in a day earlier gives 2X on the next launch, kept as
        // 20. The next step starts from 30 and shows 3X, the top value.
        RestartSignedIn(() => SetStored(15, 1));
        Assert.True(RunUntil(() => Screen().Contains("checkInMultiplier: 2X"), 10));
        Assert.Contains("GOOD TO HAVE YOU BACK", Screen());
        Assert.True(RunUntil(() => Stored("Multiplier") == 20, 5));

        RestartSignedIn(() => SetStored(30, 1));
        Assert.True(RunUntil(() => Screen().Contains("checkInMultiplier: 3X"), 10));
        Assert.Equal(3f, UserManager.instance.GetMultiplier());
    }

    [Fact]
    public void RateUsAsksAfterTheThirdAndSeventhGameUntilRatedForFiftyBails()
    {
        LogInAsAnn();
        // Over 11 games the popup must show only after games 3 and 7. It is put off at 3 and rated
        // at 7, so games 8 to 11 check that it does not come back after rating.
        for (int game = 1; game <= 11; game++)
        {
            Do("click UserManager.NewSessionPlayed");
            Do("click PvPManager.GoToMainMenu");
            Assert.Equal(game == 3 || game == 7, UserManager.instance.rateUsPopup.activeSelf);
            if (game == 3) Do("click UserManager.NotNow_Rate");
            if (game == 7) Do("click UserManager.Rate");
            if (game == 3 || game == 7) Do("click RateUsScript.Deactivate");
            Engine.Frame();
        }
        // Rating opens the store page and grants 50 bails.
        Assert.Contains("OpenURL: https://play.google.com/store/apps/details?id=com.telvetor.crickettrivia", log.ToString());
        Assert.Contains("bailsText: 50", Screen());
    }

    [Fact]
    public void RewardedVideoGivesTwentyBailsAndACountdownThatSurvivesARestart()
    {
        LogInAsAnn();
        Do("click AdControllerScript.ShowRewardedAd");
        Assert.True(RunUntil(() => Screen().Contains("bailsText: 20"), 5));
        Assert.Contains("timerText1: 15:0", Screen());
        Assert.Contains("PvPFreeText: 15:0", Screen());

        // Moves the ad time back 880 seconds. With a 15:00 (900 s) countdown this leaves about 20
        // s after the restart, so the timer reads 0: and then turns FREE within the 20-second
        // wait.
        PlayerPrefsX.SetDouble("AdTime", PlayerPrefsX.GetDouble("AdTime") - 880);
        RestartSignedIn();
        Assert.Contains("timerText3: 0:", Screen());
        Assert.True(AdControllerScript.Instance.videoAdBlocker2.activeSelf);
        Assert.True(RunUntil(() => Screen().Contains("PartFreeText: FREE"), 20));
        Assert.DoesNotContain("timerText", Screen());

        try
        {
            // Advertisement.Ready is static, and the finally block sets it back so later tests
            // still get ads.
            Advertisement.Ready = false;
            Do("click AdControllerScript.ShowRewardedAd");
            Assert.True(AdControllerScript.Instance.failedToLoadAd.activeSelf);
            Do("back");
            Engine.Frame();
            Assert.False(AdControllerScript.Instance.failedToLoadAd.activeSelf);
            // A failed ad load grants nothing, so the bails stay at 20.
            Assert.Contains("bailsText: 20", Screen());
        }
        finally
        {
            Advertisement.Ready = true;
        }
    }

    [Fact]
    public void InterstitialShowsUnlessTheShowAdsFlagIsOff()
    {
        LogInAsAnn();
        Do("click AdControllerScript.ShowAd");
        Engine.Frame();
        Assert.Contains("AdMob: interstitial", log.ToString());

        PlayerPrefs.SetInt("ShowAds", 0);
        RestartSignedIn();
        // Records the log length so that only lines logged after the restart are searched for
        // AdMob.
        int before = log.ToString().Length;
        Do("click AdControllerScript.ShowAd");
        Engine.RunFor(1);
        Assert.DoesNotContain("AdMob", log.ToString().Substring(before));
    }

    [Fact]
    public void StoreShowsBailsToAFacebookPlayerOnlyAndTheBackKeyClosesItsPopups()
    {
        StartGame();
        Do("click LoginManager.LoginAsGuest");
        Assert.True(RunUntil(() => Screen().Contains("userNameLabel: Cameo")));
        // A guest sees no bails holder or count. The bails show only after the Facebook login
        // below.
        Assert.False(IAPManager.Instance.bailsHolder.activeInHierarchy);
        Assert.DoesNotContain("bailsText", Screen());
        Do("click LoginManager.Logout");

        Facebook.Unity.FB.Identity = Identity();
        Do("click LoginManager.LoginWithFacebook");
        Assert.True(RunUntil(() => Screen().Contains("bailsText: 0")));
        Assert.True(RunUntil(QuestionsIn));
        Do("click MainMenuScript.ToggleSidePanel");
        Do("click MainMenuScript.OpenStore");
        Assert.True(MainMenuScript.Instance.storePanel.activeSelf);
        Do("back");
        Engine.Frame();
        Assert.False(MainMenuScript.Instance.storePanel.activeSelf);
    }

    [Fact]
    public void AFriendWhoNeverStartsTimesOutAndOnlyAPauseNotForAnAdIsADisconnect()
    {
        string bob = Player("Bob Roy", "1002");
        LogInAsAnn();
        // Drains Bob's queued messages so they do not interfere with the steps that follow.
        GameSparksServer.TakeMessages(bob);
        Do("click ProfileView.GetPlayerData " + bob + " 1002 Bob");
        Do("click ProfileView.Pvp");
        Assert.True(RunUntil(() => ChallengeManager.instance.waitForPvP, 5));
        // Bob answers with a request but never starts the match, so the client should give up with
        // the timeout message.
        GameSparksServer.Handle(bob, new LogEventRequest().SetEventKey("sendPvpRequest").SetEventAttribute("ID", UserManager.instance.userId).SetEventAttribute("RequestTime", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()));
        Assert.True(RunUntil(() => Screen().Contains("Your friend could not start the match"), 10));
        Assert.True(MainMenuScript.Instance.pvpGamesPanel.activeSelf);

        // Showing an ad before the pause makes the first pause count as an ad pause, so no
        // disconnect panel appears even with GS unreachable. The second pause has no ad and shows
        // the panel.
        Do("click AdControllerScript.ShowAd");
        Do("pause");
        GameSparks.Core.GS.Reachable = false;
        Do("resume");
        Assert.False(IdleHandler.Instance.disconnectedPanel.activeSelf);
        Do("pause");
        Do("resume");
        Assert.True(IdleHandler.Instance.disconnectedPanel.activeSelf);

        Do("click LoginManager.LoginWithFacebook");
        // Logging in again from the disconnect panel is expected to bring back a ComsManager.
        Assert.True(RunUntil(() => Script<ComsManager>() != null, 5));
    }
}
