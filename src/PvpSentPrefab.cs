/*
 * Shows one sent PvP challenge. Start downloads the opponent's profile picture into profilePic
 * unless opponentFbId is still "x" or "X". ViewProfile passes the opponent's ids and name to
 * ProfileView.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using GameSparks.Api;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;


public class PvpSentPrefab : MonoBehaviour {

	public string opponentFbId = "x";
	public Image profilePic;

	public string opponentName;
	public string opponentId;


	public Text message;
	public Text endDateText;

	// Use this for initialization
	void Start () {
		
		if (opponentFbId != "x" && opponentFbId != "X")
		{
			StartCoroutine(picCoroutine());
		}
	}

	public void ViewProfile()
    {
		if(opponentFbId != "X")
		{
        	ProfileView.Instance.GetPlayerData(opponentId, opponentFbId, opponentName);
		}
    }

	/// <summary>
	/// Waits for the request to finish, then decodes the image into a new 100 by 100 texture and
	/// wraps the whole texture in a sprite centred on its middle.
	/// </summary>
	public IEnumerator picCoroutine()
	{
		int dimensions = 100;
		WWW tmpwww = new WWW("http://graph.facebook.com/"+opponentFbId+"/picture?width="+dimensions+"&height="+dimensions);
		yield return tmpwww;
		Texture2D tmpPic = new Texture2D(dimensions,dimensions);
		tmpwww.LoadImageIntoTexture(tmpPic);
		profilePic.sprite = Sprite.Create(tmpPic, new Rect(0,0,tmpPic.width,tmpPic.height), new Vector2(0.5f,0.5f));
		
	}

}
