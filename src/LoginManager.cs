/*
 * Drives start-up and sign-in. Start sets up OneSignal and schedules DelayedStart three seconds
 * later. DelayedStart registers GCM callbacks, records whether GS.Available is true and calls
 * CallFBInit, whose OnInitComplete resumes a Facebook sign-in when the "FB" preference is 1. The
 * Facebook path runs LoginWithFacebook, then NewFbLogin (a GameSparks registration or
 * authentication keyed by the account email), then GameSparksLogin and FbLoginComplete; the guest
 * path runs LoginAsGuest and GuestLoginComplete with a device-based user name. Both completions
 * toggle the same side panels and buttons in opposite ways and pick a menu panel from
 * isLoginSwitch and MainMenuScript.targetScene, while PlayerPrefs keeps "FB", "PushId",
 * "FirstStart" and per-email keys between runs.
 */
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using GameSparks.Api;
using GameSparks.Api.Responses;
using GameSparks.Core;
using UnityEngine;
using UnityEngine.UI; 
using System;
using GameSparks.Api.Messages;
using Torlara;
using GameSparks.Api.Requests;

public class LoginManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Start, not Awake, so it stays null until this object's Start has run; the push
    /// registration replies in NewFbLogin read pushId through it.
    /// </summary>
    public static LoginManager Instance;

    [SerializeField] public Button inviteButton;
    [SerializeField] public GameObject loginWithFbButton;
    [SerializeField] public GameObject logoutButton;
    [SerializeField] public GameObject loginPanel;
    [SerializeField] public GameObject loginPreloader;
    [SerializeField] public GameObject loadingPreloader;
    [SerializeField] public GameObject noInternetPopup;
    [SerializeField] public GameObject permissionRequiredPopup;
    [SerializeField] public GameObject powerupBlocker;
    [SerializeField] public GameObject logoutConfirmPanel;

    [SerializeField] public GameObject sidePanel_Search;
    [SerializeField] public GameObject sidePanel_Chat;
    [SerializeField] public GameObject sidePanel_Store;
    [SerializeField] public GameObject sidePanel_Invite;
    [SerializeField] public GameObject sidePanel_NoAds;
    [SerializeField] public GameObject sidePanel_RestorePurchase;

    [SerializeField] public GameObject PP;

    private bool isDisconnecting;
    /// <summary>
    /// Set to true by LoginWithFacebook and LoginAsGuest, including the automatic sign-in from
    /// OnInitComplete; the completion methods then call MainMenuScript.LoginSwitch instead of
    /// routing by targetScene, and reset it to false.
    /// </summary>
    private bool isLoginSwitch;

    // Use this for initialization
    void Awake()
    {
        // NeverSleep keeps the device screen from dimming on its own while the app runs.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

    }
    /// <summary>
    /// Read permissions passed to FB.LogInWithReadPermissions; NewFbLogin compares the number
    /// granted against 3, the length of this list.
    /// </summary>
    private List<string> perms = new List<string>()
    {
        "public_profile",
        "email",
        "user_friends"
    };

    public string pushId;
    private void Start()
    {
        PP.gameObject.SetActive(true);
        Instance = this;
        isDisconnecting = false;
        OneSignal.StartInit("YOUR_ONESIGNAL_APP_ID", "YOUR_GOOGLE_PROJECT_NUMBER")
            .HandleNotificationOpened(HandleNotificationOpened)
            .EndInit();
        OneSignal.inFocusDisplayType = OneSignal.OSInFocusDisplayOption.Notification;
        Debug.Log("One Signal initialized");

        // Invoke looks DelayedStart up by its name string, which the compiler doesn't check, so
        // renaming that method silently stops the whole start-up sequence.
        Invoke("DelayedStart", 3);
        // Restores a push id saved on an earlier run; IdsAvailable only saves a token while no
        // "PushId" key exists, so the first stored id is the one kept.
        if (PlayerPrefs.HasKey("PushId"))
        {
            pushId = PlayerPrefs.GetString("PushId");
        }
    }

    void HandleNotificationOpened(OSNotificationOpenedResult result)
    {
        
        
    }
    static void HandleNotification(string message, Dictionary<string, object> additionalData, bool isActive)
    {
    }
    /// <summary>
    /// Stays "X" until DelayedStart sets "Connected" or "Disconnected"; OnInitComplete does nothing
    /// unless it reads "Connected".
    /// </summary>
    public string loginStatus = "X";
    void IdsAvailable(string userID, string pushToken)
    {

        // An empty token is ignored, and once "PushId" exists later tokens neither replace the
        // saved value nor update pushId.
        if (pushToken != string.Empty)
        {
            if (!PlayerPrefs.HasKey("PushId"))
            {
                pushId = pushToken;
                PlayerPrefs.SetString("PushId", pushToken);
            }

        }
    }

    void DelayedStart()
    {
        // The GCM callbacks below only write to the log.
        GCM.Initialize();

        GCM.SetErrorCallback((string errorId) =>
        {
            Debug.Log("Error!!! " + errorId);
        });
        GCM.SetMessageCallback((Dictionary<string, object> table) =>
        {
            Debug.Log("Message!!! " + table);
        });
        GCM.SetRegisteredCallback((string registrationId) =>
        {
            Debug.Log("Registered!!! " + registrationId);
        });
        GCM.SetUnregisteredCallback((string registrationId) =>
        {
            Debug.Log("Unregistered!!! " + registrationId);
        });
        GCM.SetDeleteMessagesCallback((int total) =>
        {
            Debug.Log("DeleteMessages!!! " + total);
        });

        AnalyticsManager.Instance.LogEvent("Game Launch", "null");
        // Registers IdsAvailable as the OneSignal callback that receives the user id and push
        // token.
        OneSignal.IdsAvailable(IdsAvailable);
        
        loadingPreloader.SetActive(false);
        // The status is decided once here; when GS.Available is false the no-internet popup is
        // shown and the CallFBInit below ends early in OnInitComplete.
        if (GS.Available)
        {
            loginStatus = "Connected";
        }
        else
        {
            loginStatus = "Disconnected";
            noInternetPopup.SetActive(true);
        }
        // Only the first change back online after starting disconnected has an effect: it sets
        // "Connected" and re-runs CallFBInit so a saved Facebook sign-in resumes. Nothing here
        // sets the status back to "Disconnected", so later events do nothing.
        GS.GameSparksAvailable += (bool connected) =>
        {
            if (loginStatus == "Disconnected" && connected)
            {
                loginStatus = "Connected";
                CallFBInit();
            }

        };

        // Runs whatever the connection state; with "Disconnected", OnInitComplete returns before
        // touching any login state.
        CallFBInit();
    }

    public void CheckToReconnect()
    {
        // Both conditions must hold; if either is false the popup stays visible and the available
        // status isn't sent.
        if (GS.Available && GS.Authenticated) // to come back online
        {
            noInternetPopup.SetActive(false);
            UserManager.instance.UpdateAvailableStatus(1);
        }
    }

    public void CallFBInit()
    {
        FB.Init(OnInitComplete, OnHideUnity);
    }

    private void OnInitComplete()
    {

        Debug.Log("FB.Init completed: Is user logged in? " + FB.IsLoggedIn);
        if (loginStatus != "Connected")
            return;
        // "FB" equal to 1 is stored by GameSparksLogin and FbLoginComplete and set to 0 by Logout,
        // LoginAsGuest and a failed NewFbLogin. Any other value, or a missing key, calls FB.LogOut
        // when FB.IsLoggedIn is true instead of signing in.
        if (PlayerPrefs.HasKey("FB") && PlayerPrefs.GetInt("FB") == 1)
        {
            loginPreloader.SetActive(true);
            LoginWithFacebook();
        }
        else
        {
            if (FB.IsLoggedIn)
                FB.LogOut();
        }

    }

    private void OnHideUnity(bool isGameShown)
    {
        Debug.Log("Is game showing? " + isGameShown);
    }

    private void GameSparksLogin(ILoginResult fbResult)
    {

        // When FB.IsLoggedIn is false nothing happens and the preloader stays on. Otherwise the
        // current access token goes in a FacebookConnectRequest: an error brings back the login
        // panel, success stores "FB" = 1 and runs FbLoginComplete.
        if (FB.IsLoggedIn)
        {

            string accessToken = Facebook.Unity.AccessToken.CurrentAccessToken.TokenString;

            new GameSparks.Api.Requests.FacebookConnectRequest().SetAccessToken(accessToken).Send((response) =>
            {
                if (response.HasErrors)
                {
                    Debug.Log("Something failed when connecting with Facebook " + response.Errors);
                    loginPanel.SetActive(true);
                    loginPreloader.SetActive(false);
                }
                else
                {
                    PlayerPrefs.SetInt("FB", 1);
                    Debug.Log("Gamesparks Facebook Login Successful");
                    FbLoginComplete();
                }
            });
        }
    }

    public void GuestLogin()
    {
        // The user name is the device identifier plus "demo", so each device maps to one guest
        // account. The display name is "Cameo" plus 0 to 49999, since the int Random.Range
        // excludes its upper bound.
        new GameSparks.Api.Requests.RegistrationRequest()
                    .SetUserName(SystemInfo.deviceUniqueIdentifier + "demo")
                    .SetPassword("password")
                    .SetDisplayName("Cameo" + UnityEngine.Random.Range(0, 50000))
                    .Send((response) =>
            {
                // Only a taken user name is handled. The experience bar is hidden right after the
                // authentication is sent, before its reply, and that reply is ignored.
                if (response.HasErrors && response.Errors.ContainsKey("USERNAME") && response.Errors.GetString("USERNAME") == "TAKEN")
                {
                    new GameSparks.Api.Requests.AuthenticationRequest()
                        .SetUserName(SystemInfo.deviceUniqueIdentifier + "demo")
                        .SetPassword("password")
                        .Send((response2) =>
                        {
                        });
                    UserManager.instance.expBarPvp.SetActive(false);
                }

            });
    }
    public void LoginWithFacebook()
    {
        ChallengeManager.instance.KillGuestPartnerhips();
        // With GS.Available false the app reset runs, yet the Facebook login below is still
        // started.
        if (!GS.Available)
        {
            IdleHandler.Instance.ApplicationReset();
        }
        loginPreloader.SetActive(true);
        FB.LogInWithReadPermissions(perms, NewFbLogin);
        isLoginSwitch = true;
    }

    private void NewFbLogin(ILoginResult fbResult)
    {
        // A cancelled or failed login shows the login panel again and stores "FB" = 0, so the next
        // launch won't try to sign in automatically.
        if (FB.IsLoggedIn)
        {
            int i = 0;
            // Counts granted permissions; fewer than the 3 requested shows the popup and returns
            // with the login preloader still visible.
            foreach (string s in Facebook.Unity.AccessToken.CurrentAccessToken.Permissions)
            {
                i++;
            }
            if (i < 3)
            {
                permissionRequiredPopup.SetActive(true);
                return;
            }
            // Asks the Graph API for email and name; on error the login panel returns and nothing
            // is sent to GameSparks.
            FB.API("/me?fields=email,name", HttpMethod.GET, GraphResult =>
            {
                if (GraphResult.Error != null)
                {
                    loginPanel.SetActive(true);
                    loginPreloader.SetActive(false);
                    return;
                }
                // The email becomes the GameSparks user name, or the Facebook id when the result
                // has no email key, so an account without a shared email signs in under its
                // numeric id.
                email = (GraphResult.ResultDictionary.ContainsKey("email") ? GraphResult.ResultDictionary["email"] : GraphResult.ResultDictionary["id"]) as string;
                // Reuses a password saved for this email, or else makes a new 32-character hex
                // GUID ("N" format) that is saved only after a registration without errors.
                password = PlayerPrefs.GetString(email + "Password", Guid.NewGuid().ToString("N"));
                // A key equal to the email means a registration reply for it was already received
                // on this device, since it is written in that reply whether or not it had errors.
                if (PlayerPrefs.HasKey(email))
                {
                    new GameSparks.Api.Requests.AuthenticationRequest()
                   .SetUserName(email)
                   .SetPassword(password)
                   .Send((response2) =>
                   {
                       // The authentication reply isn't checked; GameSparksLogin runs either way
                       // and finishes the sign-in with the Facebook token.
                       GameSparksLogin(fbResult);
                   });
                }
                else
                {
                    new GameSparks.Api.Requests.RegistrationRequest()
                    .SetUserName(email)
                    .SetPassword(password)
                    .SetDisplayName(GraphResult.ResultDictionary["name"] as string)
                    .Send((response) =>
                    {
                        PlayerPrefs.SetInt(email, 1);
                        if (!response.HasErrors)
                        {
                            PlayerPrefs.SetString(email + "Password", password);
                            new GameSparks.Api.Requests.AuthenticationRequest()
                                .SetUserName(email)
                                .SetPassword(password)
                                .Send((response2) =>
                                {
                                    GameSparksLogin(fbResult);
                                    if (PlayerPrefs.HasKey("PushId"))
                                    {
                                        // The stored push id is sent to GameSparks after
                                        // authentication, and only when "PushId" has been saved.
                                        new PushRegistrationRequest().SetPushId(Instance.pushId)
                                           .Send(response3 =>
                                           {
                                           });
                                    }
                                });

                        }
                        else
                        {
                            // A taken user name is treated as an existing account: authentication
                            // uses the same password value, then continues as in the success
                            // branch. Other errors lead to no further call.
                            if (response.Errors.ContainsKey("USERNAME") && response.Errors.GetString("USERNAME") == "TAKEN")
                            {
                                new GameSparks.Api.Requests.AuthenticationRequest()
                                    .SetUserName(email)
                                    .SetPassword(password)
                                    .Send((response2) =>
                                    {
                                        GameSparksLogin(fbResult);
                                        if (PlayerPrefs.HasKey("PushId"))
                                        {
                                            new PushRegistrationRequest().SetPushId(Instance.pushId)
                                               .Send(response3 =>
                                               {
                                               });
                                        }
                                    });

                            }
                        }
                    });
                }
            });
            // Runs as soon as the Graph request is sent, not after any of the replies.
            OneSignal.SetSubscription(true);
        }
        else
        {
            loginPanel.SetActive(true);
            loginPreloader.SetActive(false);
            PlayerPrefs.SetInt("FB", 0);
        }
    }
    private void FbLoginComplete()
    {
        // "SetTimeOffset2" lets the UTC offset be sent once per install. Only whole hours go out,
        // so +5:30 is sent as 5 and -3:30 as -3.
        if (!PlayerPrefs.HasKey("SetTimeOffset2"))
        {
            PlayerPrefs.SetInt("SetTimeOffset2", 1);
            TimeZone localZone = TimeZone.CurrentTimeZone;
            DateTime currentDate = DateTime.Now;
            TimeSpan currentOffset = localZone.GetUtcOffset(currentDate);

            new GameSparks.Api.Requests.LogEventRequest().SetEventKey("setTimeOffset").SetEventAttribute("offsetTime", currentOffset.Hours).SetDurable(true).Send((response) =>
            {

            });
        }
        IAPManager.Instance.ShowBails();
        UserManager.instance.EnableLevelTexts();
        AnalyticsManager.Instance.LogEvent("Login", "Facebook");
        powerupBlocker.SetActive(false);
        PlayerPrefs.SetInt("FB", 1);
        UserManager.instance.UpdateInformation();
        // Facebook accounts use "partnership"; Logout and LoginAsGuest set "guestpartnership".
        ChallengeManager.partnershipCode = "partnership";
        logoutButton.SetActive(true);
        loginWithFbButton.SetActive(false);
        loginPreloader.SetActive(false);

        PlayerSearch.Instance.sidePanelInput.enabled = true;

        UserManager.instance.expBarPvp.SetActive(true);
        AudioManager.Instance.PlayBackgroundScore();
        // A login started through LoginWithFacebook defers to LoginSwitch. Otherwise targetScene
        // picks the panel and is reset to "Main". On the main panel an ad shows only when
        // "FirstStart" already exists, so the first session skips it.
        if (isLoginSwitch)
        {
            MainMenuScript.Instance.LoginSwitch();
        }
        else
        {
            if (MainMenuScript.targetScene == "Main")
            {
                MainMenuScript.Instance.ShowMainPanel();
                if (PlayerPrefs.HasKey("FirstStart"))
                {
                    AdControllerScript.Instance.ShowAd();
                }
            }
            else if (MainMenuScript.targetScene == "pvp")
            {
                MainMenuScript.Instance.ShowPVPGamesPanel();
            }
            else if (MainMenuScript.targetScene == "partnership")
            {
                MainMenuScript.Instance.ShowPartnershipGamesPanel();
            }
            MainMenuScript.targetScene = "Main";
        }
        ChallengeManager.instance.clearHistoryButton1.SetActive(true);
        ChallengeManager.instance.clearHistoryButton2.SetActive(true);
        QuestionManager.Instance.CheckForNewData();
        MainMenuScript.Instance.EnableFriendButtons();

        // Facebook accounts get search, chat, store and invite and lose no-ads and
        // restore-purchase; GuestLoginComplete does the reverse.
        sidePanel_NoAds.SetActive(false);
        sidePanel_RestorePurchase.SetActive(false);
        sidePanel_Search.SetActive(true);
        sidePanel_Chat.SetActive(true);
        sidePanel_Store.SetActive(true);
        sidePanel_Invite.SetActive(true);

        loginPanel.SetActive(false);
        isLoginSwitch = false;

        // The first completed login marks "FirstStart" and opens the help panel with its back
        // button disabled.
        if (!PlayerPrefs.HasKey("FirstStart"))
        {
            PlayerPrefs.SetInt("FirstStart", 1);
            MainMenuScript.Instance.DisableHelpBackButton();
            MainMenuScript.Instance.helpPanel.SetActive(true);
        }

    }

    /// <summary>
    /// Renames the GameSparks user from a Graph result, using the stored password field as both old
    /// and new password, then runs FbLoginComplete whatever the reply; it depends on password
    /// having been set by NewFbLogin.
    /// </summary>
    private void GetNameCallback(IGraphResult fbResult)
    {
        if (FB.IsLoggedIn)
        {
            IDictionary dict = fbResult.ResultDictionary as IDictionary;
            new GameSparks.Api.Requests.ChangeUserDetailsRequest()
                    .SetNewPassword(password)
                    .SetOldPassword(password)
                    .SetDisplayName(dict["name"].ToString())
                    .Send((response) =>
                    {
                        FbLoginComplete();
                    });
        }
    }


    public void Logout()
    {
        // Brings the login panel back; "FB" = 0 stops OnInitComplete from signing in on the next
        // launch, and the background music stops with the main panel hidden.
        loginPanel.SetActive(true);
        UserManager.instance.facebookId = "X";
        ChallengeManager.partnershipCode = "guestpartnership";
        FB.LogOut();
        PlayerPrefs.SetInt("FB", 0);
        isDisconnecting = false;
        MainMenuScript.Instance.HideMainPanel();
        AudioManager.Instance.StopBackgroundScore();
    }

    public void LoginAsGuest()
    {
        // With GS.Available false the app reset runs, yet the guest sign-in below continues.
        if (!GS.Available)
        {
            IdleHandler.Instance.ApplicationReset();
        }
        AnalyticsManager.Instance.LogEvent("Login", "Guest");
        loginPreloader.SetActive(true);
        isLoginSwitch = true;
        ChallengeManager.partnershipCode = "guestpartnership";
        logoutButton.SetActive(false);
        loginWithFbButton.SetActive(true);
        PlayerPrefs.SetInt("FB", 0);

        int intCameo = PlayerPrefs.GetInt("Cameo");


        // On a new device registration succeeds and is followed by authentication. On a known
        // device the "TAKEN" user name error leads to authentication and a new random Cameo
        // display name each time. Any other error, or a failed authentication, only hides the
        // preloader.
        new GameSparks.Api.Requests.RegistrationRequest()
                .SetUserName(SystemInfo.deviceUniqueIdentifier + "demo")
                .SetPassword("password")
                .SetDisplayName("Cameo" + UnityEngine.Random.Range(0, 50000))
                .Send((response) =>
                {
                    if (!GS.Available)
                    {
                        IdleHandler.Instance.ApplicationReset();
                    }
                    if (response.HasErrors)
                    {
                        if (response.Errors.ContainsKey("USERNAME") && response.Errors.GetString("USERNAME") == "TAKEN")
                        {
                            new GameSparks.Api.Requests.AuthenticationRequest()
                                .SetUserName(SystemInfo.deviceUniqueIdentifier + "demo")
                                .SetPassword("password")
                                .Send((response2) =>
                                {
                                    if (response2.HasErrors)
                                    {
                                        loginPreloader.SetActive(false);
                                        return;
                                    }
                                    // GuestLoginComplete runs whatever this reply contains; only
                                    // the earlier authentication failure stops the flow.
                                    new GameSparks.Api.Requests.ChangeUserDetailsRequest()
                                        .SetOldPassword("password")
                                        .SetDisplayName("Cameo" + UnityEngine.Random.Range(0, 50000))
                                        .Send((response3) =>
                                        {
                                            GuestLoginComplete();
                                        });
                                });
                        }
                        else
                        {
                            loginPreloader.SetActive(false);
                        }
                    }
                    else
                    {
                        new GameSparks.Api.Requests.AuthenticationRequest()
                                .SetUserName(SystemInfo.deviceUniqueIdentifier + "demo")
                                .SetPassword("password")
                                .Send((response2) =>
                                {
                                    if (response2.HasErrors)
                                    {
                                        loginPreloader.SetActive(false);
                                        return;
                                    }
                                    GuestLoginComplete();
                                });
                    }

                });
    }
    private void GuestLoginComplete()
    {
        // The no-ads entry shows when "ShowAds" is missing or 1; a stored 0 keeps it hidden.
        if (!PlayerPrefs.HasKey("ShowAds") || PlayerPrefs.GetInt("ShowAds") == 1)
        {
            sidePanel_NoAds.SetActive(true);
        }
        sidePanel_RestorePurchase.SetActive(true);
        sidePanel_Search.SetActive(false);
        sidePanel_Chat.SetActive(false);
        sidePanel_Store.SetActive(false);
        sidePanel_Invite.SetActive(false);

        UserManager.instance.DisableLevelTexts();
        IAPManager.Instance.HideBails();
        powerupBlocker.SetActive(true);
        UserManager.instance.UpdateInformation();
        // Records the guest session start time in UTC on ChallengeManager.
        ChallengeManager.instance.now = DateTime.UtcNow;
        PlayerSearch.Instance.sidePanelInput.enabled = false;
        AudioManager.Instance.PlayBackgroundScore();
        // Same routing as in FbLoginComplete: LoginSwitch for a button-started login, else the
        // targetScene panel, which is reset to "Main" afterward.
        if (isLoginSwitch)
        {
            MainMenuScript.Instance.LoginSwitch();
        }
        else
        {
            
            if (MainMenuScript.targetScene == "Main")
            {
                MainMenuScript.Instance.ShowMainPanel();
                if (PlayerPrefs.HasKey("FirstStart"))
                {
                    AdControllerScript.Instance.ShowAd();
                }
            }
            else if (MainMenuScript.targetScene == "pvp")
            {
                MainMenuScript.Instance.ShowPVPGamesPanel();
            }
            else if (MainMenuScript.targetScene == "partnership")
            {
                MainMenuScript.Instance.ShowPartnershipGamesPanel();
            }
            MainMenuScript.targetScene = "Main";
        }
        ChallengeManager.instance.clearHistoryButton1.SetActive(false);
        ChallengeManager.instance.clearHistoryButton2.SetActive(false);
        UserManager.instance.GuestInitialize();
        QuestionManager.Instance.CheckForNewData();
        MainMenuScript.Instance.DisableFriendButtons();
        loginPreloader.SetActive(false);
        isLoginSwitch = false;
        if (!PlayerPrefs.HasKey("FirstStart"))
        {
            PlayerPrefs.SetInt("FirstStart", 1);
            MainMenuScript.Instance.DisableHelpBackButton();
            MainMenuScript.Instance.helpPanel.SetActive(true);
        }
    }
    /// <summary>
    /// Set in NewFbLogin's Graph callback and read by its nested replies and by GetNameCallback; a
    /// second login started before those replies return overwrites both values.
    /// </summary>
    private string email;
    private string password;


}
