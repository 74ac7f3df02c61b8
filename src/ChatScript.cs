/////////////////////////////////////////////////////////////////
// ChatScript
/////////////////////////////////////////////////////////////////
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;
using GameSparks.Api.Messages;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using System.Collections.Generic;

//Chatscript is attached to both chat prefabs and chat instances
public class ChatScript : MonoBehaviour 
{
	public GameObject messageParent;
	public GameObject sentMessagePrefab;
	public GameObject recievedMessagePrefab;
	public GameObject View;
	public GameObject unreadMessageDisplay;
	/// <summary>
	/// "X" marks an unknown Facebook id. SetData and ViewProfile test for it rather than for null
	/// or empty.
	/// </summary>
	public string facebookId = "X";
	public Image profilepic;
	public InputField inputField;
	public int unreadMessages;
	public string teamId;
	public string textToSend;
	public string friendId;
	public Text nameText;
	public Text nameText2;
	public Text unreadMessagesLabel;
	private bool loaded;

    void Start()
    {
        // The View lives under the manager's shared view parent, not under this chat entry.
        // SetParent keeps the world scale, so the local scale is reset to one afterwards.
        View.transform.SetParent(ChatsManager.Instance.viewParent);
        View.transform.localScale = Vector3.one;
    }

    //Displays new message (didn't originate locally) on screen
    public bool MessageReceived(string message) 
	{
        // The message is always shown. It returns true only when this chat is not open, which
        // tells the manager to count it as unread.
        AddReceivedMessage(message, false, 0);
		if (IsActive())
		{
            return false;
        }
		unreadMessages++;
		unreadMessagesLabel.text = unreadMessages.ToString();
		if(!unreadMessageDisplay.activeSelf)
			unreadMessageDisplay.SetActive(true);
        return true;
	}

    //Sets all the data in a chat instance after being created
    public void SetData(string tID, string name, string fbid, Sprite picSprite)
	{
		teamId = tID; 
		nameText.text = name; 
		nameText2.text = name;
		facebookId = fbid;
		if(picSprite != null)
		{
			profilepic.sprite = picSprite;
		}
		else if (facebookId != "X" && facebookId != null)
        {
            PictureLoader.Instance.LoadPicture(profilepic, facebookId);
        }
        else
        {
            (new LogEventRequest().SetEventKey("getFbId").SetEventAttribute("Id", friendId)).Send((response) => {
				facebookId = response.ScriptData.GetString("facebookId");
                PictureLoader.Instance.LoadPicture(profilepic, facebookId);
            });
        }
	}

    //local string execution function for inputfield object
    public void EndEdit(string data)
	{
		textToSend = data;
	}

    //Called after pressing 'Send' prompt. Send data to server and update UI
    public void Send()
	{
		if(textToSend == string.Empty) return;
        // "None" means no chat team exists on the server yet. The setupChat event creates it along
        // with the first message.
        if (teamId == "None")
        {
            (new LogEventRequest().SetEventKey("setupChat").SetEventAttribute("friend", friendId).SetEventAttribute("Message", textToSend)).Send((response) => {
                // Both players build the same team id by putting the id that sorts later first.
                // For example, ids "A1" and "B2" give "B2A1" on both devices.
                if (friendId.CompareTo(UserManager.instance.userId) > 0)
                    teamId = friendId + UserManager.instance.userId;
                else
                    teamId = UserManager.instance.userId + friendId;
                AnalyticsManager.Instance.LogEvent("Chat", "Initiated");
            });
        }
        else
        {
            (new SendTeamChatMessageRequest().SetTeamId(teamId).SetMessage(textToSend)).Send((SendTeamChatMessageResponse response) => {
            });
        }
        // The message is shown at once without waiting for the server. The manager's listener
        // skips the user's own messages, so it does not appear twice.
        AddSentMessage(textToSend, false, 0);
        textToSend = string.Empty;
        inputField.text = string.Empty;
	}

    //Instantiates a reply object and aligns to the left
    public void AddReceivedMessage(string message, bool setIndex, int index)
    {
        GameObject temp = Instantiate(recievedMessagePrefab);
        temp.transform.SetParent(messageParent.transform);
        temp.transform.localScale = Vector3.one;
        temp.transform.SetAsLastSibling();
        temp.GetComponent<ChatMessage>().SetText(message);
        // History loading passes an index to place older messages. The object is appended first
        // and then moved.
        if (setIndex)
            temp.transform.SetSiblingIndex(index);
    }

    //Instantiates a reply object and aligns to the right
    public void AddSentMessage(string message, bool setIndex, int index)
    {
        GameObject temp = Instantiate(sentMessagePrefab);
        temp.transform.SetParent(messageParent.transform);
        temp.transform.localScale = Vector3.one;
        temp.transform.SetAsLastSibling();
        temp.GetComponent<ChatMessage>().SetText(message);
        if (setIndex)
            temp.transform.SetSiblingIndex(index);
    }

    //Gets teammembers FB profile picture
    public IEnumerator getFBPicture()
	{	
		// The request and the placeholder texture are both 100x100 pixels.
		int dimensions = 100;
		WWW www = new WWW("http://graph.facebook.com/" + facebookId + "/picture?width="+dimensions+"&height="+dimensions);
		
		yield return www;
		
		Texture2D tempPic = new Texture2D(dimensions, dimensions);
		
		www.LoadImageIntoTexture(tempPic);
		
		profilepic.sprite = Sprite.Create(tempPic, new Rect(0, 0, tempPic.width, tempPic.height), new Vector2(0.5f, 0.5f));
		yield return null;
		loaded = true;
	}

    //Remembers timestamp of user clearing the chat history so the already sent/recieved messages won't be loaded later on
    public void ClearHistory()
    {
        // Milliseconds since the Unix epoch are stored under the team id. GetAllChatsCoroutine
        // skips history messages whose "when" is earlier than this.
        DateTime epochStart = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
        double timestamp = (System.DateTime.UtcNow - epochStart).TotalMilliseconds;
        PlayerPrefsX.SetDouble(teamId, timestamp);
        for(int i = messageParent.transform.childCount - 1; i >= 0; i--)
        {
            Destroy(messageParent.transform.GetChild(i).gameObject);
        }
    }

    //Checks whether this chat instance is the currently open chat
    public bool IsActive()
    {
        // This is true only when the View and all its parents are active.
        return (View.activeSelf && View.activeInHierarchy);
    }

    //Opens chatinstance and updates chat manager to point to it
    public void OpenChat()
    {
        // The count is handed to the manager before it is zeroed, so the global unread total drops
        // by the same amount.
        if (unreadMessages > 0)
        {
            ChatsManager.Instance.MessagesRead(unreadMessages);
            unreadMessages = 0;
            unreadMessagesLabel.text = "0";
            unreadMessageDisplay.SetActive(false);
        }
        View.SetActive(true);
        ChatsManager.Instance.ChangeCurrentChat(this);
        MainMenuScript.currentMenu = "Chat";
    }

    //No team ids are given to chat instances when called from activity feed chat button
    //When sending a message to that chat and a teamid is returned it is saved as string
    //If no team has been created yet, just destroy. Else hide;
    public void CloseChat()
    {
        // A chat without a server team has no history to keep, so it is removed and destroyed.
        // Otherwise it is only hidden.
        if (teamId == "None")
        {
            ChatsManager.Instance.RemoveChat(this);
            Destroy(View);
            Destroy(gameObject);
        }
        else
        {
            ChatsManager.Instance.currentChat = null;
            View.SetActive(false);
        }
    }

    //Opens opponent/player profile ui
    public void ViewProfile()
    {
        // Viewing a profile needs the friend's id, their Facebook id and a Facebook login for the
        // local user.
        if (friendId == "X" || facebookId == "X" || UserManager.instance.facebookId == "X")
            return;
        ProfileView.Instance.GetPlayerData(friendId, facebookId, nameText.text);
        ChatsManager.Instance.CloseChatInterface();
    }
}
