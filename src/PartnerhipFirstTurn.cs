/*
 * Runs a player's opening three-question turn for a new partnership, against chosen friends or a
 * random partner, and then creates the challenge on GameSparks. Either public entry point resets
 * the counters, fills the game view and starts the StartGame countdown, which ends in StartTurn.
 * StartTurn subscribes RunsScored to QuestionManager and asks for a question. RunsScored
 * unsubscribes and hands the result to _RunsScored, which ends the attempt on a zero, asks for the
 * next question, or after the third scoring answer sends the challenge and shows the waiting
 * panel. The counters are fields shared by these steps and by the request callbacks.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using GameSparks.Core;
using GameSparks.Api.Responses;
using GameSparks.Api.Requests;

public class PartnerhipFirstTurn : MonoBehaviour 
{
    /// <summary>
    /// Assigned in Start, so it stays null until this component's Start has run.
    /// </summary>
    public static PartnerhipFirstTurn Instance;

    public GameObject messagePanel;
    public Text messageTimer;
    /// <summary>
    /// Question ids returned so far in this attempt, handed back to GetQuestionAndId on each
    /// request; StartGame clears it before the first question.
    /// </summary>
    List<int> qList = new List<int>();

    int totalRunsTemp;
    int turnsTaken;
    int sixes;
    int fours;
    /// <summary>
    /// Ids to challenge; null selects the public challenge branch in _RunsScored.
    /// </summary>
    List<string> friend;
    const string notStarted = "Your partnership could not be started, please try again";

    void Start () 
    {
        Instance = this;
    }

    public void PartnershipChallenge_Friend(List<string> userIds, string name)
    {
        ChatsManager.Instance.HideIcon();
        friend = userIds;

        totalRunsTemp = 0;
        turnsTaken = 0;

        sixes = 0;
        fours = 0;

        PartnershipGameView.Instance.UpdateValues(UserManager.instance.userName, 0, 0, name, 0, 0);
        StartCoroutine(StartGame());
    }

    public void PartnershipChallenge_Random()
    {
        // Only the random path resets the opponent pictures; the friend path leaves them as they
        // are.
        PartnershipSummary.Instance.profilePicOpponent.sprite = UserManager.instance.defaultSprite;
        PartnershipSummary.Instance.profilePicOpponent2.sprite = UserManager.instance.defaultSprite;

        ChatsManager.Instance.HideIcon();
        friend = null;

        totalRunsTemp = 0;
        turnsTaken = 0;

        sixes = 0;
        fours = 0;

        PartnershipGameView.Instance.UpdateValues(UserManager.instance.userName, 0, 0, "Random", 0, 0);
        StartCoroutine(StartGame());
    }

    IEnumerator StartGame()
    {
        // The countdown shows 3, 2, 1 over about 3.5 seconds: 1.5 s on 3, then 1 s each on 2 and
        // 1. The preloader is swapped for the game view after the first wait, behind the message
        // panel.
        messagePanel.GetComponent<Animator>().SetTrigger("Show");
        messageTimer.text = "3";

        yield return new WaitForSeconds(1.5f);


        ChallengeManager.instance.partnershipPreloader.SetActive(false);
        PartnershipGameView.Instance.view.SetActive(true);

        messageTimer.text = "2";

        yield return new WaitForSeconds(1);

        messageTimer.text = "1";

        yield return new WaitForSeconds(1);

        AudioManager.Instance.StopBackgroundScore();
        AudioManager.Instance.PlayGameMusic();

        qList.Clear ();

        StartTurn();
        messagePanel.GetComponent<Animator>().SetTrigger("Hide");
    }


	public void StartTurn()
	{
		// Subscribed for one answer only: RunsScored removes itself on the first event, so each
		// question is handled once and the next StartTurn adds it back.
		QuestionManager.Instance.RunsScored 			+= new QuestionManager.RunsScoredDelegate (RunsScored);
		qList.Add ( QuestionManager.Instance.GetQuestionAndId (0, qList) );
	}

	void RunsScored(int r)
	{
		QuestionManager.Instance.RunsScored 		-= new QuestionManager.RunsScoredDelegate (RunsScored);
		StartCoroutine(_RunsScored(r));
	}

	IEnumerator _RunsScored(int r)
	{
		// If GameSparks is unavailable or not authenticated, the reconnect panel shows for 4
		// seconds and the check repeats; if it still fails, the disconnection handler takes over
		// and this answer is dropped without being counted.
		if (!GameSparks.Core.GS.Available || !GameSparks.Core.GS.Authenticated)
		{
			IdleHandler.Instance.reconnectAttemptPanel.SetActive (true);
			yield return new WaitForSeconds (4.0f);

			if (!GameSparks.Core.GS.Available || !GameSparks.Core.GS.Authenticated)
			{
				IdleHandler.Instance.HandlePartnershipDisconnection ();
				IdleHandler.Instance.reconnectAttemptPanel.SetActive (false);
				yield break;
			}
			IdleHandler.Instance.reconnectAttemptPanel.SetActive (false);
		}

		// A zero ends the attempt at whatever turn it comes; no challenge is created, the player
		// is marked available again and the panel asks for three correct answers.
		if (r == 0)
		{
            PartnershipSummary.Instance.nameGameOver.text = UserManager.instance.userName;
            PartnershipSummary.Instance.profilePicGameOver.sprite = UserManager.instance.profilePicture.sprite;
            PartnershipSummary.Instance.statusText_firstTurn.text = "You need to answer 3 questions correctly to initiate a partnership session";
            PartnershipSummary.Instance.gameOverPanel.SetActive(true);
            MainMenuScript.currentMenu = "PartnershipMessage";

            PartnershipGameView.Instance.view.SetActive (false);
            MainMenuScript.Instance.HideSelectGameTypeScreen();
            UserManager.instance.UpdateAvailableStatus (1);
            ClipScript.Instance.HideFreezeFrame ();
            UserManager.instance.NewSessionPlayed ();

            ChatsManager.Instance.ShowIcon();
            PartnershipGameView.Instance.view.SetActive (false);

            PartnershipSummary.Instance.loadAd = true;
            Invoke("ShowAd", 1.5f);
            yield break;
		}

		// Only 6 and 4 are tallied separately; every nonzero result counts as a turn.
		if (r == 6)
		{
			sixes++;
		}
		else if (r == 4)
		{
			fours++;
		}

		turnsTaken++;
		totalRunsTemp += r;
        // totalRunsTemp is passed as the total too, so the total equals the player's own runs
        // here. E.g. answers worth 4, 6 and 1 show 4(1)*, 10(2)*, then 11(3)* with a total of 11.
        PartnershipGameView.Instance.UpdateMyScore(totalRunsTemp, turnsTaken, totalRunsTemp);

		// After the third scoring answer the totals go to the server; with 4, 6 and 1, dataToSend
		// holds runs 11, runsSet [11], turns 3, sixes 1, fours 1 and totalRuns 11.
		if (turnsTaken == 3)
		{
			UserManager.instance.UpdateAvailableStatus (1);
			ClipScript.Instance.HideFreezeFrame ();
			GSRequestData dataToSend = new GSRequestData (new Dictionary<string, object> {
								{ "lastPlayer", UserManager.instance.userId },
								{ "runs", totalRunsTemp },
								{ "runsSet", new List<int> {totalRunsTemp} },
								{ "turns", turnsTaken },
								{ "sixes", sixes },
								{ "fours", fours },
								{ "totalRuns", totalRunsTemp }
							});

			// A friend list creates a private two-player challenge aimed at those users; otherwise
			// a public one with no invited users is created. Either ends thirty days after
			// creation and starts once both places are filled.
			if (friend != null)
			{
				new GameSparks.Api.Requests.CreateChallengeRequest ()
							.SetChallengeShortCode ("partnership")
							.SetMaxPlayers (2)
							.SetAccessType ("PRIVATE")
							.SetUsersToChallenge (friend)
							.SetAutoStartJoinedChallengeOnMaxPlayers (true)
							.SetEndTime(DateTime.Now.AddDays(30))
							.Send ((response) => {
								if (response.HasErrors)
								{
									// On failure the counters reset, and the panel below says the
									// partnership was not started.
									totalRunsTemp = 0;
									turnsTaken = 0;
									PartnershipSummary.Instance.statusText_firstTurn.text = notStarted;
								} else 
								{
									// The challenge instance id only exists once this reply
									// arrives, so the challengeInit event carrying dataToSend is
									// sent from inside this callback.
									new GameSparks.Api.Requests.LogEventRequest ()
													.SetEventKey ("challengeInit")
													.SetEventAttribute ("ID", response.ChallengeInstanceId)
													.SetEventAttribute ("Data", dataToSend)
													.Send ((sendResponse) => {});
								}
							});
			}
			else
			{
				new GameSparks.Api.Requests.CreateChallengeRequest ()
						.SetChallengeShortCode (ChallengeManager.partnershipCode)
						.SetMaxPlayers (2)
						.SetAccessType ("PUBLIC")
						.SetAutoStartJoinedChallengeOnMaxPlayers (true)
						.SetMaxPlayers (2)
						.SetEndTime(DateTime.Now.AddDays(30))
						.Send ((response) => {
							if (response.HasErrors)
							{
								totalRunsTemp = 0;
								turnsTaken = 0;
								PartnershipSummary.Instance.statusText_firstTurn.text = notStarted;
							} else 
							{
								// When facebookId is "X" the new challenge id is also stored in
								// guest_Partnerships.
								if (UserManager.instance.facebookId == "X")
								{
									ChallengeManager.instance.guest_Partnerships.Add (response.ChallengeInstanceId);
								}
								new GameSparks.Api.Requests.LogEventRequest ()
													.SetEventKey ("challengeInit")
													.SetEventAttribute ("ID", response.ChallengeInstanceId)
													.SetEventAttribute ("Data", dataToSend)
													.Send ((sendResponse) => {
										// The bot countdown for this challenge starts from the
										// challengeInit reply callback.
										ChallengeManager.instance.InitiateBotPartnershipCountdown (response.ChallengeInstanceId);
									});
							}
							});
			}

            // This runs straight away, without waiting for either request to reply; a failed
            // request replaces the status text.
            PartnershipSummary.Instance.nameGameOver.text = UserManager.instance.userName;
            PartnershipSummary.Instance.profilePicGameOver.sprite = UserManager.instance.profilePicture.sprite;
            PartnershipSummary.Instance.statusText_firstTurn.text = "Hold on now! Your partner is gearing up and will join you soon";
            PartnershipSummary.Instance.gameOverPanel.SetActive(true);
            MainMenuScript.currentMenu = "PartnershipMessage";
            PartnershipGameView.Instance.view.SetActive (false);

            ChatsManager.Instance.ShowIcon();
            UserManager.instance.NewSessionPlayed ();
            MainMenuScript.Instance.HideSelectGameTypeScreen();

            PartnershipSummary.Instance.loadAd = true;
            Invoke("ShowAd", 1.5f);
        }
		else
		{
			// Fewer than three scoring answers so far, so the next question is asked.
			StartTurn ();
		}
	}

    /// <summary>
    /// Called by name through Invoke, 1.5 seconds after a result panel opens; renaming it breaks
    /// those string calls.
    /// </summary>
    void ShowAd()
    {
        AdControllerScript.Instance.ShowAd();
    }

    /// <summary>
    /// Closes the result panel opened by _RunsScored and returns to the partnership lobby.
    /// </summary>
    public void CloseGameOverPanel()
    {
        MainMenuScript.Instance.ShowPartnershipGamesPanel();
        MainMenuScript.currentMenu = "PartnershipLobby";
        PartnershipSummary.Instance.gameOverPanel.SetActive(false);
    }
}
