/*
 * Runs the lobby for two GameSparks challenge modes: partnerships, where a team total of runs is
 * built up over turns, and head-to-head pvp matches. The code starts and joins games and lists
 * received, running, sent and completed ones. Start registers listeners for challenge-end and
 * script messages. These post stats and rewards, raise the PlayerPrefs counters "Pvps" and
 * "Partnerships" that later set how many completed games are requested, and drive the
 * friend-invite handshake. Random matchmaking, friend invites and the bot fallback share the
 * waitForPvP flag, friendId, requestTime and coroutines started by name, so late callbacks test
 * waitForPvP before acting. GetPartnerships and GetPvpGames destroy and rebuild the lobby rows
 * from three async list requests each, guarded by a loading counter. ShowMore_Pvp and
 * ShowMore_Pship then extend the completed lists using the row counts and id lists those refreshes
 * recorded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using UnityEngine.EventSystems;
using GameSparks.Api.Messages;

/// <summary>
/// Singleton lobby controller for partnership and head-to-head challenges. Start stores itself in
/// instance, so other scripts must not use ChallengeManager.instance before this object's Start has
/// run.
/// </summary>
public class ChallengeManager : MonoBehaviour
{
    public static ChallengeManager instance;
    /// <summary>
    /// Short code used by every partnership find and list request in this class. It is static and
    /// nothing here assigns it, so it must hold a value before PartnershipChallenge_Random,
    /// GetPartnerships or ShowMore_Pship runs. The completed-list code treats the value
    /// "guestpartnership" as guest mode and fills fixed level, exp and multiplier values.
    /// </summary>
    public static string partnershipCode;
    /// <summary>
    /// Fallback exp shown on a completed partnership row when that game has no exp value stored for
    /// this player.
    /// </summary>
    public int demo;
    /// <summary>
    /// Fallback multiplier for completed partnership rows. It is multiplied by 10 before use, so a
    /// value of 1.5 shows as 15 on the same times-ten scale the stats event uses.
    /// </summary>
    public float demo2;
    /// <summary>
    /// Base time for the list cutoffs. Start sets it to the current UTC time. For logged-in players
    /// each list refresh moves it to two days before the refresh, while guests keep the Start
    /// value, so their cutoff is the moment this object started.
    /// </summary>
    public DateTime now;
    public string pvpChallengeId;
    /// <summary>
    /// Player id that marks the bot side of a partnership. It is compared with NextPlayer and
    /// stored as the row id. The literal ScriptData keys for the bot's runs, turns and runsSet
    /// further down begin with the same text, so this value and those keys have to stay in step.
    /// </summary>
    public const string botID = "56dfab0ab545f904b803de20";
    /// <summary>
    /// Read by StartGame with currentOpponentType to choose the flow. Only GameType.Partnership
    /// takes the partnership path, and any other value is treated as pvp.
    /// </summary>
    public GameType currentGameType;
    public OpponentType currentOpponentType;
    /// <summary>
    /// Parent for the row created when a random partnership is joined. That row does not go into
    /// any tracked list, so lobby refreshes do not destroy it.
    /// </summary>
    public GameObject newPartnershipGameHolder;
    public GameObject filler;
    public GameObject partnershipPreloader; 
    /// <summary>
    /// Preloader for random pvp matchmaking. PvP_Random shows it, and CancelPvP and the disconnect
    /// path hide it.
    /// </summary>
    public GameObject pvpPreloader;

    /// <summary>
    /// Preloader shown while a friend invite is pending. The startOffline handler only acts while
    /// this object is active, so hiding it also stops a late offline start.
    /// </summary>
    public GameObject pvpPreloaderFriend;
    /// <summary>
    /// Preloader shown when this player accepts an incoming friend invite.
    /// </summary>
    public GameObject pvpPreloaderFriend_Loading;
    /// <summary>
    /// Shown by WaitingOnFriend when the invited friend has not answered in 8 seconds.
    /// </summary>
    public GameObject startNowButton;

    public GameObject clearHistoryButton1;
    public GameObject clearHistoryButton2;
    public GameObject clearConfirm1;
    public GameObject clearConfirm2;
    public GameObject showMorePvpButton;
    public GameObject showMorePshipButton;
    /// <summary>
    /// The incoming-invite panel. Its activeSelf state also acts as a lock: while it is showing,
    /// further friendPvpRequest messages get a sendStartOffline reply instead of replacing it.
    /// </summary>
    public GameObject incomingInvite;
    public Text incomingInviteText;

    /// <summary>
    /// Each grid, prefab and list group below forms one lobby section. Rows are instantiated from
    /// the prefab under the grid and recorded in the list, so the next refresh can destroy them.
    /// The grid is deactivated when its section has no rows.
    /// </summary>
    public GameObject runningGrid_YourTurn;
    public GameObject partnershipPrefab_YourTurn;
    public List<GameObject> runningGames_YourTurn = new List<GameObject>();
    public GameObject runningGrid_TheirTurn;
    public GameObject partnershipPrefab_TheirTurn;
    public List<GameObject> runningGames_TheirTurn = new List<GameObject>();
    public GameObject completedGrid_Partnership;
    public GameObject partnershipPrefab_Completed;
    /// <summary>
    /// Completed partnership rows. GetPartnerships and ShowMore_Pship both add to this list, and
    /// ClearCompletedPartnershipHistory empties it.
    /// </summary>
    public List<GameObject> completedGames = new List<GameObject>();
    public GameObject sentGrid_Pvp;
    public GameObject pvpPrefab_Sent;
    /// <summary>
    /// Pvp challenges this player has issued and that are still waiting. Only logged-in players get
    /// entries.
    /// </summary>
    public List<GameObject> sentPvp = new List<GameObject>();
    public GameObject challengeGrid_Pvp;
    public GameObject pvpPrefab_Challenge;
    public List<GameObject> challengesPvp = new List<GameObject>();
    public GameObject completedGrid_Pvp;
    public GameObject pvpPrefab_Completed;
    /// <summary>
    /// Completed and declined pvp rows. GetPvpGames and ShowMore_Pvp add to it, and
    /// ClearCompletedPvpHistory empties it.
    /// </summary>
    public List<GameObject> completedPvpGames = new List<GameObject>();
    public Image invitePicture;
    /// <summary>
    /// Received partnership invites. They are kept apart from runningGames_YourTurn even though
    /// they sit in the same grid.
    /// </summary>
    public List<GameObject> gameInvites = new List<GameObject>();
    /// <summary>
    /// Ids of partnerships joined while playing as a guest. KillGuestPartnerhips destroys them on
    /// the server when the app quits.
    /// </summary>
    public List<string> guest_Partnerships = new List<string>();
    /// <summary>
    /// Id of the friend this client is inviting or playing, with "X" meaning none. PvP_Friend and
    /// AcceptChallenge set it, the reject and decline paths reset it, and the friendPvpReject,
    /// friendPvpRequest and startOffline handlers only act when a message's Opponent equals it.
    /// StartFriendPvP sends it as Player2.
    /// </summary>
    public string friendId = "X";
    /// <summary>
    /// Id of the friend whose invite is on screen. AcceptChallenge copies it into friendId, and
    /// DeclineChallenge sends the rejection to it.
    /// </summary>
    string friendId_Invite = "X";
    string friendName_Invite = "X";
    public ScrollRect scrollView;
    public RectTransform pvpPanel;
    public RectTransform pshipPanel;
    public bool waitForPvP;
    /// <summary>
    /// Ids of completed pvp challenges shown by the last GetPvpGames. ShowMore_Pvp skips them so a
    /// game never appears twice.
    /// </summary>
    List<string> pvpGames = new List<string>();
    /// <summary>
    /// Ids of completed partnerships shown by the last GetPartnerships. ShowMore_Pship uses it to
    /// skip duplicates.
    /// </summary>
    List<string> pshipGames = new List<string>();
    /// <summary>
    /// Milliseconds since the Unix epoch when this client last sent an invite or accepted one. Both
    /// sides of the friend handshake compare it with the other side's RequestTime to decide which
    /// of them creates the challenge.
    /// </summary>
    long requestTime;
    /// <summary>
    /// RequestTime carried by the invite currently on screen. DeclineChallenge resets it to 0.
    /// </summary>
    long incomingRequestTime;
    /// <summary>
    /// dragBegin holds the pointer y of the previous drag frame, and dragEnd holds the current one.
    /// Both drag handlers share these fields.
    /// </summary>
    float dragBegin;
    float dragEnd;
    float dragY;
    /// <summary>
    /// Outstanding list callbacks for the pvp refresh. GetPvpGames sets it to 3 and refuses to
    /// start again until it is back to 0.
    /// </summary>
    int pvpLoading;
    int partnershipLoading;
    /// <summary>
    /// Number of raw rows the completed pvp request returned, counting rows that were skipped.
    /// ShowMore_Pvp uses it as its offset.
    /// </summary>
    int pvpCompletedListCount;
    int pshipCompletedListCount;
    /// <summary>
    /// Screen position both lobby panels snap back to when a drag ends.
    /// </summary>
    Vector3 initialPanelPosition;
    /// <summary>
    /// Scale applied to the pointer delta when dragging the partnership panel.
    /// </summary>
    Vector3 panelDirection;
    public GameObject TorlaraAds;

    void Start()
    {
        instance = this;
        waitForPvP = false;
        // Guests never move this value again, so for them every list cutoff is the time this
        // component started.
        now = DateTime.UtcNow;
        // Taken from pvpPanel once, so later layout changes do not update the snap-back position.
        initialPanelPosition = pvpPanel.position;
        panelDirection = Vector3.up * 0.001f;

        // Each end-of-challenge listener bumps "Pvps" by one, capped at 8. GetPvpGames reads this
        // counter as the entry count for completed matches, so the history list grows by one per
        // finished game until it reaches 8.
        ChallengeDeclinedMessage.Listener += message =>
        {
            if (PlayerPrefs.GetInt("Pvps") < 8)
            {
                PlayerPrefs.SetInt("Pvps", PlayerPrefs.GetInt("Pvps") + 1);
            }
        };
        ChallengeLostMessage.Listener += message =>
        {
            // Run stats are only posted for logged-in users (facebookId not "X") and for games
            // without a bot. Index 5 of scorePerBall is the value sent as runs, so the list must
            // hold at least six entries or this line throws.
            if (message.Challenge.ShortCode == "pvp" && UserManager.instance.facebookId != "X" && !message.Challenge.ScriptData.ContainsKey("bot"))
            {
                if (message.Challenge.ScriptData.ContainsKey(UserManager.instance.userId + "scorePerBall"))
                {
                    // Posts the player's value at index 5 of the per-ball list as runs. The empty
                    // callback means a failed post is not noticed or retried.
                    new LogEventRequest().SetEventKey("addRuns").SetEventAttribute("runs", message.Challenge.ScriptData.GetIntList(UserManager.instance.userId + "scorePerBall")[5]).Send((response) => { });
                }
                else
                {
                    // If the final scorePerBall is not in the message yet, the challenge is
                    // fetched again after a delay by CheckRunsAndUpdateData.
                    StartCoroutine(CheckRunsAndUpdateData(message.Challenge.ChallengeId));
                }
            }
            // This increment sits outside the pvp check, so every lost challenge raises the pvp
            // history counter whatever its short code.
            if (PlayerPrefs.GetInt("Pvps") < 8)
            {
                PlayerPrefs.SetInt("Pvps", PlayerPrefs.GetInt("Pvps") + 1);
            }
        };
        ChallengeWonMessage.Listener += message =>
        {
            if (message.Challenge.ShortCode == "pvp")
            {
                if (UserManager.instance.facebookId != "X" && !message.Challenge.ScriptData.ContainsKey("bot"))
                {
                    if (message.Challenge.ScriptData.ContainsKey(UserManager.instance.userId + "scorePerBall"))
                    {
                        // A non-null DCWinner skips the run and perfect-over stats, but the win is
                        // still posted below.
                        if (message.Challenge.ScriptData.GetString("DCWinner") == null)
                        {
                            // A value of 42 at index 5 of scorePerBall counts as a perfect over.
                            // Win, draw and the delayed check all use this same test.
                            if (message.Challenge.ScriptData.GetIntList(UserManager.instance.userId + "scorePerBall")[5] == 42)
                            {
                                new LogEventRequest().SetEventKey("addPerfectOver")
                                    .SetEventAttribute("count", 1)
                                    .Send((response) => { });
                            }
                            new LogEventRequest().SetEventKey("addRuns").SetEventAttribute("runs", message.Challenge.ScriptData.GetIntList(UserManager.instance.userId + "scorePerBall")[5]).Send((response) => { });
                        }
                    }
                    else
                    {
                        // The delayed check applies the DCWinner test itself, so a disconnect win
                        // whose stats arrive late still skips the run and perfect-over posts.
                        StartCoroutine(CheckRunsAndUpdateData(message.Challenge.ChallengeId));
                    }
                    new LogEventRequest().SetEventKey("addWin")
                        .SetEventAttribute("count", 1)
                        .Send((response) => { });
                }
            }
            // As in the lost listener, this runs for every won challenge, pvp or not.
            if (PlayerPrefs.GetInt("Pvps") < 8)
            {
                PlayerPrefs.SetInt("Pvps", PlayerPrefs.GetInt("Pvps") + 1);
            }
        };
        // A partnership ends as a draw, so this listener is where partnership rewards, experience
        // and stats are handed out. The pvp draw branch below only posts run stats.
        ChallengeDrawnMessage.Listener += message =>
        {
            if (message.Challenge.ShortCode == "partnership")
            {
                // Counterpart of the Pvps counter for partnerships: each drawn partnership adds
                // one up to 8. GetPartnerships uses it as the entry count for completed
                // partnerships when the player is logged in.
                if (PlayerPrefs.GetInt("Partnerships") < 8)
                {
                    PlayerPrefs.SetInt("Partnerships", PlayerPrefs.GetInt("Partnerships") + 1);
                }

                // Short alias for the challenge. The values read from it below are captured by the
                // profile callback and the score and stats requests.
                var cha = message.Challenge;
                // Calling .Value on these nullable ints throws if the key is missing. This code
                // relies on the server always writing totalRuns and this player's runs, sixes and
                // fours.
                var totalRunsScored = cha.ScriptData.GetInt("totalRuns").Value;
                var myRunsScored = cha.ScriptData.GetInt(UserManager.instance.userId + "runs").Value;
                var myTotalSixes = cha.ScriptData.GetInt(UserManager.instance.userId + "sixes").Value;
                var myTotalFours = cha.ScriptData.GetInt(UserManager.instance.userId + "fours").Value;
                // The "out" key is present only when the player was dismissed, so a missing key
                // means not out: myNotOut is 1 when absent and 0 when present.
                var myNotOut = cha.ScriptData.GetInt(UserManager.instance.userId + "out").HasValue ? 0 : 1;

                // Finds the partner's id. Someone else as Challenger means they are the partner.
                // Otherwise the partner comes from the two Accepted players, or from the first
                // Challenged entry when fewer than two accepted.
                string opponentId;
                if (cha.Challenger.Id != UserManager.instance.userId)
                {
                    opponentId = cha.Challenger.Id;
                }
                else
                {
                    var detail = new List<ChallengeDrawnMessage._Challenge._PlayerDetail>(cha.Accepted);
                    if (detail.Count == 2)
                    {
                        if (detail[0].Id == UserManager.instance.userId)
                        {
                            opponentId = detail[1].Id;
                        }
                        else
                        {
                            opponentId = detail[0].Id;
                        }
                    }
                    else
                    {
                        detail = new List<ChallengeDrawnMessage._Challenge._PlayerDetail>(cha.Challenged);
                        // Used when fewer than two players accepted. The partner is then the first
                        // Challenged entry, so that list must hold at least one entry or this line
                        // throws.
                        opponentId = detail[0].Id;
                    }
                }

                // The player's own profile is fetched only to read high_score_partnership.
                // totalRunsScored is captured by the callback, so the comparison uses this game's
                // team total.
                new LogEventRequest().SetEventKey("viewProfile")
                    .SetEventAttribute("Id", UserManager.instance.userId)
                    .Send((response) =>
                    {
                        // The bonus of 2 bails for beating the best partnership score is skipped
                        // when the stored best is 0. That keeps a first-ever partnership from
                        // earning it. The comparison runs in the async response, after the tiered
                        // bails below have already been given.
                        var bestScore = response.ScriptData.GetGSData("Data").GetInt("high_score_partnership").Value;
                        if(bestScore != 0 && totalRunsScored > bestScore)
                        {
                            IAPManager.Instance.AddBails(2);
                        }
                    });

                // Only the player who took the last turn posts the shared partnership score, or
                // either player when a bot took part. This keeps a two-human game from posting the
                // same score twice.
                if (cha.ScriptData.GetString("lastPlayer") == UserManager.instance.userId || cha.ScriptData.GetString("bot") != null)
                {
                    if (UserManager.instance.facebookId != "X")
                    {
                        // Durable, so GameSparks keeps the request and sends it once the
                        // connection is back if it cannot go out now. The response is not
                        // inspected.
                        new LogEventRequest()
                            .SetEventKey("postPartnershipScore")
                            .SetEventAttribute("score", totalRunsScored)
                            .SetEventAttribute("partner", opponentId)
                            .SetEventAttribute("ID", cha.ChallengeId)
                            .SetDurable(true)
                            .Send((response) =>
                            {
                            });
                    }
                }

                // Bails by team total, checked from the highest tier down so only one tier pays
                // out. For example, 180 total runs gives 3 bails (the 150 tier), and 49 or less
                // gives none.
                if(totalRunsScored >= 500)
                {
                    IAPManager.Instance.AddBails(7);
                }
                else if (totalRunsScored >= 400)
                {
                    IAPManager.Instance.AddBails(6);
                }
                else if (totalRunsScored >= 300)
                {
                    IAPManager.Instance.AddBails(5);
                }
                else if (totalRunsScored >= 200)
                {
                    IAPManager.Instance.AddBails(4);
                }
                else if (totalRunsScored >= 150)
                {
                    IAPManager.Instance.AddBails(3);
                }
                else if (totalRunsScored >= 100)
                {
                    IAPManager.Instance.AddBails(2);
                }
                else if(totalRunsScored >= 50)
                {
                    IAPManager.Instance.AddBails(1);
                }
                // The experience bonus uses its own thresholds. For example, 180 total runs adds
                // 15 to my runs, so 40 personal runs grants 55 experience. Experience is granted
                // only when not out.
                if (totalRunsScored >= 300)
                {
                    myRunsScored += 25;
                }
                else if (totalRunsScored >= 200)
                {
                    myRunsScored += 20;
                }
                else if (totalRunsScored >= 100)
                {
                    myRunsScored += 15;
                }
                else if (totalRunsScored >= 50)
                {
                    myRunsScored += 10;
                }
                if (myNotOut == 1)
                {
                    // myRunsScored already holds the bonus at this point. For example, 220 total
                    // runs adds 20, so 35 personal runs grants 55 experience, and only if the
                    // player was not out.
                    UserManager.instance.AddExp(myRunsScored, true);
                }

                if (UserManager.instance.facebookId != "X")
                {
                    // The multiplier is sent as an int scaled by 10, so 1.5 is sent as 15. The
                    // individual score is read again from ScriptData rather than from
                    // myRunsScored, because myRunsScored already carries the bonus.
                    new LogEventRequest()
                        .SetEventKey("updateStats_Partnership")
                        .SetEventAttribute("score_partnership", totalRunsScored)
                        .SetEventAttribute("score_individual", cha.ScriptData.GetInt(UserManager.instance.userId + "runs").Value)
                        .SetEventAttribute("partner", opponentId)
                        .SetEventAttribute("sixes", myTotalSixes)
                        .SetEventAttribute("fours", myTotalFours)
                        .SetEventAttribute("not_out", myNotOut)
                        .SetEventAttribute("ID", cha.ChallengeId)
                        .SetEventAttribute("multiplier", (int)(UserManager.instance.GetMultiplier()*10))
                        .SetEventAttribute("level", UserManager.instance.GetLevel())
                        .SetEventAttribute("exp", UserManager.instance.GetExp())
                        .SetDurable(true)
                        .Send((response) =>
                        {

                        });
                }
            }
            else if (message.Challenge.ShortCode == "guestpartnership")
            {
                // Guest partnerships skip rewards and server stats and only update local guest
                // stats. Here myNotOut is a bool, unlike the int used in the partnership branch.
                var myNotOut = message.Challenge.ScriptData.GetInt(UserManager.instance.userId + "out").HasValue ? false : true;
                // Reads the player's runs and the team total with .Value, so both keys must be
                // present in a guest partnership's data.
                UserManager.instance.UpdateGuestStats_Partnership(message.Challenge.ScriptData.GetInt(UserManager.instance.userId + "runs").Value, message.Challenge.ScriptData.GetInt("totalRuns").Value, myNotOut);
            }
            else if (message.Challenge.ShortCode == "pvp")
            {
                if (UserManager.instance.facebookId != "X")
                {
                    // Unlike the win path, there is no DCWinner test here. A drawn game that has
                    // this player's per-ball list, and no bot, posts the perfect-over and run
                    // stats directly.
                    if (message.Challenge.ScriptData.ContainsKey(UserManager.instance.userId + "scorePerBall") && !message.Challenge.ScriptData.ContainsKey("bot"))
                    {
                        if (message.Challenge.ScriptData.GetIntList(UserManager.instance.userId + "scorePerBall")[5] == 42)
                        {
                            new LogEventRequest().SetEventKey("addPerfectOver")
                                .SetEventAttribute("count", 1)
                                .Send((response) => { });
                        }
                        new LogEventRequest().SetEventKey("addRuns").SetEventAttribute("runs", message.Challenge.ScriptData.GetIntList(UserManager.instance.userId + "scorePerBall")[5]).Send((response) => { });
                    }
                    else
                    {
                        StartCoroutine(CheckRunsAndUpdateData(message.Challenge.ChallengeId));
                    }
                }
                // Here the pvp counter rises only for pvp draws, because partnership draws raise
                // "Partnerships" in their own branch.
                if (PlayerPrefs.GetInt("Pvps") < 8)
                {
                    PlayerPrefs.SetInt("Pvps", PlayerPrefs.GetInt("Pvps") + 1);
                }
            }
        };
        // Server script messages are routed by ExtCode: a stats refresh, maintenance start, and
        // the three friend-invite messages for reject, request and start offline. Any other code
        // is ignored.
        ScriptMessage.Listener += message =>
        {
            if (message.ExtCode == "updateYourData")
            {
                if (UserManager.instance.facebookId != "X")
                {
                    // Stats are refreshed only for logged-in players. Guests keep their local
                    // stats.
                    UserManager.instance.UpdateStats();
                }
            }
            else if (message.ExtCode == "maintenanceStart")
            {
                // StartTime is milliseconds since the Unix epoch. Maintenance is applied and the
                // app reset only if it started less than 15 minutes (900 seconds) ago. Older
                // messages are ignored.
                var startTime = message.Data.GetDouble("StartTime").Value;
                // Converts the epoch milliseconds to a local DateTime, so the subtraction below
                // compares two local times.
                var assignedTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(startTime).ToLocalTime();
                // For example, a StartTime ten minutes old gives 600, which passes, and one twenty
                // minutes old gives 1200, which is ignored. A StartTime in the future gives a
                // negative number and also passes.
                int time = (int)DateTime.Now.Subtract(assignedTime).TotalSeconds;
                if(time < 15 * 60)
                {
                    // The raw millisecond value and the flag are saved to PlayerPrefs before
                    // ApplicationReset is called.
                    PlayerPrefsX.SetDouble("MaintenanceTime", startTime);
                    PlayerPrefs.SetInt("Maintenance", 1);
                    IdleHandler.Instance.ApplicationReset();
                }
            }
            else if (message.ExtCode == "friendPvpReject")
            {
                // A rejection only counts while this client is still waiting on that same friend
                // and has not already paired with them as the PvP opponent.
                if (waitForPvP && message.Data.GetString("Opponent") == friendId)
                {
                    if(message.Data.GetString("Opponent") != PvPManager.Instance.opponentId)
                    {
                        IdleHandler.Instance.StopIdle();
                        // StopCoroutine with a string only stops coroutines started by the same
                        // string name. WaitingOnFriend is started that way in PvP_Friend.
                        StopCoroutine("WaitingOnFriend");

                        // Returns the lobby to idle: the wait ends, the friend preloader closes,
                        // the busy panel shows the rejection, availability is set back to 1 and
                        // both friend ids return to the "X" sentinel.
                        waitForPvP = false;
                        MainMenuScript.Instance.ShowPVPGamesPanel();
                        pvpPreloaderFriend.SetActive(false);
                        MainMenuScript.Instance.ShowFriendBusyPanel("Your friend rejected the match request");
                        UserManager.instance.UpdateAvailableStatus(1);
                        friendId = "X";
                        friendId_Invite = "X";
                    }  
                }
            }
            else if (message.ExtCode == "friendPvpRequest")
            {
                // Both friends may have invited each other. The side whose own requestTime is
                // later than the other's RequestTime creates the challenge. The other side waits
                // idle for it to arrive.
                if (waitForPvP && message.Data.GetString("Opponent") == friendId)
                {
                    // Stopping WaitingOnFriend keeps it from clearing waitForPvP and showing the
                    // start-now button once the handshake has moved on.
                    StopCoroutine("WaitingOnFriend");
                    IdleHandler.Instance.StopIdle();
                    // friendRequestTime is the other side's RequestTime. If it is null, this side
                    // never creates the challenge and only waits.
                    long? friendRequestTime = message.Data.GetLong("RequestTime");
                    // For example, if this side invited at 5000 ms and the friend's message
                    // carries 4200, then 5000 > 4200 and this client creates the challenge. The
                    // friend compares 4200 with 5000 and waits. Equal times make both sides wait.
                    if (friendRequestTime != null && requestTime > friendRequestTime)
                    {
                        Debug.Log(" ************** \n **************** Start from ScriptMessage **************** \n *****************");
                        StartFriendPvP();
                    }
                    else
                    {
                        // The waiting side starts an idle timer with the value 7 and attaches
                        // WasWaitingForPvpStart as its timeout handler. The invite panel is hidden
                        // because the running handshake, not the player, answers this request.
                        IdleHandler.Instance.StartIdle(7);
                        IdleHandler.Instance.IdleTimeout += IdleHandler.Instance.WasWaitingForPvpStart;
                        incomingInvite.SetActive(false);
                    }
                }
                else
                {
                    // A new invite is shown only when no invite is already on screen and the
                    // player is marked available. Otherwise the sender is told to start offline.
                    if (!incomingInvite.activeSelf && UserManager.instance.available)
                    {
                        // Open clear-history confirmations and the friend-busy panel are closed
                        // before the invite is shown.
                        if (clearConfirm1.activeSelf)
                        {
                            clearConfirm1.SetActive(false);
                        }
                        if (clearConfirm2.activeSelf)
                        {
                            clearConfirm2.SetActive(false);
                        }
                        if (MainMenuScript.Instance.friendBusyPanel.activeSelf)
                        {
                            MainMenuScript.Instance.friendBusyPanel.SetActive(false);
                        }
                        // The 50x50 profile picture is loaded asynchronously and may arrive after
                        // the invite panel is already shown.
                        Facebook.Unity.FB.API(message.Data.GetString("FbId") + "/picture?width=" + 50 + "&height=" + 50, Facebook.Unity.HttpMethod.GET, (result) =>
                        {
                            // Builds a sprite covering the whole downloaded texture with a centred
                            // pivot and puts it on the invite panel.
                            invitePicture.sprite = Sprite.Create(result.Texture, new Rect(0, 0, result.Texture.width, result.Texture.height), new Vector2(0.5f, 0.5f));
                        });
                        // The sender's id and name are kept for AcceptChallenge and
                        // DeclineChallenge, which act on this invite after the message is gone.
                        friendId_Invite = message.Data.GetString("Opponent");
                        friendName_Invite = message.Data.GetString("Name");
                        incomingInviteText.text = friendName_Invite + " is challenging you to a Head to Head game. Accept?";
                        incomingInvite.SetActive(true);
                        // Started by name so that AcceptChallenge and DeclineChallenge can stop it
                        // with StopCoroutine("FriendWaitingForReply").
                        StartCoroutine("FriendWaitingForReply");

                        // Stored for comparison in AcceptChallenge. .Value throws if the sender
                        // left out RequestTime.
                        incomingRequestTime = message.Data.GetLong("RequestTime").Value;
                    }
                    else
                    {
                        // The sender receives this as a startOffline script message. Its handler
                        // starts an offline match against this player only if its friend preloader
                        // is still up.
                        new LogEventRequest().SetEventKey("sendStartOffline").SetEventAttribute("ID", message.Data.GetString("Opponent")).Send((sendResponse) => { });
                    }
                }
            }
            else if (message.ExtCode == "startOffline")
            {
                // Offline fallback only applies while the friend preloader is still showing for
                // that friend.
                if (message.Data.GetString("Opponent") == friendId && pvpPreloaderFriend.activeSelf)
                {
                    // Starts a match with the friend's recorded data when the friend cannot take a
                    // live game.
                    StartPvpOffline_Friend();
                }
            }
        };
        // Connection changes are only logged here. A reconnect during a search does not resend any
        // request.
        GS.GameSparksAvailable += connected =>
        {
            if (connected && waitForPvP)
            {
                Debug.Log(" *********** RECONNECTED ************");
            }
            else if (!connected)
            {
                Debug.Log(" *********** NOT CONNECTED ************");
            }
        };
    }

    /// <summary>
    /// Fallback for when the end message has no scorePerBall. After 2 seconds the challenge is
    /// fetched again and the same perfect-over and run stats are posted, skipping bot and DCWinner
    /// games.
    /// </summary>
    IEnumerator CheckRunsAndUpdateData(string challengeId)
    {
        // If the per-ball key is still missing after this second read, nothing is posted and no
        // further attempt is made.
        yield return new WaitForSeconds(2f);
        new GetChallengeRequest().SetChallengeInstanceId(challengeId).Send((response) =>
        {
            if (response.Challenge.ScriptData.ContainsKey(UserManager.instance.userId + "scorePerBall") && !response.Challenge.ScriptData.ContainsKey("bot"))
            {
                if (response.Challenge.ScriptData.GetString("DCWinner") != null)
                {
                    return;
                }
                if (response.Challenge.ScriptData.GetIntList(UserManager.instance.userId + "scorePerBall")[5] == 42)
                {
                    new LogEventRequest().SetEventKey("addPerfectOver")
                        .SetEventAttribute("count", 1)
                        .Send((response2) => { });
                }
                new LogEventRequest().SetEventKey("addRuns").SetEventAttribute("runs", response.Challenge.ScriptData.GetIntList(UserManager.instance.userId + "scorePerBall")[5]).Send((response2) => { });
            }
        });
    }
    /// <summary>
    /// Guest partnership challenges joined this session are destroyed on the server. The list is
    /// cleared right away, so the durable requests are queued but not tracked afterwards. It is
    /// called on quit.
    /// </summary>
    public void KillGuestPartnerhips()
    {
        foreach(string challengeId in guest_Partnerships)
        {
            // Each id gets its own durable destroyChallenge event, so GameSparks keeps the
            // requests even if they cannot be sent now.
            new LogEventRequest()
                .SetEventKey("destroyChallenge")
                .SetEventAttribute("ID", challengeId)
                .SetDurable(true)
                .Send((response) =>
                {
                });
        }
        guest_Partnerships.Clear();
    }

    /// <summary>
    /// Routes the chosen game type and opponent type. Random starts matchmaking at once. Friend
    /// first loads the friends list and shows the matching picker.
    /// </summary>
    public void StartGame()
    {
        // Only GameType.Partnership takes this branch. Every other game type goes to the pvp
        // routes below.
        if(currentGameType == GameType.Partnership)
        {
            if(currentOpponentType == OpponentType.Random)
            {
                MainMenuScript.Instance.HideSelectGameTypeScreen();
                PartnershipChallenge_Random();
            }
            else
            {
                // The friend lists are requested before the picker panel opens, so the panel may
                // show before the list has loaded.
                FriendManager.Instance.GetFriends();
                MainMenuScript.Instance.ShowFriendsPanel_Partnership();
            }
        }
        else
        {
            if (currentOpponentType == OpponentType.Random)
            {
                MainMenuScript.Instance.HideSelectGameTypeScreen();
                MainMenuScript.Instance.HidePVPGamesPanel();
                PvP_Random();
            }
            else
            {
                FriendManager.Instance.GetFriendsPvP();
                MainMenuScript.Instance.ShowFriendsPanel_Pvp();
            }
        }
    }

    /// <summary>
    /// Tries to join an open public partnership. If no slot is found, a new one is created through
    /// PartnerhipFirstTurn.
    /// </summary>
    public void PartnershipChallenge_Random()
    {
        // Marks the player as not available while searching. The cancel and reject paths send 1
        // when the player is back in the lobby, and incoming invites are only shown while
        // available is true.
        UserManager.instance.UpdateAvailableStatus(0);
        partnershipPreloader.SetActive(true);
        MainMenuScript.Instance.HidePartnershipGamesPanel();
        MainMenuScript.currentMenu = "None";
        MainMenuScript.Instance.sidePanelParent.SetActive(false);
        AudioManager.Instance.StopBackgroundScore();
        // Lists public partnerships with the current short code. The loop below picks the first
        // one with an open slot.
        new FindChallengeRequest().SetShortCode(new List<string>() { partnershipCode }).SetAccessType("PUBLIC").Send((response) =>
        {
            // An empty challengeId after the loop means no usable challenge was found, and a new
            // one is made through PartnerhipFirstTurn.
            string challengeId = string.Empty;
            GameSparks.Api.Responses.FindChallengeResponse._Challenge Challenge = null;
            // The first challenge with at most one accepted player is taken. If someone accepted,
            // it must be the challenger alone. Challenges where this player is marked "dead" are
            // skipped.
            foreach (var cha in response.ChallengeInstances)
            {
                if (cha.Accepted == null || new List<GameSparks.Api.Responses.FindChallengeResponse._Challenge._PlayerDetail>(cha.Accepted).Count == 1)
                {
                    if (cha.Accepted != null && new List<GameSparks.Api.Responses.FindChallengeResponse._Challenge._PlayerDetail>(cha.Accepted)[0].Id == cha.Challenger.Id)
                    {
                        if (cha.ScriptData.ContainsKey(UserManager.instance.userId + "dead") && cha.ScriptData.GetString(UserManager.instance.userId + "dead") != null)
                        {
                            continue;
                        }
                        challengeId = cha.ChallengeId;
                        Challenge = cha;
                        break;
                    }
                }
            }
            if (challengeId != string.Empty)
            {
                // Joining is followed by a fresh read of the challenge, because another player may
                // have filled the slot between the search and the join.
                new JoinChallengeRequest().SetChallengeInstanceId(challengeId).Send((joinResponse) => {
                    if (!joinResponse.HasErrors)
                    {
                        new GetChallengeRequest().SetChallengeInstanceId(challengeId).Send((challengeResponse) => {
                            if (challengeResponse.HasErrors)
                            {
                                // A failed lookup or join restarts the whole search. There is no
                                // retry limit, so repeated errors keep sending requests.
                                PartnershipChallenge_Random();
                            }
                            else
                            {
                                var details = new List<GetChallengeResponse._Challenge._PlayerDetail>(challengeResponse.Challenge.Accepted);
                                // After joining, the Accepted list is expected to hold two
                                // players. If neither is this player, someone else took the slot,
                                // so the search runs again.
                                if (details[0].Id != UserManager.instance.userId && details[1].Id != UserManager.instance.userId)
                                {
                                    PartnershipChallenge_Random();
                                }
                                else
                                {
                                    if(UserManager.instance.facebookId == "X")
                                    {
                                        // Guest joins are recorded so KillGuestPartnerhips can
                                        // destroy them on quit.
                                        guest_Partnerships.Add(challengeId);
                                    }
                                    // The row is filled from the search result held in Challenge,
                                    // not from the fresh read, so run totals are as they were when
                                    // the search ran.
                                    GameObject game = Instantiate(partnershipPrefab_YourTurn);
                                    game.transform.SetParent(newPartnershipGameHolder.transform, false);
                                    game.transform.localScale = Vector3.one;
                                    var refer = game.GetComponent<PartnershipGame>();
                                    refer.challengeInstanceId = Challenge.ChallengeId;
                                    if (Challenge.ScriptData.GetInt("totalRuns").HasValue)
                                    {
                                        refer.SetTotalRuns(Challenge.ScriptData.GetInt("totalRuns").Value);    
                                    }
                                    // The joining player has not played yet, so their runs, turns
                                    // and runs list start empty.
                                    refer.myTotalRuns = 0;
                                    refer.myTotalTurns = 0;
                                    // The partner's Facebook id comes from the "FB" external id
                                    // when present. "X" marks a partner without one, the same
                                    // sentinel this class uses for guests.
                                    if (Challenge.Challenger.ExternalIds != null && Challenge.Challenger.ExternalIds.ContainsKey("FB") && Challenge.Challenger.ExternalIds.GetString("FB") != null)
                                    {
                                        refer.facebookID = Challenge.Challenger.ExternalIds.GetString("FB").ToString();
                                    }
                                    else
                                    {
                                        refer.facebookID = "X";
                                    }
                                    refer.partnerName = Challenge.Challenger.Name;
                                    refer.id = Challenge.Challenger.Id;
                                    // These .Value calls assume the challenger has already played
                                    // a turn that wrote runs and turns. They throw otherwise.
                                    refer.partnerTotalRuns = Challenge.ScriptData.GetInt(Challenge.Challenger.Id + "runs").Value;
                                    refer.partnerTotalTurns = Challenge.ScriptData.GetInt(Challenge.Challenger.Id + "turns").Value;
                                    refer.myRunsSet = new List<int>();
                                    refer.partnerRunsSet = Challenge.ScriptData.GetIntList(Challenge.Challenger.Id + "runsSet");
                                    refer.SetUI();
                                    // Marked accepted because the join has already gone through.
                                    // Received invites listed by GetPartnerships are created with
                                    // isAccepted false instead.
                                    refer.isAccepted = true;
                                    partnershipPreloader.SetActive(false);
                                    game.GetComponent<PartnershipGame>().StartTurn();
                                }
                                
                            }
                        });
                    }
                    else
                    {
                        PartnershipChallenge_Random();
                    }
                });
            }
            else
            {
                // No open slot was found, so PartnerhipFirstTurn creates a new partnership for
                // this player.
                PartnerhipFirstTurn.Instance.PartnershipChallenge_Random();
            }
        });
    }
    /// <summary>
    /// The bot's join is sent with a generated bot name and a random opening score. Random.Range
    /// with ints excludes the upper bound, so runs fall in 10 to 16.
    /// </summary>
    public void InitiateBotPartnershipCountdown(string id)
    {
        // Sent for the challenge id passed in. The empty callback means the result is not checked.
        new LogEventRequest()
                .SetEventKey("botPartnershipJoin")
                .SetEventAttribute("challengeID", id)
                .SetEventAttribute("bot", BotPvp.Instance.GenerateBotName())
                .SetEventAttribute("runs", UnityEngine.Random.Range(10, 17))
                .Send((response) => {
                });
    }
    public void InitiateBotTurnCountdown(string id, int turns)
    {
        // The bot takes a turn worth 3 to 13 runs (int Range excludes 14). The turns argument is
        // not used.
        int runs = UnityEngine.Random.Range(3, 14);
        new LogEventRequest()
                .SetEventKey("botPartnershipTakeTurn")
                .SetEventAttribute("challengeID", id)
                .SetEventAttribute("runs", runs)
                .Send((response) => {

                });
    }

    /// <summary>
    /// Starts a partnership with chosen friends. The lobby is prepared as in the random path, the
    /// chat icon is hidden, and the ids and name go straight to PartnerhipFirstTurn.
    /// </summary>
    public void PartnershipChallenge_Friend(List<string> userIds, string name)
    {
        AnalyticsManager.Instance.LogEvent("Partnership Challenge", "Friend");
        partnershipPreloader.SetActive(true);
        MainMenuScript.Instance.HidePartnershipGamesPanel();
        MainMenuScript.currentMenu = "None";
        MainMenuScript.Instance.sidePanelParent.SetActive(false);
        UserManager.instance.UpdateAvailableStatus(0);
        AudioManager.Instance.StopBackgroundScore();
        ChatsManager.Instance.HideIcon();

        PartnerhipFirstTurn.Instance.PartnershipChallenge_Friend(userIds, name);
        // The preloader is hidden right after the hand-off, so it only shows while
        // PartnershipChallenge_Friend runs synchronously.
        partnershipPreloader.SetActive(false);
    }

    public void PvP_Random()
    {
        // Availability is only changed when it is currently set, so a repeat search does not send
        // the status again.
        if (UserManager.instance.available)
        {
            UserManager.instance.UpdateAvailableStatus(0);
        }
        AudioManager.Instance.StopBackgroundScore();
        ChatsManager.Instance.HideIcon();
        // Stopping before starting keeps a repeat call from running two bot fallback timers at
        // once.
        StopCoroutine("PvpWaiting");
        // PvpWaiting fires at 8 seconds, 2 seconds longer than the 6-second response window asked
        // of matchmaking. A match that arrives inside the window stops it first. Otherwise it
        // creates a bot game.
        StartCoroutine("PvpWaiting");
        AudioManager.Instance.StartFindingMatch();
        // Guests and logged-in players are matched in separate groups.
        var matchGroup = "";
        if (UserManager.instance.facebookId == "X")
        {
            matchGroup = "Guest";
        }
        else
        {
            matchGroup = "Active";
        }
        pvpPreloader.SetActive(true);
        MainMenuScript.Instance.HidePVPGamesPanel();
        MainMenuScript.currentMenu = "None";
        MainMenuScript.Instance.sidePanelParent.SetActive(false);
        if (GS.Authenticated && GS.Available)
        {
            // waitForPvP is set before sending. A cancel or the bot fallback clears it, and the
            // callbacks check it so a late match result is ignored.
            waitForPvP = true;
            // All players are sent with skill 0, so players within a match group are not told
            // apart by skill.
            new FindMatchRequest()
                .SetMatchShortCode("pvpmatch")
                .SetMatchGroup(matchGroup)
                .SetSkill(0)
                .SetMaxResponseTimeInSeconds(6)
                .Send((response) => {
                    if (!response.HasErrors)
                    {
                        if (waitForPvP)
                        {
                            // A match answer stops the bot fallback before the opponent list is
                            // read.
                            StopCoroutine("PvpWaiting");
                            var opponents = new List<FindMatchResponse._Player>(response.Opponents);
                            if (opponents.Count > 0)
                            {
                                // Only the first opponent is used. PvPManager keeps the id, and
                                // the friendPvpReject handler compares against it.
                                string opponent = opponents[0].Id;
                                PvPManager.Instance.opponentId = opponent;
                                // The body of the getData response is not read. The reply only
                                // gates the step that creates the challenge.
                                new LogEventRequest().SetEventKey("getData").SetEventAttribute("playerid", opponent).Send((response2) =>
                                {
                                    // Both matched clients get this response. Only the one whose
                                    // opponent id sorts lower than its own (ordinal CompareTo)
                                    // creates the challenge, so exactly one challenge is made per
                                    // match.
                                    if (opponent.CompareTo(UserManager.instance.userId) < 0)
                                    {
                                        // A public two-player challenge that starts on its own
                                        // once both players are in, with an end time one hour from
                                        // now.
                                        new CreateChallengeRequest()
                                            .SetChallengeShortCode("pvp")
                                            .SetMaxPlayers(2)
                                            .SetAccessType("PUBLIC")
                                            .SetAutoStartJoinedChallengeOnMaxPlayers(true)
                                            .SetEndTime(DateTime.Now.AddHours(1))
                                            .Send((challengeResponse) =>
                                            {
                                                if (!challengeResponse.HasErrors)
                                                {
                                                    // Sends the new challenge id, the opponent as
                                                    // Player2 and the question count to the server's
                                                    // pvpInit event. Only the creating client stops the
                                                    // finding-match audio in this callback.
                                                    new LogEventRequest()
                                                        .SetEventKey("pvpInit")
                                                        .SetEventAttribute("ChallengeID", challengeResponse.ChallengeInstanceId)
                                                        .SetEventAttribute("Player2", opponent)
                                                        .SetEventAttribute("MaxQuestionCount", QuestionManager.Instance.GetMaxQuestions())
                                                        .Send((sendResponse) =>
                                                        {
                                                            AudioManager.Instance.StopFindingMatch();
                                                        });
                                                }
                                            });
                                    }
                                });
                            }
                        }
                    }
                });
        }
        else
        {
            // If not connected, this waits for a reconnect rather than failing at once.
            StartCoroutine(PvpRandomDisconnect());
        }
    }

    /// <summary>
    /// Waits up to 5 one-second ticks for GameSparks to become authenticated and available, then
    /// retries PvP_Random. Otherwise it resets the matchmaking UI as a disconnection.
    /// </summary>
    IEnumerator PvpRandomDisconnect()
    {
        int tryOut = 5;
        while(tryOut > 0 && (!GS.Authenticated || !GS.Available))
        {
            yield return new WaitForSeconds(1);
            tryOut--;
        }
        if (GS.Authenticated && GS.Available)
        {
            PvP_Random();
        }
        else
        {
            // Mirrors the reset in CancelPvP, but reports through IdleHandler's disconnection
            // handling and does not restore the available status.
            waitForPvP = false;
            StopCoroutine("PvpWaiting");
            MainMenuScript.currentMenu = "PvpLobby";
            IdleHandler.Instance.HandlePvpDisconnection();
            ClipScript.Instance.HideFreezeFrame();
            PvPManager.Instance.pvpAnimator.SetTrigger("Reset");
            PvPManager.Instance.view.SetActive(false);
            MainMenuScript.Instance.sidePanelParent.SetActive(true);
            AudioManager.Instance.StopFindingMatch();
            pvpPreloader.SetActive(false);
        }
    }

    public void CancelPvP()
    {
        // The fallback timer is stopped and the menu is restored even when no search is active.
        // Only the waiting state below is conditional.
        AnalyticsManager.Instance.LogEvent("Cancel Finding Match", "Cancel");
        StopCoroutine("PvpWaiting");
        MainMenuScript.currentMenu = "PvpLobby";
        MainMenuScript.Instance.sidePanelParent.SetActive(true);
        ChatsManager.Instance.ShowIcon();
        // The rest of the reset, including making the player available again, runs only if a
        // search was still active.
        if (waitForPvP)
        {
            waitForPvP = false;
            UserManager.instance.UpdateAvailableStatus(1);
            pvpPreloader.SetActive(false);
            ClipScript.Instance.HideFreezeFrame();
            PvPManager.Instance.pvpAnimator.SetTrigger("Reset");
            PvPManager.Instance.view.SetActive(false);
            MainMenuScript.Instance.ShowPVPGamesPanel();
            AudioManager.Instance.StopFindingMatch();
            AudioManager.Instance.PlayBackgroundScore();
        }
    }

    //Opponents waiting time
    IEnumerator PvpWaiting()
    {
        // Bot fallback for random matchmaking. After 8 seconds, if the search is still running, a
        // challenge is created and handed to BotPvp.
        yield return new WaitForSeconds(8);
        if (waitForPvP)
        {
            while (!GS.Available || !GS.Authenticated) yield return null;
            new CreateChallengeRequest()
            .SetChallengeShortCode("pvp")
            .SetMaxPlayers(2)
            .SetAccessType("PUBLIC")
            .SetAutoStartJoinedChallengeOnMaxPlayers(true)
            .SetEndTime(DateTime.Now.AddHours(1))
            .Send((challengeResponse) =>
            {
                if (!challengeResponse.HasErrors)
                {
                    // waitForPvP is checked again, because a real match may have arrived while the
                    // create request was in flight.
                    if (waitForPvP)
                    {
                        // Clearing waitForPvP first makes any later matchmaking callback ignore
                        // its result. BotPvp then runs the match on the new challenge.
                        waitForPvP = false;
                        BotPvp.Instance.challengeInstanceId = challengeResponse.ChallengeInstanceId;
                        BotPvp.Instance.PvpInit(true);
                        AudioManager.Instance.StopFindingMatch();
                    }
                }
            });
        }
    }
    
    /// <summary>
    /// Sends a PvP invite to friend[0]. The list must not be empty. requestTime is milliseconds
    /// since the Unix epoch and is used to decide which side creates the challenge when both invite
    /// each other.
    /// </summary>
    public void PvP_Friend(List<string> friend)
    {
        AudioManager.Instance.StopBackgroundScore();
        AudioManager.Instance.StartFindingMatch();
        pvpPreloaderFriend.SetActive(true);
        MainMenuScript.Instance.HidePVPGamesPanel();
        MainMenuScript.Instance.sidePanelParent.SetActive(false);
        MainMenuScript.currentMenu = "None";
        if (UserManager.instance.available)
        {
            UserManager.instance.UpdateAvailableStatus(0);
        }
        // request time calculation
        var time1 = DateTime.UtcNow;
        var time = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        requestTime = (long)time1.Subtract(time).TotalMilliseconds;
        // Resetting the opponent id to "X" lets the friendPvpReject handler's comparison pass for
        // this friend, since the rejected id cannot equal "X".
        PvPManager.Instance.opponentId = "X";

        MainMenuScript.Instance.HideFriendsPanel_Pvp();
        MainMenuScript.Instance.HideSelectGameTypeScreen();
        startNowButton.SetActive(false);
        // Only the first id in the list is invited. Any further entries are ignored.
        friendId = friend[0];
        // Set before the request is sent, so a fast reply from the friend already finds this
        // client waiting.
        waitForPvP = true;
        new LogEventRequest().SetEventKey("sendPvpRequest").SetEventAttribute("ID", friend[0]).SetEventAttribute("RequestTime", requestTime).Send((sendResponse) => { });
        // Started by name so the friendPvpReject and friendPvpRequest handlers can stop it.
        StartCoroutine("WaitingOnFriend");
    }

    /// <summary>
    /// Creates the shared pvp challenge with friendId as Player2. An idle timer of 6 covers the
    /// wait for the game to start.
    /// </summary>
    public void StartFriendPvP()
    {
        IdleHandler.Instance.StartIdle(6);
        IdleHandler.Instance.IdleTimeout += IdleHandler.Instance.WasWaitingForPvpStart;
        // Same public, two-player, auto-starting challenge as random matchmaking, created here by
        // the side chosen by the timestamp comparison.
        new CreateChallengeRequest()
            .SetChallengeShortCode("pvp")
            .SetMaxPlayers(2)
            .SetAccessType("PUBLIC")
            .SetAutoStartJoinedChallengeOnMaxPlayers(true)
            .SetEndTime(DateTime.Now.AddHours(1))
            .Send((challengeResponse) =>
            {
                if (!challengeResponse.HasErrors)
                {
                    new LogEventRequest()
                        .SetEventKey("pvpInit")
                        .SetEventAttribute("ChallengeID", challengeResponse.ChallengeInstanceId)
                        .SetEventAttribute("Player2", friendId)
                        .SetEventAttribute("MaxQuestionCount", QuestionManager.Instance.GetMaxQuestions())
                        .Send((sendResponse) =>
                        {
                            // The friend preloader is hidden only after pvpInit answers. A failed
                            // challenge creation leaves it showing.
                            pvpPreloaderFriend.SetActive(false);

                        });
                }
            });
    }
    /// <summary>
    /// After 8 seconds without a reply, the wait stops and the start-now button appears.
    /// </summary>
    IEnumerator WaitingOnFriend()
    {
        yield return new WaitForSeconds(8);
        // After this, a late friendPvpRequest from the same friend no longer matches the waiting
        // branch and is handled as a new invite. A late startOffline still works while the friend
        // preloader is up.
        waitForPvP = false;
        startNowButton.SetActive(true);
    }
    /// <summary>
    /// Starts a friend match against a non-responding friend. Opponent details come from the active
    /// friend entry if there is one, otherwise from the open profile view.
    /// </summary>
    public void StartPvpOffline_Friend()
    {
        MainMenuScript.currentMenu = "None";
        pvpPreloaderFriend.SetActive(false);
        MainMenuScript.Instance.HidePVPGamesPanel();
        MainMenuScript.Instance.sidePanelParent.SetActive(false);
        if(FriendEntryPvP.activeInstance != null)
        {
            // The friend row's name, Facebook id and picture are used together with friendId as
            // the opponent id.
            PvpChallenge_Send.Instance.PvpInit(FriendEntryPvP.activeInstance.userName, FriendEntryPvP.activeInstance.facebookId, FriendEntryPvP.activeInstance.profilePicture.sprite, friendId);
        }
        else
        {
            // Without an active friend row, every value, including the player id, comes from the
            // open profile view.
            PvpChallenge_Send.Instance.PvpInit(ProfileView.Instance.userNameLabel.text, ProfileView.Instance.facebookId, ProfileView.Instance.profilePicture.sprite, ProfileView.Instance.playerid);
        }
    }

    /// <summary>
    /// Accepting closes every menu panel, then decides who creates the challenge by comparing
    /// timestamps.
    /// </summary>
    public void AcceptChallenge()
    {
        var time1 = DateTime.UtcNow;
        var time = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        // A fresh timestamp for the moment of accepting, compared below with the inviter's
        // RequestTime.
        requestTime = (long)time1.Subtract(time).TotalMilliseconds;
        AudioManager.Instance.StopBackgroundScore();
        // Stops the 6-second auto-hide so the panel is not closed in the middle of the accept.
        StopCoroutine("FriendWaitingForReply");
        UserManager.instance.UpdateAvailableStatus(0);
        pvpPreloaderFriend_Loading.SetActive(true);
        MainMenuScript.Instance.HidePVPGamesPanel();
        if (MainMenuScript.Instance.sidePanelOpen)
        {
            MainMenuScript.Instance.ToggleSidePanel();
        }
        if (ProfileView.Instance.view.activeSelf)
        {
            ProfileView.Instance.Close();
        }
        if (LeaderboardScript.Instance.leaderboadPanel.activeSelf)
        {
            LeaderboardScript.Instance.CloseLeaderboard();
        }
        if (MainMenuScript.Instance.creditsPanel.activeSelf)
        {
            MainMenuScript.Instance.CloseCredits();
        }
        if (MainMenuScript.Instance.settingsPanel.activeSelf)
        {
            MainMenuScript.Instance.settingsPanel.SetActive(false);
        }
        MainMenuScript.currentMenu = "None";
        // If this side's time is earlier than the inviter's, a counter request is sent. The
        // inviter's client then sees a later requestTime than this one and creates the challenge.
        if (requestTime < incomingRequestTime)
        {
            new LogEventRequest().SetEventKey("sendPvpRequest").SetEventAttribute("ID", friendId_Invite).SetEventAttribute("RequestTime", requestTime).Send((sendResponse) => { });
        }
        // Set so the friend handlers treat incoming messages as part of this handshake.
        waitForPvP = true;
        // Closes the invite and any pvp summary, animations, chat and partnership panels that
        // could be over the lobby, and leaves the pvp games panel showing.
        incomingInvite.SetActive(false);
        PvPManager.Instance.summaryBG.SetActive(false);
        ClipScript.Instance.HideFreezeFrame();
        PvPManager.Instance.pvpAnimator.SetTrigger("Reset");
        PartnershipSummary.Instance.animator.SetTrigger("Reset");
        PvPManager.Instance.disableView();
        ChatsManager.Instance.CloseChatInterface();
        MainMenuScript.Instance.ShowPVPGamesPanel();
        MainMenuScript.Instance.HidePartnershipGamesPanel();
        MainMenuScript.currentMenu = "None";

        // The same comparison decides the local role: wait idle for the challenge, or create it
        // now as the later side.
        if (requestTime < incomingRequestTime)
        {
            // The waiting side starts an idle timer with the value 5, attached to
            // WasWaitingForPvpStart, while the inviter creates the challenge.
            IdleHandler.Instance.StartIdle(5);
            IdleHandler.Instance.IdleTimeout += IdleHandler.Instance.WasWaitingForPvpStart;
        }
        else
        {
            Debug.Log(" ************** \n **************** Start from AcceptChallenge **************** \n *****************");
            // StartFriendPvP sends friendId as Player2, so it has to hold the inviter's id before
            // the call.
            friendId = friendId_Invite;
            StartFriendPvP();
        }
        AnalyticsManager.Instance.LogEvent("Online Challenge", "Accept");
    }
    /// <summary>
    /// Turns down the invite on screen: the auto-hide timer stops, rejectFriendPvp is sent for the
    /// inviter, and the invite state is cleared so a new friendPvpRequest can show again.
    /// </summary>
    public void DeclineChallenge()
    {
        StopCoroutine("FriendWaitingForReply");
        new LogEventRequest().SetEventKey("rejectFriendPvp").SetEventAttribute("ID", friendId_Invite).Send((sendResponse) => { });
        incomingInvite.SetActive(false);
        friendId = "X";
        friendId_Invite = "X";
        // Clearing the stored time means a later accept does not compare against this invite.
        incomingRequestTime = 0;
        AnalyticsManager.Instance.LogEvent("Online Challenge", "Declined");
    }
    /// <summary>
    /// An unanswered invite disappears after 6 seconds.
    /// </summary>
    IEnumerator FriendWaitingForReply()
    {
        yield return new WaitForSeconds(6);
        // Only the panel is hidden. friendId_Invite and incomingRequestTime keep their values
        // until the next invite or decline.
        incomingInvite.SetActive(false);
    }

    /// <summary>
    /// Rebuilds the partnership lobby from three async lists. partnershipLoading starts at 3 and
    /// each list decrements it, so a refresh is refused until all three have answered.
    /// </summary>
    public void GetPartnerships()
    {
        // While disconnected, nothing is cleared and the disconnection handler takes over.
        if (!GS.Available || !GS.Authenticated)
        {
            IdleHandler.Instance.HandlePartnershipDisconnection();
            return;
        }
        // A refresh still in flight leaves the counter above zero, so this call is dropped rather
        // than queued.
        if (partnershipLoading != 0)
        {
            return;
        }
        partnershipLoading = 3;
        // Every tracked row is destroyed before the new requests go out, so the lobby is empty
        // until the callbacks refill it.
        for (int i = 0; i < runningGames_YourTurn.Count; i++)
        {
            Destroy(runningGames_YourTurn[i]);
        }
        runningGames_YourTurn.Clear();
        for (int i = 0; i < runningGames_TheirTurn.Count; i++)
        {
            Destroy(runningGames_TheirTurn[i]);
        }
        runningGames_TheirTurn.Clear();
        for (int i = 0; i < completedGames.Count; i++)
        {
            Destroy(completedGames[i]);
        }
        completedGames.Clear();
        for (int i = 0; i < gameInvites.Count; i++)
        {
            Destroy(gameInvites[i]);
        }
        gameInvites.Clear();

        int count = 0;
        // yourturn is shared by the received and running callbacks. Whichever answers second sees
        // both sets of rows when it decides whether runningGrid_YourTurn is shown.
        int yourturn = 0;
        int theirturn = 0;
        // For logged-in players, timeNow is two days ago. Games whose last turn or end time is
        // older than that are expired or hidden. For guests, now keeps the value set in Start.
        if (UserManager.instance.facebookId != "X")
        {
            now = DateTime.UtcNow.Subtract(TimeSpan.FromDays(2));
        }
        var time = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        // For a logged-in player this is the current time minus 172,800,000 ms, which is two days.
        // Games with an earlier lastTurnTime or endTime fall before the cutoff.
        double timeNow = now.Subtract(time).TotalMilliseconds;
        // Invites waiting for this player, up to 50 rows.
        new ListChallengeRequest().SetShortCode(partnershipCode).SetState("RECEIVED").SetEntryCount(50).Send((response) => {
            int shownCount = 0;
            foreach (var challenge in response.ChallengeInstances)
            {
                // A received invite whose last turn is older than the cutoff is ended on the
                // server (logged-in only) and not shown.
                if (challenge.ScriptData.GetDouble("lastTurnTime").HasValue)
                {
                    if (timeNow > challenge.ScriptData.GetDouble("lastTurnTime").Value)
                    {
                        if(UserManager.instance.facebookId != "X")
                        {
                            // Ends the stale invite on the server with isAccepted set to
                            // "accepted". The response is not checked.
                            new LogEventRequest()
                                .SetEventKey("endPartnership")
                                .SetEventAttribute("challengeID", challenge.ChallengeId)
                                .SetEventAttribute("isAccepted", "accepted")
                                .Send((response2) =>
                                {
                                    
                                });
                        }
                        continue;
                    }
                }
                yourturn++;
                shownCount++;
                GameObject game = Instantiate(partnershipPrefab_YourTurn);
                game.transform.SetParent(runningGrid_YourTurn.transform, false);
                game.transform.localScale = Vector3.one;

                var refer = game.GetComponent<PartnershipGame>();

                // An invite has not been accepted yet, so its row is marked unaccepted, unlike the
                // running rows below.
                refer.isAccepted = false;

                refer.challengeInstanceId = challenge.ChallengeId;
                if (challenge.ScriptData.GetInt("totalRuns").HasValue)
                {
                    refer.SetTotalRuns(challenge.ScriptData.GetInt("totalRuns").Value);
                }
                refer.myTotalRuns = 0;
                refer.myTotalTurns = 0;
                if (challenge.Challenger.ExternalIds != null && challenge.Challenger.ExternalIds.ContainsKey("FB") && challenge.Challenger.ExternalIds.GetString("FB") != null)
                {
                    refer.facebookID = challenge.Challenger.ExternalIds.GetString("FB").ToString();
                }
                else
                {
                    refer.facebookID = "X";
                }
                refer.partnerName = challenge.Challenger.Name;

                // The partner's runs, turns and level are set only when their keys exist.
                // Otherwise the prefab's own defaults stay.
                if (challenge.ScriptData.GetInt(challenge.Challenger.Id + "runs").HasValue)
                {
                    refer.partnerTotalRuns = challenge.ScriptData.GetInt(challenge.Challenger.Id + "runs").Value;
                }
                if (challenge.ScriptData.GetInt(challenge.Challenger.Id + "turns").HasValue)
                {
                    refer.partnerTotalTurns = challenge.ScriptData.GetInt(challenge.Challenger.Id + "turns").Value;
                }
                refer.id = challenge.Challenger.Id;
                refer.myRunsSet = new List<int>();
                refer.partnerRunsSet = challenge.ScriptData.GetIntList(challenge.Challenger.Id + "runsSet");
                if (challenge.ScriptData.GetInt(challenge.Challenger.Id + "level").HasValue)
                {
                    refer.level = challenge.ScriptData.GetInt(challenge.Challenger.Id + "level").Value;
                }
                // Received invites are tracked in gameInvites rather than the your-turn list, so
                // the next refresh destroys them through that list.
                gameInvites.Add(game);
            }
            if (yourturn > 0)
            {
                runningGrid_YourTurn.SetActive(true);
            }
            else
            {
                runningGrid_YourTurn.SetActive(false);
            }
            count += shownCount;
            partnershipLoading--;
        });
        // Running games and issued games with no partner yet, up to 50 rows.
        new ListChallengeRequest()
                .SetShortCode(partnershipCode)
                .SetStates(new List<string>() { "RUNNING", "ISSUED" })
                .SetEntryCount(50)
                .Send((response) => {
                    int shownCount = 0;
                    foreach (var challenge in response.ChallengeInstances)
                    {
                        // Challenges without totalRuns have no first turn yet and are skipped.
                        if (challenge.ScriptData == null || !challenge.ScriptData.GetInt("totalRuns").HasValue)
                        {
                            continue;
                        }
                        if (challenge.ScriptData.GetDouble("lastTurnTime").HasValue)
                        {
                            if (timeNow > challenge.ScriptData.GetDouble("lastTurnTime").Value)
                            {
                                // Expired guest games are only hidden. Logged-in expired games are
                                // ended: "accepted" for running games, "no" for ones still issued.
                                if(UserManager.instance.facebookId == "X")
                                {
                                    continue;
                                }
                                else if (challenge.State != "ISSUED")
                                {
                                    new LogEventRequest()
                                        .SetEventKey("endPartnership")
                                        .SetEventAttribute("challengeID", challenge.ChallengeId)
                                        .SetEventAttribute("isAccepted", "accepted")
                                        .Send((response2) =>
                                        {
                                            
                                        });
                                }
                                else
                                {
                                    new LogEventRequest()
                                        .SetEventKey("endPartnership")
                                        .SetEventAttribute("challengeID", challenge.ChallengeId)
                                        .SetEventAttribute("isAccepted", "no")
                                        .Send((response2) =>
                                        {

                                        });
                                }
                                continue;
                            }
                        }
                        // Challenges where this player is marked "dead" are not listed at all.
                        if (challenge.ScriptData.ContainsKey(UserManager.instance.userId + "dead") && challenge.ScriptData.GetString(UserManager.instance.userId + "dead") != null)
                        {
                            continue;
                        }
                        shownCount++;
                        GameObject game;
                        // An issued challenge is shown as their turn even when NextPlayer is this
                        // player.
                        if(challenge.NextPlayer != UserManager.instance.userId || challenge.State == "ISSUED")
                        {
                            game = Instantiate(partnershipPrefab_TheirTurn);
                            game.transform.SetParent(runningGrid_TheirTurn.transform, false);
                            game.transform.localScale = Vector3.one;
                            if (challenge.ScriptData.GetDouble("lastTurnTime").HasValue)
                            {
                                // Shown in local time as 24-hour time without a leading zero on
                                // the hour, followed by month/day/two-digit year.
                                var lastTurn = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(challenge.ScriptData.GetDouble("lastTurnTime").Value).ToLocalTime();
                                game.GetComponent<PartnershipGame>().lastTurnTimeText.text = lastTurn.ToString("H:mm MM/dd/yy");
                            }
                            else
                            {
                                game.GetComponent<PartnershipGame>().lastTurnTimeText.text = string.Empty;
                            }
                            runningGames_TheirTurn.Add(game);
                            theirturn++;
                        }
                        else
                        {
                            game = Instantiate(partnershipPrefab_YourTurn);
                            game.transform.SetParent(runningGrid_YourTurn.transform, false);
                            game.transform.localScale = Vector3.one;
                            runningGames_YourTurn.Add(game);
                            yourturn++;
                        }
                        var refer = game.GetComponent<PartnershipGame>();
                        refer.isAccepted = true;
                        refer.challengeInstanceId = challenge.ChallengeId;
                        if (challenge.ScriptData.GetInt("totalRuns").HasValue)
                        {
                            refer.SetTotalRuns(challenge.ScriptData.GetInt("totalRuns").Value);
                        }
                        // The player's own totals are read only when their runs key exists. A game
                        // this player has not played in yet shows zeros and an empty runs list.
                        if (challenge.ScriptData.ContainsKey(UserManager.instance.userId + "runs"))
                        {
                            if (challenge.ScriptData.GetInt(UserManager.instance.userId + "runs").HasValue)
                            {
                                refer.myTotalRuns = challenge.ScriptData.GetInt(UserManager.instance.userId + "runs").Value;
                            }
                            if (challenge.ScriptData.GetInt(UserManager.instance.userId + "turns").HasValue)
                            {
                                refer.myTotalTurns = challenge.ScriptData.GetInt(UserManager.instance.userId + "turns").Value;
                            }
                            refer.myRunsSet = challenge.ScriptData.GetIntList(UserManager.instance.userId + "runsSet");
                        }
                        else
                        {
                            refer.myTotalRuns = 0;
                            refer.myTotalTurns = 0;
                            refer.myRunsSet = new List<int>();
                        }
                        // An issued challenge has no accepted partner yet, so the partner is taken
                        // from the Challenged list.
                        if (challenge.State == "ISSUED")
                        {
                            var challenged = new List<ListChallengeResponse._Challenge._PlayerDetail>();
                            if(challenge.Challenged != null)
                            {
                                challenged = new List<ListChallengeResponse._Challenge._PlayerDetail>(challenge.Challenged);
                            }
                            if (challenge.Challenged != null && challenged.Count > 0)
                            {
                                int i;
                                // In the Challenged list, the entry that is not this player is the
                                // partner. A single entry that is this player makes i equal 1 and
                                // would index out of range.
                                if (challenged[0].Id == UserManager.instance.userId)
                                {
                                    i = 1;
                                }
                                else
                                {
                                    i = 0;
                                }
                                if (challenged[i].ExternalIds != null && challenged[i].ExternalIds.ContainsKey("FB") && challenged[i].ExternalIds.GetString("FB") != null)
                                {
                                    refer.facebookID = challenged[i].ExternalIds.GetString("FB").ToString();
                                }
                                else
                                {
                                    refer.facebookID = "X";
                                }
                                refer.partnerName = challenged[i].Name;
                                refer.id = challenged[i].Id;
                                if (challenge.ScriptData.GetInt(challenged[i].Id + "runs").HasValue)
                                {
                                    refer.partnerTotalRuns = challenge.ScriptData.GetInt(challenged[i].Id + "runs").Value;
                                }
                                if (challenge.ScriptData.GetInt(challenged[i].Id + "turns").HasValue)
                                {
                                    refer.partnerTotalTurns = challenge.ScriptData.GetInt(challenged[i].Id + "turns").Value;
                                }
                                if (challenge.ScriptData.GetInt(challenged[i].Id + "level").HasValue)
                                {
                                    refer.level = challenge.ScriptData.GetInt(challenged[i].Id + "level").Value;
                                }
                                refer.partnerRunsSet = new List<int>();
                            }
                            else
                            {
                                // With nobody challenged, the row shows a waiting placeholder with
                                // the "X" id and an empty runs list.
                                refer.partnerName = "Waiting for partner..";
                                refer.id = "X";
                                refer.facebookID = "X";
                                refer.partnerRunsSet = new List<int>();                             
                            }
                            refer.isBot = false;
                        }
                        else
                        {
                            if (challenge.ScriptData.ContainsKey("bot") && challenge.ScriptData.GetString("bot") != null)
                            {
                                refer.facebookID = "X";
                                // A bot game shows as waiting for a partner while the bot has no
                                // runs yet, or while both sides have one turn and the bot is next.
                                // The player's runs are taken from myRunsSet[0], so that list must
                                // not be empty.
                                if (!challenge.ScriptData.GetInt("56dfab0ab545f904b803de20runs").HasValue || (challenge.ScriptData.GetIntList("56dfab0ab545f904b803de20runsSet").Count == 1 && challenge.NextPlayer == botID && refer.myRunsSet.Count == 1))
                                {
                                    refer.isBot = false;
                                    refer.partnerName = "Waiting for partner..";
                                    refer.id = "X";
                                    refer.myTotalRuns = refer.myRunsSet[0];
                                    refer.partnerTotalRuns = 0;
                                    refer.partnerTotalTurns = 0;
                                    refer.partnerRunsSet = new List<int>();
                                    if (challenge.ScriptData.GetInt("56dfab0ab545f904b803de20runs").HasValue)
                                    {
                                        // SetTotalRuns is given only the player's own runs here,
                                        // so the bot's opening runs are left out of the displayed
                                        // total while it still shows as waiting.
                                        refer.SetTotalRuns(refer.myTotalRuns);
                                    }
                                }
                                else
                                {
                                    // Once the bot has played, it is shown as the partner with its
                                    // stored name. Its runs and turns are read with .Value, so
                                    // both keys must exist.
                                    refer.isBot = true;
                                    refer.partnerName = challenge.ScriptData.GetString("bot");
                                    refer.id = botID;
                                    refer.partnerTotalRuns = challenge.ScriptData.GetInt("56dfab0ab545f904b803de20runs").Value;
                                    refer.partnerTotalTurns = challenge.ScriptData.GetInt("56dfab0ab545f904b803de20turns").Value;
                                    refer.partnerRunsSet = challenge.ScriptData.GetIntList("56dfab0ab545f904b803de20runsSet");
                                }
                            }
                            else
                            {
                                // As challenger, the partner is the other Accepted entry.
                                // Otherwise the partner is the Challenger.
                                if (challenge.Challenger.Id == UserManager.instance.userId)
                                {
                                    // Assumes exactly two accepted players. The entry that is not
                                    // this player is the partner.
                                    var detail = new List<ListChallengeResponse._Challenge._PlayerDetail>(challenge.Accepted);
                                    int chaindex;
                                    if (detail[0].Id == UserManager.instance.userId)
                                    {
                                        chaindex = 1;
                                    }
                                    else
                                    {
                                        chaindex = 0;
                                    }
                                    if (detail[chaindex].ExternalIds != null && detail[chaindex].ExternalIds.ContainsKey("FB") && detail[chaindex].ExternalIds.GetString("FB") != null)
                                    {
                                        refer.facebookID = detail[chaindex].ExternalIds.GetString("FB").ToString();
                                    }
                                    else
                                    {
                                        refer.facebookID = "X";
                                    }
                                    refer.partnerName = detail[chaindex].Name;
                                    refer.id = detail[chaindex].Id;

                                    if (challenge.ScriptData.GetInt(detail[chaindex].Id + "runs").HasValue)
                                    {
                                        refer.partnerTotalRuns = challenge.ScriptData.GetInt(detail[chaindex].Id + "runs").Value;
                                    }
                                    if (challenge.ScriptData.GetInt(detail[chaindex].Id + "turns").HasValue)
                                    {
                                        refer.partnerTotalTurns = challenge.ScriptData.GetInt(detail[chaindex].Id + "turns").Value;
                                    }
                                    if (challenge.ScriptData.GetInt(detail[chaindex].Id + "level").HasValue)
                                    {
                                        refer.level = challenge.ScriptData.GetInt(detail[chaindex].Id + "level").Value;
                                    }
                                    refer.partnerRunsSet = challenge.ScriptData.GetIntList(detail[chaindex].Id + "runsSet");
                                }
                                else
                                {
                                    if (challenge.Challenger.ExternalIds != null && challenge.Challenger.ExternalIds.ContainsKey("FB") && challenge.Challenger.ExternalIds.GetString("FB") != null)
                                    {
                                        refer.facebookID = challenge.Challenger.ExternalIds.GetString("FB").ToString();
                                    }
                                    else
                                    {
                                        refer.facebookID = "X";
                                    }
                                    refer.partnerName = challenge.Challenger.Name;
                                    refer.id = challenge.Challenger.Id;
                                    if (challenge.ScriptData.GetInt(challenge.Challenger.Id + "runs").HasValue)
                                    {
                                        refer.partnerTotalRuns = challenge.ScriptData.GetInt(challenge.Challenger.Id + "runs").Value;
                                    }
                                    if (challenge.ScriptData.GetInt(challenge.Challenger.Id + "turns").HasValue)
                                    {
                                        refer.partnerTotalTurns = challenge.ScriptData.GetInt(challenge.Challenger.Id + "turns").Value;
                                    }
                                    if (challenge.ScriptData.GetInt(challenge.Challenger.Id + "level").HasValue)
                                    {
                                        refer.level = challenge.ScriptData.GetInt(challenge.Challenger.Id + "level").Value;
                                    }
                                    refer.partnerRunsSet = challenge.ScriptData.GetIntList(challenge.Challenger.Id + "runsSet");
                                }
                                refer.isBot = false;
                            } 
                        }
                    }
                    if (theirturn > 0)
                    {
                        runningGrid_TheirTurn.SetActive(true);
                    }
                    else
                    {
                        runningGrid_TheirTurn.SetActive(false);
                    }
                    if (yourturn > 0)
                    {
                        runningGrid_YourTurn.SetActive(true);
                    }
                    else
                    {
                        runningGrid_YourTurn.SetActive(false);
                    }
                    // Running rows are built. When the counter reaches 0, a new refresh can start.
                    partnershipLoading--;
                    count += shownCount;
                    // Scrolls the lobby back to the top once the list is rebuilt.
                    scrollView.verticalNormalizedPosition = 1;
                });

        // Paging state for completed games is reset before the new list is requested.
        pshipCompletedListCount = 0;
        showMorePshipButton.SetActive(false);
        pshipGames.Clear();
        int ecount;
        if(UserManager.instance.facebookId != "X")
        {
            ecount = PlayerPrefs.GetInt("Partnerships");
        }
        else
        {
            // Guests always load up to 8 completed games. Logged-in players load as many as the
            // "Partnerships" counter, which is capped at 8 and reset by clear history.
            ecount = 8;
        }
        // With a counter of 0 no request is made, but the counter is still decremented so the
        // refresh can finish.
        if (ecount > 0)
        {
            new ListChallengeRequest()
                    .SetShortCode(partnershipCode)
                    .SetState("COMPLETE")
                    .SetEntryCount(ecount)
                    .Send((response) => {
                        int counts = 0;
                        int y = 0;
                        foreach (var challenge in response.ChallengeInstances)
                        {
                            // y counts every returned row, including rows hidden by the cutoff, so
                            // ShowMore_Pship's offset matches the raw rows fetched.
                            y++;
                            if (challenge.ScriptData.GetDouble("endTime").HasValue)
                            {
                                // Completed games older than the cutoff are hidden but still
                                // counted in y.
                                if (timeNow > challenge.ScriptData.GetDouble("endTime").Value)
                                {
                                    continue;
                                }
                            }
                            // Recorded so ShowMore_Pship does not add this game again.
                            pshipGames.Add(challenge.ChallengeId);
                            counts++;
                            GameObject game = Instantiate(partnershipPrefab_Completed);
                            game.transform.SetParent(completedGrid_Partnership.transform, false);
                            game.transform.localScale = Vector3.one;
                            completedGames.Add(game);
                            var refer = game.GetComponent<CompletedPartnershipGame>();
                            if (challenge.ScriptData.GetInt("totalRuns").HasValue)
                            {
                                refer.totalRuns = challenge.ScriptData.GetInt("totalRuns").Value;
                            }
                            if (challenge.ScriptData.GetInt(UserManager.instance.userId + "runs").HasValue)
                            {
                                refer.myTotalRuns = challenge.ScriptData.GetInt(UserManager.instance.userId + "runs").Value;
                            }
                            refer.myRunsSet = challenge.ScriptData.GetIntList(UserManager.instance.userId + "runsSet");
                            if (challenge.ScriptData.ContainsKey("bot") && challenge.ScriptData.GetString("bot") != null)
                            {
                                refer.facebookID = "X";
                                refer.partnerName = challenge.ScriptData.GetString("bot");
                                refer.id = botID;
                                refer.partnerTotalRuns = challenge.ScriptData.GetInt("56dfab0ab545f904b803de20runs").Value;
                                refer.partnerRunsSet = challenge.ScriptData.GetIntList("56dfab0ab545f904b803de20runsSet");
                            }
                            else
                            {
                                if (challenge.Challenger.Id == UserManager.instance.userId)
                                {
                                    var detail = new List<ListChallengeResponse._Challenge._PlayerDetail>(challenge.Accepted);
                                    int index;
                                    // With two accepted players, the partner is the other entry.
                                    // Otherwise the first Challenged entry is used.
                                    if (detail.Count == 2)
                                    {
                                        if (detail[0].Id == UserManager.instance.userId)
                                        {
                                            index = 1;
                                        }
                                        else
                                        {
                                            index = 0;
                                        }
                                    }
                                    else
                                    {
                                        detail = new List<ListChallengeResponse._Challenge._PlayerDetail>(challenge.Challenged);
                                        index = 0;
                                    }
                                    Debug.Log("*****" + detail.Count);
                                    if (detail[index].ExternalIds != null && detail[index].ExternalIds.ContainsKey("FB") && detail[index].ExternalIds.GetString("FB") != null)
                                    {
                                        refer.facebookID = detail[index].ExternalIds.GetString("FB").ToString();
                                    }
                                    else
                                    {
                                        refer.facebookID = "X";
                                    }
                                    refer.partnerName = detail[index].Name;
                                    refer.id = detail[index].Id;
                                    if (challenge.ScriptData.GetInt(detail[index].Id + "runs").HasValue)
                                    {
                                        refer.partnerTotalRuns = challenge.ScriptData.GetInt(detail[index].Id + "runs").Value;
                                    }
                                    refer.partnerRunsSet = challenge.ScriptData.GetIntList(detail[index].Id + "runsSet");
                                }
                                else
                                {
                                    if (challenge.Challenger.ExternalIds != null && challenge.Challenger.ExternalIds.ContainsKey("FB") && challenge.Challenger.ExternalIds.GetString("FB") != null)
                                    {
                                        refer.facebookID = challenge.Challenger.ExternalIds.GetString("FB").ToString();
                                    }
                                    else
                                    {
                                        refer.facebookID = "X";
                                    }
                                    refer.partnerName = challenge.Challenger.Name;
                                    refer.id = challenge.Challenger.Id;
                                    if (challenge.ScriptData.GetInt(challenge.Challenger.Id + "runs").HasValue)
                                    {
                                        refer.partnerTotalRuns = challenge.ScriptData.GetInt(challenge.Challenger.Id + "runs").Value;
                                    }
                                    if (challenge.ScriptData.ContainsKey(challenge.Challenger.Id + "runsSet"))
                                    {
                                        refer.partnerRunsSet = challenge.ScriptData.GetIntList(challenge.Challenger.Id + "runsSet");
                                    }
                                }
                            }
                            // Guest rows get fixed values. A multiplier of 10 is 1 on the
                            // times-ten scale used for partnership stats.
                            if(partnershipCode == "guestpartnership")
                            {
                                refer.level = 1;
                                refer.exp = 0;
                                refer.multiplier = 10;
                            }
                            else
                            {
                                // The level stored in the game is used, or the player's current
                                // level if none was saved.
                                refer.level = challenge.ScriptData.GetInt(UserManager.instance.userId + "level") ?? UserManager.instance.GetLevel();
                                // demo and demo2 stand in for exp and multiplier when the game has
                                // none stored.
                                refer.exp = challenge.ScriptData.GetInt(UserManager.instance.userId + "exp") ?? demo;
                                refer.multiplier = challenge.ScriptData.GetInt(UserManager.instance.userId + "multiplier") ?? demo2 * 10;
                            }                            
                            if (challenge.ScriptData.GetDouble("endTime").HasValue)
                            {
                                var endTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(challenge.ScriptData.GetDouble("endTime").Value).ToLocalTime();
                                refer.endDateText.text = endTime.ToString("H:mm MM/dd/yy");
                            }
                            else
                            {
                                refer.endDateText.text = string.Empty;
                            }
                        }
                        // For example, with ecount 8 and 8 rows returned, y is 8 and the button
                        // appears even if some rows were hidden by the cutoff. With 5 rows it
                        // stays hidden.
                        if (counts > 0)
                        {
                            // If a full page came back, there may be more, so show more is
                            // offered, for logged-in players only.
                            if(y >= ecount && UserManager.instance.facebookId != "X")
                            {
                                showMorePshipButton.SetActive(true);
                            }
                            completedGrid_Partnership.SetActive(true);
                        }
                        else
                        {
                            completedGrid_Partnership.SetActive(false);
                        }
                        partnershipLoading--;
                        count += counts;
                        // The raw number of rows fetched is the offset ShowMore_Pship skips.
                        pshipCompletedListCount = y;
                        scrollView.verticalNormalizedPosition = 1;
                    });
        }
        else
        {
            // No completed request was made, so the counter is decremented here to keep the 3-step
            // count.
            partnershipLoading--;
            completedGrid_Partnership.SetActive(false);
        }
    }
    /// <summary>
    /// Rebuilds the PvP lobby from three async lists. It uses the same pvpLoading counter of 3 as
    /// GetPartnerships, and guest branches decrement it without a request.
    /// </summary>
    public void GetPvpGames()
    {
        if (!GS.Available || !GS.Authenticated)
        {
            IdleHandler.Instance.HandlePvpDisconnection();
            return;
        }
        if (pvpLoading != 0)
        {
            return;
        }
        pvpLoading = 3;
        for (int i = 0; i < challengesPvp.Count; i++)
        {
            Destroy(challengesPvp[i]);
        }
        challengesPvp.Clear();
        for (int i = 0; i < completedPvpGames.Count; i++)
        {
            Destroy(completedPvpGames[i]);
        }
        completedPvpGames.Clear();
        for (int i = 0; i < sentPvp.Count; i++)
        {
            Destroy(sentPvp[i]);
        }
        sentPvp.Clear();

        // Received pvp challenges are only listed for logged-in players. Guests skip the request
        // and count the step as done.
        if (UserManager.instance.facebookId != "X")
        {
            new ListChallengeRequest().SetShortCode("pvp").SetState("RECEIVED").SetEntryCount(50).Send((response) =>
            {
                int shownCount = 0;
                foreach (var challenge in response.ChallengeInstances)
                {
                    // Rows without questions or an issue date are not complete pvp challenges and
                    // are skipped.
                    if (challenge.ScriptData.GetIntList("questions") == null || challenge.ScriptData.GetDouble("IssuedDate") == null)
                    {
                        continue;
                    }
                    shownCount++;
                    GameObject game = Instantiate(pvpPrefab_Challenge);
                    game.transform.SetParent(challengeGrid_Pvp.transform, false);
                    game.transform.localScale = Vector3.one;
                    challengesPvp.Add(game);
                    var refer = game.GetComponent<PvpChallenge_Recieved>();

                    string fbId;
                    if (challenge.Challenger.ExternalIds != null && challenge.Challenger.ExternalIds.ContainsKey("FB") && challenge.Challenger.ExternalIds.GetString("FB") != null)
                    {
                        fbId = challenge.Challenger.ExternalIds.GetString("FB").ToString();
                    }
                    else
                    {
                        fbId = "X";
                    }
                    // The challenger's easyCount and level are read with .Value, so a received
                    // challenge without them throws inside this callback.
                    refer.easyCount = challenge.ScriptData.GetInt(challenge.Challenger.Id + "easyCount").Value;
                    // Passes the challenger's name, Facebook id, player id, the challenge id,
                    // their per-ball scores and answers, the question list and their level to the
                    // row.
                    refer.SetData(
                        challenge.Challenger.Name,
                        fbId,
                        challenge.Challenger.Id,
                        challenge.ChallengeId,
                        challenge.ScriptData.GetIntList(challenge.Challenger.Id + "scorePerBall").ToArray(),
                        challenge.ScriptData.GetStringList(challenge.Challenger.Id + "answers").ToArray(),
                        challenge.ScriptData.GetIntList("questions").ToArray(),
                        challenge.ScriptData.GetInt(challenge.Challenger.Id + "level").Value
                        );
                    
                    // The row shows when the challenge was issued, in local time.
                    var endTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(challenge.ScriptData.GetDouble("IssuedDate").Value).ToLocalTime();
                    refer.endDateText.text = endTime.ToString("H:mm MM/dd/yy");
                }
                if (shownCount > 0)
                {
                    challengeGrid_Pvp.SetActive(true);
                }
                else
                {
                    challengeGrid_Pvp.SetActive(false);
                }
                pvpLoading--;
            });
        }
        else
        {
            challengeGrid_Pvp.SetActive(false);
            pvpLoading--;
        }

        int completeCount = 0;
        if (UserManager.instance.facebookId != "X")
        {
            // Challenges still issued or running, up to 50 rows. The filter below keeps only those
            // this player sent.
            new ListChallengeRequest().SetShortCode("pvp").SetStates(new List<string>() { "ISSUED", "RUNNING" }).SetEntryCount(50).Send((response) =>
            {
                int shownCount = 0;
                foreach (var challenge in response.ChallengeInstances)
                {
                    // The sent list only shows challenges this player issued to someone, excluding
                    // self and bot targets.
                    if (challenge.Challenger.Id != UserManager.instance.userId || challenge.Challenged == null || challenge.ScriptData.GetIntList("questions") == null || challenge.ScriptData.GetDouble("IssuedDate") == null)
                    {
                        continue;
                    }
                    // The row is created before the target check and destroyed again if the target
                    // is this player or the bot.
                    GameObject game = Instantiate(pvpPrefab_Sent);
                    sentPvp.Add(game);
                    var refer = game.GetComponent<PvpSentPrefab>();
                    var det = new List<ListChallengeResponse._Challenge._PlayerDetail>(challenge.Challenged);
                    if (det == null || det[0].Id == UserManager.instance.userId || det[0].Id == botID)
                    {
                        sentPvp.Remove(game);
                        Destroy(game);
                        continue;
                    }
                    shownCount++;
                    string fbId;
                    if (det[0].ExternalIds != null && det[0].ExternalIds.ContainsKey("FB") && det[0].ExternalIds.GetString("FB") != null)
                    {
                        fbId = det[0].ExternalIds.GetString("FB");
                    }
                    else
                    {
                        fbId = "X";
                    }
                    refer.opponentFbId = fbId;
                    refer.opponentId = det[0].Id;
                    refer.opponentName = det[0].Name;
                    // Sent challenges always show this fixed text until they end.
                    refer.message.text = "Awaiting result";
                    // The row is parented to the grid only after it passes the target check, so
                    // discarded rows never enter the grid.
                    game.transform.SetParent(sentGrid_Pvp.transform, false);
                    game.transform.localScale = Vector3.one;
                    var endTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(challenge.ScriptData.GetDouble("IssuedDate").Value).ToLocalTime();
                    refer.endDateText.text = endTime.ToString("H:mm MM/dd/yy");
                }
                if (shownCount > 0)
                {
                    sentGrid_Pvp.SetActive(true);
                }
                else
                {
                    sentGrid_Pvp.SetActive(false);
                }
                pvpLoading--;
            });
        }
        else
        {
            sentGrid_Pvp.SetActive(false);
            pvpLoading--;
        }

        showMorePvpButton.SetActive(false);
        pvpGames.Clear();
        int ecount;
        if (UserManager.instance.facebookId != "X")
        {
            // As with partnerships, logged-in players request as many completed games as the
            // capped "Pvps" counter, and guests always request 8.
            ecount = PlayerPrefs.GetInt("Pvps");
        }
        else
        {
            ecount = 8;
        }
        if (ecount > 0)
        {
            new ListChallengeRequest().SetShortCode("pvp").SetStates(new List<string>() { "DECLINED", "COMPLETE" }).SetEntryCount(ecount).Send((response) =>
            {
                // The cutoff is computed inside the callback for the completed list.
                if (UserManager.instance.facebookId != "X")
                {
                    now = DateTime.UtcNow.Subtract(TimeSpan.FromDays(2));
                }
                var time = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                double timeNow = now.Subtract(time).TotalMilliseconds;
                // Rows that pass the filters are collected first, so they can be sorted before any
                // UI is built.
                var completedChallenges = new List<ListChallengeResponse._Challenge>();
                int x = 0;
                foreach (var challenge in response.ChallengeInstances)
                {
                    x++;
                    // Rows without questions are skipped but still counted in x, so the ShowMore
                    // offset counts raw rows.
                    if (challenge.ScriptData.GetIntList("questions") == null)
                    {
                        continue;
                    }
                    if (challenge.ScriptData.GetDouble("endTime").HasValue)
                    {   
                        // Only challenges that ended after the cutoff are listed. Those without
                        // endTime are left out, because the sort and date display need it.
                        if(timeNow <= challenge.ScriptData.GetDouble("endTime").Value)
                        {
                            pvpGames.Add(challenge.ChallengeId);
                            completedChallenges.Add(challenge);
                        }
                    }
                }
                if(completedChallenges.Count > 1)
                {
                    // Newest first, by descending endTime.
                    completedChallenges.Sort(delegate (ListChallengeResponse._Challenge p1, ListChallengeResponse._Challenge p2)
                    {
                        // Comparing p2 with p1 reverses the order. Rows ending at 500 and 300 come
                        // out as 500, then 300.
                        return p2.ScriptData.GetDouble("endTime").Value.CompareTo(p1.ScriptData.GetDouble("endTime").Value);
                    });
                }
                // The raw row count, including skipped rows, is used as the offset in
                // ShowMore_Pvp.
                pvpCompletedListCount = x;
                Debug.Log("******** x = " + x);
                Debug.Log("******** ecount = " + ecount);
                // A full page offers the show more button, for logged-in players only, as in the
                // partnership list.
                if (x >= ecount && UserManager.instance.facebookId != "X")
                {
                    showMorePvpButton.SetActive(true);
                }
                
                foreach(var challenge in completedChallenges)
                {
                    completeCount++;
                    GameObject game;
                    // A declined challenge reuses the sent-challenge prefab with a declined
                    // message instead of a match summary.
                    if (challenge.State == "DECLINED")
                    {
                        game = Instantiate(pvpPrefab_Sent);
                        game.transform.SetParent(completedGrid_Pvp.transform, false);
                        game.transform.localScale = Vector3.one;
                        var refer = game.GetComponent<PvpSentPrefab>();
                        var det = new List<ListChallengeResponse._Challenge._PlayerDetail>(challenge.Challenged);
                        if (det == null || det[0].Id == UserManager.instance.userId)
                        {
                            Destroy(game);
                            completeCount--;
                            continue;
                        }
                        string fbId;
                        if (det[0].ExternalIds != null && det[0].ExternalIds.ContainsKey("FB") && det[0].ExternalIds.GetString("FB") != null)
                        {
                            fbId = det[0].ExternalIds.GetString("FB");
                        }
                        else
                        {
                            fbId = "X";
                        }
                        refer.opponentFbId = fbId;
                        refer.opponentId = det[0].Id;
                        refer.opponentName = det[0].Name;
                        refer.message.text = refer.opponentName + " declined your challenge";
                        completedPvpGames.Add(game);
                        var endTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(challenge.ScriptData.GetDouble("endTime").Value).ToLocalTime();
                        refer.endDateText.text = endTime.ToString("H:mm MM/dd/yy");
                    }
                    else
                    {
                        game = Instantiate(pvpPrefab_Completed);
                        game.transform.SetParent(completedGrid_Pvp.transform, false);
                        game.transform.localScale = Vector3.one;
                        completedPvpGames.Add(game);
                        var refer = game.GetComponent<PvpSummary>();
                        // Disconnect results pass the DCWinner value on to the summary row.
                        if (challenge.ScriptData.GetString("DCWinner") != null)
                        {
                            refer.dcCase = challenge.ScriptData.GetString("DCWinner");
                        }
                        var userId = UserManager.instance.userId;
                        string chaId;
                        // The easyCount stored in the game is used, or the locally saved one if
                        // the game has none.
                        if (challenge.ScriptData.GetInt("easyCount").HasValue)
                        {
                            refer.easyCount = challenge.ScriptData.GetInt("easyCount").Value;
                        }
                        else
                        {
                            refer.easyCount = PlayerPrefs.GetInt("easyCount");
                        }
                        // In bot games the opponent id is the string "bot", which also selects the
                        // bot key layout below.
                        if (challenge.ScriptData.GetString("bot") != null)
                        {
                            refer.opponentFbId = "X";
                            refer.opponentName = challenge.ScriptData.GetString("bot");
                            refer.opponentId = "bot";
                            chaId = "bot";
                        }
                        else
                        {
                            if (challenge.Challenger.Id == UserManager.instance.userId)
                            {
                                var det = new List<ListChallengeResponse._Challenge._PlayerDetail>(challenge.Challenged);
                                if (det[0].ExternalIds != null && det[0].ExternalIds.ContainsKey("FB") && det[0].ExternalIds.GetString("FB") != null)
                                {
                                    refer.opponentFbId = det[0].ExternalIds.GetString("FB").ToString();
                                }
                                else
                                {
                                    refer.opponentFbId = "X";
                                }
                                refer.opponentName = det[0].Name;
                                refer.opponentId = det[0].Id;
                                chaId = det[0].Id;
                            }
                            else
                            {
                                if (challenge.Challenger.ExternalIds != null && challenge.Challenger.ExternalIds.ContainsKey("FB") && challenge.Challenger.ExternalIds.GetString("FB") != null)
                                {
                                    refer.opponentFbId = challenge.Challenger.ExternalIds.GetString("FB").ToString();
                                }
                                else
                                {
                                    refer.opponentFbId = "X";
                                }
                                refer.opponentName = challenge.Challenger.Name;
                                refer.opponentId = challenge.Challenger.Id;
                                chaId = challenge.Challenger.Id;
                            }
                        }
                        // Bot games store this player's data under unprefixed keys and the bot's
                        // under "bot" prefixes with capitalised names. The bot level shown is one
                        // below the player's, with a floor of 1.
                        if (chaId == "bot")
                        {
                            int myLevel = challenge.ScriptData.GetInt("level").Value;
                            // For a stored level of 5 this passes 5 and 4. For 1 it passes 1 and
                            // 1, and a stored 0 is raised to 1 for the player as well.
                            refer.ShowText(
                                challenge.ScriptData.GetIntList("scorePerBall").ToArray(),
                                challenge.ScriptData.GetIntList(chaId + "ScorePerBall").ToArray(),
                                challenge.ScriptData.GetIntList("questions").ToArray(),
                                challenge.ScriptData.GetStringList("answers").ToArray(),
                                challenge.ScriptData.GetStringList(chaId + "Answers").ToArray(),
                                myLevel > 0 ? myLevel : 1,
                                myLevel > 1 ? myLevel - 1 : 1,
                                challenge.ScriptData.GetFloat("multiplier").Value
                                );
                        }
                        else if (challenge.ScriptData.GetString("DCWinner") != null)
                        {
                            // Disconnect results show only levels. A missing opponent level
                            // throws, so the entry is removed rather than failing the whole list.
                            try
                            {
                                refer.ShowText(null,
                                   null,
                                   null,
                                   null,
                                   null,
                                   UserManager.instance.GetLevel(),
                                   challenge.ScriptData.GetInt(chaId + "level").Value,
                                   UserManager.instance.GetMultiplier()
                                   );
                            }
                            catch (Exception)
                            {
                                completedPvpGames.Remove(game);
                                Destroy(game);
                                completeCount--;
                                continue;
                            }
                        }
                        else
                        {
                            // Games missing either side's answers cannot be summarised and are
                            // dropped.
                            if(challenge.ScriptData.GetStringList(chaId + "answers") == null || challenge.ScriptData.GetStringList(userId + "answers") == null)
                            {
                                completedPvpGames.Remove(game);
                                Destroy(game);
                                completeCount--;
                                continue;
                            }
                            // A full summary needs both players' per-ball scores, answers and
                            // levels plus this player's multiplier. Each is read with .Value or
                            // ToArray, so every key must be present.
                            refer.ShowText(
                                challenge.ScriptData.GetIntList(userId + "scorePerBall").ToArray(),
                                challenge.ScriptData.GetIntList(chaId + "scorePerBall").ToArray(),
                                challenge.ScriptData.GetIntList("questions").ToArray(),
                                challenge.ScriptData.GetStringList(userId + "answers").ToArray(),
                                challenge.ScriptData.GetStringList(chaId + "answers").ToArray(),
                                challenge.ScriptData.GetInt(userId + "level").Value,
                                challenge.ScriptData.GetInt(chaId + "level").Value,
                                challenge.ScriptData.GetFloat(userId + "multiplier").Value
                                );
                        }
                        // Only rows with an endTime reach this point, because the filter above
                        // keeps no row without it.
                        var endTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(challenge.ScriptData.GetDouble("endTime").Value).ToLocalTime();
                        refer.endDateText.text = endTime.ToString("H:mm MM/dd/yy");
                    }
                }
                // completeCount is lowered for each discarded row, so the grid is hidden when
                // every candidate was dropped.
                if (completeCount > 0)
                {
                    completedGrid_Pvp.SetActive(true);
                }
                else
                {
                    completedGrid_Pvp.SetActive(false);
                }
                pvpLoading--;
            });
        }
        else
        {
            pvpLoading--;
            completedGrid_Pvp.SetActive(false);
        }
    }
    /// <summary>
    /// Fetches up to 50 completed games and skips the first pvpCompletedListCount rows plus any ids
    /// already shown by GetPvpGames.
    /// </summary>
    public void ShowMore_Pvp()
    {
        // The button is hidden here and not shown again, so each refresh offers one extra page of
        // up to 50 rows.
        showMorePvpButton.SetActive(false);
        new ListChallengeRequest().SetShortCode("pvp").SetStates(new List<string>() { "DECLINED", "COMPLETE" }).SetEntryCount(50).Send((response) =>
        {
            // The cutoff is recomputed when the response arrives, as in GetPvpGames.
            if (UserManager.instance.facebookId != "X")
            {
                now = DateTime.UtcNow.Subtract(TimeSpan.FromDays(2));
            }
            var time = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            double timeNow = now.Subtract(time).TotalMilliseconds;
            var completedChallenges = new List<ListChallengeResponse._Challenge>();
            int x = 0;
            foreach (var challenge in response.ChallengeInstances)
            {
                x++;
                // For example, with pvpCompletedListCount 8, rows 1 to 8 are skipped and
                // consideration starts at row 9.
                if (x <= pvpCompletedListCount)
                {
                    continue;
                }
                // Ids already shown by the last refresh are skipped even when they fall after the
                // offset.
                if(pvpGames.Contains(challenge.ChallengeId))
                {
                    continue;
                }
                if (challenge.ScriptData.GetIntList("questions") == null)
                {
                    continue;
                }
                if (challenge.ScriptData.GetDouble("endTime").HasValue)
                {
                    if (timeNow <= challenge.ScriptData.GetDouble("endTime").Value)
                    {
                        completedChallenges.Add(challenge);
                    }
                }
            }
            if (completedChallenges.Count > 1)
            {
                completedChallenges.Sort(delegate (ListChallengeResponse._Challenge p1, ListChallengeResponse._Challenge p2)
                {
                    return p2.ScriptData.GetDouble("endTime").Value.CompareTo(p1.ScriptData.GetDouble("endTime").Value);
                });
            }
            foreach (var challenge in completedChallenges)
            {
                GameObject game;
                if (challenge.State == "DECLINED")
                {
                    game = Instantiate(pvpPrefab_Sent);
                    game.transform.SetParent(completedGrid_Pvp.transform, false);
                    game.transform.localScale = Vector3.one;
                    var refer = game.GetComponent<PvpSentPrefab>();
                    var det = new List<ListChallengeResponse._Challenge._PlayerDetail>(challenge.Challenged);
                    // Declines aimed at this player are dropped. Unlike GetPvpGames, there is no
                    // count to lower here.
                    if (det == null || det[0].Id == UserManager.instance.userId)
                    {
                        Destroy(game);
                        continue;
                    }
                    string fbId;
                    if (det[0].ExternalIds != null && det[0].ExternalIds.ContainsKey("FB") && det[0].ExternalIds.GetString("FB") != null)
                    {
                        fbId = det[0].ExternalIds.GetString("FB");
                    }
                    else
                    {
                        fbId = "X";
                    }
                    refer.opponentFbId = fbId;
                    refer.opponentId = det[0].Id;
                    refer.opponentName = det[0].Name;
                    refer.message.text = refer.opponentName + " declined your challenge";
                    completedPvpGames.Add(game);
                    var endTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(challenge.ScriptData.GetDouble("endTime").Value).ToLocalTime();
                    refer.endDateText.text = endTime.ToString("H:mm MM/dd/yy");
                }
                else
                {
                    game = Instantiate(pvpPrefab_Completed);
                    game.transform.SetParent(completedGrid_Pvp.transform, false);
                    game.transform.localScale = Vector3.one;
                    completedPvpGames.Add(game);
                    var refer = game.GetComponent<PvpSummary>();
                    if (challenge.ScriptData.GetString("DCWinner") != null)
                    {
                        refer.dcCase = challenge.ScriptData.GetString("DCWinner");
                    }
                    var userId = UserManager.instance.userId;
                    string chaId;
                    if (challenge.ScriptData.GetInt("easyCount").HasValue)
                    {
                        refer.easyCount = challenge.ScriptData.GetInt("easyCount").Value;
                    }
                    else
                    {
                        refer.easyCount = PlayerPrefs.GetInt("easyCount");
                    }
                    if (challenge.ScriptData.GetString("bot") != null)
                    {
                        refer.opponentFbId = "X";
                        refer.opponentName = challenge.ScriptData.GetString("bot");
                        refer.opponentId = "bot";
                        chaId = "bot";
                    }
                    else if (challenge.Challenger.Id == UserManager.instance.userId)
                    {
                        var det = new List<ListChallengeResponse._Challenge._PlayerDetail>(challenge.Challenged);
                        if (det[0].ExternalIds != null && det[0].ExternalIds.ContainsKey("FB") && det[0].ExternalIds.GetString("FB") != null)
                        {
                            refer.opponentFbId = det[0].ExternalIds.GetString("FB").ToString();
                        }
                        else
                        {
                            refer.opponentFbId = "X";
                        }
                        refer.opponentName = det[0].Name;
                        refer.opponentId = det[0].Id;
                        chaId = det[0].Id;
                    }
                    else
                    {
                        if (challenge.Challenger.ExternalIds != null && challenge.Challenger.ExternalIds.ContainsKey("FB") && challenge.Challenger.ExternalIds.GetString("FB") != null)
                        {
                            refer.opponentFbId = challenge.Challenger.ExternalIds.GetString("FB").ToString();
                        }
                        else
                        {
                            refer.opponentFbId = "X";
                        }
                        refer.opponentName = challenge.Challenger.Name;
                        refer.opponentId = challenge.Challenger.Id;
                        chaId = challenge.Challenger.Id;
                    }
                    // Bot games use the same unprefixed and "bot" prefixed keys as in GetPvpGames.
                    if (chaId == "bot")
                    {
                        int myLevel = challenge.ScriptData.GetInt("level").Value;
                        refer.ShowText(
                            challenge.ScriptData.GetIntList("scorePerBall").ToArray(),
                            challenge.ScriptData.GetIntList(chaId + "ScorePerBall").ToArray(),
                            challenge.ScriptData.GetIntList("questions").ToArray(),
                            challenge.ScriptData.GetStringList("answers").ToArray(),
                            challenge.ScriptData.GetStringList(chaId + "Answers").ToArray(),
                            myLevel > 0 ? myLevel : 1,
                            myLevel > 1 ? myLevel - 1 : 1,
                            challenge.ScriptData.GetFloat("multiplier").Value
                            );
                    }
                    else if (challenge.ScriptData.GetString("DCWinner") != null)
                    {
                        // As in GetPvpGames, a missing opponent level removes the entry rather
                        // than failing the whole list.
                        try
                        {
                            refer.ShowText(null,
                               null,
                               null,
                               null,
                               null,
                               UserManager.instance.GetLevel(),
                               challenge.ScriptData.GetInt(chaId + "level").Value,
                               UserManager.instance.GetMultiplier()
                               );
                        }
                        catch (Exception)
                        {
                            // A row whose disconnect summary cannot be built is removed from the
                            // tracked list and destroyed.
                            completedPvpGames.Remove(game);
                            Destroy(game);
                            continue;
                        }
                    }
                    else
                    {
                        if (challenge.ScriptData.GetStringList(chaId + "answers") == null || challenge.ScriptData.GetStringList(userId + "answers") == null)
                        {
                            // Rows missing either side's answers are dropped, as in GetPvpGames.
                            completedPvpGames.Remove(game);
                            Destroy(game);
                            continue;
                        }
                        refer.ShowText(
                            challenge.ScriptData.GetIntList(userId + "scorePerBall").ToArray(),
                            challenge.ScriptData.GetIntList(chaId + "scorePerBall").ToArray(),
                            challenge.ScriptData.GetIntList("questions").ToArray(),
                            challenge.ScriptData.GetStringList(userId + "answers").ToArray(),
                            challenge.ScriptData.GetStringList(chaId + "answers").ToArray(),
                            challenge.ScriptData.GetInt(userId + "level").Value,
                            challenge.ScriptData.GetInt(chaId + "level").Value,
                            challenge.ScriptData.GetFloat(userId + "multiplier").Value
                            );
                    }
                    var endTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(challenge.ScriptData.GetDouble("endTime").Value).ToLocalTime();
                    refer.endDateText.text = endTime.ToString("H:mm MM/dd/yy");
                }
            }
        });
    }
    public void ShowMore_Pship()
    {
        // As in ShowMore_Pvp, the button is not shown again after this extra page.
        showMorePshipButton.SetActive(false);
        if (UserManager.instance.facebookId != "X")
        {
            now = DateTime.UtcNow.Subtract(TimeSpan.FromDays(2));
        }
        var time = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        double timeNow = now.Subtract(time).TotalMilliseconds;
        // Requests up to 50 completed partnerships. The offset and pshipGames filter out rows
        // already shown.
        new ListChallengeRequest()
                .SetShortCode(partnershipCode)
                .SetState("COMPLETE")
                .SetEntryCount(50)
                .Send((response) => {
                    int counts = 0;
                    int y = 0;
                    foreach (var challenge in response.ChallengeInstances)
                    {
                        y++;
                        // This uses <, unlike the <= in ShowMore_Pvp, so the row at position
                        // pshipCompletedListCount is reconsidered. The pshipGames check stops it
                        // from being shown twice.
                        if (y < pshipCompletedListCount || pshipGames.Contains(challenge.ChallengeId))
                        {
                            continue;
                        }
                        if (challenge.ScriptData.GetDouble("endTime").HasValue)
                        {
                            if (timeNow > challenge.ScriptData.GetDouble("endTime").Value)
                            {
                                continue;
                            }
                        }
                        counts++;
                        GameObject game = Instantiate(partnershipPrefab_Completed);
                        game.transform.SetParent(completedGrid_Partnership.transform, false);
                        game.transform.localScale = Vector3.one;
                        completedGames.Add(game);
                        var refer = game.GetComponent<CompletedPartnershipGame>();
                        if (challenge.ScriptData.GetInt("totalRuns").HasValue)
                        {
                            refer.totalRuns = challenge.ScriptData.GetInt("totalRuns").Value;
                        }
                        if (challenge.ScriptData.GetInt(UserManager.instance.userId + "runs").HasValue)
                        {
                            refer.myTotalRuns = challenge.ScriptData.GetInt(UserManager.instance.userId + "runs").Value;
                        }
                        refer.myRunsSet = challenge.ScriptData.GetIntList(UserManager.instance.userId + "runsSet");
                        if (challenge.ScriptData.ContainsKey("bot") && challenge.ScriptData.GetString("bot") != null)
                        {
                            refer.facebookID = "X";
                            refer.partnerName = challenge.ScriptData.GetString("bot");
                            refer.id = botID;
                            refer.partnerTotalRuns = challenge.ScriptData.GetInt("56dfab0ab545f904b803de20runs").Value;
                            refer.partnerRunsSet = challenge.ScriptData.GetIntList("56dfab0ab545f904b803de20runsSet");
                        }
                        else
                        {
                            if (challenge.Challenger.Id == UserManager.instance.userId)
                            {
                                // Unlike GetPartnerships, there is no fallback to the Challenged
                                // list here, so the Accepted list is expected to hold both
                                // players.
                                var detail = new List<ListChallengeResponse._Challenge._PlayerDetail>(challenge.Accepted);
                                int i;
                                if (detail[0].Id == UserManager.instance.userId)
                                {
                                    i = 1;
                                }
                                else
                                {
                                    i = 0;
                                }
                                if (detail[i].ExternalIds != null && detail[i].ExternalIds.ContainsKey("FB") && detail[i].ExternalIds.GetString("FB") != null)
                                {
                                    refer.facebookID = detail[i].ExternalIds.GetString("FB").ToString();
                                }
                                else
                                {
                                    refer.facebookID = "X";
                                }
                                refer.partnerName = detail[i].Name;
                                refer.id = detail[i].Id;
                                if (challenge.ScriptData.GetInt(detail[i].Id + "runs").HasValue)
                                {
                                    refer.partnerTotalRuns = challenge.ScriptData.GetInt(detail[i].Id + "runs").Value;
                                }
                                refer.partnerRunsSet = challenge.ScriptData.GetIntList(detail[i].Id + "runsSet");
                            }
                            else
                            {
                                if (challenge.Challenger.ExternalIds != null && challenge.Challenger.ExternalIds.ContainsKey("FB") && challenge.Challenger.ExternalIds.GetString("FB") != null)
                                {
                                    refer.facebookID = challenge.Challenger.ExternalIds.GetString("FB").ToString();
                                }
                                else
                                {
                                    refer.facebookID = "X";
                                }
                                refer.partnerName = challenge.Challenger.Name;
                                refer.id = challenge.Challenger.Id;
                                if (challenge.ScriptData.GetInt(challenge.Challenger.Id + "runs").HasValue)
                                {
                                    refer.partnerTotalRuns = challenge.ScriptData.GetInt(challenge.Challenger.Id + "runs").Value;
                                }
                                if (challenge.ScriptData.ContainsKey(challenge.Challenger.Id + "runsSet"))
                                {
                                    refer.partnerRunsSet = challenge.ScriptData.GetIntList(challenge.Challenger.Id + "runsSet");
                                }
                            }
                        }
                        if(partnershipCode == "guestpartnership")
                        {
                            refer.level = 1;
                            refer.exp = 0;
                            refer.multiplier = 10;
                        }
                        else
                        {
                            // The level stored in the game is used, or the player's current level
                            // if none was saved.
                            refer.level = challenge.ScriptData.GetInt(UserManager.instance.userId + "level") ?? UserManager.instance.GetLevel();
                            refer.exp = challenge.ScriptData.GetInt(UserManager.instance.userId + "exp") ?? demo;
                            // The multiplier is read here as an int, so any fractional value
                            // stored as a float would not come through.
                            refer.multiplier = challenge.ScriptData.GetInt(UserManager.instance.userId + "multiplier") ?? demo2 * 10;
                        }                       
                        if (challenge.ScriptData.GetDouble("endTime").HasValue)
                        {
                            var endTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(challenge.ScriptData.GetDouble("endTime").Value).ToLocalTime();
                            refer.endDateText.text = endTime.ToString("H:mm MM/dd/yy");
                        }
                        else
                        {
                            refer.endDateText.text = string.Empty;
                        }
                    }  
                });
    }

    /// <summary>
    /// dragY keeps the start position so EndDrag can measure the total pull, while dragBegin tracks
    /// the last frame for incremental movement.
    /// </summary>
    public void BeginDrag_Partnership(BaseEventData data)
    {
        dragY = Input.mousePosition.y;
        dragBegin = dragY;
    }
    public void Drag_Partnership(BaseEventData data)
    {
        dragEnd = Input.mousePosition.y;
        // The panel moves 0.001 units per pixel dragged, set by panelDirection in Start.
        pshipPanel.Translate(panelDirection * (dragEnd - dragBegin));
        dragBegin = dragEnd;
    }
    public void EndDrag_Partnership(BaseEventData data)
    {
        // dragY becomes start minus end, so a downward pull of more than 30 pixels triggers a
        // refresh. The panel snaps back either way.
        dragY -= Input.mousePosition.y;
        pshipPanel.position = initialPanelPosition;
        // For example, starting at y 500 and ending at 460 gives 40, which triggers a refresh.
        // Ending at 480 gives 20 and only resets the panel. An upward drag gives a negative value
        // and never refreshes.
        if (dragY > 30)
        {
            GetPartnerships();
        }
    }

    public void BeginDrag_Pvp(BaseEventData data)
    {
        dragY = Input.mousePosition.y;
        dragBegin = dragY;
    }
    public void Drag_Pvp(BaseEventData data)
    {
        dragEnd = Input.mousePosition.y;
        // Lerp with t of 0.001 moves the panel 0.001 of the pixel delta, about the same rate as
        // the partnership drag.
        pvpPanel.transform.position = new Vector3(pvpPanel.transform.position.x, Mathf.Lerp(pvpPanel.transform.position.y, pvpPanel.transform.position.y + (dragEnd - dragBegin), 0.001f), pvpPanel.transform.position.z);
        dragBegin = dragEnd;
    }
    public void EndDrag_Pvp(BaseEventData data)
    {
        dragY -= Input.mousePosition.y;
        // This resets to the position recorded from pvpPanel in Start. The partnership panel uses
        // the same initialPanelPosition.
        pvpPanel.position = initialPanelPosition;
        // Same 30-pixel downward pull as the partnership panel, here refreshing the pvp lists.
        if (dragY > 30)
        {
            GetPvpGames();
        }
    }

    /// <summary>
    /// Setting the counter to 0 makes GetPartnerships skip the completed list until new games end
    /// and raise it again.
    /// </summary>
    public void ClearCompletedPartnershipHistory()
    {
        // Guests are unaffected on the next refresh, because GetPartnerships always requests 8
        // completed games for them whatever this counter holds.
        PlayerPrefs.SetInt("Partnerships", 0);
        for (int i = 0; i < completedGames.Count; i++)
        {
            Destroy(completedGames[i]);
        }
        showMorePshipButton.SetActive(false);
        completedGames.Clear();
        completedGrid_Partnership.SetActive(false);
    }
    /// <summary>
    /// Setting "Pvps" to 0 hides completed PvP games until new ones end and raise the counter.
    /// </summary>
    public void ClearCompletedPvpHistory()
    {
        // As with partnerships, guests still get 8 completed pvp games on the next refresh, since
        // their entry count does not read this counter.
        PlayerPrefs.SetInt("Pvps", 0);
        for (int i = 0; i < completedPvpGames.Count; i++)
        {
            Destroy(completedPvpGames[i]);
        }
        showMorePvpButton.SetActive(false);
        completedPvpGames.Clear();
        completedGrid_Pvp.SetActive(false);
    }
    /// <summary>
    /// Guest partnerships are destroyed on quit. Durable requests are queued by GameSparks and can
    /// still go out later if the app closes first.
    /// </summary>
    private void OnApplicationQuit()
    {
        KillGuestPartnerhips();
    }
}
