/*
 * Runs one solo six-ball quiz over against a chosen opponent, then posts it to the server as a
 * private two-player challenge that the opponent settles later. PvpInit fills in both players and
 * calls StartPvP, which resets the score and subscribes RunsScored to QuestionManager. Each
 * answered ball then goes through RunsScored, ContinueGame and NewQuestion until ballCount reaches
 * six. The win, loss and draw listeners added in Start award experience and record stats once the
 * server decides the challenge.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameSparks.Api.Messages;
using GameSparks.Api.Requests;
using UnityEngine;
using UnityEngine.UI;
using GameSparks.Core;
using GameSparks.Api.Responses;
using UnityEngine.Advertisements;

public class PvpChallenge_Send : MonoBehaviour {
	public static PvpChallenge_Send Instance;



	public Animator pvpAnimator;
	public GameObject view, rematchButton;
	public string selfId, opponentName, opponentId, opponentFbId;
	public Image profilePicSelf, profilePicOpponent;
	public Sprite opponentSprite;
	public Text levelSelf, levelOpponent, nameSelf, nameOpponent,
	scoreSelf, scoreOpponent, ballCountText, ballCountText2;
	bool sessionComplete, waitingForRematch, opponentWaitingForRematch;
	int ballCount;
	/// <summary>
	/// The questions, myAnswers and scorePerBall arrays each hold one slot per ball, indexed by
	/// ballCount from 0 to 5.
	/// </summary>
	int[] questions = new int[6];
	List<int> qList = new List<int>();
	int[] scorePerBall = new int[6];
	int runsSelf, targetQuestion, fourCount, sixCount;
	string[] myAnswers = new string[6];
	int wicketsSelf;
	Texture2D tex;


	void Start () {
		Instance = this;


		// Each of the three listeners only handles pvp challenges that carry an "offline" key and
		// were created by the current user. They read per-player values whose keys are the
		// challenger id joined to a field name. A missing key or a score list shorter than six
		// throws, and the catch only logs it.
		ChallengeWonMessage.Listener += (message) => {
			try{
				if (message.Challenge.ShortCode == "pvp" && message.Challenge.ScriptData.ContainsKey("offline") ){
					if (message.Challenge.Challenger.Id == UserManager.instance.userId){
						
						var challenge = message.Challenge;
						string playerId = message.Challenge.Challenger.Id;

						float multiplier = challenge.ScriptData.GetFloat(playerId + "multiplier").Value;
						// scorePerBall stores running totals, so index 5 is the final score of the
						// over.
						int runs = challenge.ScriptData.GetIntList(playerId + "scorePerBall")[5];
						int fours = challenge.ScriptData.GetInt(playerId + "fours").Value;
						int sixes = challenge.ScriptData.GetInt(playerId + "sixes").Value;

						// Accounts whose facebookId is "X" skip the server event and update stats
						// through UpdateGuestStats_Pvp.
						if (UserManager.instance.facebookId != "X"){
							// Win experience is (runs + 100) × multiplier, truncated by the cast.
							// For example, 30 runs at 1.5 gives 195.
							UserManager.instance.SetExpImage((int)((runs+100)*multiplier), false, 2);
							new LogEventRequest().SetEventKey("updateStats_pvp").SetEventAttribute("result", "wins").SetEventAttribute("runs", runs)
							   			.SetEventAttribute("fours",fours)
							   			.SetEventAttribute("sixes",sixes).SetDurable(true)
							   			.Send((response) => { 
							   				UserManager.instance.UpdateStats();
							   	});
						}
						else {
							bool perfectOver = false;
							// 42 equals five sixes (30) plus a doubled six on the final ball (12).
							if (runs == 42) {
								perfectOver = true;
							}
							UserManager.instance.UpdateGuestStats_Pvp(true, false, runs, perfectOver);
						}
					}
				}
			}
			catch (Exception ex) {
				Debug.Log(ex.Message);
			}
		};


		ChallengeLostMessage.Listener += (message) => {
			try{
				if (message.Challenge.ShortCode == "pvp" && message.Challenge.ScriptData.ContainsKey("offline")){
					if (message.Challenge.Challenger.Id == UserManager.instance.userId){
						
						var challenge = message.Challenge;
						string playerId = message.Challenge.Challenger.Id;

						float multiplier = challenge.ScriptData.GetFloat(playerId + "multiplier").Value;
						int runs = challenge.ScriptData.GetIntList(playerId + "scorePerBall")[5];
						int fours = challenge.ScriptData.GetInt(playerId + "fours").Value;
						int sixes = challenge.ScriptData.GetInt(playerId + "sixes").Value;


						if (UserManager.instance.facebookId != "X"){
							// A loss awards runs × multiplier with no bonus, so 30 runs at 1.5
							// gives 45.
							UserManager.instance.SetExpImage((int)(runs*multiplier), false, 2);
							new LogEventRequest().SetEventKey("updateStats_pvp").SetEventAttribute("result", "losses").SetEventAttribute("runs", runs)
									   .SetEventAttribute("fours",fours)
						   			   .SetEventAttribute("sixes",sixes).SetDurable(true)
						   				.Send((response) => { 
						   					UserManager.instance.UpdateStats();
						   			});
						}
						else {
							UserManager.instance.UpdateGuestStats_Pvp(false, false, runs, false);
						}

					}
				}
			}
			catch (Exception ex) {
				Debug.Log(ex.Message);
			}
		};


		ChallengeDrawnMessage.Listener += (message) => {
			try{
				if (message.Challenge.ShortCode == "pvp" && message.Challenge.ScriptData.ContainsKey("offline") ){
					if (message.Challenge.Challenger.Id == UserManager.instance.userId){
						
						var challenge = message.Challenge;
						string playerId = message.Challenge.Challenger.Id;

						float multiplier = challenge.ScriptData.GetFloat(playerId + "multiplier").Value;
						int runs = challenge.ScriptData.GetIntList(playerId + "scorePerBall")[5];
						int fours = challenge.ScriptData.GetInt(playerId + "fours").Value;
						int sixes = challenge.ScriptData.GetInt(playerId + "sixes").Value;


						if (UserManager.instance.facebookId != "X"){
							// A draw adds a bonus of 50 instead of 100, so 30 runs at 1.5 gives
							// 120.
							UserManager.instance.SetExpImage((int)((runs+50)*multiplier), false, 2);
							new LogEventRequest().SetEventKey("updateStats_pvp").SetEventAttribute("result", "draws").SetEventAttribute("runs", runs)
							   			.SetEventAttribute("fours",fours)
							   			.SetEventAttribute("sixes",sixes).SetDurable(true)
							   			.Send((response) => { 
							   			UserManager.instance.UpdateStats();
							   			});
						}
						else {
							UserManager.instance.UpdateGuestStats_Pvp(false, true, runs, false);
						}

					}
				}
			}
			catch (Exception ex) {
				Debug.Log(ex.Message);
			}
		};


		
	}


	public void ViewProfile(){
		ProfileView.Instance.GetPlayerData(opponentId, opponentFbId, nameOpponent.text);
	}


	/// <summary>
	/// The oSprite passed in is shown right away, and getFBPicture replaces it only if the download
	/// succeeds.
	/// </summary>
	public void PvpInit(string oName, string oFbId, Sprite oSprite, string oId){
		selfId = UserManager.instance.userId;

		nameSelf.text = UserManager.instance.userName;
		profilePicSelf.sprite = UserManager.instance.profilePicture.sprite;
		wicketsSelf = 0;

		opponentName = oName;
		opponentSprite = oSprite;
		opponentFbId = oFbId;
		opponentId = oId;

		nameOpponent.text = opponentName;
		profilePicOpponent.sprite = opponentSprite;

		StartCoroutine(getFBPicture());
		StartPvP();

	}

	public void StartPvP(){
		pvpAnimator.SetTrigger("Start");

		// Sound init
		AudioManager.Instance.StopBackgroundScore();
		AudioManager.Instance.PlayGameMusic();

		// Game Logic init
		PvPManager.Instance.offlineChallenge = true;
		runsSelf = 0;
		ballCount = 0;
		fourCount = 0; sixCount = 0;

		// UI init
		ballCountText.text = "0.0";
		ballCountText2.text = "0.0";
		scoreOpponent.text = "0/0";
		scoreSelf.text = "0/0";
	

		

		// The handler is removed again only when the sixth ball ends the session. Starting another
		// session without that removal would make RunsScored run twice per ball.
		QuestionManager.Instance.RunsScored += RunsScored;
		MainMenuScript.Instance.StartingPvP();
		view.SetActive(true);
		ClipScript.Instance.isPvP = true;
		QuestionManager.Instance.isPvp = true;

		QuestionManager.Instance.offlinePvP = true;

		// qList gathers the question ids already asked this session and is handed to every
		// GetQuestionAndId call.
		qList.Clear();
		NewQuestion();
	}

	void NewQuestion() {
		// The first three balls, and every ball for players below level 5, use question set 0.
		// Balls four to six use set 4 otherwise.
		if (ballCount < 3 || UserManager.instance.GetLevel() < 5) {
		 	questions[ballCount] = QuestionManager.Instance.GetQuestionAndId(0, qList);
		}
		else {
			questions[ballCount] = QuestionManager.Instance.GetQuestionAndId(4, qList);
		}
		qList.Add(questions[ballCount]);
	}

	void RunsScored(int runs) {

		// The last ball (ballCount 5) counts double, so a four there adds 8.
		runsSelf += runs;
		if (ballCount == 5) {
			runsSelf += runs;
		}

		if (runs == 4){
			fourCount++;
		}
		else if (runs == 6) {
			sixCount++;
		}
		else if (runs == 0){
			// A zero-run ball counts as a wicket, so after 4, 0 and 6 the score reads "10/1".
			wicketsSelf++;
		}

		scoreSelf.text = runsSelf.ToString() + "/" + wicketsSelf;

		if (ballCount < 5){
			// This is over notation. Ball index 0 shows "0.1", and index 5 rolls over to "1.0".
			ballCountText.text = "0." + (ballCount+1);
		}
		else {
			ballCountText.text = "1.0";
		}

		myAnswers[ballCount] = QuestionManager.Instance.answerSelected;
		// This stores the cumulative total after this ball, not the runs the ball scored.
		scorePerBall[ballCount] = runsSelf;

		StartCoroutine(ContinueGame());


	}



	IEnumerator ContinueGame () {
		// If the service is down, a reconnect panel shows for four seconds. If it is still down,
		// the disconnection is handed to IdleHandler and the coroutine stops before ballCount
		// advances.
		if (!GS.Available || !GS.Authenticated) {
			IdleHandler.Instance.reconnectAttemptPanel.SetActive(true);
			yield return new WaitForSeconds(4);
			if (!GS.Available || !GS.Authenticated) {
				IdleHandler.Instance.HandlePvpDisconnection();
				IdleHandler.Instance.reconnectAttemptPanel.SetActive(false);
				yield break;
			}
			IdleHandler.Instance.reconnectAttemptPanel.SetActive(false);
		}



		yield return new WaitForSeconds(0.5f);
		QuestionManager.Instance.PlayClip_PVP();
		// ballCount advances only here, after the clip starts. That is why the screenshot just
		// below uses ballCount - 1.
		ballCount++;

		PvPManager.Instance.screenshots[ballCount-1].Generate(profilePicOpponent.sprite, 
																nameOpponent.text, 
																0, 
																runsSelf, 
																ballCount, 
																0, 
																wicketsSelf, 
																0);

		// This polls once per frame until QuestionManager signals that the next ball may begin.
		while (!QuestionManager.Instance.continueGame) {
			yield return null;
		}




		if (ballCount < 6){
			// Before the final ball, the last-ball banner plays and the next question waits 1.55
			// seconds for it.
			if (ballCount == 5) {
				PvPManager.Instance.lastBallMessage.SetTrigger("Show");
				yield return new WaitForSeconds(1.55f);
			}
			NewQuestion();
		}
		else {
			PvPManager.Instance.ClearScorecard();
			AudioManager.Instance.StopGameMusic();

			QuestionManager.Instance.RunsScored -= RunsScored;
			QuestionManager.Instance.questionPanel.SetActive(false);

			ClipScript.Instance.isPvP = false;
			QuestionManager.Instance.isPvp = false;
			QuestionManager.Instance.offlinePvP = false;


			sessionComplete = true;



			// This payload holds the whole over: question ids, chosen answers, boundary counts,
			// level, multiplier and running totals.
			var dataToSend = new GSRequestData(new Dictionary<string, object>(){ 
								     {"questions",questions},
								     {"answers",myAnswers},
								     {"fours",fourCount},
								     {"sixes",sixCount},
								     {"level",UserManager.instance.GetLevel()},
								     {"multiplier",UserManager.instance.GetMultiplier()},
								     {"scorePerBall",scorePerBall}
								  });


			// This creates a private challenge for the opponent only, which starts automatically
			// once both players join and ends two days after the local time.
			new CreateChallengeRequest()
			.SetChallengeShortCode("pvp")
			.SetMaxPlayers(2)
			.SetAccessType("PRIVATE")
			.SetUsersToChallenge(new List<string>(){opponentId})
			.SetAutoStartJoinedChallengeOnMaxPlayers(true)
			.SetEndTime(System.DateTime.Now.AddDays(2))
			.Send((response) => {
			    // The over data is sent only when challenge creation reports no errors, tagged
			    // with the new challenge instance id.
			    if (!response.HasErrors){
					new LogEventRequest().SetEventKey("pvpOfflineInit")
					.SetEventAttribute("ID", response.ChallengeInstanceId)
					.SetEventAttribute("pvpdata", dataToSend)
					.Send((sendResponse) => {
						
					});
			    }
			});





			// The result is not known until the opponent plays, so the scorecard shows "DECISION
			// PENDING" and rematch stays disabled.
			rematchButton.GetComponent<Button>().interactable = false;

			PvPManager.Instance.resultText2.text = "DECISION PENDING";
			PvPManager.Instance.scorecardLoaded = false;


			pvpAnimator.SetTrigger("Pending");

			// The experience bar is refreshed with zero here. The real award arrives later through
			// one of the listeners in Start.
			UserManager.instance.SetExpImage(0, true, 2);
			UserManager.instance.NewSessionPlayed();
			if (UserManager.instance.facebookId != "X") {
				UserManager.instance.EnablePvpExpBar();
			}
			else {
				UserManager.instance.DisablePvpExpBar();
			}
			PvPManager.Instance.ClearScorecard();


			PvPManager.Instance.pvpSummaryButtons.SetActive(false);
			PvPManager.Instance.pvpCompleteButtons.SetActive(true);
			yield return new WaitForSeconds(1.5f);
			PvPManager.Instance.scorecard_scoreLabel.ShowText("SCORE");
			PvPManager.Instance.scorecard_scoreText.ShowText(runsSelf.ToString());
			yield return new WaitForSeconds(0.25f);
			PvPManager.Instance.scorecard_totalLabel.ShowText("DECISION PENDING");

			// Invoke finds ShowAd by its string name, so renaming that method stops the ad without
			// any compile error.
			Invoke("ShowAd", 1.5f);
		}
	}


	void ShowAd() {
		AdControllerScript.Instance.ShowAd();
	}


	public void GoToMainMenu() {
		ClipScript.Instance.HideFreezeFrame();
		pvpAnimator.SetTrigger("Reset");

		// disableView is likewise called by name, after a 0.01-second delay instead of right away.
		Invoke("disableView", 0.01f);
		MainMenuScript.Instance.ShowHomeScreen();
	}


	void disableView(){
		view.SetActive(false);
	}


	IEnumerator getFBPicture () {
		int dimensions = 100;

	    // The opponent's profile picture is requested as a 100 × 100 image. On a request error,
	    // the earlier sprite stays in place.
	    WWW www = new WWW("http://graph.facebook.com/" + opponentFbId + "/picture?width=" + dimensions + "&height=" + dimensions);
	    yield return www;
	    if (www.error != null) {
	    	yield break;
	    }

	    //load yourself into a texture
	    Texture2D tempPic = new Texture2D(dimensions, dimensions);
	    www.LoadImageIntoTexture(tempPic);
	    // The pivot is centred, and the sprite covers the whole loaded texture.
	    profilePicOpponent.sprite = Sprite.Create(tempPic, new Rect(0, 0, tempPic.width, tempPic.height), new Vector2(0.5f, 0.5f));
	}






}
