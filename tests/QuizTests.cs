/*
 * Drives the quiz through the World harness: it logs in, starts a single-player over, answers by
 * clicking option slots, and checks runs, clip triggers, the stored question set and power-up
 * costs. StartOver attaches a RunsScored handler that appends each ball's runs and whether the ad
 * slot was active at that moment, so runs and adsAfterBall grow in step. Answer waits on
 * runs.Count growing to know that its ball ended. RightSlot reads the stored set to find which
 * on-screen slot holds the right option. A test must log in before StartOver, and call StartOver
 * before any Answer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class QuizTests : World
{
    /// <summary>
    /// One entry per ball, in order, appended by the handler that StartOver attaches.
    /// </summary>
    readonly List<int> runs = new List<int>();
    /// <summary>
    /// Kept parallel to runs: entry i tells whether TorlaraAds was active when ball i's runs were
    /// reported.
    /// </summary>
    readonly List<bool> adsAfterBall = new List<bool>();

    QuestionManager Q { get { return QuestionManager.Instance; } }

    string StoredSet { get { return Path.Combine(dataFolder, "Questions1.xml"); } }

    /// <summary>
    /// An empty identity takes the guest button; any other value is set on the Facebook stub before
    /// LoginWithFacebook is clicked.
    /// </summary>
    void LogIn(string identity = "")
    {
        Facebook.Unity.FB.Identity = identity;
        Do(identity == "" ? "click LoginManager.LoginAsGuest" : "click LoginManager.LoginWithFacebook");
        Assert.True(RunUntil(() => Screen().Contains("userNameLabel: ")));
    }

    void StartOver()
    {
        Assert.True(RunUntil(QuestionsIn));
        // The ad state is read inside the handler, so it is the state at the moment the runs are
        // raised.
        Q.RunsScored += r => { runs.Add(r); adsAfterBall.Add(Q.TorlaraAds.activeSelf); };
        Do("click SinglePlayerManager.StartSinglePlayer");
    }

    void WaitForOptions()
    {
        Assert.True(RunUntil(() => Q.answers.activeSelf && Q.questionPanel.activeSelf));
    }

    /// <summary>The slot (1..4) where the shuffle put the stored set's right option.</summary>
    int RightSlot()
    {
        // The current question is matched by its text; First throws, failing the test, if no
        // stored question has that text.
        var q = QuestionData.LoadFromText(File.ReadAllText(StoredSet)).questions.First(x => x.questionText == Q.questionText.text);
        // correctAnswerID is 1-based: an ID of 3 picks optionC.
        string right = new[] { q.optionA, q.optionB, q.optionC, q.optionD }[q.correctAnswerID - 1];
        // Compares sorted texts, so this only checks that the screen shows the same four options
        // in any order.
        Assert.Equal(new[] { q.optionA, q.optionB, q.optionC, q.optionD }.OrderBy(s => s), Q.optionTexts.Select(t => t.text).OrderBy(s => s));
        // FindIndex is 0-based; if the right text sits in optionTexts[2], this returns slot 3.
        return Array.FindIndex(Q.optionTexts, t => t.text == right) + 1;
    }

    /// <summary>
    /// after is how long to wait once the options show, which sets how much time is left.
    /// </summary>
    void Answer(bool right, float after = 0.5f)
    {
        WaitForOptions();
        Engine.RunFor(after);
        // The count before the click, so the wait below ends only when this ball's runs arrive.
        int balls = runs.Count;
        // The wrong slot is the next one round: right slot 2 gives 3, and 4 gives 1, so it never
        // equals the right slot.
        Do("click QuestionManager.SelectAnswer " + (right ? RightSlot() : RightSlot() % 4 + 1));
        Assert.True(RunUntil(() => runs.Count > balls, 15f));
    }

    [Fact]
    public void QuestionSetIsDownloadedOnceStoredAndFetchedAgainWhenBroken()
    {
        StartGame();
        LogIn();
        Assert.True(RunUntil(() => Q.downloadPopup.activeSelf));
        Assert.True(RunUntil(() => !Q.downloadPopup.activeSelf));
        Assert.Equal(1, PlayerPrefs.GetInt("currentVersion"));
        Assert.Equal(8, PlayerPrefs.GetInt("easyCount"));
        Assert.Equal(20, Q.GetMaxQuestions());

        // Same data folder: no popup within 5 seconds means the stored set was used.
        Restart();
        LogIn();
        Assert.False(RunUntil(() => Q.downloadPopup.activeSelf, 5f));
        Assert.Equal(20, Q.GetMaxQuestions());

        // A cut-off XML file makes the stored set unreadable, so the next launch has to download
        // it again.
        File.WriteAllText(StoredSet, "<QuestionData><Questions><Ques");
        Restart();
        LogIn();
        Assert.True(RunUntil(() => Q.downloadPopup.activeSelf));
        Assert.True(RunUntil(() => !Q.downloadPopup.activeSelf));
        Assert.Equal(20, Q.GetMaxQuestions());
        Assert.Equal(1, PlayerPrefs.GetInt("currentVersion"));
    }

    [Fact]
    public void TimeLeftDecidesTheRunsAndAWrongAnswerIsOut()
    {
        StartGame();
        LogIn();
        StartOver();
        // Waits grow from 0.5 to 9 seconds; the expected runs below fall from 6 to 1, and the
        // wrong answer scores 0.
        foreach (float after in new[] { 0.5f, 3f, 5f, 7f, 9f })
        {
            Answer(true, after);
        }
        Answer(false);
        Assert.Equal(new[] { 6, 4, 3, 2, 1, 0 }, runs);
        var clip = ClipScript.Instance.animator.triggers;
        // Six balls give six Bowl triggers, only the five right answers give Bat, and the wicket
        // ends on Out.
        Assert.Equal(6, clip.Count(t => t.StartsWith("Bowl")));
        Assert.Equal(5, clip.Count(t => t == "Bat"));
        Assert.Equal("Out", clip.Last(t => t != "Hide"));
    }

    [Fact]
    public void SinglePlayerOverEndsOnTimeUpWithTheRunsOnTheGameOverPanel()
    {
        StartGame();
        LogIn();
        StartOver();
        // Two quick right answers score 6 + 6 = 12.
        Answer(true);
        Answer(true);
        Assert.Contains("scoreText: 12", Screen());
        WaitForOptions();
        // The third ball is left unanswered: its 0 comes from time running out, which ends the
        // over.
        Assert.True(RunUntil(() => runs.Count == 3, 15f));
        Assert.Equal(0, runs[2]);
        Assert.Contains("scoreText_GameOver: 12", Screen());
        Assert.DoesNotContain("scoreText: ", Screen());
        Assert.DoesNotContain("questionText", Screen());
    }

    [Fact]
    public void PowerUpsCostBailsOnePerBallAndOnlyWhenAffordable()
    {
        StartGame();
        LogIn(Identity());
        Do("click AdControllerScript.ShowRewardedAd");
        Assert.True(RunUntil(() => IAPManager.Instance.GetBails() == 20));
        StartOver();

        WaitForOptions();
        Assert.True(Q.matchFixingButton.interactable && Q.leaveButton.interactable && Q.doubleBlowButton.interactable);
        // Both power-ups on one ball: bails go from 20 to 15, and Leave is then disabled.
        Do("click QuestionManager.DoubleBlow");
        Do("click QuestionManager.Leave");
        Assert.Equal(15, IAPManager.Instance.GetBails());
        Assert.False(Q.leaveButton.interactable);
        // Two wrong clicks here do not end the ball: the right answer that follows still records 6
        // as the first ball.
        Do("click QuestionManager.SelectAnswer " + (RightSlot() % 4 + 1));
        Do("click QuestionManager.SelectAnswer " + (RightSlot() % 4 + 1));
        Answer(true, 0f);
        Assert.Equal(6, runs[0]);

        WaitForOptions();
        Assert.True(Q.matchFixingButton.interactable);
        Do("click QuestionManager.Leave");
        // A Leave on the second ball takes bails from 15 to 5.
        Assert.Equal(5, IAPManager.Instance.GetBails());
        Answer(true);

        WaitForOptions();
        Assert.True(Q.doubleBlowButton.interactable);
        // With 5 bails left, only DoubleBlow stays clickable.
        Assert.False(Q.leaveButton.interactable || Q.matchFixingButton.interactable);
        Assert.Contains("bailsText: 5", Screen());
        Do("click QuestionManager.DoubleBlow");
        Do("click QuestionManager.SelectAnswer " + RightSlot());
        Answer(true);
        WaitForOptions();
        Assert.Equal(3, runs.Count);
    }

    [Fact]
    public void AdSlotShowsBetweenBallsAndHidesEveryThirdBallAndOnAWicket()
    {
        StartGame();
        LogIn();
        StartOver();
        // The freeze frame and the ad renderer must both be up before the first question shows
        // with the slot still hidden.
        Assert.True(RunUntil(() => ClipScript.Instance.freezeFrameTarget.activeSelf && ClipScript.Instance.ads.enabled));
        WaitForOptions();
        Assert.False(Q.TorlaraAds.activeSelf);
        Answer(true);
        Answer(true);
        Answer(true);
        Answer(true);
        Answer(false);
        // The slot is shown after balls 1, 2 and 4, and hidden after ball 3 and after the wicket
        // on ball 5.
        Assert.Equal(new[] { true, true, false, true, false }, adsAfterBall);
        Assert.False(ClipScript.Instance.freezeFrameTarget.activeSelf);
    }
}
