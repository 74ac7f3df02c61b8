/*
 * Shows the panel by firing its Animator's "Rate" trigger, and hides it by deactivating its
 * GameObject.
 */
using UnityEngine;

public class RateUsScript : MonoBehaviour {


    public void Show () {

        this.GetComponent<Animator> ().SetTrigger ("Rate");

    }

	public void Deactivate () {
		this.gameObject.SetActive (false);
	}
}
