using UnityEngine;
using UnityEngine.UI;

public class AlphabetElement : MonoBehaviour {

	public char letter;
	public float time;
	public Text text;

	void Start () {

		Invoke("StopAnimation",time);
	}

	public void SetLetter()
	{
		int c;

		// One draw in three takes codes 46 to 57, otherwise 65 to 90, since Range's upper bound is
		// exclusive; each loop redraws until the code differs from letter.
		if(Random.Range(0,3)==1)
		{
			do
			{
				c = Random.Range(46,58);
			}
			while(c==letter);
		}
		else
		{
			do
			{
				c = Random.Range(65,91);
			}
			while(c==letter);
		}

		text.text = ((char)c).ToString();
	}

	public void StopAnimation()
	{
		GetComponent<Animator>().SetTrigger("Stop");
	}

	public void SetTargetLetter()
	{
		text.text = letter.ToString();
	}
}
