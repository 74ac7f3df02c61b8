/*
 * Runs one received offline PvP challenge. It shows the invite, accepts or declines it through
 * GameSparks, and then plays a six-ball over in which the player's live answers are matched
 * against the opponent's recorded answers and cumulative scores. SetData fills in the opponent's
 * data, and Accept leads to PvpInit and StartPvP. After that, NewQuestion,
 * RunsScored/OpponentAnswered and ContinueGame repeat once per ball, with ballCount as the shared
 * index into every per-ball array. After the sixth ball, ContinueGame decides the winner, sends
 * the result, updates stats and the scorecard, and unsubscribes from QuestionManager.RunsScored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;

public class PvpChallenge_Recieved : MonoBehaviour {

	public static PvpChallenge_Recieved activeInstance;

	public Animator pvpAnimator;
	public GameObject view;
	public GameObject rematchButton;
	public string selfId;
	public string opponentName;
	/// <summary>
	/// Both "X" and "x" mean there is no Facebook id, so Start skips the picture download.
	/// </summary>
	public string opponentFbId = "X";
	public string opponentId;
	public string challengeInstanceId;
	public int easyCount;
	public Image profilePicSelf;
	public Image profilePicOpponent;
	public Image profilePicOpponent_Invite;
	public Text levelSelf;
	public Text levelOpponent;
	public Text nameSelf;
	public Text nameOpponent;
	public Text challengeText;
	public Text scoreSelf;
	public Text scoreOpponent;
	public Text ballCountText;
	public Text ballCountTextOpp;
	public Text endDateText;
	bool sessionComplete = false;
	bool selfAnswered;
	bool opponentAnswered;
	int[] questions;
	/// <summary>
	/// Cumulative runs after each ball, in the same format as opponentScorePerBall, so the server
	/// receives both sides alike.
	/// </summary>
	int[] scorePerBall = new int[6];
	int[] opponentScorePerBall;
	int ballCount;
	int runsSelf;
	int targetQuestion;
	int opponentLevel;
	int fourCount;
	int sixCount;
	int wicketsOpponent;
	int wicketsSelf;
	/// <summary>
	/// Shift applied to question indexes at or above easyCount when the stored easyCount differs
	/// from this challenge's value.
	/// </summary>
	int questionOffset;
	string[] myAnswers = new string[6];
	string[] opponentAnswers;

	void Start () 
	{
		if (opponentFbId != "x" && opponentFbId != "X" )
		{ StartCoroutine (getFBPicture ()); }
	}

	public void ViewProfile () 
	{
		if (UserManager.instance.facebookId != "X") 
		{
			ProfileView.Instance.GetPlayerData (opponentId, opponentFbId, opponentName);
		}
	}

	/// <summary>
	/// Only stores the data and sets the invite text. Nothing is shown or played until Accept
	/// succeeds.
	/// </summary>
	public void SetData (string oName, string oFbId, string oId, string challengeId, int[] oScorePerBall, string[] oAnswers, int[] _questions, int oLevel)
	{
		selfId = UserManager.instance.userId;
		challengeInstanceId = challengeId;
		opponentName = oName;
		opponentFbId = oFbId;
		opponentId = oId;
		opponentScorePerBall = oScorePerBall;
		opponentAnswers = oAnswers;
		opponentLevel = oLevel;
		questions = _questions;
		challengeText.text = opponentName + " challenged you to a match";
	}

	void OnEnable () {
	}

	/// <summary>
	/// Takes the shared PvP UI references from PvPManager, so it must run before StartPvP, which
	/// uses pvpAnimator and view.
	/// </summary>
	public void PvpInit ()
	{
		activeInstance = this;
		PvPManager.Instance.receivedChallenge = true;
		pvpAnimator = PvPManager.Instance.pvpAnimator;
		view = PvPManager.Instance.view;
		profilePicSelf = PvPManager.Instance.profilePicSelf;
		profilePicOpponent = PvPManager.Instance.profilePicOpponent;
		levelSelf = PvPManager.Instance.levelSelf;
		levelOpponent = PvPManager.Instance.levelOpponent;
		nameSelf = PvPManager.Instance.nameSelf;
		nameOpponent = PvPManager.Instance.nameOpponent;
		scoreSelf = PvPManager.Instance.scoreSelf;
		scoreOpponent = PvPManager.Instance.scoreOpponent;
		ballCountText = PvPManager.Instance.ballCountText;
		rematchButton = PvpChallenge_Send.Instance.rematchButton;
		ballCountTextOpp = PvPManager.Instance.ballCountText2;

		levelOpponent.text = "Level " + opponentLevel;
		levelSelf.text = "Level " + UserManager.instance.GetLevel ();
		wicketsSelf = 0;
		wicketsOpponent = 0;
		// For example, if easyCount is 20 and the stored value is 25, the offset is 5, and
		// NewQuestion turns question 22 into 27 but leaves question 10 unchanged.
		if (easyCount == PlayerPrefs.GetInt ("easyCount")) { questionOffset = 0; }
		else { questionOffset = PlayerPrefs.GetInt ("easyCount") - easyCount; }

		scoreSelf.text = "0/0";
		scoreOpponent.text = "0/0";
		ballCountText.text = "0.0";
		ballCountTextOpp.text = "0.0";
		nameSelf.text = UserManager.instance.userName;
		profilePicSelf.sprite = UserManager.instance.profilePicture.sprite;
		nameOpponent.text = opponentName;
		profilePicOpponent.sprite = profilePicOpponent_Invite.sprite;

		PvPManager.Instance.offlineChallenge = true;
		QuestionManager.Instance.offlinePvP_Recv = true;
		transform.parent = MainMenuScript.Instance.dummyHolder.transform;
		transform.localPosition = Vector3.zero;
		StartPvP ();
	}

	public void StartPvP ()
	{
		pvpAnimator.SetTrigger ("Start");
		AudioManager.Instance.PlayGameMusic ();
		runsSelf = 0;
		ballCount = 0;
		fourCount = 0;
		sixCount = 0;
		// Subscribes RunsScored for the whole match. ContinueGame removes it after the sixth ball.
		QuestionManager.Instance.RunsScored += RunsScored;
		MainMenuScript.Instance.StartingPvP ();
		view.SetActive (true);
		ClipScript.Instance.isPvP = true;
		QuestionManager.Instance.isPvp = true;
		NewQuestion ();
	}

	/// <summary>
	/// Derives the opponent's runs for this ball and how long their simulated answer takes, then
	/// asks QuestionManager for the recorded question.
	/// </summary>
	void NewQuestion ()
	{
		selfAnswered = false;
		opponentAnswered = false;
		int opponentRuns;
		if (ballCount == 0) { opponentRuns = opponentScorePerBall [0]; }
		else 
		{
			// opponentScorePerBall is cumulative, so runs for one ball come from the difference
			// with the previous ball. On the last ball the difference is halved because that ball
			// counts double: cumulative 18 then 30 gives 12, which becomes 6.
			opponentRuns = opponentScorePerBall [ballCount] - opponentScorePerBall [ballCount - 1];
			if (ballCount == 5) { opponentRuns = opponentRuns / 2; }
		}

		// Zero runs on a ball counts as an opponent wicket.
		if (opponentRuns == 0) { wicketsOpponent++; }

		float t;
		switch (opponentRuns) 
		{
		case 6:
			t = QuestionManager.Instance.sixTime + 0.5f;
			break;

		case 4:
			t = QuestionManager.Instance.fourTime + 0.5f;
			break;

		case 3:
			t = QuestionManager.Instance.threeTime + 0.5f;
			break;

		case 2:
			t = QuestionManager.Instance.twoTime + 0.5f;
			break;

		case 1:
			t = 1.5f;
			break;

		default:
			// An answer of "None" gets time 0. Any other zero or unmatched score gets a random
			// delay between 9 and 11 seconds.
			if (opponentAnswers [ballCount] == "None") { t = 0f; } 
			else { t = UnityEngine.Random.Range (9f, 11f); }
			break;
		}

		QuestionManager.Instance.offlinePvpOpponentAnswer = opponentAnswers [ballCount];
		QuestionManager.Instance.opponentTime = t;
		if (questionOffset != 0 && questions [ballCount] >= easyCount)
			QuestionManager.Instance.GetNewQuestion (false, questions [ballCount] + questionOffset, false, null);
		else
			QuestionManager.Instance.GetNewQuestion (false, questions [ballCount], false, null);
	}

	/// <summary>
	/// Handles the player's result for the current ball. Whichever of this method and
	/// OpponentAnswered runs second starts ContinueGame, and the first one only sets its flag.
	/// </summary>
	void RunsScored (int runs)
	{
		runsSelf += runs;
		// The last ball (index 5) counts double, matching the halving in NewQuestion.
		if (ballCount == 5) { runsSelf += runs; }
		if (runs == 4) { fourCount++; }
		else if (runs == 6) { sixCount++; }
		else if (runs == 0) { wicketsSelf++; }
		scoreSelf.text = runsSelf.ToString() + "/" + wicketsSelf;
		// Over notation: balls show as 0.1 to 0.5, and the sixth completes the over as 1.0.
		if (ballCount < 5) { ballCountText.text = "0." + (ballCount + 1); }
		else { ballCountText.text = "1.0"; }
		myAnswers [ballCount] = QuestionManager.Instance.answerSelected;
		scorePerBall [ballCount] = runsSelf;

		if (opponentAnswered) 
		{
			scoreOpponent.text = opponentScorePerBall [ballCount].ToString() + "/" + wicketsOpponent;
			QuestionManager.Instance.ShowOpponentAnswer (opponentAnswers [ballCount]);
			StartCoroutine (ContinueGame ());
		}
		else { selfAnswered = true; }
	}

	/// <summary>
	/// Called when the simulated opponent answers. It stops the timer and pairs with RunsScored
	/// through the selfAnswered and opponentAnswered flags.
	/// </summary>
	public void OpponentAnswered ()
	{
		QuestionManager.Instance.StopTimer ();
		if (selfAnswered) 
		{
			QuestionManager.Instance.ShowOpponentAnswer (opponentAnswers [ballCount]);
			StartCoroutine (ContinueGame ());
		}
		else { opponentAnswered = true; }		
	}

	IEnumerator ContinueGame ()
	{
		// If GameSparks is unavailable, a reconnect panel is shown for 6 seconds. If the
		// connection is still down, the match is handed to HandlePvpDisconnection and the
		// coroutine ends without advancing the ball.
		if (!GS.Available || !GS.Authenticated)
		{
			IdleHandler.Instance.reconnectAttemptPanel.SetActive (true);
			yield return new WaitForSeconds (6f);
			if (!GS.Available || !GS.Authenticated)
			{
				IdleHandler.Instance.HandlePvpDisconnection ();
				IdleHandler.Instance.reconnectAttemptPanel.SetActive (false);
				yield break;
			}
			else { IdleHandler.Instance.reconnectAttemptPanel.SetActive (false); }
		}

		yield return new WaitForSeconds (1f);
		scoreOpponent.text = opponentScorePerBall [ballCount].ToString() + "/" + wicketsOpponent;
		if (ballCount < 5) { ballCountTextOpp.text = "0." + (ballCount + 1); }
		else { ballCountTextOpp.text = "1.0"; }
		QuestionManager.Instance.PlayClip_PVP ();
		// ballCount advances here, so the screenshot below uses ballCount - 1 as the index of the
		// ball just played.
		ballCount++;
		PvPManager.Instance.screenshots [ballCount - 1].Generate (profilePicOpponent.sprite, nameOpponent.text, opponentScorePerBall [ballCount - 1], runsSelf, ballCount, ballCount, wicketsSelf, wicketsOpponent);
		// Waits until QuestionManager signals that the replay clip has finished before moving on.
		while (!QuestionManager.Instance.continueGame) { yield return null; }

		if (ballCount < 6) 
		{
			if (ballCount == 5) 
			{
				// Before the final ball (ballCount 5), a message is shown and the code waits 1.55
				// seconds before the next question.
				PvPManager.Instance.lastBallMessage.SetTrigger ("Show");
				yield return new WaitForSeconds (1.55f);
			}
			NewQuestion ();
		}

		else 
		{
			string winner;
			// Compares against the opponent's cumulative total after the sixth ball. The winner is
			// an id, or "None" for a tie.
			if (runsSelf < opponentScorePerBall [5]) { winner = opponentId; }
			else if (runsSelf > opponentScorePerBall [5]) { winner = UserManager.instance.userId; }
			else { winner = "None"; }

			Dictionary<string, object> pvpData = new Dictionary<string, object> ();
			pvpData.Add ("answers", myAnswers);
			pvpData.Add ("winner", winner);
			pvpData.Add ("level", UserManager.instance.GetLevel ());
			pvpData.Add ("multiplier", UserManager.instance.GetMultiplier ());
			pvpData.Add ("scorePerBall", scorePerBall);
			GSRequestData dataToSend = new GSRequestData (pvpData);

			PvPManager.Instance.ClearScorecard ();
			AudioManager.Instance.StopGameMusic ();
			QuestionManager.Instance.RunsScored -= RunsScored;
			QuestionManager.Instance.questionPanel.SetActive (false);
			PvPManager.Instance.scorecardLoaded = false;
			ClipScript.Instance.isPvP = false;
			QuestionManager.Instance.isPvp = false;
			QuestionManager.Instance.offlinePvP_Recv = false;
			sessionComplete = true;

			// Sends the player's answers and cumulative scores durably against the challenge
			// instance. The response is ignored.
			new LogEventRequest ().SetEventKey ("pvpOfflineComplete").SetEventAttribute ("ID", challengeInstanceId).SetEventAttribute ("pvpdata", dataToSend).SetDurable (true).Send ((sendResponse) =>
			{
			});

			rematchButton.GetComponent<Button> ().interactable = false;
			int growAmount = 0;
			string gameOutcome;
			float multiplier = UserManager.instance.GetMultiplier ();
			// The result decides the experience gain: runs alone for a loss, runs plus 50 for a
			// draw and runs plus 100 for a win. The same bonuses appear in ShowScorecard below.
			if (runsSelf < opponentScorePerBall [5]) 
			{
				PvPManager.Instance.resultText2.text = "YOU LOSE!";
				pvpAnimator.SetTrigger ("Lose");
				UserManager.instance.SetExpImage (runsSelf, true, 2f);
				gameOutcome = "losses";
			} 
			else 
			{
				if (runsSelf == opponentScorePerBall [5]) 
				{
					PvPManager.Instance.resultText2.text = "DRAW";
					growAmount = 50;
					gameOutcome = "draws";
				} 
				else 
				{
					PvPManager.Instance.resultText2.text = "YOU WIN!";
					growAmount = 100;
					gameOutcome = "wins";
					UserManager.instance.PlayConfetti ();
				}
				pvpAnimator.SetTrigger ("Win");
				UserManager.instance.SetExpImage (runsSelf + growAmount, true, 2f);
			}

			// Players with a Facebook id log stats to the server. Guests, whose id is "X", update
			// local guest stats instead.
			if (UserManager.instance.facebookId != "X") 
			{
				new LogEventRequest ()
					.SetEventKey ("updateStats_pvp")
						.SetEventAttribute ("result", gameOutcome)
						.SetEventAttribute ("runs", runsSelf)
						.SetEventAttribute ("fours", fourCount)
						.SetEventAttribute ("sixes", sixCount)
						.SetDurable (true)
						.Send ((LogEventResponse response) => 
					{
						UserManager.instance.UpdateStats ();
					});		
			}
			else
			{
				bool perfectOver = false;
				// 42 is the highest possible score: five sixes (30) plus a doubled last six (12).
				if (runsSelf == 42) { perfectOver = true; }
				if (gameOutcome == "wins")
					{ UserManager.instance.UpdateGuestStats_Pvp (true, false, runsSelf, perfectOver); }
				else if (gameOutcome == "losses")
					{ UserManager.instance.UpdateGuestStats_Pvp (false, false, runsSelf, perfectOver); }
				else
					{ UserManager.instance.UpdateGuestStats_Pvp (false, true, runsSelf, perfectOver); }
			}
			UserManager.instance.NewSessionPlayed ();
			if (UserManager.instance.facebookId != "X") { UserManager.instance.EnablePvpExpBar (); }
			else { UserManager.instance.DisablePvpExpBar (); }
			PvPManager.Instance.pvpSummaryButtons.SetActive (false);
			PvPManager.Instance.pvpCompleteButtons.SetActive (true);

			// The points shown are (runs + bonus) × multiplier, truncated to an int. For example,
			// 30 runs in a win with multiplier 1.5 gives (130 × 1.5) = 195.
			if (gameOutcome == "losses")
				{ PvPManager.Instance.ShowScorecard (runsSelf, -1, multiplier, (int) (runsSelf * multiplier), "YOU LOSE"); }
			else if (gameOutcome == "draws")
				{ PvPManager.Instance.ShowScorecard (runsSelf, 50, multiplier, (int) ((runsSelf + 50) * multiplier), "DRAW"); }
			else if (gameOutcome == "wins")
				{ PvPManager.Instance.ShowScorecard (runsSelf, 100, multiplier, (int) ((runsSelf + 100) * multiplier), "YOU WIN"); }

			// The ad is delayed 1.5 seconds so it appears after the result screen has started.
			Invoke ("ShowAd", 1.5f);
		}
	}

	void ShowAd ()
	{
		AdControllerScript.Instance.ShowAd ();
	}

	public void GoToMainMenu ()
	{
		ClipScript.Instance.HideFreezeFrame ();
		pvpAnimator.SetTrigger ("Reset");
		// The view is disabled on a short Invoke, one step after the Reset trigger is set.
		Invoke ("disableView", 0.01f);
		MainMenuScript.Instance.ShowHomeScreen ();
	}

	void disableView ()
	{
		view.SetActive (false);
	}

	/// <summary>
	/// Downloads the opponent's 100×100 profile picture and uses it as the invite sprite. PvpInit
	/// later copies this sprite to the match view.
	/// </summary>
	IEnumerator getFBPicture()
	{
		var dimensions = 100;
		WWW www = new WWW ("http://graph.facebook.com/" + opponentFbId + "/picture?width=" + dimensions + "&height=" + dimensions);
		yield return www;
		Texture2D tempPic = new Texture2D (dimensions, dimensions);
		www.LoadImageIntoTexture (tempPic);
		profilePicOpponent_Invite.sprite = Sprite.Create (tempPic, new Rect (0, 0, tempPic.width, tempPic.height), new Vector2 (0.5f, 0.5f));
	}

	public void Accept ()
	{
		AnalyticsManager.Instance.LogEvent ("Offline Challenge", "Accept");
		// PvpInit runs only when the accept response has no errors, and only then is the
		// schedulePvpCheck event logged.
		new AcceptChallengeRequest ().SetChallengeInstanceId (challengeInstanceId).Send ((response) => 
		{
			if (!response.HasErrors) 
			{
				PvpInit ();
				new LogEventRequest ().SetEventKey ("schedulePvpCheck").SetEventAttribute ("ID", challengeInstanceId).Send ((response2) =>
				{
				});
			}
		});
	}

	public void Decline ()
	{
		AnalyticsManager.Instance.LogEvent ("Offline Challenge", "Declined");
		new DeclineChallengeRequest ()
			.SetChallengeInstanceId (challengeInstanceId)
			.SetDurable (true)
			.Send ((response) => 
		{
		});

		// When the challenge list holds a single entry, this object is moved under the game holder
		// and the PvP challenge grid is hidden before the object is destroyed.
		if (ChallengeManager.instance.challengesPvp.Count == 1) 
		{
			transform.parent = PartnershipGameView.Instance.gameHolder;
			ChallengeManager.instance.challengeGrid_Pvp.SetActive (false);
		}

		Destroy (gameObject);
	}
}
