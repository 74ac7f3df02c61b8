/*
 * Runs a six-ball quiz match against a computer opponent. It reuses the live PvP screen by
 * borrowing its UI references from PvPManager. PvpInit picks six distinct question indices and
 * hands off to StartPvP, which subscribes to QuestionManager.RunsScored. Each NewQuestion decides
 * the bot's result for that ball ahead of time and schedules BotAnswered. The player's RunsScored
 * and the bot's BotAnswered are a two-flag handshake: whichever arrives second starts
 * ContinueGame, which either moves to the next ball or, after the sixth, settles the result, sends
 * GameSparks events and shows the scorecard.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GameSparks.Core;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;

public class BotPvp : MonoBehaviour
{

    /// <summary>
    /// Set in Start, so it is null until this component's first Start has run.
    /// </summary>
    public static BotPvp Instance;

    public Animator pvpAnimator;

    public GameObject view;
    public GameObject rematchButton;

    /// <summary>
    /// Text and Image fields below are overwritten in PvpInit with PvPManager's references, so any
    /// values assigned in the inspector are replaced.
    /// </summary>
    public string selfId;
    public string botName;
    public string botId, botFbId;
    public string challengeInstanceId;

    public Image profilePicSelf, profilePicbot;
    public Text levelSelf, levelbot, nameSelf, namebot;
    public Text challengeText;

    public Text scoreSelf, scorebot;
    public Text ballCountText, ballCountTextBot;

    bool sessionComplete;
    bool selfAnswered, botAnswered;
    /// <summary>
    /// Each array has one slot per ball (indices 0 to 5). scorePerBall and botScorePerBall hold
    /// running totals after each ball, not the runs of that ball alone.
    /// </summary>
    int[] questions = new int[6], scorePerBall = new int[6], botScorePerBall = new int[6];
    /// <summary>
    /// ballCount is the zero-based index of the current ball and reaches 6 only after the last ball
    /// is processed in ContinueGame.
    /// </summary>
    int ballCount, runsSelf, targetQuestion, botLevel;
    int fourCount, sixCount, wicketsBot, wicketsSelf;
    string[] myAnswers = new string[6], botAnswers = new string[6];

    private void Start()
    {
        Instance = this;
    }

    /// <summary>
    /// Indices already chosen for this match; used to reject duplicates and passed to
    /// QuestionManager.GetNewQuestion.
    /// </summary>
    List<int> qList = new List<int>();

    List<string> firstNames1 = new List<string>()
    { "Anna", "Marijana", "Grace", "Cooper", "Sean", "Sharon", "Anthony", "Sara", "Thomas", "Nathaniel", "Jamie", "Natasha", "Jaime" };
    List<string> lastNames1 = new List<string>()
    { "Moraes", "Kurjak", "Taylor", "Smith", "Watson", "Robertson", "Greene", "Morgan", "Strand", "Ward", "Walker", "Cameron", "Hughes" };

    List<string> firstNames2 = new List<string>()
    { "Dhruv", "Vishal", "Rajesh", "Shreya", "Rakesh", "Arnav", "Abhinav", "Ajay", "Shreyas", "Pranav", "Natasha", "Diya" };
    List<string> lastNames2 = new List<string>()
    { "Mehra", "Malik", "Sharma", "Chauhan", "Dutta", "Bhatnagar", "Mistry", "Nair", "Patil", "Gupta", "Singhal", "Malhotra" };

    List<string> firstNames3 = new List<string>()
    { "Bilal", "Muhammad", "Aiman", "Sidra", "Kamran", "Alam", "Habib", "Samia", "Yasmin", "Hamidur", "Raza" };
    List<string> lastNames3 = new List<string>()
    { "Sulemani", "Baig", "Shah", "Naqvi", "Rana", "Sikdar", "Hossain", "Haque", "Rahman", "Ahmed", "Khan" };
    
    /// <summary>
    /// Picks one of three name pools, then a first and last name from that same pool, so names
    /// never mix pools.
    /// </summary>
    public string GenerateBotName()
    {
        // Random.Range with ints excludes the upper bound, so rand is 1, 2 or 3, one per case
        // below.
        int rand = Random.Range(1, 4);

        string botName = string.Empty;

        switch (rand)
        {
            case 1:
                // Upper bounds 13, 12 and 11 equal the sizes of the matching lists; adding or
                // removing a name needs the bound changed too.
                botName = firstNames1[Random.Range(0, 13)];
                botName += " " + lastNames1[Random.Range(0, 13)];
                break;
            case 2:
                botName = firstNames2[Random.Range(0, 12)];
                botName += " " + lastNames2[Random.Range(0, 12)];
                break;
            case 3:
                botName = firstNames3[Random.Range(0, 11)];
                botName += " " + lastNames3[Random.Range(0, 11)];
                break;
        }

        return botName;
    }

    /// <summary>
    /// newName false keeps botName from the previous match, so a rematch shows the same opponent.
    /// </summary>
    public void PvpInit(bool newName)
    {
        wicketsBot = 0;
        wicketsSelf = 0;
        selfId = UserManager.instance.userId;

        PvPManager.Instance.receivedChallenge = true;

        // Borrows the PvP screen's widgets so the rest of this class writes straight to the shared
        // UI; PvPManager.Instance and PvpChallenge_Send.Instance must already exist.
        pvpAnimator = PvPManager.Instance.pvpAnimator;
        view = PvPManager.Instance.view;
        profilePicSelf = PvPManager.Instance.profilePicSelf;
        profilePicbot = PvPManager.Instance.profilePicOpponent;
        levelSelf = PvPManager.Instance.levelSelf;
        levelbot = PvPManager.Instance.levelOpponent;
        nameSelf = PvPManager.Instance.nameSelf;
        namebot = PvPManager.Instance.nameOpponent;
        scoreSelf = PvPManager.Instance.scoreSelf;
        scorebot = PvPManager.Instance.scoreOpponent;
        ballCountText = PvPManager.Instance.ballCountText;
        ballCountTextBot = PvPManager.Instance.ballCountText2;
        rematchButton = PvpChallenge_Send.Instance.rematchButton;

        PvPManager.Instance.opponentId = "Bot";


        profilePicbot.sprite = UserManager.instance.defaultSprite;

        // The bot is shown one level below the player, never below 1: level 7 shows "Level 6",
        // levels 0 and 1 both show "Level 1".
        int lvl = UserManager.instance.GetLevel();
        if(lvl == 0 || lvl == 1)
        {
            levelbot.text = "Level 1";
        }
        else
        {
            levelbot.text = "Level " + (lvl-1);
        }
        levelSelf.text = "Level " + UserManager.instance.GetLevel();
        scoreSelf.text = "0/0";
        nameSelf.text = UserManager.instance.userName;
        profilePicSelf.sprite = UserManager.instance.profilePicture.sprite;
        scorebot.text = "0/0";

        if (newName)
            botName = GenerateBotName();
        
        namebot.text = botName;

        PvPManager.Instance.offlineChallenge = true;
        QuestionManager.Instance.offlinePvP_Recv = true;

        qList.Clear();

        //Gets Questions
        for (int i = 0; i < 6; i++)
        {
            // Rerolls until the index is new for this match, so all six questions differ; the
            // pools must hold more than enough distinct indices or this loop never ends.
            do
            {
                // The first three balls, and every ball for players under level 5, draw from 0 to
                // easyCount minus 1; the rest draw from the full question range.
                if(i < 3 || UserManager.instance.GetLevel() < 5)
                {
                    questions[i] = Random.Range(0, PlayerPrefs.GetInt("easyCount"));
                }
                else
                {
                    questions[i] = Random.Range(0, QuestionManager.Instance.GetMaxQuestions());
                }
            }
            while (qList.Contains(questions[i]) == true);

            qList.Add(questions[i]);
        }
        
        StartPvP();
    }


    public void StartPvP()
    {
        // Resets per-match counters here rather than in PvpInit, while wickets are reset only in
        // PvpInit.
        pvpAnimator.SetTrigger("Start");

        ChallengeManager.instance.pvpPreloader.SetActive(false);

        AudioManager.Instance.StopBackgroundScore();
        AudioManager.Instance.PlayGameMusic();

        runsSelf = 0;
        ballCount = 0;

        fourCount = 0;
        sixCount = 0;

        ballCountText.text = "0.0";
        ballCountTextBot.text = "0.0";

        // Subscribed once per match; the matching removal happens only when the sixth ball
        // completes in ContinueGame.
        QuestionManager.Instance.RunsScored += RunsScored;

        MainMenuScript.Instance.StartingPvP();

        view.SetActive(true);

        ClipScript.Instance.isPvP = true;
        QuestionManager.Instance.isPvp = true;
        
        NewQuestion();
        rematchButton.GetComponent<Button>().interactable = true;
        PvPManager.Instance.waitingStatusText.text = string.Empty;
        PvPManager.Instance.chatButton2.interactable = false;
    }


    /// <summary>
    /// Clearing both flags starts a fresh handshake between RunsScored and BotAnswered for this
    /// ball.
    /// </summary>
    void NewQuestion()
    {
        selfAnswered = false;
        botAnswered = false;

        // The last argument selects the question pool passed to GetNewQuestion; here the level
        // test applies only when facebookId is not "X", unlike PvpInit.
        if (ballCount < 3 || (UserManager.instance.facebookId != "X" && UserManager.instance.GetLevel() < 5))
        {
            QuestionManager.Instance.GetNewQuestion(false, questions[ballCount], true, qList);
        }
        else
        {
            QuestionManager.Instance.GetNewQuestion(false, questions[ballCount], false, qList);
        }

        int runs;

        //Wicket
        if (Random.Range(0, 2) == 0)
        {
            runs = 0;
            botAnswers[ballCount] = QuestionManager.Instance.GetRandomWrongAnswer();
            wicketsBot++;
        }
        //Run
        else
        {
            //six?
            if (Random.Range(0, 3) == 0)
            {
                runs = 6;
            }
            else //no
            {
                runs = 4;
            }

            botAnswers[ballCount] = QuestionManager.Instance.GetCorrectAnswerText();
        }

        //double score if last ball
        if (ballCount == 5)
        {
            runs *= 2;
        }

        //add
        if (ballCount == 0)
        {
            botScorePerBall[0] = runs;
        }
        else
        {
            botScorePerBall[ballCount] = botScorePerBall[ballCount - 1] + runs;
        }
        // Undoes the doubling so the runs == 6 and runs == 4 tests below still match; a last-ball
        // six adds 12 to the total but still takes the six timing.
        if (ballCount == 5)
        {
            runs /= 2;
        }

        float answerTime;

        if(runs == 6)
        {
            answerTime = QuestionManager.Instance.sixTime - 2f;
        }
        else if(runs == 4)
        {
            answerTime = QuestionManager.Instance.fourTime - 2f;
        }
        else
        {
            // A wicket gets a random time between sixTime minus 2 and fourTime minus 4.
            answerTime = Random.Range(QuestionManager.Instance.sixTime - 2f, QuestionManager.Instance.fourTime - 4f);
        }

        QuestionManager.Instance.offlinePvpOpponentAnswer = botAnswers[ballCount];
        QuestionManager.Instance.opponentTime = answerTime;

        // BotAnswered fires maxTime minus answerTime seconds after the question starts, while
        // opponentTime is set to answerTime.
        Invoke("BotAnswered", QuestionManager.Instance.maxTime - answerTime);

    }


    //score for self
    void RunsScored(int runs)
    {
        runsSelf += runs;

        // Adds the runs a second time on the last ball, so a six there is worth 12; a full over of
        // sixes totals 5 × 6 + 12 = 42.
        if (ballCount == 5)
        {
            runsSelf += runs;
        }

        if (runs == 4){
            fourCount++;
        }
        else if (runs == 6){
            sixCount++;
        }
        else if (runs == 0){
            wicketsSelf++;
        }

        scoreSelf.text = runsSelf + "/" + wicketsSelf;

        // Overs notation: after ball index 2 the text reads "0.3", and after the sixth ball it
        // reads "1.0".
        if(ballCount < 5)
        {
            ballCountText.text = "0." + (ballCount + 1);
        }
        else
        {
            ballCountText.text = "1.0";
        }

        myAnswers[ballCount] = QuestionManager.Instance.answerSelected;
        scorePerBall[ballCount] = runsSelf;

        //Called later for slower Self answerer
        if (botAnswered == true)
        {
            scorebot.text = botScorePerBall[ballCount] + "/" + wicketsBot;
            QuestionManager.Instance.ShowOpponentAnswer(botAnswers[ballCount]);
            StartCoroutine(ContinueGame());
        }
        //called earlier
        else
        {
            selfAnswered = true;
        }


    }

    //score for opponent
    public void BotAnswered()
    {
        // Stops the question timer as soon as the bot's scheduled answer arrives.
        QuestionManager.Instance.StopTimer();

        scorebot.text = botScorePerBall[ballCount] + "/" + wicketsBot;

        // The player already answered, so this call completes the handshake; otherwise the flag
        // makes RunsScored finish the ball.
        if (selfAnswered == true)
        {
            print(botAnswers[ballCount]);

            QuestionManager.Instance.ShowOpponentAnswer(botAnswers[ballCount]);
            StartCoroutine(ContinueGame());
        }
        else
        {
            botAnswered = true;
        }

    }


    //When both have show results
    IEnumerator ContinueGame()
    {
        // If GameSparks is unavailable or not authenticated, waits 4 seconds once; if it still is
        // not back, ends the match through IdleHandler and stops here.
        if (!GS.Available || !GS.Authenticated)
        {
            IdleHandler.Instance.reconnectAttemptPanel.SetActive(true);
            yield return new WaitForSeconds(4.0f);

            if (!GS.Available || !GS.Authenticated)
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

        yield return new WaitForSeconds(1f);

        if(ballCount < 5)
        {
            ballCountTextBot.text = "0." + (ballCount + 1);
        }
        else
        {
            ballCountTextBot.text = "1.0";
        }

        //Play 6/4/None clip
        QuestionManager.Instance.PlayClip_PVP();

        // Incremented before the screenshot and the end-of-over test, so ballCount - 1 refers to
        // the ball just played and 6 means the over is done.
        ballCount++;

        PvPManager.Instance.screenshots[ballCount - 1].Generate(profilePicbot.sprite, namebot.text,
            botScorePerBall[ballCount - 1], runsSelf, ballCount, ballCount, wicketsSelf, wicketsBot);

        //wait for clip to finish
        while (QuestionManager.Instance.continueGame == false)
        {
            yield return null;
        }

        if (ballCount < 6)
        {
            // Before the last ball, shows the last-ball banner and waits 1.55 seconds before the
            // question appears.
            if(ballCount == 5)
            {
                PvPManager.Instance.lastBallMessage.SetTrigger("Show");
                yield return new WaitForSeconds(1.55f);
            }
            ballCountText.text = "0." + (ballCount);
            NewQuestion();
        }
        else
        {
            string winner;

            // Compares the player's total with the bot's total after the sixth ball.
            if (runsSelf < botScorePerBall[5])
            {
                winner = botId;
            }
            else if (runsSelf > botScorePerBall[5])
            {
                winner = UserManager.instance.userId;
            }
            else
            {
                winner = "None";
            }

            // Collects both sides' answers, the questions and the per-ball running totals for the
            // "botPvp" event.
            Dictionary<string, object> pvpData = new Dictionary<string, object>();

            pvpData.Add("answers", myAnswers);
            pvpData.Add("botAnswers", botAnswers);
            pvpData.Add("questions", questions);
            pvpData.Add("level", UserManager.instance.GetLevel());
            pvpData.Add("multiplier", UserManager.instance.GetMultiplier());

            pvpData.Add("botScorePerBall", botScorePerBall);
            pvpData.Add("scorePerBall", scorePerBall);

            GSRequestData pvpDataObject = new GSRequestData(pvpData);

            PvPManager.Instance.ClearScorecard();
            AudioManager.Instance.StopGameMusic();
            // Detaches the handler added in StartPvP so a later match does not count runs twice.
            QuestionManager.Instance.RunsScored -= RunsScored;

            QuestionManager.Instance.questionPanel.SetActive(false);
            PvPManager.Instance.pvpSummaryButtons.SetActive(false);
            PvPManager.Instance.pvpCompleteButtons.SetActive(true);

            ClipScript.Instance.isPvP = false;
            QuestionManager.Instance.isPvp = false;
            QuestionManager.Instance.offlinePvP_Recv = false;
            sessionComplete = true;

            // Sent with SetDurable(true) and an empty callback; nothing here waits for the
            // response.
            new LogEventRequest().SetEventKey("botPvp").SetEventAttribute("ID", challengeInstanceId)
            .SetEventAttribute("pvpdata", pvpDataObject)
            .SetEventAttribute("botname", botName)
            .SetDurable(true).Send((response) =>
            {
                
            });

            float mult = UserManager.instance.GetMultiplier();
            string result;

            //Lost
            if (runsSelf < botScorePerBall[5])
            {
                PvPManager.Instance.resultText.text = "YOU LOSE!";
                PvPManager.Instance.resultText2.text = "YOU LOSE!";
                pvpAnimator.SetTrigger("Lose");
                // The "X" facebookId skips the experience bar here and uses the
                // UpdateGuestStats_Pvp path below instead of server events.
                if (UserManager.instance.facebookId != "X")
                {
                    UserManager.instance.SetExpImage(runsSelf, true, 2.0f);
                }
                result = "losses";
            }
            //draw
            else if (runsSelf == botScorePerBall[5])
            {
                PvPManager.Instance.resultText.text = "DRAW";
                PvPManager.Instance.resultText2.text = "DRAW";
                pvpAnimator.SetTrigger("Win");

                if (UserManager.instance.facebookId != "X")
                {
                    // A draw adds a 50 bonus and a win adds 100, matching the bonuses shown on the
                    // scorecard.
                    UserManager.instance.SetExpImage(runsSelf + 50, true, 2.0f);
                }
                result = "draws";
            }
            //won
            else
            {
                PvPManager.Instance.resultText.text = "YOU WIN!";
                PvPManager.Instance.resultText2.text = "YOU WIN!";

                if (UserManager.instance.facebookId != "X")
                {
                    new LogEventRequest().SetEventKey("addWin").SetEventAttribute("count", 1).Send((response) => {  });
                    UserManager.instance.SetExpImage(runsSelf + 100, true, 2.0f);
                }
                result = "wins";
                pvpAnimator.SetTrigger("Win");

                UserManager.instance.PlayConfetti();
            }

            if (UserManager.instance.facebookId != "X")
            {
                // scorePerBall[5] equals runsSelf at this point, so 42 is the highest score
                // possible, a six off every ball.
                new LogEventRequest().SetEventKey("addRuns").SetEventAttribute("runs", scorePerBall[5]).Send((response) => { });

                if (scorePerBall[5] == 42)
                {
                    new LogEventRequest().SetEventKey("addPerfectOver").SetEventAttribute("count", 1).Send((response) => { });
                }

                //Update Pvp stats
                new LogEventRequest().SetEventKey("updateStats_pvp").SetEventAttribute("result", result)
                    .SetEventAttribute("runs", runsSelf).SetEventAttribute("fours", fourCount).SetEventAttribute("sixes", sixCount)
                    .SetDurable(true).Send((response) =>
                    {                        
                        UserManager.instance.UpdateStats();                        
                    });
            }
            else
            {
                // Same perfect-over test as above, taken from runsSelf.
                bool perfectOver = (runsSelf == 42);

                if (result == "wins")
                    UserManager.instance.UpdateGuestStats_Pvp(true, false, runsSelf, perfectOver);
                else if (result == "losses")
                    UserManager.instance.UpdateGuestStats_Pvp(false, false, runsSelf, perfectOver);
                else
                    UserManager.instance.UpdateGuestStats_Pvp(false, true, runsSelf, perfectOver);
            }            

            UserManager.instance.NewSessionPlayed();

            if (UserManager.instance.facebookId == "X")
            {
                UserManager.instance.DisablePvpExpBar();
            }
            else
            {
                UserManager.instance.EnablePvpExpBar();
            }

            // Scorecard total is the runs plus the result bonus times the multiplier, truncated:
            // 30 runs with a win at a multiplier of 1.5 gives (int)(130 × 1.5) = 195; a loss
            // passes -1 as the bonus.
            if (result == "losses")
            {
                PvPManager.Instance.ShowScorecard(runsSelf, -1, mult, (int)(runsSelf * mult), "YOU LOSE");
            }
            else if (result == "draws")
            {
                PvPManager.Instance.ShowScorecard(runsSelf, 50, mult, (int)((runsSelf + 50) * mult), "DRAW");
            }
            else if (result == "wins")
            {
                PvPManager.Instance.ShowScorecard(runsSelf, 100, mult, (int)((runsSelf + 100) * mult), "YOU WIN");
            }
            yield return new WaitForSeconds(1.5f);
            
            // On half of the matches the rematch button is turned off and the status reads
            // "OPPONENT LEFT".
            if (Random.Range(0, 2) == 1)
            {
                rematchButton.GetComponent<Button>().interactable = false;
                PvPManager.Instance.waitingStatusText.text = "OPPONENT LEFT";
            }

            // The ad appears 1.5 seconds later, 3 seconds after the scorecard.
            Invoke("ShowAd", 1.5f);
            
        }
    }

    void ShowAd()
    {
        AdControllerScript.Instance.ShowAd();
    }

    public void GoToMainMenu()
    {
        ClipScript.Instance.HideFreezeFrame();
        pvpAnimator.SetTrigger("Reset");
        // The view is turned off by Invoke a moment after the Reset trigger is set, rather than in
        // the same call.
        Invoke("disableView", 0.01f);
        MainMenuScript.Instance.ShowHomeScreen();
    }

    void disableView()
    {
        view.SetActive(false);
    }   

}
