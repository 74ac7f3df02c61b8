using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Caches one sprite per Facebook id for the life of this object.
/// </summary>
public class PictureLoader : MonoBehaviour {

	public static PictureLoader Instance;
	Dictionary<string, Sprite> SpriteBase = new Dictionary<string, Sprite>();

	void Start () 
	{
		Instance = this;
	}

	public void LoadPicture(Image spr, string fbid)
	{
		// A null id or "X" leaves the image unchanged.
		if(fbid==null || fbid =="X") 
			return;

		if(SpriteBase.ContainsKey(fbid))
		{
			Sprite sp = null;
			SpriteBase.TryGetValue(fbid, out sp);

			spr.sprite = sp;
		}
		else
			StartCoroutine(picCoroutine(spr,fbid));
	}

	public IEnumerator picCoroutine(Image spr, string fbid)
	{
		int x = 100;
		string url = "http://graph.facebook.com/"+fbid+"/picture?width="+x+"&height="+x;
		WWW www = new WWW(url);
		yield return www;
		if(www.error != null)
			yield break;
		// LoadImageIntoTexture replaces this size with the downloaded image's, so the Rect reads
		// the size after loading.
		Texture2D tempPic = new Texture2D(x, x);
		www.LoadImageIntoTexture (tempPic);
		spr.sprite = Sprite.Create(tempPic, new Rect(0,0,tempPic.width,tempPic.height), new Vector2 (0.5f,0.5f));
		// Two requests for the same id can overlap, and only the first to finish is cached.
		if(!SpriteBase.ContainsKey(fbid))
			SpriteBase.Add(fbid, spr.sprite);
		
	}
}
