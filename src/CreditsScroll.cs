/////////////////////////////////////////////////////////////////
// CreditsScroll
/////////////////////////////////////////////////////////////////
using UnityEngine;

public class CreditsScroll : MonoBehaviour 
{
    public GameObject parent;
    public Vector3 initialPosition;
    public bool roll;

    //When starting initial position remembered
	void Start () 
    {
        initialPosition = transform.position;
        parent.SetActive(false);
        print(" ********* INITIAL POSITION " + initialPosition.y);
	}

    //Moves credits with set value. Resets position to initial position if upper/endpoint has been reached
    void Update()
    {
        if (roll)
        {
            // Each frame y moves a thousandth of its remaining distance toward 35, for example
            // from 0 to 0.035, so the speed depends on frame rate and drops as y rises.
            transform.position = new Vector3(transform.position.x, Mathf.LerpUnclamped(transform.position.y, 35, .001f), transform.position.z);
            // Once y passes 14.18 it jumps back to initialPosition, so the credits loop long
            // before they reach 35.
            if (transform.position.y > 14.18f)
                transform.position = initialPosition;
            if(Input.GetMouseButton(0))
            {
                print(" ********* INITIAL POSITION " + transform.position.y);
            }
               
        }
    }

    public void Roll()
    {
        // The position is reset before rolling, so each roll starts from the position saved in
        // Start.
        transform.position = initialPosition;
        roll = true;
        print(" ********* INITIAL POSITION " + transform.position.y);
    }

    public void Stop()
    {
        roll = false;
        // Stop also puts the credits back at the start position.
        transform.position = initialPosition;
    }
}
