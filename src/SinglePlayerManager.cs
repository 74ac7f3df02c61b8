/*
 * Runs a single-player round in which each answered question adds runs and a zero-run answer ends
 * the game. StartSinglePlayer subscribes to the question manager's RunsScored event, resets the
 * score and asks for the first question. RunsScored then keeps asking for questions until GameOver
 * unsubscribes and swaps the panels.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class SinglePlayerManager : MonoBehaviour {

	public GameObject questionPanel;
    public GameObject singlePlayerPanel;
	public GameObject gameOverPanel_SP;

	public QuestionManager qManager;

	public Text scoreText;
	public Text scoreText_GameOver;

	// score
	int runs;

	// Use this for initialization
	void Start () {
        singlePlayerPanel = this.gameObject;
	}

	public void StartSinglePlayer() {
		GameInit ();
	}

	void GameInit() {
        
		// Subscribes again on every start; GameOver removes this handler, so the two calls must
		// stay paired or one answer would be counted twice.
		qManager.RunsScored += new QuestionManager.RunsScoredDelegate(RunsScored);

		runs = 0;
		scoreText.text = "0";
		qManager.GetNewQuestion(true, 0, false, null);
	}

	void GameOver() {

		qManager.RunsScored -= new QuestionManager.RunsScoredDelegate(RunsScored);

		scoreText_GameOver.text = runs.ToString ();

        questionPanel.SetActive(false);
		gameOverPanel_SP.SetActive(true);
        singlePlayerPanel.SetActive(false);
	}

	/// <summary>
	/// A result of 0 ends the game; any other value adds to the total and asks for the next
	/// question.
	/// </summary>
	void RunsScored(int r) {
		if (r == 0) {
			GameOver ();
		} else {
			runs += r;
			scoreText.text = runs.ToString ();
			qManager.GetNewQuestion(true, 0, false, null);
		}
	}
}
