/*
 * Tests partnership games end to end. The local player plays through clicks and the Answer helper.
 * The other player's moves go straight to GameSparksServer through As, OtherFirstSet, OtherTurn
 * and Ended, usually before login or between the local player's turns. Results are read back from
 * the server's challenge data with Challenge, from lobby rows found with Row, and from screen
 * text. GameSparksServer.BotJoinSeconds is set before the game starts where a test depends on bot
 * partners.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GameSparks;
using GameSparks.Api;
using GameSparks.Api.Requests;
using GameSparks.Core;
using UnityEngine;
using Xunit;

public class PartnershipTests : World
{
    static object Field(object o, string name)
    {
        // Reads a non-public instance field by name; GetField gives null for a name it does not
        // find, so the call then throws.
        return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
    }

    // Waits for the answer buttons, then taps the right option or a wrong one.
    void Answer(bool right)
    {
        var q = QuestionManager.Instance;
        Assert.True(RunUntil(() => q.answers.activeSelf && (bool)Field(q, "canTap")));
        int correct = (int)Field(q, "correctAnswer");
        // Buttons are numbered 1 to 4 and correctAnswer counts from 0. A right answer taps correct
        // + 1; a wrong one taps the next option, wrapping. For example, correct 3 gives "4" when
        // right and "1" when wrong.
        Do("click QuestionManager.SelectAnswer " + ((right ? correct : correct + 1) % 4 + 1));
        Engine.RunFor(1f);
    }

    void Answers(params bool[] right)
    {
        foreach (bool r in right) Answer(r);
        // The 8 after the last answer lets the turn finish before the test checks results.
        Engine.RunFor(8f);
    }

    /// <summary>
    /// Sends the request as the given player, without going through the game.
    /// </summary>
    static GSData As(string player, GSRequest request) { return GameSparksServer.Handle(player, request); }

    /// <summary>
    /// Fetched as the local player; it is null once the challenge no longer exists on the server.
    /// </summary>
    static GSData Challenge(string id) { return As(GS.GSPlatform.UserId, new GetChallengeRequest().SetChallengeInstanceId(id)).GetGSData("challenge"); }

    // The other player's first set: a public game, or a private one for `to`.
    static string OtherFirstSet(string other, string code, string to, int runs)
    {
        var create = new CreateChallengeRequest().SetChallengeShortCode(code).SetMaxPlayers(2).SetAccessType(to == null ? "PUBLIC" : "PRIVATE").SetEndTime(DateTime.Now.AddDays(30));
        if (to != null) create.SetUsersToChallenge(new List<string> { to });
        string id = As(other, create).GetString("challengeInstanceId");
        // The other player's opening set goes in as the challenge's starting data: one set of
        // `runs` over 3 turns, with totalRuns equal to that set.
        As(other, new LogEventRequest().SetEventKey("challengeInit").SetEventAttribute("ID", id).SetEventAttribute("Data", new GSRequestData(new Dictionary<string, object> {
            { "lastPlayer", other }, { "runs", runs }, { "runsSet", new List<int> { runs } }, { "turns", 3 }, { "sixes", 0 }, { "fours", 0 }, { "totalRuns", runs } })));
        return id;
    }

    // A turn of `runs` in all; out (the game ends) when its last ball scores 0.
    static void OtherTurn(string other, string id, int runs, int total, int lastBall = -1)
    {
        // With lastBall left at -1 the last ball is sent as the whole turn's runs.
        As(other, new LogChallengeEventRequest().SetChallengeInstanceId(id).SetEventKey("takeTurn_Partnership").SetEventAttribute("myTotalRuns", runs).SetEventAttribute("myTotalTurns", 6)
            .SetEventAttribute("runsSet", new List<int> { runs }).SetEventAttribute("runs", lastBall < 0 ? runs : lastBall).SetEventAttribute("lastPlayer", other).SetEventAttribute("totalRuns", total));
    }

    // A game the other player started for `me`, played to the end on the server.
    static string Ended(string other, string me)
    {
        // Here the turn after the other's 20 is logged as `me`: 18 runs for a total of 38, with a
        // last ball of 0, so the game ends at once.
        string id = OtherFirstSet(other, "partnership", me, 20);
        As(me, new AcceptChallengeRequest().SetChallengeInstanceId(id));
        OtherTurn(me, id, 18, 38, 0);
        return id;
    }

    void Guest()
    {
        StartGame();
        Do("click LoginManager.LoginAsGuest");
        Assert.True(RunUntil(() => Screen().Contains("userNameLabel: Cameo") && QuestionsIn()));
    }

    void Ann()
    {
        // The identity is set before StartGame, and 4 is run before the login click.
        Facebook.Unity.FB.Identity = Identity();
        StartGame();
        Engine.RunFor(4f);
        Do("click LoginManager.LoginWithFacebook");
        Assert.True(RunUntil(() => Screen().Contains("userNameLabel: Ann Lee") && QuestionsIn()));
    }

    void Lobby(Func<bool> shows)
    {
        Do("click MainMenuScript.ShowPartnershipGamesPanel");
        Assert.True(RunUntil(shows, 10f));
    }

    PartnershipGame Row(Func<PartnershipGame, bool> which)
    {
        // Only active rows are searched; the result is null when none matches.
        return Engine.Behaviours().OfType<PartnershipGame>().FirstOrDefault(g => g.gameObject.activeInHierarchy && which(g));
    }

    [Fact]
    public void GuestRandomPartnershipGetsTheBotPartnerAndIsEndedOnQuit()
    {
        // The bot joins with no delay, so the guest game has a bot partner by the time the lobby
        // is opened.
        GameSparksServer.BotJoinSeconds = 0;
        Guest();
        Do("click MainMenuScript.ShowGameTypeSelectScreen 1");
        Answers(true, true, true);
        Assert.Contains("statusText_firstTurn: Hold on now!", Screen());
        // Exactly one guest partnership must be recorded.
        string id = ChallengeManager.instance.guest_Partnerships.Single();
        Do("click PartnerhipFirstTurn.CloseGameOverPanel");
        Lobby(() => Row(g => g.isBot) != null);
        Assert.Equal(Challenge(id).GetGSData("scriptData").GetString("bot"), Row(g => g.isBot).partnerName);
        Do("click PartnershipGame.StartTurn");
        Answers(true, true, true);
        // Two sets under the bot's key mean the bot played a turn between the guest's two turns,
        // and the next turn is the guest's again.
        Assert.Equal(2, Challenge(id).GetGSData("scriptData").GetIntList(GameSparksServer.Bot + "runsSet").Count);
        Assert.Equal(GS.GSPlatform.UserId, Challenge(id).GetString("nextPlayer"));

        Do("quit");
        // Quitting must remove the guest game from the server.
        Assert.True(Challenge(id) == null);
    }

    [Fact]
    public void TurnOfThreeBallsPassesToThePartnerAndAZeroBallEndsIt()
    {
        GameSparksServer.BotJoinSeconds = -1;
        string bob = Player("Bob");
        // Bob opens a public guest partnership with 10 runs, which the guest then joins as Bob's
        // partner.
        string id = OtherFirstSet(bob, "guestpartnership", null, 10);
        Guest();
        Do("click MainMenuScript.ShowGameTypeSelectScreen 1");
        Assert.True(RunUntil(() => Screen().Contains("player2Name: Bob")));
        Answers(true, true, true);
        var c = Challenge(id).GetGSData("scriptData");
        string me = GS.GSPlatform.UserId;
        Assert.Equal(bob, Challenge(id).GetString("nextPlayer"));
        Assert.Equal(10 + c.GetInt(me + "runs"), c.GetInt("totalRuns"));
        Assert.Equal(3, c.GetInt(me + "turns"));

        // The total sent here is 15 plus the guest's runs, leaving out Bob's first 10, and the
        // score shown at the end follows this last total.
        OtherTurn(bob, id, 15, 15 + c.GetInt(me + "runs").Value);
        Lobby(() => Row(g => g.partnerName == "Bob") != null);
        Do("click PartnershipGame.StartTurn");
        // A single wrong answer scores 0 on the ball and ends the game with the guest out.
        Answers(false);
        Assert.Equal("COMPLETE", Challenge(id).GetString("state"));
        Assert.Equal(1, Challenge(id).GetGSData("scriptData").GetInt(me + "out"));
        Assert.Contains("inningsText_partnership: 1", Screen());
        Assert.Contains("partnershipScoreText: " + (15 + c.GetInt(me + "runs")), Screen());
    }

    [Fact]
    public void FriendGetsThePartnershipUnderReceivedAndAcceptsByPlaying()
    {
        string bob = Player("Bob", "1002");
        Ann();
        Do("click MainMenuScript.ShowGameTypeSelectScreen 1");
        Do("click MainMenuScript.ToggleOpponentType 1");
        Do("click ChallengeManager.StartGame");
        Assert.True(RunUntil(() => Screen().Contains("userNameLabel: Bob"), 10f));
        Do("click FriendEntryPvP.Challenge");
        Answers(true, true, true);
        // Bob must see the game Ann sent as received, with Ann as challenger.
        var received = As(bob, new ListChallengeRequest().SetShortCode("partnership").SetState("RECEIVED")).GetGSDataList("challengeInstances").Single();
        Assert.Equal(GS.GSPlatform.UserId, received.GetGSData("challenger").GetString("id"));

        // A separate invite from Bob shows as an unaccepted row, and starting a turn on it accepts
        // it.
        string id = OtherFirstSet(bob, "partnership", GS.GSPlatform.UserId, 12);
        Lobby(() => Row(g => !g.isAccepted) != null);
        Do("click PartnershipGame.StartTurn");
        Assert.True(RunUntil(() => Challenge(id).GetString("state") == "RUNNING", 5f));
    }

    [Fact]
    public void EndOfAPartnershipPaysBailsAndExpAndPostsTheBoardAndStats()
    {
        string bob = Player("Bob", "1002");
        Ann();
        string me = GS.GSPlatform.UserId;
        string id = OtherFirstSet(bob, "partnership", me, 40);
        Lobby(() => Row(g => !g.isAccepted) != null);
        Do("click PartnershipGame.StartTurn");
        Answers(true, true, true);
        int mine = Challenge(id).GetGSData("scriptData").GetInt(me + "runs").Value;
        // Bob's turn total leaves out his opening 40, so the final score is 50 plus Ann's runs.
        OtherTurn(bob, id, 50, 50 + mine);
        // Bails and exp are read just before the last turn, so the asserts below measure only what
        // the game's end pays.
        int bails = IAPManager.Instance.GetBails(), exp = UserManager.instance.GetExp();
        Lobby(() => Row(g => g.partnerName == "Bob") != null);
        Do("click PartnershipGame.StartTurn");
        Answers(false);

        // 50 or more together: 1 bail, and any draw gives 2; out, so exp comes from the turn alone.
        Assert.Equal(bails + 3, IAPManager.Instance.GetBails());
        Assert.Equal(exp + (int)((mine + 10) * UserManager.instance.GetMultiplier()), UserManager.instance.GetExp());
        var board = As(bob, new LogEventRequest().SetEventKey("partnershipLeaderboardData").SetEventAttribute("EntryCount", 10)).GetGSData("scriptData").GetGSDataList("Data").Single();
        Assert.Equal(me, board.GetString("player1"));
        Assert.Equal(50 + mine, board.GetInt("score"));
        var stats = As(bob, new LogEventRequest().SetEventKey("viewProfile").SetEventAttribute("Id", me)).GetGSData("scriptData").GetGSData("Data");
        Assert.Equal(1, stats.GetInt("innings_partnership"));
        Assert.Equal(50 + mine, stats.GetInt("high_score_partnership"));
        // Ann went out on her last ball, so not_out stays 0, and Bob is her favoured partner.
        Assert.Equal(0, stats.GetInt("not_out"));
        Assert.Equal(bob, stats.GetString("favoured_partner"));
    }

    [Fact]
    public void LobbyListsInvitesTurnsAndCompletedGamesWithShowMoreRefreshAndClear()
    {
        string bob = Player("Bob", "1002"), cid = Player("Cid");
        Ann();
        string me = GS.GSPlatform.UserId;
        // Setup, in order: three games played to the end and one ended through endPartnership
        // (four completed in all); one game where Ann has played, so Cid's turn; one game accepted
        // with Bob's set in, so Ann's turn; one invite from Cid still unaccepted.
        Ended(bob, me);
        string expired = OtherFirstSet(cid, "partnership", me, 6);
        As(me, new AcceptChallengeRequest().SetChallengeInstanceId(expired));
        As(cid, new LogEventRequest().SetEventKey("endPartnership").SetEventAttribute("challengeID", expired).SetEventAttribute("isAccepted", "accepted"));
        Ended(cid, me);
        Ended(bob, me);
        string theirs = OtherFirstSet(cid, "partnership", me, 8);
        As(me, new AcceptChallengeRequest().SetChallengeInstanceId(theirs));
        OtherTurn(me, theirs, 5, 13);
        string yours = OtherFirstSet(bob, "partnership", me, 9);
        As(me, new AcceptChallengeRequest().SetChallengeInstanceId(yours));
        OtherFirstSet(cid, "partnership", me, 7);
        Engine.RunFor(6f);
        // Set before the lobby opens, so only 2 of the 4 completed games are listed and the
        // show-more button appears.
        PlayerPrefs.SetInt("Partnerships", 2);

        var cm = ChallengeManager.instance;
        Lobby(() => cm.completedGames.Count == 2 && cm.showMorePshipButton.activeSelf);
        Assert.Single(cm.gameInvites);
        Assert.Equal(yours, cm.runningGames_YourTurn.Single().GetComponent<PartnershipGame>().challengeInstanceId);
        Assert.NotEmpty(cm.runningGames_TheirTurn.Single().GetComponent<PartnershipGame>().lastTurnTimeText.text);
        Do("click ChallengeManager.ShowMore_Pship");
        // Show more lists all 4.
        Assert.True(RunUntil(() => cm.completedGames.Count == 4, 5f));

        OtherFirstSet(bob, "partnership", me, 11);
        // A drag from y 100 to y 0 must refresh the lobby so the invite Bob just sent appears as a
        // second invite.
        Do("pointer 0,100");
        Do("click ChallengeManager.BeginDrag_Partnership");
        Do("pointer 0,0");
        Do("click ChallengeManager.EndDrag_Partnership");
        Assert.True(RunUntil(() => cm.gameInvites.Count == 2, 5f));

        Do("click ChallengeManager.ClearCompletedPartnershipHistory");
        Engine.RunFor(1f);
        // Clearing the history hides every completed row and sets the "Partnerships" count back to
        // 0.
        Assert.Empty(Engine.Behaviours().OfType<CompletedPartnershipGame>().Where(g => g.gameObject.activeInHierarchy));
        Assert.Equal(0, PlayerPrefs.GetInt("Partnerships"));
    }

    [Fact]
    public void SummaryOfACompletedGameOpensDetailsClosesAndLeadsToChatAndAnotherGame()
    {
        string bob = Player("Bob", "1002");
        Ann();
        string me = GS.GSPlatform.UserId;
        Ended(bob, me);
        Engine.RunFor(2f);
        // A multiplier of 15 is logged after the game has ended, and the summary must still show
        // 1.0 for it.
        As(me, new LogEventRequest().SetEventKey("checkIn").SetEventAttribute("multiplier", 15));
        Restart();
        Assert.True(RunUntil(() => Screen().Contains("userNameLabel: Ann Lee") && QuestionsIn()));
        Lobby(() => Script<CompletedPartnershipGame>() != null);
        Do("click CompletedPartnershipGame.ViewSummary");
        Assert.True(RunUntil(() => Screen().Contains("partnershipScoreText: 38"), 5f));
        Engine.RunFor(6f);
        // Ann's own 18 runs from Ended make the score, with no bonus and a multiplier of 1.0,
        // giving a total of 18; the 38 above is the partnership total.
        Assert.Equal("SCORE18P'SHIP BONUS0MULTIPLIER1.0TOTAL18", Letters());
        Do("click PartnershipSummary.OpenDetails");
        // Details and Close switch currentMenu between the details and the summary.
        Assert.Equal("PartnershipDetails", MainMenuScript.currentMenu);
        Do("click PartnershipSummary.Close");
        Assert.Equal("PartnershipSummary", MainMenuScript.currentMenu);
        Do("click PartnershipSummary.Chat");
        Assert.True(RunUntil(() => ChatsManager.Instance.currentChat != null, 5f));
        Do("click PartnershipSummary.CloseSummary");
        Assert.True(MainMenuScript.Instance.partnershipGamesPanel.activeSelf);
        Do("click PartnershipSummary.AnotherOpponent");
        // Another opponent starts a random game from the summary.
        Assert.True(RunUntil(() => Screen().Contains("player2Name: Random"), 5f));
    }
}
