/*
 * Shows another player's profile. GetPlayerData shows a preloader, starts the picture download and
 * sends the GameSparks "viewProfile" event, then fills the labels from the reply in a callback. If
 * the reply names a favoured partner, a second "getData" request fetches that partner's name and
 * Facebook id, and the view appears only after the partner picture has loaded; otherwise it
 * appears at once. EnableView is the shared last step that reveals the view. From the shown
 * profile the player can chat, send a pvp or partnership challenge, or open the partner's profile,
 * which runs GetPlayerData again. A separate guest view is filled directly from the values passed
 * to ViewGuestProfile.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Facebook.MiniJSON;
using System.Collections.Generic;

public class ProfileView : MonoBehaviour
{

		/// <summary>
		/// Assigned in Start; other scripts such as PvpBoardEntry open profiles through it.
		/// </summary>
		public static ProfileView Instance;
		public GameObject view;
		public GameObject chatButton;
		public GameObject challengeButton;
		public GameObject preloader;

		public GameObject pvpData;
		public GameObject partnershipData;
		public GameObject challengePanel;

		public Image profilePicture;
		public Image coverPicture;
		public Image profilePicture_PreferredPartner;

		public Image winBar;
		public Image tieBar;
		public Image lossBar;
		public Image pvpButtonImageBar;
		public Image partnershipButtonImageBar;

		public Image expImage;

		public Text levelLabel;
		public Text userNameLabel;
		public Text innings_pvp;
		public Text wins;
		public Text draws;
		public Text losses;
		public Text sixes_pvp;
		public Text fours_pvp;
		public Text runs_pvp;
		public Text avg_pvp;
		public Text perfectMatches;
		public Text innings_partnership;
		public Text high_score_partnership;
		public Text high_score_individual;
		public Text runs_partnership;
		public Text favouredPartnerName;
		public Text sixes;
		public Text fours;
		public Text not_out;
		public Text pvpButtonText;
		public Text avg_partnership;
		public Text partnershipButtonText;
		public Text currentExpText;
		public Text reqdExpText;

		//GUEST PROFILE VIEW

		public GameObject guestView;
		public GameObject guest_pvpData;
		public GameObject guest_partnershipData;

		public Image guest_pvpButtonImageBar;
		public Image guest_partnershipButtonImageBar;

		public Text guest_name;
		public Text guest_innings_pvp;
		public Text guest_wins;
		public Text guest_draws;
		public Text guest_losses;
		public Text guest_runs_pvp;
		public Text guest_avg_pvp;
		public Text guest_perfectMatches;
		public Text guest_innings_partnership;
		public Text guest_high_score_partnership;
		public Text guest_high_score_individual;
		public Text guest_runs_partnership;
		public Text guest_not_out;
		public Text guest_avg_partnership;

		private float exp;
		private int level;

		/// <summary>
		/// Counts from the last viewProfile reply, copied into the wins, draws and losses labels.
		/// </summary>
		private int winCount;
		private int tieCount;
		private int lossCount;

		/// <summary>
		/// Set from the viewProfile reply and the partner lookup, and kept so ViewPartnerProfile
		/// can reload the view for that partner.
		/// </summary>
		private string favouredPartnerId;
		private string favouredPartnerFbId;

		[HideInInspector]
		public string facebookId;
		public string playerid;



		void Start ()
		{
				Instance = this;
		}

		/// <summary>
		/// Returns at once for the id "bot" or the Facebook id "X", so no preloader appears for
		/// them. The labels change later, in the request callback, not before this method returns.
		/// The challenge and chat buttons are hidden when the id is the local user's own.
		/// </summary>
		public void GetPlayerData (string id, string fbid, string name)
		{
				if (id == "bot" || fbid == "X")
						return;
				MainMenuScript.currentMenu = "None";
				preloader.SetActive (true);
				playerid = id;

				facebookId = fbid;
				getFBPicture ();
				if (id == UserManager.instance.userId) {
						challengeButton.SetActive (false);
						chatButton.SetActive (false);
				} else {
						challengeButton.SetActive (true);
						chatButton.SetActive (true);
				}

				new GameSparks.Api.Requests.LogEventRequest ().SetEventKey ("viewProfile").SetEventAttribute ("Id", id).Send ((response) => {
						// A reply without ScriptData goes to the else branch, which sets every
						// label to zero and shows the view.
						if (response.ScriptData != null) {
								var ScriptData = response.ScriptData.GetGSData ("Data");

								userNameLabel.text = name;
								innings_pvp.text = ScriptData.GetInt ("innings_pvp").ToString ();

								winCount = (int)ScriptData.GetInt ("wins");
								tieCount = (int)ScriptData.GetInt ("draws");
								lossCount = (int)ScriptData.GetInt ("losses");

								innings_partnership.text = ScriptData.GetInt ("innings_partnership").ToString ();
								high_score_partnership.text = ScriptData.GetInt ("high_score_partnership").ToString ();
								high_score_individual.text = ScriptData.GetInt ("high_score_individual").ToString ();
								sixes.text = ScriptData.GetInt ("sixes").ToString ();
								fours.text = ScriptData.GetInt ("fours").ToString ();
								not_out.text = ScriptData.GetInt ("not_out").ToString ();

								// The pvp average is runs per innings. For example, 250 runs in 10
								// innings shows "25.00". Zero innings shows "0.0" instead of
								// dividing by zero.
								if (ScriptData.GetInt ("innings_pvp") != 0)
										avg_pvp.text = ((float)ScriptData.GetInt ("runs_pvp") / (float)ScriptData.GetInt ("innings_pvp")).ToString ("F2");
								else
										avg_pvp.text = "0.0";

								// The partnership average divides runs by innings minus not outs.
								// For example, 120 runs over 5 innings with 1 not out gives 120 /
								// 4 = "30.00". It shows "0.0" when there are no innings or every
								// innings was not out.
								if (ScriptData.GetInt ("innings_partnership") != 0)
										if (ScriptData.GetInt ("not_out") != ScriptData.GetInt ("innings_partnership")) {
												avg_partnership.text = ((float)ScriptData.GetInt ("runs_partnership") / ((int)ScriptData.GetInt ("innings_partnership") - (int)ScriptData.GetInt ("not_out"))).ToString ("F2");
										} else
												avg_partnership.text = "0.0";
								else
										avg_partnership.text = "0.0";
								if (ScriptData.GetInt ("sixes_pvp") != null)
										sixes_pvp.text = ScriptData.GetInt ("sixes_pvp").ToString ();
								else
										sixes_pvp.text = "0";

								if (ScriptData.GetInt ("fours_pvp") != null)
										fours_pvp.text = "" + ScriptData.GetInt ("fours_pvp").ToString ();
								else
										fours_pvp.text = "0";


								if (ScriptData.GetInt ("runs_pvp") != null)
										runs_pvp.text = ScriptData.GetInt ("runs_pvp").ToString ();
								else
										runs_pvp.text = "0";

								if (ScriptData.GetInt ("runs_partnership") != null)
										runs_partnership.text = ScriptData.GetInt ("runs_partnership").ToString ();
								else
										runs_partnership.text = "0";

								if (ScriptData.GetInt ("perfect_matches") != null)
										perfectMatches.text = ScriptData.GetInt ("perfect_matches").ToString ();
								else
										perfectMatches.text = "0";


								// Only an id longer than five characters counts as a partner in
								// the check below.
								favouredPartnerId = ScriptData.GetString ("favoured_partner");

								wins.text = (winCount).ToString ();
								losses.text = (lossCount).ToString ();
								draws.text = (tieCount).ToString ();

								level = (int)ScriptData.GetInt ("level");
								levelLabel.text = "Level " + level;

								// exp is progress within the current level, and experienceNeeded
								// is the total of the earlier level spans of 100 * (level + 1). At
								// level 2 with exp 120: experienceNeeded is 2 * 3 * 50 = 300 and
								// the span is 300. The labels show "420" and "/ 600", and the bar
								// fill is 120 / 300 = 0.4.
								int leveledExperience = (int)ScriptData.GetInt ("exp");
								int experienceNeeded = level * (level + 1) * 50;

								currentExpText.text = (leveledExperience + experienceNeeded).ToString ();
								reqdExpText.text = "/ " + (100 * (level + 1) + experienceNeeded).ToString ();
								expImage.fillAmount = (float)leveledExperience / (100 * (level + 1));



								// On this path the view stays hidden until the partner lookup ends
								// in EnableView, either directly or through
								// GetPreferredPartnerPicture.
								if (facebookId != "X" && favouredPartnerId != null && favouredPartnerId.Length > 5) {
										new GameSparks.Api.Requests.LogEventRequest ().SetEventKey ("getData").SetEventAttribute ("playerid", favouredPartnerId).Send ((response2) => {
												if (fbid == "X") {
														EnableView ();
												}
												// A failed lookup opens the view as if there were no partner.
												if (response2.ScriptData == null) {
														EnableView ();
														favouredPartnerName.text = "NA";
														profilePicture_PreferredPartner.sprite = UserManager.instance.defaultSprite;
														return;
												}
												// The name and Facebook id are stored for
												// ViewPartnerProfile, and the picture coroutine then
												// reveals the view.
												favouredPartnerName.text = response2.ScriptData.GetString ("name");
												favouredPartnerFbId = response2.ScriptData.GetString ("fbId");
												StartCoroutine (GetPreferredPartnerPicture ());
										});

								} else {
										// With no partner the view opens now. "NA" is also the
										// marker that ViewPartnerProfile checks.
										EnableView ();
										favouredPartnerName.text = "NA";
										profilePicture_PreferredPartner.sprite = UserManager.instance.defaultSprite;
								}
						} else {
								// These values match a level 0 player: "/ 100" is the level 0 span
								// of 100 * (0 + 1).
								userNameLabel.text = name;

								innings_pvp.text = "0";
								wins.text = "0";
								losses.text = "0";
								draws.text = "0";

								innings_partnership.text = "0";
								high_score_partnership.text = "0";
								high_score_individual.text = "0";
								sixes.text = "0";
								fours.text = "0";
								not_out.text = "0";



								avg_partnership.text = "0.0";
								avg_pvp.text = "0.0";
								sixes_pvp.text = "0";
								fours_pvp.text = "0";
								runs_pvp.text = "0";
								runs_partnership.text = "0";
								perfectMatches.text = "0";
								favouredPartnerName.text = "NA";
								profilePicture_PreferredPartner.sprite = UserManager.instance.defaultSprite;
								currentExpText.text = "0";
								reqdExpText.text = "/ 100";
								levelLabel.text = "Level 0";
								expImage.fillAmount = 0;

								EnableView ();
						}
				});
		}



		/// <summary>
		/// Shows or hides the partnership stats panel and its button bar image together, so the two
		/// never differ.
		/// </summary>
		public void PartnershipDataToggle (bool active)
		{
				if (active) {
						partnershipData.SetActive (true);
						partnershipButtonImageBar.gameObject.SetActive (true);
				} else {
						partnershipData.SetActive (false);
						partnershipButtonImageBar.gameObject.SetActive (false);
				}
		}

		/// <summary>
		/// Same pairing for the pvp stats panel and its button bar image.
		/// </summary>
		public void PvpDataToggle (bool active)
		{
				if (active) {
						pvpData.SetActive (true);
						pvpButtonImageBar.gameObject.SetActive (true);
				} else {
						pvpData.SetActive (false);
						pvpButtonImageBar.gameObject.SetActive (false);
				}
		}

		/// <summary>
		/// The guest toggles act only on the guest_ objects and leave the main view untouched.
		/// </summary>
		public void GuestPartnershipDataToggle (bool active)
		{
				if (active) {
						guest_partnershipData.SetActive (true);
						guest_partnershipButtonImageBar.gameObject.SetActive (true);
				} else {
						guest_partnershipData.SetActive (false);
						guest_partnershipButtonImageBar.gameObject.SetActive (false);
				}
		}

		public void GuestPvpDataToggle (bool active)
		{
				if (active) {
						guest_pvpData.SetActive (true);
						guest_pvpButtonImageBar.gameObject.SetActive (true);
				} else {
						guest_pvpData.SetActive (false);
						guest_pvpButtonImageBar.gameObject.SetActive (false);
				}
		}

		/// <summary>
		/// Fills the guest view from the arguments, with no server request. The name comes from the
		/// local UserManager, the averages are printed with two decimals, and the current menu
		/// becomes "GuestProfile".
		/// </summary>
		public void ViewGuestProfile (int inningsPartnership, int bestPartnership, int bestPartnershipIndividual, int notOut, int runsPartnership, float avgPartnership, int wins, int ties, int losses, int runsPvp, int perfectMatches, float avgPvp, int inningsPvp)
		{
				guest_name.text = UserManager.instance.userName;
				guest_innings_partnership.text = inningsPartnership.ToString ();
				guest_high_score_partnership.text = bestPartnership.ToString ();
				guest_high_score_individual.text = bestPartnershipIndividual.ToString ();
				guest_not_out.text = notOut.ToString ();
				guest_runs_partnership.text = runsPartnership.ToString ();
				guest_avg_partnership.text = avgPartnership.ToString ("F2");
				guest_wins.text = wins.ToString ();
				guest_draws.text = ties.ToString ();
				guest_losses.text = losses.ToString ();
				guest_runs_pvp.text = runsPvp.ToString ();
				guest_perfectMatches.text = perfectMatches.ToString ();
				guest_avg_pvp.text = avgPvp.ToString ("F2");
				guest_innings_pvp.text = inningsPvp.ToString ();
				guestView.SetActive (true);
				MainMenuScript.currentMenu = "GuestProfile";
		}

		/// <summary>
		/// Hides the guest view and lets MainMenuScript.DetermineScreen choose what shows next.
		/// </summary>
		public void CloseGuestProfile ()
		{
				guestView.SetActive (false);
				MainMenuScript.Instance.DetermineScreen ();
		}

		/// <summary>
		/// "NA" means no partner was found, so nothing happens. Otherwise the whole view reloads
		/// for the partner.
		/// </summary>
		public void ViewPartnerProfile ()
		{
				if (favouredPartnerName.text != "NA") {
						GetPlayerData (favouredPartnerId, favouredPartnerFbId, favouredPartnerName.text);
				}
		}


		/// <summary>
		/// Hides the profile and hands control to DetermineScreen. Pvp and Partnership call it
		/// before switching panels.
		/// </summary>
		public void Close ()
		{
				view.SetActive (false);
				MainMenuScript.Instance.DetermineScreen ();
		}

		public void Chat ()
		{
				ChatsManager.Instance.Chat (playerid, userNameLabel.text, facebookId, profilePicture.sprite);
		}

		/// <summary>
		/// The preloader stays up until getData replies. If the player is online and available ==
		/// 1, a live PvP_Friend challenge starts. Otherwise, including a reply with no ScriptData,
		/// the offline challenge screen opens with this profile's name, picture and id. currentMenu
		/// is set to "None" right after Send, before the reply arrives.
		/// </summary>
		public void Pvp ()
		{
				preloader.SetActive (true);

				Close ();
				GotoPvpPanel ();
				HideAllPanels ();
				UserManager.instance.UpdateAvailableStatus (0);
				FriendEntryPvP.activeInstance = null;
				new GameSparks.Api.Requests.LogEventRequest ().SetEventKey ("getData").SetEventAttribute ("playerid", playerid).Send ((response) => {
						if (response.ScriptData != null && response.ScriptData.GetBoolean ("online") == true && response.ScriptData.GetInt ("available") == 1) {
								ChallengeManager.instance.PvP_Friend (new List<string> {
										playerid
								});
								AnalyticsManager.Instance.LogEvent ("Online Challenge", "Profile");
						} else {
								PvpChallenge_Send.Instance.PvpInit (userNameLabel.text, facebookId, profilePicture.sprite, playerid);
								AnalyticsManager.Instance.LogEvent ("Offline Challenge", "Profile");
						}
						preloader.SetActive (false);
				});

				MainMenuScript.currentMenu = "None";
		}

		/// <summary>
		/// Like Pvp but with no online check: it always starts a partnership challenge with the
		/// shown player.
		/// </summary>
		public void Partnership ()
		{
				Close ();
				GotoPartnershipPanel ();
				HideAllPanels ();
				UserManager.instance.UpdateAvailableStatus (0);
				PartnerhipFirstTurn.Instance.PartnershipChallenge_Friend (new List<string> {
						playerid
				}, userNameLabel.text);
				AnalyticsManager.Instance.LogEvent ("Partnership Challenge", "Profile");
				MainMenuScript.currentMenu = "None";
		}


		void GotoPvpPanel ()
		{
				MainMenuScript.Instance.ShowPVPGamesPanel ();
				MainMenuScript.Instance.HidePartnershipGamesPanel ();
		}

		void GotoPartnershipPanel ()
		{
				MainMenuScript.Instance.ShowPartnershipGamesPanel ();
				MainMenuScript.Instance.HidePVPGamesPanel ();
		}

		/// <summary>
		/// Resets the pvp and partnership summary animators, hides the pvp view and freeze frame,
		/// closes chat, and closes the leaderboard only if it is open.
		/// </summary>
		void HideAllPanels ()
		{
				PvPManager.Instance.summaryBG.SetActive (false);
				ClipScript.Instance.HideFreezeFrame ();
				PvPManager.Instance.pvpAnimator.SetTrigger ("Reset");
				PartnershipSummary.Instance.animator.SetTrigger ("Reset");
				PvPManager.Instance.disableView ();
				ChatsManager.Instance.CloseChatInterface ();
				if (LeaderboardScript.Instance.leaderboadPanel.activeInHierarchy) {
						LeaderboardScript.Instance.CloseLeaderboard ();
				}

		}

		/// <summary>
		/// "X" stands for a player with no Facebook id, so no download starts.
		/// </summary>
		public void getFBPicture ()
		{
				if (facebookId == "X")
						return;
				StartCoroutine (picCoroutine ());
		}

		/// <summary>
		/// Downloads a 100x100 picture from the Facebook Graph API. LoadImageIntoTexture resizes
		/// tempPic to the downloaded image, so the sprite rect uses that image's actual size.
		/// </summary>
		public IEnumerator picCoroutine ()
		{
				int dimensions = 100;
				WWW www = new WWW ("http://graph.facebook.com/" + facebookId + "/picture?width=" + dimensions + "&height=" + dimensions);
				yield return www;
				Texture2D tempPic = new Texture2D (dimensions, dimensions);
				www.LoadImageIntoTexture (tempPic);
				profilePicture.sprite = Sprite.Create (tempPic, new Rect (0, 0, tempPic.width, tempPic.height), new Vector2 (.5f, .5f));
		}

		/// <summary>
		/// Same download for the partner. Its EnableView call is what reveals the view on the
		/// partner path.
		/// </summary>
		IEnumerator GetPreferredPartnerPicture ()
		{
				int dimensions = 100;
				WWW www = new WWW ("http://graph.facebook.com/" + favouredPartnerFbId + "/picture?width=" + dimensions + "&height=" + dimensions);
				yield return www;
				Texture2D tempPic = new Texture2D (dimensions, dimensions);
				www.LoadImageIntoTexture (tempPic);
				profilePicture_PreferredPartner.sprite = Sprite.Create (tempPic, new Rect (0, 0, tempPic.width, tempPic.height), new Vector2 (.5f, .5f));
				EnableView ();
		}

		/// <summary>
		/// Asks the Facebook Graph API for the cover field of facebookId, and getFbCoverPicture
		/// handles the result.
		/// </summary>
		public void getFbCoverPictureLink ()
		{
				Facebook.Unity.FB.API (this.facebookId + "?fields=cover", Facebook.Unity.HttpMethod.GET, getFbCoverPicture, null);
		}

		/// <summary>
		/// On success it looks for cover.source. If found, getCover downloads the image and then
		/// calls EnableView; if cover or source is missing, EnableView runs now. When result.Error
		/// is set, nothing is shown or hidden.
		/// </summary>
		void getFbCoverPicture (Facebook.Unity.IGraphResult result)
		{
				if (result.Error == null) {
						string data = string.Empty;
						print (result.RawResult);
						var dict = Facebook.MiniJSON.Json.Deserialize (result.RawResult) as IDictionary;

						Dictionary<string, object> responseDict = (Dictionary<string, object>)dict;

						Dictionary<string, object> tempDict;
						if (Facebook.Unity.Utilities.TryGetValue (responseDict, "cover", out tempDict)) {
								if (Facebook.Unity.Utilities.TryGetValue (tempDict, "source", out data)) {
										StartCoroutine (getCover (data));
								} else {
										EnableView ();
								}
						} else
								EnableView ();
				}
		}

		/// <summary>
		/// Shared end step of the loading paths: it shows the view, hides the preloader and marks
		/// "Profile" as the current menu. Calling it twice has the same effect as calling it once.
		/// </summary>
		public void EnableView ()
		{
				view.SetActive (true);
				preloader.SetActive (false);
				MainMenuScript.currentMenu = "Profile";
		}

		/// <summary>
		/// The 500x500 start size is replaced by the size of the downloaded image.
		/// </summary>
		public IEnumerator getCover (string link)
		{
				WWW www = new WWW (link);
				yield return www;
				Texture2D tempPic = new Texture2D (500, 500);
				www.LoadImageIntoTexture (tempPic);
				coverPicture.sprite = Sprite.Create (tempPic, new Rect (0, 0, tempPic.width, tempPic.height), new Vector2 (.5f, .5f));
				EnableView ();
		}
}
