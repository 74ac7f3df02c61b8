/*
 * Keeps the player's profile for the lobby: level, experience, check-in multiplier, partnership
 * and pvp stats, and the profile pictures. UpdateInformation starts a session from the account
 * details; for a player with an external id it loads the bail balance and calls FetchData, which
 * reads level, experience and the last disconnect and works out the daily check-in multiplier.
 * UpdateStats loads match statistics from the backend, while guests keep local stats through the
 * UpdateGuestStats methods. Experience awarded after a match goes through SetExpImage or
 * SetExpImage_Pship, which start a 40-frame bar animation and then call AddExp to store the new
 * level and experience.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using System;
using UnityEngine.SceneManagement;

public class UserManager : MonoBehaviour {

	/// <summary>
	/// Set in Start so that other components can reach this manager through the class.
	/// </summary>
	public static UserManager instance;

	/// <summary>
	/// The value "X" marks a guest; every signed-in branch below compares against it.
	/// </summary>
	public string facebookId = "X";

	/// <summary>
	/// Experience multiplier; the backend stores it as an integer ten times larger, so 15 means
	/// 1.5.
	/// </summary>
	private float multiplier = 1;

    public Animator levelUpAnimator;
    public bool available;
    public DateTime lastDisconnect;
    /// <summary>
    /// Milliseconds since the Unix epoch as stored by the backend; lastDisconnect holds the same
    /// moment converted to local time.
    /// </summary>
    public double lastDisconnect_ms;

    public GameObject checkInPopup;

    public GameObject rateUsPopup;



    // Ui
    public GameObject expBarPvp;
	public GameObject levelUpBlocker;

	public Image profilePicture;
    public Image profilePicture_Partnership;
    public Image profilePicture_Pvp;

	public Image currentExpImage;
	public Image bgExpImage;

    public Image currentExpImage_Pship;
    public Image bgExpImage_Pship;

    public Image checkInImage;

	public List <GameObject> levelTexts;

	public ParticleSystem confetti1;
	public ParticleSystem confetti2;

	public Sprite defaultSprite;

	public string userName;
	public string userId;

	public Text levelUpText;
	public Text levelUpBailsText;

	public Text userNameLabel;

	public Text userLevelLabel;

    public Text checkInMessage;
    public Text checkInMultiplier;

    public Text pvpCurqExpText;
    public Text pvpReqExpText;

    public Text pvpCurqExpText_Pship;
    public Text pvpReqExpText_Pship;

	// Partnership

	public Text nameText_partnership;
	public Text levelText_partnership;

	public Text inningsText_partnership;
	public Text bestPartnershipText;
	public Text bestPartnerhsipIndividualText;
	public Text runsPartnershipText;
	public Text avgPartnershipText;
	public Text notOutText;


	// Pvp
	public Text nameText_pvp;
	public Text levelText_pvp;

	public Text runsPvpText;
	public Text perfectMatchesText;
	public Text lossesText;
	public Text winsText;
	public Text tiesText;
	public Text avgPvpText;


	// Various
	bool sharing = false;
	/// <summary>
	/// Cleared by UpdateInformation and set by the first successful getData response, so later
	/// responses are ignored and UpdateStats gives level-up bails only after the first load.
	/// </summary>
	bool fetchComplete = false;
	int level = 0;
	int exp = 0;

    int games = 0;

    /// <summary>
    /// Counts how many times the rate prompt has been opened.
    /// </summary>
    int rateUsShown = 0;

    /// <summary>
    /// Number of games at which the rate prompt last appeared, so that CheckRateUs does not open it
    /// twice for the same count.
    /// </summary>
    int lastRateUsShownAt = -1;

	private string _opponentName;

	bool postingForPvp = false;
	bool postingForPvp_Won = false;

	int inningsPartnership = 0;
	int bestPartnership = 0;
	int bestPartnershipIndividual = 0;
	int runsPartnership = 0;
	int notOut = 0;
	float avgPartnership = 0;

	int inningsPvp = 0;
	int runsPvp = 0;
	int perfectMatches = 0;
	int losses = 0;
	int ties = 0;
	int wins = 0;
	float avgPvp = 0;

	void Start () {
		instance = this;
		fetchComplete = false;

		// Seeds default PlayerPrefs only on first launch; each check uses one key as the marker
		// for its whole group.
		if (!PlayerPrefs.HasKey ("Partnerships")) {
			PlayerPrefs.SetInt ("Partnerships", 8);
			PlayerPrefs.SetInt ("Pvps", 8);
		}

		if (!PlayerPrefs.HasKey ("Notifications")) {
			PlayerPrefs.SetInt ("Music", 1);
			PlayerPrefs.SetInt ("SFX", 1);
			PlayerPrefs.SetInt ("Notifications", 1);
		}

        // Reset on every launch; FetchData and NewSessionPlayed count games from here.
        PlayerPrefs.SetInt("GamesToday", 0);
	}

	public void PlayConfetti() {
		confetti1.gameObject.SetActive (true);
		confetti2.gameObject.SetActive (true);
		confetti1.Play ();
		confetti2.Play ();
	}

	public void StopConfetti() {
		confetti1.gameObject.SetActive (false);
		confetti2.gameObject.SetActive (false);
	}

	public void ViewProfile() {
		// Guests have no backend profile, so the locally kept stats are passed in directly.
		if (facebookId == "X") {
			ProfileView.Instance.ViewGuestProfile (inningsPartnership, bestPartnership, bestPartnershipIndividual, notOut, runsPartnership, avgPartnership,
				wins, ties, losses, runsPvp, perfectMatches, avgPvp, inningsPvp);
		} else {
			ProfileView.Instance.GetPlayerData (userId, facebookId, userName);
		}
	}

	/// <summary>
	/// Sends getData for the signed-in player and, from the reply, sets level and experience and
	/// works out the check-in multiplier, then reports that multiplier with checkIn. The argument t
	/// is only passed on to the retry.
	/// </summary>
	void FetchData(string t) {

		if (facebookId != "X") {
			new LogEventRequest ().SetEventKey ("getData")
				.SetEventAttribute ("playerid", GameSparks.Core.GS.GSPlatform.UserId)
				.Send ((response) => {
					// Guards against a reply arriving after an earlier one has already been
					// applied.
					if (fetchComplete) {
						return;
					}

					if (response.HasErrors) {
						// A reply with errors causes another call with the same argument; there is
						// no retry limit.
						FetchData (t);
					} else {

						fetchComplete = true;

						if (response.ScriptData != null) {

							if (response.ScriptData.GetInt ("level") != null) {
								level = (int)response.ScriptData.GetInt ("level");


								userLevelLabel.text = "Level " + level;

								levelText_partnership.text = "Level " + level.ToString ();

								levelText_pvp.text = "Level " + level.ToString ();

								exp = (int)response.ScriptData.GetInt ("exp");

								if (response.ScriptData.GetDouble("lastDisconnect") != null) {
									lastDisconnect_ms = (double)response.ScriptData.GetDouble ("lastDisconnect");
								} else {
                                    // A missing value becomes the epoch itself, which is never
                                    // today or yesterday, so the multiplier falls back to 1.
                                    lastDisconnect_ms = 0;
								}


                                lastDisconnect = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(lastDisconnect_ms).ToLocalTime();

                                if (response.ScriptData.ContainsKey("multiplier")) {
                                    if (response.ScriptData.GetInt("multiplier") != null) {

                                        // Example: a stored 25 becomes 2.5.
                                        multiplier = (int)response.ScriptData.GetInt("multiplier") / 10.0f;
                                        ChallengeManager.instance.demo2 = multiplier;
                                        ChallengeManager.instance.demo = exp;
										// When the last disconnect was earlier today, none of the
										// branches below runs and the stored multiplier is kept as
										// it is.
										if (lastDisconnect.Date != DateTime.Today) {
                                            // Only a disconnect exactly one calendar day ago
                                            // continues the streak; any older date resets the
                                            // multiplier in the else branch.
                                            if(lastDisconnect.AddDays(1).Date == DateTime.Today)
                                            {

												PlayerPrefs.SetInt ("GamesToday", 0);
                                                // increase multiplier by 0.5
												if (multiplier < 2.9f) {
													multiplier += 0.5f;
												}

                                                checkInMessage.text = "GOOD TO HAVE YOU BACK. HERE'S A LITTLE EXTRA TO KEEP YOU GOING.";

												// The thresholds lie halfway between the 0.5 steps
												// so that float error cannot push a value into the
												// wrong band; for example 2.0 gives a half-filled
												// image and the text 2X.
												if (multiplier < 1.9f) {
                                                    checkInImage.fillAmount = 0.25f;
                                                    checkInMultiplier.text = "1.5X";
												} else if (multiplier < 2.4f) {
                                                    checkInImage.fillAmount = 0.5f;
                                                    checkInMultiplier.text = "2X";
												} else if (multiplier < 2.9f) {
                                                    checkInImage.fillAmount = 0.75f;
                                                    checkInMultiplier.text = "2.5X";
                                                } else {
                                                    checkInImage.fillAmount = 1f;
                                                    checkInMultiplier.text = "3X";
                                                }

                                                checkInPopup.SetActive(true);
												PlayConfetti ();

                                            } else
                                            {
                                                multiplier = 1f;
												PlayerPrefs.SetInt ("GamesToday", 0);
                                            }
										} 
                                    } else {
										multiplier = 1f;
										PlayerPrefs.SetInt ("GamesToday", 0);
                                    }
                                } else {
									multiplier = 1f;
									PlayerPrefs.SetInt ("GamesToday", 0);
                                }

								// Reports the resulting multiplier on every path that reaches
								// here, scaled back to tenths, so 1.5 is sent as 15.
								new LogEventRequest ().SetEventKey ("checkIn")
                                    .SetEventAttribute("multiplier", (int)(multiplier * 10))
									.SetDurable (true).Send ((response2) => {
								});

							}
						}
					}

				});
		}
	}


    /// <summary>
    /// Counts games for the day while the multiplier is still at its base value of 1; the third
    /// game raises it to 1.5 and shows the check-in popup. The games counter grows for every
    /// player, guests included.
    /// </summary>
    public void NewSessionPlayed()
    {
        if (facebookId != "X")
        {
            // 1.1 rather than 1 allows for float rounding; any player who already has a check-in
            // bonus skips the daily count.
            if (multiplier < 1.1f)
            {
                PlayerPrefs.SetInt("GamesToday", (PlayerPrefs.GetInt("GamesToday") + 1));

                // Equality means the bonus fires once, on the third game of the day.
                if (PlayerPrefs.GetInt("GamesToday") == 3)
                {
                    checkInMessage.text = "SINCE YOU SEEM TO BE ENJOYING YOURSELF, HERE'S A LITTLE MORE. YOUR MULTIPLIER HAS BEEN INCREASED BY 50%.";
                    checkInImage.fillAmount = 0.25f;

                    multiplier = 1.5f;

                    checkInMultiplier.text = "1.5X";
                    checkInPopup.SetActive(true);
                    PlayConfetti();
                    new LogEventRequest().SetEventKey("checkIn")
                           .SetEventAttribute("multiplier", (int)(multiplier * 10))
                           .SetDurable(true).Send((response2) => {
                           });
                }
            }
        }

        games++;
    }

    public void CheckRateUs()
    {
        if (lastRateUsShownAt != games)
        {
            // Opens on game 3 and then on 7, 11, 15 and so on, because (games - 3) divides by 4
            // exactly.
            if (games == 3 || (games > 6 && ((games - 3) % 4) == 0))
            {
                lastRateUsShownAt = games;
                ShowRateUs();
            }
        }
    }

    /// <summary>
    /// The cost of a level is 100 times (level + 1) experience, and the remainder carries over.
    /// Example: at level 2 with 250 exp, gaining 100 reaches the 300 needed, so level becomes 3 and
    /// exp 50. A single call raises the level by at most one.
    /// </summary>
    public void AddExp(int e, bool multiply) {

		if (multiply) {
			// The cast truncates, so 15 exp at 1.5 gives 22.
			e = (int)(e * multiplier);
		}

		if (exp + e >= (100 * (level + 1))) {
			level++;
            // LevelUp runs after level is increased, so it shows and rewards the new level.
            LevelUp();

            exp = exp + e - (100 * level);
		} else {
            exp += e;
        }

		// Durable requests are kept by the backend client and sent later if they cannot go out
		// now; the empty callback ignores the reply.
		new LogEventRequest ().SetEventKey ("updatePlayerData")
			.SetEventAttribute ("exp", exp)
			.SetEventAttribute ("level", level)
			.SetDurable (true).Send ((response) => {
		});
	}

	/// <summary>
	/// Shows the current level in all labels and awards bails by tier: 2 up to level 10, then 3, 5,
	/// 7 and 9 for each next ten levels, and 10 from level 51.
	/// </summary>
	public void LevelUp() {
        userLevelLabel.text = "Level " + level;

        levelText_partnership.text = "Level " + level.ToString();

        levelText_pvp.text = "Level " + level.ToString();

		int bailsAwarded;

        if(level < 11)
        {
            bailsAwarded = 2;
        } else if(level < 21)
        {
            bailsAwarded = 3;
        } else if(level < 31)
        {
            bailsAwarded = 5;
        } else if(level < 41)
        {
            bailsAwarded = 7;
        } else if(level < 51)
        {
            bailsAwarded = 9;
        } else
        {
            bailsAwarded = 10;
        }

		IAPManager.Instance.AddBails (bailsAwarded);

		levelUpText.text = "LEVEL " + level;

		levelUpBailsText.text = "You've been awarded " + bailsAwarded + " bails";
    }

	void CloseLevelUpPopup() {
	}

	/// <summary>
	/// Draws the bar at its current fill, starts the animation and only then stores the experience.
	/// The coroutine first waits, so AddExp has already run when it resumes and a change in level
	/// shows that a level-up happened.
	/// </summary>
	public void SetExpImage(int e, bool multiply, float time) {

		if (multiply) {
			e = (int)(e * multiplier);
		}

        // The fill is the share of the current level's cost; at level 2 with 150 exp it is 150 /
        // 300 = 0.5.
        float initialExpFloat = (float)exp / (float)(100 * (level + 1));
        
		currentExpImage.fillAmount = initialExpFloat;

        float incAmount = (float)e / (float)(100 * (level + 1));
        // 0.025 is one fortieth, so the 40 frames of the animation add the whole gain. Example: 60
        // exp at level 2 adds 0.2 in steps of 0.005.
        incAmount *= 0.025f;

        // The level and exp passed here are the values before AddExp, which the animation counts
        // up from.
        StartCoroutine(ExpEarnedEffect(incAmount, initialExpFloat, level, time, e, exp));
        AddExp(e, false);
	}

    /// <summary>
    /// Animates the pvp bar and its counter over 40 frames from the values before the gain. The
    /// counter shows total experience since level 0, which is the level's base plus the current
    /// exp.
    /// </summary>
    IEnumerator ExpEarnedEffect(float incAmount, float initialExp, int _level, float time, int e, int initialExpInt)
    {

        yield return new WaitForSeconds(0.5f);

        // level has already been updated by AddExp, so a difference means this gain crossed a
        // level.
        if (level != _level)
        {
            levelUpBlocker.SetActive(true);
        }

        EnablePvpExpBar();

		int i = 0;

		// Base is the total cost of all earlier levels, 100 + 200 + ... + 100 times the level,
		// which equals 50 times level times (level + 1); at level 2 it is 300.
		int baseExp = _level * (_level + 1) * 50;

		// At level 2 the next target is 300 + 300 = 600.
		int targetExp = 100 * (_level + 1) + baseExp;


		initialExpInt += baseExp;

        // Integer division, so the counter can end short of the true total; the line after the
        // loop puts the exact value back.
        int incAmountInt = e / 40;
        

        pvpCurqExpText.text = initialExpInt.ToString();

        pvpReqExpText.text = "/ " + targetExp.ToString();

        yield return new WaitForSeconds(time);
        

		while (i < 40) {

			// Once the fill passes 1, the bar restarts from empty for the next level and the
			// target moves up by that level's cost.
			if (initialExp > 1) {

				initialExp = 0f;
				initialExpInt = targetExp;
                baseExp = targetExp;
                _level++;

				targetExp += 100 * (_level + 1);

                pvpReqExpText.text = "/ " + targetExp.ToString();

				PvPManager.Instance.UpdatePlayerLevel (_level);
                levelUpAnimator.SetTrigger("LevelUp");
                Invoke("PlayConfetti", 1.5f);
            }

			pvpCurqExpText.text = initialExpInt.ToString();

			initialExpInt += incAmountInt;
			initialExp += incAmount;

			currentExpImage.fillAmount = initialExp;

			yield return null;
	
			i++;
		}
		// Uses the stored exp, so the counter ends at the exact total even when the per-frame
		// steps were rounded down.
		pvpCurqExpText.text = (exp + baseExp).ToString();
    
    }

	/// <summary>
	/// Hides the experience bars and counters of both the pvp and partnership screens together;
	/// EnablePvpExpBar shows the same set again.
	/// </summary>
	public void DisablePvpExpBar() {
		currentExpImage.enabled = false;
		bgExpImage.enabled = false;

        currentExpImage_Pship.enabled = false;
        bgExpImage_Pship.enabled = false;

        pvpReqExpText.enabled = false;
        pvpCurqExpText.enabled = false;

        pvpReqExpText_Pship.enabled = false;
        pvpCurqExpText_Pship.enabled = false;

    }

    public void EnablePvpExpBar()
    {
        currentExpImage.enabled = true;
        bgExpImage.enabled = true;

        currentExpImage_Pship.enabled = true;
        bgExpImage_Pship.enabled = true;

        pvpReqExpText.enabled = true;
        pvpCurqExpText.enabled = true;

        pvpReqExpText_Pship.enabled = true;
        pvpCurqExpText_Pship.enabled = true;

    }

    /// <summary>
    /// Same flow as SetExpImage, but draws the partnership bar and starts the partnership
    /// animation.
    /// </summary>
    public void SetExpImage_Pship(int e, bool multiply, float time)
    {

        if (multiply)
        {
            e = (int)(e * multiplier);
        }

        float initialExpFloat = (float)exp / (float)(100 * (level + 1));

        currentExpImage_Pship.fillAmount = initialExpFloat;

        float incAmount = (float)e / (float)(100 * (level + 1));

        incAmount *= 0.025f;

        StartCoroutine(ExpEarnedEffect_Pship(incAmount, initialExpFloat, level, time, e, exp));
        AddExp(e, false);
    }

    /// <summary>
    /// Same animation as ExpEarnedEffect for the partnership bar and counters; it does not show the
    /// bars first or pass the new level to the pvp manager.
    /// </summary>
    IEnumerator ExpEarnedEffect_Pship(float incAmount, float initialExp, int _level, float time, int e, int initialExpInt)
    {

        yield return new WaitForSeconds(0.5f);

        if (level != _level)
        {
            levelUpBlocker.SetActive(true);
        }

        int i = 0;

        // Total cost of the earlier levels, as in ExpEarnedEffect.
        int baseExp = _level * (_level + 1) * 50;

        int targetExp = 100 * (_level + 1) + baseExp;


        initialExpInt += baseExp;

        int incAmountInt = e / 40;


        pvpCurqExpText_Pship.text = initialExpInt.ToString();

        pvpReqExpText_Pship.text = "/ " + targetExp.ToString();

        yield return new WaitForSeconds(time);


        while (i < 40)
        {

            if (initialExp > 1)
            {

                initialExp = 0f;
                initialExpInt = targetExp;
                baseExp = targetExp;
                _level++;

                targetExp += 100 * (_level + 1);

                pvpReqExpText_Pship.text = "/ " + targetExp.ToString();
                
                levelUpAnimator.SetTrigger("LevelUp");
                Invoke("PlayConfetti", 1.5f);

            }

            pvpCurqExpText_Pship.text = initialExpInt.ToString();

            initialExpInt += incAmountInt;
            initialExp += incAmount;

            currentExpImage_Pship.fillAmount = initialExp;

            yield return null;

            i++;
        }
        // Puts back the exact total that the rounded per-frame steps may have missed.
        pvpCurqExpText_Pship.text = (exp + baseExp).ToString();

    }

	/// <summary>
	/// Requests the account details and sets the session up from them. A player whose external ids
	/// contain "FB" gets the bail balance from the account currency and loads data through
	/// FetchData; anyone else becomes a guest at level 1 with no bails. Both paths then fill the
	/// labels, load stats and mark the player as available.
	/// </summary>
	public void UpdateInformation() {
        

		new AccountDetailsRequest ().Send ((response) => {

            // Cleared before FetchData so that the new session's first getData reply is applied.
            fetchComplete = false;
            string fbId;
			if (response.ExternalIds != null && 
				response.ExternalIds.ContainsKey ("FB") && 
				response.ExternalIds.GetString ("FB") != null) {

                fbId = response.ExternalIds.GetString("FB").ToString();
				facebookId = fbId;

				IAPManager.Instance.SetBails ((int)response.Currency1);

				FetchData ("x");

			} else {
				IAPManager.Instance.SetBailsToZero ();
				level = 1;
				multiplier = 1;
				// Only the local fbId is set here; UpdateGUI below copies it into facebookId.
				fbId = "X";
			}


			userLevelLabel.text = "Level " + level;

			levelText_partnership.text = "Level " + level.ToString ();

			levelText_pvp.text = "Level " + level.ToString ();

            userId = response.UserId;
			UpdateGUI(response.DisplayName, response.UserId, fbId);


			// Guests ask the backend to reset their data first and load stats only once that reply
			// comes back.
			if (fbId == "X") {
				// guest

				new LogEventRequest ().SetEventKey ("resetData")
					.Send ((response2) => {
						UpdateStats();
				});
			} else {

				// signed in
				UpdateStats ();
			}

            UpdateAvailableStatus(1);
            LoginManager.Instance.loginPanel.SetActive(false);

		});
	}

	/// <summary>
	/// Status 0 marks the player unavailable and hides the chat icon; any other value marks them
	/// available. The status is sent to the backend with updateStatus in either case.
	/// </summary>
	public void UpdateAvailableStatus(int status) {

        if (status == 0)
        {
            available = false;
            ChatsManager.Instance.HideIcon();
        } else
        {
            available = true;
            ChatsManager.Instance.ShowIcon();
        }

        new LogEventRequest()
            .SetEventKey("updateStatus")
            .SetEventAttribute("available", status).Send((response) => {
            });
	}

	/// <summary>
	/// Stores the name and id and shows them; for a signed-in player it shows chats and loads the
	/// profile picture, and guests get the default sprite. The uid parameter is not used.
	/// </summary>
	public void UpdateGUI(string name, string uid, string fbId) {

		userName = name;

		userNameLabel.text = userName;

		nameText_partnership.text = userName;

		nameText_pvp.text = userName;

		facebookId = fbId;

		if (facebookId != "X") {

			ChatsManager.Instance.ShowIcon ();
            ChatsManager.Instance.GetAllChats();
			StartCoroutine (getFBPicture ());

		} else {
            
			profilePicture.sprite = defaultSprite;
			profilePicture_Pvp.sprite = defaultSprite;
			profilePicture_Partnership.sprite = defaultSprite;
		}
	}


    /// <summary>
    /// Loads the player's profile with viewProfile and copies level, experience and the stats into
    /// the fields, then refreshes the lobby. Each group of stats is reloaded only when its innings
    /// count differs from the one held here.
    /// </summary>
    public void UpdateStats()
    {
        new LogEventRequest().SetEventKey("viewProfile").SetEventAttribute("Id", userId).Send((response) => {

            GameSparks.Core.GSData data = null;

            if (response.ScriptData != null)
            {
                data = response.ScriptData.GetGSData("Data");
            }

            if (data != null)
            {
                if (data.GetInt("level") != null)
                {
                    if (data.GetInt("level") != level)
                    {
                        // A higher level counts as a level-up only after FetchData has completed,
                        // so the first load of a session gives no bails.
                        bool levelledUp = fetchComplete && data.GetInt("level") > level;
                        level = (int)data.GetInt("level");


						int bailsAwarded;

						// Same tier table as LevelUp.
						if(level < 11)
						{
							bailsAwarded = 2;
						} else if(level < 21)
						{
							bailsAwarded = 3;
						} else if(level < 31)
						{
							bailsAwarded = 5;
						} else if(level < 41)
						{
							bailsAwarded = 7;
						} else if(level < 51)
						{
							bailsAwarded = 9;
						} else
						{
							bailsAwarded = 10;
						}

						if (levelledUp) {
							IAPManager.Instance.AddBails (bailsAwarded);
						}

                    }

                    // Experience is copied whenever the level value exists, even when the level
                    // did not change.
                    exp = (int)data.GetInt("exp");
                }

            }

            bool partnershipUpdated = false;

            if (data != null)
            {
                if (data.GetInt("innings_partnership") != null)
                {
                    if (data.GetInt("innings_partnership") != inningsPartnership)
                    {

                        inningsPartnership = (int)data.GetInt("innings_partnership");
                        bestPartnership = (int)data.GetInt("high_score_partnership");
                        bestPartnershipIndividual = (int)data.GetInt("high_score_individual");
                        notOut = (int)data.GetInt("not_out");
                        if (data.GetInt("runs_partnership") != null)
                        {
                            runsPartnership = (int)data.GetInt("runs_partnership");
                        } else {
                            runsPartnership = 0;
                        }

                        // Not-out innings are left out of the average. Example: 240 runs in 10
                        // innings with 2 not out gives 240 / 8 = 30.
                        if (inningsPartnership != 0 && inningsPartnership != notOut)
                        {
                            avgPartnership = (float)runsPartnership / (float)(inningsPartnership - notOut);
                        } else
                        {
                            avgPartnership = 0;
                        }

                        partnershipUpdated = true;
                    }
                }    
            }

            // With no data from the backend and no innings held, the partnership stats are zeroed.
            if (!partnershipUpdated && inningsPartnership == 0)
            {
                inningsPartnership = 0;
                bestPartnership = 0;
                bestPartnershipIndividual = 0;
                notOut = 0;
                runsPartnership = 0;
                avgPartnership = 0;
            }

            bool pvpUpdated = false;

            if (data != null)
            {
                if (data.GetInt("innings_pvp") != null)
                {
                    if (data.GetInt("innings_pvp") != inningsPvp)
                    {
                        inningsPvp = (int)data.GetInt("innings_pvp");
                        wins = (int)data.GetInt("wins");
                        ties = (int)data.GetInt("draws");
                        losses = (int)data.GetInt("losses");
                        if (data.GetInt("runs_pvp") != null)
                        {
                            runsPvp = (int)data.GetInt("runs_pvp");
                        } else {
                            runsPvp = 0;
                        }

                        if (data.GetInt("perfect_matches") != null)
                        {
                            perfectMatches = (int)data.GetInt("perfect_matches");
                        } else
                        {
                            perfectMatches = 0;
                        }

                        // The pvp average is runs per innings, with no not-out adjustment.
                        if (inningsPvp != 0)
                        {
                            avgPvp = (float)runsPvp / (float)inningsPvp;
                        } else
                        {
                            avgPvp = 0;
                        }

                        pvpUpdated = true;
                    }
                }
            }

            if (!pvpUpdated && inningsPvp == 0)
            {
                wins = 0;
                ties = 0;
                losses = 0;
                runsPvp = 0;
                perfectMatches = 0;
                avgPvp = 0;
            }

            SetLobbyData();
        });
    }

    /// <summary>
    /// Clears every stat held here and shows level 1 in the lobby without contacting the backend.
    /// </summary>
    public void GuestInitialize()
    {
        inningsPvp = 0;
        wins = 0;
        ties = 0;
        losses = 0;
        runsPvp = 0;
        perfectMatches = 0;
        avgPvp = 0;

        inningsPartnership = 0;
        bestPartnership = 0;
        bestPartnershipIndividual = 0;
        notOut = 0;
        runsPartnership = 0;
        avgPartnership = 0;

        userLevelLabel.text = "Level 1";
        SetLobbyData();
    }
    

	/// <summary>
	/// Copies every held stat into the lobby labels; averages are shown with two decimal places.
	/// </summary>
	public void SetLobbyData() {

		inningsText_partnership.text = inningsPartnership.ToString ();
		bestPartnershipText.text = bestPartnership.ToString ();
		bestPartnerhsipIndividualText.text = bestPartnershipIndividual.ToString ();

		notOutText.text = notOut.ToString ();
		runsPartnershipText.text = runsPartnership.ToString ();

		avgPartnershipText.text = avgPartnership.ToString ("F2");

		winsText.text = wins.ToString ();
		tiesText.text = ties.ToString ();
		lossesText.text = losses.ToString ();

		runsPvpText.text = runsPvp.ToString ();
		perfectMatchesText.text = perfectMatches.ToString ();

		avgPvpText.text = avgPvp.ToString ("F2");

		levelText_partnership.text = "Level " + level;
		levelText_pvp.text = "Level " + level;
	}

	/// <summary>
	/// Records one guest pvp innings in the local stats; won takes precedence over tied, and
	/// neither counts as a loss.
	/// </summary>
	public void UpdateGuestStats_Pvp(bool won, bool tied, int runs, bool perfect = false) {
		inningsPvp += 1;

		if (won) {
			wins += 1;
		} else if (tied) {
			ties += 1;
		} else {
			losses += 1;
		}

		runsPvp += runs;

		if (perfect) {
			perfectMatches += 1;
		}

		// inningsPvp was just increased, so the divisor is at least 1.
		avgPvp = (float)runsPvp / (float)inningsPvp;

		SetLobbyData ();
	}

	/// <summary>
	/// Records one guest partnership innings: runs is the player's own score and totalRuns the
	/// partnership's, and each best value is kept separately.
	/// </summary>
	public void UpdateGuestStats_Partnership(int runs, int totalRuns, bool wasNotOut) {
		inningsPartnership += 1;

		runsPartnership += runs;

		if (runs > bestPartnershipIndividual) {
			bestPartnershipIndividual = runs;
		}

		if (totalRuns > bestPartnership) {
			bestPartnership = totalRuns;
		}

		if (wasNotOut) {
			notOut += 1;
		}

		if (inningsPartnership != 0 && inningsPartnership != notOut) {
			avgPartnership = (float)runsPartnership / (float)(inningsPartnership - notOut);
		} else {
			avgPartnership = 0;
		}

		SetLobbyData ();
	}

    /// <summary>
    /// Downloads a 100 by 100 picture for facebookId and uses it for all three profile images; on a
    /// download error the images are left as they are.
    /// </summary>
    public IEnumerator getFBPicture() {

		int dimensions = 100;
		WWW www = new WWW ("http://graph.facebook.com/" + facebookId + "/picture?width=" + dimensions + "&height=" + dimensions);

		yield return www;

		if (www.error != null) {
			yield break;
		}

		// The texture size here is only a starting value; LoadImageIntoTexture replaces it with
		// the downloaded image's size.
		Texture2D tempPic = new Texture2D (dimensions, dimensions);
		www.LoadImageIntoTexture (tempPic);
        
        profilePicture.sprite = Sprite.Create (tempPic, new Rect(0, 0, tempPic.width, tempPic.height), new Vector2(0.5f, 0.5f));

        profilePicture_Pvp.sprite = profilePicture.sprite;

        profilePicture_Partnership.sprite = profilePicture.sprite;
        

        yield return null;
	}

	public void DisableLevelTexts() {

		foreach (GameObject t in levelTexts) {

			t.SetActive (false);
		}
	}

	public void EnableLevelTexts() {

		foreach (GameObject t in levelTexts) {
			t.SetActive (true);
		}
	}

    /// <summary>
    /// Shows the rate prompt only to signed-in players who have not rated or declined; NotNow_Rate
    /// stores 0 so the prompt can return, while NoThanks_Rate stores -1 and Rate stores 1, and both
    /// stop it.
    /// </summary>
    public void ShowRateUs()
    {
        if (facebookId != "X")
        {
            if (!PlayerPrefs.HasKey("Rated") || PlayerPrefs.GetInt("Rated") == 0)
            {
                rateUsShown++;
                rateUsPopup.SetActive(true);
                rateUsPopup.GetComponent<RateUsScript>().Show();
            }
        }
    }

    /// <summary>
    /// Logs the event, opens the store page, records the rating so the prompt stops, and gives 50
    /// bails.
    /// </summary>
    public void Rate()
    {
        AnalyticsManager.Instance.LogEvent("Rate", "Rated the game");
        Application.OpenURL("https://play.google.com/store/apps/details?id=com.telvetor.crickettrivia");
        PlayerPrefs.SetInt("Rated", 1);
        IAPManager.Instance.AddBails(50);
    }

    public void NotNow_Rate()
    {
        PlayerPrefs.SetInt("Rated", 0);
    }
    public void NoThanks_Rate()
    {
        PlayerPrefs.SetInt("Rated", -1);
    }


	public float GetMultiplier() {
		return multiplier;
	}
    public int GetLevel()
    {
        return level;
    }
    public int GetExp()
    {
        return exp;
    }
}
