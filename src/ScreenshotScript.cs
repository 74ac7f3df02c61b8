/*
 * Copies the question board that QuestionManager.Instance currently shows into a separate layout:
 * the answer markers, button colours, question text and option texts. It also fills in both
 * players' pictures and names, their scores as runs/wickets and a ball-count label.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScreenshotScript : MonoBehaviour {

    public GameObject[] playerMarkers, opponentMarkers;
    public Image profilePicSelf, profilePicOpponent;
    public Image[] buttonImages;
    public Text nameSelf, nameOpponent, scoreSelf, scoreOpponent, ballCountSelfText, ballCountOpponentText;
    public Text questionText;
    public Text[] optionTexts;

	/// <summary>
	/// Must run while QuestionManager still holds the finished question, since the markers and
	/// colours are read from its live objects.
	/// </summary>
	public void Generate(Sprite oSprite, string oName, int oScore, int selfScore, int ballCount, int ballCountOpponent, int wicketSelf, int wicketOpp){

        for(int i = 0; i < 4; i++){
            if(QuestionManager.Instance.playerMarkers[i].activeSelf){
                playerMarkers[i].SetActive(true);
            }else{
                playerMarkers[i].SetActive(false);
            }
        }

        for(int i = 0; i < 4; i++){
            if(QuestionManager.Instance.opponentMarkers[i].activeSelf){
                opponentMarkers[i].SetActive(true);
            }else{
                opponentMarkers[i].SetActive(false);
            }
        }

        for(int i = 0; i < 4; i++){
            buttonImages[i].color = QuestionManager.Instance.buttonImages[i].color;
        }

        profilePicSelf.sprite = UserManager.instance.profilePicture.sprite;
        profilePicOpponent.sprite = oSprite;

        nameSelf.text = UserManager.instance.userName;
        nameOpponent.text = oName;
        scoreSelf.text = selfScore + "/" + wicketSelf;
        scoreOpponent.text = oScore + "/" + wicketOpp;
        // Written as overs: fewer than 6 balls gives "0.n", so 4 gives "0.4", and 6 or more gives
        // "1.0". Both labels use ballCount.
        if(ballCount < 6){
            ballCountSelfText.text = "0." + ballCount;
            ballCountOpponentText.text = "0." + ballCount;
        }else{
            ballCountSelfText.text = "1.0";
            ballCountOpponentText.text = "1.0";
        }
		questionText.text = QuestionManager.Instance.questionText.text;
        for(int i = 0; i < 4; i++){
            optionTexts[i].text = QuestionManager.Instance.optionTexts[i].text;
        }
        
    }
}
