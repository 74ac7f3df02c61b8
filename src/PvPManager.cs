/*
 * Runs the client side of a six-ball, head-to-head quiz cricket match played through GameSparks
 * challenges. Start registers listeners. A challenge-start message fills in the opponent's details
 * and calls StartPvP. "pvpturntaken" script messages refetch the challenge and reveal the
 * opponent's ball once both players have played it. Won, lost and drawn messages post stats and
 * show the scorecard. Each ball runs NewQuestion, then QuestionManager's RunsScored event, then
 * DelayedSendCoroutine, then ShowOpponentMove, then LoadImage, and the cycle repeats until
 * ballCount reaches 6. ballCount, ballCountOpponent and roundCount together make each round
 * advance only once.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

using GameSparks.Core;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Api.Messages;
using GameSparks.Platforms;
using System.Collections.Generic;
using System;
/// <summary>
/// Scene component reached through the static Instance; it holds all per-match state between the
/// GameSparks listeners, the coroutines and the UI buttons.
/// </summary>
public class PvPManager : MonoBehaviour {
	/// <summary>
	/// Assigned in Start, so it stays null until this component has started.
	/// </summary>
	public static PvPManager Instance;
	/// <summary>
	/// "x" means no challenge has started yet; the turn-taken handler ignores messages while it
	/// holds this value.
	/// </summary>
	public string challengeId="x";

	public Animator pvpAnimator;
	public Animator lastBallMessage;
	public Button rematchButton;
	public Button chatButton;
	public Button chatButton2;
	public Button highlightsButton;

	/// <summary>
	/// Only cleared here, by GoToMainMenu; receivedChallenge also makes that method destroy the
	/// active received-challenge object.
	/// </summary>
	public bool offlineChallenge;
	public bool receivedChallenge;

	/// <summary>
	/// ScorecardCoroutine waits until ScorecardLoaded sets this; GoToMainMenu resets it.
	/// </summary>
	public bool scorecardLoaded;
	public bool questionsOpen;
	public bool summaryOpen;

	public GameObject view;
	public GameObject incomingInvite;
	public GameObject summaryBG;
	public GameObject pvpCompleteButtons;
	public GameObject pvpSummaryButtons;
	public ScreenshotScript[] screenshots;

	public PopupScript scorecard_multiplierLabel;
	public PopupScript scorecard_multiplierText;
	public PopupScript scorecard_scoreLabel;
	public PopupScript scorecard_scoreText;
	public PopupScript scorecard_bonusLabel;
	public PopupScript scorecard_bonusText;
	public PopupScript scorecard_totalLabel;
	public PopupScript scorecard_totalText;
	public PopupScript scorecard_result;

	

	

	/// <summary>
	/// Set from the start message. The challenger holds each turn in DelayedSendCoroutine until the
	/// opponent has played, and it is the side that creates the rematch challenge.
	/// </summary>
	private bool isChallenger;
	/// <summary>
	/// Raised after the sixth ball or a disconnection win; GameComplete waits on it and then lowers
	/// it again.
	/// </summary>
	private bool sessionComplete;
	/// <summary>
	/// waitingForRematch is this player's pending request; opponentWaitingForRematch records a
	/// "rematch" message that arrived first. Rematch and the "rematch" handler read both to decide
	/// who calls InitiateRematch.
	/// </summary>
	private bool waitingForRematch;
	private bool opponentWaitingForRematch;
	/// <summary>
	/// Set by StartPvP; GoToMainMenu sends noRematch only while it is true, then clears it.
	/// </summary>
	private bool isInPvp;
	public string selfId;
	public string opponentId;
	public string opponentFbId;

	private bool anotherOpponentWaiting = true;			//this is to prevent "OPPONENT disconnted" msg being shown after "another opponent"

	/// <summary>
	/// Balls this player has sent, 0 to 6. It indexes the per-ball arrays before
	/// DelayedSendCoroutine increments it, so the server receives 1-based ball numbers.
	/// </summary>
	private int ballCount;
	/// <summary>
	/// The opponent's ball count, copied from the server value stored under opponentId+"BallCount".
	/// </summary>
	private int ballCountOpponent;

	private int runsSelf;
	private int runsOpponent;
	/// <summary>
	/// StartPvP sets this to -1. After the first ball, an unchanged total between two turns counts
	/// as an opponent wicket.
	/// </summary>
	private int previousRunsOpponent;

	/// <summary>
	/// Six slots, one per ball, filled at index ballCount; SendAllData sends them together at the
	/// end.
	/// </summary>
	private int[] questions = new int[6];
	private int[] scorePerBall = new int[6];
	private string[] myAnswers = new string[6];
	private int targetQuestion;
	private int currentScreenshot;
	/// <summary>
	/// StartPvP sets it to 1. Round n is revealed only when ballCount, ballCountOpponent and
	/// roundCount all equal n, and then it becomes n+1. So either the turn message or this player's
	/// own send response shows the move, whichever sees the condition first, and the other one
	/// skips it.
	/// </summary>
	private int roundCount;    //round = balls played by me + balls played by opponent. used to control only one request per ball.

	private int fourCount;
	private int sixCount;

	/// <summary>
	/// A ball that scores zero runs counts as a wicket for that side.
	/// </summary>
	private int selfWickets;
	private int opponentWickets;

	private string answerSelf;
	private string opponentAnswer; 

	//UI Elements
	public Image profilePicSelf;
	public Image profilePicOpponent;
	public Text levelSelf;
	public Text levelOpponent;
	public Text nameSelf;
	public Text nameOpponent;
	public Text scoreSelf;
	public Text scoreOpponent;
	public Text ballCountText;
	public Text ballCountText2;
	public Text resultText;
	public Text resultText2;
	public Text waitingStatusText;
	public Text incomingInviteText;

	Texture2D tex;

	
	
	/// <summary>
	/// Registers the four GameSparks message listeners. The listeners do all the match work; this
	/// method only resets the question and screenshot indexes.
	/// </summary>
	void Start()
	{
		Instance=this;

		targetQuestion = 0;
		currentScreenshot = 0;

		//This happens when challenge is started. Could be user accept a random chanllenge or a friend's challenge
		GameSparks.Api.Messages.ChallengeStartedMessage.Listener += message =>
		{
			// Only "pvp" challenges are handled; every other short code is ignored.
			if (message.Challenge.ShortCode == "pvp") 
			{
				// Reset first, so a "norematch" that arrives before any opponent turn is treated
				// as abandoning the match at its start.
				ballCountOpponent = 0;

				IdleHandler.Instance.StopIdle();

				//received a "norematch" message so just pop this challenge.
				if (!ChallengeManager.instance.waitForPvP) 
				{
					// Tells the challenger this player will not play, and skips all UI and state
					// setup.
					new LogEventRequest()
						.SetEventKey("noRematch")
						.SetEventAttribute("opponent", message.Challenge.Challenger.Id)
						.Send((sendResponse) => {});
					return;		//Important !!!!!
				}
				ChallengeManager.instance.waitForPvP = false;

				ChallengeManager.instance.pvpPreloader.SetActive(false);
				ChallengeManager.instance.pvpPreloaderFriend_Loading.SetActive(false);
				ChallengeManager.instance.pvpPreloaderFriend.SetActive(false);	
				Debug.Log("***********   1   *************");
				// selfId must be set before the script data below is read, because runs are keyed
				// by player id.
				selfId = UserManager.instance.userId;

				scoreSelf.text = "0/0";
				scoreOpponent.text = "0/0";

				nameSelf.text = UserManager.instance.userName;
				profilePicSelf.sprite = UserManager.instance.profilePicture.sprite;

				ChallengeStartedMessage._Challenge challenge = message.Challenge;

				challengeId = challenge.ChallengeId;


				//this player is the challenger
				if (challenge.Challenger.Id == UserManager.instance.userId) 
				{
					isChallenger = true;
					List<ChallengeStartedMessage._Challenge._PlayerDetail> acceptedPlayers = new List<ChallengeStartedMessage._Challenge._PlayerDetail>(challenge.Accepted);
					int opponentIndex = 1;
					if (acceptedPlayers[0].Id == UserManager.instance.userId) {
						opponentIndex = 1;
					} else {
						opponentIndex = 0;
					}
					// A Facebook id loads the opponent's picture asynchronously. Otherwise "X"
					// selects the default sprite, and ViewProfile later does nothing.
					if (acceptedPlayers[opponentIndex].ExternalIds != null && acceptedPlayers[opponentIndex].ExternalIds.ContainsKey("FB")) {
						opponentFbId = acceptedPlayers[opponentIndex].ExternalIds.GetString("FB");
						StartCoroutine(getFBPicture());
					} else {
						opponentFbId = "X";
						profilePicOpponent.sprite = UserManager.instance.defaultSprite;
					}
					opponentId = acceptedPlayers[opponentIndex].Id;
					nameOpponent.text = acceptedPlayers[opponentIndex].Name;
				}
				//this player is the opponent
				else 
				{
					isChallenger = false;
					if (challenge.Challenger.ExternalIds != null && challenge.Challenger.ExternalIds.ContainsKey("FB"))
					{
						opponentFbId = challenge.Challenger.ExternalIds.GetString("FB");
						StartCoroutine(getFBPicture());
					} else {
						opponentFbId = "X";
						profilePicOpponent.sprite = UserManager.instance.defaultSprite;
					}
					opponentId = challenge.Challenger.Id;
					nameOpponent.text = challenge.Challenger.Name;
				}


				// If the start message lacks the target question or the opponent's level, the
				// challenge is fetched again durably. StartPvP runs only once that data is
				// present; a refetch that fails or still lacks the target question is handled
				// as a lost connection.
				if(challenge.ScriptData == null || 
					!(challenge.ScriptData.GetInt("targetQuestion").HasValue && challenge.ScriptData.GetInt(opponentId+"level").HasValue) ) 
				{
					new GetChallengeRequest()
						.SetChallengeInstanceId(message.Challenge.ChallengeId)
						.SetDurable(true)
						.Send(response => {

							if (!response.HasErrors && response.Challenge.ScriptData != null && response.Challenge.ScriptData.GetInt("targetQuestion").HasValue) 
							{
								// Runs keyed by the bare player id are optional; when absent, the
								// current totals are kept.
								if (response.Challenge.ScriptData.GetInt(selfId).HasValue) 
								{
									runsSelf = response.Challenge.ScriptData.GetInt(selfId).Value;
								}
								if (response.Challenge.ScriptData.GetInt(opponentId).HasValue) 
								{
									runsOpponent = response.Challenge.ScriptData.GetInt(opponentId).Value;
								}
								targetQuestion = response.Challenge.ScriptData.GetInt("targetQuestion").Value;

								levelOpponent.text = "Level "+response.Challenge.ScriptData.GetInt(opponentId+"level").ToString();
								levelSelf.text = "Level "+UserManager.instance.GetLevel().ToString();

								// Starts the match only on a successful refetch; an error or
								// missing data hands off to the idle handler's disconnection path.
								StartPvP();
							}
							else
							{
								IdleHandler.Instance.HandlePvpDisconnection();
							}
						});
				} 
				else 
				{
					if (challenge.ScriptData.GetInt(selfId).HasValue) 
					{
						runsSelf = challenge.ScriptData.GetInt(selfId).Value;
					}
					if (challenge.ScriptData.GetInt(opponentId).HasValue) 
					{
						runsOpponent = challenge.ScriptData.GetInt(opponentId).Value;
					}
					// .Value is safe here because this branch is reached only when the condition
					// above found targetQuestion.
					targetQuestion = challenge.ScriptData.GetInt("targetQuestion").Value;
					
					levelOpponent.text = "Level "+challenge.ScriptData.GetInt(opponentId+"level").ToString();
					levelSelf.text = "Level "+UserManager.instance.GetLevel().ToString();

					StartPvP();
				}




			}
		};

		// Dispatches on ExtCode: "pvpturntaken", "stopTimer", "rematch", "norematch" and
		// "busyMessage".
		GameSparks.Api.Messages.ScriptMessage.Listener += message =>
		{
			if (message.ExtCode == "pvpturntaken") 
			{
				// Ignored until a challenge has started, and in matches against the bot.
				if(challengeId=="x" || opponentId=="Bot")
					return;

				IdleHandler.Instance.StopIdle();

				// A durable fetch reads the opponent's latest ball count, runs and answer from the
				// challenge script data.
				new GetChallengeRequest()
					.SetChallengeInstanceId(challengeId)
					.SetDurable(true)
					.Send(response => {

					if (response.HasErrors) {
						return;
					}
					// AnotherOpponent sets opponentId to "X", so replies that arrive after leaving
					// are dropped.
					if (opponentId == "X") {
						return;
					}
					GetChallengeResponse._Challenge challenge = response.Challenge;

					targetQuestion = challenge.ScriptData.GetInt("targetQuestion").Value;
					ballCountOpponent = (int)challenge.ScriptData.GetNumber(opponentId+"BallCount").Value;
					runsOpponent = (int)challenge.ScriptData.GetNumber(opponentId+"runs").Value;
					opponentAnswer = challenge.ScriptData.GetString(opponentId+"answer");

					QuestionManager.Instance.StopTimer();

					// First ball: a wicket if the opponent's total is 0. Later balls: a wicket if
					// the total has not changed, so totals of 10 and then 10 add a wicket.
					if (ballCountOpponent == 1) {
						if (runsOpponent == 0) {
							opponentWickets++;
						}
					} else {
						if ((runsOpponent - previousRunsOpponent) == 0) {
							opponentWickets++;
						}
					}
					previousRunsOpponent = runsOpponent;

					//If opponent wants more time, ball count on our side may be 1 less. make sure it is not.
					if (ballCountOpponent == roundCount + 1) {
						ballCountOpponent--;
					}

					// Both sides are on the same ball and this round has not been shown yet. Any
					// running WaitCoroutine poll is stopped before the move is revealed.
					if (ballCountOpponent == ballCount && roundCount == ballCount) {
						roundCount++;
						StopCoroutine("WaitCoroutine");
						StartCoroutine(ShowOpponentMove());
					}
				});


			}
			else if (message.ExtCode == "stopTimer") {
				QuestionManager.Instance.StopTimer();
			}
			else if (message.ExtCode == "rematch") {
				// Otherwise the request is stored, so this player's own Rematch click can act on
				// it.
				if (isChallenger && waitingForRematch) {			//if this user is the challenger and already waiting, start the rematch
					InitiateRematch();
				}
				else {
					opponentWaitingForRematch = true;
					waitingStatusText.text = "OPPONENT REQUESTED REMATCH";
				}
			}
			//if someone send a "No Rematch" message
			else if (message.ExtCode == "norematch")
			{
				// The opponent left before playing a ball: unhook scoring, stop questions and
				// return to the games panel.
				if (ballCountOpponent == 0 && message.Data.GetString("Opponent")==opponentId) {				//if this happens after the start
					QuestionManager.Instance.RunsScored -= new QuestionManager.RunsScoredDelegate(RunsScored);
					QuestionManager.Instance.StopALl();

					view.SetActive(false);
					ChallengeManager.instance.pvpPreloader.SetActive(false);
					MainMenuScript.Instance.ShowPVPGamesPanel();
					AudioManager.Instance.StopGameMusic();
				}
				else if (waitingForRematch && !anotherOpponentWaiting){
					ChallengeManager.instance.waitForPvP = false;
					waitingStatusText.text = "OPPONENT LEFT";
					waitingForRematch = false;
					rematchButton.interactable = false;
				}
				else if (anotherOpponentWaiting && message.Data.GetString("Opponent")==opponentId) {
					anotherOpponentWaiting = false;
					view.SetActive(false);
					QuestionManager.Instance.RunsScored -= new QuestionManager.RunsScoredDelegate(RunsScored);
					QuestionManager.Instance.StopALl();
					AudioManager.Instance.StopGameMusic();
				}
				else  if (message.Data.GetString("Opponent")==opponentId) {
					waitingStatusText.text = "OPPONENT LEFT";
					rematchButton.interactable = false;
				}
			}

			else if (message.ExtCode == "busyMessage") {
				// Marks this user available again.
				UserManager.instance.UpdateAvailableStatus(1);
			}
		};





		// Bails are granted before the challenge filter below, so every won message for a Facebook
		// user adds 5.
		GameSparks.Api.Messages.ChallengeWonMessage.Listener += message =>
		{
			//give additional bails for winning pvp
			if (UserManager.instance.facebookId != "X") {
				IAPManager.Instance.AddBails(5);
			}

			// Only a live (not "offline") "pvp" challenge that matches the current challengeId
			// gets the result handling.
			if (message.Challenge.ShortCode == "pvp" && !message.Challenge.ScriptData.ContainsKey("offline") && message.Challenge.ChallengeId == challengeId)
			{
				var challenge = message.Challenge;

				// A DCWinner entry means the win came from the opponent disconnecting, so the
				// remaining balls are not played.
				if (challenge.ScriptData.GetString("DCWinner") != null) 
				{
					highlightsButton.interactable = false;
					anotherOpponentWaiting = false;

					//skip ball play here. show DC message . this player has won. 
					QuestionManager.Instance.Disconnection();

					// Halts a pending turn send and any polling so neither runs on after the match
					// has ended.
					StopCoroutine("DelayedSendCoroutine");	//this is to prevent a timer error in the middle of the queue
					StopWaiting();

					IdleHandler.Instance.reconnectAttemptPanel.SetActive(false);

					waitingStatusText.text = "OPPONENT DISCONNECTED";
					ClipScript.Instance.isPvP = false;
					QuestionManager.Instance.isPvp=false;
					sessionComplete = true;

					//send "perfect over" if all out
					if (UserManager.instance.facebookId != "X") 
					{
						// The last ball is counted twice in RunsScored, so six sixes give 5×6 +
						// 2×6 = 42.
						if (runsSelf == 42) {
							new LogEventRequest()
								.SetEventKey("addPerfectOver")
									.SetEventAttribute("count", 1)
									.Send((response) => {});
						}
						new LogEventRequest()
							.SetEventKey("addRuns")
								.SetEventAttribute("runs",runsSelf)
								.Send((response) => {});
					}
				}


				AudioManager.Instance.StopGameMusic();

				//if this player is the challenger, send all the data to the server.
				if (message.Challenge.Challenger.Id == UserManager.instance.userId) {
					SendAllData();
				} else {
					Invoke("SendAllData", 1f);
				}


				pvpCompleteButtons.SetActive(true);
				pvpSummaryButtons.SetActive(false);

				UserManager.instance.UpdateAvailableStatus(1);

				resultText2.text = "YOU WIN!";
				ballCountOpponent = (int)challenge.ScriptData.GetNumber(opponentId+"BallCount").Value;
				runsOpponent = (int)challenge.ScriptData.GetNumber(opponentId+"runs").Value;
				opponentAnswer = challenge.ScriptData.GetString(opponentId+"answer");

				ClearScorecard();
				// A win adds a bonus of 100 before the multiplier. For example, 30 runs at 1.5
				// gives (30+100)×1.5 = 195.
				float mul = UserManager.instance.GetMultiplier();
				ShowScorecard(runsSelf, 100, mul, (int)((runsSelf+100) * mul), "YOU WIN");

				// GameComplete fires the animator trigger after one second and then waits for
				// sessionComplete.
				StartCoroutine(GameComplete("Win"));

				UserManager.instance.PlayConfetti();

				//Update exp bar
				if (UserManager.instance.facebookId != "X") {
					// Experience gained on a win is the runs plus the 100 bonus.
					UserManager.instance.SetExpImage (runsSelf + 100, true, 2f);

					new LogEventRequest()
						.SetEventKey("updateStats_pvp")
						.SetEventAttribute("result", "wins")
						.SetEventAttribute("runs", runsSelf)
						.SetEventAttribute("fours", fourCount)
						.SetEventAttribute("sixes", sixCount)
						.SetDurable(true)
						.Send((response) => {
							UserManager.instance.UpdateStats();
						});
				} 
				else {
					// Guests keep stats locally. The extra true argument marks a 42-run innings.
					if (runsSelf != 42) {
						UserManager.instance.UpdateGuestStats_Pvp (true, false, (int)challenge.ScriptData.GetNumber(UserManager.instance.userId + "runs").Value);
					} else {
						UserManager.instance.UpdateGuestStats_Pvp (true, false, (int)challenge.ScriptData.GetNumber(UserManager.instance.userId + "runs").Value, true);
					}
				}
				UserManager.instance.NewSessionPlayed ();

				if (UserManager.instance.facebookId != "X") {
					UserManager.instance.EnablePvpExpBar ();
				} else {
					UserManager.instance.DisablePvpExpBar ();
				}

				Invoke ("ShowAd", 1.5f);
			}
		};
		
		// Stats for a disconnection loss are posted for any challenge carrying DCWinner;
		// disconnection handling runs only when it is the current challenge.
		GameSparks.Api.Messages.ChallengeLostMessage.Listener += message =>
		{
			if (message.Challenge.ScriptData.GetString("DCWinner") != null) //if this is an opponent winning by default because of DC
			{
				var challenge = message.Challenge;
				if (UserManager.instance.facebookId != "X") 
				{
					int runs = 0;
					int fours = 0;
					int sixes = 0;
					// Each stat defaults to 0 when the script data lacks it.
					if (challenge.ScriptData.GetNumber(UserManager.instance.userId + "runs").HasValue) {
						runs = (int)challenge.ScriptData.GetNumber(UserManager.instance.userId + "runs").Value;
					}
					if (challenge.ScriptData.GetNumber(UserManager.instance.userId + "fours").HasValue) {
						fours = (int)challenge.ScriptData.GetNumber(UserManager.instance.userId + "fours").Value;
					}
					if (challenge.ScriptData.GetNumber(UserManager.instance.userId + "sixes").HasValue) {
						sixes = (int)challenge.ScriptData.GetNumber(UserManager.instance.userId + "sixes").Value;
					}
					new LogEventRequest()
						.SetEventKey("updateStats_pvp")
							.SetEventAttribute("result", "losses")
							.SetEventAttribute("runs", runs)
							.SetEventAttribute("fours", fours)
							.SetEventAttribute("sixes", sixes)
							.SetDurable(true)
							.Send((response) => {
								UserManager.instance.UpdateStats();
							});
				} 
				else {
					UserManager.instance.UpdateGuestStats_Pvp (false, false, (int)challenge.ScriptData.GetNumber(UserManager.instance.userId+"runs").Value);
				}


				if (message.Challenge.ChallengeId == challengeId) 
				{
					IdleHandler.Instance.pauseHandle = true;
					IdleHandler.Instance.HandlePvpDisconnection();
				}
			}


			else if (message.Challenge.ShortCode == "pvp" && !message.Challenge.ScriptData.ContainsKey("offline") && message.Challenge.ChallengeId == challengeId) {
				
				var challenge = message.Challenge;

				if (message.Challenge.Challenger.Id == UserManager.instance.userId) {
					SendAllData();
				} else {
					Invoke("SendAllData", 1f);
				}

				pvpCompleteButtons.SetActive(true);
				pvpSummaryButtons.SetActive(false);

				UserManager.instance.UpdateAvailableStatus(1);

				AudioManager.Instance.StopGameMusic();

				resultText2.text = "YOU LOSE!";
				ballCountOpponent = (int)challenge.ScriptData.GetNumber(opponentId+"BallCount").Value;
				runsOpponent = (int)challenge.ScriptData.GetNumber(opponentId+"runs").Value;
				opponentAnswer = challenge.ScriptData.GetString(opponentId+"answer");

				float mul = UserManager.instance.GetMultiplier();
				// A bonus of -1 hides the bonus rows, and the total is runs × multiplier; for
				// example, 24 runs at 1.5 gives 36.
				ShowScorecard(runsSelf, -1, mul, (int)(runsSelf*mul), "YOU LOSE");
				// The scorecard coroutine yields a frame before showing anything, so this clear
				// runs first even though it is called second.
				ClearScorecard();

				// The end animation plays only for a loss on the field; a disconnection loss just
				// cancels a pending turn send.
				if (challenge.ScriptData.GetString("DCWinner") == null) {
					StartCoroutine(GameComplete("Lose"));
				} else {
					StopCoroutine("DelayedSendCoroutine");	//this is to prevent a timer error in the middle of the queue
				}

				IdleHandler.Instance.reconnectAttemptPanel.SetActive(false);

				if (UserManager.instance.facebookId != "X") {
					//Update exp bar
					UserManager.instance.SetExpImage (runsSelf, true, 2f);

					new LogEventRequest()
						.SetEventKey("updateStats_pvp")
							.SetEventAttribute("result", "losses")
							.SetEventAttribute("runs", runsSelf)
							.SetEventAttribute("fours", fourCount)
							.SetEventAttribute("sixes", sixCount)
							.SetDurable(true)
							.Send((response) => {
							UserManager.instance.UpdateStats();
						});
				} 
				else {
					UserManager.instance.UpdateGuestStats_Pvp (false, false, (int)challenge.ScriptData.GetNumber(UserManager.instance.userId+"runs").Value);
				}
				UserManager.instance.NewSessionPlayed ();

				if (UserManager.instance.facebookId != "X") {
					UserManager.instance.EnablePvpExpBar ();
				} else {
					UserManager.instance.DisablePvpExpBar ();
				}
				Invoke ("ShowAd", 1.5f);
			}
		};
		
		// A draw grants 2 bails to Facebook users, again before the challenge filter.
		GameSparks.Api.Messages.ChallengeDrawnMessage.Listener += message =>
		{

			if (UserManager.instance.facebookId != "X") {
				IAPManager.Instance.AddBails(2);
			}


			if (message.Challenge.ShortCode == "pvp" && !message.Challenge.ScriptData.ContainsKey("offline") && message.Challenge.ChallengeId == challengeId) {

				if (message.Challenge.Challenger.Id == UserManager.instance.userId) {
					SendAllData();
				} else {
					Invoke("SendAllData", 1f);
				}
				pvpCompleteButtons.SetActive(true);
				pvpSummaryButtons.SetActive(false);

				UserManager.instance.UpdateAvailableStatus(1);

				AudioManager.Instance.StopGameMusic();

				var challenge = message.Challenge;

				resultText2.text = "DRAW";
				ballCountOpponent = (int)challenge.ScriptData.GetNumber(opponentId+"BallCount").Value;
				runsOpponent = (int)challenge.ScriptData.GetNumber(opponentId+"runs").Value;
				opponentAnswer = challenge.ScriptData.GetString(opponentId+"answer");		

				ClearScorecard();
				float mul = UserManager.instance.GetMultiplier();
				// A draw adds a bonus of 50 before the multiplier. For example, 20 runs at 2.0
				// gives (20+50)×2 = 140.
				ShowScorecard(runsSelf, 50, mul, (int)((runsSelf + 50) * mul), "DRAW");

				// A draw uses the "Win" animator trigger.
				StartCoroutine(GameComplete("Win"));

				if (UserManager.instance.facebookId != "X") {
					//Update exp bar
					UserManager.instance.SetExpImage (runsSelf + 50, true, 2f);

					new LogEventRequest()
						.SetEventKey("updateStats_pvp")
							.SetEventAttribute("result", "draws")
							.SetEventAttribute("runs", runsSelf)
							.SetEventAttribute("fours", fourCount)
							.SetEventAttribute("sixes", sixCount)
							.SetDurable(true)
							.Send((response) => {
							UserManager.instance.UpdateStats();
						});
				} 
				else {
					if (runsSelf != 42) {
						UserManager.instance.UpdateGuestStats_Pvp (false, true, (int)challenge.ScriptData.GetNumber(UserManager.instance.userId + "runs").Value);
					} else {
						UserManager.instance.UpdateGuestStats_Pvp (false, true, (int)challenge.ScriptData.GetNumber(UserManager.instance.userId + "runs").Value, true);
					}
				}
				UserManager.instance.NewSessionPlayed ();

				if (UserManager.instance.facebookId != "X") {
					UserManager.instance.EnablePvpExpBar ();
				} else {
					UserManager.instance.DisablePvpExpBar ();
				}

				Invoke ("ShowAd", 1.5f);
			}
		};
	}

	#region button click functions

	// To view the selected profile
	public void ViewProfile(){
		// Only opponents with a Facebook id have a profile to open.
		if (opponentFbId != "X") {
			ProfileView.Instance.GetPlayerData(opponentId, opponentFbId, nameOpponent.text);
		}
	}





	
	/// <summary>
	/// Resets every per-match counter and UI field, subscribes to QuestionManager scoring, and asks
	/// the first question. It is also the entry point for each rematch.
	/// </summary>
	public void StartPvP()	//First call's this function
	{
		pvpAnimator.SetTrigger("Start");

		isInPvp = true;

		//Play game music
		AudioManager.Instance.PlayGameMusic();

		//if a chatted opponent starts a game. hide the falsh message on add friends button.
		if (opponentId == ChallengeManager.instance.friendId) {
			ChallengeManager.instance.pvpPreloaderFriend.SetActive (false);
			ChallengeManager.instance.pvpPreloaderFriend_Loading.SetActive (false);
			ChallengeManager.instance.friendId = "X";
		}

		for (int i = 0; i < 6; ++i) {
			scorePerBall [i] = 0;
		}

		//UI
		waitingStatusText.text = string.Empty;
		rematchButton.interactable = true;
		highlightsButton.interactable = true;
		waitingForRematch = false;
		opponentWaitingForRematch = false;

		runsSelf = 0;
		runsOpponent = 0;
		// -1 cannot equal a real total, so the first-ball rule in the turn handler handles ball
		// one.
		previousRunsOpponent = -1;
		ballCount = 0;

		selfWickets = 0;
		opponentWickets = 0;

		fourCount = 0;
		sixCount = 0;

		ballCountOpponent = 0;
		currentScreenshot = 0;

		ballCountText.text = "0.0";
		ballCountText2.text = "0.0";

		// Unsubscribed after the sixth ball and in the norematch exit paths.
		QuestionManager.Instance.RunsScored += new QuestionManager.RunsScoredDelegate(RunsScored);

		MainMenuScript.Instance.StartingPvP();
		view.SetActive(true);

		QuestionManager.Instance.isPvp=true;
		ClipScript.Instance.isPvP = true;


		// ballCount is 0 here, so the first target question goes into slot 0.
		NewQuestion();

		// Set after NewQuestion, ready for the first round's check.
		roundCount = 1;

		// Guests (facebookId "X") cannot chat from the match screen.
		if (UserManager.instance.facebookId == "X") {
			chatButton2.interactable = false;
		} else {
			chatButton2.interactable = true;
		}
	}
	
	/// <summary>
	/// Stores the server's target question for the coming ball, then asks QuestionManager for it
	/// and starts a 24-second idle watch that reports a stalled opponent turn.
	/// </summary>
	void NewQuestion() {
		questions[ballCount] = targetQuestion;

		QuestionManager.Instance.GetNewQuestion(false, targetQuestion, false, null);

		IdleHandler.Instance.StartIdle(24);
		IdleHandler.Instance.IdleTimeout += IdleHandler.Instance.WasWaitingForOpponentTurn;
	}

	/// <summary>
	/// Called by QuestionManager when an answer scores. It adds runs, counts wickets, fours and
	/// sixes, updates the display, and then starts the send coroutine by name so it can be stopped
	/// by name.
	/// </summary>
	void RunsScored(int runs) {


		answerSelf = QuestionManager.Instance.answerSelected;
		

			runsSelf += runs;

			// The sixth ball (index 5) counts double. For example, 20 runs plus a last-ball 4
			// gives 28.
			if (ballCount == 5) 
			{
				runsSelf += runs;
			}

			if (runs == 0) {
				selfWickets++;
			}


		if (runs == 4) {
			fourCount ++;
		}

		if (runs == 6) {
			sixCount ++;
		}
			
			// Stores the running total, not the runs of that ball; 4 then 6 is stored as 4 and 10.
			scorePerBall[ballCount] = runsSelf;
			myAnswers[ballCount] = QuestionManager.Instance.answerSelected;

		scoreSelf.text = runsSelf.ToString() +"/"+ selfWickets;
			// The over display shows completed balls: "0.1" to "0.5", then "1.0" after the sixth.
			if (ballCount < 5) {
				ballCountText.text = "0."+(ballCount+1);
			} else {
				ballCountText.text = "1.0";
			}
		
		StartCoroutine("DelayedSendCoroutine");
	}

	/// <summary>
	/// Waits out one 6-second reconnect window. If GameSparks is still unavailable or
	/// unauthenticated, it hands off to disconnection handling; otherwise it posts this player's
	/// turn.
	/// </summary>
	IEnumerator DelayedSendCoroutine()
	{
		if (!GameSparks.Core.GS.Available || !GS.Authenticated)
		{
			IdleHandler.Instance.reconnectAttemptPanel.SetActive(true);
			yield return new WaitForSeconds(6);
			if (!GameSparks.Core.GS.Available || !GS.Authenticated)
			{
				IdleHandler.Instance.HandlePvpDisconnection();
				IdleHandler.Instance.reconnectAttemptPanel.SetActive(false);
				yield break;
			}
			else
			{
				IdleHandler.Instance.reconnectAttemptPanel.SetActive(false);
			}

		}

		
		// While the opponent has not yet moved past this ball, the challenger sends "stoptimer"
		// and then polls every frame. Its turn is posted only after the turn handler raises
		// ballCountOpponent.
		if (isChallenger)
		{
			if (ballCount == ballCountOpponent)
			{
				new LogEventRequest()
					.SetEventKey("stoptimer")
					.SetEventAttribute("opponent", opponentId)
					.Send((response) => {});
			}
			

			
			while (ballCount == ballCountOpponent)
			{
				if (!GameSparks.Core.GS.Available || !GS.Authenticated)
				{
					IdleHandler.Instance.reconnectAttemptPanel.SetActive(true);
					yield return new WaitForSeconds(6);
					if (!GameSparks.Core.GS.Available || !GS.Authenticated)
					{
						IdleHandler.Instance.HandlePvpDisconnection();
						IdleHandler.Instance.reconnectAttemptPanel.SetActive(false);
						yield break;
					}
					else
					{
						IdleHandler.Instance.reconnectAttemptPanel.SetActive(false);
					}

				}
				
				yield return null;
			}
		}

		// Incremented before sending, so the server receives the 1-based ball just played.
		ballCount++;
		new LogChallengeEventRequest()
			.SetChallengeInstanceId(challengeId)
				.SetEventKey("takeTurn_pvp")
				.SetEventAttribute("runs", runsSelf)
				.SetEventAttribute("answer", answerSelf)					//needs this for displaying the right answer
				.SetEventAttribute("ballCount", ballCount)
				.SetEventAttribute("opponent", opponentId)

				.SetEventAttribute("four", fourCount)				// needs for updating stats
				.SetEventAttribute("six", sixCount)					// needs for updating stats

				.SetDurable(true)
				.Send((response) => {
					if (!response.HasErrors)
					{
						// Reveals the round here if the opponent's turn arrived first; otherwise
						// the turn handler reveals it.
						if (ballCountOpponent == ballCount && roundCount == ballCount) 	//Check this before doing anything after response
						{
							roundCount ++;
							StartCoroutine(ShowOpponentMove());
						}
					}
				});
	}
	
	/// <summary>
	/// ballCount is already incremented here, so "0."+ballCount shows the completed balls, and 6
	/// shows "1.0".
	/// </summary>
	IEnumerator ShowOpponentMove() {
		QuestionManager.Instance.ShowOpponentAnswer(opponentAnswer);
		
		scoreOpponent.text = runsOpponent.ToString() +"/"+ opponentWickets.ToString();
		if (ballCount < 6) {
			ballCountText2.text = "0."+(ballCount);
		} else {
			ballCountText2.text = "1.0";
		}
		
		yield return new WaitForSeconds(.2f);
		

		StartCoroutine(LoadImage());
		
	}
	
	/// <summary>
	/// Captures the screen to a file and then runs the same screenshot and clip sequence as a
	/// revealed move.
	/// </summary>
	public void GetScreenShot() {
		ScreenCapture.CaptureScreenshot("Screenshot.png");

		StartCoroutine(LoadImage());
	}
	
	/// <summary>
	/// Fills the screenshot slot for the ball just played (ball 1 uses slot 0), plays the clip, and
	/// waits for QuestionManager.continueGame before moving on.
	/// </summary>
	IEnumerator LoadImage() {
		
		//wait for ball to bounce
		yield return new WaitForSeconds(0.5f);

		screenshots[ballCount-1].Generate(profilePicOpponent.sprite, nameOpponent.text, runsOpponent, runsSelf, ballCount, ballCount, selfWickets, opponentWickets);
		
		QuestionManager.Instance.PlayClip_PVP()	;
		
		
		while (!QuestionManager.Instance.continueGame) {
			//wait for ball to comeback from boundary
			yield return null;
		}
		
		// Balls remain: before the sixth, the last-ball banner plays for 1.55 seconds, then the
		// next question is asked.
		if (ballCount < 6)    
		{
			if (ballCount == 5) 
			{
				lastBallMessage.SetTrigger("Show");
				yield return new WaitForSeconds(1.55f);
			}

			NewQuestion();

		}
		else 
		{ 
						
			
			// The match is over on this side. Scoring is unhooked, PvP modes are cleared, and
			// sessionComplete releases GameComplete.
			anotherOpponentWaiting = false;
			AudioManager.Instance.StopGameMusic();
			QuestionManager.Instance.RunsScored -= new QuestionManager.RunsScoredDelegate(RunsScored);
						
						
			QuestionManager.Instance.questionPanel.SetActive(false);
			ClipScript.Instance.isPvP = false;
			QuestionManager.Instance.isPvp=false;
			sessionComplete = true;
		}
		
	}
	

	
	/// <summary>
	/// Sends the questions, answers, cumulative scores, level and multiplier for the whole match
	/// under this challenge id.
	/// </summary>
	void SendAllData() {
		GSRequestData pvpData = new GSRequestData(new Dictionary<string, object>() {
				{"questions", questions},
				{"answers", myAnswers},
				{"level", UserManager.instance.GetLevel()},
				{"multiplier", UserManager.instance.GetMultiplier()},
				{"scorePerBall", scorePerBall}
		});
		new LogEventRequest()
			.SetEventKey("setPvpData").SetEventAttribute("ID", challengeId).SetEventAttribute("pvpdata", pvpData).SetDurable(true)
			.Send((sendResponse) => {});
	}

	/// <summary>
	/// Plays the result animation one second after the result, then holds until the sixth ball or a
	/// disconnection win sets sessionComplete, and resets it for the next match.
	/// </summary>
	IEnumerator GameComplete(string result) {
		
		yield return new WaitForSeconds(1f);
		pvpAnimator.SetTrigger(result);

		while (!sessionComplete) {
			yield return null;
		}

		sessionComplete = false;
		yield return null;
	}

	
	/// <summary>
	/// Stops polling that was started under the name "WaitCoroutine"; the turn handler stops it the
	/// same way.
	/// </summary>
	public void StopWaiting() {
		StopCoroutine("WaitCoroutine");
	}
	
	
	
	/// <summary>
	/// Polls the challenge every two seconds, waiting for each reply before the next request. A
	/// reply whose ball count matches this player's reveals the move, and polling ends once the
	/// counts are equal.
	/// </summary>
	IEnumerator WaitCoroutine() {


		bool hasResponse = false;

		do {
			yield return new WaitForSeconds(2f);
			
			
			hasResponse = false;
			new GetChallengeRequest()
				.SetChallengeInstanceId(challengeId)
				.Send(response => {
					GetChallengeResponse._Challenge challenge = response.Challenge;

					targetQuestion = challenge.ScriptData.GetInt("targetQuestion").Value;
					ballCountOpponent = (int)challenge.ScriptData.GetNumber(opponentId+"BallCount").Value;
					runsOpponent = (int)challenge.ScriptData.GetNumber(opponentId+"runs").Value;
					opponentAnswer = challenge.ScriptData.GetString(opponentId+"answer");
					
					if (ballCountOpponent == ballCount) {	
						StartCoroutine(ShowOpponentMove());
						
					}
					hasResponse = true;
				});

			while (!hasResponse) {
				yield return null;
			}

		} while (ballCount != ballCountOpponent);
	}

	#endregion

	/// <summary>
	/// Marks this user busy and expects a new start message. Against the bot, it creates a fresh
	/// public two-player challenge and starts BotPvp on it directly.
	/// </summary>
	public void Rematch() {
		UserManager.instance.UpdateAvailableStatus (0);
		ChallengeManager.instance.waitForPvP = true;

		if (opponentId == "Bot") {
			new CreateChallengeRequest()
				.SetChallengeShortCode("pvp")
					.SetMaxPlayers(2)
					.SetAccessType("PUBLIC")
					.SetAutoStartJoinedChallengeOnMaxPlayers(true)
					.SetEndTime(DateTime.Now.AddHours(1)).Send((challengeResponse) => {

						UserManager.instance.StopConfetti ();

				if (!challengeResponse.HasErrors) {
							ChallengeManager.instance.waitForPvP = false;
							BotPvp.Instance.challengeInstanceId = challengeResponse.ChallengeInstanceId;
							BotPvp.Instance.PvpInit (false);
				}
			});
		}
		else {
			// The challenger starts the match at once if the opponent already asked. Otherwise
			// this player marks itself waiting and notifies the opponent.
			if (isChallenger && opponentWaitingForRematch) {			//creator initiate match on second click
				InitiateRematch();
			} else {
				waitingForRematch = true;
				if (opponentWaitingForRematch) {
						waitingStatusText.text = "STARTING MATCH";
				} else {
						waitingStatusText.text = "WAITING FOR OPPONENT";
				}
				rematchButton.interactable = false;
				new LogEventRequest().SetEventKey("rematchRequest").SetEventAttribute("opponent", opponentId).Send((response) => {});
			}
		}


	
	}

	/// <summary>
	/// Creates a public two-player challenge that starts when full, then asks the server to enrol
	/// the opponent as Player2. Rematch has already set waitForPvP, which the start listener needs.
	/// </summary>
	public void InitiateRematch() {
		waitingStatusText.text = "STARTING MATCH";

		new CreateChallengeRequest()
			.SetChallengeShortCode("pvp")
				.SetMaxPlayers(2)
				.SetAccessType("PUBLIC")
				.SetAutoStartJoinedChallengeOnMaxPlayers(true)
				.SetEndTime(DateTime.Now.AddHours(1)).Send((challengeResponse) => {

					UserManager.instance.StopConfetti ();

			if (!challengeResponse.HasErrors) {
					new LogEventRequest()
						.SetEventKey("pvpInit")
							.SetEventAttribute("ChallengeID", challengeResponse.ChallengeInstanceId)
							.SetEventAttribute("Player2", opponentId)
						.SetEventAttribute("MaxQuestionCount", QuestionManager.Instance.GetMaxQuestions())
						.Send((sendResponse) => {});
			}
		});
	}

	public void UpdatePlayerLevel(int level) {
		levelSelf.text = "Level "+level.ToString();
	}

	public void OpenQuestions() {
		questionsOpen = true;
		MainMenuScript.currentMenu = "PvpQuestions";
		pvpAnimator.SetTrigger("OpenQuestions");
	}

	public void CloseQuestions() {
		MainMenuScript.currentMenu = "PvpSummary";
		questionsOpen = false;
		pvpAnimator.SetTrigger("CloseQuestions");
		Invoke("ResetScreenshots", .2f);
	}

	private void ResetScreenshots() {
	}

	/// <summary>
	/// Player1 is the inviting opponent and Player2 is this user, for the stored challengeId.
	/// </summary>
	public void AcceptChallenge() {
		incomingInvite.SetActive(false);
		UserManager.instance.UpdateAvailableStatus (0);

		new LogEventRequest()
			.SetEventKey("pvpInitFriend")
				.SetEventAttribute("ChallengeID", challengeId)
				.SetEventAttribute("Player1", opponentId)
				.SetEventAttribute("Player2", UserManager.instance.userId)
				.SetEventAttribute("MaxQuestionCount", QuestionManager.Instance.GetMaxQuestions())
				.Send((sendResponse) => {});
	}

	public void DeclineChallenge() {
		incomingInvite.SetActive(false);
	}




	public void SendNoRematchMessage() {		//send this only if it isnt a bot pvp
		
		if (opponentId != null && opponentId != "Bot") {
			new LogEventRequest().SetEventKey("noRematch").SetEventAttribute("opponent", opponentId).Send((sendResponse) => {
			});
		}
	}
	
	public void GoToMainMenu() {
		
		waitingStatusText.text = string.Empty;
		UserManager.instance.UpdateAvailableStatus(1);
		UserManager.instance.CheckRateUs();
		UserManager.instance.StopConfetti ();

		// Each flag is checked in turn, and only the first one that is set gets cleared.
		if (isInPvp) {								//if the user presses mainmenu button before pvp starts
			SendNoRematchMessage ();
			isInPvp = false;
		} else if (offlineChallenge) {
			offlineChallenge = false;
		} else if (receivedChallenge) {
			receivedChallenge = false;
			if (PvpChallenge_Recieved.activeInstance != null)
			{
				Destroy(PvpChallenge_Recieved.activeInstance.gameObject);
			}
		}


		if (scorecardLoaded) {
			scorecardLoaded = false;
		}

		summaryBG.SetActive(false);

		ClipScript.Instance.HideFreezeFrame();

		pvpAnimator.SetTrigger("Reset");


		disableView();
		


		MainMenuScript.Instance.ShowPVPGamesPanel();
		ChatsManager.Instance.ShowIcon ();
	}

	private void ShowAd() {
		AdControllerScript.Instance.ShowAd();
	}

	/// <summary>
	/// Leaves the current match and queues a random one. opponentId "X" makes late turn replies
	/// drop out.
	/// </summary>
	public void AnotherOpponent(){
		UserManager.instance.StopConfetti ();
		SendNoRematchMessage ();			//do this only if a game is in progress, check inside RematchMessage
		disableView ();
		ChallengeManager.instance.PvP_Random ();
		anotherOpponentWaiting = true;		//this is to prevent "opponent left" showup after another opponent opponent
		opponentId = "X";
	}

	public void Chat () {
		// GoToMainMenu does not clear the opponent fields, so the chat below still receives them.
		GoToMainMenu ();
		ChatsManager.Instance.Chat (opponentId, nameOpponent.text, opponentFbId, profilePicOpponent.sprite);
	}

	public void disableView(){
		view.SetActive(false);
	}

	/// <summary>
	/// Downloads the opponent's 100×100 Facebook picture and turns it into a centre-pivot sprite.
	/// </summary>
	IEnumerator getFBPicture() {
		// dimensions is both the requested width and height in pixels, and the texture size.
		int dimensions = 100;	//width and height
		WWW www = new WWW("http://graph.facebook.com/"+opponentFbId+"/picture?width="+dimensions+"&height="+dimensions);
		yield return www;
		Texture2D tempPic = new Texture2D(dimensions,dimensions);
		www.LoadImageIntoTexture(tempPic);
		profilePicOpponent.sprite = Sprite.Create(tempPic, new Rect(0, 0, tempPic.width, tempPic.height), new Vector2(.5f, .5f));
	}

	public void ScorecardLoaded() {
		scorecardLoaded = true;
	}

	public void ShowScorecard(int score, int bonus, float multiplier, int total, string result) {
		// Waits 1.5 seconds before revealing; ShowScorecardWithoutWait skips that delay.
		StartCoroutine(ScorecardCoroutine(score, bonus, multiplier, total, result, true));
	}

	public void ShowScorecardWithoutWait(int score, int bonus, float multiplier, int total, string result) {
		StartCoroutine(ScorecardCoroutine(score, bonus, multiplier, total, result, false));
	}

	/// <summary>
	/// Yields one frame so a ClearScorecard in the same frame runs first. Then it waits for
	/// scorecardLoaded and reveals the rows 0.25 seconds apart.
	/// </summary>
	IEnumerator ScorecardCoroutine(int score, int bonus, float multiplier, int total, string result, bool wait) {
		yield return null;

		if (wait) {
			yield return new WaitForSeconds(1.5f);
		}

		while (!scorecardLoaded) {
			yield return null;
		}

		scorecard_scoreLabel.ShowText("SCORE");
		scorecard_scoreText.ShowText(score.ToString());
		yield return new WaitForSeconds(.25f);

		// A negative bonus, as on a loss, leaves both bonus rows hidden.
		if (bonus >= 0) {
			scorecard_bonusLabel.ShowText("BONUS");
			scorecard_bonusText.ShowText(bonus.ToString());
			yield return new WaitForSeconds(.25f);
		}

		scorecard_multiplierLabel.ShowText("MULTIPLIER");
		// "F1" prints one decimal place, so 1.5 shows as "1.5" and 2 as "2.0".
		scorecard_multiplierText.ShowText(multiplier.ToString("F1"));
		yield return new WaitForSeconds(.25f);

		scorecard_totalLabel.ShowText("TOTAL");
		scorecard_totalText.ShowText(total.ToString());
		yield return new WaitForSeconds(.25f);

		scorecard_result.ShowText(result);
		MainMenuScript.currentMenu = "PvpSummary";
	}

	public void ClearScorecard() {
		// Closes every scorecard row so the next reveal starts from a blank card.
		scorecard_scoreLabel.Close();
		scorecard_scoreText.Close();
		scorecard_bonusLabel.Close();
		scorecard_bonusText.Close();
		scorecard_multiplierLabel.Close();
		scorecard_multiplierText.Close();
		scorecard_totalLabel.Close();
		scorecard_totalText.Close();
		scorecard_result.Close();
	}
}
