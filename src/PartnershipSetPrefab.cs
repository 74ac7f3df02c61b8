/*
 * Sizes one set's bars in the partnership summary from each side's runs. A 0 shows "0" and hides
 * the bar, -1 shows "NA" and hides it, and any other value is written out and sets the bar's
 * inset.
 */
using UnityEngine;
using UnityEngine.UI;

public class PartnershipSetPrefab : MonoBehaviour 
{
	public Image myRunsFiller;
	public Image partnerRunsFiller;
	public Text myRuns;
	public Text partnerRuns;

	public Text set;

	public void SetMyRuns(int _myRuns)
	{
		if (_myRuns == 0)
		{
			myRuns.text = "0";
			myRunsFiller.enabled = false;
		}
		else if (_myRuns != -1)
		{
			myRuns.text = _myRuns.ToString();
			// The left inset is 100 minus 5.55 per run: 10 runs gives 44.5, 18 gives 0.1, and more
			// than 18 gives a negative inset.
			float width = 100 - (5.55f * _myRuns);
			myRunsFiller.GetComponent<RectTransform> ().offsetMin = new Vector2 (width, myRunsFiller.GetComponent<RectTransform> ().offsetMin.y);
		}
		else
		{
			myRuns.text = "NA";
			myRunsFiller.enabled = false;
		}
	}

	public void SetPartnerRuns(int _partnerRuns)
	{
		if (_partnerRuns == 0)
		{
			partnerRuns.text = "0";
			partnerRunsFiller.enabled = false;
		}
		else if (_partnerRuns != -1)
		{
			partnerRuns.text = _partnerRuns.ToString();
			float width = 100 - (5.55f * _partnerRuns);
			// The partner bar uses the same width, negated on its right edge.
			partnerRunsFiller.GetComponent<RectTransform> ().offsetMax = new Vector2 (-width, partnerRunsFiller.GetComponent<RectTransform> ().offsetMax.y);
		}
		else
		{
			partnerRuns.text = "NA";
			partnerRunsFiller.enabled = false;
		}
	}
}
