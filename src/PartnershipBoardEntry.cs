/*
 * Shows one row of a partnership leaderboard: two players' names, position, count, ids and profile
 * pictures. SetData fills the row and starts both picture loads when the object is active.
 * OnEnable restarts any load that has not finished, since Unity cannot run a coroutine on an
 * inactive object. Each picture coroutine waits until its Facebook id is set, then downloads a 100
 * by 100 image and marks itself loaded.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class PartnershipBoardEntry : MonoBehaviour 
{
    public Image profilePicture1;
    public Image profilePicture2;
    public string id1;
    public string id2;

    public string facebookId1 = "X";
    public string facebookId2 = "X";

    public Text userNameLabel1;
	public Text userNameLabel2;
	public Text positionLabel;
	public Text countLabel;

    /// <summary>
    /// Set only after a picture has been applied; a skipped or failed download leaves it false, so
    /// the next OnEnable tries again.
    /// </summary>
    bool loaded1, loaded2;

	public void SetData(string p1Name, string p2Name, string fbId1, string fbId2, string position, string count, string pid1, string pid2)
	{
		userNameLabel1.text = p1Name;
		userNameLabel2.text = p2Name;
		positionLabel.text = position;
		countLabel.text = count;
        facebookId1 = fbId1;
        facebookId2 = fbId2;
        id1 = pid1;
        id2 = pid2;

        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(picCoroutine1());
            StartCoroutine(picCoroutine2());
        }
	}

    /// <summary>
    /// Does nothing while the viewer's own facebookId is "X", and never opens a profile for the
    /// fixed id that the picture coroutines also skip.
    /// </summary>
    public void ViewProfile1()
    {
        if (UserManager.instance.facebookId == "X")
        {
            return;
        }

        if (id1 != "56dfab0ab545f904b803de20")
        {
            ProfileView.Instance.GetPlayerData(id1, facebookId1, userNameLabel1.text);
        }
    }

    public void ViewProfile2()
    {
        if (UserManager.instance.facebookId == "X")
        {
            return;
        }

        if (id2 != "56dfab0ab545f904b803de20")
        {
            ProfileView.Instance.GetPlayerData(id2, facebookId2, userNameLabel2.text);
        }
    }

    public IEnumerator picCoroutine1()
	{
        // Polls once per frame until facebookId1 is no longer "X"; while it stays "X" the loop
        // lasts as long as the object is active.
        while (facebookId1 == "X")
        {
            yield return null;
        }

        if (id1 == "56dfab0ab545f904b803de20")
            yield break;

        int dimensions = 100;
		WWW www = new WWW ("http://graph.facebook.com/" + facebookId1 + "/picture?width=" + dimensions + "&height=" + dimensions);
		yield return www;
        // On a download error the sprite is left unchanged and loaded1 stays false.
        if (www.error != null)
            yield break;

		Texture2D tempPic = new Texture2D (dimensions, dimensions);
		www.LoadImageIntoTexture (tempPic);
		profilePicture1.sprite = Sprite.Create (tempPic, new Rect (0, 0, tempPic.width, tempPic.height), new Vector2 (0.5f, 0.5f));
        // Once this picture is in, OnEnable will not start its coroutine again.
        loaded1 = true;
	}

    public IEnumerator picCoroutine2()
    {
        while (facebookId2 == "X")
        {
            yield return null;
        }

        if (id2 == "56dfab0ab545f904b803de20")
            yield break;

        int dimensions = 100;
        WWW www = new WWW("http://graph.facebook.com/" + facebookId2 + "/picture?width=" + dimensions + "&height=" + dimensions);
        yield return www;
        if (www.error != null)
            yield break;

        Texture2D tempPic = new Texture2D(dimensions, dimensions);
        www.LoadImageIntoTexture(tempPic);
        profilePicture2.sprite = Sprite.Create(tempPic, new Rect(0, 0, tempPic.width, tempPic.height), new Vector2(0.5f, 0.5f));
        loaded2 = true;
    }

    void OnEnable()
    {
        if (!loaded1)
        {
            StartCoroutine(picCoroutine1());
        }
        if (!loaded2)
        {
            StartCoroutine(picCoroutine2());
        }
    }
}
