/*
 * Shows one finished PvP match and fills the shared summary screen on request. Start loads the
 * opponent picture, or the default sprite, and hides the summary button when the local user's
 * Facebook id is "X". ShowText must run before ViewSummary: it stores the per-ball scores,
 * questions, answers, levels and multiplier, or, in the disconnect case, only sets the message.
 * ViewSummary then borrows UI references from PvPManager and PvpChallenge_Send and writes names,
 * levels, six per-ball screenshots and the scorecard. It then blocks repeat calls for one second.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using GameSparks.Core;
using GameSparks.Api;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;

public class PvpSummary : MonoBehaviour {

	/// <summary>
	/// Set by ViewSummary to the entry whose summary was opened last.
	/// </summary>
	public static PvpSummary activeInstance;
	public string opponentFbId = "x";
	/// <summary>
	/// "None" means no disconnect; otherwise ShowText compares it with the local user id, and a
	/// match means the opponent disconnected.
	/// </summary>
	public string dcCase = "None";
	public Animator pvpAnimator;
	public Button prefabSummaryButton;
	public Image profilePicSelf, profilePicOpponent, profilePicOpponent_View;
	public Text levelSelf, levelOpponent;
	public Text nameSelf, nameOpponent;
	public Text challengeText;
	public GameObject view, rematchButton, multiplierBox, summaryButton;
	public Text scoreSelf, scoreOpponent;
	public Text ballCountText;
	public Text endDateText;
	/// <summary>
	/// Compared in ViewSummary with the "easyCount" value in PlayerPrefs to derive offset.
	/// </summary>
	public int easyCount;
	bool cooldown;

	public string selfId, opponentName, opponentId, challengeInstanceId;
	float mult;
	int[] questions;
	int[] scorePerBall;
	/// <summary>
	/// Running run totals after each of six balls: index 5 is the final score, and the runs on ball
	/// i are entry i minus entry i-1.
	/// </summary>
	int[] opponentScorePerBall;
	int ballCount;
	int runsSelf;
	int targetQuestion, selfLevel, opponentLevel;

	/// <summary>
	/// Added to every question index passed to QuestionManager in ViewSummary.
	/// </summary>
	int offset;
	
	string[] myAnswers;
	string[] opponentAnswers;

	// Use this for initialization
	void Start () {

		if (opponentFbId != "X")
		{
			StartCoroutine(getFBPicture());
		}
		else
		{
			profilePicOpponent_View.sprite = UserManager.instance.defaultSprite;
		}

		if(UserManager.instance.facebookId == "X")
		{
			summaryButton.SetActive(false);
		}
		
	}

	public void ShowText(int[] _sScorePerBall, int[] _oScorePerBall, int[] _questions, string[] _myAnswers, string[] _opponentAnswers, 
	int _selfLevel, int _opponentLevel, float _multiplier)
	{
		selfId = UserManager.instance.userId;

		// In the disconnect case the button is made non-interactable and it returns before any
		// arrays, levels or multiplier are stored.
		if(dcCase != "None")
		{
			if(dcCase == UserManager.instance.userId)
			{
				challengeText.text = opponentName + " disconnected. Win by default.";
			}
			else
			{
				challengeText.text = "You disconnected. " + opponentName + " wins by default.";
			}

			prefabSummaryButton.interactable = false;
			return;
		}


		scorePerBall = _sScorePerBall ;
		opponentScorePerBall = _oScorePerBall;
		questions = _questions;
		myAnswers = _myAnswers;
		opponentAnswers = _opponentAnswers;
		selfLevel = _selfLevel;
		opponentLevel = _opponentLevel;
		mult = _multiplier;

		// Compares the final totals. For example, 24 against 30 gives -6, so the text reads "You
		// lost by 6 runs against" the opponent.
		int delta = scorePerBall[5] - opponentScorePerBall[5];

		if(delta < 0)
		{
			challengeText.text = "You lost by " + (-delta) + " runs against " + opponentName;
		}
		else if(delta > 0)
		{
			challengeText.text = "You won by " + (delta) + " runs against " + opponentName;
		}
		else
		{
			challengeText.text = "Your match with " + opponentName + " ended in a tie";
		}
	}

	public void ViewProfile()
    {
		if(opponentFbId != "X")
		{
        	ProfileView.Instance.GetPlayerData(opponentId, opponentFbId, opponentName);
		}
    }



	public void ViewSummary () 
	{

		// Rejects repeat clicks until CooldownComplete clears the flag, one second after the first
		// call completes.
		if(cooldown) return;
		cooldown = true;

		activeInstance = this;
		MainMenuScript.currentMenu = "PvpSummary";

		// Offset is how far the stored "easyCount" has grown past this entry's value. For example,
		// stored 12 and field 10 give offset 2.
		if(easyCount == PlayerPrefs.GetInt("easyCount")) offset = 0;
		else offset = PlayerPrefs.GetInt("easyCount") - easyCount;

		PvPManager.Instance.pvpCompleteButtons.SetActive(false);
		PvPManager.Instance.pvpSummaryButtons.SetActive(true);

		if(opponentFbId != "X")
		{
			PvPManager.Instance.chatButton.interactable = true;
		}
		else
		{
			PvPManager.Instance.chatButton.interactable = false;
		}

		PvPManager.Instance.opponentId = this.opponentId;
		PvPManager.Instance.opponentFbId = this.opponentFbId;

		// Replaces the inspector-assigned UI fields with the shared summary screen elements held
		// by PvPManager and PvpChallenge_Send.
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


		levelSelf.text = "Level " + selfLevel;
		levelOpponent.text = "Level " + opponentLevel;

		nameSelf.text = UserManager.instance.userName;
		nameOpponent.text = opponentName;


		int missSelf = 0;
		int missOpponent = 0;



		// Reads exactly six entries, so every array stored by ShowText needs at least six.
		for(int i =0; i < 6; i++)
		{
			QuestionManager.Instance.SetScreenshotText(questions[i] + offset, myAnswers[i],opponentAnswers[i]);


			// A ball is a miss when the running total did not change; before ball 0 the total is
			// taken as 0. For example, scores 0,4,4 give two misses after the third ball.
			if(i == 0)
			{
				if(opponentScorePerBall[i] - 0 == 0)
				{
					missOpponent++;
				}

				if(scorePerBall[i] - 0 == 0)
				{
					missSelf++;
				}
			}
			else
			{
				if(opponentScorePerBall[i] - opponentScorePerBall[i-1] == 0)
				{
					missOpponent++;
				}

				if(scorePerBall[i] - scorePerBall[i-1] == 0)
				{
					missSelf++;
				}
			}

			// Each screenshot gets the running miss counts so far, and the 1-based ball number is
			// passed twice.
			PvPManager.Instance.screenshots[i].Generate(profilePicOpponent_View.sprite, nameOpponent.text, opponentScorePerBall[i], scorePerBall[i] ,i+1 , i+1, missSelf, missOpponent);

		}

		runsSelf = scorePerBall[5];


		scoreSelf.text = runsSelf + "(6)";
		scoreOpponent.text = opponentScorePerBall[5] + "(6)";

		profilePicSelf.sprite = UserManager.instance.profilePicture.sprite;
		profilePicOpponent.sprite = profilePicOpponent_View.sprite;
	

		rematchButton.gameObject.SetActive(true);

		PvPManager.Instance.ClearScorecard();

		// The bonus is -1 for a loss, 50 for a draw and 100 for a win. The total is (runs + bonus)
		// × multiplier, truncated, so 30 runs won at 1.5 gives 195. A loss passes runs ×
		// multiplier with no bonus.
		if(scorePerBall[5] < opponentScorePerBall[5])
		{
			PvPManager.Instance.resultText2.text = "YOU LOST!";
			PvPManager.Instance.ShowScorecardWithoutWait(runsSelf, -1, mult, (int)(runsSelf * mult), "YOU LOST");
			pvpAnimator.SetTrigger("Lose");
		}
		else
		{
			if(scorePerBall[5] == opponentScorePerBall[5])
			{
				PvPManager.Instance.resultText.text =  "DRAW";
				PvPManager.Instance.resultText2.text =  "DRAW";
				PvPManager.Instance.ShowScorecardWithoutWait(runsSelf, 50, mult, (int)((runsSelf + 50) * mult), "DRAW");

			}
			else 
			{
				PvPManager.Instance.resultText.text = "YOU WON!";
				PvPManager.Instance.resultText2.text =  "YOU WON!";
				PvPManager.Instance.ShowScorecardWithoutWait(runsSelf, 100, mult, (int)((runsSelf + 100) * mult), "YOU WON");
			}
			// Draws also fire the "Win" animator trigger.
			pvpAnimator.SetTrigger("Win");
		}



		UserManager.instance.DisablePvpExpBar();

		PvPManager.Instance.summaryBG.SetActive(true);
		// Invoke finds the method by its name string, so renaming CooldownComplete would leave
		// cooldown stuck at true.
		Invoke("CooldownComplete",1f);
	}

		private void CooldownComplete()
		{
			cooldown = false;
		}


		private IEnumerator getFBPicture()
        {
			int dimensions = 100;
			WWW tmpwww = new WWW("http://graph.facebook.com/"+opponentFbId+"/picture?width="+dimensions+"&height="+dimensions);
			yield return tmpwww;
			// A failed download shows the default sprite instead of a decoded picture.
			if(tmpwww.error != null)
			{
				profilePicOpponent_View.sprite = UserManager.instance.defaultSprite;
				yield break;
			}
			Texture2D tmpPic = new Texture2D(dimensions,dimensions);
			tmpwww.LoadImageIntoTexture(tmpPic);
			profilePicOpponent_View.sprite = Sprite.Create(tmpPic, new Rect(0,0,tmpPic.width,tmpPic.height), new Vector2(0.5f,0.5f));   
        }
}
