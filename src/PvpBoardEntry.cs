/*
 * One row of the pvp board. SetData fills the name, position and count labels and asks
 * PictureLoader for the picture when a Facebook id is set, and ViewProfile opens ProfileView for
 * the row's player.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class PvpBoardEntry : MonoBehaviour
{
		/// <summary>
		/// "X" marks a row with no Facebook id, and SetData, picCoroutine and ViewProfile test for
		/// it.
		/// </summary>
		public string facebookId="X";
		public Image profilePicture;
		public string id;
		public Text userNameLabel, positionLabel, countLabel;

		bool loaded;

		public void SetData(string userName, string fbId, string position, string count, string pid){
				userNameLabel.text = userName;
				positionLabel.text = position;
				countLabel.text = count;
				facebookId = fbId;
				id = pid;
				if (facebookId != "X") {
					PictureLoader.Instance.LoadPicture(profilePicture, facebookId);
				}
		}

		/// <summary>
		/// Does nothing when the local user has no Facebook id, or for the one fixed id.
		/// </summary>
		public void ViewProfile(){
			if (UserManager.instance.facebookId == "X")
				return;
				if (id != "56dfab0ab545f904b803de20")
						ProfileView.Instance.GetPlayerData (id, facebookId, userNameLabel.text);
		}

		/// <summary>
		/// Stops at once for the fixed id. Otherwise it waits frame by frame until facebookId is no
		/// longer "X", then downloads the picture and sets loaded.
		/// </summary>
		public IEnumerator picCoroutine(){
				if (id == "56dfab0ab545f904b803de20") {
						yield break;
				}
				while (this.facebookId=="X") {
						yield return null;
				}
				int dimensions = 100;
				WWW www = new WWW ("http://graph.facebook.com/" + facebookId + "/picture?width=" + dimensions + "&height=" + dimensions);
				yield return www;
				Texture2D tempPic = new Texture2D (dimensions, dimensions);
				www.LoadImageIntoTexture (tempPic);
				profilePicture.sprite = Sprite.Create (tempPic, new Rect (0, 0, tempPic.width, tempPic.height), new Vector2 (.5f, .5f));
				loaded = true;
		}
}
