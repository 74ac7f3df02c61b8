/*
 * Unity component that shows one chat message in a UI Text.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChatMessage : MonoBehaviour {
	public Text text;

	/// <summary>
	/// Replaces the displayed message; the text field must be assigned first.
	/// </summary>
	public void SetText(string msg){
		text.text = msg;
	}
}
