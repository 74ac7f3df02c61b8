/*
 * Represents one ongoing partnership challenge and plays the player's next set of up to three
 * questions in it. StartTurn first accepts the challenge on GameSparks if needed, then moves this
 * object into the game view and asks QuestionManager for a question. RunsScored takes the single
 * answer, and _RunsScored then asks again, ends the set after three scoring answers, or ends the
 * partnership on a zero. Both ending paths post a takeTurn_Partnership challenge event, fill
 * PartnershipSummary through SetData and destroy this object once the server accepts the event.
 * SetTotalRuns sets the baseline that the running total and the experience bonus use.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

using GameSparks.Api.Responses;
using GameSparks.Api.Requests;

public class PartnershipGame : MonoBehaviour 
{
    public Image profilePicture;
    /// <summary>
    /// Left as "X", Start uses the default sprite instead of downloading one.
    /// </summary>
    public string facebookID = "X";
    public int level = 1;
	public bool isAccepted;
	public bool isBot;
    public int myTotalRuns;
	public int myTotalTurns;
	public int partnerTotalRuns;
	public int partnerTotalTurns;
	public int exp;
	public List<int> myRunsSet;
	public List<int> partnerRunsSet;
	public float multiplier;
    public string partnerName;

	public string challengeInstanceId;
	public string id;

    public Text lastTurnTimeText;
	public Text totalRunsText;
	public Text partnerNameText;

    /// <summary>
    /// totalRuns is the baseline from SetTotalRuns and stays fixed during play; totalRunsTemp grows
    /// with each answer and is what the server receives as totalRuns.
    /// </summary>
    int totalRuns;
    int totalRunsTemp;
    /// <summary>
    /// turnsTaken and runsThisSession cover the current set only, while myTotalTurns and
    /// myTotalRuns carry the player's totals across sets.
    /// </summary>
    int turnsTaken;
    int runsThisSession;
    int sixes;
    int fours;

    List<int> qList = new List<int>();
    
    void Start () 
	{
        partnerNameText.text = partnerName;
        turnsTaken = 0;
        runsThisSession = 0;
        totalRunsText.text = totalRuns.ToString();


        if (facebookID != "X" && !isBot)
        {
            StartCoroutine(getFBPicture());
        }
        else
        {
            profilePicture.sprite = UserManager.instance.defaultSprite;
        }
    }

    public void ViewProfile()
    {
        if (id == "X" || facebookID == "X" || UserManager.instance.facebookId == "X" || isBot)
        {
            return;
        }

        ProfileView.Instance.GetPlayerData(id, facebookID, partnerName);
    }

	public IEnumerator getFBPicture()
	{
		int dimensions = 100;
		WWW www = new WWW ("http://graph.facebook.com/" + facebookID + "/picture?width=" + dimensions + "&height=" + dimensions);
		yield return www;

        Texture2D tempPic = new Texture2D (dimensions, dimensions);
		www.LoadImageIntoTexture (tempPic);
		profilePicture.sprite = Sprite.Create (tempPic, new Rect (0, 0, tempPic.width, tempPic.height), new Vector2 (0.5f, 0.5f));
	}

	public void StartTurn()
	{
		if (isAccepted)
        {
            UserManager.instance.UpdateAvailableStatus (0);
            MainMenuScript.Instance.HidePartnershipGamesPanel ();
			SetUI();
			QuestionManager.Instance.RunsScored 			+= new QuestionManager.RunsScoredDelegate (RunsScored);
            // The first argument to GetQuestionAndId is 0 while the player has fewer than three
            // turns here or is below level 5, otherwise 4. E.g. myTotalTurns 3 at level 6 gives 4,
            // but at level 4 gives 0.
            if (myTotalTurns < 3 || UserManager.instance.GetLevel () < 5)
            {
                qList.Add(QuestionManager.Instance.GetQuestionAndId(0, qList));
            }
			else
			{
                qList.Add ( QuestionManager.Instance.GetQuestionAndId (4, qList) );
			}
		} else
		{
			// Not yet accepted: a durable accept request is sent, and on success StartTurn runs
			// again and takes the accepted branch. On failure nothing further happens, though
			// NewSessionPlayed below has already run.
			new GameSparks.Api.Requests.AcceptChallengeRequest ()
					.SetChallengeInstanceId (challengeInstanceId)
					.SetDurable (true)
					.Send ((response) => {
						if (!response.HasErrors)
						{
							isAccepted = true;
							StartTurn ();
						}
					});
            UserManager.instance.NewSessionPlayed ();
		}

        // These lines run on every call, including each repeat after a scoring answer and the
        // second call after acceptance, so the object is reparented and PlayGameMusic is called
        // each time.
        transform.parent = PartnershipGameView.Instance.gameHolder;
        transform.localPosition = Vector3.zero;
        AudioManager.Instance.StopBackgroundScore();
        AudioManager.Instance.PlayGameMusic();
    }

	/// <summary>
	/// totalRuns keeps the baseline for the experience bonus and the rollback, totalRunsTemp starts
	/// from it and grows, and the six and four counts are cleared.
	/// </summary>
	public void SetTotalRuns(int r)
	{
		totalRuns = r;
		totalRunsTemp = r;
		sixes = 0;
		fours = 0;
	}

	public void SetUI()
	{
		PartnershipGameView.Instance.UpdateValues (UserManager.instance.userName, myTotalRuns, myTotalTurns, partnerName, partnerTotalRuns, partnerTotalTurns);
        PartnershipGameView.Instance.view.SetActive (true);
	}

	void RunsScored(int r)
	{
		QuestionManager.Instance.RunsScored 		-= new QuestionManager.RunsScoredDelegate (RunsScored);
		StartCoroutine(_RunsScored(r));
	}

	IEnumerator _RunsScored(int r)
	{
		// The same reconnect check as the first turn, but with a 6 second wait; if the connection
		// is still missing, this answer is dropped.
		if (!GameSparks.Core.GS.Available || !GameSparks.Core.GS.Authenticated)
		{
			IdleHandler.Instance.reconnectAttemptPanel.SetActive (true);
			yield return new WaitForSeconds (6.0f);

			if (!GameSparks.Core.GS.Available || !GameSparks.Core.GS.Authenticated)
			{
				IdleHandler.Instance.HandlePartnershipDisconnection ();
				IdleHandler.Instance.reconnectAttemptPanel.SetActive (false);
				yield break;
			}
			IdleHandler.Instance.reconnectAttemptPanel.SetActive (false);
		}

		// A zero closes the partnership for this player. The set so far is recorded, the event
		// reports runs 0, and this object is destroyed on success; an error is only logged.
		// myTotalTurns is not increased for this answer.
		if (r == 0)
		{
			myRunsSet.Add (runsThisSession);
			new GameSparks.Api.Requests.LogChallengeEventRequest ()
								.SetChallengeInstanceId (challengeInstanceId)
								.SetEventKey ("takeTurn_Partnership")
								.SetEventAttribute ("myTotalRuns", myTotalRuns)
								.SetEventAttribute ("myTotalTurns", myTotalTurns)
								.SetEventAttribute ("runsSet", myRunsSet)
								.SetEventAttribute("sixes", sixes)
								.SetEventAttribute("fours", fours)
								.SetEventAttribute ("runs", 0)
								.SetEventAttribute ("lastPlayer", UserManager.instance.userId)
								.SetEventAttribute ("totalRuns", totalRunsTemp)
								.SetDurable (true)
								.Send ((response) => {
								if (response.HasErrors)
								{
									Debug.Log("\t****\n \t " + response.Errors.JSON  + " \n \t *****");
								}
								else
								{
									Destroy(gameObject);
								}
								});

            // Experience is the player's own runs plus a bonus from the baseline partnership
            // total, which excludes this session: 50 or more adds 10, 100 adds 15, 200 adds 20 and
            // 300 adds 25. E.g. myTotalRuns 120 with totalRuns 210 gives 140.
            UserManager.instance.UpdateAvailableStatus (1);
            int _totalRuns = totalRuns;
            int expAvailable = myTotalRuns;
            if (_totalRuns >= 300)
            {
                expAvailable += 25;
            }
            else if (_totalRuns >= 200)
            {
                expAvailable += 20;
            }
            else if (_totalRuns >= 100)
            {
                expAvailable += 15;
            }
            else if (_totalRuns >= 50)
            {
                expAvailable += 10;
            }
            if (UserManager.instance.facebookId != "X")
            {
                UserManager.instance.SetExpImage_Pship(expAvailable, true, 1.4f);
            }
            // Set here, but SetData overrides it when id is "X" or the partner is a bot.
            PartnershipSummary.Instance.levelOpponent.text = "Level " + level.ToString ();
            SetData ();
			PartnershipSummary.Instance.myTotalRuns = myTotalRuns;
			PartnershipSummary.Instance.opponentTotalRuns = partnerTotalRuns;
			PartnershipSummary.Instance.opponentName = partnerName;
            PartnershipSummary.Instance.opponentId = id;
            PartnershipSummary.Instance.exp = UserManager.instance.GetExp ();
			PartnershipSummary.Instance.multiplier = UserManager.instance.GetMultiplier () * 10;
            PartnershipSummary.Instance.level = UserManager.instance.GetLevel();
            PartnershipSummary.Instance.ShowSummary ();
            if (UserManager.instance.facebookId != "X")
            {
                UserManager.instance.EnablePvpExpBar();
            }
            else
            {
                UserManager.instance.DisablePvpExpBar();
            }
            PartnershipGameView.Instance.view.SetActive (false);
            ClipScript.Instance.HideFreezeFrame ();
			Invoke ("ShowAd", 1.5f);
		}
		else
		{
			if (r == 6)
			{
				sixes++;
			} else if (r == 4)
			{
				fours++;
			}

			// Each scoring answer updates the set, running and overall counters together; the
			// rollback below undoes exactly these.
			turnsTaken++;
            runsThisSession += r;
            totalRunsTemp += r;
            myTotalRuns += r;
            myTotalTurns++;

            // The third scoring answer closes the set and posts it. The summary below opens
            // straight away, before the reply arrives.
            if (turnsTaken == 3)
			{
				myRunsSet.Add (runsThisSession);
				new GameSparks.Api.Requests.LogChallengeEventRequest ()
									.SetChallengeInstanceId (challengeInstanceId)
									.SetEventKey ("takeTurn_Partnership")
									.SetEventAttribute ("myTotalRuns", myTotalRuns)
									.SetEventAttribute ("myTotalTurns", myTotalTurns)
									.SetEventAttribute ("runsSet", myRunsSet)
									.SetEventAttribute("sixes", sixes)
									.SetEventAttribute("fours", fours)
									.SetEventAttribute ("runs", r)
									.SetEventAttribute ("lastPlayer", UserManager.instance.userId)
									.SetEventAttribute ("totalRuns", totalRunsTemp)
									.SetDurable (true)
									.Send ((response) => {
									if (response.HasErrors)
									{
										// On failure every counter returns to where it stood before
										// this set, so playing it again does not count it twice.
										totalRunsTemp = totalRuns;
										turnsTaken = 0;
										myTotalRuns -= runsThisSession;
										myTotalTurns -= 3;
										myRunsSet.RemoveAt (myRunsSet.Count - 1);
										runsThisSession = sixes = fours = 0;
									}
									else
									{
										// For a bot partner, the countdown gets the updated
										// myTotalTurns, e.g. 6 after the player's second full set.
										if (isBot)
										{
											ChallengeManager.instance.InitiateBotTurnCountdown (challengeInstanceId, myTotalTurns);
										}
										Destroy(gameObject);
									}
									});

                UserManager.instance.UpdateAvailableStatus (1);
                PartnershipSummary.Instance.levelOpponent.text = "Level " + level.ToString ();
                SetData ();
				PartnershipSummary.Instance.statusText.text = string.Empty;
				PartnershipSummary.Instance.ShowSets ();
                ClipScript.Instance.HideFreezeFrame ();
                PartnershipGameView.Instance.view.SetActive (false);
                Invoke ("ShowAd", 1.5f);
            }
			else
			{
				// Fewer than three scoring answers in this set; isAccepted is already true, so
				// StartTurn goes straight to the next question.
				StartTurn ();
			}
		}
	}

    void ShowAd()
    {
        AdControllerScript.Instance.ShowAd();
    }

    /// <summary>
    /// Copies this game's state into PartnershipSummary. The opponent level is blanked when id is
    /// "X"; for a bot it shows the player's level minus one with a floor of 1, so level 7 shows
    /// Level 6 and level 1 shows Level 1. Otherwise the caller's text stays.
    /// </summary>
    void SetData()
    {
        if (id == "X")
        {
            PartnershipSummary.Instance.levelOpponent.text = string.Empty;
        }
        else if (isBot)
        {
            if (UserManager.instance.GetLevel() > 1)
                PartnershipSummary.Instance.levelOpponent.text = "Level " + (UserManager.instance.GetLevel() - 1).ToString();
            else
                PartnershipSummary.Instance.levelOpponent.text = "Level 1";
        }
        PartnershipSummary.Instance.statusText.text = string.Empty;
        PartnershipSummary.Instance.myRunsPerSet = myRunsSet;
        PartnershipSummary.Instance.opponentRunsPerSet = partnerRunsSet;
        PartnershipSummary.Instance.nameOpponent.text = partnerName;
        PartnershipSummary.Instance.nameSelf.text = UserManager.instance.userName;
        PartnershipSummary.Instance.profilePicOpponent.sprite = profilePicture.sprite;
        PartnershipSummary.Instance.profilePicSelf.sprite = UserManager.instance.profilePicture.sprite;
        PartnershipSummary.Instance.scoreSelf.text = myTotalRuns.ToString ();
        PartnershipSummary.Instance.scoreOpponent.text = partnerTotalRuns.ToString ();
    }

    /// <summary>
    /// Fills and shows the set summary without playing a turn.
    /// </summary>
    public void ViewSummary()
    {
        SetData();
        PartnershipSummary.Instance.ShowSets();
    }
}
