/*
 * Fills and animates the summary screen for a finished partnership game: combined score, a row per
 * set, an experience bar and a scorecard whose lines appear one after another. ShowSummary fills
 * the header, picks a bonus tier, scales multiplier, rebuilds the set rows through SetInningSets
 * and starts ScorecardCoroutine, which waits until ScorecardLoaded has been called and the labels
 * are active. The cooldown flag is set only by ShowSummary and cleared two seconds after
 * ShowSummary, ShowSets or OpenDetails, and while it is set those three return at once.
 * onlyDetailsOpened decides whether Close leaves for the games panel or goes back to the summary.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;

public class PartnershipSummary : MonoBehaviour {
 
	/// <summary>
	/// Assigned in Start, so callers reaching it before then find it unset.
	/// </summary>
	public static PartnershipSummary Instance;
	public Animator animator;
	public bool scorecardLoaded;
	public bool loadAd;
	public Button chatButton,earnButton;

	public List<GameObject> sets = new List<GameObject>();
	/// <summary>
	/// ShowSummary divides this by ten in place before display, e.g. a stored 15 is shown as 1.5.
	/// </summary>
	public float multiplier;
	public GameObject setPrefab;
	public GameObject setsHolder;
	public GameObject gameOverPanel;
	public Image profilePicSelf, profilePicOpponent, profilePicSelf2, profilePicOpponent2, expBar, profilePicGameOver;

	public int level, exp, myTotalRuns, opponentTotalRuns;
	public List<int> myRunsPerSet, opponentRunsPerSet;
	public PartnershipSetPrefab total;
	public PopupScript scorecard_multiplierLabel, scorecard_multiplierText, scorecard_scoreLabel, scorecard_scoreText, scorecard_bonusLabel, scorecard_bonusText, scorecard_totalLabel, scorecard_totalText;
	public ScrollRect scroll;

	public string opponentFbId="x", opponentName, opponentId;
	public Text partnershipScoreText, nameSelf, nameOpponent, nameSelf2, nameOpponent2, levelSelf, levelOpponent, scoreSelf, scoreOpponent, statusText, statusText_firstTurn, nameGameOver;

	/// <summary>
	/// onlyDetailsOpened is true when the details view was reached through ShowSets rather than
	/// from the summary.
	/// </summary>
	private bool onlyDetailsOpened, cooldown;

	private void Start()
    {
		Instance = this;
		animator = GetComponent<Animator>();
    }

	public void ShowSummary()
	{
		if(cooldown) return;
		cooldown = true;
		ClearScorecard();

		int partnershipScore = myTotalRuns + opponentTotalRuns;

		partnershipScoreText.text = partnershipScore.ToString();
		nameSelf.text = UserManager.instance.userName;
		levelSelf.text = "Level " + level.ToString();
		nameOpponent.text = opponentName;
		profilePicSelf.sprite = UserManager.instance.profilePicture.sprite;
		scoreSelf.text = myTotalRuns.ToString();
		scoreOpponent.text = opponentTotalRuns.ToString();
		
		// Chat stays enabled only when neither the opponent's nor the local Facebook id is "X";
		// the check below can switch it off again.
		if(opponentFbId=="X")
			chatButton.interactable = false;
		else
			chatButton.interactable = true;

		if(UserManager.instance.facebookId=="X")
		{
            chatButton.interactable = false;
        	earnButton.interactable = false;
		}
		else
			earnButton.interactable = true;
		
		int bonus;
		
		// Tiers are checked from the top, e.g. a combined 180 runs fails 300 and 200 and gets 15;
		// under 50 gets 0.
		if(partnershipScore>=300)
			bonus = 25;
		else if(partnershipScore>=200)
			bonus = 20;
		else if(partnershipScore>=100)
			bonus = 15;
		else if(partnershipScore>=50)
			bonus = 10;
		else 
			bonus = 0;

		multiplier/=10;
		// Fill is exp out of 100 times the next level, e.g. level 2 with 150 exp gives 150/300 =
		// 0.5.
		expBar.fillAmount = (float)exp/(100*(level+1));
		SetInningSets();
		// The total passed is the player's own runs times the scaled multiplier, truncated, e.g.
		// 45 runs at 1.5 gives 67; the bonus is shown as a separate row.
		ShowScorecard(myTotalRuns,bonus,multiplier,(int)(myTotalRuns*multiplier));
		UserManager.instance.DisablePvpExpBar();
		animator.SetTrigger("OpenSummary");
		MainMenuScript.currentMenu = "PartnershipSummary";
		Invoke("CooldownComplete",2f);
	}

	void CooldownComplete()
	{
		cooldown = false;	
	}

	public void ShowSets()
	{
		if(cooldown) return;
		SetInningSets();
		MainMenuScript.currentMenu = "PartnershipDetails";
		animator.SetTrigger("DetailsOnly");
		onlyDetailsOpened = true;
		Invoke("CooldownComplete",2f);
	}

	public void OpenDetails()
	{
		if(cooldown) return;
		animator.SetTrigger("OpenDetails");
		animator.SetTrigger("OpenDetails");
		MainMenuScript.currentMenu = "PartnershipDetails";
		onlyDetailsOpened = false;
		Invoke("CooldownComplete",2f);
	}

	public void Close()
	{
		// Details reached through ShowSets close to the games panel; details opened from the
		// summary return to it.
		if(onlyDetailsOpened) 
		{
			MainMenuScript.Instance.ShowPartnershipGamesPanel();
			UserManager.instance.CheckRateUs();
		}
		else
			MainMenuScript.currentMenu = "PartnershipSummary";

		animator.SetTrigger("Close");
	}

	public void CloseSummary()
	{
		MainMenuScript.Instance.ShowPartnershipGamesPanel();
		animator.SetTrigger("Close");
		ClearScorecard();
	}

	/// <summary>
	/// Marks the user's status as 0, closes the screen, then challenges the same opponent again by
	/// id and name.
	/// </summary>
	public void Rematch()
	{
		UserManager.instance.UpdateAvailableStatus(0);
		Close();
		PartnerhipFirstTurn.Instance.PartnershipChallenge_Friend(new List<string>(){opponentId},opponentName);
	}
	
	public void AnotherOpponent()
	{
		UserManager.instance.UpdateAvailableStatus(0);
		Close();
		ChallengeManager.instance.PartnershipChallenge_Random();
	}

	public void Chat()
	{
		if(opponentFbId=="X") return;
		ChatsManager.Instance.Chat(opponentId, opponentName,opponentFbId,profilePicOpponent.sprite);
	}

	/// <summary>
	/// Destroys the previous rows and builds one row per set up to the longer of the two run lists;
	/// a side with no entry for a set gets -1 for that row. For example, my runs 10, 20, 5 and
	/// partner runs 15, 30 give three rows, the third showing 5 and -1, with totals 35, 45 and 80.
	/// </summary>
	private void SetInningSets()
	{
		int myinnings = myRunsPerSet.Count;
		int opponentinnings = opponentRunsPerSet.Count;
		
		nameSelf2.text = nameSelf.text;
		nameOpponent2.text = nameOpponent.text;
		profilePicSelf2.sprite = UserManager.instance.profilePicture.sprite;
		profilePicOpponent2.sprite = profilePicOpponent.sprite;
		int setCount = myinnings>opponentinnings?myinnings:opponentinnings;
	
		foreach(GameObject p in this.sets)
			Destroy(p);

		this.sets.Clear();

		GameObject go;
		int set, runs, myRuns = 0, opponentRuns = 0;
		for(int i=0;i<setCount;i++)
		{
			go = Instantiate(setPrefab);
			go.transform.SetParent(setsHolder.transform,false);
			go.transform.localScale = Vector3.one;
			// Sibling index i keeps rows in set order within setsHolder.
			go.transform.SetSiblingIndex(i);
			set = 0;
			if(i<myinnings)
			{
				go.GetComponent<PartnershipSetPrefab>().SetMyRuns(myRunsPerSet[i]);
				set+=myRunsPerSet[i];
				myRuns+=myRunsPerSet[i];
			}
			else
				go.GetComponent<PartnershipSetPrefab>().SetMyRuns(-1);

			if(i<opponentinnings)
			{
				go.GetComponent<PartnershipSetPrefab>().SetPartnerRuns(opponentRunsPerSet[i]);
				set+=opponentRunsPerSet[i];
				opponentRuns+=opponentRunsPerSet[i];
			}
			else
				go.GetComponent<PartnershipSetPrefab>().SetPartnerRuns(-1);

			go.GetComponent<PartnershipSetPrefab>().set.text = set.ToString();
			this.sets.Add(go);
		}
		total.myRuns.text = myRuns.ToString();
		total.partnerRuns.text = opponentRuns.ToString();
		total.set.text = (myRuns+opponentRuns).ToString();
		// Each bar's inset is the other side's share out of 100, e.g. 30 vs 70 runs gives a left
		// inset of 70 and a right inset of -30. With no runs at all both bars stay empty.
		int runsTotal = myRuns+opponentRuns > 0 ? myRuns+opponentRuns : 1;
		total.myRunsFiller.GetComponent<RectTransform>().offsetMin = new Vector2(100f-(myRuns*100f)/runsTotal, total.myRunsFiller.GetComponent<RectTransform>().offsetMin.y);
		total.partnerRunsFiller.GetComponent<RectTransform>().offsetMax = new Vector2(-(100f-(opponentRuns*100f)/runsTotal), total.partnerRunsFiller.GetComponent<RectTransform>().offsetMax.y);

        // A value of 1 scrolls the list back to the top.
        scroll.verticalNormalizedPosition = 1;
	}

	/// <summary>
	/// Sets the flag ScorecardCoroutine waits on; this class never clears it again.
	/// </summary>
	public void ScorecardLoaded()
	{
		scorecardLoaded = true;
	}

	public void ShowScorecard(int score,int bonus, float multiplier, int total)
	{
		StartCoroutine(ScorecardCoroutine(score,bonus,multiplier,total));
	}

	/// <summary>
	/// Waits one frame, then for scorecardLoaded and for the score label to be active in the
	/// hierarchy, then reveals score, bonus, multiplier and total a quarter second apart.
	/// </summary>
	IEnumerator ScorecardCoroutine(int score,int bonus, float multiplier, int total)
	{

		yield return null;

		while(!scorecardLoaded) yield return null;
		
		while(!scorecard_scoreLabel.gameObject.activeInHierarchy) yield return null;

		scorecard_scoreLabel.ShowText("SCORE");
		scorecard_scoreText.ShowText(score.ToString());

		yield return new WaitForSeconds(0.25f);

		// ShowSummary only passes bonuses from 0 to 25, so from there this row always appears; a
		// negative bonus from another caller hides it.
		if(bonus>=0)
		{
			scorecard_bonusLabel.ShowText("P'SHIP BONUS");
			scorecard_bonusText.ShowText(bonus.ToString());

			yield return new WaitForSeconds(0.25f);
		}

		scorecard_multiplierLabel.ShowText("MULTIPLIER");
		// One decimal place, e.g. 1.5 shows as "1.5" and 2 as "2.0".
		scorecard_multiplierText.ShowText(multiplier.ToString("F1"));

		yield return new WaitForSeconds(0.25f);

		scorecard_totalLabel.ShowText("TOTAL");
		scorecard_totalText.ShowText(total.ToString());
	
	}

	/// <summary>
	/// Removes the letters of all eight scorecard popups so that a later ShowText starts from
	/// empty.
	/// </summary>
	public void ClearScorecard()
	{
		scorecard_scoreLabel.Close();
		scorecard_scoreText.Close();
		scorecard_bonusLabel.Close();
		scorecard_bonusText.Close();
		scorecard_multiplierLabel.Close();
		scorecard_multiplierText.Close();
		scorecard_totalLabel.Close();
		scorecard_totalText.Close();
	}

}
