/*
 * One row in a player search list. On Start it downloads the player's profile picture from the
 * Facebook Graph picture endpoint and turns it into a sprite. ViewProfile opens that player's
 * profile and closes the side and search panels.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SearchEntry : MonoBehaviour {

    public Image playerPic;
    public string facebookId;
    public string userId;
    public Text playerName;
    private void Start () {
        StartCoroutine(getFBPicture());
    }

    public IEnumerator getFBPicture() {
        int dimensions = 100;
        WWW www = new WWW("http://graph.facebook.com/" + facebookId + "/picture?width=" + dimensions + "&height=" + dimensions);
        yield return www;
        // LoadImageIntoTexture resizes the texture to the downloaded image, so the sprite's
        // rectangle is read from the texture rather than taken from dimensions.
        Texture2D tempPic = new Texture2D(dimensions, dimensions);
        www.LoadImageIntoTexture(tempPic);
        playerPic.sprite = Sprite.Create(tempPic, new Rect(0, 0, tempPic.width, tempPic.height), new Vector2(0.5f, 0.5f));
    }

    /// <summary>
    /// Passes the row's ids and shown name on to the profile view.
    /// </summary>
    public void ViewProfile(){
        ProfileView.Instance.GetPlayerData(userId, facebookId, playerName.text);
        MainMenuScript.Instance.ToggleSidePanel();
        PlayerSearch.Instance.CloseSideSearchPanel();
        PlayerSearch.Instance.CloseProfileSearchPanel();
    }
}
