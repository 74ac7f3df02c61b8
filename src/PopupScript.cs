/*
 * Spells a string out as a row of AlphabetElement letters under parent, each one stopping its
 * animation 0.08 seconds after the one before it, starting at 0.5 seconds. Close destroys every
 * letter made since the last Close, and ShowText adds to any letters already there.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class PopupScript : MonoBehaviour {


	public GameObject Letter;
	public string targetText;
	public Transform parent;

	private char[] characters;
	private List<GameObject> letterList = new List<GameObject>();

	void Start () {
	
	}

	public void ShowText(string targetText)
	{
		StartCoroutine(SetText(targetText));
	}

	IEnumerator SetText(string targetText)
	{
		characters = targetText.ToCharArray();
		int length = characters.Length;

		for(int i=0;i<length;i++)
		{
			GameObject letter = Instantiate(Letter);
			letter.transform.SetParent(parent);
			letter.transform.localScale = Vector3.one;
			letter.GetComponent<AlphabetElement>().letter = characters[i];
			// For example, the third letter (i = 2) stops after 0.66 seconds.
			letter.GetComponent<AlphabetElement>().time = i*0.08f+0.5f;
			letterList.Add(letter);
		}

		yield return null;
	}

	public void Close()
	{
		foreach(GameObject go in letterList)
			Destroy(go);

		letterList.Clear();
	}

}
