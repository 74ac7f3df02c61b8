using UnityEngine;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using UnityEngine.UI;
using System.Security.Cryptography;

public class Test : MonoBehaviour {

    public ParticleSystem ps;

	// Use this for initialization
	void Start () {
        
	}
	
	// Update is called once per frame
	void Update () {

		// GetKeyDown is true only on the frame of the press, and P wins when both keys go down
		// together.
		if (Input.GetKeyDown (KeyCode.P)) {
			ps.gameObject.SetActive (true);
			ps.Play ();
		} else if (Input.GetKeyDown (KeyCode.S)) {
            ps.gameObject.SetActive(false);
		}

	}
}
