/////////////////////////////////////////////////////////////////
// CompletedPartnershipGame
/////////////////////////////////////////////////////////////////
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Api.Messages;

//Script that's on each summary entry in the partnershipsummary
public class CompletedPartnershipGame : MonoBehaviour 
{
	/// <summary>
	/// Passed to PartnershipSummary unchanged when the summary is opened.
	/// </summary>
	public float multiplier;
	/// <summary>
	/// "X" means there is no Facebook id: Start then skips the picture download, and ViewProfile
	/// does nothing.
	/// </summary>
	public string facebookID = "X";
	public GameObject SummaryButton;
	public Image profilePicture;
	public int level;
	public int exp;
	public int myTotalRuns;
	public int partnerTotalRuns;
	public int totalRuns;
    public List<int> myRunsSet;
    public List<int> partnerRunsSet;
    public string partnerName;
	public string id;
	public Text totalRunsText;
	public Text myRunsText;
	public Text partnerRunsText;
	public Text partnerNameText;
	public Text endDateText;
	/// <summary>
	/// Set by ViewSummary and cleared two seconds later by CooldownComplete, so repeated clicks in
	/// that time are ignored.
	/// </summary>
	private bool cooldown;

	void Start()
	{
        // The labels are filled once from the fields, so the fields must be set before this
        // object's first frame after it is instantiated.
        partnerNameText.text = partnerName;
        myRunsText.text = myTotalRuns.ToString();
        partnerRunsText.text = partnerTotalRuns.ToString();
        totalRunsText.text = totalRuns.ToString();
		// With a Facebook id the picture loads in a coroutine; without one the summary button is
		// hidden, except for one fixed partner id.
		if(facebookID != "X")
			StartCoroutine(getFBPicture());
        else if(id != "56dfab0ab545f904b803de20")
             SummaryButton.SetActive(false);
    }

    //Tell premade partnership summary all data it needs to run like HideOpponent/ Show loss, etc
    public void ViewSummary()
	{
        // A click during the cooldown returns early and leaves the shared summary as it was.
        if (cooldown)
            return;
        cooldown = true;
		PartnershipSummary.Instance.statusText.text = string.Empty;
		PartnershipSummary.Instance.multiplier = multiplier;
        PartnershipSummary.Instance.profilePicOpponent.sprite = profilePicture.sprite;
        PartnershipSummary.Instance.level = level;
		// Both run lists are assigned by reference, so the summary and this entry share the same
		// list objects.
		PartnershipSummary.Instance.myRunsPerSet = myRunsSet;
        PartnershipSummary.Instance.opponentRunsPerSet = partnerRunsSet;
		PartnershipSummary.Instance.myTotalRuns = myTotalRuns;
		PartnershipSummary.Instance.opponentTotalRuns = partnerTotalRuns;
        PartnershipSummary.Instance.opponentId = id;
        PartnershipSummary.Instance.opponentName = partnerName;
        PartnershipSummary.Instance.opponentFbId = facebookID;
        UserManager.instance.DisablePvpExpBar();
        
		// Called after every field is set, so the summary shows this entry's data.
		PartnershipSummary.Instance.ShowSummary();
        // Invoke finds the method by its string name, so renaming CooldownComplete would leave
        // cooldown stuck at true.
        Invoke("CooldownComplete", 2f);
    }

    //bool to prevent overloaded background requests
    private void CooldownComplete()
    {
        cooldown = false;
    }

    //Opens profile viewer which sends off a score request
    public void ViewProfile()
    {
        // Opens no profile when either the partner or the local user has no Facebook id.
        if (facebookID == "X" || UserManager.instance.facebookId == "X")
            return;
        ProfileView.Instance.GetPlayerData(id, facebookID, partnerName);
    }

    //Get opponent profile picture
    public IEnumerator getFBPicture()
	{	
		int dimensions = 100;
		// The width and height in the request both come from dimensions, so the picture is 100 by
		// 100.
		WWW www = new WWW("http://graph.facebook.com/" + facebookID + "/picture?width="+dimensions+"&height="+dimensions);
		
		yield return www;
		
		// LoadImageIntoTexture resizes the texture to the downloaded image, so the sprite rect
		// reads tempPic's real size.
		Texture2D tempPic = new Texture2D(dimensions, dimensions);
		
		www.LoadImageIntoTexture(tempPic);
		
		// The pivot is at the center.
		profilePicture.sprite = Sprite.Create(tempPic, new Rect(0, 0, tempPic.width, tempPic.height), new Vector2(0.5f, 0.5f));
	}
}
