/*
 * Checks the main menu after login. Most tests log in as a guest through LogIn, press menu buttons
 * with Do, and read panel state straight off MainMenuScript.Instance, AudioManager and the help
 * pager. Back presses go through Back, which runs one frame so each press has taken effect before
 * the next assert. Server state is reached through GameSparksServer, either by sending requests as
 * the logged-in player or by reading its file. Outside calls such as store links and analytics are
 * checked in the text of log.
 */
using System.IO;
using System.Linq;
using GameSparks;
using GameSparks.Api.Requests;
using GameSparks.Core;
using UnityEngine;
using Xunit;

public class MenuTests : World
{
    /// <summary>
    /// Read on each use, so after Restart it gives the new menu instance.
    /// </summary>
    MainMenuScript Menu { get { return MainMenuScript.Instance; } }

    /// <summary>Starts, logs in as a guest once the screen is up, and closes the first-start help.</summary>
    void LogIn()
    {
        StartGame();
        Engine.RunFor(3f);
        Do("click LoginManager.LoginAsGuest");
        // All three conditions must hold together, because the first-start help panel and its
        // questions appear after the name label.
        Assert.True(RunUntil(() => Screen().Contains("userNameLabel: Cameo") && Menu.helpPanel.activeSelf && QuestionsIn()));
        Do("click MainMenuScript.CloseHelp");
    }

    void Back()
    {
        Do("back");
        // One frame is run after each press, and the asserts that follow check the state after
        // that frame.
        Engine.Frame();
    }

    [Fact]
    public void TapToStartOpensTheHomeButtonsWithTwoPromoTilesAndTheBackgroundsCycle()
    {
        LogIn();
        Assert.True(Menu.tapToStartButton.activeSelf);
        Assert.False(Menu.homeButtons.activeSelf);
        Do("click MainMenuScript.TapToStart");
        Assert.False(Menu.tapToStartButton.activeSelf);
        Assert.True(Menu.homeButtons.activeSelf && Menu.sidePanelParent.activeSelf);

        int tile1 = System.Array.FindIndex(Menu.HomeAdsButton1, b => b.activeSelf);
        int tile2 = System.Array.FindIndex(Menu.HomeAdsButton2, b => b.activeSelf);
        // Exactly one tile is active in each of the two promo groups, and the two active tiles sit
        // at different indexes.
        Assert.Equal(1, Menu.HomeAdsButton1.Count(b => b.activeSelf));
        Assert.Equal(1, Menu.HomeAdsButton2.Count(b => b.activeSelf));
        Assert.NotEqual(tile1, tile2);

        // The two background images take turns: img2 shows "2", img1 "3", img2 "4", img1 "5", then
        // img2 wraps round to "1". The test allows 14 for each step.
        Assert.True(RunUntil(() => Menu.img2.sprite != null && Menu.img2.sprite.name == "2", 14f));
        Assert.True(RunUntil(() => Menu.img1.sprite != null && Menu.img1.sprite.name == "3", 14f));
        Assert.True(RunUntil(() => Menu.img2.sprite.name == "4", 14f));
        Assert.True(RunUntil(() => Menu.img1.sprite.name == "5", 14f));
        Assert.True(RunUntil(() => Menu.img2.sprite.name == "1", 14f));

        Do("click MainMenuScript.ToggleSidePanel");
        // The side panel toggle flips the animator's "Open" bool and switches currentMenu between
        // "SidePanel" and "Main".
        Assert.True(Menu.sidePanelAnimator.bools["Open"]);
        Assert.Equal("SidePanel", MainMenuScript.currentMenu);
        Do("click MainMenuScript.ToggleSidePanel");
        Assert.False(Menu.sidePanelAnimator.bools["Open"]);
        Assert.Equal("Main", MainMenuScript.currentMenu);
    }

    [Fact]
    public void SettingsAreKeptAcrossARestartAndAGuestCannotTurnNotificationsOn()
    {
        LogIn();
        Do("click MainMenuScript.ToggleSidePanel");
        Do("click MainMenuScript.OpenSettings");
        Assert.True(Menu.settingsPanel.activeSelf && Menu.musicOn.activeSelf && Menu.sfxOn.activeSelf);
        Assert.True(Menu.notificationsOff.activeSelf);
        Do("click MainMenuScript.ToggleNotifications");
        // A guest starts with notifications off, and toggling them must leave them off.
        Assert.True(Menu.notificationsOff.activeSelf && !Menu.notificationsOn.activeSelf);
        Do("click MainMenuScript.ToggleMusic");
        Do("click MainMenuScript.ToggleSFX");
        Assert.True(Menu.musicOff.activeSelf && Menu.sfxOff.activeSelf);

        Restart();
        Facebook.Unity.FB.Identity = Identity();
        Do("click LoginManager.LoginWithFacebook");
        Assert.True(RunUntil(() => Screen().Contains("userNameLabel: Ann Lee")));
        // Music and sound effects turned off by the guest stay off after Restart and a Facebook
        // login, while notifications show as on for Ann.
        Assert.False(AudioManager.Instance.music || AudioManager.Instance.sfx);
        Do("click MainMenuScript.OpenSettings");
        Assert.True(Menu.musicOff.activeSelf && Menu.sfxOff.activeSelf && Menu.notificationsOn.activeSelf);

        Do("click MainMenuScript.ToggleNotifications");
        Assert.True(Menu.notificationsOff.activeSelf);
        // Notifications are switched off first, then the test waits for a push id.
        Assert.True(RunUntil(() => LoginManager.Instance.pushId != null));
        string me = GS.GSPlatform.UserId;
        // The server's push id is replaced with an empty one, so only turning notifications back
        // on can put the id into the server file again.
        GameSparksServer.Handle(me, new PushRegistrationRequest().SetPushId(""));
        Do("click MainMenuScript.ToggleNotifications");
        Assert.True(Menu.notificationsOn.activeSelf);
        Assert.Contains("\"PushId\":\"" + LoginManager.Instance.pushId + "\"", File.ReadAllText(GameSparksServer.FilePath));
    }

    [Fact]
    public void HelpPagesStepTheDotsWithACooldownAndResetScrollsBackToTheFirst()
    {
        LogIn();
        Do("click MainMenuScript.ToggleSidePanel");
        Do("click MainMenuScript.ShowHelp");
        Assert.True(Menu.helpPanel.activeSelf && !Menu.homePanel.activeSelf && !Menu.sidePanelOpen);
        Assert.Equal("Help", MainMenuScript.currentMenu);

        var pages = ScreenshotScript_2.Instance;
        // Two Right clicks in a row. The blocker from the first is still up at the second, so only
        // one page turn happens and dot 1 becomes the bright one.
        Do("click ScreenshotScript_2.Right");
        Do("click ScreenshotScript_2.Right");
        Assert.True(pages.blocker.activeSelf);
        Assert.Equal(1f, pages.dots[1].color.a);
        Engine.RunFor(0.3f);
        Assert.False(pages.blocker.activeSelf);
        Do("click ScreenshotScript_2.Right");
        Engine.RunFor(0.3f);
        Do("click ScreenshotScript_2.Left");
        Engine.RunFor(0.3f);
        // From page 1: Right to page 2, Left back to 1, Right to 2 again. Only the 0.3 waits let
        // each step through, and the last step updates the dots at once.
        Do("click ScreenshotScript_2.Right");
        Assert.Equal(0.5f, pages.dots[1].color.a);
        Assert.Equal(1f, pages.dots[2].color.a);

        // The page is set directly, then Reset must bring it back to page 0 within 1, moving the
        // bright dot from 2 to 0.
        pages.scroll.CurrentPage = 2;
        Do("click ScreenshotScript_2.Reset");
        Engine.RunFor(1f);
        Assert.Equal(0, pages.scroll.CurrentPage);
        Assert.Equal(0.5f, pages.dots[2].color.a);
        Assert.Equal(1f, pages.dots[0].color.a);

        Back();
        Assert.False(Menu.helpPanel.activeSelf);
        Assert.True(Menu.homePanel.activeSelf);
    }

    [Fact]
    public void CreditsRollFromTheSidePanelAndStopWhenClosed()
    {
        LogIn();
        Do("click MainMenuScript.ToggleSidePanel");
        Do("click MainMenuScript.ShowCredits");
        Assert.True(Menu.creditsPanel.activeSelf && !Menu.homePanel.activeSelf && !Menu.sidePanelOpen);
        Engine.RunFor(2f);
        float climbed = Menu.creditsScript.transform.position.y;
        // After 2 the credits must have climbed above 0.5 and later come back below that height.
        Assert.True(climbed > 0.5f);
        Assert.True(RunUntil(() => Menu.creditsScript.transform.position.y < climbed));
        Do("click MainMenuScript.CloseCredits");
        Engine.Frame();
        Assert.False(Menu.creditsPanel.activeSelf);
        // Closing resets the credits to height 0 one frame later.
        Assert.Equal(0f, Menu.creditsScript.transform.position.y);
        Assert.True(Menu.homePanel.activeSelf);
        Assert.Equal("Main", MainMenuScript.currentMenu);
    }

    [Fact]
    public void MoreGamesOpensTheStoreLinks()
    {
        LogIn();
        Do("click MainMenuScript.ShowMoreGames");
        Assert.True(Menu.moreGamesPanel.activeSelf && !Menu.homePanel.activeSelf);
        foreach (var game in new[] { "Transmission", "TikiTaka", "JollyJumpers", "NoBeef", "Paratroopers", "LetsFish", "IguanaRush" })
            Do("click MainMenuScript.Download_" + game);
        string said = log.ToString();
        // Splitting on the shared store prefix gives one more piece than there are matches, so 8
        // pieces means seven store links were opened.
        Assert.Equal(7, said.Split("OpenURL: https://play.google.com/store/apps/details?id=com.").Length - 1);
        Assert.Contains("id=com.garvalix.iguanarush", said);

        Back();
        Assert.False(Menu.moreGamesPanel.activeSelf);
        Assert.True(Menu.homePanel.activeSelf);
    }

    [Fact]
    public void QuitDestroysTheGuestPartnerships()
    {
        LogIn();
        string me = GS.GSPlatform.UserId;
        // A guest partnership is created straight on the server and added to the guest list, so
        // Quit has one to remove from the server file.
        string id = GameSparksServer.Handle(me, new CreateChallengeRequest().SetChallengeShortCode("guestpartnership").SetAccessType("PUBLIC").SetMaxPlayers(2)).GetString("challengeInstanceId");
        ChallengeManager.instance.guest_Partnerships.Add(id);
        // Back on the home screen opens the quit panel.
        Back();
        Assert.True(Menu.quitPanel.activeSelf);
        Do("click MainMenuScript.Quit");
        Assert.True(Engine.QuitRequested);
        Assert.DoesNotContain(id, File.ReadAllText(GameSparksServer.FilePath));
    }

    [Fact]
    public void BackClosesOneLayerPerPressAndNothingDuringTheTutorial()
    {
        StartGame();
        Do("click LoginManager.LoginAsGuest");
        Assert.True(RunUntil(() => Menu.helpPanel.activeSelf && QuestionsIn()));
        // During the first-start help two back presses do nothing, until EnableHelpBackButton
        // allows one to close it.
        Back();
        Back();
        Assert.True(Menu.helpPanel.activeSelf);
        Do("click MainMenuScript.EnableHelpBackButton");
        Back();
        Assert.False(Menu.helpPanel.activeSelf);

        Do("click MainMenuScript.TapToStart");
        Do("click MainMenuScript.ToggleSidePanel");
        Do("click MainMenuScript.OpenSettings");
        Do("click MainMenuScript.ShowLoginRequiredPopup");
        // Each press closes only the top layer: the popup, then settings, then the reopened side
        // panel. Only with nothing open does Back show the quit panel, and a further Back hides it
        // again without quitting.
        Back();
        Assert.False(Menu.loginRequiredPopup.activeSelf);
        Assert.True(Menu.settingsPanel.activeSelf);
        Back();
        Assert.False(Menu.settingsPanel.activeSelf);
        Do("click MainMenuScript.ToggleSidePanel");
        Back();
        Assert.False(Menu.sidePanelOpen);
        Assert.False(Menu.quitPanel.activeSelf);
        Back();
        Assert.True(Menu.quitPanel.activeSelf);
        Back();
        Assert.False(Menu.quitPanel.activeSelf);
        Assert.False(Engine.QuitRequested);
    }

    [Fact]
    public void BackgroundScoreAndButtonSoundsFollowTheSettings()
    {
        LogIn();
        var audio = AudioManager.Instance;
        // The test waits up to 2 for both settings to be on before checking the score plays.
        Assert.True(RunUntil(() => audio.music && audio.sfx, 2f));
        Assert.True(audio.backgroundScore.isPlaying);
        Do("click MainMenuScript.ToggleMusic");
        Assert.False(audio.backgroundScore.isPlaying);
        Do("click MainMenuScript.ShowHomeScreen");
        // ShowHomeScreen must not restart the score while music is off.
        Assert.False(audio.backgroundScore.isPlaying);
        Do("click MainMenuScript.ToggleMusic");
        Assert.True(audio.backgroundScore.isPlaying);

        Do("click AudioManager.RandomGame");
        Assert.True(audio.random.isPlaying);
        Do("click MainMenuScript.ToggleSFX");
        Do("click AudioManager.FriendGame");
        Do("click AudioManager.Rematch");
        // With sound effects off, neither the friend nor the rematch sound may start.
        Assert.False(audio.friend.isPlaying || audio.rematch.isPlaying);
    }

    [Fact]
    public void AnalyticsEventsReachFlurry()
    {
        StartGame();
        // The launch event is logged at start; the later lines only need to be in the log by the
        // end.
        Assert.True(RunUntil(() => log.ToString().Contains("Flurry: Game Launch"), 5f));
        Do("click LoginManager.LoginAsGuest");
        Do("click MainMenuScript.ShowHelp");
        Do("click AnalyticsManager.Pship_GuestPlay");
        Do("click AnalyticsManager.Pvp_Rematch");
        string said = log.ToString();
        Assert.Contains("Flurry: session YOUR_FLURRY_ANDROID_API_KEY", said);
        Assert.Contains("Flurry: Login sub-category=Guest", said);
        Assert.Contains("Flurry: Help sub-category=Opened", said);
        Assert.Contains("Flurry: Partnership sub-category=Guest Play", said);
        Assert.Contains("Flurry: Head To Head sub-category=Rematch", said);
    }
}
