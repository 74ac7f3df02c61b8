/*
 * Drives the main menu: it tracks which panel is visible, handles the Escape (Android back) key,
 * saves settings toggles in PlayerPrefs and animates the home background. The static currentMenu
 * string records the current screen. Show and Open methods set it, Close methods restore it
 * through DetermineScreen, and Update reads it to decide what one Escape press closes. Screens
 * opened from the side panel call ToggleSidePanel to close it, and screens closed over a lobby
 * return to that lobby rather than home. ShowMainPanel starts a self-repeating changeBG coroutine
 * that crossfades two images, HideMainPanel stops it, and each lobby starts a coroutine that
 * pulses a "FREE" label.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;

public class MainMenuScript : MonoBehaviour
{

    /// <summary>
    /// Assigned in Start, so it stays null until this component's Start has run.
    /// </summary>
    public static MainMenuScript Instance;

    /// <summary>
    /// Screen key shared by Update, DetermineScreen and the Show and Close methods; while it is
    /// "None", Update ignores Escape entirely.
    /// </summary>
    public static string currentMenu = "None";

    public static string targetScene;

    //Animators
    public Animator sidePanelAnimator;
    /// <summary>
    /// Mirrors the animator's "Open" bool; in this class only ToggleSidePanel flips it.
    /// </summary>
    public bool sidePanelOpen = false;

    //class references
    public CreditsScroll creditsScript;

    //Holders
    public GameObject tapToStartButton;
    public GameObject homeButtons;
    public GameObject sidePanelParent;
    public GameObject guestPlayButton1;
    public GameObject guestPlayButton2;
    public GameObject registeredPlayButton1;
    public GameObject registeredPlayButton2;
    public GameObject moreGames_NoBeef;
    public GameObject moreGames_Paratroopers;

    //Panels
    public GameObject clearConfirmPvp;
    public GameObject clearConfirmPship;
    public GameObject quitPanel;
    public GameObject homePanel;
    public GameObject creditsPanel;
    public GameObject friendsPanel;
    public GameObject friendsPanelPvp;
    public GameObject partnershipGamesPanel;
    public GameObject pvpGamesPanel;
    public GameObject friendBusyPanel;
    public GameObject questionPanel;
    public GameObject storePanel;
    public GameObject settingsPanel;
    public GameObject helpPanel;
    public GameObject loginRequiredPopup;
    public GameObject moreGamesPanel;
    public GameObject dummyHolder;
    public GameObject helpBackButton;

    //Settings
    public GameObject musicOn;
    public GameObject musicOff;
    public GameObject sfxOn;
    public GameObject sfxOff;
    public GameObject notificationsOff;
    public GameObject notificationsOn;

    //Ads System
    public GameObject[] HomeAdsButton1;
    public GameObject[] HomeAdsButton2;

    //backgrounddata
    public bool inMainMenu = true;
    public UnityEngine.UI.Image img1, img2;
    /// <summary>
    /// Tells changeBG which of img1 and img2 is showing; the hidden one gets the next sprite and
    /// fades in.
    /// </summary>
    bool image1Active = true;
    /// <summary>
    /// True from the start of a crossfade until FadeOut finishes, so a second changeBG exits at
    /// once instead of overlapping.
    /// </summary>
    bool transiting = false;
    /// <summary>
    /// Cleared by HideMainPanel; changeBG checks it before and after its wait, and FadeOut checks
    /// it before starting the next cycle.
    /// </summary>
    bool shouldTransit = true;

    /// <summary>
    /// Label and icon pulsed by PvPFreeBailsRoutine.
    /// </summary>
    public Text FreeTextPVP;
    public Image BailsImagePVP;

    /// <summary>
    /// Label and icon pulsed by PartFreeBailsRoutine.
    /// </summary>
    public Text FreeTextPart;
    public Image BailsImagePart;
    /// <summary>
    /// Handle of whichever pulse routine was started last; both lobby Hide methods stop it through
    /// this field.
    /// </summary>
    private Coroutine freeBailsRoutine;

    /// <summary>
    /// Index into images of the sprite on screen; it starts at 0, so the first change loads
    /// images[1].
    /// </summary>
    private int currentBG;
    /// <summary>
    /// Resources paths passed to Resources.Load&lt;Sprite&gt;.
    /// </summary>
    public string[] images;

    /// <summary>
    /// Written by ShowFriendBusyPanel.
    /// </summary>
    public Text friendBusyText;

	/// <summary>
	/// Start()
	/// </summary>
	void Start()
    {
        Instance = this;

        // OneAudience Network
        OneAudienceUnity OA = GameObject.Find("OneAudience").GetComponent<OneAudienceUnity>();
        OA.init("YOUR_ONEAUDIENCE_APP_ID");// Initialize with App ID
        Debug.Log("Connecting to one Audience Unity");
    }

	/// <summary>
	/// Update()
	/// </summary>
	void Update()
    {
        // Unity delivers Android's back button as KeyCode.Escape. Each press closes only the top
        // layer: the chain is tested in order, so the shared popups take priority over the
        // menu-specific branches and only the first match runs.
        if (Input.GetKeyDown(KeyCode.Escape) && currentMenu != "None")
            {

            // While an incoming invite or the download popup is visible, Escape is swallowed so it
            // cannot close screens beneath them.
            if ((ChallengeManager.instance.incomingInvite.activeInHierarchy  || QuestionManager.Instance.downloadPopup.activeInHierarchy))
            {
                return;
            }
            if (LoginManager.Instance.logoutConfirmPanel.activeInHierarchy)
            {
                LoginManager.Instance.logoutConfirmPanel.SetActive(false);
            }
            else if (loginRequiredPopup.activeInHierarchy)
            {
                loginRequiredPopup.SetActive(false);
            }
            else if(AdControllerScript.Instance.failedToLoadAd.activeInHierarchy)
            {
                AdControllerScript.Instance.failedToLoadAd.SetActive(false);
            }
            else if (currentMenu == "Settings")
            {
                // Going back from settings sets Main directly rather than calling DetermineScreen.
                settingsPanel.SetActive(false);
                currentMenu = "Main";
            }
            else if (sidePanelOpen)
            {
                // With the side search open, the first press closes only the search and a second
                // press closes the side panel.
                if (PlayerSearch.Instance.sideSearchOpen)
                {
                    PlayerSearch.Instance.CloseSideSearchPanel();
                }
                else
                {
                    ToggleSidePanel();
                }
            }
            else if (currentMenu == "Main")
            {
                // On the home screen a press closes the check-in popup first; otherwise it toggles
                // the quit panel, so a second press hides the panel again.
                if (UserManager.instance.checkInPopup.activeInHierarchy)
                {
                    UserManager.instance.checkInPopup.SetActive(false);
                }
                else if (quitPanel.activeInHierarchy)
                {
                    quitPanel.SetActive(false);
                }
                else
                {
                    quitPanel.SetActive(true);
                }
            }
            else if (currentMenu == "PvpLobby" && GS.Authenticated)
            {
                // Lobby branches run only when GameSparks reports an authenticated session, so
                // otherwise Escape does nothing in a lobby. The order is confirm dialog, then
                // friends list, then leaving the lobby for home.
                if (clearConfirmPvp.activeInHierarchy)
                {
                    clearConfirmPvp.SetActive(false);
                }
                else if (friendsPanelPvp.activeInHierarchy)
                {
                    HideFriendsPanel_Pvp();
                }
                else
                {
                    HidePVPGamesPanel();
                    ShowMainPanel();
                }
            }
            else if (currentMenu == "PartnershipLobby" && GS.Authenticated)
            {
                if (clearConfirmPship.activeInHierarchy)
                {
                    clearConfirmPship.SetActive(false);
                }
                else if (friendsPanel.activeInHierarchy)
                {
                    HideFriendsPanel_Partnership();
                }
                else
                {
                    HidePartnershipGamesPanel();
                    ShowMainPanel();
                }
            }
            else if (currentMenu == "Profile")
            {
                // Profile closes in layers: search first, then the challenge panel, then the
                // profile itself.
                if (PlayerSearch.Instance.profileSearchOpen)
                {
                    PlayerSearch.Instance.CloseProfileSearchPanel();
                }
                else if (ProfileView.Instance.challengePanel.activeInHierarchy)
                {
                    ProfileView.Instance.challengePanel.SetActive(false);
                }
                else
                {
                    ProfileView.Instance.Close();
                }
            }
            else if (currentMenu == "GuestProfile")
            {
                ProfileView.Instance.CloseGuestProfile();
            }
            else if (currentMenu == "Chat")
            {
                // An open chat is closed before the whole chat interface.
                if (ChatsManager.Instance.currentChat != null)
                {            
                     ChatsManager.Instance.currentChat.CloseChat();
                }
                else
                {       
                    ChatsManager.Instance.CloseChatInterface();
                }
            }
            else if (currentMenu == "PartnershipSummary")
            {
                PartnershipSummary.Instance.CloseSummary();
            }
            else if (currentMenu == "PartnershipDetails")
            {
                PartnershipSummary.Instance.Close();
            }
            else if (currentMenu == "PartnershipMessage")
            {
                PartnershipSummary.Instance.gameOverPanel.SetActive(false);
            }
            else if (currentMenu == "PvpSummary")
            {
                PvPManager.Instance.GoToMainMenu();
            }
            else if (currentMenu == "PvpQuestions")
            {
                PvPManager.Instance.CloseQuestions();
            }
            else if (currentMenu == "Leaderboard")
            {
                LeaderboardScript.Instance.CloseLeaderboard();
            }
            else if (currentMenu == "Credits")
            {
                CloseCredits();
            }
            else if (currentMenu == "Help")
            {
                CloseHelp();
            }
            else if (currentMenu == "Store")
            {
                CloseStore();
            }
            else if (currentMenu == "MoreGames")
            {
                // The restored popup from IAPManager is closed before the more games panel.
                if (IAPManager.Instance.restoredPopup.activeInHierarchy)
                {
                    IAPManager.Instance.restoredPopup.SetActive(false);
                }
                else
                {
                    CloseMoreGames();
                }
            }
        }
    }

	/// <summary>
	/// Results in a disabling of the back button for tutorials and such
	/// </summary>
	public void DisableHelpBackButton()
    {
        // Setting "None" makes Update ignore Escape until something sets another screen.
        helpBackButton.SetActive(false);
        currentMenu = "None";
    }

	/// <summary>
	/// Results in a enableing of the back button for the help menu, where it should
	/// be enabled.
	/// </summary>
	public void EnableHelpBackButton()
    {
        // Also restores "Help" so that Escape closes the help screen again.
        helpBackButton.SetActive(true);
        currentMenu = "Help";
    }

	/// <summary>
	/// Shows the more games panel.
	/// </summary>
	public void ShowMoreGames()
    {
        moreGamesPanel.SetActive(true);
        currentMenu = "MoreGames";
        HideMainPanel();
    }

	/// <summary>
	/// Closes the more games panel.
	/// </summary>
	public void CloseMoreGames()
    {
        // More games, credits, help and store can sit over a lobby. Home is shown again only when
        // no lobby is underneath, and DetermineScreen then points currentMenu at that lobby or at
        // Main.
        if (!partnershipGamesPanel.activeInHierarchy && !pvpGamesPanel.activeInHierarchy)
        {
            ShowMainPanel();
        }
        moreGamesPanel.SetActive(false);
        DetermineScreen();
    }

	/// <summary>
	/// Shows the credits screen.
	/// </summary>
	public void ShowCredits()
    {
        creditsPanel.SetActive(true);
        creditsScript.Roll();
        // ToggleSidePanel flips state, so this expects the side panel to be open; with it shut,
        // the call would open it. Its DetermineScreen result is overwritten with "Credits" on the
        // next line.
        ToggleSidePanel();
        currentMenu = "Credits";
        HideMainPanel();
    }

	/// <summary>
	/// Closes the credits screen.
	/// </summary>
	public void CloseCredits()
    {
        // Same return rule as CloseMoreGames; the credits roll is stopped before its panel is
        // hidden.
        if (!partnershipGamesPanel.activeInHierarchy && !pvpGamesPanel.activeInHierarchy)
        {
            ShowMainPanel();
        }
        creditsScript.Stop();
        creditsPanel.SetActive(false);
        DetermineScreen();
    }

	/// <summary>
	/// Shows the help screen.
	/// </summary>
	public void ShowHelp()
    {
        AnalyticsManager.Instance.LogEvent("Help", "Opened");
        helpPanel.SetActive(true);
        ToggleSidePanel();
        currentMenu = "Help";
        HideMainPanel();
    }

	/// <summary>
	/// Closes the help screen.
	/// </summary>
	public void CloseHelp()
    {
        if (!partnershipGamesPanel.activeInHierarchy && !pvpGamesPanel.activeInHierarchy)
        {
            ShowMainPanel();
        }
        helpPanel.SetActive(false);
        DetermineScreen();
    }

	/// <summary>
	/// DetermineScreen()
	/// </summary>
	public void DetermineScreen()
    {
        // The order sets priority when several panels are active: profile beats leaderboard, which
        // beats either lobby; with none active the result is Main.
        if (ProfileView.Instance.view.activeInHierarchy)
        {
            currentMenu = "Profile";
        }
        else if (LeaderboardScript.Instance.leaderboadPanel.activeInHierarchy)
        {
            currentMenu = "Leaderboard";
        }
        else if (partnershipGamesPanel.activeInHierarchy)
        {
            currentMenu = "PartnershipLobby";
        }
        else if (pvpGamesPanel.activeInHierarchy)
        {
            currentMenu = "PvpLobby";
        }
        else
        {
            currentMenu = "Main";
        }
    }
	
	/// <summary>
	/// LoginSwitch()
	/// </summary>
	public void LoginSwitch()
    {
        // Resets to the tap-to-start state, closes the open lobby, then returns home.
        tapToStartButton.SetActive(true);
        homeButtons.SetActive(false);
        sidePanelParent.SetActive(false);
        // Friends panels are closed along with their lobby, then ShowMainPanel below sets
        // currentMenu to Main and restarts the background.
        if(currentMenu == "PvpLobby")
        {
            if (friendsPanelPvp.activeInHierarchy)
            {
                HideFriendsPanel_Pvp();
                HidePVPGamesPanel();
            }
            else
            {
                HidePVPGamesPanel();
            }
        }
        else if (currentMenu == "PartnershipLobby")
        {
            if (friendsPanel.activeInHierarchy)
            {
                HideFriendsPanel_Partnership();
                HidePartnershipGamesPanel();
            }
            else
            {
                HidePartnershipGamesPanel();
            }
        }       
        ShowMainPanel();
    }

	/// <summary>
	/// TapToStart()
	/// </summary>
	public void TapToStart()
    {
        // Reverses the first three steps of LoginSwitch.
        tapToStartButton.SetActive(false);
        homeButtons.SetActive(true);
        sidePanelParent.SetActive(true);
    }

	/// <summary>
	/// ShowMainPanel()
	/// </summary>
	public void ShowMainPanel()
    {
        // Picks two different slots in 0..3 for the two ad groups. The loop redraws the second
        // until it differs; for example, 2 and 2 keeps redrawing until it gets 0, 1 or 3.
        int rndm1 = UnityEngine.Random.Range(0, 4);
        int rndm2 = UnityEngine.Random.Range(0, 4);
        while (rndm1 == rndm2)
        {
            rndm2 = UnityEngine.Random.Range(0, 4);
        }
        SetHomeAdsActive(rndm1, rndm2);
        currentMenu = "Main";
        // Stopping by name and then starting by name keeps a single changeBG running.
        // StopCoroutine with a name only affects coroutines started with that name, as changeBG is
        // here and in FadeOut.
        StopCoroutine("changeBG");
        homePanel.SetActive(true);
        inMainMenu = true;
        // Must be set before the start, because changeBG exits at once when it is false.
        shouldTransit = true;
        StartCoroutine("changeBG");
        currentMenu = "Main";
    }

	/// <summary>
	/// HideMainPanel()
	/// </summary>
	public void HideMainPanel()
    {
        homePanel.SetActive(false);
        inMainMenu = false;
        shouldTransit = false;
        // This does not stop a FadeOut already running; that FadeOut sees shouldTransit false and
        // starts no further cycle.
        StopCoroutine("changeBG");
    }

	/// <summary>
	/// ToggleSidePanel()
	/// </summary>
	public void ToggleSidePanel()
    {
        // Opening records "SidePanel" as the screen. Closing recomputes the screen only while it
        // is still "SidePanel", so a caller that has already set its own screen keeps it.
        if (!sidePanelOpen)
        {
            currentMenu = "SidePanel";
            sidePanelOpen = !sidePanelOpen;
            sidePanelAnimator.SetBool("Open", true);
        }
        else
        {
            if (currentMenu == "SidePanel")
            {
                DetermineScreen();
            }
            sidePanelOpen = !sidePanelOpen;
            sidePanelAnimator.SetBool("Open", false);
            // Closing also closes the side search panel.
            PlayerSearch.Instance.CloseSideSearchPanel();
        }
    }

	/// <summary>
	/// ShowLoginRequiredPopup()
	/// </summary>
	public void ShowLoginRequiredPopup()
    {
        loginRequiredPopup.SetActive(true);
    }

	/// <summary>
	/// OpenStore()
	/// </summary>
	public void OpenStore()
    {
        HideMainPanel();
        ToggleSidePanel();
        storePanel.SetActive(true);
        currentMenu = "Store";
    }

	/// <summary>
	/// CloseStore()
	/// </summary>
	public void CloseStore()
    {
        if (!partnershipGamesPanel.activeInHierarchy && !pvpGamesPanel.activeInHierarchy)
        {
            ShowMainPanel();
        }
        storePanel.SetActive(false);
        DetermineScreen();
    }

	/// <summary>
	/// OpenSettings()
	/// </summary>
	public void OpenSettings()
    {
        // PlayerPrefs.GetInt returns 0 for a missing key, so Music and SFX show as off until they
        // are first set to 1.
        if (PlayerPrefs.GetInt("Music") == 1)
        {
            musicOn.SetActive(true);
            musicOff.SetActive(false);
        }
        else
        {
            musicOn.SetActive(false);
            musicOff.SetActive(true);
        }

        if (PlayerPrefs.GetInt("SFX") == 1)
        {
            sfxOn.SetActive(true);
            sfxOff.SetActive(false);
        }
        else
        {
            sfxOn.SetActive(false);
            sfxOff.SetActive(true);
        }

        // Notifications show as off when the pref is 0 or missing, and always when facebookId is
        // "X"; ToggleNotifications ignores presses in that case.
        if (PlayerPrefs.GetInt("Notifications") == 0 || (UserManager.instance.facebookId == "X"))
        {
            notificationsOn.SetActive(false);
            notificationsOff.SetActive(true);
        }
        else
        {
            notificationsOn.SetActive(true);
            notificationsOff.SetActive(false);
        }
        settingsPanel.SetActive(true);
        // Called from the open side panel, this closes it; currentMenu is set afterwards so that
        // Escape closes settings.
        ToggleSidePanel();
        currentMenu = "Settings";
    }

	/// <summary>
	/// ToggleMusic()
	/// </summary>
	public void ToggleMusic()
    {
        // Each branch writes the new value to PlayerPrefs and mirrors it on AudioManager. Turning
        // off stops the score before clearing music; turning on sets music before playing.
        if (PlayerPrefs.GetInt("Music") == 1)
        {        
            AudioManager.Instance.StopBackgroundScore();
            PlayerPrefs.SetInt("Music", 0);
            musicOn.SetActive(false);
            musicOff.SetActive(true);
            AudioManager.Instance.music = false;
        }
        else
        {
            AudioManager.Instance.music = true;
            AudioManager.Instance.PlayBackgroundScore();
            PlayerPrefs.SetInt("Music", 1);
            musicOn.SetActive(true);
            musicOff.SetActive(false);
        }
    }

	/// <summary>
	/// ToggleSFX()
	/// </summary>
	public void ToggleSFX()
    {
        if (PlayerPrefs.GetInt("SFX") == 1)
        {
            PlayerPrefs.SetInt("SFX", 0);
            sfxOn.SetActive(false);
            sfxOff.SetActive(true);
            AudioManager.Instance.sfx = false;
        }
        else
        {
            PlayerPrefs.SetInt("SFX", 1);
            sfxOn.SetActive(true);
            sfxOff.SetActive(false);
            AudioManager.Instance.sfx = true;
        }
    }

	/// <summary>
	/// ToggleNotifications()
	/// </summary>
	public void ToggleNotifications()
    {
        // With facebookId "X" the setting stays locked and the buttons keep the state OpenSettings
        // drew.
        if (UserManager.instance.facebookId == "X")
        {
            return;
        }
        if (PlayerPrefs.GetInt("Notifications") == 1)
        {
            PlayerPrefs.SetInt("Notifications", 0);
            notificationsOn.SetActive(false);
            notificationsOff.SetActive(true);
        }
        else
        {
            PlayerPrefs.SetInt("Notifications", 1);
            // Turning on sends the GameSparks push registration with LoginManager's pushId, and
            // the empty callback ignores the response. Turning off only changes the pref and sends
            // nothing.
            new PushRegistrationRequest().SetPushId(LoginManager.Instance.pushId).Send((response) =>
            {
            });
            notificationsOn.SetActive(true);
            notificationsOff.SetActive(false);
        }
    }

	/// <summary>
	/// ShowGameTypeSelectScreen()
	/// </summary>
	public void ShowGameTypeSelectScreen(int i)
    {
        // i is 0 for PvP and any other value for partnership. With facebookId "X", the call goes
        // straight to a random challenge and returns before the game type is set.
        if (i == 0)
        {
            if (UserManager.instance.facebookId == "X")
            {
                ChallengeManager.instance.PvP_Random();
                return;
            }
            // Only the PvP path hides the home panel here.
            HideMainPanel();
            ChallengeManager.instance.currentGameType = GameType.PVP;
        }
        else
        {
            if (UserManager.instance.facebookId == "X")
            {
                ChallengeManager.instance.PartnershipChallenge_Random();
                return;
            }
            ChallengeManager.instance.currentGameType = GameType.PARTNERSHIP;
        }

    }

	/// <summary>
	/// ToggleOpponentType()
	/// </summary>
	public void ToggleOpponentType(int i)
    {
        // 0 selects a random opponent and any other value selects a friend.
        if (i == 0)
        {
            ChallengeManager.instance.currentOpponentType = OpponentType.RANDOM;
        }
        else
        {
            ChallengeManager.instance.currentOpponentType = OpponentType.FRIEND;
        }
    }

	/// <summary>
	/// HideSelectGameTypeScreen()
	/// </summary>
	public void HideSelectGameTypeScreen()
    {
    }

	/// <summary>
	/// ShowHomeScreen()
	/// </summary>
	public void ShowHomeScreen()
    {
        // Closes the partnership game view before returning home with the background score
        // playing.
        PartnershipGameView.Instance.view.SetActive(false);
        ShowMainPanel();
        AudioManager.Instance.PlayBackgroundScore();
    }

	/// <summary>
	/// ShowFriendBusyPanel()
	/// </summary>
	public void ShowFriendBusyPanel(string Message)
    {
        friendBusyText.text = Message;
        friendBusyPanel.SetActive(true);
    }

	/// <summary>
	/// HideFriendBusyPanel()
	/// </summary>
	public void HideFriendBusyPanel()
    {
        // Dismissing returns to home and restarts the background score.
        friendBusyPanel.SetActive(false);
        ShowMainPanel();
        AudioManager.Instance.PlayBackgroundScore();
    }

	/// <summary>
	/// ShowPartnershipGamesPanel()
	/// </summary>
	public void ShowPartnershipGamesPanel()
    {
        currentMenu = "PartnershipLobby";
        AudioManager.Instance.PlayBackgroundScore();
        ChallengeManager.instance.GetPartnerships();
        HideMainPanel();

        int rndm1 = UnityEngine.Random.Range(0, 4);
        int rndm2 = UnityEngine.Random.Range(0, 4);
        while (rndm1 == rndm2)
        {
            rndm2 = UnityEngine.Random.Range(0, 4);
        }

        partnershipGamesPanel.SetActive(true);
        sidePanelParent.SetActive(true);

        // The pulse runs until HidePartnershipGamesPanel stops it through freeBailsRoutine; if the
        // label does not read "FREE", it ends at once.
        freeBailsRoutine = StartCoroutine(PartFreeBailsRoutine());
    }

	/// <summary>
	/// HidePartnershipGamesPanel()
	/// </summary>
	public void HidePartnershipGamesPanel()
    {      
        // Resets the summary animator and closes the game view and friends list along with the
        // lobby.
        PartnershipSummary.Instance.animator.SetTrigger("Reset");
        PartnershipGameView.Instance.view.SetActive(false);
        partnershipGamesPanel.SetActive(false);
        friendsPanel.SetActive(false);
        HideSelectGameTypeScreen();
        // freeBailsRoutine is null until a lobby has been shown, so the stop is skipped then.
        if(freeBailsRoutine != null)
        {
            StopCoroutine(freeBailsRoutine);
        }
    }

	/// <summary>
	/// ShowPVPGamesPanel()
	/// </summary>
	public void ShowPVPGamesPanel()
    {
        currentMenu = "PvpLobby";
        AudioManager.Instance.PlayBackgroundScore();
        ChallengeManager.instance.GetPvpGames();
        HideMainPanel();

        int rndm1 = UnityEngine.Random.Range(0, 4);
        int rndm2 = UnityEngine.Random.Range(0, 4);
        while (rndm1 == rndm2)
        {
            rndm2 = UnityEngine.Random.Range(0, 4);
        }

        pvpGamesPanel.SetActive(true);
        sidePanelParent.SetActive(true);

        // Stopped by HidePVPGamesPanel, or by HidePartnershipGamesPanel, because both share the
        // handle.
        freeBailsRoutine = StartCoroutine(PvPFreeBailsRoutine());
    }

	/// <summary>
	/// HidePVPGamesPanel()
	/// </summary>
	public void HidePVPGamesPanel()
    {
        PvPManager.Instance.pvpAnimator.SetTrigger("Reset");
        pvpGamesPanel.SetActive(false);
        friendsPanelPvp.SetActive(false);
        HideSelectGameTypeScreen();
        if (freeBailsRoutine != null)
        {
            StopCoroutine(freeBailsRoutine);
        }
    }

	/// <summary>
	/// ShowFriendsPanel_Partnership()
	/// </summary>
	public void ShowFriendsPanel_Partnership()
    {
        friendsPanel.SetActive(true);
    }

	/// <summary>
	/// HideFriendsPanel_Partnership()
	/// </summary>
	public void HideFriendsPanel_Partnership()
    {
        friendsPanel.SetActive(false);
    }

	/// <summary>
	/// ShowFriendsPanel_Pvp()
	/// </summary>
	public void ShowFriendsPanel_Pvp()
    {
        friendsPanelPvp.SetActive(true);
    }

	/// <summary>
	/// HideFriendsPanel_Pvp()
	/// </summary>
	public void HideFriendsPanel_Pvp()
    {
        friendsPanelPvp.SetActive(false);
    }

	/// <summary>
	/// EnableFriendButtons()
	/// </summary>
	public void EnableFriendButtons()
    {
        registeredPlayButton1.SetActive(true);
        registeredPlayButton2.SetActive(true);
        guestPlayButton1.SetActive(false);
        guestPlayButton2.SetActive(false);
    }

	/// <summary>
	/// DisableFriendButtons()
	/// </summary>
	public void DisableFriendButtons()
    {
        registeredPlayButton1.SetActive(false);
        registeredPlayButton2.SetActive(false);
        guestPlayButton1.SetActive(true);
        guestPlayButton2.SetActive(true);
    }

	/// <summary>
	/// StartingPvP()
	/// </summary>
	public void StartingPvP()
    {
        // Hides only the lobby panel and leaves the pulse coroutine, animator and currentMenu as
        // they are.
        pvpGamesPanel.SetActive(false);
    }

    /// <summary>
    /// One background cycle: wait four seconds, load the next sprite into the hidden image and
    /// crossfade. FadeOut then starts the next cycle, so the loop continues only while the home
    /// panel is active and shouldTransit holds.
    /// </summary>
    IEnumerator changeBG()
    {
        if(!shouldTransit || transiting)
        {
            yield break;
        }
        yield return new WaitForSeconds(4.0F);  //palit na 4 seconds ang time before change bg
        // Rechecked because HideMainPanel may have cleared it during the wait.
        if (!shouldTransit)
        {
            yield break;
        }
        transiting = true;
        if (inMainMenu)
        {
            if (image1Active)
            {
                // images[currentBG + 1] is loaded, so images needs at least two entries.
                img2.sprite = Resources.Load<Sprite>(images[currentBG + 1]);
                // Both fades run at once on separate coroutines; only FadeOut clears transiting
                // and starts the next cycle.
                StartCoroutine(FadeOut(img1));
                StartCoroutine(FadeIn(img2));
                image1Active = false;
            }
            else
            {
                img1.sprite = Resources.Load<Sprite>(images[currentBG + 1]);
                StartCoroutine(FadeOut(img2));
                StartCoroutine(FadeIn(img1));
                image1Active = true;
            }
            // Releases sprites that neither image still uses, such as the one just replaced.
            Resources.UnloadUnusedAssets();
            currentBG++;

            // currentBG is reset to -1 so the next load uses index 0. With 5 images the shown
            // indexes run 1, 2, 3, 4, then 0, 1, and so on.
            if (currentBG == images.Length - 1)
            {
                currentBG = -1;
            }
        }
        yield return null;

    }

    IEnumerator FadeOut(UnityEngine.UI.Image img)
    {
        // Alpha drops by 0.00625 per step, about 160 steps from 1 to 0. Each step waits at least
        // 0.005 s, and in practice at least one frame.
        Color col = img.color;
        while (col.a > 0)
        {
            col.a -= 0.00625f;
            img.color = col;
            yield return new WaitForSeconds(0.005f);
        }
        // Ends the crossfade. If home is still shown and allowed to transit, the next cycle is
        // started by name so that ShowMainPanel and HideMainPanel can stop it.
        transiting = false;
        if (homePanel.activeInHierarchy && shouldTransit)
        {
            StartCoroutine("changeBG");
        }
        yield return null;
    }

    IEnumerator FadeIn(UnityEngine.UI.Image img)
    {

        Color col = img.color;
        // Same step and timing as FadeOut; alpha can finish slightly above 1 because the loop
        // stops only after reaching it.
        while (col.a < 1)
        {
            col.a += 0.00625f;
            img.color = col;
            yield return new WaitForSeconds(0.005f);
        }
        yield return null;
    }

    public void SetHomeAdsActive(int no1, int no2)
    {
        // Loops over HomeAdsButton1's length and indexes HomeAdsButton2 with the same i, so the
        // second array needs at least as many entries. Example: no1 = 2 and no2 = 0 activate slot
        // 2 of the first group and slot 0 of the second, and hide the rest.
        for (int i = 0; i < HomeAdsButton1.Length; i++)
        {
            if (i == no1)
            {
                HomeAdsButton1[i].SetActive(true);
            }
            else
            {
                HomeAdsButton1[i].SetActive(false);
            }
            if (i == no2)
            {
                HomeAdsButton2[i].SetActive(true);
            }
            else
            {
                HomeAdsButton2[i].SetActive(false);
            }
        }
    }

    public void Download_Transmission()
    {
        // Each Download_ method opens a fixed store page through the platform's URL handler.
        Application.OpenURL("https://play.google.com/store/apps/details?id=com.telvetor.transmission");
    }

    public void Download_TikiTaka()
    {
        Application.OpenURL("https://play.google.com/store/apps/details?id=com.telvetor.totaltikitaka");
    }

    public void Download_JollyJumpers()
    {
        Application.OpenURL("https://play.google.com/store/apps/details?id=com.telvetor.jollyjumpers");
    }

    public void Download_NoBeef()
    {
        Application.OpenURL("https://play.google.com/store/apps/details?id=com.garvalix.nobeef");
    }

    public void Download_Paratroopers()
    {
        Application.OpenURL("https://play.google.com/store/apps/details?id=com.garvalix.paratroopersredux");
    }

    public void Download_LetsFish()
    {
        Application.OpenURL("https://play.google.com/store/apps/details?id=com.garvalix.letsfish");
    }

    public void Download_IguanaRush()
    {
        Application.OpenURL("https://play.google.com/store/apps/details?id=com.garvalix.iguanarush");
    }

    public void Quit()
    {
        // Application.Quit has no effect in the editor.
        Application.Quit();
    }

    private IEnumerator PvPFreeBailsRoutine()
    {
        // Runs only when the label reads exactly "FREE"; otherwise the routine ends at once.
        if (FreeTextPVP.text == "FREE")
        {
            // The local copies start from the current colors, so a pulse stopped partway resumes
            // from that alpha when it is next started.
            UnityEngine.Color textColor = FreeTextPVP.color;
            UnityEngine.Color imageColor = BailsImagePVP.color;
            // Endless pulse: text and image alpha fall together by 0.1 every 0.1 s until the text
            // is transparent (about 10 steps), pause 0.1 s, then rise back to 1. Only
            // StopCoroutine through freeBailsRoutine ends it.
            while (true)
            {
                while (FreeTextPVP.color.a > 0)
                {
                    textColor.a -= 0.1f;
                    imageColor.a -= 0.1f;
                    FreeTextPVP.color = textColor;
                    BailsImagePVP.color = imageColor;
                    yield return new WaitForSeconds(0.1f);
                }
                yield return new WaitForSeconds(0.1f);
                while (FreeTextPVP.color.a < 1)
                {
                    textColor.a += 0.1f;
                    imageColor.a += 0.1f;
                    FreeTextPVP.color = textColor;
                    BailsImagePVP.color = imageColor;
                    yield return new WaitForSeconds(0.1f);
                }
            }
        }
        yield return null;
    }

    private IEnumerator PartFreeBailsRoutine()
    {
        // Same pulse as PvPFreeBailsRoutine, on the partnership lobby's label and image.
        if (FreeTextPart.text == "FREE")
        {
            UnityEngine.Color textColor = FreeTextPart.color;
            UnityEngine.Color imageColor = BailsImagePart.color;
            while (true)
            {
                while (FreeTextPart.color.a > 0)
                {
                    textColor.a -= 0.1f;
                    imageColor.a -= 0.1f;
                    FreeTextPart.color = textColor;
                    BailsImagePart.color = imageColor;
                    yield return new WaitForSeconds(0.1f);
                }
                yield return new WaitForSeconds(0.1f);
                while (FreeTextPart.color.a < 1)
                {
                    textColor.a += 0.1f;
                    imageColor.a += 0.1f;
                    FreeTextPart.color = textColor;
                    BailsImagePart.color = imageColor;
                    yield return new WaitForSeconds(0.1f);
                }
            }
        }
        yield return null;
    }
}
