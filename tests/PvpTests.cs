/*
 * Plays PvP flows against a bot and against other players registered on GameSparksServer, whose
 * side is scripted by sending requests as them through As. The client is driven by clicks.
 * AnswerRight reads QuestionManager's private fields through reflection to tap the correct option
 * quickly. PeerPlays, BobStarts, Offline and Played stand in for the opponent's moves. Assertions
 * check screen text and also the server's challenge, leaderboard, profile and message data.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using GameSparks;
using GameSparks.Api.Requests;
using GameSparks.Core;
using UnityEngine;
using Xunit;

public class PvpTests : World
{
    /// <summary>
    /// Sends a request as the named player and returns the response data. A null player is used for
    /// registration.
    /// </summary>
    static GSData As(string player, GameSparks.Api.GSRequest request) { return GameSparksServer.Handle(player, request); }

    void LogIn(bool facebook)
    {
        // An empty identity makes the Facebook login unavailable, so the guest path is used.
        Facebook.Unity.FB.Identity = facebook ? Identity() : "";
        StartGame();
        Engine.RunFor(4f);
        Do(facebook ? "click LoginManager.LoginWithFacebook" : "click LoginManager.LoginAsGuest");
        Assert.True(RunUntil(() => Screen().Contains(facebook ? "nameText_pvp: Ann Lee" : "nameText_pvp: Cameo") && QuestionsIn()));
    }

    /// <summary>Taps the right option (quickly: a six) whenever a question is open; false when none is.</summary>
    bool AnswerRight()
    {
        var q = QuestionManager.Instance;
        var type = typeof(QuestionManager);
        // Answers only while the question is tappable and no more than 2 seconds after it opened.
        // Later calls return false, so a question is never answered slowly.
        if (!(bool)type.GetField("canTap", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(q) || Time.time - (float)type.GetField("startTime", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(q) > 2) return false;
        // correctAnswer is zero-based and SelectAnswer takes a one-based option, hence the +1.
        Do("click QuestionManager.SelectAnswer " + ((int)type.GetField("correctAnswer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(q) + 1));
        return true;
    }

    [Fact]
    public void NoOpponentGivesABotMatchPlayedToItsResult()
    {
        LogIn(false);
        Do("click MainMenuScript.ShowGameTypeSelectScreen 0");
        Assert.True(RunUntil(() => BotPvp.Instance.view.activeSelf, 30));
        // Answering every question quickly is expected to give 42 against the bot's 0.
        Assert.True(RunUntil(() => { AnswerRight(); return PvPManager.Instance.resultText2.text != ""; }, 200));
        Assert.Contains("42/0", Screen());
        // Worked total: score 42 plus bonus 100, at multiplier 1.0, gives 142.
        Assert.True(RunUntil(() => Letters() == "SCORE42BONUS100MULTIPLIER1.0TOTAL142YOU WIN", 10), Letters());
        Do("back");
        Engine.RunFor(1);
        Assert.False(BotPvp.Instance.view.activeSelf);
        Assert.True(MainMenuScript.Instance.pvpGamesPanel.activeSelf);
    }

    /// <summary>The other side of a live over: sends ball k once this client has played k-1 (k as challenger), scoring one a ball.</summary>
    bool PeerPlays(string peer, string me, string challenge, bool peerChallenges)
    {
        var data = As(peer, new GetChallengeRequest().SetChallengeInstanceId(challenge)).GetGSData("challenge").GetGSData("scriptData");
        // Ball counts are kept per player under the player id plus "BallCount". A missing count
        // reads as 0.
        long mine = data.GetLong(me + "BallCount") ?? 0, theirs = data.GetLong(peer + "BallCount") ?? 0;
        // As challenger the peer plays ball k only once this client has played k. Otherwise it
        // plays once this client has played k-1. It stops after six balls.
        if (theirs < 6 && mine >= theirs + (peerChallenges ? 1 : 0))
        {
            // runs carries the peer's running total, so after six balls it is 6, which matches the
            // scoreOpponent 6/0 check.
            As(peer, new LogChallengeEventRequest().SetChallengeInstanceId(challenge).SetEventKey("takeTurn_pvp").SetEventAttribute("runs", theirs + 1)
                .SetEventAttribute("answer", "1").SetEventAttribute("ballCount", theirs + 1).SetEventAttribute("opponent", me).SetEventAttribute("four", 0).SetEventAttribute("six", 0));
        }
        // Returns whether the client shows a result, so RunUntil stops once the match is over.
        return PvPManager.Instance.resultText2.text != "";
    }

    /// <summary>Bob and this client search at once (or Bob joins this client's search) and are paired into a live match; returns its challenge id.</summary>
    string StartLive(string bob, out bool bobCreates, bool choose = true)
    {
        string me = UserManager.instance.userId;
        // Bob's FindMatch blocks until it is paired or times out, so it runs on a task while the
        // client starts its own search.
        var search = Task.Run(() => As(bob, new FindMatchRequest().SetMatchShortCode("pvpmatch").SetMatchGroup("Active").SetSkill(0).SetMaxResponseTimeInSeconds(6)));
        // Pass choose false when the client is already searching, for example after
        // AnotherOpponent.
        if (choose)
        {
            Do("click MainMenuScript.ShowGameTypeSelectScreen 0");
            Do("click MainMenuScript.ToggleOpponentType 0");
            Do("click ChallengeManager.StartGame");
        }
        Assert.True(search.Wait(TimeSpan.FromSeconds(30)));
        Assert.Equal(me, search.Result.GetGSDataList("opponents")[0].GetString("id"));
        // Ordinal id order decides the creator here. When this client's id sorts first, Bob
        // creates the challenge and the client waits to join it.
        bobCreates = me.CompareTo(bob) < 0;
        if (bobCreates) BobStarts(bob, me);
        // challengeId holds "x" until a real challenge id arrives.
        Assert.True(RunUntil(() => PvPManager.Instance.view.activeSelf && PvPManager.Instance.challengeId != "x", 30));
        Assert.Contains("nameOpponent: Bob Roy", Screen());
        return PvPManager.Instance.challengeId;
    }

    static void BobStarts(string bob, string me)
    {
        // Creates a public two-player challenge that starts on its own when full and ends within
        // an hour. pvpInit then names this client as Player2 with 20 questions.
        string id = As(bob, new CreateChallengeRequest().SetChallengeShortCode("pvp").SetMaxPlayers(2).SetAccessType("PUBLIC").SetAutoStartJoinedChallengeOnMaxPlayers(true).SetEndTime(DateTime.Now.AddHours(1))).GetString("challengeInstanceId");
        As(bob, new LogEventRequest().SetEventKey("pvpInit").SetEventAttribute("ChallengeID", id).SetEventAttribute("Player2", me).SetEventAttribute("MaxQuestionCount", 20));
    }

    [Fact]
    public void RandomMatchPairsTwoWaitingPlayersAndPlaysALiveOverToAWinThenProfileRematchAnotherOpponentAndChat()
    {
        string bob = Player("Bob Roy", "1002");
        LogIn(true);
        string me = UserManager.instance.userId;
        bool bobCreates;
        string first = StartLive(bob, out bobCreates);

        // Alternates quick answers with Bob's turns until the result shows.
        Assert.True(RunUntil(() => { AnswerRight(); return PeerPlays(bob, me, first, bobCreates); }, 300));
        Assert.Equal("YOU WIN!", PvPManager.Instance.resultText2.text);
        Assert.True(RunUntil(() => Screen().Contains("scoreOpponent: 6/0"), 10));
        Engine.RunFor(5);
        Assert.Equal(5, IAPManager.Instance.GetBails());
        // The score text has the form runs/wickets, so the number before '/' is the runs.
        int runs = int.Parse(PvPManager.Instance.scoreSelf.text.Split('/')[0]);
        var board = As(bob, new LeaderboardDataRequest().SetLeaderboardShortCode("runsBoard").SetEntryCount(16).SetOffset(0)).GetGSDataList("data");
        Assert.Equal(me, board[0].GetString("userId"));
        Assert.Equal(runs, board[0].GetInt("runs"));
        var profile = As(bob, new LogEventRequest().SetEventKey("viewProfile").SetEventAttribute("Id", me)).GetGSData("scriptData").GetGSData("Data");
        Assert.Equal(1, profile.GetInt("wins"));
        Assert.Equal(runs, profile.GetInt("runs_pvp"));

        Do("click PvPManager.ViewProfile");
        Assert.True(RunUntil(() => Screen().Contains("userNameLabel: Bob Roy"), 10));
        As(bob, new LogEventRequest().SetEventKey("rematchRequest").SetEventAttribute("opponent", me));
        Assert.True(RunUntil(() => Screen().Contains("OPPONENT REQUESTED REMATCH"), 10));
        // Clears Bob's inbox so the checks below see only the messages the rematch sends.
        GameSparksServer.TakeMessages(bob);
        Do("click PvPManager.Rematch");
        // When Bob is the creator, the client's rematch only sends him a "rematch" message, and
        // Bob must then create the challenge.
        if (bobCreates)
        {
            Engine.RunFor(1);
            Assert.Contains(GameSparksServer.TakeMessages(bob), m => m.GetString("extCode") == "rematch");
            BobStarts(bob, me);
        }
        Assert.True(RunUntil(() => PvPManager.Instance.challengeId != first && PvPManager.Instance.view.activeSelf, 10));
        string second = PvPManager.Instance.challengeId;
        Do("click PvPManager.AnotherOpponent");
        // AnotherOpponent withdraws the rematch, tells Bob "norematch" and puts the client back in
        // the search.
        Assert.True(RunUntil(() => As(bob, new GetChallengeRequest().SetChallengeInstanceId(second)).GetGSData("challenge").GetString("state") == "WITHDRAWN", 5));
        Assert.True(ChallengeManager.instance.pvpPreloader.activeSelf);
        Assert.Contains(GameSparksServer.TakeMessages(bob), m => m.GetString("extCode") == "norematch");
        // The client is already searching, so Bob just joins without the menu clicks.
        StartLive(bob, out bobCreates, false);
        Do("click PvPManager.Chat");
        Engine.RunFor(1);
        Assert.True(MainMenuScript.Instance.pvpGamesPanel.activeSelf && ChatsManager.Instance.chatInterface.activeSelf);
        // Going to chat from the match also sends Bob "norematch".
        Assert.Contains(GameSparksServer.TakeMessages(bob), m => m.GetString("extCode") == "norematch");
    }

    [Fact]
    public void OpponentLeavingALiveOverLosesByDisconnect()
    {
        LogIn(true);
        string me = UserManager.instance.userId, bob = me;
        // Bob creates the match, so this client, not holding its sends, plays ahead of him.
        for (int n = 0; me.CompareTo(bob) >= 0; n++) bob = As(null, new RegistrationRequest().SetUserName("bob" + n).SetPassword("p").SetDisplayName("Bob Roy")).GetString("userId");
        // With Bob's id now sorting first, this client creates the match, which the lines above
        // rely on.
        bool bobCreates;
        string challenge = StartLive(bob, out bobCreates);
        Func<GSData> server = () => As(bob, new GetChallengeRequest().SetChallengeInstanceId(challenge)).GetGSData("challenge");
        // Plays until the server shows two balls from Bob, so Bob leaves partway through the over.
        Assert.True(RunUntil(() => { AnswerRight(); PeerPlays(bob, me, challenge, bobCreates); return server().GetGSData("scriptData").GetLong(bob + "BallCount") == 2; }, 100));
        Engine.RunFor(30);
        GameSparksServer.Disconnect(bob);
        // Bob's disconnect should win the match for the client and mark the challenge COMPLETE.
        Assert.True(RunUntil(() => Screen().Contains("OPPONENT DISCONNECTED") && PvPManager.Instance.resultText2.text == "YOU WIN!", 10));
        Assert.Equal("COMPLETE", server().GetString("state"));
        Engine.RunFor(2);
        Do("click PvPManager.GoToMainMenu");
        Assert.True(RunUntil(() => Screen().Contains("Bob Roy disconnected. Win by default."), 20));
        Assert.Equal(1, As(bob, new LogEventRequest().SetEventKey("viewProfile").SetEventAttribute("Id", me)).GetGSData("scriptData").GetGSData("Data").GetInt("wins"));
        // A new live match after the disconnect must start normally, with highlights enabled and
        // no exceptions logged.
        StartLive(bob, out bobCreates);
        Assert.DoesNotContain("highlightsButton (disabled)", Screen());
        Engine.RunFor(5);
        Assert.DoesNotContain("Exception", log.ToString());
    }

    [Fact]
    public void HeadToHeadWithAFriendListsFriendsWhoPlay()
    {
        Player("Bob Roy", "1002");
        LogIn(true);
        Do("click MainMenuScript.ShowGameTypeSelectScreen 0");
        Do("click MainMenuScript.ToggleOpponentType 1");
        Do("click ChallengeManager.StartGame");
        Assert.True(MainMenuScript.Instance.friendsPanelPvp.activeSelf);
        Assert.True(RunUntil(() => Script<FriendEntryPvP>() != null, 10));
        Assert.Equal("Bob Roy", Script<FriendEntryPvP>().userName);
    }

    [Fact]
    public void CancellingTheSearchReturnsToTheLobbyWithoutABot()
    {
        LogIn(false);
        Do("click MainMenuScript.ShowGameTypeSelectScreen 0");
        Assert.True(ChallengeManager.instance.pvpPreloader.activeSelf);
        // While searching, the player's available flag is 0. Cancelling sets it back to 1.
        Assert.Equal(0, As(UserManager.instance.userId, new LogEventRequest().SetEventKey("getData").SetEventAttribute("playerid", UserManager.instance.userId)).GetGSData("scriptData").GetInt("available"));
        Do("click ChallengeManager.CancelPvP");
        // Waits 12 seconds to check that no bot match starts after the cancel.
        Engine.RunFor(12);
        Assert.False(ChallengeManager.instance.pvpPreloader.activeSelf);
        Assert.False(BotPvp.Instance.view.activeSelf);
        Assert.True(MainMenuScript.Instance.pvpGamesPanel.activeSelf);
        Assert.Equal(1, As(UserManager.instance.userId, new LogEventRequest().SetEventKey("getData").SetEventAttribute("playerid", UserManager.instance.userId)).GetGSData("scriptData").GetInt("available"));
    }

    /// <summary>An offline challenge from one player to another, with a played over (six a ball, 42 in all).</summary>
    static string Offline(string from, string to)
    {
        // Creates a private challenge to one player that ends in two days. pvpOfflineInit then
        // stores the challenger's over, whose last scorePerBall entry, 42, is the total.
        string id = As(from, new CreateChallengeRequest().SetChallengeShortCode("pvp").SetMaxPlayers(2).SetAccessType("PRIVATE").SetUsersToChallenge(new List<string> { to }).SetEndTime(DateTime.Now.AddDays(2))).GetString("challengeInstanceId");
        As(from, new LogEventRequest().SetEventKey("pvpOfflineInit").SetEventAttribute("ID", id).SetEventAttribute("pvpdata", new GSRequestData(new Dictionary<string, object> {
            { "questions", new[] { 0, 1, 2, 3, 4, 5 } }, { "scorePerBall", new[] { 6, 12, 18, 24, 30, 42 } }, { "answers", new[] { "1", "1", "1", "1", "1", "1" } },
            { "fours", 0 }, { "sixes", 6 }, { "level", 1 }, { "multiplier", 1f } })));
        return id;
    }

    /// <summary>The challenged player plays an offline challenge: four misses, then 6 and 12 in all.</summary>
    static void Played(string challenge, string by, string winner)
    {
        // Accepts and completes the challenge with the given winner. The last scorePerBall entry,
        // 12, is the challenged player's total.
        As(by, new AcceptChallengeRequest().SetChallengeInstanceId(challenge));
        As(by, new LogEventRequest().SetEventKey("pvpOfflineComplete").SetEventAttribute("ID", challenge).SetEventAttribute("pvpdata", new GSRequestData(new Dictionary<string, object> {
            { "answers", new[] { "2", "2", "2", "2", "2", "2" } }, { "winner", winner }, { "level", 1 }, { "multiplier", 1f }, { "scorePerBall", new[] { 0, 0, 0, 0, 6, 12 } } })));
    }

    [Fact]
    public void LobbyListsReceivedSentAndFinishedChallengesAndClearsHistory()
    {
        string bob = Player("Bob Roy", "1002"), carl = Player("Carl Ng", "1003"), dan = Player("Dan Ox", "1004");
        LogIn(true);
        string me = UserManager.instance.userId;
        // Sets up one challenge of each kind: received from Bob, sent to Carl and still awaiting,
        // declined by Dan, and completed against Bob.
        Offline(bob, me);
        Offline(me, carl);
        As(dan, new DeclineChallengeRequest().SetChallengeInstanceId(Offline(me, dan)));
        Played(Offline(me, bob), bob, me);
        Engine.RunFor(2);
        PlayerPrefs.SetInt("Pvps", 1);

        Do("click MainMenuScript.ShowPVPGamesPanel");
        Assert.True(RunUntil(() => Screen().Contains("won by"), 20));
        string screen = Screen();
        Assert.Contains("Bob Roy challenged you", screen);
        Assert.Contains("Awaiting result", screen);
        // Worked margin: 42 against Bob's 12 is a win by 30 runs.
        Assert.Contains("won by 30 runs against Bob Roy", screen);
        Assert.DoesNotContain("declined", screen);
        // The declined entry is not in the first page. It appears only after Show More.
        Assert.True(ChallengeManager.instance.showMorePvpButton.activeSelf);
        Do("click ChallengeManager.ShowMore_Pvp");
        Assert.True(RunUntil(() => Screen().Contains("Dan Ox declined your challenge"), 20));

        Offline(carl, me);
        // A drag from y 600 to 500 refreshes the list, which picks up Carl's new challenge.
        Do("pointer 0,600");
        Do("click ChallengeManager.BeginDrag_Pvp");
        Do("pointer 0,500");
        Do("click ChallengeManager.Drag_Pvp");
        Do("click ChallengeManager.EndDrag_Pvp");
        Assert.True(RunUntil(() => Screen().Contains("Carl Ng challenged you"), 20));

        Do("click ChallengeManager.ClearCompletedPvpHistory");
        Engine.RunFor(1);
        Assert.DoesNotContain("won by", Screen());
        Assert.DoesNotContain("declined", Screen());
    }

    [Fact]
    public void ReceivedOfflineChallengeIsPlayedOnTheSameQuestionsOrDeclined()
    {
        string bob = Player("Bob Roy", "1002");
        LogIn(true);
        string me = UserManager.instance.userId;
        string played = Offline(bob, me), declined = Offline(bob, me);
        Do("click MainMenuScript.ShowPVPGamesPanel");
        Assert.True(RunUntil(() => Script<PvpChallenge_Recieved>() != null, 20));
        // The first received entry is the later challenge, which the server then reports as
        // DECLINED.
        Do("click PvpChallenge_Recieved[0].Decline");
        Engine.RunFor(1);
        Assert.Equal("DECLINED", As(bob, new GetChallengeRequest().SetChallengeInstanceId(declined)).GetGSData("challenge").GetString("state"));

        Do("click PvpChallenge_Recieved.Accept");
        Assert.True(RunUntil(() => { AnswerRight(); return PvPManager.Instance.resultText2.text != ""; }, 200));
        // Both sides score 42 on the same questions, so the result is a draw.
        Assert.Equal("DRAW", PvPManager.Instance.resultText2.text);
        var done = As(bob, new GetChallengeRequest().SetChallengeInstanceId(played)).GetGSData("challenge");
        Assert.Equal("COMPLETE", done.GetString("state"));
        Assert.Equal(42, done.GetGSData("scriptData").GetIntList(me + "scorePerBall")[5]);
    }

    [Fact]
    public void LiveInviteFromAFriendIsDeclinedThenAcceptedIntoAMatch()
    {
        string bob = Player("Bob Roy", "1002");
        LogIn(true);
        string me = UserManager.instance.userId;
        long sent = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        As(bob, new LogEventRequest().SetEventKey("sendPvpRequest").SetEventAttribute("ID", me).SetEventAttribute("RequestTime", sent));
        Assert.True(RunUntil(() => ChallengeManager.instance.incomingInvite.activeSelf, 10));
        Assert.Contains("Bob Roy is challenging you", Screen());
        Do("click ChallengeManager.DeclineChallenge");
        Engine.RunFor(1);
        // Declining sends Bob a friendPvpReject message that names this client as Opponent.
        Assert.Contains(GameSparksServer.TakeMessages(bob), m => m.GetGSData("data").GetString("Opponent") == me && m.GetString("extCode") == "friendPvpReject");

        As(bob, new LogEventRequest().SetEventKey("sendPvpRequest").SetEventAttribute("ID", me).SetEventAttribute("RequestTime", sent));
        Assert.True(RunUntil(() => ChallengeManager.instance.incomingInvite.activeSelf, 10));
        Do("click ChallengeManager.AcceptChallenge");
        Assert.True(RunUntil(() => PvPManager.Instance.view.activeSelf, 10));
        Assert.Contains("nameOpponent: Bob Roy", Screen());
        Assert.Contains(GameSparksServer.TakeMessages(bob), m => m.GetString("type") == "ChallengeStartedMessage");
        Assert.DoesNotContain("Exception", log.ToString());
    }

    [Fact]
    public void LiveInviteToAFriendIsRejectedAcceptedOrUnansweredThenPlayedOffline()
    {
        string bob = Player("Bob Roy", "1002");
        LogIn(true);
        string me = UserManager.instance.userId;
        Do("click MainMenuScript.ShowGameTypeSelectScreen 0");
        Do("click MainMenuScript.ToggleOpponentType 1");
        Do("click ChallengeManager.StartGame");
        Assert.True(RunUntil(() => Script<FriendEntryPvP>() != null, 10));
        // Challenging a friend sends Bob a friendPvpRequest message.
        Do("click FriendEntryPvP.Challenge");
        Assert.Contains(GameSparksServer.TakeMessages(bob), m => m.GetString("extCode") == "friendPvpRequest");
        As(bob, new LogEventRequest().SetEventKey("rejectFriendPvp").SetEventAttribute("ID", me));
        Assert.True(RunUntil(() => Screen().Contains("Your friend rejected the match request"), 5));

        Do("click ProfileView.GetPlayerData " + bob + " 1002 Bob");
        Assert.True(RunUntil(() => ProfileView.Instance.view.activeSelf, 10));
        Do("click ProfileView.Pvp");
        // Waits for the friend preloader and for at least one message to reach Bob, which drains
        // his inbox at the same time.
        Assert.True(RunUntil(() => ChallengeManager.instance.pvpPreloaderFriend.activeSelf && GameSparksServer.TakeMessages(bob).Count > 0, 5));
        As(bob, new LogEventRequest().SetEventKey("sendPvpRequest").SetEventAttribute("ID", me).SetEventAttribute("RequestTime", 0));
        Assert.True(RunUntil(() => PvPManager.Instance.view.activeSelf, 10));
        Do("click PvPManager.GoToMainMenu");
        Assert.True(MainMenuScript.Instance.pvpGamesPanel.activeSelf);

        Do("click ProfileView.GetPlayerData " + bob + " 1002 Bob");
        Assert.True(RunUntil(() => ProfileView.Instance.view.activeSelf, 10));
        Do("click ProfileView.Pvp");
        // With no answer from Bob this time, the client offers Start Now, which opens the offline
        // challenge view.
        Assert.True(RunUntil(() => ChallengeManager.instance.startNowButton.activeSelf, 10));
        Do("click ChallengeManager.StartPvpOffline_Friend");
        Assert.True(PvpChallenge_Send.Instance.view.activeSelf);
    }

    [Fact]
    public void OfflineChallengeIsSentAfterTheOverAndItsResultComesWhenTheFriendPlays()
    {
        string bob = Player("Bob Roy", "1002");
        LogIn(true);
        string me = UserManager.instance.userId;
        // Bob marks himself unavailable, so Pvp goes straight to an offline over.
        As(bob, new LogEventRequest().SetEventKey("updateStatus").SetEventAttribute("available", 0));
        Do("click ProfileView.GetPlayerData " + bob + " 1002 Bob");
        Assert.True(RunUntil(() => ProfileView.Instance.view.activeSelf, 10));
        Do("click ProfileView.Pvp");
        Assert.True(RunUntil(() => { AnswerRight(); return PvPManager.Instance.resultText2.text != ""; }, 200));
        // The opponent has not played yet, so the result is pending.
        Assert.Equal("DECISION PENDING", PvPManager.Instance.resultText2.text);
        Engine.RunFor(2);
        // The challenge reaches Bob carrying the client's 42-run over.
        var sent = As(bob, new ListChallengeRequest().SetShortCode("pvp").SetState("RECEIVED").SetEntryCount(10)).GetGSDataList("challengeInstances")[0];
        Assert.Equal(42, sent.GetGSData("scriptData").GetIntList(me + "scorePerBall")[5]);

        Played(sent.GetString("challengeId"), bob, me);
        Engine.RunFor(3);
        var profile = As(bob, new LogEventRequest().SetEventKey("viewProfile").SetEventAttribute("Id", me)).GetGSData("scriptData").GetGSData("Data");
        Assert.Equal(1, profile.GetInt("wins"));
        // After Bob plays, the client gets the win and its 42 runs.
        Assert.Equal(42, profile.GetInt("runs_pvp"));
    }

    [Fact]
    public void SummaryReplaysTheOverBallByBallAndOpensTheQuestions()
    {
        string bob = Player("Bob Roy", "1002"), carl = Player("Carl Ng", "1003");
        LogIn(true);
        string me = UserManager.instance.userId;
        Played(Offline(me, bob), bob, me);
        Played(Offline(me, carl), carl, me);
        Do("click MainMenuScript.ShowPVPGamesPanel");
        Assert.True(RunUntil(() => Script<PvpSummary>() != null, 20));
        Do("click PvpSummary.ViewSummary");
        Engine.RunFor(3);
        // Bob's total is 12 from 6 balls.
        Assert.Contains("scoreOpponent: 12(6)", Screen());
        Assert.Equal("YOU WON!", PvPManager.Instance.resultText2.text);
        var card = PvPManager.Instance.screenshots[4];
        // At the fifth ball the client has 30, while Bob has 6 after four misses.
        Assert.Equal("30/0", card.scoreSelf.text);
        Assert.Equal("6/4", card.scoreOpponent.text);
        Assert.NotEqual("", card.questionText.text);
        Do("click PvPManager.OpenQuestions");
        Assert.Equal("PvpQuestions", MainMenuScript.currentMenu);
        Do("click PvPManager.CloseQuestions");
        Assert.False(PvPManager.Instance.questionsOpen);
        Do("back");
        // Opening a second summary must reuse the opponent picture shown on the first one's card.
        Do("click PvpSummary[1].ViewSummary");
        Assert.Same(PvpSummary.activeInstance.profilePicOpponent_View.sprite, card.profilePicOpponent.sprite);
    }
}
