/*
 * Runs two player-search panels, a side panel and a profile panel, which share one result list and
 * one set of search strings. OnValueChanged restarts the GetPlayers coroutine on each change, so a
 * searchPlayers event goes to GameSparks only after a second with no new input. Successful
 * responses pass through AddToList, which builds an entry for each player. GetMorePlayers advances
 * skipLimit by 10 for the next batch of the same search, and closing either panel clears the
 * entries and both strings.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using UnityEngine.UI;

public class PlayerSearch : MonoBehaviour {

	public static PlayerSearch Instance;
	public Animator sideSearchAnimator, profileSearchAnimator;
	public GameObject sideSearchParent, profileSearchParent, entryPrefab;
	public InputField sidePanelInput, profilePanelInput;
	public Transform profileSearchPanel;

	public bool sideSearchOpen, profileSearchOpen;

	/// <summary>
	/// Offset sent with each request; a new search resets it to 0.
	/// </summary>
	int skipLimit;

	private List<GameObject> searchEntries = new List<GameObject>();
	/// <summary>
	/// searchText is the latest typed text and lastSearched the last one sent, so a wait that ends
	/// on text already sent sends nothing.
	/// </summary>
	private string searchText = string.Empty, lastSearched = string.Empty;

	void Start () 
	{
		Instance = this;
	}

	public void OpenSideSearchPanel()
	{
		// The side panel needs a logged-in user; an id of "X" gets the login-required popup
		// instead.
		if(UserManager.instance.facebookId=="X")
		{
			MainMenuScript.Instance.ShowLoginRequiredPopup();
			return;
		}
		if(!sideSearchOpen)
		{
			sideSearchAnimator.SetBool("Open",true);
			sideSearchOpen = true;
		}
	}

	public void CloseSideSearchPanel()
	{
		if(sideSearchOpen)
		{
			ClearList();
			sideSearchAnimator.SetBool("Open",false);
			sideSearchOpen = false;
			sidePanelInput.text = string.Empty;
			searchText = lastSearched = string.Empty;
		}
	}

	public void OpenProfileSearchPanel()
	{
		if(!profileSearchOpen)
		{
			profileSearchAnimator.SetBool("Open",true);
			profileSearchPanel.SetAsLastSibling();
			profileSearchOpen = true;
		}
	}

	public void CloseProfileSearchPanel()
	{
		if(profileSearchOpen)
		{
			ClearList();	
			profileSearchAnimator.SetBool("Open",false);
			// Moves the panel back to sibling index 3 after OpenProfileSearchPanel had brought it
			// to the front.
			profileSearchPanel.SetSiblingIndex(3);
			profileSearchOpen = false;
			profilePanelInput.text = string.Empty;
			searchText = lastSearched = string.Empty;
		}
	}

	public void OnEndEdit(string text)
	{
		// Clearing the field closes whichever panel is open, side panel first, but not while the
		// touch keyboard is showing.
		if(text == string.Empty)
		{
			if(sideSearchOpen && !TouchScreenKeyboard.visible) CloseSideSearchPanel();
			else if(profileSearchOpen && !TouchScreenKeyboard.visible) CloseProfileSearchPanel();
		}
	}

	public void OnValueChanged(string playerName)
	{
		if(searchText!=playerName && playerName!=string.Empty)
		{
			// StopCoroutine by name only stops coroutines started by name, which is why GetPlayers
			// is started with a string. Typing "ab" then "abc" within a second sends one request,
			// for "abc".
			StopCoroutine("GetPlayers");
			searchText = playerName;
			StartCoroutine("GetPlayers");
		}
	}

	IEnumerator GetPlayers()
	{
		yield return new WaitForSeconds(1f);

		if(searchText!=lastSearched)
		{
			ClearList();
			lastSearched = searchText;
			skipLimit = 0;
			new LogEventRequest().SetEventKey("searchPlayers").SetEventAttribute("playerName",searchText).SetEventAttribute("skipLimit",0).Send((response) => 
			{ 
				if (!response.HasErrors) 
				{
					List<GSData> players = response.ScriptData.GetGSDataList("Players");
					AddToList(players);	
				} 
			});
			

		}
	}

	public void GetMorePlayers()
	{
		skipLimit+=10;
		new LogEventRequest().SetEventKey("searchPlayers").SetEventAttribute("playerName",searchText).SetEventAttribute("skipLimit",skipLimit).Send((response) => 
			{ 
				if (!response.HasErrors) 
				{
					List<GSData> players = response.ScriptData.GetGSDataList("Players");
					AddToList(players);	
				} 
			});

	}

	public void AddToList(List<GSData> players)
	{
		foreach(GSData data in players)
		{
			GameObject entry = Instantiate(entryPrefab);
			// The parent is chosen when each response arrives, so results land in whichever panel
			// is open at that moment.
			if(profileSearchOpen)
				entry.transform.SetParent(profileSearchParent.transform);
			else
				entry.transform.SetParent(sideSearchParent.transform);

			entry.transform.localScale = Vector3.one;
			entry.GetComponent<SearchEntry>().playerName.text = data.GetString("playerName");
			entry.GetComponent<SearchEntry>().userId = data.GetString("pid");
			entry.GetComponent<SearchEntry>().facebookId = data.GetString("fbId");
			searchEntries.Add(entry);
		}
	}

	public void ClearList()
	{
		foreach(GameObject entry in searchEntries)
			Destroy(entry);
	
		searchEntries.Clear();
	}


}
