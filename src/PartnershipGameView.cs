/*
 * Shows the live partnership score: both names, each player's runs with balls in brackets, and
 * their sum. Start assigns Instance, and the game scripts push values in through the two update
 * methods.
 */
using UnityEngine;
using UnityEngine.UI;

public class PartnershipGameView : MonoBehaviour 
{
    public static PartnershipGameView Instance;
    public GameObject view;

    public Text player1Name;
    public Text player2Name;
    public Text player1Score;
    public Text player2Score;
    public Text totalScore;

    public Transform gameHolder;

    void Start()
    {
        Instance = this;
    }

    public void UpdateValues(string p1Name, int p1Score, int p1Balls, string p2Name, int p2Score, int p2Balls)
    {
        player1Name.text = p1Name;
        player2Name.text = p2Name;

        // Player one is marked with a star, e.g. 52 runs off 6 balls shows 52(6)*.
        player1Score.text = p1Score + "(" + p1Balls + ")*";
        player2Score.text = p2Score + "(" + p2Balls + ")";

        totalScore.text = (p1Score + p2Score).ToString();
    }

    public void UpdateMyScore(int p1Score, int p1Balls, int total)
    {
        player1Score.text = p1Score + "(" + p1Balls + ")*";

        totalScore.text = total.ToString();
    }
}
