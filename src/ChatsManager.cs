/////////////////////////////////////////////////////////////////
// ChatsManager
/////////////////////////////////////////////////////////////////
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using GameSparks.Api.Messages;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using System.Collections.Generic;
using System;

//Manages displaying of chatInterface and keeping already sent/recieved messages
public class ChatsManager : MonoBehaviour 
{
	public static ChatsManager Instance;
	public ChatScript currentChat;
	public GameObject chatInterface;
	public GameObject chatIcon;
	public GameObject unreadMessageDisplay;
	public GameObject chatsHolder;
	public GameObject chatInstancePrefab;
	public int unreadMessages;
	public Text unreadMessagesLabel;
	public List<ChatScript> activeChats = new List<ChatScript>();
	public Transform viewParent;
	public Transform referenceView;

	void Start()
	{
		// Instance is assigned in Start, not Awake. ChatScript.Start reads Instance.viewParent.
		Instance = this;
		unreadMessages = 0;
        // The scene template is hidden. Each copy is activated right after Instantiate, because
        // copies inherit the inactive state.
        chatInstancePrefab.SetActive(false);
        //Listener which triggers when a message has been recieved from any team
        TeamChatMessage.Listener += (TeamChatMessage message) =>
        {
            // Own messages are skipped because ChatScript.Send already displayed them.
            if (UserManager.instance.userName == message.Who)
                return;
			ChatScript correctChat = null;
            //Loops through open chats comparing team ids
			foreach(ChatScript cs in activeChats)
            {
                if (cs.teamId == message.TeamId)
                {
                    correctChat = cs;
                    break;
                }
            }

            //if no chat was found, search again for opponent Id. This is to check whether the currently opened chat already has a team id
            if(correctChat == null)
            {
                // A team id is the two user ids joined together, so removing our id leaves the
                // partner's. For example, "B2A1" minus "A1" gives "B2". This finds a chat still
                // marked "None" whose setupChat reply has not set its team id.
                string oId = message.TeamId.Replace(UserManager.instance.userId, string.Empty);
                foreach (ChatScript cs in activeChats)
                {
                    if (cs.friendId == oId)
                    {
                        correctChat = cs;
                        break;
                    }
                }

                //if still no chat was found, a new one is created and filled with data from the message
                if(correctChat == null)
                {
                    GameObject newChat = Instantiate(chatInstancePrefab);
                    newChat.SetActive(true);
                    newChat.transform.SetParent(chatsHolder.transform);
                    newChat.transform.localScale = Vector3.one;
                    correctChat = newChat.GetComponent<ChatScript>();
                    // friendId is set before SetData. With fb id "X", SetData asks the server for
                    // the Facebook id by friendId.
                    correctChat.friendId = oId;
                    correctChat.SetData(message.TeamId, message.Who, "X", null);
                    activeChats.Add(correctChat);
                }
            }

            //The chat instance which has been found or created is moved to the top of the chats holder
            //Messages are added to each chat in a seperate hierarchy that in on the same level as the chatsholder
            correctChat.transform.SetSiblingIndex(1);

            //if the chat isn't currently open, we increase our unread messages
            //if the messagefield is not visible, we make it so
            if (correctChat.MessageReceived(message.Message))
            {
                unreadMessages++;
                unreadMessagesLabel.text = unreadMessages.ToString();
                if (!unreadMessageDisplay.activeSelf)
                    unreadMessageDisplay.SetActive(true);
            }

        };
	}

    //Called immediately once a profile is logged in
    //sends request to recieve all team ids that are involved in partnership games
    public void GetAllChats()
    {
        // Chats need a Facebook login. Without one this does nothing.
        if (UserManager.instance.facebookId == "X")
            return;
        new GetMyTeamsRequest().SetTeamTypes(new List<string> { "chatTeam" }).Send((response) => {
            StartCoroutine(GetAllChatsCoroutine(response));
        });
    }

    //cai = current active instance
    //t = team
    //cs = chat script
    //mj = members json list (GSData)
    //tj = team json list (GSData)
    //i = incrementor
    //moveToNext = bool which confirms the last request was completed, 
    //This is required because of delays in recieved server data (Each request has to be proccessed before the next one is requested, otherwise things don't work)
    IEnumerator GetAllChatsCoroutine(GetMyTeamsResponse response)
    {
        // tj is a copy of the response's team list.
        List<GetMyTeamsResponse._Team> tj = new List<GetMyTeamsResponse._Team>(response.Teams);
        bool moveToNext = false;
        int i;
        foreach (GetMyTeamsResponse._Team t in tj)
        {
            moveToNext = false;
            //mj will always be '2' anyway, but this was added to be service oriented
            List<GetMyTeamsResponse._Team._Player> mj = new List<GetMyTeamsResponse._Team._Player>(t.Members);
            ChatScript cs = null;
            foreach (ChatScript cai in activeChats)
            {
                if (cai.teamId == t.TeamId)
                {
                    cs = cai;
                    break;
                }
            }
            if (cs == null)
            {
                // Teams with a single member have no partner to chat with and are skipped.
                if(mj.Count == 1) continue;
                GameObject chat = Instantiate(chatInstancePrefab);
                chat.SetActive(true);
                chat.transform.SetParent(chatsHolder.transform);
                chat.transform.localScale = Vector3.one;
                cs = chat.GetComponent<ChatScript>();
                string fbid;
                // The partner is whichever of the first two members is not the local user.
                if (mj[0].Id != UserManager.instance.userId)
                {
                    if (mj[0].ExternalIds != null && mj[0].ExternalIds.ContainsKey("FB") && mj[0].ExternalIds.GetString("FB") != null)
                        fbid = mj[0].ExternalIds.GetString("FB").ToString();
                    else
                        fbid = "X";
                    cs.friendId = mj[0].Id;
                    cs.SetData(t.TeamId, mj[0].DisplayName, fbid, null);
                }
                else
                {
                    if (mj[1].ExternalIds != null && mj[1].ExternalIds.ContainsKey("FB") && mj[1].ExternalIds.GetString("FB") != null)
                        fbid = mj[1].ExternalIds.GetString("FB").ToString();
                    else
                        fbid = "X";
                    cs.friendId = mj[1].Id;
                    cs.SetData(t.TeamId, mj[1].DisplayName, fbid, null);
                }
                // Partners without a Facebook id get no chat. The new entry is destroyed before it
                // is added to activeChats.
                if (fbid == "X")
                {
                    Destroy(chat);
                    continue;
                }
                activeChats.Add(cs);
            }
            
            //Request goes out to specific team to get messages. If a team has messages
            //Messages are displayed on the ChatScript that is currently active
            new ListTeamChatRequest().SetTeamId(t.TeamId).Send((chatResponse) => {
                // A failed reply has no messages list and loads nothing for this team.
                List<GSData> messages = chatResponse.BaseData.GetGSDataList("messages") ?? new List<GSData>();
                // Messages older than the last ClearHistory timestamp for this team are skipped.
                double lastClear = PlayerPrefsX.GetDouble(t.TeamId);
                // Walks from the last message to the first, and the sibling index grows as i
                // falls. With 3 messages, i=2 goes to index 1 and i=0 to index 3.
                for (i = messages.Count - 1; i >= 0; i--)
                {
                    if (messages[i].GetDouble("when").Value < lastClear)
                        continue;
                    if (messages[i].GetString("who") == UserManager.instance.userName)
                    {
                        cs.AddSentMessage(messages[i].GetString("message"), true, messages.Count - i);
                    }
                    else
                    {
                        // Received messages are loaded only if sent before lastDisconnect_ms. Sent
                        // messages have no such limit.
                        if (messages[i].GetDouble("when").Value < UserManager.instance.lastDisconnect_ms)
                            cs.AddReceivedMessage(messages[i].GetString("message"), true, messages.Count - i);
                    }
                }
                // This releases the wait below, so the next team is requested only after this
                // one's history arrives.
                moveToNext = true;
            });
            
            while (!moveToNext)
                yield return null;
        }
        yield return null;
    }

	//Called after player clicks chat button (activity feed or performance panel)
    public void Chat(string id, string name, string fbid, Sprite picSprite)
    {
        // Without a live, authenticated connection, panels are closed and the disconnect is
        // reported instead of opening a chat.
        if (!GS.Available || !GS.Authenticated)
        {
            ProfileView.Instance.Close();
            MainMenuScript.Instance.HidePartnershipGamesPanel();
            MainMenuScript.Instance.HidePVPGamesPanel();
            IdleHandler.Instance.SelfDisconnected();
            return;
        }
        //Check list of already started chats
        currentChat = null;
        foreach(ChatScript cs in activeChats)
        {
            // A team id contains both user ids, so it contains the partner's id.
            if (cs.teamId.Contains(id))
            {
                currentChat = cs;
                break;
            }
        }
        //Open currently active chat
        OpenChatInterface();
        if (!chatInterface.activeSelf)
            return;
        //If no chat instance is currently active for the player in conversation, create a new one and fill in data
        //Otherwise just tell chats manager to open the active instance)
        if (currentChat == null)
        {
            GameObject chat = Instantiate(chatInstancePrefab);
            chat.SetActive(true);
            chat.transform.SetParent(chatsHolder.transform);
            chat.transform.localScale = Vector3.one;
            chat.transform.SetSiblingIndex(1);
            // "None" marks the chat as having no server team until its first Send.
            chat.GetComponent<ChatScript>().SetData("None", name, fbid, picSprite);
            chat.GetComponent<ChatScript>().friendId = id;
            activeChats.Add(chat.GetComponent<ChatScript>());
            chat.GetComponent<ChatScript>().OpenChat();
        }
        else
            currentChat.OpenChat();
    }

    //Opens chat interface. Required because scene switches close profileInterface and we need to change back to chatsmanager when logging out
    public void OpenChatInterface()
    {
        if (UserManager.instance.facebookId == "X")
            MainMenuScript.Instance.ShowLoginRequiredPopup();
        else
        {
            if (!GS.Available || !GS.Authenticated)
            {
                MainMenuScript.Instance.HidePartnershipGamesPanel();
                MainMenuScript.Instance.HidePVPGamesPanel();
                IdleHandler.Instance.SelfDisconnected();
                return;
            }
            MainMenuScript.currentMenu = "Chat";
            chatInterface.SetActive(true);
        }
    }

    //Closes chat interface and the currently active chat
    //Has to first swap menus before closing so performance panel buttons can be switched back on
    public void CloseChatInterface()
    {
        MainMenuScript.Instance.DetermineScreen();
        chatInterface.SetActive(false);
        if (currentChat != null)
            currentChat.CloseChat();
    }

    //Called when new chat instance is opened
    //If current chat is already active, do nothing
    public void ChangeCurrentChat(ChatScript cs)
    {
        // Switching chats closes the previous one. If that chat still has teamId "None", it is
        // destroyed.
        if (currentChat == cs)
            return;
        if (currentChat != null)
            currentChat.CloseChat();
        currentChat = cs;
    }
	
	//Called from either main menu prefab or performance panel to be able to refreshhow many messages are pending
	public void ShowIcon()
	{
		if(UserManager.instance.facebookId != "X")
		{
			chatIcon.SetActive(true);
		}
	}
	
	//To not overlap too many things unneccasrily
	public void HideIcon()
	{
	}
	
    //Chat removal 
	public void RemoveChat(ChatScript cs)
	{
		activeChats.Remove(cs);
	}

    //Reduces the box to show how many messages have not been read yet
	public void MessagesRead(int number)
	{
		// The badge is hidden only when the count reaches exactly zero.
		unreadMessages -= number;
		unreadMessagesLabel.text = unreadMessages.ToString();
		if(unreadMessages == 0)
			unreadMessageDisplay.SetActive(false);
	}
}
