using System.Collections;
using UnityEngine;
using GameSparks.Core;

/// <summary>
/// Times the waits on the other player, and takes the player back to the menu when the connection
/// is lost. Handlers added to IdleTimeout last for one wait only.
/// </summary>
public class IdleHandler : MonoBehaviour
{
    public static IdleHandler Instance;
    public GameObject disconnectedPanel;
    public GameObject reconnectAttemptPanel;

    // Set before a full-screen ad, so leaving the app for it is not a disconnect.
    public bool adShown;
    // Set when the server has ended the match for this player's disconnect; the player is then
    // free for new matches.
    public bool pauseHandle;

    public delegate void IdleTimeoutDelegate();
    public event IdleTimeoutDelegate IdleTimeout;

    bool awayForAd;

    void Start()
    {
        Instance = this;
    }

    public void StartIdle(int seconds)
    {
        StopIdle();
        StartCoroutine("Idle", seconds);
    }

    public void StopIdle()
    {
        StopCoroutine("Idle");
        IdleTimeout = null;
    }

    IEnumerator Idle(int seconds)
    {
        yield return new WaitForSeconds(seconds);
        IdleTimeoutDelegate timeout = IdleTimeout;
        IdleTimeout = null;
        if (timeout != null)
        {
            timeout();
        }
    }

    // The friend match did not start in time: back to the PvP lobby.
    public void WasWaitingForPvpStart()
    {
        ChallengeManager.instance.waitForPvP = false;
        ChallengeManager.instance.friendId = "X";
        ChallengeManager.instance.pvpPreloaderFriend.SetActive(false);
        ChallengeManager.instance.pvpPreloaderFriend_Loading.SetActive(false);
        AudioManager.Instance.StopFindingMatch();
        MainMenuScript.Instance.ShowPVPGamesPanel();
        MainMenuScript.Instance.ShowFriendBusyPanel("Your friend could not start the match");
        UserManager.instance.UpdateAvailableStatus(1);
    }

    // No turn message came for this ball: poll the challenge instead.
    public void WasWaitingForOpponentTurn()
    {
        if (QuestionManager.Instance.isPvp)
        {
            PvPManager.Instance.StopWaiting();
            PvPManager.Instance.StartCoroutine("WaitCoroutine");
        }
    }

    public void HandlePvpDisconnection()
    {
        StopIdle();
        if (pauseHandle)
        {
            pauseHandle = false;
            UserManager.instance.UpdateAvailableStatus(1);
        }
        ChallengeManager.instance.waitForPvP = false;
        ChallengeManager.instance.pvpPreloader.SetActive(false);
        ChallengeManager.instance.pvpPreloaderFriend.SetActive(false);
        ChallengeManager.instance.pvpPreloaderFriend_Loading.SetActive(false);
        PvPManager.Instance.StopWaiting();
        PvPManager.Instance.disableView();
        PvpChallenge_Send.Instance.view.SetActive(false);
        MainMenuScript.Instance.HidePVPGamesPanel();
        BackToMenu();
    }

    public void HandlePartnershipDisconnection()
    {
        StopIdle();
        ChallengeManager.instance.partnershipPreloader.SetActive(false);
        MainMenuScript.Instance.HidePartnershipGamesPanel();
        BackToMenu();
    }

    void BackToMenu()
    {
        QuestionManager.Instance.Disconnection();
        ClipScript.Instance.isPvP = false;
        AudioManager.Instance.StopGameMusic();
        AudioManager.Instance.StopFindingMatch();
        MainMenuScript.Instance.ShowMainPanel();
        MainMenuScript.Instance.sidePanelParent.SetActive(true);
        SelfDisconnected();
    }

    public void SelfDisconnected()
    {
        disconnectedPanel.SetActive(true);
    }

    // The loading scene checks maintenance and the connection again.
    public void ApplicationReset()
    {
        StopIdle();
        Application.LoadLevel(0);
    }

    void OnApplicationPause(bool paused)
    {
        Away(paused);
    }

    void OnApplicationFocus(bool focus)
    {
        Away(!focus);
    }

    // Coming back without a connection is a disconnect, unless the app was left for an ad.
    void Away(bool away)
    {
        if (away)
        {
            awayForAd = adShown;
        }
        else
        {
            adShown = false;
            if (!awayForAd && (!GS.Available || !GS.Authenticated))
            {
                SelfDisconnected();
            }
        }
    }
}
