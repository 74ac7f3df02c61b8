/*
 * Runs one quiz question per ball and scores the answer as runs. CheckForNewData asks the
 * GameSparks backend whether a newer question file exists and downloads it if so; LoadQuestions
 * then parses the versioned XML file from persistent storage. GetNewQuestion or GetQuestionAndId
 * starts QuestionCoroutine, which shuffles the four options onto the buttons and waits for
 * ContinueGame before it shows the panel and starts Timer. A tap or a timeout reaches
 * SelectAnswer, which turns the time left into runs and reports them through RunsScored. Outside
 * online PvP, InvokeRunsScored delays that report. Powerups bought with bails change a single
 * question, and the screenshot methods rebuild a past question's board from stored answer texts.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class QuestionManager : MonoBehaviour
{

    /// <summary>
    /// Set in Start; other scripts such as ScreenshotScript read the board state through this
    /// reference.
    /// </summary>
    public static QuestionManager Instance;
    public Animator questionAnimator;
    public bool isPvp;
    public bool offlinePvP;
    public bool offlinePvP_Recv;

    public Button braceButton, doubleBlowButton, leaveButton, matchFixingButton;
    public Color green, red;

    /// <summary>
    /// maxTime is the whole answer window in seconds. The other four are time-left thresholds that
    /// SelectAnswer checks from highest to lowest, so they need sixTime &gt;= fourTime &gt;=
    /// threeTime &gt;= twoTime.
    /// </summary>
    public float maxTime, sixTime, fourTime, threeTime, twoTime;
    /// <summary>
    /// Timer2 overwrites this in place when replaying a received challenge, turning the opponent's
    /// time left into time used, so it must be set again before each replay.
    /// </summary>
    public float opponentTime;
    public GameObject answers, blocker, questionPanel;
    public GameObject[] playerMarkers, opponentMarkers;
    public GameObject powerup_Brace, powerup_Leave, powerups, downloadPopup;
    public Image scoreCardImage;
    public Image[] buttonImages;
    public Sprite[] scoreCards;
    /// <summary>
    /// answerSelected holds the text of the chosen option, or "None" after a timeout; answers are
    /// later matched by text, not by button index.
    /// </summary>
    public string answerSelected, offlinePvpOpponentAnswer;
    public Slider timer, pvptimer, partnershiptimer, timer2, downloadProgress;
    public SpriteRenderer scoreCardRenderer;

    public Text questionText;
    public Text[] optionTexts;
    public bool continueGame;
    /// <summary>
    /// random chooses between a random pick and targetQuestion. canTap gates SelectAnswer.
    /// powerupUsed allows one powerup per question. leaveUsed marks a question that Leave is
    /// replacing.
    /// </summary>
    bool random, powerupUsed, doubleBlowActive, leaveUsed, easyOnly, canTap;
    float startTime;
    /// <summary>
    /// correctAnswer is the zero-based index of the button that holds the right option after
    /// shuffling, not the option's index in the source data.
    /// </summary>
    int score, targetQuestion, correctAnswer;
    /// <summary>
    /// Kept so PlayClip_PVP can play the right clip after an online PvP round has settled.
    /// </summary>
    int runsThisQuestion;

    /// <summary>
    /// assignedIDs holds the source option indexes already placed during one shuffle.
    /// answeredQuestions is the caller's list of question ids to skip; it is stored by reference,
    /// not copied.
    /// </summary>
    List<int> assignedIDs, answeredQuestions;
    QuestionData questionData;
    Question currentQuestion;

    public GameObject TorlaraAds, TorlaraAds3;
    /// <summary>
    /// Counts finished balls for the TorlaraAds toggling; InvokeRunsScored and
    /// HideQuestionPanelDelay both advance it.
    /// </summary>
    public int Counter;


    public delegate void RunsScoredDelegate(int runs);
    /// <summary>
    /// Raised with 6, 4, 3, 2 or 1 for a correct answer and 0 for a wrong answer or a timeout.
    /// </summary>
    public event RunsScoredDelegate RunsScored;

    #region Setup

    void Start()
    {
        Instance = this;
        assignedIDs = new List<int>();

        random = true;
        isPvp = false;
        leaveUsed = false;

        // -1 means no recorded answer; SelectAnswer later stores -2 for a timeout.
        previousAnswerPlayer = -1;
        previousAnswerOpponent = -1;

        DeactivatePowerups();

        // Version 0 stands for no downloaded file and is the value sent to the backend on the
        // first check.
        if (!PlayerPrefs.HasKey("currentVersion"))
        {
            PlayerPrefs.SetInt("currentVersion", 0);
        }
    }
    #endregion



    #region DataHandler

    /// <summary>
    /// Sends the stored version. A reply whose "new" flag is true starts the download and stores
    /// easyCount, the number of leading question ids treated as easy. Any other reply, including
    /// one with no script data, loads the local file for the stored version.
    /// </summary>
    public void CheckForNewData()
    {
        GameSparks.Api.Requests.LogEventRequest request = new GameSparks.Api.Requests.LogEventRequest();
        request.SetEventKey("checkQuestionData");
        request.SetEventAttribute("currentVersion", PlayerPrefs.GetInt("currentVersion"));
        request.Send((response) =>
        {
            if (response.ScriptData != null)
            {
                if (response.ScriptData.GetBoolean("new") != null)
                {
                    if (response.ScriptData.GetBoolean("new").Value)
                    {
                        StartCoroutine(DownloadQuestionData(response.ScriptData.GetString("url"), response.ScriptData.GetInt("version").Value));
                        PlayerPrefs.SetInt("easyCount", response.ScriptData.GetInt("easyCount").Value);
                        return;
                    }
                }
            }
            LoadQuestions(PlayerPrefs.GetInt("currentVersion"));
        });
    }

    /// <summary>
    /// The progress bar is updated once per frame until the request finishes. The new version is
    /// stored only after the file is written and loaded, so an interrupted download leaves the old
    /// version number in place.
    /// </summary>
    IEnumerator DownloadQuestionData(string url, int version)
    {
        WWW www = new WWW(url);
        downloadPopup.SetActive(true);
        while (!www.isDone)
        {
            downloadProgress.value = www.progress;
            yield return null;
        }
        string fullPath = Application.persistentDataPath + "/Questions" + version + ".xml";
        File.WriteAllBytes(fullPath, www.bytes);
        LoadQuestions(version);
        yield return null;
        PlayerPrefs.SetInt("currentVersion", version);
        downloadPopup.SetActive(false);
    }

    /// <summary>
    /// A read error, a parse error or a null result from LoadFromText all land in the catch block.
    /// That block resets the stored version so the next backend check offers a full download.
    /// </summary>
    void LoadQuestions(int version)
    {
        try
        {
            string newText = File.ReadAllText(Application.persistentDataPath + "/Questions" + version + ".xml");
            questionData = QuestionData.LoadFromText(newText) ?? throw new InvalidDataException();
        }
        catch (System.Exception)
        {
            PlayerPrefs.SetInt("currentVersion", 0);
            // With version 0 already sent, asking again would get the same reply.
            if (version != 0)
            {
                CheckForNewData();
            }
        }

    }

    #endregion

    #region Question Logic

    /// <summary>
    /// Resets every mode flag to solo defaults, hides the panel and drops all RunsScored
    /// subscribers, so a pending result reaches no handler from the ended match.
    /// </summary>
    public void Disconnection()
    {
        // Stopping by name only matches coroutines started by name; SelectAnswer starts
        // InvokeRunsScored with its string name, so this call can stop it.
        StopCoroutine("InvokeRunsScored");
        random = true;
        isPvp = false;
        leaveUsed = false;
        continueGame = false;
        offlinePvP = false;
        offlinePvP_Recv = false;

        previousAnswerPlayer = -1;
        previousAnswerOpponent = -1;
        StartCoroutine(HideQuestionPanelDelay());
        RunsScored = null;
        StopALl();
    }

    public int GetMaxQuestions()
    {
        return questionData.questions.Count;
    }

    /// <summary>
    /// Clears the markers and button colours left by the previous question. questionId is used only
    /// when randomQuestion is false, and easy only when it is true. The coroutine is started by
    /// name so StopALl can stop it.
    /// </summary>
    public void GetNewQuestion(bool randomQuestion, int questionId, bool easy, List<int> qList)
    {

        for (int i = 0; i < 4; i++)
        {
            playerMarkers[i].SetActive(false);
            opponentMarkers[i].SetActive(false);
        }
        foreach (Image b in buttonImages)
        {
            b.color = Color.white;
        }
        blocker.SetActive(false);
        answeredQuestions = qList;
        random = randomQuestion;
        easyOnly = easy;
        if (!random)
        {
            targetQuestion = questionId;
        }
        CheckPowerups();
        StartCoroutine("QuestionCoroutine");
    }

    /// <summary>
    /// Picks a question id that qList does not contain. The first three balls (ballCount 0 to 2),
    /// and players below level 5 whose facebookId is not "X", draw only from the easy ids
    /// 0..easyCount-1. qList must leave at least one id free in that range for the loop to end. The
    /// id is returned to the caller.
    /// </summary>
    public int GetQuestionAndId(int ballCount, List<int> qList)
    {
        Debug.Log("Get Question");
        int qId;
        do
        {
            if (ballCount < 3 || (UserManager.instance.facebookId != "X" && UserManager.instance.GetLevel() < 5))
            {
                qId = Random.Range(0, PlayerPrefs.GetInt("easyCount"));
            }
            else
            {
                qId = Random.Range(0, questionData.questions.Count);
            }
        } while (qList != null && qList.Contains(qId));
        GetNewQuestion(false, qId, false, qList);
        return qId;
    }

    /// <summary>
    /// Stops the question flow and both timers by name. A pending InvokeRunsScored is not stopped
    /// here; Disconnection stops that one.
    /// </summary>
    public void StopALl()
    {
        ClipScript.Instance.HideFreezeFrame();
        StopCoroutine("QuestionCoroutine");
        StopCoroutine("Timer");
        StopCoroutine("Timer2");
        StartCoroutine(HideQuestionPanelDelay());
    }

    /// <summary>
    /// Only turns buttons on, in tiers: 5 bails enables DoubleBlow and Brace, 10 adds Leave, 15
    /// adds MatchFixing. For example, 12 bails enables three buttons. DeactivatePowerups turns them
    /// off. While a Leave is in progress nothing is enabled.
    /// </summary>
    public void CheckPowerups()
    {
        if (!leaveUsed)
        {
            int bails = IAPManager.Instance.GetBails();
            if (bails >= 5)
            {
                doubleBlowButton.interactable = true;
                braceButton.interactable = true;
                if (bails >= 10)
                {
                    leaveButton.interactable = true;
                    if (bails >= 15)
                    {
                        matchFixingButton.interactable = true;
                    }
                }
            }
        }
    }

    // Main Loop

    IEnumerator QuestionCoroutine()
    {
        // SET ACTIVE TIMER
        if (isPvp)
        {
            // Chooses which slider Timer drives through the shared timer field.
            pvptimer.gameObject.SetActive(true);
            timer = pvptimer;
            partnershiptimer.gameObject.SetActive(false);
        }
        else
        {
            partnershiptimer.gameObject.SetActive(true);
            timer = partnershiptimer;
            pvptimer.gameObject.SetActive(false);
        }

        // A Leave swaps the question within the same ball, so the run-up clip is not replayed.
        if (!leaveUsed)
        {
            ClipScript.Instance.PlayRunUpClip();
            CheckPowerups();
        }
        // Cleared so that a ContinueGame from the previous ball cannot skip the wait below.
        continueGame = false;
        doubleBlowActive = false;
        // PvP offers Brace in the powerup slot and solo offers Leave.
        if (isPvp)
        {
            powerup_Brace.SetActive(true);
            powerup_Leave.SetActive(false);
        }
        else
        {
            powerup_Brace.SetActive(false);
            powerup_Leave.SetActive(true);
        }
        assignedIDs.Clear();

        // ASSIGN NEW QUESTION
        int randomId;
        if (random)
        {
            do
            {
                // Easy questions are the first easyCount entries, so easyOnly draws from
                // 0..easyCount-1.
                if (easyOnly)
                {
                    randomId = Random.Range(0, PlayerPrefs.GetInt("easyCount"));
                }
                else
                {
                    randomId = Random.Range(0, questionData.questions.Count);
                }

            } while (answeredQuestions != null && answeredQuestions.Contains(randomId));
        }
        else
        {
            randomId = targetQuestion;
        }
        currentQuestion = questionData.questions[randomId];

        questionText.text = currentQuestion.questionText;

        // Each button gets a distinct source option 0 to 3 by drawing again until the value is
        // unused. correctAnswerID is one-based, hence the -1. For example, with correctAnswerID 3
        // (optionC) and button 1 drawing 2, correctAnswer becomes 1.
        randomId = Random.Range(0, 4);
        optionTexts[0].text = GetOptionText(randomId);
        assignedIDs.Add(randomId);
        if (randomId == (currentQuestion.correctAnswerID - 1))
        {
            correctAnswer = 0;
        }

        do
        {
            randomId = Random.Range(0, 4);
        } while (assignedIDs.Contains(randomId));
        optionTexts[1].text = GetOptionText(randomId);
        assignedIDs.Add(randomId);
        if (randomId == (currentQuestion.correctAnswerID - 1))
        {
            correctAnswer = 1;
        }

        do
        {
            randomId = Random.Range(0, 4);
        } while (assignedIDs.Contains(randomId));
        optionTexts[2].text = GetOptionText(randomId);
        assignedIDs.Add(randomId);
        if (randomId == (currentQuestion.correctAnswerID - 1))
        {
            correctAnswer = 2;
        }
        do
        {
            randomId = Random.Range(0, 4);
        } while (assignedIDs.Contains(randomId));
        optionTexts[3].text = GetOptionText(randomId);
        assignedIDs.Add(randomId);
        if (randomId == (currentQuestion.correctAnswerID - 1))
        {
            correctAnswer = 3;
        }

        // Waits for ContinueGame. A Leave in progress skips the wait, because the panel is already
        // on screen.
        while (!continueGame && !leaveUsed)
        {
            yield return null;
        }
        // The answers stay hidden until Timer reveals them after its 1.5 s lead-in.
        answers.SetActive(false);
        if (!leaveUsed)
        {
            powerups.SetActive(false);
        }
        // PANEL POP UP

        TorlaraAds.SetActive(false);
        TorlaraAds3.SetActive(false);

        questionPanel.SetActive(true);
        questionAnimator.SetTrigger("Show");

        // After a Leave, powerupUsed stays true, so the replacement question cannot take a second
        // powerup; leaveUsed has done its job and is cleared.
        if (!leaveUsed)
        {
            powerupUsed = false;
        }
        else
        {
            leaveUsed = false;
        }

        // Stopped first so only one Timer ever writes startTime and the slider.
        StopCoroutine("Timer");
        StartCoroutine("Timer");

        // The opponent's bar runs only in online PvP.
        if (isPvp && !offlinePvP)
        {
            StopCoroutine("Timer2");
            StartCoroutine("Timer2");
        }
        else
        {
            timer2.gameObject.SetActive(false);
        }
        canTap = true;
    }

    #region Powerup

    /// <summary>
    /// Submits the correct button through SelectAnswer, which takes one-based numbers and still
    /// requires canTap or an active DoubleBlow. Costs 15 bails.
    /// </summary>
    public void MatchFixing()
    {
        if (!powerupUsed)
        {
            DeactivatePowerups();

            AnalyticsManager.Instance.LogEvent("Powerup used", "Match Fixing");

            powerupUsed = true;
            SelectAnswer(correctAnswer + 1);
            IAPManager.Instance.UseBails(15);
        }
    }

    /// <summary>
    /// Lets one wrong tap pass without ending the question; see the DoubleBlow branch in
    /// SelectAnswer. Costs 5 bails.
    /// </summary>
    public void DoubleBlow()
    {
        if (!powerupUsed)
        {
            DeactivatePowerups();

            AnalyticsManager.Instance.LogEvent("Powerup used", "Review");

            powerupUsed = true;
            doubleBlowActive = true;
            IAPManager.Instance.UseBails(5);
        }
    }

    /// <summary>
    /// Stops the clock and swaps in a random question with the same easyOnly setting and the same
    /// exclusion list. Costs 10 bails.
    /// </summary>
    public void Leave()
    {
        if (!powerupUsed)
        {
            DeactivatePowerups();

            AnalyticsManager.Instance.LogEvent("Powerup used", "Leave");

            powerupUsed = true;
            leaveUsed = true;
            answers.SetActive(false);
            StopCoroutine("Timer");

            GetNewQuestion(true, 0, easyOnly, answeredQuestions);
            IAPManager.Instance.UseBails(10);
        }
    }

    /// <summary>
    /// Greys two distinct wrong buttons, which SelectAnswer then ignores. For example, with
    /// correctAnswer 2, the first draw is 0, 1 or 3 and the second is one of the two left over.
    /// </summary>
    public void Brace()
    {
        if (!powerupUsed)
        {
            DeactivatePowerups();

            AnalyticsManager.Instance.LogEvent("Powerup used", "Brace");

            powerupUsed = true;
            int id;
            do
            {
                id = Random.Range(0, 4);
            } while (id == correctAnswer);
            buttonImages[id].color = Color.gray;

            int id2;
            do
            {
                id2 = Random.Range(0, 4);
            } while (id2 == correctAnswer || id2 == id);
            buttonImages[id2].color = Color.gray;
            IAPManager.Instance.UseBails(5);
        }
    }

    /// <summary>
    /// Every powerup and every answer calls this, so the buttons stay off until CheckPowerups runs
    /// for the next question.
    /// </summary>
    void DeactivatePowerups()
    {
        doubleBlowButton.interactable = false;
        braceButton.interactable = false;
        leaveButton.interactable = false;
        matchFixingButton.interactable = false;
    }
    #endregion

    #endregion

    #region Screenshot

    /// <summary>
    /// Zero-based button index of the last answer: -1 means none, and -2 is left by a timeout in
    /// SelectAnswer.
    /// </summary>
    int previousAnswerPlayer, previousAnswerOpponent;
    /// <summary>
    /// Shows a past question with its options in source order A to D. The opponent's answer is
    /// marked first, then the player's, both matched by text. "None", or a text that matches no
    /// option, gets no marker.
    /// </summary>
    public void SetScreenshotText(int questionId, string _selfAnswer, string _opponentAnswer)
    {
        for (int i = 0; i < 4; i++)
        {
            playerMarkers[i].SetActive(false);
            opponentMarkers[i].SetActive(false);
        }
        foreach (Image b in buttonImages)
        {
            b.color = Color.white;
        }
        currentQuestion = questionData.questions[questionId];

        questionText.text = currentQuestion.questionText;

        for (int i = 0; i < 4; i++)
        {
            optionTexts[i].text = GetOptionText(i);
        }


        // Options are not shuffled here, so the button index equals the one-based id minus one.
        correctAnswer = currentQuestion.correctAnswerID - 1;

        ShowOpponentAnswer(_opponentAnswer);

        if (GetCorrectAnswerText() == _selfAnswer)
        {
            previousAnswerPlayer = correctAnswer;
            buttonImages[correctAnswer].color = green;
        }
        else
        {

            if (_selfAnswer != "None")
            {
                int index;
                for (index = 0; index < 4; index++)
                {
                    if (_selfAnswer == optionTexts[index].text)
                    {
                        break;
                    }
                }

                if (index < 4)
                {
                    previousAnswerPlayer = index;
                    buttonImages[previousAnswerPlayer].color = red;
                }
                else
                {
                    previousAnswerPlayer = -1;
                }

            }
            else
            {
                previousAnswerPlayer = -1;
            }

            // Skipped when the player's pick was already the correct one and is therefore already
            // green.
            if (previousAnswerPlayer != correctAnswer)
            {
                buttonImages[correctAnswer].color = green;
            }

        }
        if (_selfAnswer != "None" && previousAnswerPlayer != -1)
        {
            playerMarkers[previousAnswerPlayer].SetActive(true);
        }
    }

    /// <summary>
    /// Maps 0 to 3 onto options A to D; any other value falls through to D.
    /// </summary>
    string GetOptionText(int index)
    {
        switch (index)
        {
            case 0:
                {
                    return currentQuestion.optionA;
                }
            case 1:
                {
                    return currentQuestion.optionB;
                }
            case 2:
                {
                    return currentQuestion.optionC;
                }
            default:
                {
                    return currentQuestion.optionD;
                }
        }
    }
    #endregion

    /// <summary>
    /// answer is a one-based button number, or -1 when Timer expires. A correct tap scores by time
    /// left. For example, with maxTime 10, sixTime 7 and fourTime 5, a tap 2 s after the clock
    /// starts leaves 8 s and scores 6 runs. The score card sprites are indexed by runs (index 5
    /// shows 6).
    /// </summary>
    public void SelectAnswer(int answer)
    {
        // An active DoubleBlow lets the second tap through even though the first tap cleared
        // canTap.
        if (!canTap && !doubleBlowActive)
        {
            return;
        }
        canTap = false;

        // A tap on a button greyed by Brace is ignored and tapping stays open.
        if (answer != -1 && buttonImages[answer - 1].color == Color.gray)
        {
            canTap = true;
            return;
        }

        // Under DoubleBlow the blocker stays down so a second tap can still land.
        if (!doubleBlowActive)
        {
            blocker.SetActive(true);
        }

        DeactivatePowerups();

        int runs;
        if (answer != -1 && CorrectAnswerSelected(answer))
        {
            buttonImages[answer - 1].color = green;
            // startTime is written when the clock starts, after the 1.5 s lead-in.
            float timeLeft = maxTime - (Time.time - startTime);
            if (timeLeft >= sixTime)
            {
                runs = 6;
                scoreCardImage.sprite = scoreCards[5];
                scoreCardRenderer.sprite = scoreCards[5];
            }
            else
            {
                if (timeLeft >= fourTime)
                {
                    runs = 4;
                    scoreCardImage.sprite = scoreCards[4];
                    scoreCardRenderer.sprite = scoreCards[4];
                }
                else
                {
                    if (timeLeft >= threeTime)
                    {
                        runs = 3;
                        scoreCardImage.sprite = scoreCards[3];
                        scoreCardRenderer.sprite = scoreCards[3];
                    }
                    else
                    {
                        if (timeLeft >= twoTime)
                        {
                            runs = 2;
                            scoreCardImage.sprite = scoreCards[2];
                            scoreCardRenderer.sprite = scoreCards[2];
                        }
                        else
                        {
                            runs = 1;
                            scoreCardImage.sprite = scoreCards[1];
                            scoreCardRenderer.sprite = scoreCards[1];
                        }
                    }
                }
            }
            // Kept for PlayClip_PVP, which plays the clip after both sides have answered.
            runsThisQuestion = runs;


        }
        else
        {
            Handheld.Vibrate();
            if (answer != -1)
            {
                if (doubleBlowActive || buttonImages[answer - 1].color == red)
                {
                    // First wrong tap under DoubleBlow: the option is marked red, the clock keeps
                    // running, and the player taps again. A tap on a red option is undone.
                    if (doubleBlowActive)
                    {
                        doubleBlowActive = false;
                        buttonImages[answer - 1].color = red;
                    }
                    canTap = true;
                    blocker.SetActive(false);
                    return;
                }
            }
            // answer - 1 is -2 only for a timeout, which has no button to colour.
            if (answer - 1 != -2)
            {
                buttonImages[answer - 1].color = red;
            }

            runs = 0;
            scoreCardImage.sprite = scoreCards[0];
            scoreCardRenderer.sprite = scoreCards[0];

            // Solo and offline PvP reveal the right answer at once; online PvP leaves that to
            // ShowOpponentAnswer.
            if (!isPvp || offlinePvP)
            {
                buttonImages[correctAnswer].color = green;
            }
        }

        StopCoroutine("Timer");
        doubleBlowActive = false;
        // Stores -2 for a timeout, so only a real tap gets a player marker.
        previousAnswerPlayer = answer - 1;
        if (previousAnswerPlayer != -2)
        {
            playerMarkers[answer - 1].SetActive(true);
            answerSelected = optionTexts[answer - 1].text;
        }
        else
        {
            answerSelected = "None";
        }

        continueGame = false;

        // Solo and offline PvP report after the clip and a ContinueGame; online PvP reports at
        // once.
        if (!isPvp || offlinePvP)
        {
            StartCoroutine("InvokeRunsScored", runs);
        }
        else
        {
            RunsScored(runs);
        }
    }


    /// <summary>
    /// Shows the result for 2 s, plays a wicket or runs clip, hides the panel, updates the
    /// TorlaraAds count, then holds the report until ContinueGame.
    /// </summary>
    IEnumerator InvokeRunsScored(int runs)
    {
        yield return new WaitForSeconds(2f);
        if (runs == 0)
        {
            ClipScript.Instance.PlayOutClip();
        }
        else
        {
            ClipScript.Instance.PlayRunsScored(runs);
        }

        questionAnimator.ResetTrigger("Hide");
        questionAnimator.SetTrigger("Hide");
        answers.SetActive(false);

        yield return new WaitForSeconds(0.2f);
        questionPanel.SetActive(false);

        // TorlaraAds shows after each ball and is hidden every 3rd solo ball or every 6th PvP ball.
        // In solo it is also hidden after a wicket, which restarts the count.
        Counter += 1;
        if (isPvp)
        {
            TorlaraAds.SetActive(true);

            if (Counter == 6)
            {
                TorlaraAds.SetActive(false);
                Counter = 0;
            }
            Debug.Log("call");
        }
        else
        {
            TorlaraAds.SetActive(true);

            if (Counter == 3)
            {
                TorlaraAds.SetActive(false);
                Counter = 0;
            }

            if (runs == 0)
            {
                Counter = 0;
                TorlaraAds.SetActive(false);
            }

            Debug.Log("call");
        }


        // SelectAnswer cleared continueGame, so only a ContinueGame after the answer releases this
        // wait.
        while (!continueGame)
        {
            yield return null;
        }
        // After a wicket the freeze frame is hidden, except in offline PvP.
        if (runs == 0 && !offlinePvP)
        {
            ClipScript.Instance.HideFreezeFrame();
        }
        RunsScored(runs);

    }

    /// <summary>
    /// Releases both waits: the one before a question is shown and the one before a result is
    /// reported.
    /// </summary>
    public void ContinueGame()
    {
        continueGame = true;
    }

    /// <summary>
    /// Converts the one-based button number to compare it with the zero-based correctAnswer.
    /// </summary>
    bool CorrectAnswerSelected(int answer)
    {
        return (answer - 1) == correctAnswer;
    }

    /// <summary>
    /// Returns the option text on the correct button after shuffling; callers compare answers by
    /// this text.
    /// </summary>
    public string GetCorrectAnswerText()
    {
        return optionTexts[correctAnswer].text;
    }

    /// <summary>
    /// Draws button indexes until one is not the correct button, then returns that button's text.
    /// </summary>
    public string GetRandomWrongAnswer()
    {
        int rand;
        do
        {
            rand = UnityEngine.Random.Range(0, 4);

        } while (rand == correctAnswer);

        return optionTexts[rand].text;
    }

    /// <summary>
    /// Marks the opponent's answer by matching its text. An unknown text is treated as "None" so no
    /// marker is placed. The correct button is turned green unless previousAnswerPlayer already
    /// points at it, so SelectAnswer should have stored the player's answer first.
    /// </summary>
    public void ShowOpponentAnswer(string opponentAnswer)
    {
        if (GetCorrectAnswerText() == opponentAnswer)
        {
            previousAnswerOpponent = correctAnswer;
            buttonImages[correctAnswer].color = green;
        }
        else
        {
            if (opponentAnswer != "None")
            {
                int index;
                for (index = 0; index < 4; index++)
                {
                    if (opponentAnswer == optionTexts[index].text)
                    {
                        break;
                    }
                }
                if (index == 4)
                {
                    opponentAnswer = "None";
                    previousAnswerOpponent = -1;
                }
                else
                {
                    previousAnswerOpponent = index;
                    buttonImages[previousAnswerOpponent].color = red;
                }

            }
            else
            {
                previousAnswerOpponent = -1;
            }

            if (previousAnswerPlayer != correctAnswer)
            {
                buttonImages[correctAnswer].color = green;
            }

        }
        if (opponentAnswer != "None")
        {
            opponentMarkers[previousAnswerOpponent].SetActive(true);
        }

    }

    /// <summary>
    /// Ends an online PvP ball: hides the panel and plays runs or a wicket, depending on whether
    /// the player's stored answer matched the correct button.
    /// </summary>
    public void PlayClip_PVP()
    {
        StartCoroutine(HideQuestionPanelDelay());
        if (previousAnswerPlayer == correctAnswer)
        {

            ClipScript.Instance.PlayRunsScored(runsThisQuestion);
        }
        else
        {
            ClipScript.Instance.PlayOutClip();
        }
        timer2.gameObject.SetActive(false);
    }

    /// <summary>
    /// Resetting the trigger first drops any stale Hide. The 0.2 s wait gives the animation time
    /// before the panel is turned off. Counter advances here as it does in InvokeRunsScored.
    /// </summary>
    IEnumerator HideQuestionPanelDelay()
    {
        questionAnimator.ResetTrigger("Hide");
        questionAnimator.SetTrigger("Hide");
        answers.SetActive(false);
        yield return new WaitForSeconds(0.2f);

        questionPanel.SetActive(false);

        Counter += 1;
        if (isPvp)
        {
            TorlaraAds.SetActive(true);

            if (Counter == 6)
            {
                TorlaraAds.SetActive(false);
                Counter = 0;
            }
        }
        else
        {
            TorlaraAds.SetActive(true);


            if (Counter == 3)
            {
                TorlaraAds.SetActive(false);
                Counter = 0;
            }

            if (Counter == 6)
            {
                TorlaraAds.SetActive(false);
                Counter = 0;
            }

            Debug.Log("call");

        }
    }

    // Timer
    IEnumerator Timer()
    {
        // A 1.5 s lead-in comes before the answers and powerups appear and the clock starts. On
        // expiry SelectAnswer(-1) runs; it takes effect only while canTap or a DoubleBlow is still
        // active.
        timer.maxValue = maxTime;

        yield return new WaitForSeconds(1.5f);
        startTime = Time.time;
        answers.SetActive(true);
        powerups.SetActive(true);

        while (Time.time - startTime < maxTime)
        {
            timer.value = maxTime - (Time.time - startTime);
            yield return new WaitForSeconds(0.01f);
        }
        SelectAnswer(-1);
    }

    // PVP Timer
    IEnumerator Timer2()
    {
        // Drives the opponent's bar on the same maxTime scale as the player's timer.
        timer2.maxValue = maxTime;
        timer2.gameObject.SetActive(true);
        yield return new WaitForSeconds(1.5f);
        startTime = Time.time;
        // Against a live opponent the bar runs the full window. For a received challenge it
        // replays the opponent's recorded time and then notifies the challenge. For example, with
        // maxTime 10 and 7 s left, the bar runs 3 s.
        if (!offlinePvP_Recv)
        {
            while (Time.time - startTime < maxTime)
            {
                timer2.value = maxTime - (Time.time - startTime);
                yield return new WaitForSeconds(0.01f);
            }
        }
        else
        {
            opponentTime = maxTime - opponentTime;
            while (Time.time - startTime < opponentTime)
            {
                timer2.value = maxTime - (Time.time - startTime);
                yield return new WaitForSeconds(0.01f);
            }
            if (PvpChallenge_Recieved.activeInstance != null)
            {
                PvpChallenge_Recieved.activeInstance.OpponentAnswered();
            }
        }
    }

    /// <summary>
    /// Stops only the opponent's bar; the player's Timer keeps running.
    /// </summary>
    public void StopTimer()
    {
        StopCoroutine("Timer2");
    }
}
