/*
 * Shows an AdMob interstitial and a Unity Ads rewarded video. A finished rewarded video locks the
 * video buttons behind three blocker objects for a 15-minute countdown. The time of that reward is
 * kept in PlayerPrefsX as seconds since the Unix epoch, so Start can resume a running countdown
 * after a restart. The interstitial is rebuilt by requestAdMobInterstitial whenever it closes,
 * fails to load or leaves the app, and the ShowAds pref turns interstitials off when it is 0.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Advertisements;
using GoogleMobileAds.Api;
using System;

public class AdControllerScript : MonoBehaviour
{
    public static AdControllerScript Instance;
    public GameObject videoAdBlocker1;
    public GameObject videoAdBlocker2;
    public GameObject videoAdBlocker3;

    public Text timerText1;
    public Text timerText2;
    public Text timerText3;
    public Text PvPFreeText;
    public Text PartFreeText;
    /// <summary>
    /// Seconds passed since the last finished rewarded video. Start, HandleShowResult and CountDown
    /// all write it, and CountDown adds one on each tick.
    /// </summary>
    double timespan;

    private InterstitialAd adMobView;
    private AdRequest request;
    public GameObject failedToLoadAd;

    /// <summary>
    /// Only ShowAd reads this flag; checkNoAds sets it from the ShowAds pref.
    /// </summary>
    bool showAds = true;

    // Use this for initialization
    void Start()
    {
        Instance = this;
        // A missing ShowAds key counts as ads on and is written as 1, so checkNoAds below finds a
        // stored value.
        if (!PlayerPrefs.HasKey("ShowAds") || PlayerPrefs.GetInt("ShowAds") == 1)
        {
            PlayerPrefs.SetInt("ShowAds", 1);
            requestAdMobInterstitial();
        }

        checkNoAds();

        if (PlayerPrefs.HasKey("AdTime"))
        {

            DateTime Now = DateTime.UtcNow;
            DateTime epochStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // Elapsed seconds since AdTime; a reward finished 300 seconds ago gives 300, and the
            // countdown resumes at 10:0.
            timespan = (Now.Subtract(epochStart)).TotalSeconds - PlayerPrefsX.GetDouble("AdTime");
            // The countdown resumes only while the lock still has time left; otherwise the
            // blockers keep their scene state.
            if (timespan < 899)
            {
                StartCountdown();
            }
        }




    }

    public void ShowAd()
    {

        if (!showAds)
        {
            return;
        }

        // When an interstitial exists but is still loading, nothing happens; a new request is made
        // only when none exists.
        if (adMobView != null && adMobView.IsLoaded())
        {
            IdleHandler.Instance.adShown = true;
            LoadAdMobAd();
        }
        else if (adMobView == null)
            requestAdMobInterstitial();
    }

    public void LoadAdMobAd()
    {
        if (adMobView.IsLoaded())
        {
            adMobView.Show();
        }
    }

    public void ShowRewardedAd()
    {
        // This path does not check showAds, so rewarded videos still play when interstitials are
        // turned off.
        if (Advertisement.IsReady("rewardedVideo"))
        {
            var options = new ShowOptions { resultCallback = HandleShowResult };
            Advertisement.Show("rewardedVideo", options);
            IdleHandler.Instance.adShown = true;
        }
        else
        {
            failedToLoadAd.SetActive(true);
        }
    }

    private void HandleShowResult(ShowResult result)
    {
        switch (result)
        {
            case ShowResult.Finished:
                Debug.Log("The ad was successfully shown.");
                DateTime Now = DateTime.UtcNow;
                DateTime epochStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                // The finish time is saved before the countdown starts so that Start can restore
                // the lock on the next launch.
                PlayerPrefsX.SetDouble("AdTime", (Now.Subtract(epochStart)).TotalSeconds);

                timespan = 0;
                StartCountdown();


                IAPManager.Instance.AddBails(20);
                break;
            case ShowResult.Skipped:
                Debug.Log("The ad was skipped before reaching the end.");
                break;
            case ShowResult.Failed:
                failedToLoadAd.SetActive(true);
                break;
        }
    }

    void requestAdMobInterstitial()
    {
        // Calling a Admob Interstitial Ad
        request = new AdRequest.Builder().AddTestDevice("YOUR_TEST_DEVICE_ID_1").AddTestDevice("YOUR_TEST_DEVICE_ID_2").Build();
        var unitId = "YOUR_ADMOB_INTERSTITIAL_UNIT_ID";
        adMobView = new InterstitialAd(unitId);
        // Each of these handlers destroys this interstitial and requests another, so the next
        // ShowAd call finds a new one loading or loaded.
        adMobView.OnAdClosed += new EventHandler<EventArgs>(DestroyAdMob_DeactivateErrorInConnection);
        adMobView.OnAdFailedToLoad += new EventHandler<GoogleMobileAds.Api.AdFailedToLoadEventArgs>(DestroyAdMob);
        adMobView.OnAdLeavingApplication += new EventHandler<EventArgs>(DestroyAdMob);
        // Load an ad with the Ad Request.
        adMobView.LoadAd(request);
    }

    void DestroyAdMob_DeactivateErrorInConnection(System.Object o, EventArgs e)
    {
        IdleHandler.Instance.disconnectedPanel.SetActive(false);
        adMobView.Destroy();
        requestAdMobInterstitial();
    }


    void DestroyAdMob(System.Object o, EventArgs e)
    {
        adMobView.Destroy();
        requestAdMobInterstitial();
    }

    public void checkNoAds()
    {
        // Turning ads off destroys the current interstitial, but the field keeps its reference.
        if (PlayerPrefs.HasKey("ShowAds") && PlayerPrefs.GetInt("ShowAds") == 0)
        {
            showAds = false;
            if (adMobView != null)
                adMobView.Destroy();
        }
        else
            showAds = true;
    }

    void StartCountdown()
    {
        // count down
        videoAdBlocker1.SetActive(true);
        videoAdBlocker2.SetActive(true);
        videoAdBlocker3.SetActive(true);
        CountDown();
    }

    void CountDown()
    {
        SetTime(timespan);
        // Ticks once a second through Invoke. From 0 it shows 15:0, then 14:59, down to 0:0 at
        // 900; the tick after that finds 901, unlocks the blockers and sets both texts to FREE.
        timespan++;
        if (timespan <= (900))//15 mins in seconds
            Invoke("CountDown", 1);
        else
        {
            videoAdBlocker1.SetActive(false);
            videoAdBlocker2.SetActive(false);
            videoAdBlocker3.SetActive(false);
            PvPFreeText.text = "FREE";
            PartFreeText.text = "FREE";
        }
    }

    void SetTime(double timePassed)
    {
        // Seconds are not zero-padded, so 605 seconds left shows as 10:5.
        double timeRemaining = 900 - timePassed;
        double minutes = Mathf.Floor((float)timeRemaining / 60);//Divide the guiTime by sixty to get the minutes.
        double secs = Mathf.Floor((float)timeRemaining % 60);//Use the euclidean division for the seconds.

        //Display the minutes and seconds in a label. 
        timerText1.text = "" + minutes + ":" + secs;
        // The same text goes to all five labels, so the PvP and partnership labels show the
        // countdown instead of FREE until it ends.
        timerText2.text = timerText1.text;
        timerText3.text = timerText1.text;
        PvPFreeText.text = timerText1.text;
        PartFreeText.text = timerText1.text;


    }
}
