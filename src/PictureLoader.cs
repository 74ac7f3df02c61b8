/*
 * Puts Facebook profile pictures into UI Images, keeping each downloaded sprite by Facebook id so
 * that later requests for the same id reuse it without a new download. Null or "X" ids are
 * ignored, and a failed download leaves the image as it was and caches nothing.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

public class PictureLoader : MonoBehaviour {

	public static PictureLoader Instance;
	Dictionary<string, Sprite> SpriteBase = new Dictionary<string, Sprite>();

	void Start () 
	{
		Instance = this;
	}

	public void LoadPicture(Image image, string fbid)
	{
		if(fbid==null || fbid =="X") 
			return;

		if(SpriteBase.ContainsKey(fbid))
		{
			Sprite sp = null;
			SpriteBase.TryGetValue(fbid, out sp);

			image.sprite = sp;
		}
		else
			StartCoroutine(picCoroutine(image,fbid));
	}

	public IEnumerator picCoroutine(Image image, string fbid)
	{
		int dimensions = 100;
		WWW www = new WWW("http://graph.facebook.com/"+fbid+"/picture?width="+dimensions+"&height="+dimensions);
		yield return www;
		if(www.error != null)
			yield break;
		Texture2D tempPic = new Texture2D(dimensions, dimensions);
		www.LoadImageIntoTexture (tempPic);
		image.sprite = Sprite.Create(tempPic, new Rect(0,0,tempPic.width,tempPic.height), new Vector2 (0.5f,0.5f));
		// Two downloads for the same id can be in flight at once, and this check stops the second
		// Add from throwing.
		if(!SpriteBase.ContainsKey(fbid))
			SpriteBase.Add(fbid, image.sprite);
		
	}
}
