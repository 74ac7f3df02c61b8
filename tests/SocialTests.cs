/*
 * Tests chat, player search, profiles, leaderboards and guest limits against the in-process
 * GameSparksServer. Other players are registered with World.Player, and Event posts log events for
 * them straight to the server, so stats exist before the game starts. LogInAsAnn then logs in with
 * a Facebook identity and waits for the PvP name label and for the search and leaderboard
 * singletons. Shows compares whole trimmed screen lines, so a label only matches exactly. Several
 * tests switch GS.Reachable off around a click or a frame and then expect the screen to settle all
 * the same.
 */
using System.Linq;
using GameSparks;
using GameSparks.Api.Requests;
using GameSparks.Core;
using UnityEngine;
using Xunit;

public class SocialTests : World
{
    /// <summary>
    /// Sends the request as the given player directly to the server, without going through the game
    /// client.
    /// </summary>
    static void Event(string player, LogEventRequest request)
    {
        GameSparksServer.Handle(player, request);
    }

    void LogInAsAnn()
    {
        Facebook.Unity.FB.Identity = Identity("Ann");
        StartGame();
        Engine.RunFor(4f);
        Do("click LoginManager.LoginWithFacebook");
        // All three must hold: the name label proves the login finished, and later steps call into
        // PlayerSearch and LeaderboardScript.
        Assert.True(RunUntil(() => Screen().Contains("nameText_pvp: Ann") && PlayerSearch.Instance != null && LeaderboardScript.Instance != null));
    }

    bool Shows(string line)
    {
        // Each line of the screen dump is trimmed and compared whole, so "text: hi" does not match
        // "text: hi there".
        return Screen().Split('\n').Any(l => l.Trim() == line);
    }

    [Fact]
    public void ChatFromAProfileSendsReceivesKeepsHistoryAndClears()
    {
        string bob = Player("Bob", "1002");
        LogInAsAnn();
        // The command passes the player's server id, Facebook id and display name.
        Do("click ProfileView.GetPlayerData " + bob + " 1002 Bob");
        Assert.True(RunUntil(() => ProfileView.Instance.view.activeSelf));
        Do("click ProfileView.Chat");
        Assert.True(ChatsManager.Instance.chatInterface.activeSelf);
        // Send is first clicked with no text; only "hello there" reaches the server, as
        // TakeMessages shows below.
        Do("click ChatScript.Send");
        Do("click ChatScript.EndEdit hello there");
        Do("click ChatScript.Send");
        var chat = Script<ChatScript>();
        // teamId stays "None" until the chat's team exists, and the reply below needs it.
        Assert.True(RunUntil(() => chat.teamId != "None", 10));
        Assert.Equal(new[] { "hello there" }, GameSparksServer.TakeMessages(bob).Select(m => m.GetString("message")));

        // The reply is sent as the other player into the same team.
        GameSparksServer.Handle(bob, new SendTeamChatMessageRequest().SetTeamId(chat.teamId).SetMessage("hi"));
        Assert.True(RunUntil(() => Shows("text: hi"), 10));
        // The message arrived while the chat was open, so the unread count stays at 0.
        Assert.Equal(0, ChatsManager.Instance.unreadMessages);
        Do("click ChatScript.CloseChat");
        Do("click ChatsManager.CloseChatInterface");
        Assert.False(ChatsManager.Instance.chatInterface.activeSelf);

        Restart();
        // After a relaunch, both messages and the partner's name show again, so the history
        // survives a restart.
        Assert.True(RunUntil(() => Shows("text: hello there") && Shows("text: hi") && Shows("nameText: Bob"), 20));
        Do("click ChatsManager.OpenChatInterface");
        Do("click ChatScript.OpenChat");
        Do("click ChatScript.ClearHistory");
        Engine.RunFor(1f);
        Assert.False(Shows("text: hello there"));

        Restart();
        // After ClearHistory and another relaunch, the partner's entry is still listed but neither
        // message is.
        Assert.True(RunUntil(() => Shows("nameText: Bob"), 20));
        Engine.RunFor(2f);
        Assert.False(Shows("text: hello there") || Shows("text: hi"));
    }

    [Fact]
    public void SearchListsTenPlayersThenTheNextAndOpensAProfile()
    {
        // Twelve players, Batter0 to Batter11, with Facebook ids "200" to "2011".
        for (int i = 0; i < 12; i++)
        {
            Player("Batter" + i, "20" + i);
        }
        LogInAsAnn();
        Do("click PlayerSearch.OpenSideSearchPanel");
        Do("click PlayerSearch.OnValueChanged bat");
        // A search for "bat" shows only the first 10 of the 12 matches.
        Assert.True(RunUntil(() => Engine.Behaviours().OfType<SearchEntry>().Count(e => e.gameObject.activeInHierarchy) == 10, 10));
        // An empty value leaves the 10 entries in place, still there after 2 seconds.
        Do("click PlayerSearch.OnValueChanged");
        Engine.RunFor(2f);
        Assert.Equal(10, Engine.Behaviours().OfType<SearchEntry>().Count(e => e.gameObject.activeInHierarchy));
        Do("click PlayerSearch.GetMorePlayers");
        // GetMorePlayers adds the remaining 2.
        Assert.True(RunUntil(() => Engine.Behaviours().OfType<SearchEntry>().Count(e => e.gameObject.activeInHierarchy) == 12, 10));

        // Index 11 is the twelfth entry, whose profile is Batter11.
        Do("click SearchEntry[11].ViewProfile");
        Assert.True(RunUntil(() => ProfileView.Instance.view.activeSelf, 10));
        Assert.True(Shows("userNameLabel: Batter11"));
        Assert.False(PlayerSearch.Instance.sideSearchOpen);
        // Opening a profile closes the side panel, and its entries are gone within 5 seconds.
        Assert.True(RunUntil(() => Script<SearchEntry>() == null, 5));

        Do("click PlayerSearch.OpenSideSearchPanel");
        Do("click PlayerSearch.OnValueChanged bat");
        Assert.True(RunUntil(() => Engine.Behaviours().OfType<SearchEntry>().Count(e => e.gameObject.activeInHierarchy) == 10, 10));
        Do("click PlayerSearch.OnEndEdit");
        Assert.False(PlayerSearch.Instance.sideSearchOpen);
    }

    [Fact]
    public void ProfileShowsStatsAndFavouredPartnerAndStartsGamesFromIt()
    {
        string bob = Player("Bob", "1002"), carl = Player("Carl", "1003");
        // One PvP win with 30 runs, 2 fours and 3 sixes; one partnership worth 70, of which 40 are
        // this player's; then marked unavailable.
        Event(bob, new LogEventRequest().SetEventKey("updateStats_pvp").SetEventAttribute("result", "wins").SetEventAttribute("runs", 30).SetEventAttribute("fours", 2).SetEventAttribute("sixes", 3));
        Event(bob, new LogEventRequest().SetEventKey("updateStats_Partnership").SetEventAttribute("partner", carl).SetEventAttribute("score_individual", 40).SetEventAttribute("score_partnership", 70).SetEventAttribute("not_out", 0));
        Event(bob, new LogEventRequest().SetEventKey("updateStatus").SetEventAttribute("available", 0));
        LogInAsAnn();

        Do("click UserManager.ViewProfile");
        Assert.True(RunUntil(() => ProfileView.Instance.view.activeSelf && Shows("userNameLabel: Ann")));
        // No chat button on one's own profile.
        Assert.False(ProfileView.Instance.chatButton.activeSelf);
        Do("click ProfileView.Close");

        Do("click ProfileView.GetPlayerData " + bob + " 1002 Bob");
        Assert.True(RunUntil(() => ProfileView.Instance.view.activeSelf && Shows("favouredPartnerName: Carl"), 10));
        // With one game of each kind, each average equals the single score: 30 runs give 30.00 and
        // 40 give 40.00.
        foreach (string line in new[] { "userNameLabel: Bob", "wins: 1", "runs_pvp: 30", "avg_pvp: 30.00", "sixes_pvp: 3", "high_score_partnership: 70", "avg_partnership: 40.00", "levelLabel: Level 1" })
        {
            Assert.True(Shows(line), line);
        }
        Assert.True(ProfileView.Instance.chatButton.activeSelf);
        Do("click ProfileView.PartnershipDataToggle false");
        Assert.False(ProfileView.Instance.partnershipData.activeSelf);

        Do("click ProfileView.ViewPartnerProfile");
        // The partner posted no partnership as himself, so his favoured partner shows NA.
        Assert.True(RunUntil(() => Shows("userNameLabel: Carl") && Shows("favouredPartnerName: NA"), 10));
        Do("click ProfileView.GetPlayerData " + bob + " 1002 Bob");
        Assert.True(RunUntil(() => Shows("userNameLabel: Bob") && !ProfileView.Instance.preloader.activeSelf, 10));
        Do("click ProfileView.GetPlayerData " + bob + " 1002 Bob");
        // The server is cut off for a single frame while the profile request is in flight.
        GS.Reachable = false;
        Engine.Frame();
        GS.Reachable = true;
        // After that, the view must still settle: the preloader hides and the partner shows NA.
        Assert.True(RunUntil(() => Shows("favouredPartnerName: NA") && !ProfileView.Instance.preloader.activeSelf, 10));
        // Pvp is clicked while the server is unreachable, yet the match with that player still
        // starts and the profile closes.
        GS.Reachable = false;
        Do("click ProfileView.Pvp");
        GS.Reachable = true;
        Assert.True(RunUntil(() => Shows("nameOpponent: Bob"), 10));
        Assert.False(ProfileView.Instance.view.activeSelf);
    }

    [Fact]
    public void PartnershipFromAProfileStartsAGameWithThatPlayer()
    {
        string bob = Player("Bob", "1002");
        LogInAsAnn();
        Do("click ProfileView.GetPlayerData " + bob + " 1002 Bob");
        Assert.True(RunUntil(() => ProfileView.Instance.view.activeSelf));
        Do("click ProfileView.Partnership");
        Assert.False(ProfileView.Instance.view.activeSelf);
        // Partnership closes the profile at once and leads to a game screen naming the chosen
        // player.
        Assert.True(RunUntil(() => Shows("player2Name: Bob") && Shows("messageTimer: 1"), 10));
    }

    [Fact]
    public void LeaderboardsShowFourBoardsPageOnAndOpenRowProfiles()
    {
        string bob = Player("Bob", "1002"), carl = Player("Carl", "1003");
        for (int i = 0; i < 16; i++)
        {
            // Sixteen runners with 100 down to 85 runs, and sixteen partnership scores from 50
            // down to 35 for the same pair.
            Event(Player("Runner" + i, "30" + i), new LogEventRequest().SetEventKey("addRuns").SetEventAttribute("runs", 100 - i));
            Event(carl, new LogEventRequest().SetEventKey("postPartnershipScore").SetEventAttribute("ID", "p" + i).SetEventAttribute("partner", bob).SetEventAttribute("score", 50 - i));
        }
        // 5 runs put this player 17th on the runs board, and the partnership worth 90 goes to the
        // top of its board.
        Event(bob, new LogEventRequest().SetEventKey("addRuns").SetEventAttribute("runs", 5));
        Event(bob, new LogEventRequest().SetEventKey("addWin").SetEventAttribute("count", 2));
        Event(carl, new LogEventRequest().SetEventKey("addPerfectOver").SetEventAttribute("count", 1));
        Event(bob, new LogEventRequest().SetEventKey("postPartnershipScore").SetEventAttribute("ID", "c1").SetEventAttribute("partner", carl).SetEventAttribute("score", 90));
        LogInAsAnn();

        // The first open happens while the server is unreachable; the menu still reaches
        // Leaderboard.
        GS.Reachable = false;
        Do("click LeaderboardScript.GetLeaderBoardData");
        GS.Reachable = true;
        Assert.True(RunUntil(() => MainMenuScript.currentMenu == "Leaderboard", 10));
        Do("click LeaderboardScript.CloseLeaderboard");
        Do("click LeaderboardScript.GetLeaderBoardData");
        var board = LeaderboardScript.Instance;
        Assert.True(RunUntil(() => MainMenuScript.currentMenu == "Leaderboard", 10));
        Assert.True(board.leaderboadPanel.activeSelf);
        // The runs and partnership boards hold 17 rows each, but only 16 load at first; the wins
        // and perfect-over boards hold 1 row each.
        Assert.Equal(new[] { 16, 1, 1, 16 }, new[] { board.runsCount, board.winCount, board.perfectCount, board.partnershipCount });
        // The top partnership row shows 90 with both names, and the top runs row shows 100.
        Assert.True(Shows("countLabel: 90") && Shows("userNameLabel1: Bob") && Shows("userNameLabel2: Carl") && Shows("countLabel: 100"));

        Do("click LeaderboardScript.RunsBoardScroll 0,0.5");
        // Scrolling the runs board to 0 loads the last row, so the player with 5 runs shows at
        // position 17.
        Do("click LeaderboardScript.RunsBoardScroll 0,0");
        Assert.True(RunUntil(() => board.runsCount == 17, 10));
        Assert.True(Shows("positionLabel: 17"));
        Do("click LeaderboardScript.PartnershipBoardScroll 0,0.0001");
        Assert.True(RunUntil(() => board.partnershipCount == 17, 10));
        Do("click LeaderboardScript.GetLeaderBoardData");
        // Opening the boards again drops back to the first 16 rows of each.
        Assert.True(RunUntil(() => board.runsCount == 16 && board.partnershipCount == 16, 10));

        Do("click LeaderboardScript.PvpDataToggle false");
        Do("click LeaderboardScript.WinsDataToggle false");
        Assert.False(board.pvpData.activeSelf || board.winsData.activeSelf);
        // Hiding the wins data shows its button bar.
        Assert.True(board.winsButtonImageBar.activeSelf);

        // ViewProfile2 opens the second name of a partnership row, here Carl.
        Do("click PartnershipBoardEntry.ViewProfile2");
        Assert.True(RunUntil(() => ProfileView.Instance.view.activeSelf && Shows("userNameLabel: Carl"), 10));
        Do("click ProfileView.Close");
        Do("click LeaderboardScript.CloseLeaderboard");
        Assert.False(board.leaderboadPanel.activeSelf);
        // Closing the leaderboard also resets the loaded row count to 0.
        Assert.Equal(0, board.runsCount);
    }

    [Fact]
    public void GuestGetsALoginPromptForChatAndSearchAndSeesOwnLocalProfileAndBoards()
    {
        StartGame();
        Do("click LoginManager.LoginAsGuest");
        // A guest gets the name Cameo.
        Assert.True(RunUntil(() => Screen().Contains("userNameLabel: Cameo")));
        Do("click ChatsManager.OpenChatInterface");
        // For a guest, chat opens the login prompt instead of the chat interface, and search keeps
        // its panel closed.
        Assert.True(MainMenuScript.Instance.loginRequiredPopup.activeSelf);
        Assert.False(ChatsManager.Instance.chatInterface.activeSelf);
        Do("click PlayerSearch.OpenSideSearchPanel");
        Assert.False(PlayerSearch.Instance.sideSearchOpen);

        Do("click UserManager.ViewProfile");
        Assert.True(ProfileView.Instance.guestView.activeSelf);
        // The guest profile is read locally: the user's own name and 0 wins.
        Assert.True(Shows("guest_name: " + UserManager.instance.userName) && Shows("guest_wins: 0"));
        Do("click ProfileView.CloseGuestProfile");

        Do("click LeaderboardScript.GetLeaderBoardData");
        Assert.True(LeaderboardScript.Instance.guestMessage.activeSelf);
        // The guest message shows at once, clears within 10 seconds, and the leaderboard menu
        // stays current.
        Assert.True(RunUntil(() => !LeaderboardScript.Instance.guestMessage.activeSelf, 10));
        Assert.Equal("Leaderboard", MainMenuScript.currentMenu);
    }
}
